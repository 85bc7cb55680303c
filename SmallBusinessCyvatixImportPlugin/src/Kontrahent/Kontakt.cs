/*
 * Turns contractor source rows into contact rows. Each row gets an identifier from its position,
 * and three text fields are cut to their target lengths. Rows with no surname, e-mail or notes are
 * then dropped. The row's LP value feeds both the contact and the contractor identifier, so each
 * kept contact points at the contractor row at the same position.
 */
namespace SmallBusinessCyvatixImportPlugin.Definitions.Kontrahent;

using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

public class Kontakt : IDbfTableDefinition, IFileTableDefinition
{
    public string Name
    {
        get
        {
            return "KONTAKT";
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
        // Identifiers are assigned before the filter below, so a dropped row leaves a gap and the
        // kept rows keep the value from their original position.
        for (var i = 0; i < rows.Count; i++)
        {
            ReaderDbfHelper.AssignRowId(rows[i], columnIndex, i);
            ReaderDbfHelper.TruncateToLength(rows[i], columnIndex, columnDefinitions, "NAZWISKO_K", "NAZWISKO");
            ReaderDbfHelper.TruncateToLength(rows[i], columnIndex, columnDefinitions, "EMAIL", "E_MAIL");
            ReaderDbfHelper.TruncateToLength(rows[i], columnIndex, columnDefinitions, "INFORMACJE", "UWAGI");
        }

        return rows.Where(row =>
            !(string.IsNullOrWhiteSpace(row[columnIndex["NAZWISKO_K"]]?.ToString()) &&
              string.IsNullOrWhiteSpace(row[columnIndex["EMAIL"]]?.ToString()) &&
              string.IsNullOrWhiteSpace(row[columnIndex["INFORMACJE"]]?.ToString()))).ToList();
    }

    public List<FileColumnType> Columns
    {
        get;
    } =
    [
        new("LP", "ID_KONTAKTU"),
        new("LP", "ID_KONTRAHENTA"),
        new("NAZWISKO_K", "NAZWISKO"),
        new("EMAIL", "E_MAIL"),
        new("INFORMACJE", "UWAGI")
    ];
}
