/*
 * Declares loading and saving of typed objects or NDataTable tables. Each call names the server
 * and catalog, and each load also names a table and a filter text.
 */
using System.Collections.Generic;

namespace CyneZo.Framework.Data
{
    public interface IDBService : IService
    {
        T[] LoadObjects<T>(string dbserver, string catalog, string tablename, string filter);

        NDataTable LoadTable(string dbserver, string catalog, string tablename, string filter);

        void SaveObjects<T>(string dbserver, string catalog, IEnumerable<T> objs);

        void SaveTable(string dbserver, string catalog, NDataTable table);
    }
}
