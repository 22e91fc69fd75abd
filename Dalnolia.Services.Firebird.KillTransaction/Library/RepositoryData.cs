/*
 * Base for data access. A subclass supplies newConnection, and each call takes a fresh connection,
 * runs the SQL through Dapper and disposes the connection. Errors go to the console and the log
 * instead of being thrown. CarregarTodos then returns null, and ExecuteQuery just returns.
 */
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;

namespace Dalnolia.Services.Firebird.KillTransaction.Library
{
    public abstract class RepositoryData
    {
        #region atributos
        public abstract IDbConnection newConnection { get; } 
        #endregion

        #region metodos
        public List<T> CarregarTodos<T>(string sql, object param = null)
        {
            using (IDbConnection conn = newConnection)
            {
                try
                {
                    // Dapper opens a closed connection itself, so no explicit Open is needed.
                    return conn.Query<T>(sql, param).ToList();
                    
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    LoggerApplication.WriteToLog(ex.ToString());
                    return null;
                }
            }
        }

        public void ExecuteQuery(string sql, object param = null)
        {
            using (IDbConnection conn = newConnection)
            {
                try
                {
                    conn.Query(sql, param);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(sql + " " + param + " " + ex);
                    LoggerApplication.WriteToLog($"{sql} {param} {ex}");
                }
            }
        } 
        #endregion

    }
}
