/*
 * Builds contractor bank-account rows from contractor source rows. Each row gets a position-based
 * identifier, and its BANK_KONTO text is split into an account number and a two-character code.
 * Rows left without an account number are dropped.
 */
namespace SmallBusinessCyvatixImportPlugin.Definitions.Kontrahent;

using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

public class RachunekKontrahenta : IDbfTableDefinition, IFileTableDefinition
{
    private const int PrefixLength = 2;

    private const int IbanCountryCodeLength = PrefixLength;

    public string Name
    {
        get
        {
            return "RACHUNEK_KONTRAHENTA";
        }
    }

    public string NameFile
    {
        get
        {
            return "Kontrahenci";
        }
    }

    public bool IsMultiFile
    {
        get
        {
            return true;
        }
    }

    public List<object[]> ProcessRows(List<object[]> rows, Dictionary<string, int> columnIndex,
        List<FileColumnType> columnDefinitions, Dictionary<string, object> importContext)
    {
        for (var i = 0; i < rows.Count; i++)
        {
            ReaderDbfHelper.AssignRowId(rows[i], columnIndex, i);
            ParseBankAccount(rows[i], columnIndex, columnDefinitions);
        }

        var bankKontoIndex = columnIndex["BANK_KONTO"];

        // The indexer above throws if BANK_KONTO is missing. A value of up to two characters, or
        // up to four when it starts with two uppercase letters, parses to an empty number and is
        // removed here.
        return rows.Where(row => !string.IsNullOrWhiteSpace(row[bankKontoIndex]?.ToString()))
            .ToList();
    }

    private static void ParseBankAccount(object[] row, Dictionary<string, int> columnIndex,
        List<FileColumnType> columnDefinitions)
    {
        if (!columnIndex.TryGetValue("BANK_KONTO", out var bankKontoIndex))
        {
            return;
        }

        var value = row[bankKontoIndex]?.ToString() ?? string.Empty;

        // Two leading uppercase ASCII letters mark the IBAN form and move the account start from 2
        // to 4. 'PL271234567890' gives number '1234567890' and code '27'; '27123456' gives
        // '123456' and '27'.
        var isIban = value.Length >= PrefixLength
                     && char.IsAsciiLetterUpper(value[0])
                     && char.IsAsciiLetterUpper(value[1]);

        var accountOffset = isIban ? PrefixLength + IbanCountryCodeLength : PrefixLength;

        var accountNumber = value.Length > accountOffset
            ? value[accountOffset..]
            : string.Empty;

        var regionCode = isIban
            ? SafeSubstring(value, PrefixLength, PrefixLength)
            : SafeSubstring(value, 0, PrefixLength);

        row[bankKontoIndex] =
            ReaderDbfHelper.TruncateToLength(
                accountNumber,
                ReaderDbfHelper.GetMaxLength(columnDefinitions, "NUMER_RACHUNKU")
            );

        // The OPCJE_KONT slot is overwritten with the code, which Columns maps to LK, cut to that
        // column's length.
        if (columnIndex.TryGetValue("OPCJE_KONT", out var opcjeKontIndex))
        {
            row[opcjeKontIndex] = ReaderDbfHelper.TruncateToLength(
                regionCode,
                ReaderDbfHelper.GetMaxLength(columnDefinitions, "LK")
            );
        }
    }

    /// <summary>
    /// Clamps instead of throwing: a start past the end yields an empty string, and reading 'P'
    /// from 0 for 2 yields 'P'.
    /// </summary>
    private static string SafeSubstring(string value, int startIndex, int length)
    {
        if (startIndex >= value.Length)
        {
            return string.Empty;
        }

        return value.Substring(startIndex, Math.Min(length, value.Length - startIndex));
    }

    public List<FileColumnType> Columns
    {
        get;
    } =
    [
        new("LP", "ID_RACHUNKU"),
        new("LP", "ID_KONTRAHENTA"),
        new("BANK_KONTO", "NUMER_RACHUNKU"),
        new("OPCJE_KONT", "LK"),
        new("NAZWA_KONT", "NAZWA")
    ];
}
