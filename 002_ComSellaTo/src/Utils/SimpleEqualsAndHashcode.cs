/*
 * Reflection helpers that give a class value semantics from its public members marked with
 * SimpleEqualsAndHashcodeAttribute. Equals compares marked properties and then marked fields, and
 * GetHashCode folds them in the same order into one int through _hc. Clone and Copy transfer
 * marked properties. _myequals and _hc treat any non-string IEnumerable as a sequence, so
 * collections compare and hash by content. Unmarked members are ignored, and each attribute flag
 * opts a member in or out of one operation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Com.SellaTo.Utils
{
    public partial class SimpleEqualsAndHashcode
    {
        static SimpleEqualsAndHashcode() { }

        private SimpleEqualsAndHashcode() { }

        /// <summary>
        /// Folds one value into the running hash hc, where 1 means no value yet, and advances the
        /// position idx. Example from GetHashCode's start (hc 1, idx 2): values hashing to 7 and
        /// then 3 give hc 7 with idx 3, and then 7 * 3 = 21 with idx 4. A null second value would
        /// use idx 3 in place of a hash and also give 21.
        /// </summary>
        internal static void _hc(object obj, ref int hc, ref int idx)
        {
            var hvalue = (obj == null) ? idx : obj.GetHashCode();

            // Sequences are compared item by item, so they are hashed by their items too.
            if (obj is IEnumerable && !(obj is string))
            {
                // Each sequence gets a fresh hash and position, so its items are weighted by their
                // place in it, and an empty sequence yields 1.
                int seqhc = 1;
                int seqidx = 2;
                foreach (object item in (IEnumerable)obj)
                    _hc(item, ref seqhc, ref seqidx);
                hvalue = seqhc;
            }

            if (hc == 1)
            {
                // A first value of 0 is replaced by idx, which is at least 2 in every call here.
                hc = (hvalue == 0) ? idx : hvalue;
            }
            else
            {
                long t = hc;

                // Multiplying by 0, 1 or -1 would zero hc or keep its magnitude, so those values
                // square hc idx times instead. Example: hc 7, idx 3 and value 0 give 49, 2401 and
                // then 5764801.
                if (Math.Abs(hvalue) > 1)
                {
                    t *= hvalue;
                }
                else
                {
                    for (int i = 0; i < idx; i++)
                    {
                        t *= t;
                    }
                }

                // The low 32 bits are kept; if they are 0, the high 32 bits are used, and if those
                // are 0 too, idx, so hc never ends at 0.
                hc = (int)(t & 0xFFFFFFFFL);

                if (hc == 0)
                    hc = (int)(t >> 32);

                if (hc == 0)
                    hc = idx;
            }

            idx++;
        }

        /// <summary>
        /// Compares two member values: strings by Equals, sequences element by element and
        /// KeyValuePairs by key and value; values of different runtime types never match.
        /// </summary>
        internal static bool _myequals(object obj1, object obj2)
        {
            if (object.ReferenceEquals(obj1, obj2))
                return true;

            // Runtime types must match exactly, so a List and an array holding the same items are
            // unequal.
            if (obj1 == null || obj2 == null || !obj1.GetType().Equals(obj2.GetType()))
                return false;

            Type t1 = obj1.GetType();
            if (obj1 is string)
                return obj1.Equals(obj2);

            // This walks both sequences in step, and a length difference fails inside the loop or
            // at the final MoveNext. Order counts, so equal dictionary entries enumerated in
            // different orders compare unequal.
            if (obj1 is IEnumerable)
            {
                IEnumerator enum1 = ((IEnumerable)obj1).GetEnumerator();
                IEnumerator enum2 = ((IEnumerable)obj2).GetEnumerator();
                while (enum1.MoveNext())
                {
                    if (!enum2.MoveNext() || !_myequals(enum1.Current, enum2.Current))
                        return false;
                }
                return !enum2.MoveNext();
            }

            // Comparing Key and Value recursively lets a value that is itself a sequence compare
            // by its items, not by the default struct equality.
            if (t1.IsGenericType && t1.GetGenericTypeDefinition().Equals(typeof(KeyValuePair<,>)))
                return _myequals(t1.GetProperty("Key").GetValue(obj1, null), t1.GetProperty("Key").GetValue(obj2, null))
                    && _myequals(t1.GetProperty("Value").GetValue(obj1, null), t1.GetProperty("Value").GetValue(obj2, null));

            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Compares public instance properties and then public fields carrying the attribute with
        /// UseForEquals.
        /// </summary>
        public static bool Equals(object obj1, object obj2)
        {
            object tvalue1 = null;
            object tvalue2 = null;

            if (object.ReferenceEquals(obj1, obj2))
                return true;

            if (obj1 == null && obj2 == null)
                return true;

            if ((obj1 == null ^ obj2 == null))
                return false;

            Type t1 = obj1.GetType();
            Type t2 = obj2.GetType();

            // A subclass instance and a base instance never compare equal, even when their marked
            // values match.
            if (!t1.Equals(t2))
                return false;

            foreach (PropertyInfo info in t1.GetProperties(
                BindingFlags.Instance | BindingFlags.Public))
            {
                // Only marked members count, so two instances of a type without marked members are
                // always equal.
                var attributes = info.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true);
                if (attributes.Length > 0)
                {
                    var a = (SimpleEqualsAndHashcodeAttribute)attributes[0];
                    if (a.UseForEquals)
                    {
                        tvalue1 = info.GetValue(obj1, null);
                        tvalue2 = info.GetValue(obj2, null);

                        if (!_myequals(tvalue1, tvalue2))
                            return false;
                    }
                }
            }

            foreach (FieldInfo info in t1.GetFields(
                BindingFlags.Instance | BindingFlags.Public))
            {
                var attributes = info.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true);
                if (attributes.Length > 0 && ((SimpleEqualsAndHashcodeAttribute)attributes[0]).UseForEquals
                    && !_myequals(info.GetValue(obj1), info.GetValue(obj2)))
                    return false;
            }

            return true;
        }

        public static int GetHashCode(object obj)
        {
            // A non-null object never folds to 0, so null keeps a hash of its own.
            if (obj == null)
                return 0;

            // These start values match _hc's no-value marker and first position; an object without
            // marked hash members hashes to 1.
            int hashCode = 1;
            int idx = 2;
            Type t1 = obj.GetType();
            foreach (PropertyInfo info in t1.GetProperties(
                BindingFlags.Instance | BindingFlags.Public))
            {
                var attributes = info.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true);
                if (attributes.Length > 0)
                {
                    var a = (SimpleEqualsAndHashcodeAttribute)attributes[0];
                    // A member that is hashed but left out of Equals can give equal objects
                    // different hashes, so UseForHashCode should be false wherever UseForEquals
                    // is.
                    if (a.UseForHashCode)
                    {
                        var value = info.GetValue(obj, null);
                        _hc(value, ref hashCode, ref idx);
                    }
                }
            }

            foreach (FieldInfo info in t1.GetFields(
                BindingFlags.Instance | BindingFlags.Public))
            {
                var attributes = info.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true);
                if (attributes.Length > 0)
                {
                    var a = (SimpleEqualsAndHashcodeAttribute)attributes[0];
                    if (a.UseForHashCode)
                    {
                        var value = info.GetValue(obj);
                        _hc(value, ref hashCode, ref idx);
                    }
                }
            }

            return hashCode;
        }

        /// <summary>
        /// Needs a public constructor taking exactly the object's runtime type and throws without
        /// one; what gets copied is up to that constructor.
        /// </summary>
        public static object CloneByConstructor(object obj1)
        {
            if (obj1 == null)
                return null;

            Type t1 = obj1.GetType();
            ConstructorInfo cloneInfo = t1.GetConstructor(new Type[] { t1 });
            if (cloneInfo == null)
                throw new Exception(string.Format("No cloning constructor found for type: \"{0}\"", t1.FullName));

            return cloneInfo.Invoke(new object[] { obj1 });
        }

        /// <summary>
        /// Builds a new instance through the public parameterless constructor and sets each
        /// property marked UseForClone. ICloneable values are cloned and other values are assigned
        /// as they are, so those references are shared. Fields are never copied, even when marked.
        /// </summary>
        public static object Clone(object obj1)
        {
            if (obj1 == null)
                return null;

            Type t1 = obj1.GetType();
            ConstructorInfo emptyConstructor = t1.GetConstructor(new Type[] { });
            if (emptyConstructor == null)
                throw new Exception(string.Format("Class {0} does not have a default constructor", t1.FullName));

            object clone = emptyConstructor.Invoke(new object[] { });
            object tvalue = null;

            foreach (PropertyInfo info in t1.GetProperties(
                BindingFlags.Instance | BindingFlags.Public))
            {
                var attributes = info.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true);
                if (attributes.Length > 0)
                {
                    var a = (SimpleEqualsAndHashcodeAttribute)attributes[0];
                    if (a.UseForClone)
                    {
                        tvalue = info.GetValue(obj1, null);
                        if (tvalue != null && tvalue is ICloneable)
                        {
                            tvalue = ((ICloneable)tvalue).Clone();
                        }
                        // A marked property without a setter makes SetValue throw.
                        info.SetValue(clone, tvalue, null);
                    }
                }
            }
            return clone;
        }

        /// <summary>
        /// Copies marked properties onto target properties with the same name and exact type,
        /// cloning ICloneable values. Properties with no match are skipped, so the two objects may
        /// be of different types.
        /// </summary>
        public static object Copy(object target, object source)
        {
            if (source == null)
                return null;
            // Source is checked first, so a null source returns null even when target is null.
            if (target == null)
                throw new System.NullReferenceException();

            Type sourceType = source.GetType();
            Type targetType = target.GetType();

            foreach (PropertyInfo info in sourceType.GetProperties(
                BindingFlags.Instance | BindingFlags.Public))
            {
                var attributes = info.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true);
                if (attributes.Length > 0)
                {
                    var a = (SimpleEqualsAndHashcodeAttribute)attributes[0];
                    if (a.UseForClone)
                    {
                        var toInfo = targetType.GetProperty(info.Name, BindingFlags.Instance | BindingFlags.Public);
                        if (toInfo != null && toInfo.PropertyType.Equals(info.PropertyType))
                        {
                            object tvalue = info.GetValue(source, null);
                            if (tvalue != null && tvalue is ICloneable)
                            {
                                tvalue = ((ICloneable)tvalue).Clone();
                            }
                            toInfo.SetValue(target, tvalue, null);
                        }
                    }
                }
            }

            return target;
        }

    }
}
