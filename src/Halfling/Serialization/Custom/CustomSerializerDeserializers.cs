/*
 * Converts decimals, booleans, enums, arrays, List<T>, ReadOnlyCollection<T> and KeyValuePair
 * values to and from binary streams, XML nodes and tree nodes. Each handler is a stateless
 * singleton reached through its static Instance field, and CanSerialize/CanDeserialize report
 * which types it accepts. The decimal and boolean handlers read and write values directly. The
 * other handlers reduce a value to simpler parts (an underlying integer, a string array, single
 * elements, a plain array, or named Key/Value entries) and pass those parts back to the Serializer
 * they were given, so nested values go through the same dispatch. The array walkers recurse one
 * rank at a time and keep a ProgressTracker ratio per nesting level.
 */
using System;
using System.Collections.Generic;
using Halfling.TreeData;
using System.IO;
using System.Xml;
using System.Reflection;

namespace Halfling.Serialization.Custom {
   /// <summary>
   /// Text forms use the invariant number format, so a value written as "1.5" parses the same under
   /// any thread culture. The binary form is BinaryWriter's native 16-byte decimal.
   /// </summary>
   public class CSD_Decimal : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer {
      private CSD_Decimal() { }

      /// <summary>
      /// The class has no fields, so this one instance serves every call.
      /// </summary>
      public static readonly CSD_Decimal Instance = new CSD_Decimal();

      #region IBinarySerializer Members

      public bool CanSerialize(Serializer s, Type type) {
         return type == typeof(decimal);
      }

      public void Serialize(Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker) {
         // This is an unboxing cast, so obj must be a boxed decimal exactly; a boxed int or double
         // throws InvalidCastException here.
         stream.Write((decimal)obj);
      }

      #endregion

      #region IXmlSerializer Members

      public void Serialize(Serializer s, System.Xml.XmlNode node, object obj, Type type, ProgressTracker progressTracker) {
         // The invariant format always uses '.' as the separator, which matches the parse in both
         // Deserialize overloads.
         node.InnerXml = ((decimal)obj).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
      }

      #endregion

      #region ITreeSerializer Members

