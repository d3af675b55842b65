/*
 * Supplies two IFormatter layouts as shared single instances. Each Format overload receives one
 * kind of node and fills its whitespace tokens and separator flags through ref parameters and
 * token arrays, so the text layout depends only on which formatter is passed in. NormalFormatter
 * puts each child on its own line, indented with tabs derived from FileDepth. NoneFormatter
 * empties the tokens and clears the separator flags, so output stays on one line.
 */
using System;
using System.Collections.Generic;

namespace Halfling.TreeData
{
	/// <summary>
	///  Contains the class definition for all available Formatters
	/// </summary>
	public static class Formatters
	{
		/// <summary>
		///  Normal formatting
		/// </summary>
		public static readonly NormalFormatter Normal = new NormalFormatter();

		/// <summary>
		///  No formatting.
		/// </summary>
		public static readonly NoneFormatter None = new NoneFormatter();

		/// <summary>
		///  Multi-line formatting with tabs. This is the default for saving.
		/// </summary>
		public class NormalFormatter : IFormatter
		{
			public NormalFormatter()
			{ }

			public void Format(TreeFile node, ref Token insignificant1)
			{
				insignificant1 = string.Empty;
			}

			public void Format(ListEx node, ref bool colon, ref Token insignificant1)
			{
				// A non-empty list gets a line break plus one tab beyond its own indent, so at
				// FileDepth 2 that is a newline and two tabs. An empty list gets no break.
				string tabs = makeTabs(node);
				colon = false;

				if (node.Count > 0)
					insignificant1 = "\n\t" + tabs;
				else
					insignificant1 = string.Empty;
			}

			public void Format(ListedReference node, ref Token insignificant1, ref Token insignificant2, ref bool comma)
			{
				insignificant1 = string.Empty;
				insignificant2 = string.Empty;
			}

			/// <summary>
			/// Listed lists, groups, fields and dummies set the comma flag in this layout, while
			/// ListedReference leaves it as received.
			/// </summary>
			public void Format(ListedList node, ref Token insignificant1, ref bool comma)
			{
				insignificant1 = string.Empty;
				comma = true;
			}

			public void Format(ListedGroup node, ref Token insignificant1, ref bool comma)
			{
				insignificant1 = string.Empty;
				comma = true;
			}

			public void Format(ListedField node, ref Token insignificant1, ref bool comma)
			{
				insignificant1 = string.Empty;
				comma = true;
			}

			public void Format(ListedDummy node, ref Token insignificant1, ref bool comma)
			{
				insignificant1 = string.Empty;
				comma = true;
			}

			public void Format(List node, Token[] bodyInsignificants)
			{
				string tabs = makeTabs(node);

				// Each body token but the last is indented by the depth of the child at the same
				// index; the last closes the body at the list's own indent. For two children at
				// FileDepth 3 under a list at depth 2, the tokens are newline plus two tabs twice,
				// then newline plus one tab.
				for (int n = 0; n < bodyInsignificants.Length - 1; n++)
					bodyInsignificants[n] = "\n" + makeTabs(node.LocalChildren[n]);

				// Without this check an empty array would be indexed at -1.
				if (bodyInsignificants.Length > 0)
					bodyInsignificants[bodyInsignificants.Length - 1] = "\n" + tabs;
			}

			public void Format(InheritenceReference node, ref Token insignificant1, ref bool comma)
			{
				insignificant1 = string.Empty;
				comma = false;
			}

			public void Format(InheritenceList node, ref Token insignificant1, Token[] bodyInsignificants)
			{
				// The indent is taken from the parent node's depth, not from the inheritance
				// list's own.
				string tabs = makeTabs(node.Parent);

				if (node.Count > 0)
				{
					// Entries are separated by single spaces. After the last entry a grouped
					// parent gets a line break at its own indent, and any other parent just a
					// space.
					insignificant1 = " ";

					for (int n = 0; n < bodyInsignificants.Length - 1; n++)
						bodyInsignificants[n] = " ";

					if (bodyInsignificants.Length > 0)
					{
						if (node.Parent is IGroupedNode)
							bodyInsignificants[bodyInsignificants.Length - 1] = "\n" + tabs;
						else
							bodyInsignificants[bodyInsignificants.Length - 1] = " ";
					}
				}
				else if (node.Parent is IGroupedNode)
				{
					// With no inheritance entries, a parent that is an empty Group or empty List
					// gets nothing, while any other grouped parent gets a break at its indent.
					if((node.Parent is Group) && node.Parent.Count == 0)
						insignificant1 = string.Empty;
					else if((node.Parent is List) && node.Parent.Count == 0)
						insignificant1 = string.Empty;
					else 
						insignificant1 = "\n" + tabs;
				}
				else
				{
					insignificant1 = string.Empty;
				}
			}

			public void Format(GroupEx node, ref bool colon, ref Token insignificant1)
			{
				string tabs = makeTabs(node);
				colon = false;

				if (node.Count > 0)
					insignificant1 = "\n\t" + tabs;
				else
					insignificant1 = string.Empty;
			}

			public void Format(GroupedReference node, ref Token insignificant1, ref Token insignificant2, ref Token insignificant3, ref Token insignificant4, ref bool semicolon)
			{
				// References and fields get a space in their first two tokens and end with a
				// semicolon.
				insignificant1 = " ";
				insignificant2 = " ";
				insignificant3 = string.Empty;
				insignificant4 = string.Empty;
				semicolon = true;
			}

