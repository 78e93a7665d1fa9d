/*
 * Static ODBC access in which every call opens its own connection and disposes it when done.
 * Arguments are bound to the ? markers in SQL by position, in the order the dictionary enumerates
 * them; the keys only name the parameters. The transaction helpers run several commands on one
 * connection and commit them all or roll all of them back. Stored procedures take caller-built
 * parameters without a transaction.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Odbc;

namespace EvmeTor.Market.Core.Database.Helper
{
    /// <summary>
    /// POS 数据库(ODBC)访问, 连接字符串来自程序设置 OdbcConnectionString (默认是 DSN).
    /// SQL 中的参数为 ?, 按 args 的顺序绑定.
    /// </summary>
    public static class DbHelperOdbc
    {
        public static string ConnectionString
        {
            // Read from appSettings on every call; a missing key gives null and Open fails.
            get { return ConfigurationManager.AppSettings["OdbcConnectionString"]; }
        }

        private static OdbcConnection Open()
        {
            var conn = new OdbcConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        private static OdbcCommand CreateCommand(OdbcConnection conn, string sql, Dictionary<string, object> args, OdbcTransaction tran = null)
        {
            var cmd = new OdbcCommand(sql, conn, tran);
            if (args != null)
            {
                // ODBC binds ? markers by position, so the order of entries matters, not their
                // names.
                foreach (var arg in args)
                {
                    // A char is passed as a one-character string.
                    var value = arg.Value is char c ? c.ToString() : arg.Value;
                    // Null values become DBNull.Value so that SQL NULL is bound.
                    cmd.Parameters.Add(new OdbcParameter(arg.Key, value ?? DBNull.Value));
                }
            }
            return cmd;
        }

        public static int ExecuteSql(string sql, Dictionary<string, object> args = null)
        {
            using (var conn = Open())
            using (var cmd = CreateCommand(conn, sql, args))
            {
                // Returns the number of rows affected.
                return cmd.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string sql, Dictionary<string, object> args = null)
        {
            using (var conn = Open())
            using (var cmd = CreateCommand(conn, sql, args))
            {
                // Returns the first column of the first row, or null when there are no rows.
                return cmd.ExecuteScalar();
            }
        }

        public static DataSet Query(string sql)
        {
            return QueryWithParams(sql, null);
        }

        public static DataSet QueryWithParams(string sql, Dictionary<string, object> args)
        {
            using (var conn = Open())
            using (var cmd = CreateCommand(conn, sql, args))
            using (var adapter = new OdbcDataAdapter(cmd))
            {
                var ds = new DataSet();
                // Fill loads every result set the command returns into the DataSet as separate
                // tables.
                adapter.Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// 在一个事务中执行所有 SQL, 返回执行的条数; 出错时回滚并抛出异常.
        /// </summary>
        public static int UseTranExecuteSqls(List<string> sqls)
        {
            // Each SQL runs without parameters, in list order, inside one transaction.
            return UseTran(sqls.Count, (conn, tran, i) => CreateCommand(conn, sqls[i], null, tran));
        }

        /// <summary>
        /// 在一个事务中用每组参数执行同一条 SQL, 返回执行的条数.
        /// </summary>
        public static int UseTranExecuteSqls(string sql, List<Dictionary<string, object>> argsList)
        {
            // For example, 3 argument sets run the SQL 3 times and return 3 whatever rows changed;
            // an empty list commits nothing and returns 0.
            return UseTran(argsList.Count, (conn, tran, i) => CreateCommand(conn, sql, argsList[i], tran));
        }

        private static int UseTran(int count, Func<OdbcConnection, OdbcTransaction, int, OdbcCommand> fnCommand)
        {
            using (var conn = Open())
            using (var tran = conn.BeginTransaction())
            {
                try
                {
                    // Commands are created lazily, one at a time, and each is disposed after it
                    // runs.
                    for (int i = 0; i < count; i++)
                    {
                        using (var cmd = fnCommand(conn, tran, i))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tran.Commit();
                    // This is the number of statements executed, not the number of rows affected.
                    return count;
                }
                catch
                {
                    // Any failure undoes all earlier statements, and throw rethrows the original
                    // exception with its stack intact.
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 执行存储过程 (sql 如 "DBA.proc ?,?,?"), 返回影响的行数.
        /// </summary>
        public static int RunProcedureNon(string sql, OdbcParameter[] parameters)
        {
            using (var conn = Open())
            using (var cmd = new OdbcCommand(sql, conn))
            {
                // The caller's parameters are bound by position to the ? markers.
                cmd.Parameters.AddRange(parameters);
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
