/*
 * Describes the URZEDY CSV table of offices, whose TYP_URZEDU takes 'US' or 'ZUS'. Firma refers to
 * these rows through ID_ZUS and ID_US, and AdresyFirmy through ID_URZEDU_SKARBOWEGO. Three
 * columns, ID_RACHUNKU, ID_RACHUNKU_PD and ID_RACHUNKU_VAT, point into RachunekUrzedu.csv.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Urzedy;

public class Urzedy : IFileTableDefinition {
    public string Name => "URZEDY";
    /// <summary>
    /// Only the first three columns have descriptions beginning with '*'. The three account columns
    /// take their identifiers from RachunekUrzedu.csv.
    /// </summary>
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_URZEDU", "* Unikalny Identyfikator Urzędu"),
        new CsvColumnType("NAZWA", "*"),
        new CsvColumnType("TYP_URZEDU", "* Przyjmuje wartości: 'US', 'ZUS'"),
        new CsvColumnType("ID_RACHUNKU", "Unikalny Identyfikator Rachunku (RachunekUrzedu.csv)"), 
        new CsvColumnType("ID_RACHUNKU_PD", "Unikalny Identyfikator Rachunku PD (RachunekUrzedu.csv)"), 
        new CsvColumnType("ID_RACHUNKU_VAT", "Unikalny Identyfikator Rachunku VAT (RachunekUrzedu.csv)"),
        new CsvColumnType("KOD_POCZTOWY", "Format ##-###"), 
        new CsvColumnType("MIEJSCOWOSC"), 
        new CsvColumnType("ULICA_LOKAL"), 
        new CsvColumnType("TELEFON"), 
        new CsvColumnType("E_MAIL"),
        new CsvColumnType("BANK_NAZWA"),
        new CsvColumnType("BANK_KONTO"), 
        new CsvColumnType("KONTO_WN"), 
        new CsvColumnType("KONTO_MA"), 
        new CsvColumnType("KOD_US")
    ];
}
