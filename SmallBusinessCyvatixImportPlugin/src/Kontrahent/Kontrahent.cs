namespace SmallBusinessCyvatixImportPlugin.Definitions.Kontrahent;

using System.Text.RegularExpressions;

using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

/// <summary>
/// Maps contractors from the export. It derives the EU flag, the supplier, customer and blocked
/// flags, the discount sign, a digit-only NIP and payment form names.
/// </summary>
public class Kontrahent : IDbfTableDefinition, IFileTableDefinition
{
    private static readonly string[] VirtualColumns =
    [
        "ID_FIRMY",
        "KontrahentUE",
        "DOSTAWCA",
        "ODBIORCA",
        "ZABLOKOWANY"
    ];

    /// <summary>
    /// Payment codes from the export mapped to payment form names. Any code not listed becomes an
    /// empty string.
    /// </summary>
    private static readonly Dictionary<string, string> FormyPlatnosci = new()
    {
        { "1", "gotówka" },
        { "12", "karta" },
        { "13", "bon" },
        { "3", "czek" },
        { "2", "przelew" }
    };

    /// <summary>
    /// The option values are bit flags: 6 marks a contractor as both supplier and customer, and 18
    /// a blocked supplier.
    /// </summary>
    private const int OpcjeDostawca = 2;

    private const int OpcjeOdbiorca = 4;

    private const int OpcjeZablokowany = 16;

