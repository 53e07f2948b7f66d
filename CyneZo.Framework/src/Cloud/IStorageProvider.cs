/*
 * Declares a named, typed provider with an id that returns an IStorage for a path and name.
 */
using System;

namespace CyneZo.Framework.Cloud
{
    public interface IStorageProvider
    {
        Guid Id { get; }
        
        string Name { get; }

        string ProviderType { get; }

        IStorage GetStorge(string path, string name);
    }
}
