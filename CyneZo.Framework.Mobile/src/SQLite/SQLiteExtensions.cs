/*
 * Extension methods that let sqlite-net read, write and create tables under a name given at run
 * time, using the column mapping of the object's type.
 */
using System.Linq;

namespace SQLite
{
    /// <summary>
    /// Table-named forms of sqlite-net's calls, so that objects of one mapped type can be kept in
    /// several tables; values go in as parameters.
    /// </summary>
    public static class SQLiteConnectionExtensions
    {
        public static T Get<T>(this SQLiteConnection conn, string table, object pk) where T : new()
        {
            var map = conn.GetMapping<T>();
            // T's mapping needs a primary key, and First throws when no row matches pk.
            return conn.Query<T>(string.Format("select * from \"{0}\" where \"{1}\" = ?", table, map.PK.Name), pk).First();
        }

        public static int InsertOrReplace(this SQLiteConnection conn, string table, object obj)
        {
            var cols = conn.GetMapping(obj.GetType()).Columns;
            // Columns and placeholders come from one mapping in one order. For columns Id and Name
            // this gives insert or replace into "t" ("Id","Name") values (?,?), with Id bound
            // first and then Name.
            var sql = string.Format("insert or replace into \"{0}\" ({1}) values ({2})", table,
                string.Join(",", cols.Select(c => "\"" + c.Name + "\"")), string.Join(",", cols.Select(c => "?")));
            return conn.Execute(sql, cols.Select(c => c.GetValue(obj)).ToArray());
        }

        public static int CreateTable<T>(this SQLiteConnection conn, string table)
        {
            var map = conn.GetMapping<T>();
            var decls = map.Columns.Select(c => Orm.SqlDecl(c, conn.StoreDateTimeAsTicks, conn.StoreTimeSpanAsTicks));
            return conn.Execute(string.Format("create table if not exists \"{0}\" ({1})", table, string.Join(",", decls)));
        }
    }
}
