/*
 * Describes KATEGORIA_ARTYKULU_TREE, a category hierarchy tied to a company and a warehouse. Each
 * row's position comes from KOD_TREE and POZIOM.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Magazyn.Kategoria;

public class KategoriaArtykuluTree : IFileTableDefinition
{
    public string Name => "KATEGORIA_ARTYKULU_TREE";

    /// <summary>
    /// KOD_TREE grows by three characters per level. For example, 001002003 has nine characters,
    /// which makes three segments, 001, 002 and 003, from the top of the path down.
    /// </summary>
    public List<FileColumnType> Columns { get; } =
    [
        new CsvColumnType("ID_KATEGORII_TREE", "* Unikalny identyfikator Kategorii Tree"),
        new CsvColumnType("ID_FIRMY", "* Unikalny identyfikator Firmy (Firma.CSV)"),
        new CsvColumnType("ID_MAGAZYNU", "* Unikalny identyfikator Magazynu (Magazyn.CSV)"),
        new CsvColumnType("NAZWA", "*"),
        new CsvColumnType("KOD_TREE", "* Hierarchiczny kod budowany rekurencyjnie, np. 001, 001002, 001002003 — każde 3 znaki to jeden poziom drzewa"),
        new CsvColumnType("POZIOM", "* Numer poziomu w drzewie kategorii, zaczyna się od 0 (korzeń)"),
    ];
}
