/*
 * Describes KATEGORIA_ARTYKULU, an article category that belongs to one warehouse through
 * ID_MAGAZYNU. Its sales VAT code and purchase VAT code accept the same set of listed values. Two
 * index masks, catalogue and trade, are each unique within the category. DOMYSLNA and
 * DOMYSLNY_KOD_JPK are declared without any description.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Magazyn.Kategoria;

public class KategoriaArtykulu : IFileTableDefinition
{
    public string Name => "KATEGORIA_ARTYKULU";

    public List<FileColumnType> Columns { get; } =
    [
        new CsvColumnType("ID_KATEGORII", "* Unikalny identyfikator Kategorii"),
        new CsvColumnType("ID_MAGAZYNU", "* Unikalny identyfikator Magazynu (Magazyn.CSV)"),
        new CsvColumnType("KOD_VAT", "* Przyjmuje wartości: 23, 22, 8, 7, 6, 5, 4, 3, --, 0, NP, ZW"),
        new CsvColumnType("KOD_VAT_ZAK", "* Przyjmuje wartości: 23, 22, 8, 7, 6, 5, 4, 3, --, 0, NP, ZW"),    
        new CsvColumnType("NAZWA", "*"),
        new CsvColumnType("MASKA_I_KATALOG", "* Unikalna maska w kategorii (handlowa i katalogowa mogą być takie same), np. MAZ######"),
        new CsvColumnType("MASKA_I_HANDL", "* Unikalna maska w kategorii (handlowa i katalogowa mogą być takie same), np. MAZ######"),
        new CsvColumnType("DOMYSLNA"),
        new CsvColumnType("DOMYSLNY_KOD_JPK"),
    ];
}
