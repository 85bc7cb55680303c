/*
 * Describes REM_ARTYKUL, a set of 18 columns for one stock position of a warehouse document,
 * identified by ID_POZYCJI within ID_DOK_MAGAZYNOWEGO. Besides pointing to the article, warehouse
 * and category by ID, each row repeats the article's name and both indexes from Artykul.CSV.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Stan;

public class RemArtykul : IFileTableDefinition
{
    public string Name => "REM_ARTYKUL";

    /// <summary>
    /// RODZAJ accepts exactly five listed kinds. Purchase prices come as both net and gross values.
    /// JEDNOSTKA and PRZELICZNIK refer to Jednostka.CSV, and STAN_PO holds the quantity for the
    /// position. NR_DOSTAWY's description is an asterisk followed by trailing spaces.
    /// </summary>
    public List<FileColumnType> Columns { get; } =
    [
        new CsvColumnType("ID_POZYCJI", "* Unikalny identyfikator pozycji"),
        new CsvColumnType("ID_DOK_MAGAZYNOWEGO", "* Unikalny identyfikator dokumentu magazynowego"),
        new CsvColumnType("ID_ARTYKULU", "* Unikalny identyfikator artykułu (Artykul.CSV)"),
        new CsvColumnType("ID_MAGAZYNU", "* Unikalny identyfikator magazynu (Magazyn.CSV)"),
        new CsvColumnType("ID_KATEGORII", "* Unikalny identyfikator kategorii (Kategoria_Artykulu.CSV)"),
        new CsvColumnType("VAT_ZAKUPU", "*"),
        new CsvColumnType("NAZWA", "* Nazwa Artkulu (Artykul.CSV)"),
        new CsvColumnType("INDEKS_KATALOGOWY", "* Indeks katalogowy artykułu (Artykul.CSV)"),
        new CsvColumnType("INDEKS_HANDLOWY", "* Indeks handlowy artykułu (Artykul.CSV)"),
        new CsvColumnType("RODZAJ", "* Przyjmuje wartości: 'Towar', 'Produkt', 'Opakowanie', 'Materiał', 'Zestaw'"),
        new CsvColumnType("CENA_ZAKUPU_NETTO", "*"),
        new CsvColumnType("CENA_ZAKUPU_BRUTTO", "*"),
        new CsvColumnType("STAN_PO", "*"),
        new CsvColumnType("JEDNOSTKA", "* (Jednostka.CSV)"),
        new CsvColumnType("PRZELICZNIK", "* Przelicznik jednostki (Jednostka.CSV)"),
        new CsvColumnType("NR_SERII", "*"),
        new CsvColumnType("DATA_WAZNOSCI", "*"),
        new CsvColumnType("NR_DOSTAWY", "*  "),
    ];
}
