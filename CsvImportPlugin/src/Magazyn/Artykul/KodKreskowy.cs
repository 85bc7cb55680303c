/*
 * Defines the KOD_KRESKOWY import table of barcodes, where each row ties a KOD_KRESKOWY value to a
 * warehouse, an article and a unit through ID_MAGAZYNU, ID_ARTYKULU and ID_JEDNOSTKI, pointing at
 * Magazyn.CSV, Artykul.CSV and Jednostka.CSV.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Magazyn.Artykul
{
    public class KodKreskowy : IFileTableDefinition
    {
        public string Name => "KOD_KRESKOWY";
        /// <summary>
        /// The first five columns carry asterisk-prefixed descriptions, and the remaining four are
        /// given by name only.
        /// </summary>
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_KODU_KRESKOWEGO", "* Unikalny identyfikator Kodu Kreskowego"),
            new CsvColumnType("ID_MAGAZYNU", "* Unikalny identyfikator Magazynu (Magazyn.CSV)"),
            new CsvColumnType("ID_ARTYKULU", "* Unikalny identyfikator Artykułu (Artykul.CSV)"),
            new CsvColumnType("ID_JEDNOSTKI", "* Unikalny identyfikator Jednostki (Jednostka.CSV)"),
            new CsvColumnType("KOD_KRESKOWY", "*"),
            new CsvColumnType("DOM_ILOSC"),
            new CsvColumnType("PRZENOS_OPIS"),
            new CsvColumnType("OPIS"),
            new CsvColumnType("OPIS_CD"),
        ];
    }
}
