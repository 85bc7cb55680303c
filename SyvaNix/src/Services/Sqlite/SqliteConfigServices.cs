/*
 * Stores connection settings as key/value rows in a SQLite Settings table that must already have
 * Key and Value columns. Three services share it. Each one owns its own key prefixes: Csv., Dbf.,
 * Import.MsSql., Export.MsSql., or the single PluginName key. Saves write every key with an
 * update-then-insert step, inside one transaction where there is more than one key. Loads read all
 * rows under a prefix, strip the prefix, and rebuild the config object, treating a missing key as
 * an empty string. Errors come back as Result failures with localized messages rather than as
 * thrown exceptions.
 */
using CSharpFunctionalExtensions;
using Microsoft.Data.Sqlite;
using Shared;
using Shared.Connections;
using Shared.Connections.Csv;
using Shared.Connections.Dbf;
using Shared.Connections.MsSql;
using Shared.Enums;
using Shared.PluginCore;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SyvaNix.Services.Sqlite
{
    /// <summary>
    /// Saves and loads CSV and DBF file-connection settings, and keeps each format under its own
    /// key prefix so both can be stored side by side.
    /// </summary>
    public class SqliteFileConfigService
    {
        /// <summary>
        /// Each stored key is the prefix plus a property name, e.g. a CSV separator is stored under
        /// "Csv.Separator" and a DBF folder under "Dbf.BaseFolder".
        /// </summary>
        private const string CsvPrefix = "Csv.";
        private const string DbfPrefix = "Dbf.";
        private readonly string _connectionString;

        public SqliteFileConfigService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Only CsvConnectionConfig and DbfConnectionConfig are accepted; any other subclass fails
        /// before a connection is opened.
        /// </summary>
        public Result Save(BaseFileConnectionConfig config)
        {
            if (config == null)
            {
                return Result.Failure(Properties.Resources.SqliteFileConfigService_Save_ConfigMissing);
            }

            try
            {
                string prefix;
                Dictionary<string, string> map;

                // TableFiles is stored as JSON text, e.g. a map of Orders to orders.csv becomes
                // {"Orders":"orders.csv"}. The char Separator becomes a one-character string.
                if (config is CsvConnectionConfig csv)
                {
                    prefix = CsvPrefix;
                    map = new Dictionary<string, string>
                    {
                        { "BaseFolder", csv.BaseFolder },
                        { "TableFiles", JsonSerializer.Serialize(csv.TableFiles) },
                        { "Separator", csv.Separator.ToString() }
                    };
                }
                else if (config is DbfConnectionConfig dbf)
                {
                    prefix = DbfPrefix;
                    map = new Dictionary<string, string>
                    {
                        { "BaseFolder", dbf.BaseFolder },
                        { "TableFiles", JsonSerializer.Serialize(dbf.TableFiles) },
                        { "Separator", dbf.Separator.ToString() }
                    };
                }
                else
                {
                    return Result.Failure(Properties.Resources.SqliteFileConfigService_Save_ErrorConfigType);
                }

                // All keys go through one transaction, so a failure on any key leaves the earlier
                // keys of this save unwritten once the uncommitted transaction is disposed.
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                using var tx = connection.BeginTransaction();

                foreach (var kv in map)
                {
                    UpdateOrInsert(connection, tx, prefix + kv.Key, kv.Value);
                }

                tx.Commit();
                return Result.Success();
            }
            catch (Exception ex)
            {
                // Exceptions from UpdateOrInsert already carry the failing key in their message,
                // and that text is wrapped again here.
                return Result.Failure(string.Format(Properties.Resources.SqliteFileConfigService_Save_Error, ex.Message));
            }
        }

        /// <summary>
        /// A null config in a successful Result means nothing is stored under the prefix yet, so
        /// callers must check the value as well as IsSuccess.
        /// </summary>
        public Result<BaseFileConnectionConfig> Load(ConnectionType connectionType)
        {
            try
            {
                string prefix;

                if (connectionType == ConnectionType.FileCsv)
                {
                    prefix = CsvPrefix;
                }
                else if (connectionType == ConnectionType.FileDbf)
                {
                    prefix = DbfPrefix;
                }
                else
                {
                    // An unsupported connection type is thrown here only to be caught below and
                    // returned as a failure.
                    throw new Exception(Properties.Resources.SqliteFileConfigService_Load_ErrorConnectionType);
                }

                using var connection = new SqliteConnection(_connectionString);
                connection.Open();

                var map = new Dictionary<string, string>();

                using (var cmd = connection.CreateCommand())
                {
                    // LIKE with "Csv.%" or "Dbf.%" selects every row for one format. The dot is a
                    // literal character in LIKE patterns.
                    cmd.CommandText = @"SELECT Key, Value FROM Settings WHERE Key LIKE @p;";
                    cmd.Parameters.AddWithValue("@p", prefix + "%");

                    using var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Stripping the prefix turns "Csv.Separator" into "Separator", the key
                        // used by Get below.
                        string key = reader.GetString(0).Substring(prefix.Length);
                        string val = reader.GetString(1);
                        map[key] = val;
                    }
                }

                BaseFileConnectionConfig loaded = null;

                // An empty map means no row matched the prefix, and this is reported as success
                // with a null config.
                if (map.Count == 0)
                {
                    return Result.Success(loaded);
                }

                if (connectionType == ConnectionType.FileCsv)
                {
                    var cfg = new CsvConnectionConfig();
                    cfg.BaseFolder = Get(map, "BaseFolder");
                    // If the Separator row is missing or empty, Get returns an empty string, [0]
                    // throws, and the whole load becomes a failure.
                    cfg.Separator = Get(map, "Separator")[0];
                    // Deserializing an empty or missing TableFiles value throws as well, which the
                    // catch below also turns into a failure.
                    cfg.TableFiles = JsonSerializer.Deserialize<Dictionary<string, string>>(Get(map, "TableFiles"));
                    loaded = cfg;
                }
                else
                {
                    var cfg = new DbfConnectionConfig();
                    cfg.BaseFolder = Get(map, "BaseFolder");
                    cfg.Separator = Get(map, "Separator")[0];
                    cfg.TableFiles = JsonSerializer.Deserialize<Dictionary<string, string>>(Get(map, "TableFiles"));
                    loaded = cfg;
                }


                return Result.Success(loaded);
            }
            catch (Exception ex)
            {
                return Result.Failure<BaseFileConnectionConfig>(string.Format(Properties.Resources.SqliteFileConfigService_Load_Error, ex.Message));
            }
        }

        /// <summary>
        /// Runs an UPDATE first and INSERTs only when no row matched, so each key ends up on one
        /// row without a separate existence check. Both commands join the caller's transaction.
        /// </summary>
        private void UpdateOrInsert(SqliteConnection connection, SqliteTransaction tx, string key, string value)
        {
            try
            {
                int rows;
                using (var cmd = connection.CreateCommand())
                {
                    cmd.Transaction = tx;
                    cmd.CommandText = @"UPDATE Settings SET Value = @v WHERE Key = @k;";
                    // A null value is stored as an empty string, so a null BaseFolder comes back
                    // as "" after a load.
                    cmd.Parameters.AddWithValue("@v", value ?? string.Empty);
                    cmd.Parameters.AddWithValue("@k", key);
                    rows = cmd.ExecuteNonQuery();
                }

                if (rows > 0)
                {
                    return;
                }

                using (var cmd = connection.CreateCommand())
                {
                    cmd.Transaction = tx;
                    cmd.CommandText = @"INSERT INTO Settings (Key, Value) VALUES (@k, @v);";
                    cmd.Parameters.AddWithValue("@k", key);
                    cmd.Parameters.AddWithValue("@v", value ?? string.Empty);
                    cmd.ExecuteNonQuery();

                }
            }
            catch (Exception ex)
            {
                // The key is put into the message so the caller's failure text shows which setting
                // could not be written.
                throw new Exception(string.Format(Properties.Resources.SqliteFileConfigService_UpdateOrInsert_Error, key, ex.Message), ex);
            }
        }

        /// <summary>
        /// Returns an empty string for an absent key instead of throwing. Callers that index or
        /// parse the result still fail on it.
        /// </summary>
        private string Get(Dictionary<string, string> map, string key)
        {
            if (!map.TryGetValue(key, out var v))
            {
                return string.Empty;
            }

            return v;
        }
    }

    /// <summary>
    /// Saves and loads SQL Server connection settings, with separate stored slots for the import
    /// side and the export side.
    /// </summary>
    public class SqliteMsSqlConfigService
    {
        private const string Prefix = "MsSql.";
        private readonly string _connectionString;

        public SqliteMsSqlConfigService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// The bool picks the key namespace, so import and export settings never overwrite each
        /// other.
        /// </summary>
        public string CreatePrefix(bool import)
        {
            if (import)
            {
                return "Import.MsSql.";
            }
            else
            {
                return "Export.MsSql.";
            }
        }

        /// <summary>
        /// When persistPassword is false, an empty Password value is written, which overwrites any
        /// password saved earlier for the same direction.
        /// </summary>
        public Result Save(bool import, MsSqlConnectionConfig config, bool persistPassword)
        {
            if (config == null)
            {
                return Result.Failure(Properties.Resources.SqliteMsSqlConfigService_Save_ConfigMissing);
            }

            // Keys for this call are built from this local value, so they start with Import.MsSql.
            // or Export.MsSql.
            string Prefix = CreatePrefix(import);

            try
            {
                // Enums are stored as their integer values and TrustServerCertificate as "1" or
                // "0", matching the parsing in Load.
                var map = new Dictionary<string, string>
                {
                    { "Server", config.Server ?? string.Empty },
                    { "Database", config.Database ?? string.Empty },
                    { "AuthenticationMode", ((int)config.AuthenticationMode).ToString() },
                    { "Login", config.Login ?? string.Empty },
                    { "Password", persistPassword ? Encrypt(config.Password ?? string.Empty) : string.Empty },
                    { "TrustServerCertificate", config.TrustServerCertificate ? "1" : "0" },
                    { "HostNameInCertificate", config.HostNameInCertificate ?? string.Empty },
                    { "EncryptionMode", ((int)config.EncryptionMode).ToString() }
                };

                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                using var tx = connection.BeginTransaction();

                foreach (var kv in map)
                {
                    UpdateOrInsert(connection, tx, Prefix + kv.Key, kv.Value);
                }

                tx.Commit();
                return Result.Success();
            }
            catch (Exception ex)
            {
                return Result.Failure(string.Format(Properties.Resources.SqliteMsSqlConfigService_Save_Error, ex.Message));
            }
        }

        /// <summary>
        /// Follows the same prefix read as the file service, then parses each value back into its
        /// typed property.
        /// </summary>
        public Result<MsSqlConnectionConfig> Load(bool import)
        {
            string Prefix = CreatePrefix(import);

            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();

                var map = new Dictionary<string, string>();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = @"SELECT Key, Value FROM Settings WHERE Key LIKE @p;";
                    cmd.Parameters.AddWithValue("@p", Prefix + "%");

                    using var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        string key = reader.GetString(0).Substring(Prefix.Length);
                        string val = reader.GetString(1);
                        map[key] = val;
                    }
                }

                MsSqlConnectionConfig loaded = null;

                if (map.Count == 0)
                {
                    return Result.Success(loaded);
                }

                loaded = new MsSqlConnectionConfig
                {
                    Server = Get(map, "Server"),
                    Database = Get(map, "Database"),
                    AuthenticationMode = (MsSqlAuthenticationMode)int.Parse(Get(map, "AuthenticationMode")),
                    Login = Get(map, "Login"),
                    Password = Decrypt(Get(map, "Password")),
                    TrustServerCertificate = Get(map, "TrustServerCertificate") == "1",
                    HostNameInCertificate = Get(map, "HostNameInCertificate"),
                    EncryptionMode = (MsSqlEncryptionMode)int.Parse(Get(map, "EncryptionMode"))
                };
                return Result.Success(loaded);
            }
            catch (Exception ex)
            {
                return Result.Failure<MsSqlConnectionConfig>(string.Format(Properties.Resources.SqliteMsSqlConfigService_Load_Error, ex.Message));
            }
        }

        /// <summary>
        /// Same update-then-insert step as in the file service, but it reports errors with this
        /// service's resource message.
        /// </summary>
        private void UpdateOrInsert(SqliteConnection connection, SqliteTransaction tx, string key, string value)
        {
            try
            {
                int rows;

                using (var cmd = connection.CreateCommand())
                {
                    cmd.Transaction = tx;
                    cmd.CommandText = @"UPDATE Settings SET Value = @v WHERE Key = @k;";
                    cmd.Parameters.AddWithValue("@v", value ?? string.Empty);
                    cmd.Parameters.AddWithValue("@k", key);
                    rows = cmd.ExecuteNonQuery();
                }

                if (rows > 0)
                {
                    return;
                }

                using (var cmd = connection.CreateCommand())
                {
                    cmd.Transaction = tx;
                    cmd.CommandText = @"INSERT INTO Settings (Key, Value) VALUES (@k, @v);";
                    cmd.Parameters.AddWithValue("@k", key);
                    cmd.Parameters.AddWithValue("@v", value ?? string.Empty);
                    cmd.ExecuteNonQuery();

                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(Properties.Resources.SqliteMsSqlConfigService_UpdateOrInsert_Error, key, ex.Message), ex);
            }
        }

        private string Get(Dictionary<string, string> map, string key)
        {
            if (!map.TryGetValue(key, out var v))
            {
                return string.Empty;
            }

            return v;
        }

        /// <summary>
        /// Empty input is returned as is without calling the protection API, so an empty password
        /// is stored as an empty string.
        /// </summary>
        private string Encrypt(string plain)
        {
            if (string.IsNullOrEmpty(plain))
            {
                return string.Empty;
            }

            // Windows DPAPI with CurrentUser scope ties the ciphertext to the current Windows user
            // account. The result is Base64-encoded so it fits a text column.
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Any exception, such as from malformed Base64 or data protected under a different user
        /// account, yields an empty string instead of propagating.
        /// </summary>
        private string Decrypt(string cipher)
        {
            try
            {
                var data = ProtectedData.Unprotect(Convert.FromBase64String(cipher), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
    /// <summary>
    /// Remembers which plugin is selected by storing its assembly name, and recreates it by
    /// scanning DLLs in a plugins folder next to the application.
    /// </summary>
    public class SqlitePluginService
    {
        private readonly string _connectionString;

        public SqlitePluginService(string connectionString)
        {
            _connectionString = connectionString;
        }
        /// <summary>
        /// Stores the assembly's simple name, not plugin.Name, because LoadPlugin matches
        /// candidates by assembly name.
        /// </summary>
        public Result SavePlugin(IPlugin plugin)
        {
            try
            {
                using (var connection = SqliteConnectionService.OpenConnection(_connectionString))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = @"UPDATE Settings SET Value = @value WHERE Key = @key;";
                        cmd.Parameters.AddWithValue("@key", "PluginName");
                        cmd.Parameters.AddWithValue("@value", plugin.GetType().Assembly.GetName().Name);
                        // The same command object is reused for the INSERT. Its @key and @value
                        // parameters stay bound, so only the SQL text has to change. No
                        // transaction is needed for a single key.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd.CommandText = @"INSERT INTO Settings (Key, Value) VALUES (@key, @value);";
                            cmd.ExecuteNonQuery();
                        }
                    }
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                // plugin?.Name keeps the message from failing when a null plugin caused the
                // exception.
                return Result.Failure(string.Format(Properties.Resources.SqlitePluginService_SavePlugin_Error, plugin?.Name, ex.Message));
            }
        }

        /// <summary>
        /// pluginAssemblyName is declared outside the try so that the outer catch can include it in
        /// its message.
        /// </summary>
        public Result<IPlugin> LoadPlugin()
        {
            string pluginAssemblyName = string.Empty;
            try
            {
                using (var connection = SqliteConnectionService.OpenConnection(_connectionString))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        // A NULL Value makes GetString throw, and the outer catch turns that into
                        // a failure.
                        cmd.CommandText = @"SELECT Value FROM Settings WHERE Key = 'PluginName';";
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                pluginAssemblyName = reader.GetString(0);
                            }

                            // An empty or whitespace name, including when no PluginName row
                            // exists, fails before any file is scanned.
                            if (pluginAssemblyName.Equals(string.Empty) || string.IsNullOrWhiteSpace(pluginAssemblyName))
                            {
                                return Result.Failure<IPlugin>(Properties.Resources.SqlitePluginService_LoadPlugin_EmptyName);
                            }

                            // The plugins folder is resolved against the application base
                            // directory, not the current working directory.
                            string pluginsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");
                            if (!Directory.Exists(pluginsDir))
                            {
                                return Result.Failure<IPlugin>(string.Format(Properties.Resources.SqlitePluginService_LoadPlugin_PluginsDirMissing, pluginAssemblyName));
                            }

                            IPlugin pluginInstance = null;

                            // Files are tried in the order Directory.GetFiles returns them, and
                            // the first matching type ends the scan. Each loaded assembly stays
                            // loaded whether or not it matches.
                            foreach (var file in Directory.GetFiles(pluginsDir, "*.dll"))
                            {
                                try
                                {
                                    var asm = Assembly.LoadFrom(file);

                                    // Only concrete IPlugin types with a public parameterless
                                    // constructor qualify, because Activator.CreateInstance(t)
                                    // needs such a constructor.
                                    foreach (var t in asm.GetTypes().Where(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                                    {
                                        // Every qualifying type is instantiated before its
                                        // assembly name is compared. An exception from a
                                        // constructor skips the rest of that DLL through the catch
                                        // below.
                                        if (Activator.CreateInstance(t) is IPlugin cand &&
                                            string.Equals((cand.GetType().Assembly.GetName().Name), pluginAssemblyName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            pluginInstance = cand;
                                            break;
                                        }
                                    }

                                    if (pluginInstance != null)
                                    {
                                        break;
                                    }
                                }
                                catch (Exception)
                                {
                                    // A DLL that fails to load or enumerate its types is skipped,
                                    // and the search goes on with the next file.
                                    continue;
                                }
                            }

                            // No match after all files, including when the folder has no DLLs, is
                            // reported with both the name and the searched folder.
                            if (pluginInstance == null)
                            {
                                return Result.Failure<IPlugin>(string.Format(Properties.Resources.SqlitePluginService_LoadPlugin_NotFound, pluginAssemblyName, pluginsDir));
                            }

                            return Result.Success(pluginInstance);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This failure covers errors outside the per-file scan, such as opening the
                // database or reading the PluginName row.
                return Result.Failure<IPlugin>(string.Format(Properties.Resources.SqlitePluginService_LoadPlugin_Error, pluginAssemblyName, ex.Message));
            }
        }
    }
}
