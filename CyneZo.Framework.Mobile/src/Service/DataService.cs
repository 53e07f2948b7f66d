/*
 * Stores objects implementing IDataObject in a SQLite file at DataFilePath, with one table per
 * type named after the type and one row per object holding its Id as text and its XML
 * serialization as bytes. Each public method opens its own connection and calls CheckTable so the
 * table exists. Before serializing or deserializing, it sets the shared filter's Password to a key
 * derived from the table name. Load failures are logged and give default or drop the row, while
 * save failures are logged and rethrown.
 */
using CyneZo.Framework.Communication;
using CyneZo.Framework.Data;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Services;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneZo.Framework.Mobile.Service {
    /// <summary>
    /// Row shape for every type's table: Id is the primary key and Data is the serialized object.
    /// </summary>
    public class DataEntry {
        public byte[] Data { get; set; }

        [PrimaryKey]
        public string Id { get; set; }

        public DataEntry() {
        }
    }

    class DataService : IDataService {
        public string DataFilePath { get; set; }

        /// <summary>
        /// Shared by all calls; its Password is reassigned for each table, so it is set just before
        /// every serialize or deserialize.
        /// </summary>
        private DefaultNetFilter dnf = new DefaultNetFilter();
        private LoggingService logger = LoggingService.Instance;

        /// <summary>
        /// The private constructor keeps other classes from creating instances with new.
        /// </summary>
        private DataService() { }

        public T LoadObject<T>(System.Guid id) where T : IDataObject {
            string table = typeof(T).Name;
            T obj = default(T);

            using (SQLiteConnection conn = new SQLiteConnection(DataFilePath, false)) {
                this.CheckTable<T>(conn);

                // Reads the type's table through the DataEntry mapping and matches the Guid
                // against the Id column.
                var ret = conn.Query(conn.GetMapping<DataEntry>(), string.Format("SELECT * from {0} WHERE Id=?", table), id).Cast<DataEntry>().ToArray();

                if (ret != null && ret.Count() > 0) {
                    dnf.Password = GetKey(table);

                    // A failed deserialize is only logged and leaves obj as default(T), the same
                    // result as when no row matches.
                    try {
                        obj = Data.Serializer.Xml.Deserialize<T>(ret.First().Data, dnf);
                    } catch (Exception ex) {
                        logger.D("Load", ex.ToString());
                    }
                }
            }

            return obj;
        }

        public List<T> LoadObjects<T>(Boolean resave = false) where T : IDataObject {
            var ret = new List<T>();
            string table = typeof(T).Name;

            using (SQLiteConnection conn = new SQLiteConnection(DataFilePath, false)) {
                this.CheckTable<T>(conn);

                var objs = conn.Query<DataEntry>("select * from  " + table);
                if (objs != null) {
                    dnf.Password = GetKey(table);

                    foreach (var be in objs) {
                        try {
                            T o = Data.Serializer.Xml.Deserialize<T>(be.Data, dnf);
                            ret.Add(o);

                            // When resave is true, rows over 10 * 1024 = 10240 bytes are written
                            // back through SaveObject, which serializes them again.
                            if (resave && be.Data.Length > 10 * 1024) {
                                // A failed resave (logged by SaveObject) keeps the stored row.
                                try {
                                    this.SaveObject<T>(o);
                                } catch (Exception) {
                                }
                            }
                        } catch (Exception ex) {
                            // A row that cannot be deserialized is logged and then deleted, so
                            // later loads no longer see it.
                            logger.E(this.GetType().ToString(), ex);
                            conn.Execute(string.Format("delete from {0} where  Id=?", table), be.Id);
                        }
                    }
                }
            }

            return ret;
        }

        public void Remove<T>(Guid id) where T : IDataObject {
            string table = typeof(T).Name;
            using (SQLiteConnection cn = new SQLiteConnection(DataFilePath, false)) {
                try {
                    this.CheckTable<T>(cn);

                    cn.Execute(string.Format("delete from {0} where  Id=?", table), id);
                } catch (Exception ex) {
                    logger.E("Remove", ex);
                }
            }
        }

        public void SaveObject<T>(T obj) where T : IDataObject {
            using (SQLiteConnection conn = new SQLiteConnection(DataFilePath, false)) {
                try {
                    string table = typeof(T).Name;

                    this.CheckTable<T>(conn);

                    dnf.Password = GetKey(table);

                    // An existing row with this Id is fetched, otherwise a new entry is built;
                    // either way Data is replaced and written with InsertOrReplace.
                    var objs = conn.Query<DataEntry>(string.Format("select Id from {0} where  Id=? ", table), obj.Id.ToString());
                    DataEntry en = null;

                    if (objs == null || objs.Count == 0) {
                        en = new DataEntry { Id = obj.Id.ToString() };
                    } else {
                        en = conn.Get<DataEntry>(table, objs[0].Id);
                    }

                    en.Data = Data.Serializer.Xml.Serialize(obj, dnf);

                    conn.InsertOrReplace(table, en);
                } catch (Exception ex) {
                    logger.E("SaveObject", ex);
                    // The exception is logged here and then passed on to the caller.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Creates the type's table with the DataEntry columns when GetTableInfo reports no
        /// columns, so queries on a new type find a table.
        /// </summary>
        private void CheckTable<T>(SQLiteConnection conn) {
            string table = typeof(T).Name;
            var tbi = conn.GetTableInfo(table);

            if (tbi == null || tbi.Count == 0) {
                conn.CreateTable<DataEntry>(table);
            }
        }

        /// <summary>
        /// Reverses the name and alternates case, starting with lowercase; for example "Note"
        /// reverses to "etoN", which gives "eToN".
        /// </summary>
        private string GetKey(string oid) {
            int i = 0;
            return new string((from x in oid.Reverse() select i++ % 2 == 0 ? char.ToLower(x) : char.ToUpper(x)).ToArray());
        }
    }
}
