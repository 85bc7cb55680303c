/*
 * Runs each validator on a one-row, one-column table and reads back the row's status, so a failed
 * rule shows as a Warning on the row while Validate itself still succeeds. A staged CSV import
 * checks that deleting its single warning row clears every link in RowValidators. A validator
 * whose column is absent returns a failure carrying its own missing-column text.
 */
using Shared.DataStructures;
using Shared.Enums;
using Shared.Services.Validators;
using SyvaNix.Services;
using SyvaNix.Services.Validators;
using SyvaNix.Tests.Support;
using Xunit;

namespace SyvaNix.Tests;

/// <summary>
/// The validators' checksum and format rules, on a one-column table; the links to them that the
/// staging file keeps per row.
/// </summary>
public class ValidatorTests
{
    /// <summary>
    /// The row starts Valid, so any Warning it ends with was set by the validator; the checked
    /// value sits third, after two leading values.
    /// </summary>
    private static RowStatus Check(IValidator validator, string column, string value)
    {
        var table = new TableData("TEST", null, null);
        table.StructureColumns.Add(new(column, new ColumnType(ColumnDataType.Varchar, 50)));
        var row = new RowData(3) { RowStatus = RowStatus.Valid };
        row.Add(1); row.Add(null!); row.Add(value);
        table.AddRow(row);
        Assert.True(validator.Validate(table).IsSuccess);
        return row.RowStatus;
    }

    /// <summary>
    /// Changing only the last digit turns a valid number into a Warning. The country prefix and
    /// separators are accepted, and an empty value is not flagged.
    /// </summary>
    [Theory]
    [InlineData("NIP", "5260250274", RowStatus.Valid)]
    [InlineData("NIP", "PL 526-025-02-74", RowStatus.Valid)]
    [InlineData("NIP", "5260250275", RowStatus.Warning)]
    [InlineData("NIP", "526025027", RowStatus.Warning)]
    [InlineData("REGON", "123456785", RowStatus.Valid)]
    [InlineData("REGON", "123456786", RowStatus.Warning)]
    [InlineData("REGON", "12345678500010", RowStatus.Valid)]
    [InlineData("REGON", "12345678500011", RowStatus.Warning)]
    [InlineData("PESEL", "44051401359", RowStatus.Valid)]
    [InlineData("PESEL", "44051401358", RowStatus.Warning)]
    [InlineData("EMAIL", "biuro@example.pl", RowStatus.Valid)]
    [InlineData("EMAIL", "biuro@example", RowStatus.Warning)]
    [InlineData("EMAIL", "biuro example.pl", RowStatus.Warning)]
    [InlineData("NIP", "", RowStatus.Valid)]
    public void ChecksumAndFormatRules(string column, string value, RowStatus expected)
    {
        // Any column name not matched falls through to the email validator.
        IValidator validator = column switch
        {
            "NIP" => new NipValidator(column),
            "REGON" => new RegonValidator(column),
            "PESEL" => new PeselValidator(column),
            _ => new EmailValidator(column)
        };

        Assert.Equal(expected, Check(validator, column, value));
    }

    [Fact]
    public void RowDeletedInThePreviewTakesItsValidatorLinksAlong()
    {
        using var staging = new StagingContext();
        staging.SelectPlugin(new CsvImportPlugin.PluginMain(), StagingContext.CsvSource(StagingContext.CsvTables));
        staging.ImportAndVerify("KONTRAHENT");
        var kontrahent = staging.Table("KONTRAHENT");
        // Single requires exactly one Warning row in the staged KONTRAHENT table.
        var warning = new TableDataService(staging.Context).LoadTableRows(kontrahent).Value.Single(r => r.RowStatus == RowStatus.Warning);

        // The row to delete is named by its first value, under the key idLocal.
        Assert.True(staging.Context.SqliteService.UpdateRows(kontrahent, [], [new Dictionary<string, object> { ["idLocal"] = warning[0] }]).IsSuccess);

        // No links at all remain, so the deleted row was the only one holding them.
        Assert.Empty(staging.Context.SqliteService.ExecuteQuery("SELECT RowId FROM RowValidators").Value);
    }

    [Fact]
    public void AbsentColumnFailsWithItsMessage()
    {
        var validator = new NipValidator("NIP");
        // The table has no structure columns, so the NIP column cannot be found.
        var result = validator.Validate(new TableData("TEST", null, null));

        Assert.True(result.IsFailure);
        Assert.Equal(validator.MissingColumnText, result.Error);
    }
}
