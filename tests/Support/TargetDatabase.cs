using System.Globalization;
using Microsoft.Data.SqlClient;
using MsSqlServer;
using Shared.Connections.MsSql;
using Shared.DataStructures;
using Shared.Enums;
using SyvaNix.Enums;
using SyvaNix.Services.Wizard;
using Xunit;

namespace SyvaNix.Tests.Support;

/// <summary>
/// A target database in the stand-in SQL Server, started in-process on a free loopback port with a
/// temporary data folder; the tests create the target tables they need through it.
/// </summary>
internal sealed class TargetDatabase : IDisposable
{
    public const string Name = "RALSAVEL", Login = "sa", Password = "Haslo.123";

    private readonly string _folder = Directory.CreateTempSubdirectory("syvanix-target-").FullName;

    public TargetDatabase()
    {
        Server = StandInServer.Start(_folder, Login, Password);
        ExecuteOn("master", "CREATE DATABASE " + Name);
    }

    public StandInServer Server { get; }

    /// <summary>The connection the target step builds from its form.</summary>
    public MsSqlConnectionConfig Config(string database = Name, string password = Password) => new()
    {
        Server = "127.0.0.1," + Server.Port,
        Database = database,
        AuthenticationMode = MsSqlAuthenticationMode.Sql,
        Login = Login,
        Password = password,
        EncryptionMode = MsSqlEncryptionMode.Optional
    };

    public void Execute(params string[] statements) => ExecuteOn(Name, statements);

    public void ExecuteOn(string database, params string[] statements)
    {
        using var connection = new SqlConnection(Server.ConnectionString(database));
        connection.Open();
        foreach (var sql in statements)
        {
            using var command = new SqlCommand(sql, connection);
            command.ExecuteNonQuery();
        }
    }

    /// <summary>The rows a query reads from the target, each as its values joined by ";" (NULL as empty).</summary>
    public List<string> Rows(string sql)
    {
        using var connection = new SqlConnection(Server.ConnectionString(Name));
        connection.Open();
        using var reader = new SqlCommand(sql, connection).ExecuteReader();
        var rows = new List<string>();
        while (reader.Read())
            rows.Add(string.Join(";", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture))));
        return rows;
    }

    /// <summary>
    /// The target table with the columns of the table's definition (the system columns left out);
    /// <paramref name="changed"/> gives some columns another type than the definition says.
    /// </summary>
    public void CreateTable(TableData table, params (string Column, string Type)[] changed)
    {
        var columns = table.StructureColumns.Where(c => c.Key is not ("idLocal" or "idExport")).Select(c =>
            $"[{c.Key}] {changed.Where(x => x.Column == c.Key).Select(x => x.Type).FirstOrDefault() ?? SqlType(c.Value)}"
            + (c.Value.IsAutoIncrement ? " IDENTITY(1,1)" : "") + (c.Value.IsPrimaryKey ? " PRIMARY KEY" : "")
            + (c.Value.IsNullable ? "" : " NOT NULL"));
        Execute($"CREATE TABLE [{table.Name}] ({string.Join(", ", columns)})");
    }

    private static string SqlType(ColumnType c) => c.ColumnDataType switch
    {
        ColumnDataType.Varchar => $"NVARCHAR({(c.Length > 0 ? c.Length.ToString() : "MAX")})",
        ColumnDataType.Char => $"NCHAR({c.Length ?? 1})",
        ColumnDataType.Numeric or ColumnDataType.Decimal => $"NUMERIC({c.Precision ?? 18},{c.Scale ?? 0})",
        ColumnDataType.Integer => "INT",
        ColumnDataType.SmallInt => "SMALLINT",
        ColumnDataType.TinyInt => "TINYINT",
        ColumnDataType.Bit => "BIT",
        ColumnDataType.DateTime => "DATETIME",
        ColumnDataType.UniqueIdentifier => "UNIQUEIDENTIFIER",
        _ => "VARBINARY(MAX)"
    };

    public void Dispose()
    {
        Server.Dispose();
        SqlConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }
}

internal static class WizardExport
{
    /// <summary>What WizardViewModel sets for the export: its constructor, then the target step.</summary>
    public static void UseTarget(this StagingContext staging, TargetDatabase target)
    {
        var export = staging.Context.ExportContext;
        export.ExportType = ExportType.MsSql;
        export.SqliteService = staging.Context.SqliteService;
        export.MsSqlConnectionConfig = target.Config();
    }

    /// <summary>
    /// The export step as ProcessingViewModel.ExecuteExportStep runs it (its WPF parts left out): each
    /// table it accepts, in Position order, exported through WizardExportService and its status saved;
    /// a table left in Error ends the step.
    /// </summary>
    public static async Task Export(this StagingContext staging)
    {
        var save = new WizardSaveService(staging.Context);
        foreach (var table in staging.Context.Tables.OrderBy(t => t.Position).Where(t => t.TableStatus is TableStatus.Verified
                     or TableStatus.WithWarnings or TableStatus.PrerequisitesWithErrors or TableStatus.ExportedWithErrors or TableStatus.ExportedPartially))
        {
            await new WizardExportService(staging.Context) { _progressReporter = (_, _) => { } }.Export(table);
            Assert.True(save.SaveTable(table).IsSuccess);
            table.Rows.Clear();
            if (table.TableStatus == TableStatus.Error)
                return;
        }
    }
}
