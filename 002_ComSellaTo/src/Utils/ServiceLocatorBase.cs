/*
 * Service locator that maps a lookup type to an implementation type and an initializer, by default
 * Activator.CreateInstance. GetImpl first returns any cached instance for the requested type;
 * otherwise it builds one through the registered initializer and caches it when the mapping asks
 * to. CacheImpl puts an instance into the cache directly. Overloads without a cache flag register
 * mappings that cache.
 */
using System;
using System.Collections.Generic;

namespace Com.SellaTo.Utils
{
    public class ServiceLocatorBase : IServiceLocator
    {
        /// <summary>
        /// Subclasses can override this to build instances another way; the default needs a public
        /// parameterless constructor on the implementation type.
        /// </summary>
        protected virtual Func<Type, object> DefaultInitializer
        {
            get { return t => Activator.CreateInstance(t); }
        }

        public ServiceLocatorBase()
        {
            m_Helpers = new Dictionary<Type, ServiceLocatorHelper>();
            m_ImplCache = new Dictionary<Type, object>();
        }

        public void AddMapping(Type implType)
        {
            AddMapping(implType, implType, true);
        }

        public void AddMapping(Type implType, bool cacheImpl)
        {
            AddMapping(implType, implType, cacheImpl);
        }

        public void AddMapping(Type implType, bool cacheImpl, Func<Type, object> init)
        {
            AddMapping(implType, implType, cacheImpl, init);
        }

        public void AddMapping(Type intfcType, Type implType)
        {
            AddMapping(intfcType, implType, true);
        }

        public void AddMapping(Type intfcType, Type implType, bool cacheImpl)
        {
            AddMapping(intfcType, implType, cacheImpl, DefaultInitializer);
        }

        public void AddMapping(Type intfcType, Type implType, bool cacheImpl, Func<Type, object> init)
        {
            // This replaces any earlier mapping for the same type, but an instance already cached
            // under that type is still returned first by GetImpl.
            m_Helpers[intfcType] = new ServiceLocatorHelper
                                   {
                                       InterfaceType = intfcType,
                                       ImplementationType = implType,
                                       Cache = cacheImpl,
                                       Initializer = init
                                   };
        }

        public T GetImpl<T>()
        {
            var t = typeof(T);
            // The cache is checked before the mappings, so an instance given through CacheImpl is
            // returned even when no mapping was registered.
            if (m_ImplCache.ContainsKey(t))
                return (T)m_ImplCache[t];

            if (!m_Helpers.ContainsKey(t))
                throw new ArgumentException("Can't get impl for {0}".FormatWith(t.Name));

            var helper = m_Helpers[t];
            // The cast throws InvalidCastException when the initializer returns an object that is
            // not assignable to T.
            var impl = (T)helper.Initializer(helper.ImplementationType);
            if (helper.Cache)
                m_ImplCache[t] = impl;
            return impl;
        }

        public void CacheImpl<T>(T impl)
        {
            m_ImplCache[typeof(T)] = impl;
        }

        private readonly Dictionary<Type, ServiceLocatorHelper> m_Helpers;
        private readonly Dictionary<Type, object> m_ImplCache;

        private struct ServiceLocatorHelper
        {
            public Type InterfaceType { get; set; }
            public Type ImplementationType { get; set; }
            public bool Cache { get; set; }
            public Func<Type, object> Initializer { get; set; }
        }
    }
}
