/*
 * Describes CENA_KATEGORII, a table that pairs a price from CENA (by ID_CENY) with an article
 * category (by ID_KATEGORII). It adds a default markup and repeats the AKT_CEN_PRZY_DOSTAWIE flag
 * from CENA.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Magazyn.Cena;

public class CenaKategorii : IFileTableDefinition
{
    public string Name => "CENA_KATEGORII";

    public List<FileColumnType> Columns { get; } =
    [
        new CsvColumnType("ID_CENY", "* Unikalny identyfikator Ceny"),
        new CsvColumnType("ID_KATEGORII", "* Unikalny identyfikator Kategorii(Kategoria_Artykulu.CSV)"),
        new CsvColumnType("DOMYSLNY_NARZUT", "*"),
        new CsvColumnType("AKT_CEN_PRZY_DOSTAWIE", "*"),
    ];
}
