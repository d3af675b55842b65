using System;

namespace Halfling.Serialization
{
    /// <summary>
    /// Overloads without a type argument take it from obj.GetType(), so a null obj throws
    /// NullReferenceException before any override runs. Pass an explicit type to write a null or to
    /// write as a base type.
    /// </summary>
    public abstract class SerialWriter
    {
        /// <summary>
        /// Write an object.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="path">The path.</param>
        /// <param name="obj">The object.</param>
        /// <param name="type">The type (used for custom types and overrides).</param>
        /// <param name="skipCustomSerializer">Whether to skip custom serializers (primarily used by custom serializers when recalling their parent/sibling serializers).</param>
        /// <param name="skipSelfSerializer">Whether to skip any self serializers (primarily used for manually defined self serializers).</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public abstract void Write(Serializer s, string path, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker);

        /// <summary>
        /// Dump an object to individual files.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="obj">The object.</param>
        /// <param name="path">The path.</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public abstract void Dump(Serializer s, object obj, string path, ProgressTracker progressTracker);

        /// <summary>
        /// Write an object.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="obj">The object.</param>
        public void Write(Serializer s, object obj)
        {
            // Routes through the path and flags overload, which calls obj.GetType(), so obj must
            // not be null.
            Write(s, string.Empty, obj, false, false, null);
        }

        /// <summary>
        /// Write an object.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="obj">The object.</param>
        /// <param name="type">The type (used for custom types and overrides).</param>
        public void Write(Serializer s, object obj, Type type)
        {
            // An explicit type lets obj be null, or lets it be written as a declared base type
            // instead of its runtime type.
            Write(s, string.Empty, obj, type, false, false, null);
        }

        /// <summary>
        /// Write an object.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="obj">The object.</param>
        /// <param name="skipCustomSerializer">Whether to skip custom serializers (primarily used by custom serializers when recalling their parent/sibling serializers).</param>
        /// <param name="skipSelfSerializer">Whether to skip any self serializers (primarily used for manually defined self serializers).</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public void Write(Serializer s, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
        {
            // Uses the runtime type of obj by way of the overload that calls GetType(), so a null
            // obj throws.
            Write(s, string.Empty, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
        }

        /// <summary>
        /// Write an object.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="obj">The object.</param>
        /// <param name="type">The type (used for custom types and overrides).</param>
        /// <param name="skipCustomSerializer">Whether to skip custom serializers (primarily used by custom serializers when recalling their parent/sibling serializers).</param>
        /// <param name="skipSelfSerializer">Whether to skip any self serializers (primarily used for manually defined self serializers).</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public void Write(Serializer s, object obj, Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
        {
            // Writes to the root (empty) path. The given type overrides the runtime type of obj.
            Write(s, string.Empty, obj, type, skipCustomSerializer, skipSelfSerializer, progressTracker);
        }

        /// <summary>
        /// Write an object.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="path">The path.</param>
        /// <param name="obj">The object.</param>
        public void Write(Serializer s, string path, object obj)
        {
            // Uses default flags and no tracker. The type comes from obj.GetType(), so obj must be
            // non-null.
            Write(s, path, obj, false, false, null);
        }

        /// <summary>
        /// Write an object.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="path">The path.</param>
        /// <param name="obj">The object.</param>
        /// <param name="type">The type (used for custom types and overrides).</param>
        public void Write(Serializer s, string path, object obj, Type type)
        {
            // Explicit type with default flags, so this path also accepts a null obj.
            Write(s, path, obj, type, false, false, null);
        }

        /// <summary>
        /// Write an object.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="path">The path.</param>
        /// <param name="obj">The object.</param>
        /// <param name="skipCustomSerializer">Whether to skip custom serializers (primarily used by custom serializers when recalling their parent/sibling serializers).</param>
        /// <param name="skipSelfSerializer">Whether to skip any self serializers (primarily used for manually defined self serializers).</param>
        /// <param name="progressTracker">The progress tracker.</param>
        public void Write(Serializer s, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
        {
            // The runtime type is captured here. A derived instance is written as its derived
            // type, and a null obj throws NullReferenceException.
            Write(s, path, obj, obj.GetType(), skipCustomSerializer, skipSelfSerializer, progressTracker);
        }

        /// <summary>
        /// Dump an object to individual files.
        /// Not all data formats support multiple files for a single object.
        /// If unsupported, the data will be written to a single file.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="obj">The object.</param>
        public void Dump(Serializer s, object obj)
        {
            // Dumps at the root (empty) path with no progress tracker.
            Dump(s, obj, string.Empty);
        }

        /// <summary>
        /// Dump an object to individual files.
        /// Not all data formats support multiple files for a single object.
        /// If unsupported, the data will be written to a single file.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="obj">The object.</param>
        /// <param name="path">The path.</param>
        public void Dump(Serializer s, object obj, string path)
        {
            // A null progress tracker is passed, so Dump overrides must handle null.
            Dump(s, obj, path, null);
        }
    }
}
