using System;
using System.Collections.Generic;

namespace CyneZo.Framework.Mobile.Services
{
    public interface IDataObject
    {
        Guid Id { get; }
    }

    /// <summary>
    /// The object store: one table per type in the SQLite file at DataFilePath.
    /// </summary>
    public interface IDataService
    {
        string DataFilePath { get; set; }
        T LoadObject<T>(Guid id) where T : IDataObject;
        List<T> LoadObjects<T>(bool resave = false) where T : IDataObject;
        void Remove<T>(Guid id) where T : IDataObject;
        void SaveObject<T>(T obj) where T : IDataObject;
    }
}
