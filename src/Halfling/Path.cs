using Halfling.Serialization;
using Halfling.TreeData;

namespace Halfling
{
	/// <summary>
	/// A file system path. Subclasses change the path it holds by overriding modifyPath.
	/// </summary>
	public class Path : IGenericSerializable
	{
		private readonly string _path;

		public Path()
			: this(string.Empty)
		{
		}

		public Path(string path)
		{
			_path = modifyPath(path);
		}

		public Path(string directory, string filename)
			: this(global::System.IO.Path.Combine(directory, filename))
		{
		}

		public Path(params string[] paths)
			: this(global::System.IO.Path.Combine(paths))
		{
		}

		public Path(params Path[] paths)
			: this(global::System.Array.ConvertAll(paths, p => (string)p))
		{
		}

		public Path(Serializer s, SerialReader stream, ProgressTracker progressTracker)
			: this(stream.Read<string>(s))
		{
		}

		public Path(Serializer s, INode node, ProgressTracker progressTracker)
			: this((string)s.TreeDeserialize(node, typeof(string)))
		{
		}

		/// <summary>
		/// Applied once to the path given on construction; the result is the path held.
		/// </summary>
		protected virtual string modifyPath(string path)
		{
			return path;
		}

		/// <summary>
		/// The last part of the path, extension included.
		/// </summary>
		public string Filename
		{
			get { return global::System.IO.Path.GetFileName(_path); }
		}

		public string FilenameWithoutExtension
		{
			get { return global::System.IO.Path.GetFileNameWithoutExtension(_path); }
		}

		public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker)
		{
			stream.Write(s, _path);
		}

		public static implicit operator string(Path path)
		{
			return path._path;
		}
	}
}
