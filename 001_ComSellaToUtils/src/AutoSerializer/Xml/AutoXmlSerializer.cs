/*
 * Turns objects into XML documents and rebuilds objects from XML strings, text readers, files or
 * XDocuments, handing the element-level work to pluggable handlers. All state is static and shared
 * by every caller. It holds a registry of handler instances, keyed both by each type a handler
 * claims and by the handler's own assembly-qualified name. It also keeps a list of assembly names
 * used to resolve classnames, a classname remap table, a type cache and cloned default options.
 * Every serialize or deserialize path picks one handler, walking up base types and falling back to
 * a default handler, then calls that handler's Serialize or Deserialize. The static constructor
 * builds all of this and runs ResetSerializerHandlers before any lookup can happen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.IO;

using Com.SellaTo.Utils.AutoSerializer;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers;

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
    /// <summary>
    /// Main class for using the AutoSerializer
    /// </summary>
    public sealed class AutoXmlSerializer
    {
        #region XML Specific Constants
        /// <summary>
        /// Holds only constants, so callers can write paths such as
        /// AutoXmlSerializer.XML.ATTR.CLASSNAME.
        /// </summary>
        public class XML
        {
            /// <summary>
            /// Attribute-name constants grouped together so that code writing and code reading
            /// serialized elements can share one spelling.
            /// </summary>
            public class ATTR
            {
                /// <summary>
                /// Attribute name for the classname of each serialized object
                /// </summary>
                public const string CLASSNAME = "className";

                /// <summary>
                /// Attribute name for whether a node represents a null value
                /// </summary>
                public const string IS_NULL = "isNull";

                /// <summary>
                /// Attribute name for the handler class name.  If specified, the XmlSerializer will use the specific
                /// handler to serialize/deserialize the XML.  If it is not specified, then the function parameter's
                /// handler will be used, if passed.  Failing that, it will choose the liekly handler based on the handler
                /// that can handle the XML element's classname, or the class of the property.  Failing that, it will use
                /// the default Handler which will serialize all public readable/writeable properties decorated as [XmlElement]/[XmlAttribute].
                /// </summary>
                public const string HANDLER = "handler";
            }
        }
        #endregion

        #region Static instance members

        #region Handlers
        /// <summary>
        /// The handler classnames registered.  Each handler handles at least one class
        /// </summary>
        static Dictionary<Type, IAutoXmlSerializerHandler> mySerializers = new Dictionary<Type, IAutoXmlSerializerHandler>();

        /// <summary>
        /// The handler classes registered.  Classnames are heuristics used to attempt to smartly
        /// determine what handler to for particular serialized XML data
        /// </summary>
        static Dictionary<string, IAutoXmlSerializerHandler> mySerializersByClassname = new Dictionary<string, IAutoXmlSerializerHandler>();

        /// <summary>
        /// A list of assemblies to check when searching for classes.  Uses an array instead of
        /// dictionary because there shouldn't be that many assemblies.  They are assembly qualified
        /// names.
        /// </summary>
        static List<string> mySearchAssemblyNames = new List<string>();

        /// <summary>
        /// The handler used when no registered handler handles a class
        /// </summary>
        static IAutoXmlSerializerHandler defaultSerializer;

        /// <summary>
        /// Cache of class types found from classnames
        /// </summary>
        static TypeCache myTypeCache;

        /// <summary>
        /// Resets the search assemblies and serializer handlers to their original state and adds in
        /// some commonly-used assemblies
        /// </summary>
        public static void ResetSerializerHandlers()
        {
            // clear all
            mySearchAssemblyNames.Clear();
            // Only the search list and the two handler registries are cleared; the default
            // handler, remap table, type cache and default options keep their current values.
            mySerializers.Clear();
            mySerializersByClassname.Clear();

            // Go ahead and add these in for speed
            AddSearchAssembly(Assembly.GetExecutingAssembly());
            // When this runs from the static constructor, the calling assembly is this one, so
            // AddSearchAssembly's duplicate check drops it. When user code calls
            // ResetSerializerHandlers later, the caller's own assembly joins the search list and
            // gets scanned.
            AddSearchAssembly(Assembly.GetCallingAssembly());

            // Now walk through all the DLLs as we see fit
            for (int i = 0; i < mySearchAssemblyNames.Count; i++)
            {
                // Count is read again on every pass. Registering a default handler adds the
                // assemblies of its handled classes to mySearchAssemblyNames, so assemblies found
                // during the walk are scanned too. For example, two seed entries can grow to three
                // when a handler claims a class from a third assembly.
                string asm = mySearchAssemblyNames[i];

                // Assembly.Load resolves the stored display name and throws if it cannot be
                // resolved; nothing in this method catches that exception.
                Assembly searchAsm = Assembly.Load(asm);
                // Each call starts with a fresh checked list, so repeats across calls are stopped
                // later by the classname check in AddSerializerHandler.
                AddAllSerializerHandlersFrom(searchAsm);
            }

            // In addition, always include System.Text.RegularExpressions for Regex support
            AddSearchAssembly(typeof(System.Text.RegularExpressions.Regex).Assembly);
        }

        /// <summary>
        /// A helper function to search through a DLL for serializer handlers
        /// </summary>
        /// <param name="asm">The DLL to add serializer handlers from</param>
        /// <param name="checkedAssemblies">The assemblies that have already been checked for serializer handlers</param>
        static void AddAllSerializerHandlersFromHelper(Assembly asm, List<string> checkedAssemblies)
        {
            // Scans one assembly and registers every concrete class that implements
            // IAutoXmlSerializerHandler, using each handler's own IsHandledClassDefault flag.
            if (asm == null)
            {
                throw new ArgumentNullException("asm");
            }

            // Don't check the same assembly twice
            if (checkedAssemblies.Contains(asm.FullName))
            {
                // Returns silently for an assembly already seen in this walk.
                return;
            }

            // The name is recorded before the framework check, so skipped framework assemblies
            // also count as checked.
            checkedAssemblies.Add(asm.FullName);

            // mscorlib, System, System.Xml, and System.Data do not contain any serializer handlers
            // They are by far the biggest assemblies to check due to their size, so let's skip them.
            if (asm.FullName.StartsWith("mscorlib, ") ||
                asm.FullName.StartsWith("System, ") ||
                asm.FullName.StartsWith("System."))
            {
                // The "System." prefix also matches assemblies such as System.Xml and System.Data,
                // while "System, " matches only the System assembly itself. Handlers in any
                // assembly whose name starts this way are never found automatically.
                return;
            }

            // Any exception, including one thrown by GetTypes or by a handler's constructor, ends
            // the scan of this assembly. Handlers registered before the exception stay registered,
            // and the caller is not told.
            try
            {
                // Check every class in the assembly
                foreach (Type type in asm.GetTypes())
                {
                    // Check whether the class is a serializer handler
                    if (type.IsClass &&
                        !type.IsAbstract &&
                        !type.IsInterface &&
                        (typeof(IAutoXmlSerializerHandler)).IsAssignableFrom(type))
                    {
                        // The abstract and interface filters leave only types Activator can
                        // construct, provided they have a public parameterless constructor.
                        AddSerializerHandler(type);
                    }
                }
            }
            catch (Exception)
            {
                // eat the exceptions
            }
        }
        #endregion

        #region Default options
        /// <summary>
        /// A global copy of default serialization options
        /// </summary>
        static SerializationOptions myDefaultSerializationOptions;

        /// <summary>
        /// A global copy of default deserialization options
        /// </summary>
        static DeserializationOptions myDefaultDeserializationOptions;

        /// <summary>
        /// Gets a clone of the default serialization options
        /// </summary>
        public static SerializationOptions DefaultSerializationOptions
        {
            // Hands out a copy so callers can edit the returned options without changing the
            // shared default; a null default stays null.
            get
            {
                if (myDefaultSerializationOptions == null)
                {
                    return null;
                }
                return (SerializationOptions)myDefaultSerializationOptions.Clone();
            }
            // Stores a copy, so later edits to the caller's object do not change the default used
            // by the convenience overloads.
            set
            {
                myDefaultSerializationOptions = value != null ? (SerializationOptions)value.Clone() : null;
            }
        }

        /// <summary>
        /// Gets a clone of the default deserialization options
        /// </summary>
        public static DeserializationOptions DefaultDeserializationOptions
        {
            // Follows the same cloning rule as DefaultSerializationOptions, in both directions.
            get
            {
                if (myDefaultDeserializationOptions == null)
                {
                    return null;
                }
                return (DeserializationOptions)myDefaultDeserializationOptions.Clone();
            }
            set
            {
                myDefaultDeserializationOptions = value != null ? (DeserializationOptions)value.Clone() : null;
            }
        }

        /// <summary>
        /// Gets a clone of debug serialization options
        /// </summary>
        public static SerializationOptions DebugSerializationOptions { get { return SerializationOptions.Debug; } }

        /// <summary>
        /// Gets a clone of debug deserialization options
        /// </summary>
        public static DeserializationOptions DebugDeserializationOptions { get { return DeserializationOptions.Debug; } }
        #endregion

        #endregion

        #region Static Constructor
        /// <summary>
        /// Static constructor
        /// </summary>
        static AutoXmlSerializer()
        {
            // By default only the default serializer handler is registered
            defaultSerializer = new DefaultSerializerHandler();

            // default options are whatever get set in the static options class
            myDefaultSerializationOptions = SerializationOptions.Default;
            // Both defaults start from the options classes' static Default members, and the fields
            // hold those instances directly.
            myDefaultDeserializationOptions = DeserializationOptions.Default;

            // initial cache size is 48 entries
            myTypeCache = new TypeCache(48);

            // A static readonly field can only be assigned in a constructor. It must exist before
            // any call to GetTypeFromClassnameAuto, which reads its Count.
            s_RemappedClassnames = new Dictionary<string, string>();

            // Initialize serializers
            ResetSerializerHandlers();
        }

        /// <summary>
        /// Only static members are used
        /// </summary>
        private AutoXmlSerializer()
        {
        }
        #endregion

        #region Search Assemblies
        /// <summary>
        /// Adds a search assembly
        /// </summary>
        /// <param name="asm">The assembly name (short or long format) to add as a search assembly</param>
        public static void AddSearchAssembly(string asm)
        {
            // Null and empty are both rejected, and both throw ArgumentNullException.
            if (string.IsNullOrEmpty(asm))
            {
                throw new ArgumentNullException("asm");
            }
            // Names are compared as exact strings. A short name such as "MyLib" and the full
            // display name of the same assembly count as different entries, so both can be kept
            // and both are later passed to Assembly.Load.
            if (!mySearchAssemblyNames.Contains(asm))
            {
                mySearchAssemblyNames.Add(asm);
            }
        }

        /// <summary>
        /// Adds a search assembly
        /// </summary>
        /// <param name="dll">The assembly DLL to add as a search assembly</param>
        public static void AddSearchAssembly(Assembly dll)
        {
            // Stores FullName, the display name with version, culture and key token, which is the
            // form ResetSerializerHandlers reloads.
            if (dll == null)
            {
                throw new ArgumentNullException("dll");
            }
            if (!mySearchAssemblyNames.Contains(dll.FullName))
            {
                mySearchAssemblyNames.Add(dll.FullName);
            }
        }

        /// <summary>
        /// Adds a search assembly
        /// </summary>
        /// <param name="type">The class type belonging to assemblies to be searched when searching for classes</param>
        public static void AddSearchAssembly(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Goes through the Assembly overload, so adding by type dedupes by full name exactly
            // like adding the assembly itself.
            AddSearchAssembly(type.Assembly);
        }

        /// <summary>
        /// Removes a search assembly
        /// </summary>
        /// <param name="dll">Removes an assembly from the list of assemblies searched when searching for classes</param>
        public static void RemoveSearchAssembly(Assembly dll)
        {
            // Removal only changes the search list. Handlers already registered from that assembly
            // stay in both registries.
            if (dll == null)
            {
                throw new ArgumentNullException("dll");
            }
            // Matches by FullName only, so an entry added through the string overload under a
            // short name is not removed.
            if (mySearchAssemblyNames.Contains(dll.FullName))
            {
                mySearchAssemblyNames.Remove(dll.FullName);
            }
        }
        #endregion

        #region Serializer Handlers
        /// <summary>
        /// A mapping of classnames in the serialized XML to XmlHandler class names for use in deserialization
        /// </summary>
        static readonly Dictionary<string, string> s_RemappedClassnames;

        /// <summary>
        /// Keys are matched against the part of a classname before its first comma in
        /// GetTypeFromClassnameAuto. A key should therefore be a namespace-qualified class name
        /// without the assembly part. Calling again with the same key replaces the earlier target.
        /// </summary>
        public static void RemapClassname(string originalClassname, string updatedClassname)
        {
            s_RemappedClassnames[originalClassname] = updatedClassname;
        }

        /// <summary>
        /// Finds all IAutoSerializerHandler instances in a DLL.
        /// This is helpful if a central DLL for a project has "Serializer" code for all the other custom classes
        /// in the project.  Thsi can also be used for "shared" class libraries that are used to automatically
        /// serialize/deserialize objects.
        /// </summary>
        /// <param name="asm">The DLL to add handlers from</param>
        public static void AddAllSerializerHandlersFrom(Assembly asm)
        {
            // Small helper function to search through the assembly
            AddAllSerializerHandlersFromHelper(asm, new List<string>());
        }

        /// <summary>
        /// Adds a serializer handler by type with the handler by default to serialize any objects the handler specifies
        /// it can serialize.  For example, if a handler can handle a class named A, and that gets passed to the
        /// AddSerializerHandler, any future classes of type A or classes derived from A will use the specified
        /// serializer handler
        /// 
        /// This function will instantiate the handler by calling its default constructor
        /// </summary>
        /// <param name="handlerType">A class instance of a class that implements IAutoSerializerHandler</param>
        /// <returns>The newly created instance of that class</returns>
        public static IAutoXmlSerializerHandler AddSerializerHandler(Type handlerType)
        {
            // Works like the two-argument overload, but the default-for-handled-types choice comes
            // from the instance's IsHandledClassDefault property, which is only known after
            // construction.
            if (handlerType == null)
            {
                throw new ArgumentNullException("handlerType");
            }
            if (!typeof(IAutoXmlSerializerHandler).IsAssignableFrom(handlerType))
            {
                throw new AutoSerializerException(string.Format("Class \"{0}\" is not a serialization handler", handlerType.AssemblyQualifiedName));
            }

            // If this type is already added don't do anything
            if (mySerializersByClassname.ContainsKey(handlerType.AssemblyQualifiedName))
            {
                // A handler type that is already registered returns its existing instance. No
                // second instance is built, and the earlier default-handler choice is left as it
                // was.
                return mySerializersByClassname[handlerType.AssemblyQualifiedName];
            }

            // Instantiate it
            IAutoXmlSerializerHandler handler = (IAutoXmlSerializerHandler)Activator.CreateInstance(handlerType);
            // Activator.CreateInstance needs a public parameterless constructor and throws when
            // there is none, rather than reaching this check.
            if (handler == null)
            {
                throw new AutoSerializerException(string.Format("Could not instantiate handler class \"{0}\"", handlerType.AssemblyQualifiedName));
            }

            // Add it
            AddSerializerHandler(handler, handler.IsHandledClassDefault);
            // The returned instance is the same object stored in the registries, so any state it
            // keeps is shared by all later lookups.
            return handler;
        }

        /// <summary>
        /// Adds a serializer handler by class name with the handler by default to serialize any objects the handler specifies
        /// it can serialize.  For example, if a handler can handle a class named A, and that gets passed to the
        /// AddSerializerHandler, any future classes of type A or classes derived from A will use the specified
        /// serializer handler
        /// 
        /// This function will instantiate the handler by calling its default constructor
        /// </summary>
        /// <param name="handlerType">A class instance of a class that implements IAutoSerializerHandler</param>
        /// <param name="setAsDefaultForHandledTypes">Whether or not to set this as the default serializer handler for all the 
        /// classes the handler handles.  If this is `false`, then it must be specified in the XML or through the handler parameter
        /// in a serialization or deserialization method call</param>
        /// <returns>The newly created instance of that class</returns>
        public static IAutoXmlSerializerHandler AddSerializerHandler(Type handlerType, bool setAsDefaultForHandledTypes)
        {
            // With setAsDefaultForHandledTypes false, the handler can only be reached by its
            // classname, through a handler attribute in the XML or GetSerializerHandler.
            // Type-based lookups never return it.
            if (handlerType == null)
            {
                throw new ArgumentNullException("handlerType");
            }
            if (!typeof(IAutoXmlSerializerHandler).IsAssignableFrom(handlerType))
            {
                throw new AutoSerializerException(string.Format("Class \"{0}\" is not a serialization handler", handlerType.AssemblyQualifiedName));
            }

            // If this type is already added don't do anything
            if (mySerializersByClassname.ContainsKey(handlerType.AssemblyQualifiedName))
            {
                // Returns the earlier instance even if it was registered with a different default
                // flag, so this call cannot promote an existing handler to a type default.
                return mySerializersByClassname[handlerType.AssemblyQualifiedName];
            }

            // Instantiate it
            IAutoXmlSerializerHandler handler = (IAutoXmlSerializerHandler)Activator.CreateInstance(handlerType);
            if (handler == null)
            {
                throw new AutoSerializerException(string.Format("Could not instantiate handler class \"{0}\"", handlerType.AssemblyQualifiedName));
            }

            // Add it
            AddSerializerHandler(handler, setAsDefaultForHandledTypes);
            // The new instance is returned so callers can configure it; later lookups by classname
            // yield this same object.
            return handler;
        }

        /// <summary>
        /// Adds a serializer handler with the handler by default to serialize any objects the handler specifies
        /// it can serialize.  For example, if a handler can handle a class named A, and that gets passed to the
        /// AddSerializerHandler, any future classes of type A or classes derived from A will use the specified
        /// serializer handler
        /// </summary>
        /// <param name="handler">A class instance of a class that implements IAutoSerializerHandler</param>
        public static void AddSerializerHandler(IAutoXmlSerializerHandler handler)
        {
            // Uses the handler's own IsHandledClassDefault to decide whether it becomes the
            // type-based choice.
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            // Pass the default for whether or not the handler is the default for the handled types
            AddSerializerHandler(handler, handler.IsHandledClassDefault);
        }

        /// <summary>
        /// Adds a serializer handler and optionally sets it as the handler to use for all the types that 
        /// it can handle.  For example, if a handler can handle a class named A, and that gets passed to the
        /// AddSerializerHandler, any future classes of type A or classes derived from A will use the specified
        /// serializer handler
        /// </summary>
        /// <param name="handler">A class instance of a class that implements IAutoSerializerHandler</param>
        /// <param name="setAsDefaultForHandledTypes">Whether or not to set this as the default serializer handler for all the 
        /// classes the handler handles.  If this is `false`, then it must be specified in the XML or through the handler parameter
        /// in a serialization or deserialization method call</param>
        public static void AddSerializerHandler(IAutoXmlSerializerHandler handler, bool setAsDefaultForHandledTypes)
        {
            // When false, mySerializers is untouched and the handler is only stored by classname
            // below.
            if (setAsDefaultForHandledTypes)
            {
                // classname without version
                foreach (Type type in handler.HandledClasses)
                {
                    // A handled class's assembly joins the search list, so classnames from that
                    // assembly can be resolved during deserialization.
                    Assembly asm = type.Assembly;
                    if (asm != null)
                    {
                        // Automatically add the assembly that handles the class to the list of searching assemblies
                        AddSearchAssembly(asm);
                    }
                    // The indexer overwrites an existing entry. If two handlers claim the same
                    // type, the one registered last wins. During ResetSerializerHandlers, that
                    // depends on the assembly order and the order GetTypes returns.
                    mySerializers[type] = handler;
                }
            }

            // We want the assembly qualified classname for the handler and its handled classes because in the case
            // of wrapper classes, they may not be the same assembly (for now, until IXmlHandler is removed).
            // Wrapper classes are helper classes to serialize/deserialize one class type as another class type
            mySerializersByClassname[handler.GetType().AssemblyQualifiedName] = handler;
        }

        /// <summary>
        /// Gets a serialization handler for a class, whether or not that class handles any class
        /// </summary>
        /// <param name="handlerClassname">The classname of a serialization handler</param>
        /// <returns>A serialization handler cast as IAutoSerializerHandler</returns>
        public static IAutoXmlSerializerHandler GetSerializerHandler(string handlerClassname)
        {
            // Finds a handler by its classname. Unknown names are resolved to a type, registered
            // as a non-default handler and cached under the name that was asked for.
            if (string.IsNullOrEmpty(handlerClassname))
            {
                throw new ArgumentNullException("handlerClassname");
            }
            // The key may be an alias added below, not only an assembly-qualified name.
            if (!mySerializersByClassname.ContainsKey(handlerClassname))
            {
                // Resolution applies the remap table and searches the registered assemblies, so a
                // short or remapped name can still be found.
                Type handlerType = GetTypeFromClassnameAuto(handlerClassname);
                // Returns null rather than throwing when the name resolves to nothing or to a
                // class that is not a handler. GetBestSerializerHandler passes that null on, and
                // _Deserialize turns it into an AutoSerializerException.
                if (handlerType == null || !typeof(IAutoXmlSerializerHandler).IsAssignableFrom(handlerType))
                {
                    return null;
                }
                // The alias can be new while the handler itself is already registered under its
                // full name, so an instance is created only when that full name is missing.
                if (!mySerializersByClassname.ContainsKey(handlerType.AssemblyQualifiedName))
                {
                    // Registered as a non-default handler, so looking a handler up by name never
                    // changes which handler type-based lookups choose.
                    AddSerializerHandler(handlerType, false);
                }

                // For example, a request for "Ns.FooHandler, Lib" that resolves to a type whose
                // full name also carries version, culture and key token stores a second key. The
                // next request then hits the dictionary directly.
                if (handlerType.AssemblyQualifiedName != handlerClassname)
                {
                    // Add the classname with the given name to avoid an extra search next time
                    mySerializersByClassname[handlerClassname] = mySerializersByClassname[handlerType.AssemblyQualifiedName];
                }
            }
            // Both keys point to the same instance, so there is one handler object per handler
            // type.
            return mySerializersByClassname[handlerClassname];
        }

        /// <summary>
        /// Gets a serialization handler for a class, whether or not that class handles any class
        /// </summary>
        /// <param name="handlerType">The type of a serialization handler</param>
        /// <returns>A serialization handler cast as IAutoSerializerHandler</returns>
        public static IAutoXmlSerializerHandler GetSerializerHandler(Type handlerType)
        {
            // Unlike the string overload, an unknown type that is not a handler throws
            // AutoSerializerException from AddSerializerHandler instead of returning null.
            if (handlerType == null)
            {
                throw new ArgumentNullException("handlerType");
            }
            if (!mySerializersByClassname.ContainsKey(handlerType.AssemblyQualifiedName))
            {
                // Unknown handler types are created and registered as non-defaults, and the new
                // instance is returned.
                return AddSerializerHandler(handlerType, false);
            }
            return mySerializersByClassname[handlerType.AssemblyQualifiedName];
        }

        /// <summary>
        /// This is a heuristic method for deciding what handler is most appropriate given
        /// the classname specified in the XML element (if the handler name is not specified),
        /// the type passed to Deserialize (if the handler name is not specified in the XML element),
        /// the forcedHandler (if the handler name is not specified in the XML element or the type
        /// passed to Deserialize), and the default serializer
        /// </summary>
        /// <param name="xmlSource">The source of deserialized XML data to pick the appropriate serializable handler for</param>
        /// <param name="forcedHandler">A forced serialization handler to use if the XML element does not specify it</param>
        /// <returns>The serialization handler that would be used to serialize the IXmlSourceProvider</returns>
        public static IAutoXmlSerializerHandler GetBestSerializerHandler(IXmlSourceProvider xmlSource, 
                                                                         IAutoXmlSerializerHandler forcedHandler,
                                                                         Type propertyType)
        {
            // The code decides in this order: handler attribute in the XML, forced handler,
            // classname in the XML, declared property type, default handler. The first one present
            // wins, even where the summary above lists them differently.
            if (xmlSource == null)
            {
                throw new ArgumentNullException("xmlSource");
            }
            // A handler named in the XML overrides everything else, including a forcedHandler
            // passed by the caller.
            if (!string.IsNullOrEmpty(xmlSource.Handler))
            {
                string handlerClassName = xmlSource.Handler;
                // If this is coming from an XML document using the old value, then change the value
                if (handlerClassName.StartsWith("Com.Lorravo.Utils.AutoSerializer.Handlers."))
                {
                    // Only the first matching segment pattern is rewritten; the rest of the name
                    // is kept as written.
                    handlerClassName = handlerClassName.Replace("Com.Lorravo.Utils.AutoSerializer.Handlers.", "Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.");
                    // Replaces the whole old assembly identity with the current one. A different
                    // old identity string is left as is and will probably fail to resolve.
                    handlerClassName = handlerClassName.Replace(", DlipsUtils, Version=6.4.4.0, Culture=neutral, PublicKeyToken=null", ", Com.SellaTo.Utils.AutoSerializer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=ebc16fe7ba6a0d67");
                }
                else if (handlerClassName.StartsWith("Com.Lorravo.TranslatorWorkbench.Helpers.AutoSerializerHandlers+"))
                {
                    // For the second legacy prefix, only the nested handler class name changes.
                    // For example, a name containing "FooSerializerHandler, " becomes
                    // "FooSerializer2Handler, ".
                    handlerClassName = handlerClassName.Replace("SerializerHandler, ", "Serializer2Handler, ");
                }

                // Can return null when the named handler cannot be resolved.
                return GetSerializerHandler(handlerClassName);
            }
            if (forcedHandler != null)
            {
                return forcedHandler;
            }
            // The XML classname wins over the declared type, so a derived object written with its
            // own classname gets its own handler.
            if (!string.IsNullOrEmpty(xmlSource.ClassName))
            {
                // Get the class from the classname (with heuristics)
                Type classType = GetTypeFromClassnameAuto(xmlSource.ClassName);

                // An unresolved classname gives a null Type, and the Type overload then returns
                // the default handler rather than failing.
                return GetBestSerializerHandler(classType);
            }
            // The declared type is only consulted when the XML names neither a handler nor a
            // class.
            if (propertyType != null)
            {
                return GetBestSerializerHandler(propertyType);
            }
            // Reached only when nothing in the XML or the arguments points to a handler.
            return defaultSerializer;
        }

        /// <summary>
        /// Gets the best serialization handler to use for the object based on the object's class (or base class)
        /// </summary>
        /// <param name="obj">The object to get the serialization handler object for</param>
        /// <returns>A serialization handler object to use to serialize the class passed in</returns>
        public static IAutoXmlSerializerHandler GetBestSerializerHandler(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            // The runtime type is used, so a derived instance finds its own handler before one
            // registered for its base.
            return GetBestSerializerHandler(obj.GetType());
        }

        /// <summary>
        /// Gets the best serialization handler to use for an className based on the className's class 
        /// (or base className's class)
        /// </summary>
        /// <param name="className">The className to get the serialization handler object for</param>
        /// <returns>A serialization handler object to use to serialize the classname passed in</returns>
        public static IAutoXmlSerializerHandler GetBestSerializerHandler(string className)
        {
            // Resolves the classname, then uses the Type overload.
            if (string.IsNullOrEmpty(className))
            {
                throw new ArgumentNullException("className");
            }
            // Get the class from the classname (with heuristics)
            Type t = GetTypeFromClassnameAuto(className);
            // If the name does not resolve, t is null and the default handler comes back.
            return GetBestSerializerHandler(t);
        }

        /// <summary>
        /// Gets the best serialization handler to use for a Type based on the Type's class (or base Type's class)
        /// </summary>
        /// <param name="t">The Type to get the serialization handler object for</param>
        /// <returns>A serialization handler object to use to serialize the class passed in</returns>
        public static IAutoXmlSerializerHandler GetBestSerializerHandler(Type t)
        {
            // Walks from t toward its base types and returns the first registered handler. A null
            // t goes straight to the default.
            while (t != null)
            {
                // Exact type match is tried first, so a handler for a derived class beats one for
                // its base.
                if (mySerializers.ContainsKey(t))
                {
                    return mySerializers[t];
                }

                // Check generic types
                if (t.IsGenericType)
                {
                    // A closed generic such as Dictionary<string,int> is also looked up by its
                    // open definition Dictionary<,>, so one handler registered for the open form
                    // covers every construction.
                    Type genericType = t.GetGenericTypeDefinition();
                    if (mySerializers.ContainsKey(genericType))
                    {
                        return mySerializers[genericType];
                    }
                }

                t = t.BaseType;
                // The walk stops before System.Object, so a handler registered for object is never
                // chosen here. For List<int>, the lookups try List<int>, then List<>, then reach
                // object and stop, returning the default.
                if (t != null && t.FullName == typeof(object).FullName)
                {
                    break;
                }
            }
            // defaultSerializer is set in the static constructor, so this path does not return
            // null.
            return defaultSerializer;
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Serializes an object to an XML file
        /// </summary>
        /// <param name="o">The object to serialize</param>
        /// <returns>An System.Xml.Linq.XDocument object with the serialized XML inside it</returns>
        public static XDocument Serialize(object o)
        {
            // Passes the stored default instance itself, not a clone as
            // DefaultSerializationOptions returns, so every call made through this overload shares
            // one options object.
            return Serialize(o, myDefaultSerializationOptions);
        }

        /// <summary>
        /// Serializes an object to an XML file
        /// </summary>
        /// <param name="o">The object to serialize</param>
        /// <param name="options">The options to use for serialization</param>
        /// <returns>An System.Xml.Linq.XDocument object with the serialized XML inside it</returns>
        public static XDocument Serialize(object o, SerializationOptions options)
        {
            // Type.Name has no namespace, so two classes with the same simple name in different
            // namespaces get the same root element name.
            string rootClassName = (o != null) ? o.GetType().Name : string.Empty;
            // Characters that are not allowed in XML element names become underscores. For
            // example, List<int> has the name "List`1", which becomes "List_1", and int[] has the
            // name "Int32[]", which becomes "Int32__".
            rootClassName = rootClassName.Replace('`', '_');  // Generic classes
            rootClassName = rootClassName.Replace('[', '_');  // Generic classes
            rootClassName = rootClassName.Replace(']', '_');  // Generic classes
            rootClassName = rootClassName.Replace('\\', '_'); // Generic classes
            rootClassName = rootClassName.Replace(' ', '_');  // Anonymous methods

            // A null object gives an empty root name here, but the overload below returns before
            // that name is used.
            return Serialize(o, rootClassName, options);
        }

        /// <summary>
        /// Serializes an object to an XML file
        /// </summary>
        /// <param name="o">The object to serialize</param>
        /// <param name="rootNodeName">The name of the root XML element to create to hold the serialized XML</param>
        /// <returns>An System.Xml.Linq.XDocument object with the serialized XML inside it</returns>
        public static XDocument Serialize(object o, string rootNodeName)
        {
            // Uses the shared default options instance, like Serialize(object).
            return Serialize(o, rootNodeName, myDefaultSerializationOptions);
        }

        /// <summary>
        /// Serializes an object to an XML file
        /// </summary>
        /// <param name="o">The object to serialize</param>
        /// <param name="rootNodeName">The name of the root XML element to create to hold the serialized XML</param>
        /// <param name="options">The options to use for serialization</param>
        /// <returns>An System.Xml.Linq.XDocument object with the serialized XML inside it</returns>
        public static XDocument Serialize(object o, string rootNodeName, SerializationOptions options)
        {
            // Create an empty XML document
            XDocument xd = new XDocument();

            // return an empty XML document if o is null
            if (o == null)
            {
                // A null object gives a document with no root element. An unexpected failure below
                // can instead give null, so callers can tell the two apart.
                return xd;
            }

            try
            {
                // Chooses by runtime type, registered type defaults and then the default handler.
                IAutoXmlSerializerHandler handler = GetBestSerializerHandler(o);
                if (handler == null)
                {
                    throw new AutoSerializerException(string.Format("Could not find a serialization handler for class \"{0}\"",
                                                                     o.GetType().AssemblyQualifiedName));
                }

                // Create a writer
                XmlWriter writer = xd.CreateWriter();
                // The writer from xd.CreateWriter puts its output into xd. It is wrapped so that
                // the indentation settings apply.
                XmlWriter realWriter;
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.Indent = true;

                // XmlWriter.Create accepts an existing XmlWriter and layers the given settings
                // over it.
                realWriter = XmlWriter.Create(writer, xws);

                // rootNodeName becomes the name of the top element the handler writes.
                handler.Serialize(realWriter, rootNodeName, null, null, o, options);

                // Flush and Close push buffered output through to xd, which must happen before xd
                // is returned.
                realWriter.Flush();
                realWriter.Close();

                return xd;
            }
            catch (AutoSerializerException)
            {
                // Errors the handlers report as AutoSerializerException always reach the caller,
                // whatever the options say.
                throw;
            }
            catch (Exception)
            {
                // If unexpected exceptions should not be thrown, return null
                if (options.ThrowUnexpectedExceptions)
                {
                    // Any other exception is rethrown only when ThrowUnexpectedExceptions is set
                    // on the options used for this call.
                    throw;
                }
                // Otherwise the failure is turned into a null result.
                return null;
            }
        }
        #endregion

        #region Deserialization

        #region Deserialization - XDocument
        /// <summary>
        /// Deserializes an XDocument with the given type
        /// </summary>
        /// <typeparam name="ObjType">The class type to deserialize the XDocument as</typeparam>
        /// <param name="xd">The XDocument to deserialize</param>
        /// <returns>An object read from the XML</returns>
        public static ObjType Deserialize<ObjType>(XDocument xd)
        {
            // Rejects null here so the exception names xd before any options are read.
            if (xd == null)
            {
                throw new ArgumentNullException("xd");
            }
            // Goes through the DefaultDeserializationOptions property, so this call works on a
            // copy of the default. The string and file overloads pass the shared instance itself.
            return Deserialize<ObjType>(xd, DefaultDeserializationOptions);
        }

        /// <summary>
        /// Deserializes an XDocument with the given type
        /// </summary>
        /// <typeparam name="ObjType">The class type to deserialize the XDocument as</typeparam>
        /// <param name="xd">The XDocument to deserialize</param>
        /// <param name="options">Options to use for deserializing an object</param>
        /// <returns>An object read from the XML</returns>
        public static ObjType Deserialize<ObjType>(XDocument xd, DeserializationOptions options)
        {
            // Turns the document into text in memory and feeds it to the streaming reader, so
            // XDocument input uses the same parsing path as strings and files.
            if (xd == null)
            {
                throw new ArgumentNullException("xd");
            }
            // I wish this didn't have to be a string, but there is no other way to get XDocument data
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamWriter tw = new StreamWriter(ms))
                {
                    // Writes the whole document into the memory stream through the StreamWriter.
                    xd.Save(tw);
                    // Rewinds so the reader starts at the first byte written, not at the end of
                    // the stream.
                    ms.Position = 0;
                    using (StreamReader tr = new StreamReader(ms))
                    {
                        // ObjType becomes both the target type and the fallback for choosing a
                        // handler.
                        return (ObjType)DeserializeStreaming(typeof(ObjType), tr, options);
                    }
                }
            }
        }
        #endregion

        #region Deserialization - Strings
        /// <summary>
        /// Deserializes a string that has serialized XML data in it.  The class must be specified
        /// in the serialized XML itself.
        /// </summary>
        /// <param name="xmlStr">The serialized XML data to deserialize into an object of class type specified</param>
        /// <returns>The deserialized object</returns>
        public static object DeserializeStreaming(string xmlStr)
        {
            // Uses the shared default options instance, not a clone.
            return DeserializeStreaming(xmlStr, myDefaultDeserializationOptions);
        }

        /// <summary>
        /// Deserializes a string that has serialized XML data in it.  The class must be specified
        /// in the serialized XML itself.
        /// </summary>
        /// <param name="xmlStr">The serialized XML data to deserialize into an object of class type specified</param>
        /// <param name="options">Options to use for serialization</param>
        /// <returns>The deserialized object</returns>
        public static object DeserializeStreaming(string xmlStr, DeserializationOptions options)
        {
            // Null and empty strings both throw ArgumentNullException before any parsing.
            if (string.IsNullOrEmpty(xmlStr))
            {
                throw new ArgumentNullException("xmlStr");
            }

            // The StringReader and XmlReader are both disposed when this block ends, even when
            // deserialization throws.
            using (StringReader sr = new StringReader(xmlStr))
            {
                // These settings hide comments, processing instructions and whitespace-only text,
                // so the loop below and the handlers only see meaningful nodes.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;

                using (XmlReader reader = XmlReader.Create(sr, settings))
                {
                    // Skip over everything before the first node
                    do
                    {
                        // Skips the XML declaration and any other leading nodes. A document that
                        // ends before any element throws instead of returning null.
                        if (!reader.Read())
                        {
                            throw new AutoSerializerException("Could not find root XML element");
                        }
                    } while (reader.NodeType != XmlNodeType.Element);

                    // Wraps the reader while it is positioned on the root element; the handler
                    // reads the rest through this source.
                    IXmlSourceProvider xmlSource = new XmlReaderXmlSourceProvider(reader);
                    // No type is given by the caller, so the root element must name its class. A
                    // missing classname throws ArgumentNullException with that message in place of
                    // a parameter name.
                    if (string.IsNullOrEmpty(xmlSource.ClassName))
                    {
                        throw new ArgumentNullException("No classname specified");
                    }

                    // Find the class (a full name is required)
                    Type type = GetTypeFromClassnameAuto(xmlSource.ClassName);
                    // An unresolvable classname is an AutoSerializerException, so it propagates
                    // whatever ThrowUnexpectedExceptions says.
                    if (type == null)
                    {
                        throw new AutoSerializerException(string.Format("Could not find class \"{0}\"", xmlSource.ClassName));
                    }

                    // The resolved type is both the target and the fallback for choosing a
                    // handler.
                    return _Deserialize(type, xmlSource, options);
                }
            }
        }

        /// <summary>
        /// Deserializes a string that has serialized XML data in it to an object of the type specified
        /// </summary>
        /// <typeparam name="ObjType">The class type to return the serialized XML data as</typeparam>
        /// <param name="xmlStr">The serialized XML data to deserialize into an object of the type specified</param>
        /// <returns>The deserialized object</returns>
        public static ObjType DeserializeStreaming<ObjType>(string xmlStr)
        {
            // The result is cast to ObjType, so the object returned must be assignable to it.
            return (ObjType)DeserializeStreaming(typeof(ObjType), xmlStr);
        }

        /// <summary>
        /// Deserializes a string that has serialized XML data in it to an object of the type specified
        /// </summary>
        /// <param name="type">The class type to return the serialized XML data as</param>
        /// <param name="xmlStr">The serialized XML data to deserialize into an object of the type specified</param>
        /// <returns>The deserialized object</returns>
        public static object DeserializeStreaming(Type type, string xmlStr)
        {
            // Uses the shared default options instance.
            return DeserializeStreaming(type, xmlStr, myDefaultDeserializationOptions);
        }

        /// <summary>
        /// Deserializes a string that has serialized XML data in it to an object of the type specified
        /// </summary>
        /// <typeparam name="ObjType">The class type to return the serialized XML data as</typeparam>
        /// <param name="xmlStr">The serialized XML data to deserialize into an object of the type specified</param>
        /// <param name="options">Options to use for serialization</param>
        /// <returns>The deserialized object</returns>
        public static ObjType DeserializeStreaming<ObjType>(string xmlStr, DeserializationOptions options)
        {
            // Same path as the Type overload, with the result cast to ObjType.
            return (ObjType)DeserializeStreaming(typeof(ObjType), xmlStr, options);
        }

        /// <summary>
        /// Deserializes a string that has serialized XML data in it to an object of the type specified
        /// </summary>
        /// <param name="type">The class type to return the serialized XML data as</param>
        /// <param name="xmlStr">The serialized XML data to deserialize into an object of the type specified</param>
        /// <param name="options">Options to use for serialization</param>
        /// <returns>The deserialized object</returns>
        public static object DeserializeStreaming(Type type, string xmlStr, DeserializationOptions options)
        {
            // Null and empty strings throw before parsing starts.
            if (string.IsNullOrEmpty(xmlStr))
            {
                throw new ArgumentNullException("xmlStr");
            }

            // I wish this didn't have to be available as a string, but there is no other way to convert the string to an enumerable
            using (StringReader sr = new StringReader(xmlStr))
            {
                // Same reader settings as the other streaming entry points, so all inputs are
                // parsed the same way.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;

                using (XmlReader reader = XmlReader.Create(sr, settings))
                {
                    // Skip over everything before the first node
                    do
                    {
                        // Fails with an AutoSerializerException when the text holds no element at
                        // all.
                        if (!reader.Read())
                        {
                            throw new AutoSerializerException("Could not find root XML element");
                        }
                    } while (reader.NodeType != XmlNodeType.Element);

                    // No classname is required here; the caller's type fills in when the XML names
                    // neither a handler nor a class.
                    IXmlSourceProvider xmlSource = new XmlReaderXmlSourceProvider(reader);
                    // A handler or classname in the XML still takes priority when choosing the
                    // handler, but the handler receives the caller's type.
                    return _Deserialize(type, xmlSource, options);
                }
            }
        }
        #endregion

        #region Deserialization - TextReader
        /// <summary>
        /// Deserializes a textreader that has serialized XML data in it.  The class must be specified
        /// in the serialized XML itself.
        /// </summary>
        /// <param name="xmlStr">The textreader to read the serialized XML data from></param>
        /// <returns>The deserialized object</returns>
        public static ObjType DeserializeStreaming<ObjType>(TextReader xmlStr)
        {
            // Uses the caller's ObjType as the target, even though the summary says the class
            // comes from the XML.
            return (ObjType)DeserializeStreaming(typeof(ObjType), xmlStr);
        }

        /// <summary>
        /// Deserializes a textreader that has serialized XML data in it.  The class must be specified
        /// in the serialized XML itself.
        /// </summary>
        /// <param name="xmlStr">The textreader to read the serialized XML data from></param>
        /// <returns>The deserialized object</returns>
        public static object DeserializeStreaming(Type type, TextReader xmlStr)
        {
            // Uses the shared default options instance.
            return DeserializeStreaming(type, xmlStr, myDefaultDeserializationOptions);
        }

        /// <summary>
        /// Deserializes a textreader that has serialized XML data in it.  The class must be specified
        /// in the serialized XML itself.
        /// </summary>
        /// <param name="xmlStr">The textreader to read the serialized XML data from></param>
        /// <param name="options">Options to use for deserializing an object</param>
        /// <returns>The deserialized object</returns>
        public static object DeserializeStreaming(Type type, TextReader xmlStr, DeserializationOptions options)
        {
            // Only the reader is checked; a null type is rejected later by _Deserialize.
            if (xmlStr == null)
            {
                throw new ArgumentNullException("xmlStr");
            }

            // Same settings as the string and file paths.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = true;

            // XmlReaderSettings.CloseInput defaults to false, so disposing this reader leaves the
            // caller's TextReader open, and the caller still owns it.
            using (XmlReader reader = XmlReader.Create(xmlStr, settings))
            {
                // Skip over everything before the first node
                do
                {
                    // Reading starts from the TextReader's current position; content already
                    // consumed from it is not seen.
                    if (!reader.Read())
                    {
                        throw new AutoSerializerException("Could not find root XML element");
                    }
                } while (reader.NodeType != XmlNodeType.Element);

                // The source wraps the reader while it is positioned on the first element.
                IXmlSourceProvider xmlSource = new XmlReaderXmlSourceProvider(reader);
                // The caller's type acts as the handler fallback and as the target passed to the
                // handler.
                return _Deserialize(type, xmlSource, options);
            }
        }
        #endregion

        #region Deserialization - Filename
        /// <summary>
        /// Deserializes a file with serialized XML data in it.  The class for the root
        /// element must be specified in the serialized XML itself.
        /// </summary>
        /// <param name="filename">The name of the file to read serialized XML data from.</param>
        /// <returns>The deserialized object</returns>
        public static object DeserializeFileStreaming(string filename)
        {
            // Uses the shared default options instance.
            return DeserializeFileStreaming(filename, myDefaultDeserializationOptions);
        }

        /// <summary>
        /// Deserializes a file with serialized XML data in it.  The class for the root
        /// element must be specified in the serialized XML itself.
        /// </summary>
        /// <param name="filename">The name of the file to read serialized XML data from.</param>
        /// <param name="options">Options to use for deserializing an object</param>
        /// <returns>The deserialized object</returns>
        public static object DeserializeFileStreaming(string filename, DeserializationOptions options)
        {
            // Null and empty filenames both throw ArgumentNullException.
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("filename");
            }
            // Checks existence first, so a missing file gives FileNotFoundException with the
            // filename as its message.
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(filename);
            }

            // This is actually a lot faster than XmlDocument.Load() from testing
            using (FileStream fs = File.OpenRead(filename))
            {
                // Same reader settings as the string and TextReader paths.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;

                using (XmlReader reader = XmlReader.Create(fs, settings))
                {
                    // Skip over everything before the first node
                    do
                    {
                        // A file with no element, for example an empty file, throws before any
                        // type lookup.
                        if (!reader.Read())
                        {
                            throw new AutoSerializerException("Could not find root XML element");
                        }
                    } while (reader.NodeType != XmlNodeType.Element);

                    // Wraps the reader while it is positioned on the root element.
                    IXmlSourceProvider xmlSource = new XmlReaderXmlSourceProvider(reader);
                    // This overload has no caller-supplied type, so the root element must carry a
                    // classname.
                    if (string.IsNullOrEmpty(xmlSource.ClassName))
                    {
                        throw new ArgumentNullException("No classname specified");
                    }

                    // Find the class (a full name is required)
                    Type type = GetTypeFromClassnameAuto(xmlSource.ClassName);
                    // A classname that does not resolve through the remap table and the search
                    // assemblies throws AutoSerializerException.
                    if (type == null)
                    {
                        throw new AutoSerializerException(string.Format("Could not find class \"{0}\"", xmlSource.ClassName));
                    }

                    // Pass it along to the actual deserializer
                    return _Deserialize(type, xmlSource, options);
                }
            }
        }

        /// <summary>
        /// Deserializes a file with serialized XML data in it.
        /// </summary>
        /// <typeparam name="ObjType">The type of object to return the XML data as.</typeparam>
        /// <param name="filename">The name of the file to read serialized XML data from.</param>
        /// <returns>The deserialized object</returns>
        public static ObjType DeserializeFileStreaming<ObjType>(string filename)
        {
            // Casts the result to ObjType, so a result of another class throws
            // InvalidCastException.
            return (ObjType)DeserializeFileStreaming(typeof(ObjType), filename);
        }

        /// <summary>
        /// Deserializes a file with serialized XML data in it.
        /// </summary>
        /// <param name="type">The type of object to return the XML data as.</param>
        /// <param name="filename">The name of the file to read serialized XML data from.</param>
        /// <returns>The deserialized object</returns>
        public static object DeserializeFileStreaming(Type type, string filename)
        {
            // Uses the shared default options instance.
            return DeserializeFileStreaming(type, filename, myDefaultDeserializationOptions);
        }

        /// <summary>
        /// Deserializes a file with serialized XML data in it.
        /// </summary>
        /// <typeparam name="ObjType">The type of object to return the XML data as.</typeparam>
        /// <param name="filename">The name of the file to read serialized XML data from.</param>
        /// <param name="options">Options to use for deserializing an object</param>
        /// <returns>The deserialized object</returns>
        public static ObjType DeserializeFileStreaming<ObjType>(string filename, DeserializationOptions options)
        {
            // Same path as the Type overload, with the result cast.
            return (ObjType)DeserializeFileStreaming(typeof(ObjType), filename, options);
        }

        /// <summary>
        /// Deserializes a file with serialized XML data in it.
        /// </summary>
        /// <param name="type">The type of object to return the XML data as.</param>
        /// <param name="filename">The name of the file to read serialized XML data from.</param>
        /// <param name="options">Options to use for deserializing an object</param>
        /// <returns>The deserialized object</returns>
        public static object DeserializeFileStreaming(Type type, string filename, DeserializationOptions options)
        {
            // Checks the type first, then the filename, then whether the file exists; the first
            // failure decides which exception is thrown.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("filename");
            }
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(filename);
            }

            // This is actually a lot faster than XmlDocument.Load() from testing
            using (FileStream fs = File.OpenRead(filename))
            {
                // Reader settings match the other entry points.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;

                using (XmlReader reader = XmlReader.Create(fs, settings))
                {
                    // Skip over everything before the first node
                    do
                    {
                        // An empty file or one with no element throws AutoSerializerException.
                        if (!reader.Read())
                        {
                            throw new AutoSerializerException("Could not find root XML element");
                        }
                    } while (reader.NodeType != XmlNodeType.Element);

                    // No classname is required because the caller's type serves as the fallback.
                    IXmlSourceProvider xmlSource = new XmlReaderXmlSourceProvider(reader);
                    // The file stays open until the handler finishes reading, and is closed even
                    // when deserialization fails.
                    return _Deserialize(type, xmlSource, options);
                }
            }
        }
        #endregion

        #region Deserialization - Private helper methods
        /// <summary>
        /// Deserializes an XML element in an IXmlSourceProvider, including all of its
        /// children.
        /// </summary>
        /// <param name="type">The class type to return the XML as.  If type is derived or not in the class hierarchy,
        /// an exception is thrown</param>
        /// <param name="xmlSource">The IXmlSourceProvider to deserialize</param>
        /// <returns>An instance of the object.  It is up to the caller to cast the object</returns>
        static object _Deserialize(Type type, IXmlSourceProvider xmlSource)
        {
            // Uses the shared default options instance.
            return _Deserialize(type, xmlSource, myDefaultDeserializationOptions);
        }

        /// <summary>
        /// Deserializes an XML element in an IXmlSourceProvider, including all of its
        /// children.
        /// </summary>
        /// <param name="type">The class type to return the XML as.  If type is derived or not in the class hierarchy,
        /// an exception is thrown</param>
        /// <param name="xmlSource">The IXmlSourceProvider to deserialize</param>
        /// <param name="options">Deserialization options to use for deserializing</param>
        /// <returns>An instance of the object.  It is up to the caller to cast the object</returns>
        static object _Deserialize(Type type, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
            // Every public deserialize path ends here, so these checks and the exception policy
            // below apply to all of them.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (xmlSource == null)
            {
                throw new ArgumentNullException("xmlSource");
            }

            // Any exception from choosing the handler or from its Deserialize call is handled by
            // the catch blocks below.
            try
            {
                // Call the handler on the xmlSource
                IAutoXmlSerializerHandler handler = GetBestSerializerHandler(xmlSource, null, type);
                // Catches the null that GetSerializerHandler returns for a handler named in the
                // XML that cannot be resolved.
                if (handler == null)
                {
                    throw new AutoSerializerException(string.Format("Could not find a serialization handler for class \"{0}\"",
                                                     type.AssemblyQualifiedName));
                }

                // The handler gets the requested type even when it was chosen because of a
                // different classname written in the XML.
                return handler.Deserialize(type, xmlSource, options);
            }
            catch (AutoSerializerException)
            {
                // Handler-reported errors always propagate.
                throw;
            }
            catch (Exception)
            {
                // If unexpected exceptions should not be thrown, return null
                if (options.ThrowUnexpectedExceptions)
                {
                    throw;
                }
                // Otherwise the failure becomes a null result, which the generic overloads then
                // cast to ObjType.
                return null;
            }
        }
        #endregion

        #endregion

        #region Miscellaneous Helper Functions
        /// <summary>
        /// For a single object, this is a single method call
        /// that will generate all the cached type information for that instance.
        /// 
        /// If multiple instances of the same class need to be precached, this function
        /// can be called for each one, but it wastes some execution time because it
        /// serializes the type for each insatnce
        /// </summary>
        /// <param name="obj">An instance to cache all the type information for</param>
        public static void PrecacheTypes(object obj)
        {
            // Serializes the object and throws the XDocument away; the call is made only for
            // whatever lookups and caches the serialization path fills along the way.
            Serialize(obj);
        }

        /// <summary>
        /// Gets a class type object from a classname.
        /// </summary>
        /// <param name="className">The name of the class to get the class type object from</param>
        /// <returns>The class type of the classname specified</returns>
        public static Type GetTypeFromClassnameAuto(string className)
        {
            // Remap if necessary
            if (s_RemappedClassnames.Count > 0)
            {
                // Remapping is skipped entirely while the table is empty, which avoids the string
                // work on every lookup.
                string checkClassname = className;
                // Strips the assembly part. For example, "Old.Ns.Foo, OldLib" is checked as
                // "Old.Ns.Foo".
                if (checkClassname.IndexOf(",") != -1)
                {
                    checkClassname = checkClassname.Substring(0, checkClassname.IndexOf(","));
                }

                // Remap keys must match exactly, including case and namespace.
                if(s_RemappedClassnames.ContainsKey(checkClassname))
                {
                    // Replace changes every occurrence in the full name. With a mapping from
                    // "Old.Ns.Foo" to "New.Ns.Foo", the name "Old.Ns.Foo, OldLib" becomes
                    // "New.Ns.Foo, OldLib", and the assembly part is kept unchanged. The result
                    // then goes to TypeUtils along with the search assemblies and the shared type
                    // cache.
                    className = className.Replace(checkClassname, s_RemappedClassnames[checkClassname]);
                }
            }

            // Do the search
            return TypeUtils.GetTypeFromClassnameAuto(true, mySearchAssemblyNames, myTypeCache, className);
        }
        #endregion
    }
}
