/*
 * Every BLL query goes through this one helper, which opens a fresh connection per call and fills
 * a DataTable.
 */
using System;
using System.Configuration;
using System.Data;
using Npgsql;

namespace Cylaza.Sysatro.CAS.Domain
{
    /// <summary>Runs the BLLs' queries on the hospital's database (connection string "CAS"); @p0, @p1... are the arguments.</summary>
    internal static class Db
    {
        internal static DataTable Query(string sql, params object[] args)
        {
            using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["CAS"].ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // Arguments bind by position to @p0, @p1 and so on; a null becomes DBNull so
                    // it reaches the database as SQL NULL.
                    command.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
                }
                var table = new DataTable();
                new NpgsqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        internal static int Count(string sql, params object[] args)
        {
            // Reads the first column of the first row. The callers' queries are aggregates that
            // always return exactly one row.
            return Convert.ToInt32(Query(sql, args).Rows[0][0]);
        }
    }
}
