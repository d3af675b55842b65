using System;

namespace Halfling.Serialization
{
    /// <summary>
    /// Reads serialized data from a source.
    /// </summary>
    public abstract class SerialReader
    {
        /// <summary>
        /// Read an object with the given type.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="path">The path.</param>
        /// <param name="type">The type.</param>
        /// <param name="skipCustomDeserializer">Whether to skip custom deserializers (primarily used by custom deserializers themselves when recalling their parent/sibling deserializers).</param>
        /// <param name="skipSelfDeserializer">Whether to skip the type's self deserializer (used when manually defining one).</param>
        /// <param name="forceNoOption">Whether to force [Optional] fields to be read whether or not they are set to a default value.</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public abstract object Read(Serializer s, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker);
        /// <summary>
        /// Fill an object.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="s">The serializer.</param>
        /// <param name="target">The object to fill.</param>
        /// <param name="path">The path.</param>
        /// <param name="forceNoOption">Whether to force [Optional] fields to be read whether or not they are set to a default value.</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public abstract T Fill<T>(Serializer s, T target, string path, bool forceNoOption, ProgressTracker progressTracker);

        /// <summary>
        /// Read an object with the given type.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="type">The type.</param>
        public object Read(Serializer s, Type type)
        {
            // Reads from the root with an empty path, runs every custom and self deserializer,
            // honours [Optional] defaults and reports no progress.
            return Read(s, string.Empty, type, false, false, false, null);
        }

        /// <summary>
        /// Read an object with the given type.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="s">The serializer.</param>
        public T Read<T>(Serializer s)
        {
            // The cast unboxes or converts the result. A null result for a non-nullable value type
            // T throws NullReferenceException, and a result of another type throws
            // InvalidCastException.
            return (T) Read(s, string.Empty, typeof(T), false, false, false, null);
        }

        /// <summary>
        /// Read an object with the given type.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="type">The type.</param>
        /// <param name="skipCustomDeserializer">Whether to skip custom deserializers (primarily used by custom deserializers themselves when recalling their parent/sibling deserializers).</param>
        /// <param name="skipSelfDeserializer">Whether to skip the type's self deserializer (used when manually defining one).</param>
        /// <param name="forceNoOption">Whether to force [Optional] fields to be read whether or not they are set to a default value.</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public object Read(Serializer s, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
        {
            // Same as the full overload, with the path fixed to the root (empty string).
            return Read(s, string.Empty, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
        }

        /// <summary>
        /// Read an object with the given type.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="s">The serializer.</param>
        /// <param name="skipCustomDeserializer">Whether to skip custom deserializers (primarily used by custom deserializers themselves when recalling their parent/sibling deserializers).</param>
        /// <param name="skipSelfDeserializer">Whether to skip the type's self deserializer (used when manually defining one).</param>
        /// <param name="forceNoOption">Whether to force [Optional] fields to be read whether or not they are set to a default value.</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public T Read<T>(Serializer s, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
        {
            // Reads from the root path. The cast rules of Read<T>(s) apply, so T must match what
            // the reader returns for typeof(T).
            return (T) Read(s, string.Empty, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
        }

        /// <summary>
        /// Read an object with the given type.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="path">The path.</param>
        /// <param name="type">The type.</param>
        public object Read(Serializer s, string path, Type type)
        {
            // Uses the default flags: deserializers are not skipped, [Optional] is honoured, and
            // there is no progress tracker.
            return Read(s, path, type, false, false, false, null);
        }

        /// <summary>
        /// Read an object with the given type.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="s">The serializer.</param>
        /// <param name="path">The path.</param>
        public T Read<T>(Serializer s, string path)
        {
            // Reads from the given path with default flags. A null result for a value type T
            // throws on the cast.
            return (T) Read(s, path, typeof(T), false, false, false, null);
        }

        /// <summary>
        /// Read an object with the given type.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="s">The serializer.</param>
        /// <param name="path">The path.</param>
        /// <param name="skipCustomDeserializer">Whether to skip custom deserializers (primarily used by custom deserializers themselves when recalling their parent/sibling deserializers).</param>
        /// <param name="skipSelfDeserializer">Whether to skip the type's self deserializer (used when manually defining one).</param>
        /// <param name="forceNoOption">Whether to force [Optional] fields to be read whether or not they are set to a default value.</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public T Read<T>(Serializer s, string path, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
        {
            // typeof(T) is the static type, not the runtime type of any existing value, so the
            // reader picks deserializers from T.
            return (T) Read(s, path, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
        }

        /// <summary>
        /// Fill an object.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="s">The serializer.</param>
        /// <param name="target">The object to fill.</param>
        /// <param name="forceNoOption">Whether to force [Optional] fields to be read whether or not they are set to a default value.</param>
        public T Fill<T>(Serializer s, T target, bool forceNoOption)
        {
            // Fills from the root path. The object returned is the one the override produces, so
            // callers should use the return value rather than assume target was changed in place,
            // which matters for value types.
            return Fill(s, target, string.Empty, forceNoOption);
        }

        /// <summary>
        /// Fill an object.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="s">The serializer.</param>
        /// <param name="target">The object to fill.</param>
        /// <param name="path">The path.</param>
        /// <param name="forceNoOption">Whether to force [Optional] fields to be read whether or not they are set to a default value.</param>
        public T Fill<T>(Serializer s, T target, string path, bool forceNoOption)
        {
            // Passes a null progress tracker, so overrides must accept null here.
            return Fill(s, target, path, forceNoOption, null);
        }
    }
}
