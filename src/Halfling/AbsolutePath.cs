/*
 * Wraps Path so that any path string it is given is turned into a full path through modifyPath,
 * with null or empty meaning the current directory. The constructors only forward to Path, and the
 * / operators join pieces into a new AbsolutePath.
 */
using Halfling.Serialization;
using Halfling.TreeData;

namespace Halfling
{
	/// <summary>
	/// A path that is always expanded to a full path.
	/// </summary>
	public class AbsolutePath : Path
	{
		public AbsolutePath()
		{
		}

		public AbsolutePath(string path)
			: base(path)
		{
		}

		public AbsolutePath(string directory, string filename)
			: base(directory, filename)
		{
		}

		public AbsolutePath(params string[] paths)
			: base(paths)
		{
		}

		public AbsolutePath(params Path[] paths)
			: base(paths)
		{
		}

		public AbsolutePath(Serializer s, SerialReader stream, ProgressTracker progressTracker)
			: base(s, stream, progressTracker)
		{
		}

		public AbsolutePath(Serializer s, INode node, ProgressTracker progressTracker)
			: base(s, node, progressTracker)
		{
		}

		protected override string modifyPath(string path)
		{
			// An empty path refers to the current directory.
			if (path == null || path == string.Empty)
			{
				// With "." an empty path resolves to the current working directory itself.
				path = ".";
			}

			// Relative paths are resolved against the current working directory, e.g.
			// "ships/a.ship" becomes the working directory followed by ships/a.ship.
			return global::System.IO.Path.GetFullPath(path);
		}

		public static AbsolutePath operator /(AbsolutePath path1, string path2)
		{
			// Converts the left side to a string and uses the directory and filename constructor.
			return new AbsolutePath((string)path1, path2);
		}

		public static AbsolutePath operator /(AbsolutePath path1, Path path2)
		{
			return new AbsolutePath(new Path[] { path1, path2 });
		}

		/// <summary>
		/// Explicit, so a plain string never becomes an AbsolutePath without a visible cast.
		/// </summary>
		public static explicit operator AbsolutePath(string path)
		{
			return new AbsolutePath(path);
		}
	}
}
