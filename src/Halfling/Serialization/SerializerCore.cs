#region Using Statement
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Halfling.Collections;
using Halfling.Serialization.Custom;
using Halfling.TreeData;
#endregion

namespace Halfling.Serialization
{
	/// <summary>
	/// Serializer of objects, capable of serializing objects using a GenericSerializer, BinarySerializer, XmlSerializer, or TreeSerializer.
	/// </summary>
	public class Serializer: IBinarySerializer, IXmlSerializer, ITreeSerializer, ISerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, IDeserializer
	{
		#region Classwide Variables
		private const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
		private static Serializer defaultSerializer = null;
		/// <summary>
		/// When set, every type without a custom serializer on this instance is handed to the base,
		/// which has its own caches and registrations.
		/// </summary>
		private Serializer baseSerializer = null; // used to create multiple versions of the serializer for different purposes
		#endregion
		#region Constructor
		/// <summary>
		/// Creates a new instance of the Serializer class containing default serializers.
		/// </summary>
		public Serializer()
			: this(true)
		{ }

		private List<IGenericSerializer> genericSerializers = new List<IGenericSerializer>();
		private List<IBinarySerializer> binarySerializers = new List<IBinarySerializer>();
		private List<IXmlSerializer> xmlSerializers = new List<IXmlSerializer>();
		private List<ITreeSerializer> treeSerializers = new List<ITreeSerializer>();
		private List<IGenericDeserializer> genericDeserializers = new List<IGenericDeserializer>();
		private List<IBinaryDeserializer> binaryDeserializers = new List<IBinaryDeserializer>();
		private List<IXmlDeserializer> xmlDeserializers = new List<IXmlDeserializer>();
		private List<ITreeDeserializer> treeDeserializers = new List<ITreeDeserializer>();
		/// <summary>
		/// Cached per type and never rebuilt. Registrations made later patch only serializer slots
		/// that are still empty.
		/// </summary>
		private Dictionary<Type, SerializationInfo> serializationInfo = new Dictionary<Type, SerializationInfo>();
		private Dictionary<Type, DeserializationInfo> deserializationInfo = new Dictionary<Type, DeserializationInfo>();
		/// <summary>
		/// Per-instance store for DeserializeOnce objects, keyed by type and source node. It is
		/// never cleared, so reusing an instance returns objects read earlier.
		/// </summary>
		private Dictionary<Type, List<StoredObject>> storedObjects = new Dictionary<Type, List<StoredObject>>();
		#endregion
		#region Constructor
		/// <summary>
		/// Creates a new instance of the Serializer class using the specified base Serializer object for serialization information.
		/// </summary>
		/// <param name="baseSerializer">The Serializer object to use as the basis for serialization information.</param>
		public Serializer(Serializer baseSerializer) 
		{
			this.baseSerializer = baseSerializer;
		}
		/// <summary>
		/// Creates a new instance of the Serializer class.
		/// </summary>
		/// <param name="registerDefaults">Indicates whether to register default serializers.</param>
		protected Serializer(bool registerDefaults) 
		{
			// Registration order sets priority, because the first serializer that accepts a type
			// wins. The node pass-through serializers come first, so XmlNode and INode values are
			// handled before any general serializer.
			if (registerDefaults) 
			{
				// Register Custom Skip Serializers
				RegisterCustomSerializer((IXmlSerializer)CSD_XmlNode.Instance);
				RegisterCustomSerializer((ITreeSerializer)CSD_TreeNode.Instance);

				// Register Custom Serializers
				RegisterCustomSerializer((ISerializer)CSD_String.Instance);
				RegisterCustomSerializer((ISerializer)CSD_Byte.Instance);
				RegisterCustomSerializer((ISerializer)CSD_SByte.Instance);
				RegisterCustomSerializer((ISerializer)CSD_Int16.Instance);
				RegisterCustomSerializer((ISerializer)CSD_UInt16.Instance);
				RegisterCustomSerializer((ISerializer)CSD_Int32.Instance);
				RegisterCustomSerializer((ISerializer)CSD_UInt32.Instance);
				RegisterCustomSerializer((ISerializer)CSD_Int64.Instance);
				RegisterCustomSerializer((ISerializer)CSD_UInt64.Instance);
				RegisterCustomSerializer((ISerializer)CSD_Char.Instance);
				RegisterCustomSerializer((ISerializer)CSD_Single.Instance);
				RegisterCustomSerializer((ISerializer)CSD_Double.Instance);
				RegisterCustomSerializer((ISerializer)CSD_Decimal.Instance);
				RegisterCustomSerializer((ISerializer)CSD_Boolean.Instance);
				RegisterCustomSerializer((ISerializer)CSD_Enum.Instance);
				RegisterCustomSerializer((ISerializer)CSD_Array.Instance);
				// These are registered only as generic serializers, so lists, read-only
				// collections and pairs go through the SerialWriter path in every format.
				RegisterCustomSerializer((IGenericSerializer)CSD_GenericList.Instance);
				RegisterCustomSerializer((IGenericSerializer)CSD_GenericROC.Instance);
				RegisterCustomSerializer((IGenericSerializer)CSD_KeyValuePair.Instance);

				// Register Custom Deserializers
				RegisterCustomDeserializer((IXmlDeserializer)CSD_XmlNode.Instance);
				RegisterCustomDeserializer((ITreeDeserializer)CSD_TreeNode.Instance);

				// Deserializers are registered in the same order as the serializers above, so each
				// type reads with the counterpart of the one that wrote it.
				RegisterCustomDeserializer((IDeserializer)CSD_String.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_Byte.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_SByte.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_Int16.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_UInt16.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_Int32.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_UInt32.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_Int64.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_UInt64.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_Char.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_Single.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_Double.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_Decimal.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_Boolean.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_Enum.Instance);
				RegisterCustomDeserializer((IDeserializer)CSD_Array.Instance);
				RegisterCustomDeserializer((IGenericDeserializer)CSD_GenericList.Instance);
				RegisterCustomDeserializer((IGenericDeserializer)CSD_GenericROC.Instance);
				RegisterCustomDeserializer((IGenericDeserializer)CSD_KeyValuePair.Instance);
			}
		}
		#endregion
			
		#region Interface methods
		// IBinarySerializer
		bool IBinarySerializer.CanSerialize(Serializer s, Type type)
		{
			return this.CanBinarySerialize(type);
		}
		void IBinarySerializer.Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
		{
			this.BinarySerialize(stream, obj, type, false, false, progressTracker);
		}

		// IXmlSerializer
		bool IXmlSerializer.CanSerialize(Serializer s, Type type)
		{
			return this.CanXmlSerialize(type);
		}
		void IXmlSerializer.Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			this.XmlSerialize(node, obj, type, false, false, progressTracker);
		}

