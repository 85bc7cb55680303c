/*
 * Defines the ARTYKUL_BLOB import table for article pictures, keyed by ID_BLOBA and tied to an
 * article through INDEKS_KATALOGOWY rather than ID_ARTYKULU, with a description asking that
 * JEST_ZDJECIE also be set in Artykul.CSV.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Magazyn.Artykul
{
    public class ArtykulBlob : IFileTableDefinition
    {
        public string Name => "ARTYKUL_BLOB";
        /// <summary>
        /// According to the NAZWA description, image files belong in a 'Zdjecia' subfolder next to
        /// the CSV files.
        /// </summary>
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_BLOBA", "* Unikalny Identyfikator Bloba (Zdjęcia)"),
            new CsvColumnType("INDEKS_KATALOGOWY", "* Unikalny indeks katalogowy (Artykul.CSV) (należy pamiętać o ustawieniu pola JEST_ZDJECIE)"),
            new CsvColumnType("NAZWA", "* Unikalna Nazwa zdjęcia (Zdjęcia powinny znajdować się w tym samym folderze, w podfolderze o nazwie 'Zdjecia')."),
            new CsvColumnType("DOMYSLNE"),
            new CsvColumnType("DOMYSLNE_AUKCJE"),
            new CsvColumnType("DOSTEPNE_AUKCJE"),
            new CsvColumnType("DOMYSLNE_ABSTORE"),
            new CsvColumnType("DOSTEPNE_ABSTORE")
        ];
    }
}
