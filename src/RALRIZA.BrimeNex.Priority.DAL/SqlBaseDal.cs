/*
 * Base for data classes that run parameterized SQL on PostgreSQL through Npgsql. Each call opens
 * its own connection from the stored connection string and builds a command with the stored
 * timeout and the given name/value pairs. It runs the command and disposes the command and
 * connection before returning. ExecuteTable buffers the whole result into a DataTable, so callers
 * can read it after the connection is closed. ExecuteNonQuery returns the count of affected rows.
 */
using System.Data;

using Npgsql;

namespace RALRIZA.BrimeNex.Priority.DAL
{
    /// <summary>
    /// Runs queries on the database (PostgreSQL, through Npgsql).
    /// </summary>
    public abstract class SqlBaseDal
    {
        #region Fields
        private readonly string _connectionString;
        private readonly int _timeout;
        #endregion

        protected SqlBaseDal(string connectionString, int timeout)
        {
            _connectionString = connectionString;
            _timeout = timeout;
        }

        #region Protected methods
        protected DataTable ExecuteTable(string sql, params (string, object)[] parameters)
        {
            var result = new DataTable();
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = CreateCommand(connection, sql, parameters))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    result.Load(reader);
                }
            }

            return result;
        }

        protected int ExecuteNonQuery(string sql, params (string, object)[] parameters)
        {
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = CreateCommand(connection, sql, parameters))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
        #endregion

        private NpgsqlCommand CreateCommand(NpgsqlConnection connection, string sql, (string, object)[] parameters)
        {
            var command = new NpgsqlCommand(sql, connection);
            // Npgsql reads CommandTimeout in seconds, and 0 means no limit.
            command.CommandTimeout = _timeout;
            // Each tuple's name binds the placeholder of the same name in sql, without the '@';
            // for example ("id", 5) binds @id.
            foreach (var (name, value) in parameters)
            {
                command.Parameters.AddWithValue(name, value);
            }

            return command;
        }
    }
}