		// ITreeSerializer
		bool ITreeSerializer.CanSerialize(Serializer s, Type type)
		{
			return this.CanTreeSerialize(type);
		}
		void ITreeSerializer.Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			this.TreeSerialize(node, obj, type, false, false, progressTracker);
		}

		// IBinaryDeserializer
		bool IBinaryDeserializer.CanDeserialize(Serializer s, Type type)
		{
			return this.CanBinaryDeserialize(type);
		}
		/// <summary>
		/// The nested deserialization runs on this instance, so its store and caches are used, not
		/// the caller's.
		/// </summary>
		object IBinaryDeserializer.Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
		{
			return this.BinaryDeserialize(stream, type, false, false, progressTracker);
		}

		// IXmlDeserializer
		bool IXmlDeserializer.CanDeserialize(Serializer s, Type type)
		{
			return this.CanXmlDeserialize(type);
		}
		object IXmlDeserializer.Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
		{
			return this.XmlDeserialize(node, type, false, false, false, progressTracker);
		}

		// ITreeDeserializer
		bool ITreeDeserializer.CanDeserialize(Serializer s, Type type)
		{
			return this.CanTreeDeserialize(type);
		}
		object ITreeDeserializer.Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
		{
			return this.TreeDeserialize(node, type, false, false, false, progressTracker);
		}
		#endregion

		#region Static RTTI
		/// <summary>
		/// Gets the default Serializer.
		/// </summary>
		public static Serializer Default
		{
			// Created on first access and shared afterward. No locking surrounds the creation.
			get
			{
				if (defaultSerializer == null)
				{
					defaultSerializer = new Serializer();
				}
				return defaultSerializer;
			}
		}
		/// <summary>
		/// Creates a new instance of the Serializer class without registering default serializers.
		/// </summary>
		/// <returns>Returns the new Serializer.</returns>
		public static Serializer MakeWithoutDefaults()
		{
			// The result starts with no custom serializers, so only self-serializing and
			// attribute-marked types work until serializers are registered.
			return new Serializer(false);
		}
		#endregion
		#region Generic Serialization
		#region Public Methods
		/// <summary>
		/// Serializes the specified object to the specified stream.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="obj">The object to be serialized to the stream.</param>
		public void GenericSerialize(SerialWriter stream, object obj)
		{
			stream.Write(this, obj);
		}
		/// <summary>
		/// Serializes the specified object to the specified stream.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="obj">The object to be serialized to the stream.</param>
		/// <param name="type">The type of the object to be serialized.</param>
		public void GenericSerialize(SerialWriter stream, object obj, Type type)
		{
			stream.Write(this, obj, type);
		}
		/// <summary>
		/// Serializes the specified object to the specified stream with the specified options.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void GenericSerialize(SerialWriter stream, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			stream.Write(this, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to the specified stream with the specified options.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="type">The type of the object to be serialized.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void GenericSerialize(SerialWriter stream, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			stream.Write(this, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		/// <summary>
		/// Serializes the specified object to the specified location on the specified stream.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="path">The location to write the object.</param>
		/// <param name="obj">The object to be serialized to the location.</param>
		public void GenericSerialize(SerialWriter stream, string path, object obj)
		{
			stream.Write(this, path, obj);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to the specified location on the specified stream.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="path">The location to write the object.</param>
		/// <param name="obj">The object to be serialized to the location.</param>
		/// <param name="type">The type of the object to be serialized.</param>
		public void GenericSerialize(SerialWriter stream, string path, object obj, Type type)
		{
			stream.Write(this, path, obj, type);
		}
		/// <summary>
		/// Serializes the specified object to the specified location on the specified stream with the specified options.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="path">The location to write the object.</param>
		/// <param name="obj">The object to be serialized to the location.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void GenericSerialize(SerialWriter stream, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			stream.Write(this, path, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to the specified location on the specified stream with the specified options.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="path">The location to write the object.</param>
		/// <param name="obj">The object to be serialized to the location.</param>
		/// <param name="type">The type of the object to be serialized.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void GenericSerialize(SerialWriter stream, string path, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			stream.Write(this, path, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}
		#endregion
		#region Dump Methods
		/// <summary>
		/// Writes information about the specified object to the specified stream.
		/// </summary>
		/// <param name="obj">The object to dump.</param>
		/// <param name="stream">The stream receiving the serialized items.</param>
		public void GenericDump(object obj, SerialWriter stream)
		{
			stream.Dump(this, obj);
		}
		/// <summary>
		/// Writes information about the specified object to the specified location on specified stream.
		/// </summary>
		/// <param name="obj">The object to dump.</param>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="path">The location to write the object.</param>
		public void GenericDump(object obj, SerialWriter stream, string path)
		{
			stream.Dump(this, obj, path);
		}
		#endregion
		#endregion
		#region Binary Serialization
		#region Public Methods
		/// <summary>
		/// Determines whether the specified type can be binary serialized without an error.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <returns>Returns true if the object type can be binary serialized without error, otherwise returns false.</returns>
		public bool CanBinarySerialize(Type type)
		{
			SerializationInfo info = getSerializationInfo(type);

			// True also for types the base handles. Note that the actual serialize call prefers
			// the base over self and auto serialization.
			return info.BinarySerializer != null ||
				info.GenericSerializer != null || 
				(baseSerializer != null && baseSerializer.CanBinarySerialize(type)) ||
				(info.IsSelfBinarySerializable || info.IsSelfGenericSerializable) ||
				info.CanBinarySerialize;
		}
		/// <summary>
		/// Serializes the specified object to the specified stream.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="obj">The object to be serialized to the stream.</param>
		public void BinarySerialize(BinaryWriter stream, object obj)
		{
			this.BinarySerialize(stream, obj, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to the specified stream.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="type">The type of the object to be serialized.</param>
		public void BinarySerialize(BinaryWriter stream, object obj, Type type)
		{
			this.BinarySerialize(stream, obj, type, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object to the specified stream with the specified options.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="obj">The object to be serialized to the stream.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void BinarySerialize(BinaryWriter stream, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			// obj.GetType() is used, so obj must not be null. The root value gets weight 1 in the
			// tracker.
			this.binarySerialize(this, stream, obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker, 1);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to the specified stream with the specified options.
		/// </summary>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="obj">The object to be serialized to the stream.</param>
		/// <param name="type">The type of the object to be serialized.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void BinarySerialize(BinaryWriter stream, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			this.binarySerialize(this, stream, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker, 1);
		}
		/// <summary>
		/// Serializes the specified object to a byte array.
		/// </summary>
		/// <param name="obj">The object to be serialized to the byte array.</param>
		/// <returns>Returns the serialized bytes of the object.</returns>
		public byte[] BinarySerialize(object obj)
		{
			return this.BinarySerialize(obj, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to a byte array.
		/// </summary>
		/// <param name="obj">The object to be serialized to the byte array.</param>
		/// <param name="type">The type of the serialized object.</param>
		/// <returns>Returns the serialized bytes of the object.</returns>
		public byte[] BinarySerialize(object obj, Type type)
		{
			return this.BinarySerialize(obj, type, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object to a byte array with the specified options.
		/// </summary>
		/// <param name="obj">The object to be serialized to the byte array.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		/// <returns>Returns the serialized bytes of the object.</returns>
		public byte[] BinarySerialize(object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			return this.BinarySerialize(obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker);
		}
		/// <summary>
		/// Serializes the specified object to a byte array with the specified options.
		/// </summary>
		/// <param name="obj">The object to be serialized to the byte array.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		/// <param name="type">The type of the object to be serialized.</param>
		/// <returns>Returns the serialized bytes of the object.</returns>
		public byte[] BinarySerialize(object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			// ToArray copies only the bytes written, not the stream's unused capacity.
			var strm = new MemoryStream();
			var bw = new BinaryWriter(strm);
			this.BinarySerialize(bw, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
			return strm.ToArray();
		}
		#endregion
		#region Dump Methods
		/// <summary>
		/// Writes information about the specified object to the specified stream.
		/// </summary>
		/// <param name="obj">The object to dump.</param>
		/// <param name="stream">The stream receiving the serialized items.</param>
		public void BinaryDump(object obj, BinaryWriter stream)
		{
			this.BinaryDump(obj, stream, null);
		}
		/// <summary>
		/// Writes informatino about the specified object to the specified stream.
		/// </summary>
		/// <param name="obj">The object to dump.</param>
		/// <param name="stream">The stream receiving the serialized items.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void BinaryDump(object obj, BinaryWriter stream, ProgressTracker progressTracker)
		{
			SerializationInfo info = this.getSerializationInfo(obj.GetType());
			this.binaryDump(this, obj, info, stream, progressTracker);
		}
		#endregion
		#endregion
		#region Xml Serialization
		#region Public Methods
		/// <summary>
		/// Determines whether the specified type can be xml serialized without an error.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <returns>Returns true if the object type can be xml serialized without error, otherwise returns false.</returns>
		public bool CanXmlSerialize(Type type)
		{
			SerializationInfo info = getSerializationInfo(type);

			return info.XmlSerializer != null ||
				info.GenericSerializer != null ||
				(baseSerializer != null && baseSerializer.CanXmlSerialize(type)) ||
				(info.IsSelfXmlSerializable || info.IsSelfGenericSerializable) ||
				info.CanXmlSerialize;
		}
		/// <summary>
		/// Serializes the specified object to the specified node.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		public void XmlSerialize(XmlNode node, object obj)
		{
			this.XmlSerialize(node, obj, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to the specified node.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="type">The type of the object to be serialized.</param>
		public void XmlSerialize(XmlNode node, object obj, Type type)
		{
			this.XmlSerialize(node, obj, type, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object to the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void XmlSerialize(XmlNode node, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			this.xmlSerialize(this, node, obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker, 1);
		}
		/// <summary>
		/// Serializes the specified object to the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="type">The type of the object to be serialized.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void XmlSerialize(XmlNode node, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			this.xmlSerialize(this, node, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker, 1);
		}

		/// <summary>
		/// Serializes the specified object to the specified location in the specified node.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to write.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		public void XmlSerialize(XmlNode node, string xpath, object obj)
		{
			this.XmlSerialize(node, xpath, obj, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to the specified location in the specified node.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to write.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="type">The type of the object to be serialized.</param>
		public void XmlSerialize(XmlNode node, string xpath, object obj, Type type)
		{
			this.XmlSerialize(node, xpath, obj, type, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object to the specified location in the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to write.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void XmlSerialize(XmlNode node, string xpath, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			// The target element is created if missing, so writing to a new path builds the
			// elements on the way.
			XmlSerialize(findWritableNode(node, xpath), obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to the specified location in the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to write.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="type">The type of the object to be serialized.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void XmlSerialize(XmlNode node, string xpath, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			XmlSerialize(findWritableNode(node, xpath), obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}
		#endregion
		#region Dump Methods
		/// <summary>
		/// Writes information about the specified object to the specified node.
		/// </summary>
		/// <param name="obj">The object to dump.</param>
		/// <param name="node">The node receiving the serialized components.</param>
		public void XmlDump(object obj, XmlNode node)
		{
			this.XmlDump(obj, node, String.Empty);
		}
		/// <summary>
		/// Writes information about the specified object to the specified location in the specified node.
		/// </summary>
		/// <param name="obj">The object to dump.</param>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to write.</param>
		public void XmlDump(object obj, XmlNode node, string xpath)
		{
			this.XmlDump(obj, node, xpath, null);
		}
		/// <summary>
		/// Writes informatino about the specified object to the specified location in the specified node.
		/// </summary>
		/// <param name="obj">The object to dump.</param>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to write.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void XmlDump(object obj, XmlNode node, string xpath, ProgressTracker progressTracker)
		{
			SerializationInfo info = this.getSerializationInfo(obj.GetType());
			this.xmlDump(this, obj, info, node, xpath, progressTracker);
		}
		#endregion
		#endregion
		#region Tree Serialization
		#region Public Methods
		/// <summary>
		/// Determines whether the specified type can be tree serialized without an error.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <returns>Returns true if the object type can be tree serialized without error, otherwise returns false.</returns>
		public bool CanTreeSerialize(Type type)
		{
			SerializationInfo info = getSerializationInfo(type);

			return info.TreeSerializer != null ||
				info.GenericSerializer != null ||
				(baseSerializer != null && baseSerializer.CanTreeSerialize(type)) ||
				(info.IsSelfTreeSerializable || info.IsSelfGenericSerializable) ||
				info.CanTreeSerialize;
		}
		/// <summary>
		/// Serializes the specified object to the specified node.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		public void TreeSerialize(INode node, object obj)
		{
			this.TreeSerialize(node, obj, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to the specified node.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="type">The type the object to be serialized.</param>
		public void TreeSerialize(INode node, object obj, Type type)
		{
			this.TreeSerialize(node, obj, type, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object to the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void TreeSerialize(INode node, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			this.treeSerialize(this, node, obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker, 1);
		}
		/// <summary>
		/// Serializes the specified object to the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="type">The type the object to be serialized.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void TreeSerialize(INode node, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			this.treeSerialize(this, node, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker, 1);
		}

		/// <summary>
		/// Serializes the specified object to the specified path relative to the specified node.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="path">The path relative to the node to serialize the object to.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		public void TreeSerialize(INode node, string path, object obj)
		{
			this.TreeSerialize(node, path, obj, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to the specified location relative to the specified node.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="path">The path relative to the node to serialize the object to.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="type">The type the object to be serialized.</param>
		public void TreeSerialize(INode node, string path, object obj, Type type)
		{
			this.TreeSerialize(node, path, obj, type, false, false, null);
		}
		/// <summary>
		/// Serializes the specified object to the specified location relative to the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="path">The path relative to the node to serialize the object to.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void TreeSerialize(INode node, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			this.TreeSerialize(node, path, obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker);
		}
		/// <summary>
		/// Serializes the specified object of the specified type to the specified location relative to the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="path">The path relative to the node to serialize the object to.</param>
		/// <param name="obj">The object to be serialized to the node.</param>
		/// <param name="type">The type the object to be serialized.</param>
		/// <param name="skipCustomSerializer">Indicates whether to skip the custom serializer.</param>
		/// <param name="skipSelfSerializer">Indicates whether to skip the objects self serializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void TreeSerialize(INode node, string path, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			try
			{
				// MakeAtPath creates the path if needed. If it fails, node still refers to the
				// starting node, which the error message then reports.
				node = node.MakeAtPath(path);
				this.TreeSerialize(node, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
			}
			catch (SerializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SerializeException("Serialization to path \"" + path + "\" relative to node at path \"" + node.FullPath + "\" failed.", ex);
			}
		}
		#endregion
		#region Dump Methods
		/// <summary>
		/// Writes information about the specified object to the specified node.
		/// </summary>
		/// <param name="obj">The object to dump.</param>
		/// <param name="node">The node receiving the serialized components.</param>
		public void TreeDump(object obj, INode node)
		{
			this.TreeDump(obj, node, String.Empty);
		}
		/// <summary>
		/// Writes information about the specified object to the specified location relative to the specified node.
		/// </summary>
		/// <param name="obj">The object to dump.</param>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="path">The path relative to the node to serialize the object to.</param>
		public void TreeDump(object obj, INode node, string path)
		{
			this.TreeDump(obj, node, path, null);
		}
		/// <summary>
		/// Writes informatino about the specified object to the specified location relative to the specified node.
		/// </summary>
		/// <param name="obj">The object to dump.</param>
		/// <param name="node">The node receiving the serialized components.</param>
		/// <param name="path">The path relative to the node to serialize the object to.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the serialization.</param>
		public void TreeDump(object obj, INode node, string path, ProgressTracker progressTracker)
		{
			SerializationInfo info = this.getSerializationInfo(obj.GetType());
			this.treeDump(this, obj, info, node, path, progressTracker);
		}
		#endregion
		#endregion
		#region Generic Deserialization
		#region Public Methods
		/// <summary>
		/// Deserializes the specified type from the specified stream.
		/// </summary>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object GenericDeserialize(SerialReader stream, Type type)
		{
			return stream.Read(this, type);
		}
		/// <summary>
		/// Deserializes the specified type from the specified stream with the specified options.
		/// </summary>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object GenericDeserialize(SerialReader stream, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer,
			bool forceNoOption, ProgressTracker progressTracker)
		{
			return stream.Read(this, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		/// <summary>
		/// Deserializes the specified type from the specified stream with the specified options.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T GenericDeserialize<T>(SerialReader stream, bool skipCustomDeserializer, bool skipSelfDeserializer,
			bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)GenericDeserialize(stream, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		/// <summary>
		/// Deserializes the specified type from the specified location in the specified stream.
		/// </summary>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="path">The location to read from.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object GenericDeserialize(SerialReader stream, string path, Type type)
		{
			return stream.Read(this, path, type);
		}
		/// <summary>
		/// Deserializes the specified type from the specified location in the specified stream.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="path">The location to read from.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T GenericDeserialize<T>(SerialReader stream, string path)
		{
			return (T)GenericDeserialize(stream, path, typeof(T));
		}
		/// <summary>
		/// Deserializes the specified type from the specified location in the specified stream with the specified options.
		/// </summary>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="path">The location to read from.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object GenericDeserialize(SerialReader stream, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return stream.Read(this, path, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		/// <summary>
		/// Deserializes the specified type from the specified location in the specified stream with the specified options.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="path">The location to read from.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T GenericDeserialize<T>(SerialReader stream, string path, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)GenericDeserialize(stream, path, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		/// <summary>
		/// Fills the specified object with serialized data from the specified stream.
		/// </summary>
		/// <typeparam name="T">The type of the object to fill.</typeparam>
		/// <param name="target">The object to fill.</param>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="path">The location to read from.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <returns>Returns the filled object.</returns>
		public T GenericFill<T>(T target, SerialReader stream, string path, bool forceNoOption)
		{
			return stream.Fill(this, target, path, forceNoOption);
		}
		#endregion
		#endregion
		#region Binary Deserialization
		#region Public Methods
		/// <summary>
		/// Determines whether the specified type can be binary deserialized without an error.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <returns>Returns true if the object type can be binary deserialized without error, otherwise returns false.</returns>
		public bool CanBinaryDeserialize(Type type)
		{
			DeserializationInfo info = this.getDeserializationInfo(type);

			// DeserializeAs or a matching public constructor is enough to report true, even if the
			// substitute type itself cannot be read.
			return info.BinaryDeserializer != null ||
				info.GenericDeserializer != null ||
				(baseSerializer != null && baseSerializer.CanBinaryDeserialize(type)) ||
				(info.DeserializeAsType != null || info.BinaryConstructor != null || info.GenericConstructor != null) ||
				info.CanBinaryDeserialize;
		}
		/// <summary>
		/// Deserializes the specified type from the specified stream.
		/// </summary>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object BinaryDeserialize(BinaryReader stream, Type type)
		{
			return this.BinaryDeserialize(stream, type, false, false, null);
		}
		/// <summary>
		/// Deserializes the specified type from the specified stream.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T BinaryDeserialize<T>(BinaryReader stream)
		{
			return (T)BinaryDeserialize(stream, typeof(T));
		}
		/// <summary>
		/// Deserializes the specified type from the specified stream with the specified options.
		/// </summary>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object BinaryDeserialize(BinaryReader stream, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, ProgressTracker progressTracker)
		{
			return binaryDeserialize(this, stream, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker, 1);
		}
		/// <summary>
		/// Deserializes the specified type from the specified stream with the specified options.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T BinaryDeserialize<T>(BinaryReader stream, bool skipCustomDeserializer, bool skipSelfDeserializer, ProgressTracker progressTracker)
		{
			return (T)BinaryDeserialize(stream, typeof(T), skipCustomDeserializer, skipSelfDeserializer, progressTracker);
		}

		/// <summary>
		/// Deserializes the specified type from the specified byte array.
		/// </summary>
		/// <param name="bytes">The bytes containing the serialized components.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object BinaryDeserialize(byte[] bytes, Type type)
		{
			return this.BinaryDeserialize(bytes, type, false, false, null);
		}
		/// <summary>
		/// Deserializes the specified type from the specified byte array.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="bytes">The bytes containing the serialized components.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T BinaryDeserialize<T>(byte[] bytes)
		{
			return (T)BinaryDeserialize(bytes, typeof(T));
		}
		/// <summary>
		/// Deserializes the specified type from the specified byte array with the specified options.
		/// </summary>
		/// <param name="bytes">The bytes containing the serialized components.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object BinaryDeserialize(byte[] bytes, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, ProgressTracker progressTracker)
		{
			// The reader starts at offset 0 of the whole array. Bytes left after the object are
			// ignored.
			var strm = new MemoryStream(bytes);
			var br = new BinaryReader(strm);

			return this.BinaryDeserialize(br, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker);
		}
		/// <summary>
		/// Deserializes the specified type from the specified byte array with the specified options.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="bytes">The bytes containing the serialized components.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T BinaryDeserialize<T>(byte[] bytes, bool skipCustomDeserializer, bool skipSelfDeserializer, ProgressTracker progressTracker)
		{
			return (T)BinaryDeserialize(bytes, typeof(T), skipCustomDeserializer, skipSelfDeserializer, progressTracker);
		}

		/// <summary>
		/// Fills the specified object with serialized data from the specified stream.
		/// </summary>
		/// <typeparam name="T">The type of the object to fill.</typeparam>
		/// <param name="target">The object to fill.</param>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <returns>Returns the filled object.</returns>
		public T BinaryFill<T>(T target, BinaryReader stream)
		{
			return this.BinaryFill(target, stream, null);
		}
		/// <summary>
		/// Fills the specified object with serialized data from the specified stream.
		/// </summary>
		/// <typeparam name="T">The type of the object to fill.</typeparam>
		/// <param name="target">The object to fill.</param>
		/// <param name="stream">The stream containing the serialized components.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the filled object.</returns>
		public T BinaryFill<T>(T target, BinaryReader stream, ProgressTracker progressTracker)
		{
			// The runtime type of target decides which members are read, so target must not be
			// null.
			var di = this.getDeserializationInfo(target.GetType());
			return (T)this.binaryFill(this, target, di, stream, progressTracker);
		}
		#endregion
		#endregion
		#region Xml Deserialization
		#region Public Methods
		/// <summary>
		/// Determines whether the specified type can be xml deserialized without an error.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <returns>Returns true if the object type can be xml deserialized without error, otherwise returns false.</returns>
		public bool CanXmlDeserialize(Type type)
		{
			DeserializationInfo info = this.getDeserializationInfo(type);

			return info.XmlDeserializer != null ||
				info.GenericDeserializer != null ||
				(baseSerializer != null && baseSerializer.CanXmlDeserialize(type)) ||
				(info.DeserializeAsType != null || info.XmlConstructor != null || info.GenericConstructor != null) ||
				info.CanXmlDeserialize;
		}
		/// <summary>
		/// Deserializes the specified type from the specified node.
		/// </summary>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object XmlDeserialize(XmlNode node, Type type)
		{
			return this.XmlDeserialize(node, type, false, false, false, null);
		}
		/// <summary>
		/// Deserializes the specified type from the specified node.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="node">The node containing the serialized components.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T XmlDeserialize<T>(XmlNode node)
		{
			return (T)XmlDeserialize(node, typeof(T));
		}
		/// <summary>
		/// Deserializes the specified type from the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object XmlDeserialize(XmlNode node, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer,
			bool forceNoOption, ProgressTracker progressTracker)
		{
			return this.xmlDeserialize(this, node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker, 1);
		}
		/// <summary>
		/// Deserializes the specified type from the specified node with the specified options.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T XmlDeserialize<T>(XmlNode node, bool skipCustomDeserializer, bool skipSelfDeserializer,
			bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)XmlDeserialize(node, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		/// <summary>
		/// Deserializes the specified type from the specified location in the specified node.
		/// </summary>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to read from.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object XmlDeserialize(XmlNode node, string xpath, Type type)
		{
			return this.XmlDeserialize(node, xpath, type, false, false, false, null);
		}
		/// <summary>
		/// Deserializes the specified type from the specified location in the specified node.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to read from.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T XmlDeserialize<T>(XmlNode node, string xpath)
		{
			return (T)XmlDeserialize(node, xpath, typeof(T));
		}
		/// <summary>
		/// Deserializes the specified type from the specified location in the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to read from.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object XmlDeserialize(XmlNode node, string xpath, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			// The XPath must already match. Unlike serialization, reading never creates nodes and
			// throws if none is found.
			return XmlDeserialize(getNodeAtPath(node, xpath), type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		/// <summary>
		/// Deserializes the specified type from the specified location in the specified node with the specified options.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to read from.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T XmlDeserialize<T>(XmlNode node, string xpath, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)XmlDeserialize(node, xpath, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		/// <summary>
		/// Fills the specified object with serialized data from the specified node.
		/// </summary>
		/// <typeparam name="T">The type of the object to fill.</typeparam>
		/// <param name="target">The object to fill.</param>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <returns>Returns the filled object.</returns>
		public T XmlFill<T>(T target, XmlNode node, bool forceNoOption)
		{
			return this.XmlFill(target, node, String.Empty, forceNoOption);
		}
		/// <summary>
		/// Fills the specified object with serialized data from the specified node.
		/// </summary>
		/// <typeparam name="T">The type of the object to fill.</typeparam>
		/// <param name="target">The object to fill.</param>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to read from.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <returns>Returns the filled object.</returns>
		public T XmlFill<T>(T target, XmlNode node, string xpath, bool forceNoOption)
		{
			return this.XmlFill(target, node, xpath, forceNoOption, null);
		}
		/// <summary>
		/// Fills the specified object with serialized data from the specified node.
		/// </summary>
		/// <typeparam name="T">The type of the object to fill.</typeparam>
		/// <param name="target">The object to fill.</param>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="xpath">An XPath expression relative to the node indicating where to read from.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the filled object.</returns>
		public T XmlFill<T>(T target, XmlNode node, string xpath, bool forceNoOption, ProgressTracker progressTracker)
		{
			// Filling uses the runtime type's member lists. Only members present in the XML are
			// overwritten, unless an optional default applies.
			var di = this.getDeserializationInfo(target.GetType());
			return (T)this.xmlFill(this, target, di, node, xpath, forceNoOption, progressTracker);
		}
		#endregion
		#endregion
		#region Tree Deserialization
		#region Public Methods
		/// <summary>
		/// Determines whether the specified type can be tree deserialized without an error.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <returns>Returns true if the object type can be tree deserialized without error, otherwise returns false.</returns>
		public bool CanTreeDeserialize(Type type)
		{
			DeserializationInfo info = this.getDeserializationInfo(type);

			return info.TreeDeserializer != null ||
				info.GenericDeserializer != null ||
				(baseSerializer != null && baseSerializer.CanTreeDeserialize(type)) ||
				(info.DeserializeAsType != null || info.TreeConstructor != null || info.GenericConstructor != null) ||
				info.CanTreeDeserialize;
		}
		/// <summary>
		/// Deserializes the specified type from the specified node.
		/// </summary>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object TreeDeserialize(INode node, Type type)
		{
			return this.TreeDeserialize(node, type, false, false, false, null);
		}
		/// <summary>
		/// Deserializes the specified type from the specified node.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="node">The node containing the serialized components.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T TreeDeserialize<T>(INode node)
		{
			return (T)TreeDeserialize(node, typeof(T));
		}
		/// <summary>
		/// Deserializes the specified type from the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object TreeDeserialize(INode node, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer,
			bool forceNoOption, ProgressTracker progressTracker)
		{
			return this.treeDeserialize(this, node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker, 1);
		}
		/// <summary>
		/// Deserializes the specified type from the specified node with the specified options.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T TreeDeserialize<T>(INode node, bool skipCustomDeserializer, bool skipSelfDeserializer,
			bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)TreeDeserialize(node, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		/// <summary>
		/// Deserializes the specified type from the specified location relative to the specified node.
		/// </summary>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="path">The path relative to the node indicating where to read from.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object TreeDeserialize(INode node, string path, Type type)
		{
			return this.TreeDeserialize(node, path, type, false, false, false, null);
		}
		/// <summary>
		/// Deserializes the specified type from the specified location relative to the specified node.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="path">The path relative to the node indicating where to read from.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T TreeDeserialize<T>(INode node, string path)
		{
			return (T)TreeDeserialize(node, path, typeof(T));
		}
		/// <summary>
		/// Deserializes the specified type from the specified location relative to the specified node with the specified options.
		/// </summary>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="path">The path relative to the node indicating where to read from.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object TreeDeserialize(INode node, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			// The path must exist. A missing path throws DeserializeException.
			return TreeDeserialize(getNodeAtPath(node, path, true), type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		/// <summary>
		/// Deserializes the specified type from the specified location relative to the specified node with the specified options.
		/// </summary>
		/// <typeparam name="T">The type to deserialize.</typeparam>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="path">The path relative to the node indicating where to read from.</param>
		/// <param name="skipCustomDeserializer">Indicates whether to skip the custom deserializer.</param>
		/// <param name="skipSelfDeserializer">Indicates whether to skip the objects self deserializer.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the deserialized object.</returns>
		public T TreeDeserialize<T>(INode node, string path, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)TreeDeserialize(node, path, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		/// <summary>
		/// Fills the specified object with serialized data from the specified node.
		/// </summary>
		/// <typeparam name="T">The type of the object to fill.</typeparam>
		/// <param name="target">The object to fill.</param>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <returns>Returns the filled object.</returns>
		public T TreeFill<T>(T target, INode node, bool forceNoOption)
		{
			return this.TreeFill(target, node, String.Empty, forceNoOption);
		}
		/// <summary>
		/// Fills the specified object with serialized data from the specified node.
		/// </summary>
		/// <typeparam name="T">The type of the object to fill.</typeparam>
		/// <param name="target">The object to fill.</param>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="path">The path relative to the node indicating where to read from.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <returns>Returns the filled object.</returns>
		public T TreeFill<T>(T target, INode node, string path, bool forceNoOption)
		{
			return this.TreeFill(target, node, path, forceNoOption, null);
		}
		/// <summary>
		/// Fills the specified object with serialized data from the specified node.
		/// </summary>
		/// <typeparam name="T">The type of the object to fill.</typeparam>
		/// <param name="target">The object to fill.</param>
		/// <param name="node">The node containing the serialized components.</param>
		/// <param name="path">The path relative to the node indicating where to read from.</param>
		/// <param name="forceNoOption">Indicates whether to force the deserializer to recognize optional elements that should be missing.</param>
		/// <param name="progressTracker">The progress tracker reporting the status of the deserialization.</param>
		/// <returns>Returns the filled object.</returns>
		public T TreeFill<T>(T target, INode node, string path, bool forceNoOption, ProgressTracker progressTracker)
		{
			// Members whose paths are missing and optional keep their current values in target
			// unless a default is given.
			var di = this.getDeserializationInfo(target.GetType());
			return (T)this.treeFill(this, target, di, node, path, forceNoOption, progressTracker);
		}
		#endregion
		#endregion
		#region Methods
		#region Public Registration Methods
		/// <summary>
		/// Registers the specified custom IGenericSerializer, used in the specified serializer.
		/// </summary>
		/// <param name="s">The serializer to register the custom serializer.</param>
		public void RegisterCustomSerializer(IGenericSerializer s)
		{
			// Types already cached get the new serializer only where no serializer of this kind
			// was chosen yet, so a serializer registered earlier keeps priority even for types
			// cached before this call.
			this.genericSerializers.Add(s);
			foreach (Type type in this.serializationInfo.Keys)
			{
				SerializationInfo info = this.serializationInfo[type];
				if (info.GenericSerializer == null && s.CanSerialize(this, type))
				{
					info.GenericSerializer = s;
				}
			}
		}
		/// <summary>
		/// Registers the specified custom IBinarySerializer, used in the specified serializer.
		/// </summary>
		/// <param name="s">The serializer to register the custom serializer.</param>
		public void RegisterCustomSerializer(IBinarySerializer s)
		{
			// Only empty slots in cached infos are filled. An existing binary serializer for a
			// type is never replaced.
			this.binarySerializers.Add(s);
			foreach (Type type in this.serializationInfo.Keys)
			{
				SerializationInfo info = this.serializationInfo[type];
				if (info.BinarySerializer == null && s.CanSerialize(this, type))
				{
					info.BinarySerializer = s;
				}
			}
		}
		/// <summary>
		/// Registers the specified custom IXmlSerializer, used in the specified serializer.
		/// </summary>
		/// <param name="s">The serializer to register the custom serializer.</param>
		public void RegisterCustomSerializer(IXmlSerializer s)
		{
			// Only cached infos without an XML serializer take the new one.
			this.xmlSerializers.Add(s);
			foreach (Type type in this.serializationInfo.Keys)
			{
				SerializationInfo info = this.serializationInfo[type];
				if (info.XmlSerializer == null && s.CanSerialize(this, type))
				{
					info.XmlSerializer = s;
				}
			}
		}
		/// <summary>
		/// Registers the specified custom ITreeSerializer, used in the specified serializer.
		/// </summary>
		/// <param name="s">The serializer to register the custom serializer.</param>
		public void RegisterCustomSerializer(ITreeSerializer s)
		{
			// Only cached infos without a tree serializer take the new one.
			this.treeSerializers.Add(s);
			foreach (Type type in this.serializationInfo.Keys)
			{
				SerializationInfo info = this.serializationInfo[type];
				if (info.TreeSerializer == null && s.CanSerialize(this, type))
				{
					info.TreeSerializer = s;
				}
			}
		}

		/// <summary>
		/// Registers the specified custom ISerializer, used in the specified serializer.
		/// </summary>
		/// <param name="s">The serializer to register the custom serializer.</param>
		public void RegisterCustomSerializer(ISerializer s)
		{
			// Each `as` cast selects the matching typed overload at compile time, so one object is
			// registered in all three lists.
			this.RegisterCustomSerializer(s as IBinarySerializer);
			this.RegisterCustomSerializer(s as IXmlSerializer);
			this.RegisterCustomSerializer(s as ITreeSerializer);
		}
		/// <summary>
		/// Registers the specified custom ISerializerEx, used in the specified serializer.
		/// </summary>
		/// <param name="s">The serializer to register the custom serializer.</param>
		public void RegisterCustomSerializer(ISerializerEx s)
		{
			// Registers the object as both the three format serializers and a generic one. The
			// format-specific entry takes precedence when serializing.
			this.RegisterCustomSerializer(s as ISerializer);
			this.RegisterCustomSerializer(s as IGenericSerializer);
		}

		/// <summary>
		/// Registers the specified custom IGenericDeserializer, used in the specified deserializer.
		/// </summary>
		/// <param name="d">The deserializer to register the custom deserializer.</param>
		public void RegisterCustomDeserializer(IGenericDeserializer d)
		{
			// Only empty generic slots in cached infos are filled. Earlier registrations keep
			// priority.
			this.genericDeserializers.Add(d);
			foreach (Type type in this.deserializationInfo.Keys)
			{
				DeserializationInfo info = this.deserializationInfo[type];
				if (info.GenericDeserializer == null && d.CanDeserialize(this, type))
				{
					info.GenericDeserializer = d;
				}
			}
		}
		/// <summary>
		/// Registers the specified custom IBinaryDeserializer, used in the specified deserializer.
		/// </summary>
		/// <param name="d">The deserializer to register the custom deserializer.</param>
		public void RegisterCustomDeserializer(IBinaryDeserializer d)
		{
			// Only empty binary slots in cached infos are filled.
			this.binaryDeserializers.Add(d);
			foreach (Type type in this.deserializationInfo.Keys)
			{
				DeserializationInfo info = this.deserializationInfo[type];
				if (info.BinaryDeserializer == null && d.CanDeserialize(this, type))
				{
					info.BinaryDeserializer = d;
				}
			}
		}
		/// <summary>
		/// Registers the specified custom IXmlDeserializer, used in the specified deserializer.
		/// </summary>
		/// <param name="d">The deserializer to register the custom deserializer.</param>
		public void RegisterCustomDeserializer(IXmlDeserializer d)
		{
			// Only empty XML slots in cached infos are filled.
			this.xmlDeserializers.Add(d);
			foreach (Type type in this.deserializationInfo.Keys)
			{
				DeserializationInfo info = this.deserializationInfo[type];
				if (info.XmlDeserializer == null && d.CanDeserialize(this, type))
				{
					info.XmlDeserializer = d;
				}
			}
		}
		/// <summary>
		/// Registers the specified custom ITreeDeserializer, used in the specified deserializer.
		/// </summary>
		/// <param name="d">The deserializer to register the custom deserializer.</param>
		public void RegisterCustomDeserializer(ITreeDeserializer d)
		{
			// Only empty tree slots in cached infos are filled.
			this.treeDeserializers.Add(d);
			foreach (Type type in this.deserializationInfo.Keys)
			{
				DeserializationInfo info = this.deserializationInfo[type];
				if (info.TreeDeserializer == null && d.CanDeserialize(this, type))
				{
					info.TreeDeserializer = d;
				}
			}
		}

		/// <summary>
		/// Registers the specified custom IDeserializer, used in the specified deserializer.
		/// </summary>
		/// <param name="s">The deserializer to register the custom deserializer.</param>
		public void RegisterCustomDeserializer(IDeserializer s)
		{
			// The casts select each typed overload, so the object lands in all three deserializer
			// lists.
			this.RegisterCustomDeserializer(s as IBinaryDeserializer);
			this.RegisterCustomDeserializer(s as IXmlDeserializer);
			this.RegisterCustomDeserializer(s as ITreeDeserializer);
		}
		/// <summary>
		/// Registers the specified custom IDeserializerEx, used in the specified deserializer.
		/// </summary>
		/// <param name="s">The deserializer to register the custom deserializer.</param>
		public void RegisterCustomDeserializer(IDeserializerEx s)
		{
			// The format-specific registrations are checked before the generic one during
			// deserialization.
			this.RegisterCustomDeserializer(s as IDeserializer);
			this.RegisterCustomDeserializer(s as IGenericDeserializer);
		}
		#endregion

		#region Serialize Methods
		#region Binary Serialize Methods
		private void binarySerialize(Serializer s, BinaryWriter stream, object obj, Type type,
			bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker pt, int weight)
		{
			// The info comes from the declared type passed in, so for a field of a base type the
			// base type's serializers and attributes decide how the value is written.
			SerializationInfo info = this.getSerializationInfo(type);
			try
			{
				// Each value takes one step of its parent's range, scaled by its weight. The
				// finally block increments and pops, so the step is counted even when writing
				// fails.
				if (pt != null)
					pt.PushRatio(1, weight);

				lockSerializingObject(obj, info);
				if (info.BinarySerializer != null && !skipCustomSerializer)
				{
					info.BinarySerializer.Serialize(s, stream, obj, type, pt);
				}
				else if (info.GenericSerializer != null && !skipCustomSerializer)
				{
					info.GenericSerializer.Serialize(s, new BinarySerialWriter(stream), obj, type, pt);
				}
				else if (baseSerializer != null)
				{
					baseSerializer.binarySerialize(s, stream, obj, type, 
						skipCustomSerializer, skipSelfSerializer, null, 0);
				}
				else if (info.IsSelfBinarySerializable && !skipSelfSerializer)
				{
					(obj as IBinarySerializable).Serialize(s, stream, pt);
				}				
				else if (info.IsSelfGenericSerializable && !skipSelfSerializer)
				{
					(obj as IGenericSerializable).Serialize(s, new BinarySerialWriter(stream), pt);
				}
				else if (info.CanBinarySerialize)
				{
					this.binaryDump(s, obj, info, stream, pt);
				}
				else
				{
					throw new SerializeException("Serialization of objects of type " + obj.GetType().FullName + " to binary streams is not supported.");
				}
			}
			catch (SerializeException)
			{
				// SerializeException passes through unchanged, so only the innermost failure is
				// wrapped with context.
				throw;
			}
			catch (Exception ex)
			{
				throw new SerializeException("Serialization to binary stream failed.", ex);
			}
			finally { unlockSerializingObject(obj, info);
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
		}
		private void binaryDump(Serializer s, object obj, SerializationInfo si, BinaryWriter stream, ProgressTracker pt)
		{
			// Dumping needs an instance to read members from. A null member value reached through
			// binarySerialize is handled by whichever serializer its declared type gets.
			if (obj == null)
				throw new ArgumentNullException("obj", "Cannot dump null objects.");
			try
			{
				if (pt != null)
					pt.PushRatio(si.BinarySerialFields.Length + si.BinarySerialProperties.Length);
				// Binary output has no names: members are written in reflection order, fields
				// before properties. binaryFill must read them in the same order, so the two
				// member lists must match for a value to survive a round trip.
				foreach (FieldSerializationInfo fi in si.BinarySerialFields)
				{
					s.binarySerialize(s, stream, fi.Field.GetValue(obj), fi.Field.FieldType, false, false, pt, fi.Weight);
					if (pt != null)
						pt.Increment();
				}
				foreach (PropertySerializationInfo pi in si.BinarySerialProperties)
				{
					// A write-only property writes nothing, but the progress step is still
					// counted. Binary reads must use the same member list so the positions in the
					// stream line up.
					if (pi.Property.CanRead)
						s.binarySerialize(s, stream, pi.Property.GetValue(obj, null), pi.Property.PropertyType, false, false, pt, pi.Weight);
					if (pt != null)
						pt.Increment();
				}
			}
			catch (SerializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SerializeException("Serialization to binary stream failed.", ex);
			}
			finally
			{
				if (pt != null)
					pt.PopRatio();
			}
		}
		#endregion
		#region Xml Serialize Methods
		private void xmlSerialize(Serializer s, XmlNode node, object obj, Type type,
			bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker pt, int weight)
		{
			// Unlike the binary and tree paths, the info is looked up by the runtime type of obj,
			// not by the declared type. A subclass's own serializers and attributes therefore
			// apply even when the field type is its base class. A null takes the declared type.
			SerializationInfo info = this.getSerializationInfo(obj != null ? obj.GetType() : type);
			try
			{
				if (pt != null)
					pt.PushRatio(1, weight);

				// The object and its Lock-marked members stay locked while every branch below
				// runs. The matching unlock in finally releases them even when a branch throws.
				lockSerializingObject(obj, info);
				if (info.XmlSerializer != null && !skipCustomSerializer)
				{
					info.XmlSerializer.Serialize(s, node, obj, type, pt);
				}
				else if (info.GenericSerializer != null && !skipCustomSerializer)
				{
					info.GenericSerializer.Serialize(s, new XmlSerialWriter(node), obj, type, pt);
				}
				else if (baseSerializer != null)
				{
					// The outer Serializer s is passed, so member values the base writes are
					// routed through s again. With a null tracker and weight 0 the base reports
					// nothing, and this method's finally counts the value once.
					baseSerializer.xmlSerialize(s, node, obj, type, skipCustomSerializer, skipSelfSerializer, null, 0);
				}
				else if (info.IsSelfXmlSerializable && !skipSelfSerializer)
				{
					(obj as IXmlSerializable).Serialize(s, node, pt);
				}				
				else if (info.IsSelfGenericSerializable && !skipSelfSerializer)
				{
					(obj as IGenericSerializable).Serialize(s, new XmlSerialWriter(node), pt);
				}
				else if (info.CanXmlSerialize)
				{
					try
					{
						// Monitor locks are reentrant, so taking the same locks again inside the
						// outer lock only nests them. The unlock in this finally and the one in
						// the outer finally keep enter and exit counts equal.
						lockSerializingObject(obj, info);
						this.xmlDump(s, obj, info, node, String.Empty, pt);
					}
					finally
					{
						unlockSerializingObject(obj, info);
					}
				}
				else
				{
					throw new SerializeException("Serialization of objects of type " + obj.GetType().FullName + " to xml nodes is not supported.");
				}
			}
			catch (SerializeException)
			{
				throw;
			}	
			catch (Exception ex)
			{
				throw new SerializeException("Serialization to xml node \"" + node.Name + "\" failed.", ex);
			}
			finally
			{
				unlockSerializingObject(obj, info);
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
		}
		private void xmlDump(Serializer s, object obj, SerializationInfo si, XmlNode node, string xpath, ProgressTracker pt)
		{
			if (obj == null)
				throw new ArgumentNullException("obj", "Cannot dump null objects.");
			try
			{
				if (pt != null)
					pt.PushRatio(si.XmlSerialFields.Length + si.XmlSerialProperties.Length);
				// All members are written relative to the node at xpath, which is created if
				// missing. Each member then gets its own child named by its alias.
				node = findWritableNode(node, xpath);
				foreach (FieldSerializationInfo fi in si.XmlSerialFields)
				{
					// A missing child element for the alias is created, so the first write of an
					// object builds its XML structure.
					s.xmlSerialize(s, findWritableNode(node, fi.Alias), fi.Field.GetValue(obj), fi.Field.FieldType, false, false, pt, fi.Weight);
					if (pt != null)
						pt.Increment();
				}
				foreach (PropertySerializationInfo pi in si.XmlSerialProperties)
				{
					if (pi.Property.CanRead)
						s.xmlSerialize(s, findWritableNode(node, pi.Alias), pi.Property.GetValue(obj, null), pi.Property.PropertyType, false, false, pt, pi.Weight);
					if (pt != null)
						pt.Increment();
				}
			}
			catch (SerializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SerializeException("Serialization to xpath \"" + xpath + "\" failed.", ex);
			}
			finally
			{
				if (pt != null)
					pt.PopRatio();
			}
		}
		#endregion
		#region Tree Serialize Methods
		private void treeSerialize(Serializer s, INode node, object obj, Type type,
			bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker pt, int weight)
		{
			// The declared type decides the serializer here, as on the binary path.
			SerializationInfo info = this.getSerializationInfo(type);
			try
			{
				if (pt != null)
					pt.PushRatio(1, weight);

				if (info.TreeSerializer != null && !skipCustomSerializer)
				{
					info.TreeSerializer.Serialize(s, node, obj, type, pt);
				}
				else if (info.GenericSerializer != null && !skipCustomSerializer)
				{
					// The generic writer is built from the file root and this node's full path,
					// not from the node object, so it addresses the same location by path.
					info.GenericSerializer.Serialize(s, new TreeSerialWriter(node.FileRoot, node.FullPath), obj, type, pt);
				}
				else if (baseSerializer != null)
				{
					// Nested values come back through s. The base call reports no progress; only
					// this level's Increment counts the value.
					baseSerializer.treeSerialize(s, node, obj, type, skipCustomSerializer, skipSelfSerializer, null, 0);
				}
				else if (info.IsSelfTreeSerializable && !skipSelfSerializer)
				{
					(obj as ITreeSerializable).Serialize(s, node, pt);
				}				
				else if (info.IsSelfGenericSerializable && !skipSelfSerializer)
				{
					(obj as IGenericSerializable).Serialize(s, new TreeSerialWriter(node.FileRoot, node.FullPath), pt);
				}
				else if (info.CanTreeSerialize)
				{
					try
					{
						// The locks are taken only around the attribute-driven dump. Custom, base
						// and self serializers on the tree path run without them.
						lockSerializingObject(obj, info);
						this.treeDump(s, obj, info, node, String.Empty, pt);
					}
					finally
					{
						unlockSerializingObject(obj, info);
					}
				}
				else
				{
					throw new SerializeException("Serialization of objects of type " + obj.GetType().FullName + " to tree nodes is not supported.");
				}
			}
			catch (SerializeException)
			{
				throw;
			}	
			catch (Exception ex)
			{
				throw new SerializeException("Serialization to node at path \"" + node.FullPath + "\" failed.", ex);
			}
			finally
			{
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
		}
		private void treeDump(Serializer s, object obj, SerializationInfo si, INode node, string path, ProgressTracker pt)
		{
			if (obj == null)
				throw new ArgumentNullException("obj", "Cannot dump null objects.");
			try
			{
				if (pt != null)
					pt.PushRatio(si.TreeSerialFields.Length + si.TreeSerialProperties.Length);
				// The target node is created if needed. Each member then gets its own child node,
				// named by its alias.
				node = node.MakeAtPath(path);
				foreach (FieldSerializationInfo fi in si.TreeSerialFields)
				{
					// Node.MakeAtPath takes node by ref and may move it. The parent and name are
					// saved so node can be reset to this object's node before the next member.
					string name = (node.Parent != null) ? node.Name : null;
					Parent parent = node.Parent;
					s.treeSerialize(s, Node.MakeAtPath(ref node, fi.Alias), fi.Field.GetValue(obj), fi.Field.FieldType, false, false, pt, fi.Weight);
					if (pt != null)
						pt.Increment();
					// Resets node to the object's own node. When the object's node has no parent,
					// name is null and no reset happens.
					if (name != null)
						node = parent[name];
				}
				foreach (PropertySerializationInfo pi in si.TreeSerialProperties)
				{
					// The same save-and-reset as for fields. It runs even for unreadable
					// properties, so node is reset on every pass.
					string name = (node.Parent != null) ? node.Name : null;
					Parent parent = node.Parent;
					if (pi.Property.CanRead)
						s.treeSerialize(s, Node.MakeAtPath(ref node, pi.Alias), pi.Property.GetValue(obj, null), pi.Property.PropertyType, false, false, pt, pi.Weight);
					if (pt != null)
						pt.Increment();
					if (name != null)
						node = parent[name];
				}
			}
			catch (SerializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SerializeException("Serialization to path \"" + path + "\" relative to node at path \"" + node.FullPath + "\" failed.", ex);
			}
			finally
			{
				if (pt != null)
					pt.PopRatio();
			}
		}
		#endregion
		#endregion
		#region Deserialize Methods
		#region Binary Deserialize Methods
		private object binaryDeserialize(Serializer s, BinaryReader stream, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, ProgressTracker pt, int weight)
		{
			try
			{
				// Same progress contract as serialization: push one weighted step, and finally
				// increment and pop, even on failure.
				if (pt != null)
					pt.PushRatio(1, weight);

				DeserializationInfo info = this.getDeserializationInfo(type);
				if (info.BinaryDeserializer != null && !skipCustomDeserializer)
				{
					return info.BinaryDeserializer.Deserialize(s, stream, type, pt);
				}
				else if (info.GenericDeserializer != null && !skipCustomDeserializer)
				{
					return info.GenericDeserializer.Deserialize(s, new BinarySerialReader(stream), type, pt);
				}
				else if (baseSerializer != null)
				{
					// Like the serializing paths, a set base serializer handles every type that
					// has no custom deserializer registered on this instance. DeserializeAs,
					// constructors and auto-fill below are then never used here.
					return baseSerializer.binaryDeserialize(s, stream, type, 
						skipCustomDeserializer, skipSelfDeserializer, null, 0);
				}
				else if (info.DeserializeAsType != null)
				{
					// The substitute type is read with both skip flags cleared, so its own custom
					// deserializer or constructor applies. It is read without a tracker, so it
					// costs no extra progress.
					return this.binaryDeserialize(s, stream, info.DeserializeAsType, false, false, null, 0);
				}
				else if (info.BinaryConstructor != null && !skipSelfDeserializer)
				{
					// The constructor receives the outer Serializer s, so nested reads inside it
					// use s's registrations and store.
					object[] pars = {s, stream, pt};
					
					return info.BinaryConstructor.Invoke(pars);
				}
				else if (info.GenericConstructor != null && !skipSelfDeserializer)
				{
					object[] pars = {s, new BinarySerialReader(stream), pt};
					
					return info.GenericConstructor.Invoke(pars);
				}
				else if (info.CanBinaryDeserialize)
				{
					// GetSafeUninitializedObject runs no constructor, so field initializers and
					// constructor logic never run. Members not listed for binary reading keep
					// their default values, and AfterAutoDeserialize is the only hook for fixing
					// the object up.
					object obj = FormatterServices.GetSafeUninitializedObject(type);
					obj = this.binaryFill(s, obj, info, stream, pt);
					// The hook runs after every listed member has been read.
					if (info.ImplementsAutoDeserializable)
					{
						(obj as IAutoDeserializable).AfterAutoDeserialize(s);
					}
					return obj;
				}
				else
				{
					throw new DeserializeException("Deserialization of objects of type " + type.FullName + " from binary streams is not supported.");
				}
			}
			catch (DeserializeException)
			{
				// Rethrown as is so nested failures are not wrapped once per level.
				throw;
			}
			catch (Exception ex)
			{
				throw new DeserializeException("Deserialization from binary stream failed.", ex);
			}
			finally
			{
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
		}
		private object binaryFill(Serializer s, object target, DeserializationInfo di, BinaryReader stream, ProgressTracker pt)
		{
			if (target == null)
				throw new ArgumentNullException("target", "Cannot fill null objects.");
			try
			{
				if (pt != null)
					pt.PushRatio(di.BinarySerialFields.Length + di.BinarySerialProperties.Length);
				// Reads in the same order binaryDump writes: fields first, then properties. The
				// stream carries no names, so a type whose members differ between write and read
				// shifts every value after that point.
				foreach (FieldDeserializationInfo fi in di.BinarySerialFields)
				{
					fi.Field.SetValue(target, s.binaryDeserialize(s, stream, fi.Field.FieldType, false, false, pt, fi.Weight));
					if (pt != null)
						pt.Increment();
				}
				foreach (PropertyDeserializationInfo pi in di.BinarySerialProperties)
				{
					// A property that cannot be written is skipped without reading anything. If
					// the writer did write a value for it, later members read shifted data.
					if (pi.Property.CanWrite)
						pi.Property.SetValue(target, s.binaryDeserialize(s, stream, pi.Property.PropertyType, false, false, pt, pi.Weight), null);
					if (pt != null)
						pt.Increment();
				}
				return target;
			}
			catch (DeserializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new DeserializeException("Deserialization from binary stream failed.", ex);
			}
			finally
			{
				if (pt != null)
					pt.PopRatio();
			}
		}
		#endregion
		#region Xml Deserialize Methods
		private object xmlDeserialize(Serializer s, XmlNode node, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker pt, int weight)
		{
			// Set only on the auto path, so filling happens after the object is stored and only
			// for objects built uninitialized.
			bool fillUninitializedObject = false;
			try
			{
				if (pt != null)
					pt.PushRatio(1, weight);

				DeserializationInfo info = this.getDeserializationInfo(type);

				// Objects of types marked DeserializeOnce are looked up here before anything is
				// built, so a node that was already read returns the same instance. The lookup is
				// bypassed whenever a skip flag or forceNoOption is set, because those calls ask
				// for a different result from the one that would be stored.
				if (info.Store && !skipCustomDeserializer && !skipSelfDeserializer && !forceNoOption)
				{
					var storedObject = StoredObject.GetStoredObject(storedObjects, type, node);
					if (storedObject != null)
					{
						return storedObject;
					}
				}

				object obj;
				
				if (info.XmlDeserializer != null && !skipCustomDeserializer)
				{
					obj = info.XmlDeserializer.Deserialize(s, node, type, pt);
				}
				else if (info.GenericDeserializer != null && !skipCustomDeserializer)
				{
					obj = info.GenericDeserializer.Deserialize(s, new XmlSerialReader(node), type, pt);
				}
				else if (baseSerializer != null)
				{
					// The base branch returns at once, so anything the base builds is neither
					// saved in this instance's store nor filled here. The base keeps its own
					// storedObjects.
					return baseSerializer.xmlDeserialize(s, node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, null, 0);
				}
				else if (info.DeserializeAsType != null)
				{
					// The substitute type keeps forceNoOption but always clears the skip flags.
					// With a null tracker and weight 0, this call's own Increment is the only
					// progress step.
					obj = this.xmlDeserialize(s, node, info.DeserializeAsType, false, false, forceNoOption, null, 0);
				}
				else if (info.XmlConstructor != null && !skipSelfDeserializer)
				{
					object[] pars = {s, node, pt};

					obj = info.XmlConstructor.Invoke(pars);
				}
				else if (info.GenericConstructor != null && !skipSelfDeserializer)
				{
					object[] pars = {s, new XmlSerialReader(node), pt};

					obj = info.GenericConstructor.Invoke(pars);
				}
				else if (info.CanXmlDeserialize)
				{
					// No constructor runs here either. The object stays empty until xmlFill below,
					// and that fill happens only after the store has saved it.
					obj = FormatterServices.GetSafeUninitializedObject(type);
					fillUninitializedObject = true;
				}
				else
				{
					throw new DeserializeException("Deserialization of objects of type " + type.FullName + " from xml nodes is not supported.");
				}

				// The object is stored before xmlFill runs, not after. While its own members are
				// being filled, any nested reference to the same node finds this instance instead
				// of starting a second, endless deserialization.
				if (info.Store && !skipCustomDeserializer && !skipSelfDeserializer && !forceNoOption)
				{
					StoredObject.SaveStoredObject(storedObjects, obj, node);
				}

				if (fillUninitializedObject)
				{
					obj = this.xmlFill(s, obj, info, node, String.Empty, forceNoOption, pt);
					if (info.ImplementsAutoDeserializable)
					{
						(obj as IAutoDeserializable).AfterAutoDeserialize(s);
					}
				}

				return obj;
			}
			catch (DeserializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new DeserializeException("Deserialization from node \"" + node.Name + "\" failed.", ex);
			}
			finally
			{
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
		}
		private object xmlFill(Serializer s, object target, DeserializationInfo di, XmlNode node, string xpath, bool forceNoOption, ProgressTracker pt)
		{
			if (target == null)
				throw new ArgumentNullException("target", "Cannot fill null objects.");
			try
			{
				if (pt != null)
					pt.PushRatio(di.XmlSerialFields.Length + di.XmlSerialProperties.Length);
				// An empty xpath reads from the node itself. Otherwise SelectSingleNode may return
				// null, and that null fails on the first member lookup.
				node = (xpath == String.Empty) ? node : node.SelectSingleNode(xpath);
				foreach (FieldDeserializationInfo fi in di.XmlSerialFields)
				{
					// Presence is tested first, so a missing optional member can fall back to its
					// default instead of throwing from getNodeAtPath.
					XmlNode child = node.SelectSingleNode(fi.Alias);
					if (child != null)
					{
						fi.Field.SetValue(target, s.xmlDeserialize(s, getNodeAtPath(node, fi.Alias), fi.Field.FieldType, false, false, false, pt, fi.Weight));
					}
					else if (fi.Optional && !forceNoOption)
					{
						OptionalAttribute oa = getAttribute(fi.Field, typeof(OptionalAttribute)) as OptionalAttribute;
						if (oa.HasDefaultValue)
							fi.Field.SetValue(target, oa.DefaultValue);
					}
					else
					{
						throw new DeserializeException("Unable to find node for non-optional field \"" + fi.Alias + "\" in node \"" + node.Name + "\".");
					}
					if (pt != null)
						pt.Increment();
				}
				foreach (PropertyDeserializationInfo pi in di.XmlSerialProperties)
				{
					// Read-only properties are skipped entirely, even when their element is
					// missing, and they never raise the non-optional error.
					if (pi.Property.CanWrite)
					{
						XmlNode child = node.SelectSingleNode(pi.Alias);
						if (child != null)
						{
							pi.Property.SetValue(target, s.xmlDeserialize(s, getNodeAtPath(node, pi.Alias), pi.Property.PropertyType, false, false, false, pt, pi.Weight), null);
						}
						else if (pi.Optional && !forceNoOption)
						{
							OptionalAttribute oa = getAttribute(pi.Property, typeof(OptionalAttribute)) as OptionalAttribute;
							if (oa.HasDefaultValue)
								pi.Property.SetValue(target, oa.DefaultValue, null);
						}
						else
						{
							throw new DeserializeException("Unable to find node for non-optional property \"" + pi.Alias + "\" in node \"" + node.Name + "\".");
						}
					}
					if (pt != null)
						pt.Increment();
				}
				return target;
			}
			catch (DeserializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new DeserializeException("Deserialization from xpath \"" + xpath + "\" failed.", ex);
			}
			finally
			{
				if (pt != null)
					pt.PopRatio();
			}
		}
		#endregion
		#region Tree Deserialize Methods
		private object treeDeserialize(Serializer s, INode node, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker pt, int weight)
		{
			bool fillUninitializedObject = false;
			try
			{
				if (pt != null)
					pt.PushRatio(1, weight);

				DeserializationInfo info = this.getDeserializationInfo(type);
				// References are followed to their final target before the store lookup. Every
				// path that reaches one target therefore shares a single key and a single stored
				// object.
				if (node is Reference)
					node = (node as Reference).FindFinalTarget();

				if (info.Store && !skipCustomDeserializer && !skipSelfDeserializer && !forceNoOption)
				{
					var storedObject = StoredObject.GetStoredObject(storedObjects, type, node);
					if (storedObject != null)
					{
						return storedObject;
					}
				}

				object obj;

				if (info.TreeDeserializer != null && !skipCustomDeserializer)
				{
					obj = info.TreeDeserializer.Deserialize(s, node, type, pt);
				}
				else if (info.GenericDeserializer != null && !skipCustomDeserializer)
				{
					obj = info.GenericDeserializer.Deserialize(s, new TreeSerialReader(node), type, pt);
				}
				else if (baseSerializer != null)
				{
					// The base branch returns directly, so this instance's store is neither
					// checked again nor updated for objects the base builds.
					return baseSerializer.treeDeserialize(s, node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, null, 0);
				}
				else if (info.DeserializeAsType != null)
				{
					// DeserializeAs redirects to the substitute type with skip flags cleared and
					// no progress of its own. The result is still stored under the requested
					// type's node below.
					obj = this.treeDeserialize(s, node, info.DeserializeAsType, false, false, forceNoOption, null, 0);
				}
				else if (info.TreeConstructor != null && !skipSelfDeserializer)
				{
					object[] pars = {s, node, pt};

					obj = info.TreeConstructor.Invoke(pars);
				}
				else if (info.GenericConstructor != null && !skipSelfDeserializer)
				{
					object[] pars = {s, new TreeSerialReader(node), pt};

					obj = info.GenericConstructor.Invoke(pars);
				}
				else if (info.CanTreeDeserialize)
				{
					// The object is created without a constructor and filled only after it has
					// been stored. Members that are absent and optional keep their zero or default
					// values unless OptionalAttribute gives a default.
					obj = FormatterServices.GetSafeUninitializedObject(type);
					fillUninitializedObject = true;
				}
				else
				{
					throw new DeserializeException("Deserialization of objects of type " + type.FullName + " from tree nodes is not supported.");
				}

				// The object is stored before treeFill for the same reason as in xmlDeserialize: a
				// cyclic reference met while filling resolves to this instance instead of
				// recursing again. The skip flags and forceNoOption bypass the store just as they
				// bypass the lookup.
				if (info.Store && !skipCustomDeserializer && !skipSelfDeserializer && !forceNoOption)
				{
					StoredObject.SaveStoredObject(storedObjects, obj, node);
				}

				if (fillUninitializedObject)
				{
					obj = this.treeFill(s, obj, info, node, String.Empty, forceNoOption, pt);
					if (info.ImplementsAutoDeserializable)
					{
						(obj as IAutoDeserializable).AfterAutoDeserialize(s);
					}
				}

				return obj;
			}
			catch (DeserializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new DeserializeException("Deserialization from node at path \"" + node.FullPath + "\" failed.", ex);
			}
			finally
			{
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
		}
		private object treeFill(Serializer s, object target, DeserializationInfo di, INode node, string path, bool forceNoOption, ProgressTracker pt)
		{
			if (target == null)
				throw new ArgumentNullException("target", "Cannot fill null objects.");
			try
			{
				if (pt != null)
					pt.PushRatio(di.TreeSerialFields.Length + di.TreeSerialProperties.Length);
				// An empty path resolves to the node itself. A missing path throws
				// DeserializeException instead of returning null.
				node = getNodeAtPath(node, path, true);
				foreach (FieldDeserializationInfo fi in di.TreeSerialFields)
				{
					// The path is validated first so that absent optional members do not throw
					// from getNodeAtPath.
					if (existsNodeAtPath(node, fi.Alias))
					{
						fi.Field.SetValue(target, s.treeDeserialize(s, getNodeAtPath(node, fi.Alias, true), fi.Field.FieldType, false, false, false, pt, fi.Weight));
					}
					else if (fi.Optional && !forceNoOption)
					{
						OptionalAttribute oa = getAttribute(fi.Field, typeof(OptionalAttribute)) as OptionalAttribute;
						if (oa.HasDefaultValue)
						{
							fi.Field.SetValue(target, oa.DefaultValue);
						}
					}
					else
					{
						throw new DeserializeException("Unable to find node for non-optional field \"" + fi.Alias + "\" in node at path \"" + node.FullPath + "\".");
					}
					if (pt != null)
						pt.Increment();
				}
				foreach (PropertyDeserializationInfo pi in di.TreeSerialProperties)
				{
					// Properties that cannot be written are ignored here whether or not their node
					// exists.
					if (pi.Property.CanWrite)
					{
						if (existsNodeAtPath(node, pi.Alias))
						{
							pi.Property.SetValue(target, s.treeDeserialize(s, getNodeAtPath(node, pi.Alias, true), pi.Property.PropertyType, false, false, false, pt, pi.Weight), null);
						}
						else if (pi.Optional && !forceNoOption)
						{
							OptionalAttribute oa = getAttribute(pi.Property, typeof(OptionalAttribute)) as OptionalAttribute;
							if (oa.HasDefaultValue)
							{
								pi.Property.SetValue(target, oa.DefaultValue, null);
							}
						}
						else
						{
							throw new DeserializeException("Unable to find node for non-optional property \"" + pi.Alias + "\" in node at path \"" + node.FullPath + "\".");
						}
					}
					if (pt != null)
						pt.Increment();
				}
				return target;
			}
			catch (DeserializeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new DeserializeException("Deserialization from path \"" + path + "\" relative to node at path \"" + node.FullPath + "\" failed.", ex);
			}
			finally
			{
				if (pt != null)
					pt.PopRatio();
			}
		}
		#endregion
		#endregion
		#region Private Methods
		/// <summary>
		/// Built once per type and cached. Later registrations only fill serializer slots that are
		/// still empty. Attributes are read with inherit false, so markers placed on a base type do
		/// not carry over to a derived type.
		/// </summary>
		private SerializationInfo getSerializationInfo(Type type)
		{
			if (this.serializationInfo.ContainsKey(type))
				return this.serializationInfo[type];
			
			SerializationInfo info = new SerializationInfo();
			info.GenericSerializer = this.getGenericSerializer(type);
			info.BinarySerializer = this.getBinarySerializer(type);
			info.XmlSerializer = this.getXmlSerializer(type);
			info.TreeSerializer = this.getTreeSerializer(type);
			info.IsSelfGenericSerializable = typeof(IGenericSerializable).IsAssignableFrom(type);
			info.IsSelfBinarySerializable = typeof(IBinarySerializable).IsAssignableFrom(type);
			info.IsSelfXmlSerializable = typeof(IXmlSerializable).IsAssignableFrom(type);
			info.IsSelfTreeSerializable = typeof(ITreeSerializable).IsAssignableFrom(type);
			// AutoSerializable turns on all three formats. When it is present, the per-format Auto
			// attributes are not consulted.
			if (this.hasAttribute(type, typeof(AutoSerializableAttribute)))
			{
				info.CanBinarySerialize = true;
				info.CanXmlSerialize = true;
				info.CanTreeSerialize = true;
			}
			else
			{
				info.CanBinarySerialize = this.hasAttribute(type, typeof(AutoBinarySerializableAttribute));
				info.CanXmlSerialize = this.hasAttribute(type, typeof(AutoXmlSerializableAttribute));
				info.CanTreeSerialize = this.hasAttribute(type, typeof(AutoTreeSerializableAttribute));
			}
			List<FieldSerializationInfo> binarySerialFields = new List<FieldSerializationInfo>();
			List<FieldSerializationInfo> xmlSerialFields = new List<FieldSerializationInfo>();
			List<FieldSerializationInfo> treeSerialFields = new List<FieldSerializationInfo>();
			List<FieldInfo> lockFields = new List<FieldInfo>();
			// The flags include non-public but exclude static members. Reflection order decides
			// the binary layout, so reordering declarations changes the binary format.
			foreach (FieldInfo fi in type.GetFields(flags))
			{
				FieldSerializationInfo fsi = new FieldSerializationInfo();
				fsi.Field = fi;
				if (this.hasAttribute(fi, typeof(AliasAttribute)))
					fsi.Alias = (this.getAttribute(fi, typeof(AliasAttribute)) as AliasAttribute).Alias;
				else
					fsi.Alias = fi.Name;
				// A general Serial attribute overrides the per-format ones. When it is present,
				// Binary, Xml and Tree attributes on the same member are ignored, and Write false
				// leaves the member out of every format.
				if (this.hasAttribute(fi, typeof(SerialAttribute)))
				{
					SerialAttribute sa = (SerialAttribute)this.getAttribute(fi, typeof(SerialAttribute));
					if (sa.Write)
					{
						binarySerialFields.Add(fsi);
						xmlSerialFields.Add(fsi);
						treeSerialFields.Add(fsi);
					}
				}
				else
				{
					if (this.hasAttribute(fi, typeof(BinarySerialAttribute)))
					{
						BinarySerialAttribute bsa = (BinarySerialAttribute)this.getAttribute(fi, typeof(BinarySerialAttribute));
						if (bsa.Write)
							binarySerialFields.Add(fsi);
					}
					if (this.hasAttribute(fi, typeof(XmlSerialAttribute)))
					{
						XmlSerialAttribute xsa = (XmlSerialAttribute)this.getAttribute(fi, typeof(XmlSerialAttribute));
						if (xsa.Write)
							xmlSerialFields.Add(fsi);
					}
					if (this.hasAttribute(fi, typeof(TreeSerialAttribute)))
					{
						TreeSerialAttribute tsa = (TreeSerialAttribute)this.getAttribute(fi, typeof(TreeSerialAttribute));
						if (tsa.Write)
							treeSerialFields.Add(fsi);
					}
				}
				// Members without a ProgressWeight attribute count as weight 1 in progress
				// reporting.
				if (this.hasAttribute(fi, typeof(ProgressWeightAttribute)))
				{
					ProgressWeightAttribute pwa = this.getAttribute(fi, typeof(ProgressWeightAttribute)) as ProgressWeightAttribute;
					fsi.Weight = pwa.Weight;
				}
				else
					fsi.Weight = 1;
				// Lock-marked fields are collected whether or not the field is serialized. Their
				// values are locked while the owning object is written.
				if (this.hasAttribute(fi, typeof(LockAttribute)))
				{
					lockFields.Add(fi);
				}
			}
			info.BinarySerialFields = binarySerialFields.ToArray();
			info.XmlSerialFields = xmlSerialFields.ToArray();
			info.TreeSerialFields = treeSerialFields.ToArray();
			List<PropertySerializationInfo> binarySerialProperties = new List<PropertySerializationInfo>();
			List<PropertySerializationInfo> xmlSerialProperties = new List<PropertySerializationInfo>();
			List<PropertySerializationInfo> treeSerialProperties = new List<PropertySerializationInfo>();
			List<PropertyInfo> lockProperties = new List<PropertyInfo>();
			foreach (PropertyInfo pi in type.GetProperties(flags))
			{
				PropertySerializationInfo psi = new PropertySerializationInfo();
				psi.Property = pi;
				if (this.hasAttribute(pi, typeof(AliasAttribute)))
					psi.Alias = (this.getAttribute(pi, typeof(AliasAttribute)) as AliasAttribute).Alias;
				else
					psi.Alias = pi.Name;
				if (this.hasAttribute(pi, typeof(SerialAttribute)))
				{
					SerialAttribute sa = (SerialAttribute)this.getAttribute(pi, typeof(SerialAttribute));
					if (sa.Write)
					{
						binarySerialProperties.Add(psi);
						xmlSerialProperties.Add(psi);
						treeSerialProperties.Add(psi);
					}
				}
				else
				{
					if (this.hasAttribute(pi, typeof(BinarySerialAttribute)))
					{
						BinarySerialAttribute bsa = (BinarySerialAttribute)this.getAttribute(pi, typeof(BinarySerialAttribute));
						if (bsa.Write)
							binarySerialProperties.Add(psi);
					}
					if (this.hasAttribute(pi, typeof(XmlSerialAttribute)))
					{
						XmlSerialAttribute xsa = (XmlSerialAttribute)this.getAttribute(pi, typeof(XmlSerialAttribute));
						if (xsa.Write)
							xmlSerialProperties.Add(psi);
					}
					if (this.hasAttribute(pi, typeof(TreeSerialAttribute)))
					{
						TreeSerialAttribute tsa = (TreeSerialAttribute)this.getAttribute(pi, typeof(TreeSerialAttribute));
						if (tsa.Write)
							treeSerialProperties.Add(psi);
					}
				}
				if (this.hasAttribute(pi, typeof(ProgressWeightAttribute)))
				{
					ProgressWeightAttribute pwa = this.getAttribute(pi, typeof(ProgressWeightAttribute)) as ProgressWeightAttribute;
					psi.Weight = pwa.Weight;
				}
				else
					psi.Weight = 1;
				if (this.hasAttribute(pi, typeof(LockAttribute)))
				{
					lockProperties.Add(pi);
				}
			}
			info.BinarySerialProperties = binarySerialProperties.ToArray();
			info.XmlSerialProperties = xmlSerialProperties.ToArray();
			info.TreeSerialProperties = treeSerialProperties.ToArray();
			// The object itself is locked when its type carries LockAttribute. The type attribute
			// is read without inheritance.
			info.ShouldLockSelf = this.hasAttribute(type, typeof(LockAttribute));
			info.LockFields = lockFields.ToArray();
			info.LockProperties = lockProperties.ToArray();
			this.serializationInfo.Add(type, info);
			return info;
		}
		/// <summary>
		/// Built once per type and cached, using the same attribute rules as getSerializationInfo
		/// but with the Read flags. Members whose Read and Write flags differ can make the member
		/// lists for writing and reading disagree.
		/// </summary>
		private DeserializationInfo getDeserializationInfo(Type type)
		{
			if (this.deserializationInfo.ContainsKey(type))
				return this.deserializationInfo[type];
			
			DeserializationInfo info = new DeserializationInfo();
			info.GenericDeserializer = this.getGenericDeserializer(type);
			info.BinaryDeserializer = this.getBinaryDeserializer(type);
			info.XmlDeserializer = this.getXmlDeserializer(type);
			info.TreeDeserializer = this.getTreeDeserializer(type);
			// GetConstructor finds only public instance constructors with exactly this signature.
			// Other constructor shapes are not used.
			info.GenericConstructor = type.GetConstructor(new Type[] { typeof(Serializer), typeof(SerialReader), typeof(ProgressTracker) });
			info.BinaryConstructor = type.GetConstructor(new Type[] { typeof(Serializer), typeof(BinaryReader), typeof(ProgressTracker) });
			info.XmlConstructor = type.GetConstructor(new Type[] { typeof(Serializer), typeof(XmlNode), typeof(ProgressTracker) });
			info.TreeConstructor = type.GetConstructor(new Type[] { typeof(Serializer), typeof(INode), typeof(ProgressTracker) });
			// DeserializeAs, when present, replaces this type in every format, but only after
			// custom deserializers and a base serializer have been checked.
			if (this.hasAttribute(type, typeof(DeserializeAsAttribute)))
			{
				DeserializeAsAttribute daa = this.getAttribute(type, typeof(DeserializeAsAttribute)) as DeserializeAsAttribute;
				info.DeserializeAsType = daa.Type;
			}
			else
				info.DeserializeAsType = null;
			if (this.hasAttribute(type, typeof(AutoSerializableAttribute)))
			{
				info.CanBinaryDeserialize = true;
				info.CanXmlDeserialize = true;
				info.CanTreeDeserialize = true;
			}
			else
			{
				info.CanBinaryDeserialize = this.hasAttribute(type, typeof(AutoBinarySerializableAttribute));
				info.CanXmlDeserialize = this.hasAttribute(type, typeof(AutoXmlSerializableAttribute));
				info.CanTreeDeserialize = this.hasAttribute(type, typeof(AutoTreeSerializableAttribute));
			}
			List<FieldDeserializationInfo> binarySerialFields = new List<FieldDeserializationInfo>();
			List<FieldDeserializationInfo> xmlSerialFields = new List<FieldDeserializationInfo>();
			List<FieldDeserializationInfo> treeSerialFields = new List<FieldDeserializationInfo>();
			foreach (FieldInfo fi in type.GetFields(flags))
			{
				FieldDeserializationInfo fdi = new FieldDeserializationInfo();
				fdi.Field = fi;
				// Optional is recorded independently of the format attributes, and only the XML
				// and tree fill paths consult it. The binary path always reads every listed
				// member.
				fdi.Optional = this.hasAttribute(fi, typeof(OptionalAttribute));
				if (this.hasAttribute(fi, typeof(AliasAttribute)))
					fdi.Alias = (this.getAttribute(fi, typeof(AliasAttribute)) as AliasAttribute).Alias;
				else
					fdi.Alias = fi.Name;
				if (this.hasAttribute(fi, typeof(SerialAttribute)))
				{
					SerialAttribute sa = (SerialAttribute)this.getAttribute(fi, typeof(SerialAttribute));
					if (sa.Read)
					{
						binarySerialFields.Add(fdi);
						xmlSerialFields.Add(fdi);
						treeSerialFields.Add(fdi);
					}
				}
				else
				{
					if (this.hasAttribute(fi, typeof(BinarySerialAttribute)))
					{
						BinarySerialAttribute bsa = (BinarySerialAttribute)this.getAttribute(fi, typeof(BinarySerialAttribute));
						if (bsa.Read)
							binarySerialFields.Add(fdi);
					}
					if (this.hasAttribute(fi, typeof(XmlSerialAttribute)))
					{
						XmlSerialAttribute xsa = (XmlSerialAttribute)this.getAttribute(fi, typeof(XmlSerialAttribute));
						if (xsa.Read)
							xmlSerialFields.Add(fdi);
					}
					if (this.hasAttribute(fi, typeof(TreeSerialAttribute)))
					{
						TreeSerialAttribute tsa = (TreeSerialAttribute)this.getAttribute(fi, typeof(TreeSerialAttribute));
						if (tsa.Read)
							treeSerialFields.Add(fdi);
					}
				}
				if (this.hasAttribute(fi, typeof(ProgressWeightAttribute)))
				{
					ProgressWeightAttribute pwa = this.getAttribute(fi, typeof(ProgressWeightAttribute)) as ProgressWeightAttribute;
					fdi.Weight = pwa.Weight;
				}
				else
					fdi.Weight = 1;
			}
			info.BinarySerialFields = binarySerialFields.ToArray();
			info.XmlSerialFields = xmlSerialFields.ToArray();
			info.TreeSerialFields = treeSerialFields.ToArray();
			List<PropertyDeserializationInfo> binarySerialProperties = new List<PropertyDeserializationInfo>();
			List<PropertyDeserializationInfo> xmlSerialProperties = new List<PropertyDeserializationInfo>();
			List<PropertyDeserializationInfo> treeSerialProperties = new List<PropertyDeserializationInfo>();
			foreach (PropertyInfo pi in type.GetProperties(flags))
			{
				PropertyDeserializationInfo pdi = new PropertyDeserializationInfo();
				pdi.Property = pi;
				pdi.Optional = this.hasAttribute(pi, typeof(OptionalAttribute));
				if (this.hasAttribute(pi, typeof(AliasAttribute)))
					pdi.Alias = (this.getAttribute(pi, typeof(AliasAttribute)) as AliasAttribute).Alias;
				else
					pdi.Alias = pi.Name;
				if (this.hasAttribute(pi, typeof(SerialAttribute)))
				{
					SerialAttribute sa = (SerialAttribute)this.getAttribute(pi, typeof(SerialAttribute));
					if (sa.Read)
					{
						binarySerialProperties.Add(pdi);
						xmlSerialProperties.Add(pdi);
						treeSerialProperties.Add(pdi);
					}
				}
				else
				{
					if (this.hasAttribute(pi, typeof(BinarySerialAttribute)))
					{
						BinarySerialAttribute bsa = (BinarySerialAttribute)this.getAttribute(pi, typeof(BinarySerialAttribute));
						if (bsa.Read)
							binarySerialProperties.Add(pdi);
					}
					if (this.hasAttribute(pi, typeof(XmlSerialAttribute)))
					{
						XmlSerialAttribute xsa = (XmlSerialAttribute)this.getAttribute(pi, typeof(XmlSerialAttribute));
						if (xsa.Read)
							xmlSerialProperties.Add(pdi);
					}
					if (this.hasAttribute(pi, typeof(TreeSerialAttribute)))
					{
						TreeSerialAttribute tsa = (TreeSerialAttribute)this.getAttribute(pi, typeof(TreeSerialAttribute));
						if (tsa.Read)
							treeSerialProperties.Add(pdi);
					}
				}
				if (this.hasAttribute(pi, typeof(ProgressWeightAttribute)))
				{
					ProgressWeightAttribute pwa = this.getAttribute(pi, typeof(ProgressWeightAttribute)) as ProgressWeightAttribute;
					pdi.Weight = pwa.Weight;
				}
				else
					pdi.Weight = 1;
			}
			info.BinarySerialProperties = binarySerialProperties.ToArray();
			info.XmlSerialProperties = xmlSerialProperties.ToArray();
			info.TreeSerialProperties = treeSerialProperties.ToArray();
			info.ImplementsAutoDeserializable = typeof(IAutoDeserializable).IsAssignableFrom(type);
			// DeserializeOnce enables the node-keyed object store used by the XML and tree paths.
			// Binary reading never consults it.
			info.Store = this.hasAttribute(type, typeof(DeserializeOnceAttribute));
			this.deserializationInfo.Add(type, info);
			return info;
		}

		private static int totalWeights(FieldSerializationInfo[] infos)
		{
			int weight = 0;
			foreach (FieldSerializationInfo fsi in infos)
				weight += fsi.Weight;
			return weight;
		}
		private static int totalWeights(PropertySerializationInfo[] infos)
		{
			int weight = 0;
			foreach (PropertySerializationInfo psi in infos)
				weight += psi.Weight;
			return weight;
		}
		private static int totalWeights(FieldDeserializationInfo[] infos)
		{
			int weight = 0;
			foreach (FieldDeserializationInfo fdi in infos)
				weight += fdi.Weight;
			return weight;
		}
		private static int totalWeights(PropertyDeserializationInfo[] infos)
		{
			int weight = 0;
			foreach (PropertyDeserializationInfo pdi in infos)
				weight += pdi.Weight;
			return weight;
		}

		private bool hasAttribute(Type objectType, Type attribute)
		{
			// inherit false: only attributes declared directly on this type count.
			return objectType.GetCustomAttributes(attribute, false).Length > 0;
		}
		private bool hasAttribute(FieldInfo field, Type attribute)
		{
			return field.GetCustomAttributes(attribute, false).Length > 0;
		}
		private bool hasAttribute(PropertyInfo property, Type attribute)
		{
			return property.GetCustomAttributes(attribute, false).Length > 0;
		}
		private object getAttribute(Type type, Type attribute)
		{
			// Callers check hasAttribute first. With several instances of the attribute, only the
			// first one returned is used.
			return type.GetCustomAttributes(attribute, false)[0];
		}
		private object getAttribute(FieldInfo field, Type attribute)
		{
			return field.GetCustomAttributes(attribute, false)[0];
		}
		private object getAttribute(PropertyInfo property, Type attribute)
		{
			return property.GetCustomAttributes(attribute, false)[0];
		}

		/// <summary>
		/// Serializers are tried in the order they were registered, and the first that accepts the
		/// type wins. Registering a more specific serializer after a broader one has no effect on
		/// types the broader one accepts.
		/// </summary>
		private IGenericSerializer getGenericSerializer(Type type)
		{
			foreach (IGenericSerializer gs in this.genericSerializers)
				if (gs.CanSerialize(this, type))
					return gs;
			return null;
		}
		private IBinarySerializer getBinarySerializer(Type type)
		{
			foreach (IBinarySerializer bs in this.binarySerializers)
				if (bs.CanSerialize(this, type))
					return bs;
			return null;
		}
		private IXmlSerializer getXmlSerializer(Type type)
		{
			foreach (IXmlSerializer xs in this.xmlSerializers)
				if (xs.CanSerialize(this, type))
					return xs;
			return null;
		}
		private ITreeSerializer getTreeSerializer(Type type)
		{
			foreach (ITreeSerializer ts in this.treeSerializers)
				if (ts.CanSerialize(this, type))
					return ts;
			return null;
		}
		/// <summary>
		/// As with serializers, registration order decides which deserializer a type gets.
		/// </summary>
		private IGenericDeserializer getGenericDeserializer(Type type)
		{
			foreach (IGenericDeserializer gd in this.genericDeserializers)
				if (gd.CanDeserialize(this, type))
					return gd;
			return null;
		}
		private IBinaryDeserializer getBinaryDeserializer(Type type)
		{
			foreach (IBinaryDeserializer bd in this.binaryDeserializers)
				if (bd.CanDeserialize(this, type))
					return bd;
			return null;
		}
		private IXmlDeserializer getXmlDeserializer(Type type)
		{
			foreach (IXmlDeserializer xd in this.xmlDeserializers)
				if (xd.CanDeserialize(this, type))
					return xd;
			return null;
		}
		private ITreeDeserializer getTreeDeserializer(Type type)
		{
			foreach (ITreeDeserializer td in this.treeDeserializers)
				if (td.CanDeserialize(this, type))
					return td;
			return null;
		}

		/// <summary>
		/// Locks are taken in a fixed order: the object itself first, then Lock-marked fields, then
		/// Lock-marked properties. Null values are skipped. Each property getter runs here, and
		/// again at unlock, so getters must return the same object both times or the Monitor counts
		/// will not match.
		/// </summary>
		private static void lockSerializingObject(object obj, SerializationInfo si)
		{
			if (obj != null)
			{
				if (si.ShouldLockSelf)
					Monitor.Enter(obj);
				foreach (FieldInfo fi in si.LockFields)
				{
					object fiValue = fi.GetValue(obj);
					if (fiValue != null)
						Monitor.Enter(fiValue);
				}
				foreach (PropertyInfo pi in si.LockProperties)
				{
					object piValue = pi.GetValue(obj, null);
					if (piValue != null)
						Monitor.Enter(piValue);
				}
			}
		}
		/// <summary>
		/// Release runs in exact reverse of lockSerializingObject: properties backwards, then
		/// fields backwards, then the object itself. Member values are read again, so they must not
		/// change while the object is being written.
		/// </summary>
		private static void unlockSerializingObject(object obj, SerializationInfo si)
		{
			if (obj != null)
			{
				foreach (PropertyInfo pi in si.LockProperties.Backwards())
				{
					object piValue = pi.GetValue(obj, null);
					if (piValue != null)
						Monitor.Exit(piValue);
				}
				foreach (FieldInfo fi in si.LockFields.Backwards())
				{
					object fiValue = fi.GetValue(obj);
					if (fiValue != null)
						Monitor.Exit(fiValue);
				}
				if (si.ShouldLockSelf)
					Monitor.Exit(obj);
			}
		}

		/// <summary>
		/// Finds or creates the element at a slash-separated path, one step at a time. For example,
		/// with "a/b/c", where "a" exists and "b" does not: the first step finds "a", the next step
		/// creates "b" under "a", and the last step creates "c" under "b". An empty path returns n
		/// itself, which ends the recursion.
		/// </summary>
		private static XmlNode findWritableNode(XmlNode n, string xpath)
		{
			if (xpath == String.Empty)
				return n;

			// A full XPath match is tried first, so paths with predicates or axes that already
			// resolve are used as they are. Only a missing target falls back to building it step
			// by step.
			XmlNode output = n.SelectSingleNode(xpath);
			if (output != null)
				return output;

			string first = getFirstPathNode(xpath);
			string after = getPathAfterFirstNode(xpath);

			XmlNode firstNode = n.SelectSingleNode(first);

			if (firstNode != null)
				return findWritableNode(firstNode, after);

			XmlNode node;
			// An XmlDocument has no OwnerDocument, so it must create the element itself. Every
			// other node asks its owning document.
			if (n is XmlDocument)
				node = (n as XmlDocument).CreateElement(first);
			else
				node = n.OwnerDocument.CreateElement(first);
			n.AppendChild(node);
			return findWritableNode(node, after);
		}
		/// <summary>
		/// Everything before the first '/', or the whole path if there is none. For example,
		/// "a/b/c" gives "a".
		/// </summary>
		private static string getFirstPathNode(string path)
		{
			StringBuilder output = new StringBuilder();
			foreach (char ch in path)
			{
				if (ch == '/')
					break;
				output.Append(ch);
			}
			return output.ToString();
		}
		/// <summary>
		/// Everything after the first '/', or an empty string when there is no '/'. For example,
		/// "a/b/c" gives "b/c" and "a" gives "".
		/// </summary>
		private static string getPathAfterFirstNode(string path)
		{
			StringBuilder output = new StringBuilder();
			bool begun = false;
			foreach (char ch in path)
			{
				if (begun)
					output.Append(ch);
				else if (ch == '/')
					begun = true;
			}
			return output.ToString();
		}
		/// <summary>
		/// An empty xpath means the node itself. A path that matches nothing throws
		/// DeserializeException instead of returning null.
		/// </summary>
		private static XmlNode getNodeAtPath(XmlNode node, string xpath)
		{
			XmlNode n = (xpath == String.Empty) ? node : node.SelectSingleNode(xpath);
			if (n == null)
				throw new DeserializeException("Unable to find node at path \"" + xpath + "\".");
			return n;
		}
		/// <summary>
		/// The flag only chooses which exception type reports a missing path, so callers' catch
		/// blocks let it pass through unwrapped.
		/// </summary>
		private static INode getNodeAtPath(INode node, string path, bool deserializing)
		{
			INode output;
			if (node.TryFindAtPath(path, out output))
				return output;
			if (deserializing)
				throw new DeserializeException("Unable to find node at path \"" + path + "\".");
			else
				throw new SerializeException("Unable to find node at path \"" + path + "\".");
		}
		private static bool existsNodeAtPath(INode node, string path)
		{
			return node.ValidatePath(path);
		}
		#endregion
		#endregion
	}
}
