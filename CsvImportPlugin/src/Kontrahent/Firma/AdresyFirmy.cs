/*
 * Describes the ADRESY_FIRMY CSV table for import as a table name plus an ordered list of column
 * definitions, each with a header and an optional description. Rows link to their company in
 * Firma.csv through ID_FIRMY, and to an office in Urzedy.csv through ID_URZEDU_SKARBOWEGO.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Firma;

public class AdresyFirmy : IFileTableDefinition {
    public string Name => "ADRESY_FIRMY";
    /// <summary>
    /// The first eight descriptions begin with '*'. The description of TYP_ADRESU lists its
    /// accepted letters: 'S', 'D' and 'K'.
    /// </summary>
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_ADRESY_FIRMY", "* Unikalny Identyfikator Adresu Firmy"),
        new CsvColumnType("ID_FIRMY", "* Unikalny Identyfikator Firmy (Firma.csv)"),
        new CsvColumnType("SYM_KRAJU", "*"), 
        new CsvColumnType("KRAJ", "*"), 
        new CsvColumnType("MIEJSCOWOSC", "*"), 
        new CsvColumnType("KOD_POCZTOWY", "* Format ##-###"),
        new CsvColumnType("WOJEWODZTWO", "*"), 
        new CsvColumnType("POWIAT", "*"), 
        new CsvColumnType("GMINA"), 
        new CsvColumnType("POCZTA"), 
        new CsvColumnType("ULICA"), 
        new CsvColumnType("NR_DOMU"), 
        new CsvColumnType("NR_LOKALU"),
        new CsvColumnType("TELEFON"), 
        new CsvColumnType("FAKS"),
        new CsvColumnType("E_MAIL"), 
        new CsvColumnType("SKRYTKA"), 
        new CsvColumnType("AKTYWNY"),
        new CsvColumnType("TYP_ADRESU", "Przyjmuje wartości: 'S', 'D', 'K'"),
        new CsvColumnType("ID_URZEDU_SKARBOWEGO", "Unikalny Identyfikator Urzędu (Urzedy.csv)"), 
        new CsvColumnType("TELEX")
    ];

}
