/*
 * Derives unit-of-measure rows from article source rows. Each article row gets a company id,
 * factor 1, a non-divisible flag and a full unit name in NAZWA. Its shortcut gets a trailing ';',
 * so a blank unit becomes ';'. Two lists are built from those rows with one shared counter: one
 * row per distinct shortcut, sorted and numbered first, then one row per article with a unit,
 * numbered on from there. The lists are joined, and rows whose shortcut is empty or ';' are
 * removed.
 */
namespace SmallBusinessCyvatixImportPlugin.Definitions.Magazyn.Artykul;

using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

public class Jednostka : IDbfTableDefinition,
    IFileTableDefinition
{
    private static readonly string[] VirtualColumns =
    [
        "ID_FIRMY",
        "PODZIELNA",
        "NAZWA",
        "PRZELICZNIK",
        "ID_ARTYKULU",
        "PODZIELNA"
    ];

    /// <summary>
    /// Lookup ignores case, and callers pass a trimmed, lowercased key; 'par' and 'pr' both give
    /// 'para'.
    /// </summary>
    private static readonly Dictionary<string, string> UnitNameMap = new(StringComparer.OrdinalIgnoreCase)
    {
        // Jednostki podstawowe
        { "szt", "sztuka" },
        { "op", "opakowanie" },
        { "kpl", "komplet" },
        { "pal", "paleta" },
        { "kart", "karton" },
        { "rol", "rolka" },
        { "par", "para" },

        // Jednostki miary
        { "kg", "kilogram" },
        { "g", "gram" },
        { "mg", "miligram" },
        { "t", "tona" },
        { "l", "litr" },
        { "ml", "mililitr" },
        { "m", "metr" },
        { "cm", "centymetr" },
        { "mm", "milimetr" },
        { "m2", "metr kwadratowy" },
        { "m3", "metr sześcienny" },

        // Czas
        { "h", "godzina" },
        { "min", "minuta" },
        { "s", "sekunda" },
        { "d", "dzień" },
        { "tyg", "tydzień" },
        { "mies", "miesiąc" },
        { "r", "rok" },

        // Odległość/powierzchnia
        { "km", "kilometr" },
        { "ha", "hektar" },

        // Specjalne
        { "pr", "para" },
        { "zest", "zestaw" },
        { "but", "butelka" },
        { "pusz", "puszka" },
        { "becz", "beczka" },
        { "kont", "kontener" },

        // Alternatywne warianty
        { "szt.", "sztuka" },
        { "op.", "opakowanie" },
        { "kpl.", "komplet" },
        { "pal.", "paleta" },
        { "kart.", "karton" },
        { "rol.", "rolka" },
        { "par.", "para" },
        { "zest.", "zestaw" },
        { "but.", "butelka" },
        { "pusz.", "puszka" },
        { "becz.", "beczka" },
        { "kont.", "kontener" },
        { "tyg.", "tydzień" },
        { "mies.", "miesiąc" },
        { "godz.", "godzina" },
        { "min.", "minuta" }
    };

    public string Name
    {
        get
        {
            return "JEDNOSTKA";
        }
    }

    public string NameFile
    {
        get
        {
            return "Towary";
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
            SetUnitDefaults(rows[i], columnIndex);
            ConvertShortToFullName(rows[i], columnIndex, columnDefinitions);
            AppendSemicolonToUnitShortcut(rows[i], columnIndex, columnDefinitions);
            // This index is replaced later: article rows take i + 1 and distinct-unit rows take
            // null.
            SetArticleId(rows[i], columnIndex, i);
        }

        // The counter is shared by reference. With 'szt', 'kg', 'szt', the distinct rows get LP 1
        // ('kg') and 2 ('szt'), and the three article rows get LP 3, 4 and 5.
        var counter = 1;
        var uniqueRows = BuildUniqueUnitRows(rows, columnIndex, ref counter);
        var articleRows = BuildArticleUnitRows(rows, columnIndex, ref counter);

        var combined = new List<object[]>();
        combined.AddRange(uniqueRows);
        combined.AddRange(articleRows);
        return combined.Where(row =>
        {
            var skr = row[columnIndex["JEDN_MIARY"]]?.ToString();
            // Article rows still carry the ';' suffix here, so only a shortcut that was blank
            // before suffixing is dropped.
            return !string.IsNullOrWhiteSpace(skr) && skr != ";";
        }).ToList();
    }

    /// <summary>
    /// Keeps the first row for each shortcut, compared after trimming and ignoring case, so 'SZT;'
    /// and 'szt;' share one unit carrying the first row's name. Rows are cloned so the LP,
    /// PODZIELNA and ID_ARTYKULU changes below do not reach the input rows that
    /// BuildArticleUnitRows reuses.
    /// </summary>
    private static List<object[]> BuildUniqueUnitRows(List<object[]> rows, Dictionary<string, int> columnIndex,
        ref int counter)
    {
        var shortIdx = columnIndex["JEDN_MIARY"];
        _ = columnIndex["NAZWA"];
        var lpIdx = columnIndex["LP"];
        var seenShortcuts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var uniqueRows = new List<object[]>();

        foreach (var row in rows)
        {
            var shortcut = row[shortIdx]?.ToString()?.Trim() ?? string.Empty;
            if (string.IsNullOrEmpty(shortcut) || shortcut == ";")
            {
                continue;
            }

            if (!seenShortcuts.Add(shortcut))
            {
                continue;
            }

            var newRow = (object[])row.Clone();
            uniqueRows.Add(newRow);
        }

        // Sorting ignores the ';' suffix and case. The suffix is stripped afterwards, so only
        // these rows lose it while article rows keep it.
        uniqueRows.Sort((a, b) =>
        {
            var sa = (a[shortIdx]?.ToString() ?? string.Empty).Replace(";", "");
            var sb = (b[shortIdx]?.ToString() ?? string.Empty).Replace(";", "");
            return string.Compare(sa, sb, StringComparison.OrdinalIgnoreCase);
        });

        for (var i = 0; i < uniqueRows.Count; i++)
        {
            // Distinct units are marked divisible (1) and detached from any article by a null
            // ID_ARTYKULU.
            uniqueRows[i][columnIndex["PODZIELNA"]] = 1;
            uniqueRows[i][shortIdx] = uniqueRows[i][shortIdx].ToString()?.Replace(";", "");
            uniqueRows[i][lpIdx] = counter;
            uniqueRows[i][columnIndex["ID_ARTYKULU"]] = null;
            counter++;
        }

        return uniqueRows;
    }

    private static List<object[]> BuildArticleUnitRows(List<object[]> rows, Dictionary<string, int> columnIndex,
        ref int counter)
    {
        var shortIdx = columnIndex["JEDN_MIARY"];
        var lpIdx = columnIndex["LP"];
        var articleIdIdx = columnIndex["ID_ARTYKULU"];
        var result = new List<object[]>();

        for (var i = 0; i < rows.Count; i++)
        {
            var shortcut = rows[i][shortIdx]?.ToString()?.Trim() ?? string.Empty;
            if (string.IsNullOrEmpty(shortcut) || shortcut == ";")
            {
                continue;
            }

            var newRow = (object[])rows[i].Clone();
            newRow[lpIdx] = counter;
            // i + 1 counts from 1 over the full input list, including rows skipped for having no
            // unit.
            newRow[articleIdIdx] = i + 1;
            result.Add(newRow);
            counter++;
        }

        return result;
    }

    private static void SetUnitDefaults(object[] row, Dictionary<string, int> columnIndex)
    {
        row[columnIndex["PRZELICZNIK"]] = 1;
        row[columnIndex["PODZIELNA"]] = 0;
    }

    private static void SetArticleId(object[] row, Dictionary<string, int> columnIndex, int index)
    {
        row[columnIndex["ID_ARTYKULU"]] = index;
    }

    private static void ConvertShortToFullName(object[] row, Dictionary<string, int> columnIndex,
        List<FileColumnType> columnDefinitions)
    {
        if (!columnIndex.TryGetValue("JEDN_MIARY", out var shortIdx))
        {
            return;
        }

        if (!columnIndex.TryGetValue("NAZWA", out var nameIdx))
        {
            return;
        }

        var shortcut = row[shortIdx]?.ToString() ?? string.Empty;
        var key = shortcut.Trim().ToLowerInvariant();
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        // 'KG' becomes 'kilogram'. For an unknown shortcut, an existing NAZWA is kept; otherwise
        // the untrimmed shortcut itself is used, so 'box' with no name becomes 'box'.
        if (UnitNameMap.TryGetValue(key, out var fullName))
        {
            row[nameIdx] = fullName;
        }
        else
        {
            var currentName = row[nameIdx]?.ToString();
            row[nameIdx] = string.IsNullOrWhiteSpace(currentName) ? shortcut : currentName;
        }
    }

    private static void AppendSemicolonToUnitShortcut(object[] row, Dictionary<string, int> columnIndex,
        List<FileColumnType> columnDefinitions)
    {
        // The length limit is applied before ';' is appended, so the stored shortcut is one
        // character longer than the limited value. An empty shortcut becomes ';', the marker later
        // steps skip.
        ReaderDbfHelper.TruncateToLength(row, columnIndex, columnDefinitions, "JEDN_MIARY", "NAZWA");
        var shortIdx = columnIndex["JEDN_MIARY"];
        var shortcut = row[shortIdx]?.ToString() ?? string.Empty;
        var maxLength = ReaderDbfHelper.GetMaxLength(columnDefinitions, "SKROT");

        row[shortIdx] = shortcut + ";";
    }

    public List<FileColumnType> Columns
    {
        get;
    } =
    [
        new("LP", "ID_JEDNOSTKI"),
        new("ID_ARTYKULU", "ID_ARTYKULU"),
        new("ID_FIRMY", "ID_FIRMY"),
        new("NAZWA", "NAZWA"),
        new("JEDN_MIARY", "SKROT"),
        new("PRZELICZNIK", "PRZELICZNIK"),
        new("PODZIELNA", "PODZIELNA")
    ];
}