      public void Serialize(Serializer s, Halfling.TreeData.INode node, object obj, Type type, ProgressTracker progressTracker) {
         Field.Replace(node, ((decimal)obj).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
      }

      #endregion

      #region IBinaryDeserializer Members

      public bool CanDeserialize(Serializer s, Type type) {
         return type == typeof(decimal);
      }

      public object Deserialize(Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker) {
         return stream.ReadDecimal();
      }

      #endregion

      #region IXmlDeserializer Members

      public object Deserialize(Serializer s, System.Xml.XmlNode node, Type type, ProgressTracker progressTracker) {
         // Trimming strips the whitespace that indented XML puts around the text, so the
         // percent-sign check below sees the real last character.
         string val = node.InnerXml.Trim();
         // A trailing percent sign scales the result, for example "12.5%" parses "12.5" and
         // divides by 100 to give 0.125. Serialize never writes the sign, so only hand-written
         // input takes this path.
         bool percent = val.EndsWith("%");
         if (percent)
            val = val.Substring(0, val.Length - 1);
         // Malformed text makes decimal.Parse throw FormatException, and out-of-range text makes
         // it throw OverflowException; neither is caught here.
         decimal output = decimal.Parse(val, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
         if (percent)
            output /= 100m;
         return output;
      }

      #endregion

      #region ITreeDeserializer Members

      public object Deserialize(Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker) {
         // Only Field nodes carry scalar text; any other node kind raises a DeserializeException
         // that includes the node's full path. The percent handling matches the XML overload, but
         // here the text is not trimmed first.
         if (node is Field) {
            string val = ((Field)node).Value;
            bool percent = val.EndsWith("%");
            if (percent)
               val = val.Substring(0, val.Length - 1);
            decimal output = decimal.Parse(val, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            if (percent)
               output /= 100m;
            return output;
         } else
            throw new DeserializeException("Cannot read decimal from non-Field node at path \"" + node.FullPath + "\".");
      }

      #endregion
   }

   /// <summary>
   /// Binary form is BinaryWriter's one-byte boolean. Text is written as "True" or "False" and read
   /// through parse, which accepts several spellings in any letter case.
   /// </summary>
   public class CSD_Boolean : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer {
      private CSD_Boolean() { }

      public static readonly CSD_Boolean Instance = new CSD_Boolean();

      #region IBinarySerializer Members

      public bool CanSerialize(Serializer s, Type type) {
         return type == typeof(bool);
      }

      public void Serialize(Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker) {
         stream.Write((bool)obj);
      }

      #endregion

      #region IXmlSerializer Members

      public void Serialize(Serializer s, System.Xml.XmlNode node, object obj, Type type, ProgressTracker progressTracker) {
         // bool.ToString gives "True" or "False"; parse lowercases its input, so both round-trip.
         node.InnerXml = ((bool)obj).ToString();
      }

      #endregion

      #region ITreeSerializer Members

      public void Serialize(Serializer s, Halfling.TreeData.INode node, object obj, Type type, ProgressTracker progressTracker) {
         Field.Replace(node, ((bool)obj).ToString());
      }

      #endregion

      #region IBinaryDeserializer Members

      public bool CanDeserialize(Serializer s, Type type) {
         return type == typeof(bool);
      }

      public object Deserialize(Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker) {
         return stream.ReadBoolean();
      }

      #endregion

      #region IXmlDeserializer Members

      public object Deserialize(Serializer s, System.Xml.XmlNode node, Type type, ProgressTracker progressTracker) {
         // The text is trimmed so that an indented XML value such as " yes " still matches a
         // keyword.
         return parse(node.InnerXml.Trim());
      }

      #endregion

      #region ITreeDeserializer Members

      public object Deserialize(Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker) {
         if (node is Field)
            return parse((node as Field).Value);
         else
            throw new DeserializeException("Cannot read bool from non-Field node at path \"" + node.FullPath + "\".");
      }

      #endregion

      /// <summary>
      /// The input is lowercased, then matched exactly: "true", "yes", "1" and "y" give true, and
      /// "false", "no", "0" and "n" give false. For example "Y" becomes "y" and reads as true.
      /// Anything else, such as "2" or "t", throws a DeserializeException that quotes the
      /// lowercased text.
      /// </summary>
      private static bool parse(string str) {
         str = str.ToLower();
         if (str == "true" || str == "yes" || str == "1" || str == "y")
            return true;
         else if (str == "false" || str == "no" || str == "0" || str == "n")
            return false;
         else
            throw new DeserializeException("Unable to parse boolean from string \"" + str + "\".");
      }
   }

   /// <summary>
   /// The binary form is the enum's underlying integer. The text forms use member names, and an
   /// enum marked [Flags] is stored as the list of member names whose bits are set.
   /// </summary>
   public class CSD_Enum : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer {
      private CSD_Enum() { }

      public static readonly CSD_Enum Instance = new CSD_Enum();

      #region IBinarySerializer Members

      public bool CanSerialize(Serializer s, Type type) {
         // IsSubclassOf(typeof(Enum)) is true for every concrete enum type and false for
         // System.Enum itself.
         return type.IsSubclassOf(typeof(Enum));
      }

      public void Serialize(Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker) {
         // The value is converted to its underlying integral type and passed back to the
         // serializer. For an enum backed by byte, this writes a boxed byte, so the width matches
         // what Deserialize reads back using Enum.GetUnderlyingType.
         object binaryForm = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
         s.BinarySerialize(stream, binaryForm);
      }

      #endregion

      #region IXmlSerializer Members

      public void Serialize(Serializer s, System.Xml.XmlNode node, object obj, Type type, ProgressTracker progressTracker) {
         Enum val = (Enum)obj;
         // GetCustomAttributes with inherit set to true looks for FlagsAttribute. Only enums that
         // carry it take the keyword-list path.
         if (type.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0) {
            //Flags! Store as an array of keywords.
            List<string> keywords = new List<string>();

            // Enum.GetValues includes every declared member. HasFlag on a zero-valued member is
            // always true, so a member like None is always listed. Combined members are also
            // listed when all their bits are set. For example, with Read=1, Write=2 and
            // ReadWrite=3, the value 3 gives ["Read","Write","ReadWrite"]. Reading ORs these back
            // to 3.
            foreach (Enum test in Enum.GetValues(type))
               if (val.HasFlag(test))
                  keywords.Add(Enum.GetName(type, test));

            string[] keys = keywords.ToArray();
            s.XmlSerialize(node, keys);
         } else
            node.InnerXml = val.ToString();
      }

      #endregion

      #region ITreeSerializer Members

      public void Serialize(Serializer s, Halfling.TreeData.INode node, object obj, Type type, ProgressTracker progressTracker) {
         Enum val = (Enum)obj;
         if (type.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0) {
            //Flags! Store as an array of keywords.
            List<string> keywords = new List<string>();

            foreach (Enum test in Enum.GetValues(type))
               if (val.HasFlag(test))
                  keywords.Add(Enum.GetName(type, test));

            string[] keys = keywords.ToArray();
            // A single name is written as a plain string rather than a one-element list. The tree
            // Deserialize reads that form through its non-List branch. Zero names or several names
            // are written as a list.
            if (keys.Length != 1)
               s.TreeSerialize(node, keys);
            else
               s.TreeSerialize(node, keys[0]);
         } else
            Field.Replace(node, val.ToString());
      }

      #endregion

      #region IBinaryDeserializer Members

      public bool CanDeserialize(Serializer s, Type type) {
         return type.IsSubclassOf(typeof(Enum));
      }

      public object Deserialize(Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker) {
         // This mirrors the binary Serialize. It reads a value of the underlying type, then
         // Enum.ToObject turns it back into the enum type.
         return Enum.ToObject(type, s.BinaryDeserialize(stream, Enum.GetUnderlyingType(type)));
      }

      #endregion

      #region IXmlDeserializer Members

      public object Deserialize(Serializer s, System.Xml.XmlNode node, Type type, ProgressTracker progressTracker) {
         if (type.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0) {
            // The bits of every listed name are ORed into a long before they are converted back to
            // the enum.
            long val = 0;

            string[] keys = (string[])s.XmlDeserialize(node, typeof(string[]));

            foreach (string key in keys)
               val |= Convert.ToInt64(Enum.Parse(type, key));

            // The combined bits are parsed back from their numeric string. For example, keys
            // ["Read","Write"] give 1 | 2 = 3, then "3", which Enum.Parse turns into the member
            // value 3.
            return Enum.Parse(type, val.ToString());
         } else {
            // Enum.Parse is case-sensitive here. A name that matches no member throws
            // ArgumentException.
            return Enum.Parse(type, node.InnerXml);
         }
      }

      #endregion

      #region ITreeDeserializer Members

      public object Deserialize(Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker) {
         // Only a List node takes the flag path. A single name written as a plain string falls to
         // the else branch and is parsed as one name.
         if (node is List && type.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0) {
            long val = 0;

            string[] keys = (string[])s.TreeDeserialize(node, typeof(string[]));

            foreach (string key in keys)
               val |= Convert.ToInt64(Enum.Parse(type, key));

            return Enum.Parse(type, val.ToString());
         } else {
            // The serializer's own string handling reads the text, so the node must be something
            // it can read as a string.
            return Enum.Parse(type, (string)s.TreeDeserialize(node, typeof(string)));
         }
      }

      #endregion
   }

   public partial class CSD_Array : IBinarySerializer, IXmlSerializer, ITreeSerializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer, ISerializer, IDeserializer {
      private CSD_Array() { }

      public static readonly CSD_Array Instance = new CSD_Array();

      #region IBinarySerializer Members

      public bool CanSerialize(Serializer s, Type type) {
         // This is true for any array type, such as int[] or int[,], and false for System.Array
         // itself.
         return type.IsSubclassOf(typeof(System.Array));
      }

      public void Serialize(Serializer s, System.IO.BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker) {
         if (!type.IsSubclassOf(typeof(System.Array)))
            throw new ArgumentException("Object must derive from System.Array.");

         System.Array a = (System.Array)obj;

         // The binary header is each dimension's length as an Int32, followed by the elements in
         // row-major order. For example, int[2,3] writes 2, then 3, then six elements. The reader
         // takes the rank from the type, not the stream, so it must be given the same array type.
         for (int x = 0; x < a.Rank; x++)
            stream.Write(a.GetLength(x));

         // Every element is written against the declared element type from GetElementType,
         // starting with an empty index path at rank 0.
         dumpArray(stream, a, type.GetElementType(), s, new List<int>(), a.Rank, progressTracker);
      }

      #endregion

      #region ITreeSerializer Members

      public void Serialize(Serializer s, Halfling.TreeData.INode node, object obj, Type type, ProgressTracker progressTracker) {
         if (!type.IsSubclassOf(typeof(System.Array)))
            throw new ArgumentException("Object must derive from System.Array.");

         System.Array a = (System.Array)obj;

         // No lengths are written in the tree form. The nesting of Lists carries the shape, and
         // the reader measures it back from child counts.
         dumpArray(node, a, type.GetElementType(), s, new List<int>(), a.Rank, progressTracker);
      }

      #endregion

      #region IXmlSerializer Members

      public void Serialize(Serializer s, System.Xml.XmlNode node, object obj, Type type, ProgressTracker progressTracker) {
         if (!type.IsSubclassOf(typeof(System.Array)))
            throw new ArgumentException("Object must derive from System.Array.");

         System.Array a = (System.Array)obj;

         // The XML form nests elements named i0, i1 and so on, one level per rank. The reader
         // ignores these names and relies only on child order.
         dumpArray(node, a, type.GetElementType(), s, new List<int>(), a.Rank, progressTracker);
      }

      #endregion

      #region IBinaryDeserializer Members

      public bool CanDeserialize(Serializer s, Type type) {
         return type.IsSubclassOf(typeof(System.Array));
      }

      public object Deserialize(Serializer s, System.IO.BinaryReader stream, Type type, ProgressTracker progressTracker) {
         if (!type.IsSubclassOf(typeof(System.Array)))
            throw new ArgumentException("Type must derive from System.Array.");

         int rank = type.GetArrayRank();

         // The lengths come from the header that the binary Serialize writes, one Int32 per rank,
         // in rank order.
         int[] lengths = new int[rank];
         for (int x = 0; x < rank; x++)
            lengths[x] = stream.ReadInt32();

         // Lower bounds are always zero, matching the zero-based indices that the fill recursion
         // produces.
         int[] lowerBounds = new int[rank];
         for (int x = 0; x < rank; x++)
            lowerBounds[x] = 0;

         System.Array output = System.Array.CreateInstance(type.GetElementType(), lengths, lowerBounds);
         // The lengths array doubles as the loop bounds for the recursion. The stream has no
         // markers, so it must be read in exactly the writer's order.
         fillArrayRanks(output, type.GetElementType(), s, stream, new List<int>(), lengths, progressTracker);

         return output;
      }

      #endregion

      #region IXmlDeserializer Members

      public object Deserialize(Serializer s, System.Xml.XmlNode node, Type type, ProgressTracker progressTracker) {
         if (!type.IsSubclassOf(typeof(System.Array)))
            throw new ArgumentException("Type must derive from System.Array.");

         int rank = type.GetArrayRank();

         int[] lengths = new int[rank];
         // -1 marks a rank whose length has not been measured yet. The first node reached at each
         // depth sets that rank's length.
         for (int x = 0; x < rank; x++)
            lengths[x] = -1;

         // Every node at the same depth must have the same number of children, so ragged nesting
         // throws before anything is allocated.
         getArrayRankSizes(node, 0, rank, lengths);

         int[] lowerBounds = new int[rank];
         for (int x = 0; x < rank; x++)
            lowerBounds[x] = 0;

         System.Array output = System.Array.CreateInstance(type.GetElementType(), lengths, lowerBounds);
         // Children are matched to indices by position; the x-th child at each level becomes index
         // x.
         fillArrayRanks(output, type.GetElementType(), s, node, new List<int>(), rank, progressTracker);

         return output;
      }

      #endregion

      #region ITreeDeserializer Members

      public object Deserialize(Serializer s, Halfling.TreeData.INode node, Type type, ProgressTracker progressTracker) {
         if (!type.IsSubclassOf(typeof(System.Array)))
            throw new ArgumentException("Type must derive from System.Array.");

         // The top level of a tree-form array must be a List; any other node kind raises a
         // DeserializeException with its path.
         List target = node as List;
         if (target == null)
            throw new DeserializeException("Cannot read array from non-List node at path \"" + node.FullPath + "\".");

         int rank = type.GetArrayRank();

         int[] lengths = new int[rank];
         for (int x = 0; x < rank; x++)
            lengths[x] = -1;

         // All rank lengths are measured before allocation, because Array.CreateInstance needs
         // every length up front.
         getArrayRankSizes(target, 0, rank, lengths);

         int[] lowerBounds = new int[rank];
         for (int x = 0; x < rank; x++)
            lowerBounds[x] = 0;

         System.Array output = System.Array.CreateInstance(type.GetElementType(), lengths, lowerBounds);
         fillArrayRanks(output, type.GetElementType(), s, target, new List<int>(), rank, progressTracker);

         return output;
      }

      #endregion

      #region Utility functions

      /// <summary>
      /// curIndices is the index path taken so far. When it reaches numRanks, the walk has reached
      /// a single element. Otherwise it creates one child element per index of the next dimension.
      /// For int[2,3], the root gets i0 and i1, each of those gets i0 to i2, and each of the six
      /// leaves holds one element.
      /// </summary>
      private static void dumpArray(XmlNode curNode, System.Array a, Type elementType, Serializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt) {
         if (curIndices.Count == numRanks) {
            int[] indicesArray = new int[curIndices.Count];
            for (int x = 0; x < curIndices.Count; x++)
               indicesArray[x] = curIndices[x];
            // The element is written with the declared element type, so every leaf is handled
            // against the same type.
            serializer.XmlSerialize(curNode, a.GetValue(indicesArray), elementType, false, false, pt);
         } else {
            // Existing children and attributes are cleared first. The reader counts child nodes,
            // so any leftover children would change the measured lengths.
            curNode.RemoveAll();

            // Each level pushes a ratio sized to its dimension's length and increments it after
            // each child. Nested progress then counts as a fraction of one step of the outer
            // level. The pop comes after the loop, so every push has a matching pop.
            if (pt != null)
               pt.PushRatio(a.GetLength(curIndices.Count));

            for (int x = 0; x < a.GetLength(curIndices.Count); x++) {
               XmlNode newNode = curNode.OwnerDocument.CreateElement("i" + x);
               curNode.AppendChild(newNode);

               // Each child gets its own copy of the path, so sibling calls never share or change
               // each other's indices.
               List<int> newIndices = new List<int>(curIndices);
               newIndices.Add(x);
               dumpArray(newNode, a, elementType, serializer, newIndices, numRanks, pt);

               if (pt != null)
                  pt.Increment();
            }

            if (pt != null)
               pt.PopRatio();
         }
      }

      private static void dumpArray(Halfling.TreeData.INode curNode, System.Array a, Type elementType, Serializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt) {
         if (curIndices.Count == numRanks) {
            int[] indicesArray = new int[curIndices.Count];
            for (int x = 0; x < curIndices.Count; x++)
               indicesArray[x] = curIndices[x];
            serializer.TreeSerialize(curNode, a.GetValue(indicesArray), elementType, false, false, pt);
         } else {
            // The node is replaced by a List sized to this dimension's length, and each entry is
            // then filled recursively by index.
            List newNode = List.Replace(curNode, a.GetLength(curIndices.Count), (string[])null);

            if (pt != null)
               pt.PushRatio(a.GetLength(curIndices.Count));

            for (int x = 0; x < a.GetLength(curIndices.Count); x++) {
               INode childNode = newNode[x];

               List<int> newIndices = new List<int>(curIndices);
               newIndices.Add(x);
               dumpArray(childNode, a, elementType, serializer, newIndices, numRanks, pt);

               if (pt != null)
                  pt.Increment();
            }

            if (pt != null)
               pt.PopRatio();
         }
      }

      /// <summary>
      /// The binary walk writes only elements, in row-major order, with no per-level markers. The
      /// dimension lengths were already written by Serialize.
      /// </summary>
      private static void dumpArray(System.IO.BinaryWriter stream, System.Array a, Type elementType, Serializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt) {
         if (curIndices.Count == numRanks) {
            int[] indicesArray = new int[curIndices.Count];
            for (int x = 0; x < curIndices.Count; x++)
               indicesArray[x] = curIndices[x];
            serializer.BinarySerialize(stream, a.GetValue(indicesArray), elementType, false, false, pt);
         } else {
            if (pt != null)
               pt.PushRatio(a.GetLength(curIndices.Count));

            for (int x = 0; x < a.GetLength(curIndices.Count); x++) {
               List<int> newIndices = new List<int>(curIndices);
               newIndices.Add(x);
               dumpArray(stream, a, elementType, serializer, newIndices, numRanks, pt);

               if (pt != null)
                  pt.Increment();
            }

            if (pt != null)
               pt.PopRatio();
         }
      }

      /// <summary>
      /// The first node seen at a depth sets that rank's length, and every later node at that depth
      /// must match it. For example, in a rank-2 array whose first row has 2 children and second
      /// row has 1, the second row throws a DeserializeException. The recursion stops at the last
      /// rank, so children inside leaf elements are never counted.
      /// </summary>
      private static void getArrayRankSizes(XmlNode curNode, int curRank, int numRanks, int[] curSizes) {
         if (curSizes[curRank] != -1 && curNode.ChildNodes.Count != curSizes[curRank])
            throw new DeserializeException("Array size mismatch at node \"" + curNode.Name + "\" for rank " + curRank + ".");
         curSizes[curRank] = curNode.ChildNodes.Count;
         if (curRank < numRanks - 1)
            foreach (XmlNode child in curNode.ChildNodes)
               getArrayRankSizes(child, curRank + 1, numRanks, curSizes);
      }

      /// <summary>
      /// XML fill follows the same path scheme as dumpArray. Child position x becomes index x, and
      /// at the leaf depth the node is deserialized as one element and stored at the full index
      /// path.
      /// </summary>
      private static void fillArrayRanks(System.Array a, Type elementType, Serializer serializer, XmlNode curNode, List<int> curIndices, int numRanks, ProgressTracker pt) {
         if (curIndices.Count == numRanks) {
            int[] indicesArray = curIndices.ToArray();
            a.SetValue(serializer.XmlDeserialize(curNode, elementType, false, false, false, pt), indicesArray);
         } else {
            if (pt != null)
               pt.PushRatio(curNode.ChildNodes.Count);

            for (int x = 0; x < curNode.ChildNodes.Count; x++) {
               List<int> newIndices = new List<int>(curIndices);
               newIndices.Add(x);
               fillArrayRanks(a, elementType, serializer, curNode.ChildNodes[x], newIndices, numRanks, pt);

               if (pt != null)
                  pt.Increment();
            }

            if (pt != null)
               pt.PopRatio();
         }
      }

      private static void fillArrayRanks(System.Array a, Type elementType, Serializer serializer, Halfling.TreeData.INode curNode, List<int> curIndices, int numRanks, ProgressTracker pt) {
         if (curIndices.Count == numRanks) {
            int[] indicesArray = curIndices.ToArray();
            a.SetValue(serializer.TreeDeserialize(curNode, elementType, false, false, false, pt), indicesArray);
         } else {
            // Every non-leaf level must be a List; a non-List node at any depth throws a
            // DeserializeException with its path.
            List target = curNode as List;
            if (target == null)
               throw new DeserializeException("Cannot read array from non-List node at path \"" + curNode.FullPath + "\".");

            if (pt != null)
               pt.PushRatio(target.Count);

            for (int x = 0; x < target.Count; x++) {
               List<int> newIndices = new List<int>(curIndices);
               newIndices.Add(x);
               fillArrayRanks(a, elementType, serializer, target[x], newIndices, numRanks, pt);

               if (pt != null)
                  pt.Increment();
            }

            if (pt != null)
               pt.PopRatio();
         }
      }

      /// <summary>
      /// The loop bounds come from the lengths read from the stream header, and the elements are
      /// consumed in the same row-major order dumpArray wrote them.
      /// </summary>
      private static void fillArrayRanks(System.Array a, Type elementType, Serializer serializer, System.IO.BinaryReader stream, List<int> curIndices, int[] dimensions, ProgressTracker pt) {
         if (curIndices.Count == dimensions.Length) {
            int[] indicesArray = curIndices.ToArray();
            a.SetValue(serializer.BinaryDeserialize(stream, elementType, false, false, pt), indicesArray);
         } else {
            if (pt != null)
               pt.PushRatio(dimensions[curIndices.Count]);

            for (int x = 0; x < dimensions[curIndices.Count]; x++) {
               List<int> newIndices = new List<int>(curIndices);
               newIndices.Add(x);
               fillArrayRanks(a, elementType, serializer, stream, newIndices, dimensions, pt);

               if (pt != null)
                  pt.Increment();
            }

            if (pt != null)
               pt.PopRatio();
         }
      }

      #endregion
   }

   /// <summary>
   /// Handles closed List&lt;T&gt; types. The list is copied to an array with ToArray and written
   /// through the stream. On read, a T[] is loaded and passed to the
   /// List&lt;T&gt;(IEnumerable&lt;T&gt;) constructor.
   /// </summary>
   public class CSD_GenericList : IGenericSerializer, IGenericDeserializer {
      private CSD_GenericList() { }

      public static readonly CSD_GenericList Instance = new CSD_GenericList();

      public bool CanSerialize(Serializer s, Type type) {
         // Only closed constructed List<T> types pass. Open generic types and definitions are
         // rejected, and so are subclasses of List<T>, because their generic definition is not
         // List<>.
         return
            type.IsGenericType &&
            !type.ContainsGenericParameters &&
            !type.IsGenericTypeDefinition &&
            type.GetGenericTypeDefinition() == typeof(List<>);
      }

      public void Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker) {
         // ToArray is called through reflection, so the same code works for any T without a typed
         // cast.
         System.Array targetArray = (System.Array)type.InvokeMember("ToArray", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, obj, new object[] {});
         stream.Write(s, targetArray, type, false, false, progressTracker);
      }

      public bool CanDeserialize(Serializer s, Type type) {
         return
            type.IsGenericType &&
            !type.ContainsGenericParameters &&
            !type.IsGenericTypeDefinition &&
            type.GetGenericTypeDefinition() == typeof(List<>);
      }

      public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker) {
         // The single generic argument T decides which array type is read back.
         System.Type genericType = type.GetGenericArguments()[0];

         System.Type iEnumerable = typeof(IEnumerable<>).MakeGenericType(new System.Type[] { genericType });
         // The elements are read as a T[], then copied by the constructor.
         System.Array loadArray = (System.Array)stream.Read(s, genericType.MakeArrayType(), false, false, false, progressTracker);
         // GetConstructor with IEnumerable<T> finds List<T>'s collection constructor, which takes
         // the loaded array directly, since T[] implements IEnumerable<T>.
         object output = type.GetConstructor(new System.Type[] { iEnumerable }).Invoke(new object[] { loadArray });

         return output;
      }
   }