			public void Format(GroupedList node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
			{
				// Nested lists and groups get no spaces and no semicolon, and equals is emptied
				// here.
				insignificant1 = string.Empty;
				equals = string.Empty;
				insignificant2 = string.Empty;
				insignificant3 = string.Empty;
				semicolon = false;
			}

			public void Format(GroupedGroup node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
			{
				insignificant1 = string.Empty;
				equals = string.Empty;
				insignificant2 = string.Empty;
				insignificant3 = string.Empty;
				semicolon = false;
			}

			public void Format(GroupedField node, ref Token insignificant1, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
			{
				insignificant1 = " ";
				insignificant2 = " ";
				insignificant3 = string.Empty;
				semicolon = true;
			}

			public void Format(GroupedDummy node, ref Token insignificant1, ref bool semicolon)
			{
				insignificant1 = string.Empty;
				semicolon = true;
			}

			public void Format(Group node, Token[] bodyInsignificants)
			{
				string tabs = makeTabs(node);

				for (int n = 0; n < bodyInsignificants.Length - 1; n++)
					bodyInsignificants[n] = "\n" + makeTabs(node.LocalChildren[n]);

				if (bodyInsignificants.Length > 0)
					bodyInsignificants[bodyInsignificants.Length - 1] = "\n" + tabs;
			}

			private string makeTabs(INode node)
			{
				string ret = string.Empty;

				// One tab fewer than FileDepth: depth 1 gives none and depth 3 gives two. At depth
				// 0 or below the loop never runs.
				for (int n = 0; n < node.FileDepth - 1; n++)
					ret += "\t";

				return ret;
			}
		}

		/// <summary>
		///  Single-line formatting without tabs. This is the default for transfering data across processes.
		/// </summary>
		public class NoneFormatter : IFormatter
		{
			public NoneFormatter()
			{ }

			public void Format(TreeFile node, ref Token insignificant1)
			{
				insignificant1 = string.Empty;
			}

			public void Format(ListEx node, ref bool colon, ref Token insignificant1)
			{
				colon = false;
				insignificant1 = string.Empty;
			}

			public void Format(ListedReference node, ref Token insignificant1, ref Token insignificant2, ref bool comma)
			{
				insignificant1 = string.Empty;
				insignificant2 = string.Empty;
				// Unlike the normal layout, the comma flag is cleared here too.
				comma = false;
			}

			public void Format(ListedList node, ref Token insignificant1, ref bool comma)
			{
				insignificant1 = string.Empty;
				comma = false;
			}

			public void Format(ListedGroup node, ref Token insignificant1, ref bool comma)
			{
				insignificant1 = string.Empty;
				comma = false;
			}

			public void Format(ListedField node, ref Token insignificant1, ref bool comma)
			{
				insignificant1 = string.Empty;
				comma = false;
			}

			public void Format(ListedDummy node, ref Token insignificant1, ref bool comma)
			{
				insignificant1 = string.Empty;
				comma = false;
			}

			public void Format(List node, Token[] bodyInsignificants)
			{
				// Every body token is emptied, including the last, so children follow one another
				// directly.
				for (int n = 0; n < bodyInsignificants.Length; n++)
					bodyInsignificants[n] = string.Empty;
			}

			public void Format(InheritenceReference node, ref Token insignificant1, ref bool comma)
			{
				insignificant1 = string.Empty;
				comma = false;
			}

			public void Format(InheritenceList node, ref Token insignificant1, Token[] bodyInsignificants)
			{
				insignificant1 = string.Empty;

				for (int n = 0; n < bodyInsignificants.Length; n++)
					bodyInsignificants[n] = string.Empty;
			}

			public void Format(GroupEx node, ref bool colon, ref Token insignificant1)
			{
				colon = false;
				insignificant1 = string.Empty;
			}

			public void Format(GroupedReference node, ref Token insignificant1, ref Token insignificant2, ref Token insignificant3, ref Token insignificant4, ref bool semicolon)
			{
				// References and fields lose both spaces and the semicolon, so the formatter puts
				// nothing between consecutive entries.
				insignificant1 = string.Empty;
				insignificant2 = string.Empty;
				insignificant3 = string.Empty;
				insignificant4 = string.Empty;
				semicolon = false;
			}

			public void Format(GroupedList node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
			{
				// equals is never assigned here, so it keeps whatever token the caller passed in.
				insignificant1 = string.Empty;
				insignificant2 = string.Empty;
				insignificant3 = string.Empty;
				semicolon = false;
			}

			public void Format(GroupedGroup node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
			{
				insignificant1 = string.Empty;
				insignificant2 = string.Empty;
				insignificant3 = string.Empty;
				semicolon = false;
			}

			public void Format(GroupedField node, ref Token insignificant1, ref Token insignificant2, ref Token insignificant3, ref bool semicolon)
			{
				insignificant1 = string.Empty;
				insignificant2 = string.Empty;
				insignificant3 = string.Empty;
				semicolon = false;
			}

			public void Format(GroupedDummy node, ref Token insignificant1, ref bool semicolon)
			{
				insignificant1 = string.Empty;
				semicolon = false;
			}

			public void Format(Group node, Token[] bodyInsignificants)
			{
				for (int n = 0; n < bodyInsignificants.Length; n++)
					bodyInsignificants[n] = string.Empty;
			}
		}
	}
}
