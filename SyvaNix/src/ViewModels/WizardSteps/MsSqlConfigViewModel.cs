/*
 * Backs one wizard step where the user enters SQL Server connection settings, either for the
 * source database or for the target Ralsavel database, as chosen by the constructor flag.
 * CreateMsSqlConfig turns the form fields into a config, which is reduced to a signature string so
 * that TestAndValidateConnectionAsync can skip repeating a successful connection test, and for the
 * target the version check, when nothing has changed. Those checks leave their message in the
 * shared _error field, which AddConnectionLog turns into one log entry, so the log call must
 * follow a check. A separate path connects to master to list candidate databases and hands them to
 * the view through SelectDatabaseRequested.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using Shared.Connections.MsSql;
using Shared.Enums;
using Shared.Services.Logging;
using SyvaNix.Helpers;
using SyvaNix.Properties;
using SyvaNix.ViewModels.Base;

namespace SyvaNix.ViewModels.WizardSteps;

public class MsSqlConfigViewModel : ViewModelBase
{
    private readonly ILogService _logService;
    private readonly RelayCommand _testConnectionCommand;
    private readonly RelayCommand _selectDatabaseCommand;
    /// <summary>
    /// True for the source-database step. It decides the header, whether the target version check
    /// runs, and which databases the list keeps.
    /// </summary>
    private readonly bool _isSource;
    
    /// <summary>
    /// Holds the message from the last connection test or target check. Empty means success, and
    /// AddConnectionLog reads it afterwards.
    /// </summary>
    private string _error = string.Empty;
    private string _server = string.Empty;
    private string _database = string.Empty;
    private string _username = string.Empty;
    private string _password = string.Empty;
    private bool _isWindowsAuth;
    private bool _persistPassword;
    /// <summary>
    /// New configurations start with mandatory encryption.
    /// </summary>
    private MsSqlEncryptionMode _encryptionMode = MsSqlEncryptionMode.Mandatory;
    private bool _trustServerCertificate;
    private string _hostNameInCertificate = string.Empty;
    private string _connectionHeader = string.Empty;
    private bool _isBusy;
    /// <summary>
    /// These three fields cache the last outcome. The signature is stored only after every required
    /// check for it has passed.
    /// </summary>
    private bool _lastTestSuccessful;
    private string? _lastTestSignature;
    private bool _lastTargetValidationSuccessful;

    public ICommand TestConnectionCommand => _testConnectionCommand;
    public ICommand SelectDatabaseCommand => _selectDatabaseCommand;

    public string Server
    {
        get => _server;
        set => SetProperty(ref _server, value);
    }

    public string Database
    {
        get => _database;
        set => SetProperty(ref _database, value);
    }

    public string Username
    {
        get => _username;
        set => SetProperty(ref _username, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public bool IsWindowsAuth
    {
        get => _isWindowsAuth;
        set
        {
            // Raises IsSqlAuth only when the value actually changed, so bindings on the derived
            // property refresh too.
            if (SetProperty(ref _isWindowsAuth, value)) OnPropertyChanged(nameof(IsSqlAuth));
        }
    }

    public bool IsSqlAuth => !IsWindowsAuth;

    public bool PersistPassword
    {
        get => _persistPassword;
        set => SetProperty(ref _persistPassword, value);
    }

    public MsSqlEncryptionMode EncryptionMode
    {
        get => _encryptionMode;
        set => SetProperty(ref _encryptionMode, value);
    }

    public bool TrustServerCertificate
    {
        get => _trustServerCertificate;
        set => SetProperty(ref _trustServerCertificate, value);
    }

    public string HostNameInCertificate
    {
        get => _hostNameInCertificate;
        set => SetProperty(ref _hostNameInCertificate, value);
    }
    
    public string ConnectionHeader
    {
        get => _connectionHeader;
        private set => SetProperty(ref _connectionHeader, value);
    }

    /// <summary>
    /// Offers every value of the enum to the encryption selector.
    /// </summary>
    public ObservableCollection<MsSqlEncryptionMode> EncryptionModes { get; } =
        new(Enum.GetValues<MsSqlEncryptionMode>());

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            // Both commands are disabled while busy, so every change of the flag refreshes their
            // CanExecute state.
            if (SetProperty(ref _isBusy, value))
            {
                _testConnectionCommand.RaiseCanExecuteChanged();
                _selectDatabaseCommand.RaiseCanExecuteChanged();
            }
        }

    }

    /// <summary>
    /// Raised when select database is requested with the DB list.
    /// </summary>
    public event Action<IReadOnlyList<string>>? SelectDatabaseRequested;
    
    /// <summary>
    /// Sets the header text from source and builds both commands. AutoApplyConfig is called last,
    /// after both commands exist, because the IsBusy setter calls RaiseCanExecuteChanged on them.
    /// </summary>
    public MsSqlConfigViewModel(ILogService logService, bool source)
    {
        _logService = logService;
        _isSource = source;
        ConnectionHeader = source ? "Ustaw połączenie do bazy źródłowej" : "Ustaw połączenie do bazy Ralsavel";

        _testConnectionCommand = new RelayCommand(async _ =>
        {
            if (IsBusy) return;
            // Form validation runs before IsBusy is set, so a rejected form never toggles the busy
            // state. The finally block clears IsBusy even if the check throws.
            if (!ValidateForm()) return;

            IsBusy = true;

            try
            {
                var config = CreateMsSqlConfig();
                var signature = CreateConfigSignature(config);
                await TestAndValidateConnectionAsync(config, signature);
                // Passing true shows the success entry to the user, and errors are shown either
                // way.
                AddConnectionLog(true);
            }
            
            finally 
            {
                IsBusy = false;
            }

        }, _ => !IsBusy);

        _selectDatabaseCommand = new RelayCommand(ExecuteSelectDatabaseCommand, _ => !IsBusy);
        MsSqlConfigDevHelper.AutoApplyConfig(this, source);
    }
    
    /// <summary>
    /// Passes !_isSource as isTarget, so the target step lists databases that have the company
    /// table and the source step lists those that do not. An empty list raises no event.
    /// </summary>
    private async void ExecuteSelectDatabaseCommand(object? parameter)
    {
        if (IsBusy) return;
        IsBusy = true;

        try
        {
            var databases = await LoadDatabasesAsync(CancellationToken.None, !_isSource);
            if (databases.Count == 0)
                return; // Komunikat jest już w statusie ViewModel

            SelectDatabaseRequested?.Invoke(databases);
        }
        
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Validates UI inputs, tests connection and verifies target DB if applicable.
    /// Returns config on success or null on failure.
    /// </summary>
    public async Task<MsSqlConnectionConfig?> ValidateAndGetConfigAsync()
    {
        // Unlike the test command, this does not set IsBusy and logs success without showing it. A
        // failure is logged and comes back as null.
        if (!ValidateForm()) return null;

        var config = CreateMsSqlConfig();
        var signature = CreateConfigSignature(config);

        var success = await TestAndValidateConnectionAsync(config, signature);
        AddConnectionLog(false);
        return success ? config : null;
    }
    
    /// <summary>
    /// Reuses earlier results. The connection is tested again only if the last test failed or the
    /// signature differs from the stored one, and for the target step the version check follows the
    /// same rule. Because _lastTestSignature is written only at the end, a new signature still
    /// differs during the target check, so a new configuration is validated in full. For example, a
    /// second click with unchanged fields after a success opens no connection at all.
    /// </summary>
    private async Task<bool> TestAndValidateConnectionAsync(MsSqlConnectionConfig config, string signature)
    {
        if (!_lastTestSuccessful || !string.Equals(signature, _lastTestSignature, StringComparison.Ordinal))
        {
            if (!await TestConnectionAsync(config, CancellationToken.None))
            {
                _lastTestSuccessful = false;
                return false;
            }

            _lastTestSuccessful = true;
        }
    
        // The source step has no version check.
        if (_lastTestSuccessful && !_isSource)
        {
            if (!_lastTargetValidationSuccessful || !string.Equals(signature, _lastTestSignature, StringComparison.Ordinal))
            {
                if (!await ValidateTargetDatabaseAsync(config, CancellationToken.None))
                {
                    _lastTargetValidationSuccessful = false;
                    return false;
                }

                _lastTargetValidationSuccessful = true;
            }
        }
            
        // Stored only once all checks have passed, so a configuration whose checks failed is never
        // treated as already verified.
        _lastTestSignature = signature;
        return true;
    }

    /// <summary>
    /// Collects every missing field instead of stopping at the first one and logs them as one shown
    /// warning. Login and password are required only for SQL authentication.
    /// </summary>
    private bool ValidateForm()
    {
        var validationErrors = new List<string>();

        if (string.IsNullOrWhiteSpace(Server))
            validationErrors.Add(Resources.MsSqlConfigViewModel_ValidateForm_ServerRequired);

        if (string.IsNullOrWhiteSpace(Database))
            validationErrors.Add(Resources.MsSqlConfigViewModel_ValidateForm_DatabaseRequired);

        if (!IsWindowsAuth)
        {
            if (string.IsNullOrWhiteSpace(Username))
                validationErrors.Add(Resources.MsSqlConfigViewModel_ValidateForm_LoginRequired);

            if (string.IsNullOrWhiteSpace(Password))
                validationErrors.Add(Resources.MsSqlConfigViewModel_ValidateForm_PasswordRequired);
        }

        if (validationErrors.Count > 0)
        {
            _logService.AddImportLog(LogLevel.Warning, string.Join(Environment.NewLine, validationErrors), true);
            return false;
        }

        return true;
    }

    private MsSqlConnectionConfig CreateMsSqlConfig()
    {
        var config = new MsSqlConnectionConfig
        {
            Server = Server,
            Database = Database,
            AuthenticationMode = IsWindowsAuth ? MsSqlAuthenticationMode.Windows : MsSqlAuthenticationMode.Sql,
            EncryptionMode = EncryptionMode,
            TrustServerCertificate = TrustServerCertificate,
            HostNameInCertificate = HostNameInCertificate
        };

        // Login and Password stay unset for Windows authentication.
        if (!IsWindowsAuth)
        {
            config.Login = Username;
            config.Password = Password;
        }

        return config;
    }
    
    private string CreateConfigSignature(MsSqlConnectionConfig config)
    {
        // Login and password are blanked for Windows authentication, so text left in those hidden
        // fields does not make an unchanged Windows setup look new. For example, server srv,
        // database db, Windows, Mandatory, no trust and an empty host name give
        // srv|db|Windows|||Mandatory|False|.
        return string.Join("|",
            config.Server ?? string.Empty,
            config.Database ?? string.Empty,
            config.AuthenticationMode,
            config.AuthenticationMode == MsSqlAuthenticationMode.Windows ? string.Empty : (config.Login ?? string.Empty),
            config.AuthenticationMode == MsSqlAuthenticationMode.Windows
                ? string.Empty
                : (config.Password ?? string.Empty),
            config.EncryptionMode,
            config.TrustServerCertificate,
            config.HostNameInCertificate ?? string.Empty);
    }

    /// <summary>
    /// Returns true only when the opened connection reports Open. Any exception, including one
    /// raised while opening, becomes a formatted message in _error instead of propagating.
    /// </summary>
    private async Task<bool> TestConnectionAsync(MsSqlConnectionConfig config, CancellationToken cancellationToken)
    {
        try
        {
            // The connection is disposed as soon as the check ends. ConfigureAwait(true) resumes
            // on the captured context.
            await using var connection = await MsSqlConnectionService.OpenConnectionAsync(config, cancellationToken).ConfigureAwait(true);
            if (connection.State == System.Data.ConnectionState.Open)
            {
                _error = string.Empty;
                return true;
            }
            
            _error = Resources.MsSqlConfigViewModel_TestConnectionAsync_Failure;
            return false;
        }
        
        catch (Exception ex)
        {
            _error = string.Format(Resources.MsSqlConfigViewModel_TestConnectionAsync_Error,  ex.Message);
            return false;
        }
    }
    
    /// <summary>
    /// Opens its own connection to the chosen database and reads the program version from the row
    /// with PRGKOD 3.
    /// </summary>
    private async Task<bool> ValidateTargetDatabaseAsync(MsSqlConnectionConfig config, CancellationToken cancellationToken)
    {
        // The stored version is read and compared with the required one segment by segment, so
        // 2027.1.5 is newer than 2026.1.151683 and 2025.12.999999 is older.
        const string validationQuery =
            "SELECT PRGWER FROM WAPRODBSTATE WHERE PRGKOD = 3;";

        try
        {
            await using var connection = await MsSqlConnectionService.OpenConnectionAsync(config, cancellationToken).ConfigureAwait(true);
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = validationQuery;
            var result = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(true);

            // Version.Parse throws on a malformed resource value. The general catch below turns
            // that into a validation error.
            if (Version.TryParse(result as string, out var version) && version >= Version.Parse(Resources.AppInfo_Constants_RalsavelMagVersion))
            {
                _error = string.Empty;
                return true;
            }

            _error = "Nie znaleziono bazy MAG lub wersja jest nieodpowiednia. Wymagana wersja minimum: " + Resources.AppInfo_Constants_RalsavelMagVersion + ".";
            return false;
        }
        
        catch (SqlException sqlEx) when (
                sqlEx.Number == 208 
                && sqlEx.Message.Contains("WAPRODBSTATE", StringComparison.OrdinalIgnoreCase))
        {
            // SQL Server error 208 means an invalid object name. When the message names
            // WAPRODBSTATE, the database lacks that table and is reported as not a Ralsavel
            // database.
            _error = "Wybrana baza danych nie jest bazą Ralsavel.";
            return false;
        }

        catch (Exception ex)
        {
            _error = "Błąd podczas weryfikacji bazy Ralsavel: " + ex.Message;
            return false;
        }
    }
    
    private void AddConnectionLog(bool show)
    {
        // Success is logged as info and shown only when show is true, while an error is always
        // shown. The entry reflects whatever the last check left in _error.
        if (_error.Equals(string.Empty))
            _logService.AddImportLog(LogLevel.Info, Resources.MsSqlConfigViewModel_TestConnectionAsync_Success, show);

        else
            _logService.AddImportLog(LogLevel.Error, _error, true);
    }

    /// <summary>
    /// Needs only the server and credentials, not a database name, because it connects to master. A
    /// validation failure, an empty result and any exception all return an empty list after a shown
    /// log entry, so callers only need to check Count.
    /// </summary>
    public async Task<IReadOnlyList<string>> LoadDatabasesAsync(CancellationToken cancellationToken, bool isTarget)
    {
        if (!ValidateServerForDatabaseList()) return Array.Empty<string>();

        var config = CreateServerConnectionConfig();

        try
        {
            await using var connection = await MsSqlConnectionService.OpenConnectionAsync(config, cancellationToken);
            var databases = await GetDatabasesAsync(connection, cancellationToken, isTarget);
            if (databases.Count == 0) _logService.AddImportLog(LogLevel.Warning, "Nie znaleziono baz danych", true);

            return databases;
        }

        catch (Exception ex)
        {
            _logService.AddImportLog(LogLevel.Error,
                string.Format("Błąd podczas pobierania listy baz danych: {0}", ex.Message), true);
            return Array.Empty<string>();
        }
    }
    
    /// <summary>
    /// Works like ValidateForm but without the database field, because the user picks the database
    /// from this list.
    /// </summary>
    private bool ValidateServerForDatabaseList()
    {
        var validationErrors = new List<string>();
        if (string.IsNullOrWhiteSpace(Server)) validationErrors.Add(Resources.MsSqlConfigViewModel_ValidateForm_ServerRequired);
        
        if (!IsWindowsAuth)
        {
            if (string.IsNullOrWhiteSpace(Username)) validationErrors.Add(Resources.MsSqlConfigViewModel_ValidateForm_LoginRequired);
            if (string.IsNullOrWhiteSpace(Password)) validationErrors.Add(Resources.MsSqlConfigViewModel_ValidateForm_PasswordRequired);
        }

        if (validationErrors.Count <= 0) return true;
        _logService.AddImportLog(LogLevel.Warning, string.Join(Environment.NewLine, validationErrors), true);
        return false;
    }
    
    private MsSqlConnectionConfig CreateServerConnectionConfig()
    {
        // Uses the same settings as CreateMsSqlConfig but is fixed to master, which every server
        // has.
        var config = new MsSqlConnectionConfig
        {
            Server = Server,
            Database = "master",
            AuthenticationMode = IsWindowsAuth ? MsSqlAuthenticationMode.Windows : MsSqlAuthenticationMode.Sql,
            EncryptionMode = EncryptionMode,
            TrustServerCertificate = TrustServerCertificate,
            HostNameInCertificate = HostNameInCertificate
        };

        if (!IsWindowsAuth)
        {
            config.Login = Username;
            config.Password = Password;
        }

        return config;
    }

    /// <summary>
    /// For the target step, each name from LoadDatabaseNamesAsync is checked again for a table
    /// named FIRMA, while the source list passes through unchanged. The queries run one after
    /// another on the single shared connection.
    /// </summary>
    private async Task<List<string>> GetDatabasesAsync(SqlConnection connection, CancellationToken cancellationToken,
        bool isTarget)
    {
        var databases = await LoadDatabaseNamesAsync(connection, cancellationToken, isTarget);
        var result = new List<string>();

        foreach (var database in databases)
        {
            var containsUserTable = true;
            if (isTarget) containsUserTable = await HasUserTablesAsync(connection, database, requiredTable: "FIRMA", cancellationToken);

            if (containsUserTable) result.Add(database);
        }

        return result;
    }

    private async Task<List<string>> LoadDatabaseNamesAsync(SqlConnection connection, CancellationToken cancellationToken, bool isTarget)
    {
        var databases = new List<string>();
        await using (var cmd = connection.CreateCommand())
        {
            // database_id above 4 skips the four system databases, state 0 keeps only online ones,
            // and ralsavel_update is excluded by name.
            cmd.CommandText = "SELECT name FROM sys.databases WHERE database_id > 4 AND state = 0 AND name <> 'ralsavel_update' ORDER BY name"; //wyklucza bazy systemowe
            await using var reader = await cmd.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(true))
                if (!reader.IsDBNull(0)) databases.Add(reader.GetString(0));
        }
        
        var filtered = new List<string>();

        foreach (var db in databases)
        {
            // Doubling ] keeps a name that contains ] inside its bracketed identifier. For
            // example, a]b becomes [a]]b].
            var escapedDb = db.Replace("]", "]]");
            await using var cmd = connection.CreateCommand();
            // Counts columns named ID_FIRMY on a table named firma in that database. Any count
            // above zero marks it as a company database.
            cmd.CommandText = $@"
                SELECT COUNT(*) 
                FROM [{escapedDb}].sys.tables t
                JOIN [{escapedDb}].sys.columns c ON c.object_id = t.object_id
                WHERE t.name = 'firma'
                  AND c.name = 'ID_FIRMY'";
            bool hasFirmaTable;
            try
            {
                hasFirmaTable = (int)await cmd.ExecuteScalarAsync(cancellationToken) > 0;
            }
            catch (SqlException) when (!cancellationToken.IsCancellationRequested)
            {
                // The login cannot read this database, so it is left out of the list.
                continue;
            }

            // The target step keeps company databases and the source step keeps the rest.
            if (isTarget ? hasFirmaTable : !hasFirmaTable)
            {
                filtered.Add(db);
            }
        }

        return filtered;
    }

    private async Task<bool> HasUserTablesAsync(
        SqlConnection connection,
        string databaseName,
        string? requiredTable,
        CancellationToken cancellationToken)
    {
        // With no required table, the query looks for any user table (is_ms_shipped = 0).
        // Otherwise it looks for a table with that name, passed as a parameter, while the database
        // name has to be spliced in as an escaped identifier.
        var escapedName = databaseName.Replace("]", "]]");

        var sql = string.IsNullOrWhiteSpace(requiredTable)
            ? "SELECT TOP(1) 1 FROM [" + escapedName + "].sys.tables WHERE is_ms_shipped = 0"
            : "SELECT TOP(1) 1 FROM [" + escapedName + "].sys.tables WHERE name = @table";

        await using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;

        if (!string.IsNullOrWhiteSpace(requiredTable))
            cmd.Parameters.AddWithValue("@table", requiredTable);

        var scalar = await cmd.ExecuteScalarAsync(cancellationToken);
        // TOP(1) 1 yields one row when a match exists and no row otherwise, which
        // ExecuteScalarAsync returns as null.
        return scalar is not null && scalar is not DBNull;
    }
}
