using System;
using System.Collections.Generic;
using System.Reflection;
using Halfling.TreeData;
using Halfling.Serialization.Custom;
using System.Collections;
using System.Reflection.Emit;

namespace Halfling.Serialization {
   /// <summary>
   /// Wraps an object in an IGenericSerializable container.
   /// </summary>
   public class ObjectWrapper : IGenericSerializable {
      private object obj;

      /// <summary>
      /// Creates a new ObjectWrapper on an object.
      /// </summary>
      /// <param name="obj">The object to wrap.</param>
      public ObjectWrapper(object obj) {
         this.obj = obj;
      }

      /// <summary>
      /// Creates a new ObjectWrapper on a deserialized object.
      /// </summary>
      /// <param name="s">The serializer doing the deserializing.</param>
      /// <param name="stream">The SerialReader that is handling the deserializable source.</param>
      /// <param name="progressTracker">ProgressTracker used to track deserialization progress.</param>
      public ObjectWrapper(Serializer s, SerialReader stream, ProgressTracker progressTracker) {
         Type type = s.GenericDeserialize(stream, "Type", typeof(Type)) as Type;
         this.obj = s.GenericDeserialize(stream, "Data", type);
      }

      #region IGenericSerializable Members

      /// <summary>
      /// Serializes the wrapped object.
      /// </summary>
      /// <param name="s">The serializer doing the serializing.</param>
      /// <param name="stream">The SerialWriter recieving the sterilized bits and pieces.</param>
      /// <param name="progressTracker">ProgressTracker used to track serialization progress.</param>
      public void Serialize(Serializer s, Halfling.Serialization.SerialWriter stream, ProgressTracker progressTracker) {
         s.GenericSerialize(stream, "Type", (object)this.obj.GetType());
         s.GenericSerialize(stream, "Data", this.obj);
      }

      #endregion

      /// <summary>
      /// The object wrapped in this reference.
      /// </summary>
      public object Object {
         get {
            return this.obj;
         }
      }
   }

   /// <summary>
   /// Passed throughout the serializer, this tracks the progress of serialization and deserialization.
   /// </summary>
   public class ProgressTracker {
      private double progress;
      private Stack<ProgressRatio> ratios;

      /// <summary>
      /// Creates a new ProgressTracker.
      /// </summary>
      public ProgressTracker() {
         ratios = new Stack<ProgressRatio>();
      }

      /// <summary>
      /// Adds a new division of the work to be done to the ProgressTracker.
      /// </summary>
      /// <param name="denominator">The current total amount of the division of work (like byte count in file).</param>
      public void PushRatio(int denominator) {
         PushRatio(denominator, 1);
      }

      /// <summary>
      /// Adds a new division of the work to be done to the ProgressTracker.
      /// </summary>
      /// <param name="denominator">The current total amount of the division of work (like byte count in file).</param>
      /// <param name="weight">The weight of this division. Weight is used to allow a module to count the size of a stream it wrote without the knowledge needed to divide the work itself.</param>
      public void PushRatio(int denominator, int weight) {
         lock (ratios) {
            if (ratios.Count > 0)
               ratios.Peek().Denominator += weight - 1;
            ratios.Push(new ProgressRatio(0, denominator, weight));
         }
      }

      /// <summary>
      /// Pops the current division of work being done.
      /// </summary>
      public void PopRatio() {
         lock (ratios) {
            ratios.Pop();
            if (ratios.Count == 0)
               // if we finished all operations, then exactly 100% is correct.
               // roundoff error may prevent this otherwise.
               this.progress = 1.0;
         }
      }

      /// <summary>
      /// Increments the current division of work being done by one step.
      /// </summary>
      public void Increment() {
         Increment(1);
      }

