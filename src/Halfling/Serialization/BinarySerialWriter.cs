/*
 * Adapts a BinaryWriter to the SerialWriter interface by passing each write or dump to the
 * Serializer's binary methods, together with the wrapped stream.
 */
using System;
using System.IO;

namespace Halfling.Serialization
{
	public class BinarySerialWriter : SerialWriter
	{
		private BinaryWriter stream;

		public BinarySerialWriter (BinaryWriter stream)
		{
			this.stream = stream;
		}
		
		/// <summary>
		/// The path and type arguments go unused, because binary output is written strictly in
		/// sequence and the order of calls alone sets the layout.
		/// </summary>
		public override void Write(Serializer s, string path, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			s.BinarySerialize(stream, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}
		
		public override void Dump (Serializer s, object obj, string path, ProgressTracker progressTracker)
		{
			s.BinaryDump(obj, stream, progressTracker);
		}
	}
}
