using System.IO;
using System.Text;
using System.Windows;
using CSharpFunctionalExtensions;
using Microsoft.Data.Sqlite;
using Shared.Helpers;
using SyvaNix.Context;
using SyvaNix.Definitions;
using SyvaNix.Services;
using SyvaNix.Services.Sqlite;
using SyvaNix.ViewModels;
using SyvaNix.Views;
using AppResources = SyvaNix.Properties.Resources;

namespace SyvaNix;

/// <summary>
/// Builds the shared run state and the staging store, then shows the main window.
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Staging SQLite file, kept in the application folder beside the plug-ins and logs.
    /// </summary>
    private const string StagingFileName = "SyvaNix.db";

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // DBF text is read in code page 852, which .NET only knows through this provider.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        var stagingFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StagingFileName);
        var connectionString = new SqliteConnectionStringBuilder { DataSource = stagingFile }.ToString();

        var context = new IntegrationContext
        {
            Tables = TableDataRegistry.RegisterDefinitions(),
            LogService = new LogService(),
            SqliteService = new SqliteService(connectionString)
        };

        // Without its staging store the wizard cannot keep anything, so a failure ends the run.
        if (!InitializeStagingStore(context))
        {
            Shutdown(1);
            return;
        }

        var window = new WindowMain { DataContext = new WindowMainViewModel(context) };
        MainWindow = window;
        window.Show();
    }

    /// <summary>
    /// Creates the staging file, the system tables, then one table per model; stops at the first
    /// failure, which is logged and shown.
    /// </summary>
    private static bool InitializeStagingStore(IntegrationContext context)
    {
        var sqliteService = context.SqliteService;

        var fileResult = sqliteService.EnsureDatabaseFileExists();
        if (fileResult.IsFailure)
        {
            LoggerHelper.ErrorWithShow(fileResult.Error);
            return false;
        }

        if (!Check(sqliteService.EnsureSettingsTableExists(), AppResources.App_InitializeSystemTables_SettingsTableError)
            || !Check(sqliteService.EnsureTableStatusesTableExists(), AppResources.App_InitializeSystemTables_TableStatusesTableError)
            || !Check(sqliteService.EnsureRowValidatorsTableExists(), AppResources.App_InitializeSystemTables_RowValidatorsTableError)
            || !Check(sqliteService.EnsureRowExportErrorsTableExists(), AppResources.App_InitializeSystemTables_RowExportErrorsTableError))
        {
            return false;
        }

        foreach (var table in context.Tables)
        {
            var tableResult = sqliteService.EnsureTableFromModelExists(table);
            if (tableResult.IsFailure)
            {
                LoggerHelper.ErrorWithShow(tableResult.Error);
                return false;
            }
        }

        return true;
    }

    private static bool Check(Result result, string message)
    {
        if (result.IsSuccess)
        {
            return true;
        }

        LoggerHelper.ErrorWithShow($"{message}{Environment.NewLine}{result.Error}");
        return false;
    }
}
