/*
 * Gives structural Equals, GetHashCode and Clone to classes whose public instance fields and
 * properties carry SimpleEqualsAndHashcodeAttribute, whose three flags choose the operations a
 * member takes part in. Equals compares the marked members through _myequals, which recurses into
 * strings, lists, other sequences, key-value pairs and arrays. GetHashCode folds each marked
 * member into one int through _hc, hashing sequences by their items so that sequences equal item
 * by item hash alike. Clone and Copy move marked properties into a new or given object, cloning
 * values that implement ICloneable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Com.SellaTo.Utils {
	/// <summary>
	/// Without arguments all three flags are true; the other constructor sets them one by one.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	class SimpleEqualsAndHashcodeAttribute : Attribute {
		private bool myUseForEquals = true;
		private bool myUseForHashCode = true;
		private bool myUseForClone = true;

		public SimpleEqualsAndHashcodeAttribute() {}
		public SimpleEqualsAndHashcodeAttribute(bool eq, bool hc, bool clone) {
			myUseForEquals = eq;
			myUseForHashCode = hc;
			myUseForClone = clone;
		}

		/// <summary>
		/// The attribute's own flags are marked too, so two attributes compare, hash and clone by
		/// their flags through the same helpers.
		/// </summary>
		[SimpleEqualsAndHashcode]
		public bool UseForEquals {
			get { return myUseForEquals; }
			set { myUseForEquals = value; }
		}
		[SimpleEqualsAndHashcode]
		public bool UseForHashCode {
			get { return myUseForHashCode; }
			set { myUseForHashCode = value; }
		}

		[SimpleEqualsAndHashcode]
		public bool UseForClone {
			get { return myUseForClone; }
			set { myUseForClone = value; }
		}

		public override bool Equals(object obj) {
			return SimpleEqualsAndHashcode.Equals(this, obj);
		}

		public override int GetHashCode() {
			return SimpleEqualsAndHashcode.GetHashCode(this);
		}
		
		public object Clone() {
			return SimpleEqualsAndHashcode.Clone(this);
		}
	}

	class SimpleEqualsAndHashcode
	{
		static SimpleEqualsAndHashcode() {}
		private SimpleEqualsAndHashcode() {}

		/// <summary>
		/// Recursive comparison used for each marked member. Runtime types must match exactly, so a
		/// List&lt;int&gt; never equals an int[] with the same items.
		/// </summary>
		internal static bool _myequals(object obj1, object obj2)
		{
			if (Object.ReferenceEquals(obj1, obj2))
			{
				return true;
			}
			if (obj1 == null && obj2 == null)
			{
				return true;
			}
			if (obj1 == null ^ obj2 == null)
			{
				return false;
			}

			Type obj1t = obj1.GetType();
			Type obj2t = obj2.GetType();

			if (!obj1t.Equals(obj2t))
			{
				return false;
			}

			if (obj1t.Equals(typeof(String)))
			{
				return obj1.Equals(obj2);
			}
			else if ( (obj1t.IsGenericType && obj1t.GetGenericTypeDefinition().Equals(typeof(List<>))) ||
				(obj1 is IList)
			)
			{
				// Arrays implement IList, so they are compared here, and a differing Count decides
				// without walking the items. An exception thrown while enumerating is written to
				// the console and counts as unequal.
				if (((IList) obj1).Count == 0 && ((IList) obj2).Count == 0)
				{
					return true;
				}
				if (((IList) obj1).Count != ((IList) obj2).Count)
				{
					return false;
				}

				IEnumerator obj1enum = ((IList) obj1).GetEnumerator();
				IEnumerator obj2enum = ((IList) obj2).GetEnumerator();

				try
				{
					while (obj1enum.MoveNext())
					{
						object item1 = obj1enum.Current;
						if (!obj2enum.MoveNext())
						{
							return false;
						}
						object item2 = obj2enum.Current;

						if (!_myequals(item1, item2))
						{
							return false;
						}
					}
					if (obj2enum.MoveNext())
					{
						return false;
					}
				}
				catch (Exception e)
				{
					Console.Out.WriteLine(e);
					return false;
				}
				return true;
			}
			else if (typeof(IEnumerable).IsAssignableFrom(obj1t))
			{
				// Other sequences, dictionaries among them, are compared pair by pair in
				// enumeration order, so order matters.
				IEnumerator obj1enum = ((IEnumerable) obj1).GetEnumerator();
				IEnumerator obj2enum = ((IEnumerable) obj2).GetEnumerator();

				try
				{
					while (obj1enum.MoveNext())
					{
						object item1 = obj1enum.Current;
						if (!obj2enum.MoveNext())
						{
							return false;
						}
						object item2 = obj2enum.Current;

						if (!_myequals(item1, item2))
						{
							return false;
						}
					}
					if (obj2enum.MoveNext())
					{
						return false;
					}
				}
				catch (Exception e)
				{
					Console.Out.WriteLine(e);
					return false;
				}
				return true;
			}
			else if (obj1t.IsGenericType && obj1t.GetGenericTypeDefinition().Equals(typeof(KeyValuePair<,>)))
			{
				// Reading obj2 through obj1's property works because both runtime types were found
				// equal above.
				if (!_myequals(
					obj1t.GetProperty("Key").GetValue(obj1, null),
					obj1t.GetProperty("Key").GetValue(obj2, null)
				)) {
					return false;
				}
				if (!_myequals(
					obj1t.GetProperty("Value").GetValue(obj1, null),
					obj1t.GetProperty("Value").GetValue(obj2, null)
				)) {
					return false;
				}
				return true;
			}
			else if (obj1t.IsArray && obj1t.HasElementType)
			{
				Array obj1array = (Array) obj1;
				Array obj2array = (Array) obj2;
				if (obj1array.Length != obj2array.Length)
				{
					return false;
				}

				for (int i = 0; i < obj1array.Length; i++)
				{
					if (!_myequals(obj1array.GetValue(i), obj2array.GetValue(i)))
					{
						return false;
					}
				}
				return true;
			}

			// Anything else falls back to the type's own Equals.
			return obj1.Equals(obj2);
		}

		/// <summary>
		/// Folds one member's hash into hc. idx starts at 2 and grows by one per call, so the same
		/// values in another order give another result. A null member hashes as its idx.
		/// </summary>
		internal static void _hc(object obj, ref int hc, ref int idx)
		{
			int objhc = (obj != null) ? obj.GetHashCode() : idx;
			if (obj is IEnumerable && !(obj is String))
			{
				// Sequences are compared item by item, so they are hashed by their items too.
				int seqhc = 1;
				int seqidx = 2;
				foreach (object item in (IEnumerable) obj)
				{
					_hc(item, ref seqhc, ref seqidx);
				}
				objhc = seqhc;
			}

			// The first member, seen while hc is still 1, replaces hc, and a zero hash is replaced
			// by idx. Example: members hashing 7 then 3 give hc 7, then 7*3 = 21.
			if (hc == 1)
			{
				hc = (objhc != 0) ? objhc : idx;
			}
			else
			{
				long bighc = hc;
				// Multiplying by -1, 0 or 1 would only flip hc's sign, zero it or keep it, so hc
				// is squared idx times instead. Example: hc 5 and objhc 1 at idx 3 give 25, 625,
				// 390625.
				if (Math.Abs(objhc) > 1)
				{
					bighc *= objhc;
				}
				else
				{
					for (int i = 0; i < idx; i++)
					{
						bighc *= bighc;
					}
				}
				// The 64-bit product is cut to its low 32 bits. If those are zero the high 32 bits
				// are used, and if both are zero idx is used, so hc never ends up 0.
				hc = (int) (bighc & 0xffffffff);
				if (hc == 0)
				{
					hc = (int) (bighc >> 32);
				}
				if (hc == 0)
				{
					hc = idx;
				}
			}
			idx++;
		}

		/// <summary>
		/// Only members marked UseForEquals are compared, so two objects of one runtime type with
		/// no such members are always equal.
		/// </summary>
		public static bool Equals(object obj1, object obj2)
		{
			if (Object.ReferenceEquals(obj1, obj2))
			{
				return true;
			}
			if (obj1 == null && obj2 == null)
			{
				return true;
			}
			if (obj1 == null ^ obj2 == null)
			{
				return false;
			}
			Type type1 = obj1.GetType();
			Type type2 = obj2.GetType();
			if (!type1.Equals(type2))
			{
				return false;
			}
			foreach (PropertyInfo property
				in type1.GetProperties(BindingFlags.Instance | BindingFlags.Public)
			) {
				if (property.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true).Length > 0) {
					SimpleEqualsAndHashcodeAttribute attr = (SimpleEqualsAndHashcodeAttribute) property.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true)[0];
					if (attr.UseForEquals) {
						object value1 = property.GetValue(obj1, null);
						object value2 = property.GetValue(obj2, null);
						if (!_myequals(value1, value2)) {
							return false;
						}
					}
				}
			}
			foreach (FieldInfo field
				in type1.GetFields(BindingFlags.Instance | BindingFlags.Public)
			) {
				if (field.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true).Length > 0) {
					SimpleEqualsAndHashcodeAttribute attr = (SimpleEqualsAndHashcodeAttribute) field.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true)[0];
					if (attr.UseForEquals && !_myequals(field.GetValue(obj1), field.GetValue(obj2))) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Properties are folded before fields, each in reflection order. To agree with Equals,
		/// every member used for the hash must also be used for equality. An object with no marked
		/// members hashes to 1, and null hashes to 0.
		/// </summary>
		public static int GetHashCode(object obj)
		{
			if (obj == null)
			{
				return 0;
			}
			int hc = 1;
			int idx = 2;
			Type type1 = obj.GetType();

			foreach (PropertyInfo property
				in type1.GetProperties(BindingFlags.Instance | BindingFlags.Public)
			) {
				if (property.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true).Length > 0) {
					SimpleEqualsAndHashcodeAttribute attr = (SimpleEqualsAndHashcodeAttribute) property.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true)[0];
					if (attr.UseForHashCode) {
						object value = property.GetValue(obj, null);
						_hc(value, ref hc, ref idx);
					}
				}
			}
			foreach (
				FieldInfo field
				in type1.GetFields(BindingFlags.Instance | BindingFlags.Public)
			) {
				if (field.GetCustomAttributes( typeof(SimpleEqualsAndHashcodeAttribute), true).Length > 0 ) {
					SimpleEqualsAndHashcodeAttribute attr = (SimpleEqualsAndHashcodeAttribute) field.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true)[0];
					if ( attr.UseForHashCode ) {
						object value = field.GetValue(obj);
						_hc(value, ref hc, ref idx);
					}
				}
			}
			return hc;
		}

		/// <summary>
		/// Needs a public constructor taking one argument of the object's own runtime type, which
		/// receives the original.
		/// </summary>
		public static object CloneByConstructor(object obj1)
		{
			if (obj1 == null)
			{
				return null;
			}
			Type obj1t = obj1.GetType();
			ConstructorInfo cloneWith = obj1t.GetConstructor(new Type[] {obj1t});
			if (cloneWith == null)
			{
				throw new Exception(
					String.Format("No cloning constructor found for type: \"{0}\"",
						obj1t.FullName
					)
				);
			}
			object obj2 = cloneWith.Invoke(new object[] {obj1});
			return obj2;
		}

		/// <summary>
		/// Needs a public parameterless constructor. Only properties marked UseForClone are copied;
		/// marked fields are not. A value that is not ICloneable ends up shared by the original and
		/// the copy.
		/// </summary>
		public static object Clone(object obj1)
		{
			if (obj1 == null)
			{
				return null;
			}
			Type obj1t = obj1.GetType();
			ConstructorInfo defaultInfo = obj1t.GetConstructor(Type.EmptyTypes);
			if (defaultInfo == null)
			{
				throw new Exception(
					String.Format("Class {0} does not have a default constructor",
						obj1t.FullName
					)
				);
			}
			object obj2 = defaultInfo.Invoke(Type.EmptyTypes);

			foreach (PropertyInfo property in obj1t.GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (property.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true).Length > 0)
				{
					SimpleEqualsAndHashcodeAttribute attr = (SimpleEqualsAndHashcodeAttribute) property.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true)[0];
					if (attr.UseForClone)
					{
						object value = property.GetValue(obj1, null);
						if (value is ICloneable)
						{
							value = ((ICloneable)value).Clone();
						}
						property.SetValue(obj2, value, null);
					}
				}
			}
			return obj2;
		}

		/// <summary>
		/// A null source returns null and leaves target untouched, while a null target throws. A
		/// property is copied only when target has a public property of the same name and declared
		/// type, so other target properties keep their values.
		/// </summary>
		public static object Copy(object target, object source)
		{
			if (source == null)
			{
				return null;
			}
			if (target == null)
			{
				throw new NullReferenceException();
			}

			Type sourceType = source.GetType();
			Type targetType = target.GetType();
			foreach (PropertyInfo sourceProperty in 
				sourceType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
			) {
				if (sourceProperty.GetCustomAttributes(
					typeof(SimpleEqualsAndHashcodeAttribute),
					true
				).Length > 0
				) {
					SimpleEqualsAndHashcodeAttribute attr =
						(SimpleEqualsAndHashcodeAttribute)
							sourceProperty.GetCustomAttributes(
								typeof(SimpleEqualsAndHashcodeAttribute),
								true
							)[0];
					if ( attr.UseForClone ) {
						PropertyInfo targetProperty =
							targetType.GetProperty(
								sourceProperty.Name,
								BindingFlags.Instance | BindingFlags.Public
							);
						if (targetProperty != null && targetProperty.PropertyType.Equals(sourceProperty.PropertyType)) {
							object value = sourceProperty.GetValue(source, null);
							if (value is ICloneable) {
								value = ((ICloneable) value).Clone();
							}
							targetProperty.SetValue(target, value, null);
						}
					}
				}
			}

			return target;
		}
	}
}
