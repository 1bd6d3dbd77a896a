/*
 * Registry that maps lookup types to implementation types, optionally caching one instance per
 * type. GetImpl resolves a type, and CacheImpl supplies an instance directly.
 */
using System;

namespace Com.SellaTo.Utils
{
    public interface IServiceLocator
    {
        void AddMapping(Type lookupAndImplType);
        void AddMapping(Type lookupAndImplType, bool cacheImpl);
        void AddMapping(Type lookupType, Type implType);
        void AddMapping(Type lookupType, Type implType, bool cacheImpl);
        T GetImpl<T>();
        void CacheImpl<T>(T impl);
    }
}
