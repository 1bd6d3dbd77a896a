/*
 * Attribute marking the fields and properties that SimpleEqualsAndHashcode uses. Equality, hash
 * code and cloning can each be switched off separately, and all are on by default. Its own three
 * flags carry the attribute too, so its Equals, GetHashCode and Clone go through the same
 * reflection helpers and compare attributes by flag values.
 */
using System;

namespace Com.SellaTo.Utils
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SimpleEqualsAndHashcodeAttribute : Attribute
    {
        private bool myUseForEquals = true;
        private bool myUseForHashCode = true;
        private bool myUseForClone = true;

        public SimpleEqualsAndHashcodeAttribute() { }

        /// <summary>
        /// The flags come in the order equals, hash code, clone; for example (true, false, false)
        /// keeps a member in Equals only.
        /// </summary>
        public SimpleEqualsAndHashcodeAttribute(bool eq, bool hc, bool clone)
        {
            myUseForEquals = eq;
            myUseForHashCode = hc;
            myUseForClone = clone;
        }

        [SimpleEqualsAndHashcode]
        public bool UseForEquals
        {
            get { return myUseForEquals; }
            set { myUseForEquals = value; }
        }

        [SimpleEqualsAndHashcode]
        public bool UseForHashCode
        {
            get { return myUseForHashCode; }
            set { myUseForHashCode = value; }
        }

        [SimpleEqualsAndHashcode]
        public bool UseForClone
        {
            get { return myUseForClone; }
            set { myUseForClone = value; }
        }

        public override bool Equals(object obj)
        {
            return SimpleEqualsAndHashcode.Equals(this, obj);
        }

        public override int GetHashCode()
        {
            return SimpleEqualsAndHashcode.GetHashCode(this);
        }

        public object Clone()
        {
            return SimpleEqualsAndHashcode.Clone(this);
        }
    }
}
