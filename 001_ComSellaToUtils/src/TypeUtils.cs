/*
 * Type helpers: AssertType casts an object to T or throws a TypeAssertionException, and
 * GetTypeFromClassnameAuto turns a class name into a Type. The lookup first checks a TypeCache,
 * then expands the name into shorter candidates and tries them in stages: the cache, Type.GetType,
 * the assemblies named by the caller, then the calling and executing assemblies. A found type is
 * cached under every candidate. A miss either returns null or throws the message that the list
 * handler recognises.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Com.SellaTo.Utils
{
    internal static class TypeUtils
    {
        public static T AssertType<T>(object obj)
        {
            // Null gives default(T), so a null for a value type T comes back as its zero value,
            // e.g. 0 for int, rather than an error.
            if (obj == null)
                return default(T);

            // A subclass or implementation of T passes. Otherwise the message names both types,
            // e.g. AssertType<string>(5) throws with Expected String, got Int32.
            if (!(obj is T))
                throw TypeAssertionException.Create(typeof(T), obj.GetType());

            return (T)obj;
        }

        /// <summary>
        /// Shared by every call that passes no cache, and also used when a null cache is passed.
        /// </summary>
        static TypeCache s_TypeCache = new TypeCache(30);

        public static Type GetTypeFromClassnameAuto(bool throwExceptionIfNotFound, IList<string> searchAssembliesNames, string classname)
        {
            return GetTypeFromClassnameAuto(throwExceptionIfNotFound, searchAssembliesNames, s_TypeCache, classname);
        }

        public static Type GetTypeFromClassnameAuto(bool throwExceptionIfNotFound, IList<string> searchAssemblyNames, TypeCache typeCache, string classname)
        {
            if (String.IsNullOrEmpty(classname))
                return null;

            // The full name is tried in the cache before any candidates are built, so repeated
            // lookups skip the parsing.
            if (typeCache == null) typeCache = s_TypeCache;
            // Look into type cache
            Type type = typeCache.GetTypeFromCache(classname);
            if (type != null) 
                return type;

            bool maybeArrayType = false;
            // Flags the name when any '[' is followed by a character other than ']', as in
            // List`1[[System.Int32, mscorlib]]. A bare array suffix like Foo[] does not count.
            // Flagged names are only ever tried whole, since their commas sit inside brackets.
            for (int indexOf = classname.IndexOf("[", 0); indexOf != -1; indexOf = classname.IndexOf("[", indexOf + 1))
            {
                if (indexOf + 1 < classname.Length)
                {
                    if (classname[indexOf + 1] != ']')
                    {
                        maybeArrayType = true;
                        break;
                    }
                }
            }

            List<string> cnames = new List<string>();
            cnames.Add(classname);

            if (!maybeArrayType)
            {
                // Adds the name cut before its second comma, then the name cut before its first.
                // Example: "A.B, Asm, Version=x, Culture=neutral" yields candidates "A.B, Asm" and
                // "A.B" after the full name.
                if (StringUtils.CountCharacters(",", classname) >= 2)
                {
                    int indexOf = classname.IndexOf(',');
                    indexOf = classname.IndexOf(',', indexOf + 1);
                    cnames.Add(classname.Substring(0, indexOf));
                }

                // Just get first portion of string up until the first comma
                if (classname.IndexOf(",") != -1)
                    cnames.Add(classname.Substring(0, classname.IndexOf(",")));

            }

            #region Type search
            bool endFlag = false;
            // Stage 1 -> Cache Query
            // Stage 2 -> Loaded Assemblies Query
            // Stage 3 -> Specified Assemblies Query
            // Stage 4 -> Calling and Executing Assemblies Query
            int retryStage = 1;
            // Each pass runs one stage over the candidates in order, and the loop ends as soon as
            // a stage yields a type. Stage 5 only ends the loop, so a name found nowhere leaves
            // type null.
            do
            {
                if (retryStage == 1)
                {
                    foreach (string cname in cnames)
                    {
                        type = typeCache.GetTypeFromCache(cname);

                        if (type != null) break;
                    }
                }
                else if (retryStage == 2)
                {
                    foreach (string cname in cnames)
                    {
                        // Type.GetType looks in the calling assembly and mscorlib unless the
                        // candidate names its assembly. Its load and parse errors are swallowed so
                        // the next candidate is tried.
                        try
                        {
                            type = Type.GetType(cname);
                        } catch (Exception)
                        { }

                        if (type != null) break;
                    }
                }
                else if (retryStage == 3)
                {
                    if (searchAssemblyNames != null)
                    {
                        foreach (string aname in searchAssemblyNames)
                        {
                            try
                            {
                                // An assembly that fails to load is skipped together with all
                                // candidates for it.
                                Assembly assem = Assembly.Load(aname);

                                foreach (string cname in cnames)
                                {
                                    try
                                    {
                                        type = assem.GetType(cname);
                                    } catch (Exception)
                                    { } 
                                    if (type != null) break;
                                }
                            }
                            catch (Exception)
                            { }
                            if (type != null) break;
                        }
                    }
                }
                else if (retryStage == 4)
                {
                    // Checks the assembly of the method that called into this one and the assembly
                    // holding TypeUtils.
                    Assembly[] callerAssemblies = { Assembly.GetCallingAssembly(), Assembly.GetExecutingAssembly() };
                    foreach (Assembly callerAssembly in callerAssemblies)
                    {
                        if (callerAssembly == null) continue;

                        foreach (string cname in cnames)
                        {
                            type = callerAssembly.GetType(cname);
                            if (type != null) break;
                        }
                    }
                }
                else if (retryStage == 5)
                {
                    endFlag = true;
                }

                if (type != null) break;
                retryStage += 1;
            }
            while (type == null && !endFlag);
            #endregion

            // Caching under all candidates means a later lookup by a short name such as "A.B"
            // returns the same type straight from the cache. When nothing is found, the message
            // starts with Could not find type: and a quote, the prefix
            // GenericListSerializerHandler tests for.
            if (type != null)
                typeCache.AddToTypeCache(type, cnames.ToArray());
            else if (throwExceptionIfNotFound)
                throw new Exception(string.Format("Could not find type: \"{0}\"", classname));

            return type;
        }
    }

    /// <summary>
    /// Thrown by AssertType. The constructors are private, so instances come only from Create.
    /// </summary>
    public class TypeAssertionException : Exception
    {
        TypeAssertionException()
        { }

        TypeAssertionException(string msg)
            : base(msg)
        { }

        TypeAssertionException(string msg, Exception inner)
            : base(msg, inner)
        { }

        public static TypeAssertionException Create(Type expected, Type received)
        {
            return TypeAssertionException.Create(expected, received, null);
        }

        public static TypeAssertionException Create(Type expected, Type received, Exception inner)
        {
            // Both types are required because the message uses their short Name, without
            // namespace.
            if (expected == null)
                throw new ArgumentNullException("expected");
            if (received == null)
                throw new ArgumentNullException("received");

            if (inner != null)
                return new TypeAssertionException(String.Format("Expected {0}, got {1}", expected.Name, received.Name), inner);

            return new TypeAssertionException(String.Format("Expected {0}, got {1}", expected.Name, received.Name));
        }
    }
}