      /// <summary>
      /// Increments the current division of work being done by a specified amount of steps.
      /// </summary>
      /// <param name="amount">The number of steps to increment by.</param>
      public void Increment(int amount) {
         lock (ratios) {
            if (ratios.Peek().Numerator >= ratios.Peek().Denominator)
               throw new InvalidOperationException("Numerator incremented over denominator.");
            ratios.Peek().Numerator += amount;
         }
      }

      /// <summary>
      /// Gets the current progress as a value between 0 and 1 inclusive.
      /// </summary>
      /// <returns>The current progress as a value between 0 and 1 inclusive.</returns>
      public double GetProgress() {
         lock (ratios) {
            if (this.progress < 1.0) {
               double progress = 0.0;
               double multiplier = 1.0;
               foreach (ProgressRatio ratio in new Stack<ProgressRatio>(ratios)) {
                  progress += multiplier * ((double)ratio.Numerator * ratio.Weight / ratio.Denominator);
                  multiplier = multiplier / ratio.Denominator * ratio.Weight;
               }

               this.progress = Math.Max(this.progress, progress);
            }
            return this.progress;
         }
      }

      private class ProgressRatio {
         public int Numerator;
         public int Denominator;
         public int Weight;

         public ProgressRatio(int numerator, int denominator, int weight) {
            this.Numerator = numerator;
            this.Denominator = denominator;
            this.Weight = weight;
         }
      }
   }

   internal class SerializationInfo {
      public IGenericSerializer GenericSerializer;
      public IBinarySerializer BinarySerializer;
      public IXmlSerializer XmlSerializer;
      public ITreeSerializer TreeSerializer;

      public bool IsSelfGenericSerializable;
      public bool IsSelfBinarySerializable;
      public bool IsSelfXmlSerializable;
      public bool IsSelfTreeSerializable;

      public bool CanBinarySerialize;
      public FieldSerializationInfo[] BinarySerialFields;
      public PropertySerializationInfo[] BinarySerialProperties;

      public bool CanXmlSerialize;
      public FieldSerializationInfo[] XmlSerialFields;
      public PropertySerializationInfo[] XmlSerialProperties;

      public bool CanTreeSerialize;
      public FieldSerializationInfo[] TreeSerialFields;
      public PropertySerializationInfo[] TreeSerialProperties;

      public FieldInfo[] LockFields;
      public PropertyInfo[] LockProperties;
      public bool ShouldLockSelf;
   }

   internal class FieldSerializationInfo {
      public FieldInfo Field;
      public string Alias;
      public int Weight;
   }

   internal class PropertySerializationInfo {
      public PropertyInfo Property;
      public string Alias;
      public int Weight;
   }

   internal class DeserializationInfo {
      public IGenericDeserializer GenericDeserializer;
      public IBinaryDeserializer BinaryDeserializer;
      public IXmlDeserializer XmlDeserializer;
      public ITreeDeserializer TreeDeserializer;

      public ConstructorInfo GenericConstructor;
      public ConstructorInfo BinaryConstructor;
      public ConstructorInfo XmlConstructor;
      public ConstructorInfo TreeConstructor;

      public Type DeserializeAsType;

      public bool CanBinaryDeserialize;
      public FieldDeserializationInfo[] BinarySerialFields;
      public PropertyDeserializationInfo[] BinarySerialProperties;

      public bool CanXmlDeserialize;
      public FieldDeserializationInfo[] XmlSerialFields;
      public PropertyDeserializationInfo[] XmlSerialProperties;

      public bool CanTreeDeserialize;
      public FieldDeserializationInfo[] TreeSerialFields;
      public PropertyDeserializationInfo[] TreeSerialProperties;

      public bool ImplementsAutoDeserializable;
      public bool Store;
   }

   internal class FieldDeserializationInfo {
      public FieldInfo Field;
      public string Alias;
      public bool Optional;
      public int Weight;
   }

   internal class PropertyDeserializationInfo {
      public PropertyInfo Property;
      public string Alias;
      public bool Optional;
      public int Weight;
   }
}
