/*
 * Read-only lookup by object key, which ResManager reads through ResourceDictionary.TheResources.
 */
using System;

namespace DraneZa
{
    public interface IResourceDictionary
    {
        Object this[Object key]
        {
            get;
        }
    }
}
