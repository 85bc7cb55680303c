/*
 * Defines the ARTYKUL_OPIS import table, a two-column file that pairs an article's ID_ARTYKULU
 * from Artykul.CSV with its OPIS description text.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Magazyn.Artykul
{
    public class ArtykulOpis : IFileTableDefinition
    {
        public string Name => "ARTYKUL_OPIS";
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_ARTYKULU", "* Unikalny Identyfikator Artykułu (Artykul.CSV)"),
            new CsvColumnType("OPIS", "*")
        ];
    }
}