   /// <summary>
   /// Handles closed ReadOnlyCollection&lt;T&gt; types. The items are copied into a T[] for
   /// writing, and on read the loaded array is wrapped with Array.AsReadOnly&lt;T&gt;.
   /// </summary>
   public class CSD_GenericROC : IGenericSerializer, IGenericDeserializer {
      private CSD_GenericROC() { }

      public static readonly CSD_GenericROC Instance = new CSD_GenericROC();

      public bool CanSerialize(Serializer s, Type type) {
         return
            type.IsGenericType &&
            !type.ContainsGenericParameters &&
            !type.IsGenericTypeDefinition &&
            type.GetGenericTypeDefinition() == typeof(System.Collections.ObjectModel.ReadOnlyCollection<>);
      }

      public void Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker) {
         System.Type genericType = type.GetGenericArguments()[0];

         // The Count property, read through reflection, sets the size of the target array.
         System.Array targetArray = System.Array.CreateInstance(genericType, (int)type.InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public, null, obj, new object[] { }));
         // CopyTo(array, 0) fills the array from its first slot with the collection's items in
         // order.
         type.InvokeMember("CopyTo", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, obj, new object[] { targetArray, 0 });
         stream.Write(s, targetArray, type, false, false, progressTracker);
      }

      public bool CanDeserialize(Serializer s, Type type) {
         return
            type.IsGenericType &&
            !type.ContainsGenericParameters &&
            !type.IsGenericTypeDefinition &&
            type.GetGenericTypeDefinition() == typeof(System.Collections.ObjectModel.ReadOnlyCollection<>);
      }

