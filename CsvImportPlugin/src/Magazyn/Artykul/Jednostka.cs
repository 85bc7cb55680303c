/*
 * Defines the JEDNOSTKA import table of units of measure, keyed by ID_JEDNOSTKI and owned by a
 * company in Firma.CSV, and both ARTYKUL and KOD_KRESKOWY refer to these rows.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Magazyn.Artykul
{
    public class Jednostka : IFileTableDefinition
    {
        public string Name => "JEDNOSTKA";
        /// <summary>
        /// ID_ARTYKULU is described as used only when a unit belongs to a single article, and SKROT
        /// asks auxiliary units to carry a special character such as '.'.
        /// </summary>
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_JEDNOSTKI", "* Unikalny Identyfikator Jednostki"),
            new CsvColumnType("ID_ARTYKULU", "* (W przypadku jednostki powiązanej tylko z jednym artykułem) Unikalny identyfikator Artykułu (Artykul.CSV)"),
            new CsvColumnType("ID_FIRMY", "* Unikalny identyfikator Firmy (Firma.CSV)"),
            new CsvColumnType("NAZWA", "*"),
            new CsvColumnType("SKROT", "* W przypadku jednostek pomocniczych dodaj znak specjalny np.('.', ',', ';')"),
            new CsvColumnType("PRZELICZNIK", "*"),
            new CsvColumnType("PODZIELNA"),
            new CsvColumnType("WZORZEC_INNEJ"),
            new CsvColumnType("ARCHIWALNA"),
        ];
    }
}