    public string Name
    {
        get
        {
            return "KONTRAHENT";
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
        ReaderDbfHelper.RegisterVirtualColumns(columnIndex, VirtualColumns);
        ReaderDbfHelper.ExpandRowsForVirtualColumns(rows, VirtualColumns.Length);

        for (var i = 0; i < rows.Count; i++)
        {
            ReaderDbfHelper.SetCompanyId(rows[i], columnIndex);
            SetKontrahentUE(rows[i], columnIndex);
            SetSupplierCustomerBlocked(rows[i], columnIndex);
            SetTypValue(rows[i], columnIndex);
            NormalizeDecimalSeparator(rows[i], columnIndex);
            NegateRabat(rows[i], columnIndex);
            SanitizeNip(rows[i], columnIndex, columnDefinitions);
            ConvertFormaPlatnosci(rows[i], columnIndex);
            // Ids come from the row position, the same scheme used by the contact and bank account
            // tables. Those tables link to contractors through it.
            ReaderDbfHelper.AssignRowId(rows[i], columnIndex, i);
            ReaderDbfHelper.TruncateToLength(rows[i], columnIndex, columnDefinitions, "SYMBOL_KON", "NAZWA");
            ReaderDbfHelper.TruncateToLength(rows[i], columnIndex, columnDefinitions, "NAZWA_KONT", "NAZWA_PELNA");
            ReaderDbfHelper.TruncateToLength(rows[i], columnIndex, columnDefinitions, "IDWEWKSEF",
                "IDENTYFIKATOR_KSEF");
            // This runs after the truncations, and its result is cut to the UWAGI width. Extra
            // address and recipient data end up as "ADRES_KONT: x | NAZWA_ODBI: y" after any
            // existing notes.
            MergeColumnsIntoInformacje(rows[i], columnIndex, columnDefinitions, "ADRES_KONT", "NAZWA_ODBI",
                "SYMBOL_ODB", "ADRES_ODBI");
        }

        return rows;
    }

    private static void SetKontrahentUE(object[] row, Dictionary<string, int> columnIndex)
    {
        row[columnIndex["KontrahentUE"]] = 0;
        if (!columnIndex.TryGetValue("PRZEDROSTE", out var prefixIndex))
        {
            return;
        }

        // The country prefix is stripped of "EU" and "--", e.g. "EUDE" becomes "DE". Any non-empty
        // result other than "PL" marks an EU contractor, while an empty one leaves the flag at 0.
        var prefix = (row[prefixIndex]?.ToString() ?? string.Empty).Replace("EU", "").Replace("--", "");

        row[prefixIndex] = prefix;

        if (string.IsNullOrEmpty(prefix))
        {
            return;
        }

        var isUE = !string.Equals(prefix, "PL", StringComparison.OrdinalIgnoreCase);
        row[columnIndex["KontrahentUE"]] = isUE ? 1 : 0;
    }

    private static void SetSupplierCustomerBlocked(object[] row, Dictionary<string, int> columnIndex)
    {
        row[columnIndex["DOSTAWCA"]] = 0;
        row[columnIndex["ODBIORCA"]] = 0;
        row[columnIndex["ZABLOKOWANY"]] = 0;

        if (!columnIndex.TryGetValue("OPCJE_KONT", out var optionsIndex))
        {
            return;
        }

        // A null option value converts to 0, so it leaves all three flags at 0.
        var options = Convert.ToInt32(row[optionsIndex]);

        row[columnIndex["DOSTAWCA"]] = (options & OpcjeDostawca) == OpcjeDostawca ? 1 : 0;
        row[columnIndex["ODBIORCA"]] = (options & OpcjeOdbiorca) == OpcjeOdbiorca ? 1 : 0;
        row[columnIndex["ZABLOKOWANY"]] = (options & OpcjeZablokowany) == OpcjeZablokowany ? 1 : 0;
    }

    private static void SetTypValue(object[] row, Dictionary<string, int> columnIndex)
    {
        if (!columnIndex.TryGetValue("TYP", out var typIndex))
        {
            return;
        }

        // Any numeric type other than 1 collapses to 0. Non-numeric values are left as they are.
        if (int.TryParse(row[typIndex]?.ToString(), out var typ) && typ != 1)
        {
            row[typIndex] = 0;
        }
    }

    private static void NormalizeDecimalSeparator(object[] row, Dictionary<string, int> columnIndex)
    {
        var limitIndex = columnIndex["LIMIT"];
        var value = row[limitIndex]?.ToString();
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        // Only the separator changes, e.g. "1500,50" becomes "1500.50".
        row[limitIndex] = value.Replace(",", ".");
    }

    private static void NegateRabat(object[] row, Dictionary<string, int> columnIndex)
    {
        var rabatIndex = columnIndex["PROP_PROCE"];

        if (row[rabatIndex] == null)
        {
            return;
        }

        // Discounts are always stored as negative, so 5 and -5 both become -5. Zero and unparsable
        // values are left unchanged.
        if (decimal.TryParse(row[rabatIndex].ToString(), out var val) && val != 0)
        {
            row[rabatIndex] = -Math.Abs(val);
        }
    }

    private static void SanitizeNip(object[] row, Dictionary<string, int> columnIndex,
        List<FileColumnType> columnDefinitions)
    {
        var nipIndex = columnIndex["NIP"];
        // Only digits remain, e.g. "PL 123-456-78-90" becomes "1234567890". The result is then cut
        // to the NIP width.
        row[nipIndex] = Regex.Replace(row[nipIndex]?.ToString() ?? "", @"\D", "");
        ReaderDbfHelper.TruncateToLength(row, columnIndex, columnDefinitions, "NIP", "NIP");
    }

    private static void ConvertFormaPlatnosci(object[] row, Dictionary<string, int> columnIndex)
    {
        if (!columnIndex.TryGetValue("SPOSOB_PL", out var platnoscIndex))
        {
            return;
        }

        var value = row[platnoscIndex]?.ToString();
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        var trimmed = value.Trim();

        row[platnoscIndex] = FormyPlatnosci.TryGetValue(trimmed, out var name) ? name : "";
    }

    private static void MergeColumnsIntoInformacje(object[] row, Dictionary<string, int> columnIndex,
        List<FileColumnType> columnDefinitions, params string[] sourceColumns)
    {
        if (!columnIndex.TryGetValue("INFORMACJE", out var targetIndex))
        {
            return;
        }

        var parts = new List<string>();

        var existing = row[targetIndex]?.ToString()?.Trim();
        if (!string.IsNullOrWhiteSpace(existing))
        {
            parts.Add(existing);
        }

        foreach (var col in sourceColumns)
        {
            if (!columnIndex.TryGetValue(col, out var idx))
            {
                continue;
            }

            var val = row[idx]?.ToString()?.Trim();
            if (!string.IsNullOrWhiteSpace(val))
            {
                parts.Add($"{col}: {val}");
            }
        }

        var merged = string.Join(" | ", parts);
        var maxLength = ReaderDbfHelper.GetMaxLength(columnDefinitions, "UWAGI");
        row[targetIndex] = merged.Length > maxLength ? merged[..maxLength] : merged;
    }

    public List<FileColumnType> Columns
    {
        get;
    } =
    [
        new("LP", "ID_KONTRAHENTA"),
        new("LP", "POLE10"),
        new("ID_FIRMY", "ID_FIRMY"),
        new("SYMBOL_KON", "NAZWA"),
        new("NAZWA_KONT", "NAZWA_PELNA"),
        new("LIMIT", "LIMIT_KUPIECKI"),
        new("NIP", "NIP"),
        new("NIP", "NIPL"),
        new("SPOSOB_PL", "FORMA_PLATNOSCI"),
        new("TERMIN_PL", "TERMIN_NALEZNOSCI"),
        new("TERMIN_PL", "TERMIN_ZOBOWIAZAN"),
        new("EMAIL", "ADRES_EMAIL"),
        new("IDWEWKSEF", "IDENTYFIKATOR_KSEF"),
        new("INFORMACJE", "UWAGI"),
        new("TYP", "PLATNIK_VAT"),
        new("TYP", "VAT_CZYNNY"),
        new("KontrahentUE", "KontrahentUE"),
        new("PROP_PROCE", "DOMYSLNY_RABAT"),
        new("DOSTAWCA", "DOSTAWCA"),
        new("ODBIORCA", "ODBIORCA"),
        new("ZABLOKOWANY", "ZABLOKOWANY"),
        new("PRZEDROSTE", "SYM_KRAJU"),
        new("ILN_KONTRA", "NR_GLN")
    ];
}
