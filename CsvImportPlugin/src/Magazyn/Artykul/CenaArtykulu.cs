/*
 * Defines the CENA_ARTYKULU import table, which joins an article from Artykul.CSV to a price
 * definition from Cena.CSV through ID_ARTYKULU and ID_CENY, adding currency, conversion rate, net
 * and gross amounts.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Magazyn.Artykul
{
    public class CenaArtykulu : IFileTableDefinition
    {
        public string Name => "CENA_ARTYKULU";
        /// <summary>
        /// Every column here, UWAGI included, carries an asterisk-prefixed description.
        /// </summary>
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_CENA_ARTYKULU", "* Unikalny identyfikator Ceny Artykułu"),
            new CsvColumnType("ID_ARTYKULU", "* Unikalny identyfikator Artykułu (Artykul.CSV)"),
            new CsvColumnType("ID_CENY", "* Unikalny identyfikator Ceny (Cena.CSV)"),
            new CsvColumnType("SYM_WAL", "*"),
            new CsvColumnType("PRZELICZNIK_WAL", "*"),
            new CsvColumnType("OBL_WG_CEN_ZAK", "*"),
            new CsvColumnType("CENA_NETTO", "*"),
            new CsvColumnType("CENA_BRUTTO", "*"),
            new CsvColumnType("AKT_CEN_PRZY_DOSTAWIE", "*"),
            new CsvColumnType("UWAGI", "*"),
        ];
    }
}
