using System;

namespace Halfling.Serialization
{
    /// <summary>
    /// Auto-serialize all fields that marked with [Serial], [BinarySerial] or [XmlSerial]
    /// <para>Depending on the platform, it is possible to auto-serialize custom Data Reader &amp; Writers that override specific Deserializers &amp; Serializers programatically and per-class.</para>
    /// <para>This way, it is possible to manually implement a deserializer/serializer and auto-deserialize/serialize all remaining fields for the class.</para>
    /// <para>Not designed for cases where you want to serialize objects into multiple files.</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class AutoSerializableAttribute : Attribute { }

    /// <summary>
    /// Auto-serialize all fields that marked with [BinarySerial].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class AutoBinarySerializableAttribute : Attribute { }

    /// <summary>
    /// Auto-serialize all fields that marked with [XmlSerial].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class AutoXmlSerializableAttribute : Attribute { }

    /// <summary>
    /// Auto-serialize all fields that marked with [TreeSerial].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class AutoTreeSerializableAttribute : Attribute { }

    /// <summary>
    /// Marks a field to be auto-serialized.
    /// Will be ignored for non-applicable serialization systems.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerialAttribute : Attribute
    {
        /// <summary>
        /// Both directions default to true. Setting Read or Write to false makes the field one-way,
        /// for example written but ignored on load.
        /// </summary>
        public bool Read  = true;
        public bool Write = true;
    }

    /// <summary>
    /// Marks a field to be auto-serialized using the built-in binary serializer.
    /// Overrides any other serialization methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BinarySerialAttribute : Attribute
    {
        /// <summary>
        /// Same defaults as Serial: read and written unless one flag is turned off.
        /// </summary>
        public bool Read = true;
        public bool Write = true;
    }

    /// <summary>
    /// Marks a field to be auto-serialized using the built-in XML serializer.
    /// Overrides any other serialization methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class XmlSerialAttribute : Attribute
    {
        /// <summary>
        /// Same defaults as Serial: read and written unless one flag is turned off.
        /// </summary>
        public bool Read = true;
        public bool Write = true;
    }

    /// <summary>
    /// Marks a field to be auto-serialized using the built-in TreeSharp serializer.
    /// Overrides any other serialization methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TreeSerialAttribute : Attribute
    {
        /// <summary>
        /// Same defaults as Serial: read and written unless one flag is turned off.
        /// </summary>
        public bool Read  = true;
        public bool Write = true;
    }

    /// <summary>
    /// Marks a field to be serialized using the given name.
    /// Not all serialization systems support this.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AliasAttribute : Attribute
    {
        /// <summary>
        /// The name used in the data instead of the member name. Renaming the member does not
        /// change the stored name while this is set.
        /// </summary>
        public readonly string Alias;

        /// <summary>
        /// Alias the field or property as the given name.
        /// Not designed for overriding the type of a declared field.
        /// </summary>
        /// <param name="alias">The alias.</param>
        public AliasAttribute(string alias)
        {
            Alias = alias;
        }
    }

    /// <summary>
    /// Specify a field as optional with the given default.
    /// Optional fields default to zero (the blank value for the type) when not included in the data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OptionalAttribute : Attribute
    {
        /// <summary>
        /// Only meaningful when HasDefaultValue is true. A null here with HasDefaultValue true is
        /// an explicit null default, which differs from having no default at all.
        /// </summary>
        public readonly object DefaultValue;
        /// <summary>
        /// Separates "default given" from "use the type's blank value". The parameterless
        /// constructor leaves DefaultValue null and this false.
        /// </summary>
        public readonly bool   HasDefaultValue;

        /// <summary>
        /// Specify a field as optional with the given default value.
        /// </summary>
        /// <param name="defaultValue">The default value.</param>
        public OptionalAttribute(object defaultValue)
        {
            // The value is stored as an object, so value-type defaults are boxed. Its type must be
            // usable for the member's type wherever the default is applied.
            DefaultValue    = defaultValue;
            HasDefaultValue = true;
        }

        /// <summary>
        /// Specify a field as optional.
        /// The default value is the type's blank value (e.g. null for reference types, 0 for signed integer types, '' for characters, false for booleans, etc.).
        /// </summary>
        public OptionalAttribute()
        {
            // DefaultValue stays null. Readers should use the member type's blank value rather
            // than this null.
            HasDefaultValue = false;
        }
    }

    /// <summary>
    /// Allowed on members as well as on types and interfaces.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class LockAttribute : Attribute { }

    /// <summary>
    /// Takes no members, only types and interfaces. The Type it holds is the type to build in place
    /// of the marked one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class DeserializeAsAttribute : Attribute
    {
        /// <summary>
        /// Set once at construction. A null here is stored as given.
        /// </summary>
        public readonly Type Type;

        public DeserializeAsAttribute(Type type)
        {
            // No check is made here that type is assignable to the marked type.
            Type = type;
        }
    }

    /// <summary>
    /// A marker with no data, placed on types and interfaces only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class DeserializeOnceAttribute : Attribute { }

    /// <summary>
    /// Specifies a weight for a particular field that is being serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ProgressWeightAttribute : Attribute 
    {
        /// <summary>
        /// A raw integer with no range check here. A zero or negative value is stored as given.
        /// </summary>
        public readonly int Weight;

        public ProgressWeightAttribute(int weight)
        {
            // The value is kept exactly as passed in.
            Weight = weight;
        }
    }
}
