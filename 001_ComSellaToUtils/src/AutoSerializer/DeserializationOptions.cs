/*
 * Holds the switches that decide which failures deserialization throws and which it ignores, by
 * returning null or skipping a value. The static presets build a fresh instance on every read, so
 * a caller can change one without affecting later reads. Equality, hashing and cloning are all
 * handed to SimpleEqualsAndHashcode, which works from the properties marked with its attribute.
 */
using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
    public class DeserializationOptions
    {

        /// <summary>
        /// All four switches are on, so every kind of failure is thrown.
        /// </summary>
        public static DeserializationOptions Debug
        {
            get
            {
                return new DeserializationOptions(true, true, true, true);
            }
        }

        public static DeserializationOptions Default
        {
            get
            {
                // Only unexpected exceptions are thrown; type-load, incompatible-type and
                // missing-handler problems are ignored.
                return new DeserializationOptions(true, false, false, false);
            }
        }

        /// <summary>
        /// Each flag carries this marker so that it takes part in Equals, GetHashCode and Clone.
        /// </summary>
        [SimpleEqualsAndHashcode]
        public bool ThrowUnexpectedExceptions { get; set; }
        [SimpleEqualsAndHashcode]
        public bool ThrowTypeLoadExceptions { get; set; }
        [SimpleEqualsAndHashcode]
        public bool ThrowIncompatibleTypeExceptions { get; set; }
        [SimpleEqualsAndHashcode]
        public bool ThrowMissingHandlerExceptions { get; set; }

        /// <summary>
        /// ThrowIncompatibleTypeExceptions is not assigned here and keeps the bool default of
        /// false, so all four switches start off.
        /// </summary>
        public DeserializationOptions()
        {
            ThrowUnexpectedExceptions = false;
            ThrowTypeLoadExceptions = false;
            ThrowMissingHandlerExceptions = false;
        }

        public DeserializationOptions(bool throwUnexpected, bool throwTypeLoad, bool throwIncompatibleType, bool throwMissingHandler)
        {
            ThrowUnexpectedExceptions = throwUnexpected;
            ThrowTypeLoadExceptions = throwTypeLoad;
            ThrowIncompatibleTypeExceptions = throwIncompatibleType;
            ThrowMissingHandlerExceptions = throwMissingHandler;
        }

        /// <summary>
        /// Copies each flag one by one; a null argument fails with NullReferenceException on the
        /// first read.
        /// </summary>
        public DeserializationOptions(DeserializationOptions other)
        {
            ThrowUnexpectedExceptions = other.ThrowUnexpectedExceptions;
            ThrowTypeLoadExceptions = other.ThrowTypeLoadExceptions;
            ThrowIncompatibleTypeExceptions = other.ThrowIncompatibleTypeExceptions;
            ThrowMissingHandlerExceptions = other.ThrowMissingHandlerExceptions;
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
