/*
 * Keeps a list of IStorageProvider instances added through AddProvider. The constructor is
 * private, so only code inside this class can create one.
 */
using System.Linq;
using System.Collections.Generic;
using CyneZo.Framework.Data;
using CyneZo.Framework.Services;

namespace CyneZo.Framework.Cloud
{
    public class StorageService
    {
        List<IStorageProvider> providers = new List<IStorageProvider>();

        public IEnumerable<IStorageProvider> StorageProviders
        {
            get
            {
                // Returns a copy, so callers can read the providers but cannot change the internal
                // list.
                return providers.ToArray();
            }
        }

        private StorageService()
        {
		}

        public void AddProvider(IStorageProvider provider)
        {
            providers.Add(provider);
        }

    }
}
