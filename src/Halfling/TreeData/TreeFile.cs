/*
 * The root of a tree file: a group body without braces. It is read from a file or a stream up to
 * the end of the text, and written back the same way. It is its own file root, at depth 0 and
 * with the empty path.
 */
using System;
using System.IO;

namespace Halfling.TreeData
{
	/// <summary>
	///  A tree structured file
	/// </summary>
	public class TreeFile : Group
	{
		/// <summary>
		///  Makes an empty file.
		/// </summary>
		public TreeFile()
			: base(null)
		{
		}

		/// <summary>
		///  Reads the file at the given path.
		/// </summary>
		/// <param name="path">The path of the file</param>
		public TreeFile(string path)
			: base(null)
		{
			using (StreamReader reader = new StreamReader(path))
			{
				this.children.Read(new Tokenizer(reader), string.Empty);
			}
		}

		/// <summary>
		///  Reads the file from a stream.
		/// </summary>
		/// <param name="reader">The stream to read to its end</param>
		public TreeFile(StreamReader reader)
			: base(null)
		{
			this.children.Read(new Tokenizer(reader), string.Empty);
		}

		public override TreeFile FileRoot { get { return this; } }

		public override int FileDepth { get { return 0; } }

		public override string FullPath { get { return string.Empty; } }

		public override void Format(IFormatter formatter)
		{
			base.Format(formatter);
			formatter.Format(this, ref children.leading);
		}

		/// <summary>
		///  Writes the file to the given path.
		/// </summary>
		/// <param name="path">The path of the file</param>
		public void SaveAs(string path)
		{
			using (StreamWriter writer = new StreamWriter(path))
			{
				this.WriteTo(writer);
			}
		}
	}
}
