using Shared.Connections.MsSql;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Services.Logging;
using SyvaNix.Services;
using SyvaNix.Tests.Support;
using SyvaNix.ViewModels.WizardSteps;
using Xunit;

namespace SyvaNix.Tests;

/// <summary>
/// The target step's connection checks (MsSqlConfigViewModel) against the stand-in SQL Server: the
/// login, the target version check and the database list.
/// </summary>
public class MsSqlConfigTests
{
    /// <summary>
    /// The app's LogService without its message boxes, which need WPF: the view model reports through
    /// it, and the lines are kept as the app keeps them.
    /// </summary>
#pragma warning disable CS8612 // LogService's LogChanged is re-mapped as it stands (TableData? against the interface's TableData)
    private sealed class QuietLogService : LogService, ILogService
#pragma warning restore CS8612
    {
        public new void AddImportLog(LogLevel level, string message, bool showMessageBox = false) => base.AddImportLog(level, message);

        public new void AddTableLog(LogLevel level, string message, TableData table, bool showMessageBox = false) => base.AddTableLog(level, message, table);
    }

    /// <summary>
    /// RALSAVEL, a target at the required version; STARA, a target at an older one; ZRODLO, no target.
    /// </summary>
    private static TargetDatabase Server()
    {
        var server = new TargetDatabase();
        server.ExecuteOn("master", "CREATE DATABASE STARA", "CREATE DATABASE ZRODLO");
        foreach (var (database, version) in new[] { (TargetDatabase.Name, "2026.1.151683"), ("STARA", "2025.1.151683") })
            server.ExecuteOn(database, "CREATE TABLE FIRMA (ID_FIRMY NUMERIC(18,0))", "CREATE TABLE WAPRODBSTATE (PRGKOD INT, PRGWER NVARCHAR(20))",
                $"INSERT INTO WAPRODBSTATE (PRGKOD, PRGWER) VALUES (1, '9999.9.999999'), (3, '{version}')");
        server.ExecuteOn("ZRODLO", "CREATE TABLE pd__Podmiot (pd_Id INT)");
        return server;
    }

    /// <summary>The target step's form filled in as a user would for the stand-in.</summary>
    private static MsSqlConfigViewModel Form(TargetDatabase server, QuietLogService log, string database = TargetDatabase.Name, string password = TargetDatabase.Password) =>
        new(log, source: false)
        {
            Server = "127.0.0.1," + server.Server.Port,
            Database = database,
            Username = TargetDatabase.Login,
            Password = password,
            EncryptionMode = MsSqlEncryptionMode.Optional
        };

    [Fact]
    public async Task GoodLoginToATargetAtTheRequiredVersionGivesItsConfig()
    {
        using var server = Server();
        var log = new QuietLogService();

        var config = await Form(server, log).ValidateAndGetConfigAsync();

        Assert.NotNull(config);
        Assert.Equal((TargetDatabase.Name, TargetDatabase.Login), (config.Database, config.Login));
        Assert.DoesNotContain(log.GetImportLogs(), l => l.Level == LogLevel.Error);
    }

    [Theory]
    [InlineData(TargetDatabase.Name, "zle-haslo", "Login failed for user 'sa'")]
    [InlineData("STARA", TargetDatabase.Password, "Wymagana wersja minimum")]
    [InlineData("ZRODLO", TargetDatabase.Password, "nie jest bazą Ralsavel")]
    public async Task WrongPasswordOldVersionOrNoTargetIsRefusedWithTheReason(string database, string password, string reason)
    {
        using var server = Server();
        var log = new QuietLogService();

        Assert.Null(await Form(server, log, database, password).ValidateAndGetConfigAsync());

        Assert.Contains(log.GetImportLogs(), l => l.Level == LogLevel.Error && l.Text.Contains(reason));
    }

    [Fact]
    public async Task DatabaseListOffersTargetsForTheTargetAndTheRestForTheSource()
    {
        using var server = Server();
        var log = new QuietLogService();

        Assert.Equal(["RALSAVEL", "STARA"], await Form(server, log, "").LoadDatabasesAsync(CancellationToken.None, isTarget: true));
        Assert.Equal(["ZRODLO"], await Form(server, log, "").LoadDatabasesAsync(CancellationToken.None, isTarget: false));
    }
}