      public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker) {
         System.Type genericType = type.GetGenericArguments()[0];

         // Array.AsReadOnly is generic, so it is closed over T before it is invoked statically on
         // the loaded array.
         System.Reflection.MethodInfo asReadOnly = typeof(System.Array).GetMethod("AsReadOnly", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).MakeGenericMethod(new Type[] { genericType });
         System.Array loadArray = (System.Array)stream.Read(s, genericType.MakeArrayType(), false, false, false, progressTracker);
         object output = asReadOnly.Invoke(null, new object[] { loadArray });

         return output;
      }
   }

   /// <summary>
   /// The pair is written as two named entries, "Key" and "Value". Each is read back by that name,
   /// and the pair is rebuilt through the (TKey, TValue) constructor.
   /// </summary>
   public class CSD_KeyValuePair : IGenericSerializer, IGenericDeserializer {
      private CSD_KeyValuePair() { }

      public static readonly CSD_KeyValuePair Instance = new CSD_KeyValuePair();

      public bool CanSerialize(Serializer s, Type type) {
         return
            type.IsGenericType &&
            !type.ContainsGenericParameters &&
            !type.IsGenericTypeDefinition &&
            type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
      }

      public void Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker) {
         System.Type keyType = type.GetGenericArguments()[0];
         System.Type valueType = type.GetGenericArguments()[1];

         // Key and Value are read through reflection, which boxes them as object.
         object key = type.GetProperty("Key").GetValue(obj, null);
         object value = type.GetProperty("Value").GetValue(obj, null);

         // Each part is written against its generic argument type, the same types that Deserialize
         // passes when it reads them back.
         stream.Write(s, "Key", key, keyType, false, false, progressTracker);
         stream.Write(s, "Value", value, valueType, false, false, progressTracker);
      }

      public bool CanDeserialize(Serializer s, Type type) {
         return
            type.IsGenericType &&
            !type.ContainsGenericParameters &&
            !type.IsGenericTypeDefinition &&
            type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
      }

      public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker) {
         System.Type keyType = type.GetGenericArguments()[0];
         System.Type valueType = type.GetGenericArguments()[1];

         object key = stream.Read(s, "Key", keyType, false, false, false, progressTracker);
         object value = stream.Read(s, "Value", valueType, false, false, false, progressTracker);

         // KeyValuePair has no settable properties, so the constructor taking (TKey, TValue) is
         // the only way to rebuild it.
         object output = type.GetConstructor(new System.Type[] { keyType, valueType }).Invoke(new object[] { key, value });

         return output;
      }
   }
}
