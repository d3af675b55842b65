using System;
using System.IO;

namespace Halfling.Serialization
{
	/// <summary>
	/// Hands binary reads back to the Serializer over the wrapped BinaryReader.
	/// </summary>
	public class BinarySerialReader : SerialReader
	{
		private BinaryReader stream;

		public BinarySerialReader (BinaryReader stream)
		{
			this.stream = stream;
		}
		
		/// <summary>
		/// The path and forceNoOption arguments are not used, because binary data is read strictly in
		/// sequence.
		/// </summary>
		public override object Read(Serializer s, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return s.BinaryDeserialize(stream, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker);
		}
		
		public override T Fill<T> (Serializer s, T target, string path, bool forceNoOption, ProgressTracker progressTracker)
		{
			return s.BinaryFill<T>(target, stream, progressTracker);
		}
	}
}
