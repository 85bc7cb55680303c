/*
 * Builds SQL Server connection strings from an MsSqlConnectionConfig and opens connections and
 * readers from them. BuildConnectionString is the single place where settings are translated.
 * CreateConnection wraps its result in an unopened SqlConnection, and OpenConnection,
 * OpenConnectionAsync and ExecuteQuery all go through CreateConnection. ExecuteQuery opens its own
 * connection and hands its lifetime to the returned reader, so the caller must dispose the reader
 * to release the connection.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Connections.MsSql
{
    public static class MsSqlConnectionService
    {
        /// <summary>
        /// Zwraca stringa połączenia z config
        /// </summary>
        public static string BuildConnectionString(MsSqlConnectionConfig config)
        {
            if (config == null) 
                throw new ArgumentNullException(nameof(config));

            var builder = new SqlConnectionStringBuilder
            {
                DataSource = config.Server,
                InitialCatalog = config.Database,
                ConnectTimeout = 15 //15 sekund (Timeout w C#)
            };

            // Windows mode turns integrated security on and any other mode leaves it off. Only Sql
            // mode supplies a login and password.
            builder.IntegratedSecurity = config.AuthenticationMode == MsSqlAuthenticationMode.Windows;

            if (config.AuthenticationMode == MsSqlAuthenticationMode.Sql)
            {
                builder.UserID = config.Login;
                builder.Password = config.Password;
            }

            // An encryption mode without a case here leaves the builder's defaults untouched.
            switch (config.EncryptionMode)
            {
                case MsSqlEncryptionMode.Optional:
                    builder.Encrypt = false;
                    break;

                case MsSqlEncryptionMode.Mandatory:
                    builder.Encrypt = true;
                    builder.TrustServerCertificate = config.TrustServerCertificate;
                    break;

                case MsSqlEncryptionMode.Strict:
                    builder.TrustServerCertificate = false;
                    // Set through the keyword indexer with the text value Strict. Certificate
                    // trust is forced off in this mode, whatever the config says.
                    builder["Encrypt"] = "Strict";
                    break;
            }

            // Applied in every encryption mode when non-blank, not only for Strict.
            if (!string.IsNullOrWhiteSpace(config.HostNameInCertificate))
                builder.HostNameInCertificate = config.HostNameInCertificate;

            return builder.ConnectionString;
        }

        /// <summary>
        /// Tworzy nowe połączenie na podstawie configu, ale je nie otwiera
        /// </summary>
        public static SqlConnection CreateConnection(MsSqlConnectionConfig config)
        {
            string connectionString = BuildConnectionString(config);
            return new SqlConnection(connectionString);
        }

        /// <summary>
        /// Tworzy połączenie na podstawie configu i jednocześnie je otwiera
        /// </summary>
        public static SqlConnection OpenConnection(MsSqlConnectionConfig config)
        {
            if (config == null) 
                throw new ArgumentNullException(nameof(config));

            var connection = CreateConnection(config);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Tworzy nowe połączenie na podstawie configu i jednocześnie je otwiera asynchronicznie
        /// </summary>
        public static async Task<SqlConnection> OpenConnectionAsync(MsSqlConnectionConfig config, CancellationToken cancellationToken)
        {
            // There is no null check here, but a null config still throws ArgumentNullException
            // from BuildConnectionString.
            var connection = CreateConnection(config);
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            return connection;
        }

        /// <summary>
        /// Otwiera połączenie i tworzy command, a następnie zwraca reader
        /// </summary>
        public static SqlDataReader ExecuteQuery(MsSqlConnectionConfig config, string sql, Dictionary<string, object?>? parameters)
        {
            if (config == null) 
                throw new ArgumentNullException(nameof(config));

            if (string.IsNullOrWhiteSpace(sql)) 
                throw new ArgumentException("SQL nie może być pusty.", nameof(sql));

            // Text substitution happens before any parameters are bound. @DatabaseName is replaced
            // with the configured database name. Then every key starting with $ is replaced in the
            // SQL text by its value's string form, and a null value becomes an empty string. For
            // example, with {"$year": 2024, "id": 5}, $year becomes 2024 in the text and id is
            // bound below as @id.
            sql = sql.Replace("@DatabaseName", config.Database);

            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    if (!param.Key.StartsWith("$"))
                        continue;

                    var key = param.Key;
                    var value = param.Value?.ToString() ?? string.Empty;
                    sql = sql.Replace(key, value);
                }
            }

            var connection = OpenConnection(config);

            // The command timeout is 600 seconds, separate from the 15-second connect timeout set
            // in BuildConnectionString.
            var command = new SqlCommand(sql, connection)
            {
                CommandTimeout = 600
            };

            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    if (param.Key.StartsWith("$"))
                        continue;

                    // Keys without the $ prefix get an @ prefix here, so callers pass names
                    // without it. Null values are sent as DBNull.
                    var parameterName = "@" + param.Key;
                    var value = param.Value ?? DBNull.Value;
                    command.Parameters.AddWithValue(parameterName, value);
                }
            }

            // CloseConnection ties the connection to the reader: closing or disposing the reader
            // closes the connection, which is not returned separately.
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
}
