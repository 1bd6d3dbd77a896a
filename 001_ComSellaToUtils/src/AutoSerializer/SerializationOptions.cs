/*
 * Defines how much metadata serialization writes and whether unexpected errors are thrown. The
 * static presets return a new instance on each read and combine a mode with the throw flag.
 * Equality, hashing and cloning go through SimpleEqualsAndHashcode over the two marked properties,
 * and implementing ICloneable lets MyExtensions.Clone2 copy an instance.
 */
using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
    public enum SerializationMode
    {
        Verbose, // With metadata
        Minimal, // Only mark class types w/hints
        None // Nothing extra
    }

    public class SerializationOptions : ICloneable
    {

        /// <summary>
        /// Verbose output and throwing; the same values as the Verbose preset, which throws through
        /// its one-argument constructor.
        /// </summary>
        public static SerializationOptions Debug
        {
            get
            {
                return new SerializationOptions(SerializationMode.Verbose, true);
            }
        }

        public static SerializationOptions Verbose
        {
            get
            {
                return new SerializationOptions(SerializationMode.Verbose);
            }
        }

        /// <summary>
        /// Minimal metadata while still throwing unexpected exceptions.
        /// </summary>
        public static SerializationOptions Default
        {
            get
            {
                return new SerializationOptions(SerializationMode.Minimal, true);
            }
        }

        /// <summary>
        /// No extra metadata, and unexpected exceptions are not thrown.
        /// </summary>
        public static SerializationOptions Clean
        {
            get
            {
                return new SerializationOptions(SerializationMode.None, false);
            }
        }

        [SimpleEqualsAndHashcode]
        public SerializationMode Mode { get; set; }
        [SimpleEqualsAndHashcode]
        public bool ThrowUnexpectedExceptions { get; set; }

        /// <summary>
        /// The parameterless form gives Verbose and throwing, not the Minimal mode of the Default
        /// preset.
        /// </summary>
        public SerializationOptions()
        {
            Mode = SerializationMode.Verbose;
            ThrowUnexpectedExceptions = true;
        }

        /// <summary>
        /// Throwing stays on when only the mode is given; to turn it off, use the two-argument
        /// constructor.
        /// </summary>
        public SerializationOptions(SerializationMode mode)
        {
            Mode = mode;
            ThrowUnexpectedExceptions = true;
        }

        public SerializationOptions(SerializationMode mode, bool throwUnexpected)
        {
            Mode = mode;
            ThrowUnexpectedExceptions = throwUnexpected;
        }

        public SerializationOptions(SerializationOptions other)
        {
            Mode = other.Mode;
            ThrowUnexpectedExceptions = other.ThrowUnexpectedExceptions;
        }

        public override bool Equals(object obj)
        {
            return SimpleEqualsAndHashcode.Equals(this, obj);
        }

        public override int GetHashCode()
        {
            return SimpleEqualsAndHashcode.GetHashCode(this);
        }

        public virtual object Clone()
        {
            return SimpleEqualsAndHashcode.CloneByConstructor(this);
        }
    }
}
