/*
 * Builds description rows from the goods file. Each row gets an id from its position and has its
 * OPIS value passed through the length helper. Rows whose OPIS is null, empty or whitespace are
 * then dropped.
 */
using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SmallBusinessCyvatixImportPlugin.Definitions.Magazyn.Artykul
{
    public class ArtykulOpis : IDbfTableDefinition
    {
        public string Name => "ARTYKUL_OPIS";

        public string NameFile => "Towary";

        public bool IsMultiFile => true;

        public List<FileColumnType> Columns { get; } = new()
        {
            new FileColumnType("LP", "ID_ARTYKULU"),
            new FileColumnType("OPIS", "OPIS"),
        };

        public List<object[]> ProcessRows(List<object[]> rows, Dictionary<string, int> columnIndex, List<FileColumnType> columnDefinitions, Dictionary<string, object> importContext)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                // The index is taken before filtering, so dropping a row does not shift the index
                // passed for the rows that remain.
                ReaderDbfHelper.AssignRowId(rows[i], columnIndex, i);
                ReaderDbfHelper.TruncateToLength(rows[i], columnIndex, columnDefinitions, "OPIS", "OPIS");
            }

            return rows
                .Where(row => !string.IsNullOrWhiteSpace(row[columnIndex["OPIS"]]?.ToString()))
                .ToList();
        }
    }
}
