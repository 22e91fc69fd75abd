/*
 * Firebird implementation of the base repository, holding only the connection string.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data;

namespace Dalnolia.Services.Firebird.KillTransaction.Library
{
    public class RepositoryFirebird : RepositoryData
    {
        #region atributos
        private readonly string _connectionString;
        #endregion

        #region construtor
        public RepositoryFirebird(string connectionString)
        {
            _connectionString = connectionString;
        }
        #endregion

        #region metodos
        /// <summary>
        /// Each read builds a new connection, which the base class disposes after every query.
        /// </summary>
        public override IDbConnection newConnection => new FbConnection(_connectionString);
        #endregion

    }
}
