/*
 * Describes ROZRACHUNEK, a settlement record of 32 columns. It ties an open amount to a company, a
 * warehouse and a party card. TYP_KARTOTEKI says which kind of party the row concerns: 'k' for
 * contractor, 'p' for employee or 'u' for office. Amounts come in pairs, one in PLN and one in the
 * currency named by SYM_WALUTY.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Rozrachunek;

public class Rozrachunek : IFileTableDefinition
{
    public string Name => "ROZRACHUNEK";

    /// <summary>
    /// Several columns take coded values: STRONA is 'WN' or 'MA', RODZAJ is 'N' or 'Z', and
    /// KIERUNEK_ZAPLATY is '1' or '-1'. ID_RACHUNKU may refer to an account in any of the four
    /// account files named in its description. The split-payment group starts with PP, which
    /// carries the asterisk description. PP_NIP through PP_KW_VAT_R, together with OPIS and UWAGI,
    /// are declared by name alone.
    /// </summary>
    public List<FileColumnType> Columns { get; } =
    [
        new CsvColumnType("ID_ROZRACHUNKU", "* Unikalny identyfikator Rozrachunku"),
        new CsvColumnType("ID_FIRMY", "* Unikalny identyfikator Firmy (Firma.CSV)"),
        new CsvColumnType("ID_MAGAZYNU", "* Unikalny identyfikator Magazynu (Magazyn.CSV)"),
        new CsvColumnType("ID_KONTRAHENTA", "* Unikalny identyfikator Kontrahenta (Kontrahent.CSV)"),
        new CsvColumnType("ID_PRACOWNIKA", "* Unikalny identyfikator Pracownika (Pracownik.CSV)"),    
        new CsvColumnType("TYP_KARTOTEKI", "* Przyjmuje wartości: 'k' - kontrahent, 'p' - pracownik, 'u' - urząd"),
        new CsvColumnType("KWOTA", "* Pozostała kwota do zapłaty w PLN"),
        new CsvColumnType("KWOTA_W", "* Pozostała kwota do zapłaty w walucie"),   
        new CsvColumnType("POZOSTALO", "* Pozostała kwota do zapłaty w PLN"),
        new CsvColumnType("POZOSTALO_W", "* Pozostała kwota do zapłaty w walucie"),   
        new CsvColumnType("SYM_WALUTY", "*"),
        new CsvColumnType("STRONA", "* Przyjmuje wartości: 'WN' , 'MA'"),    
        new CsvColumnType("SYMBOL", "* Numer pełny lub numer obcy"),    
        new CsvColumnType("NR_DOK", "* Numer pełny lub numer obcy"),    
        new CsvColumnType("DATA_DOK", "*"),    
        new CsvColumnType("TERMIN_PLATNOSCI", "*"),    
        new CsvColumnType("RODZAJ", "* Przyjmuje wartości: 'N' - Należność, 'Z' - Zobowiązanie"),    
        new CsvColumnType("FORMA_PLATNOSCI", "* Forma płatności(Forma_Platnosci.CSV)"),    
        new CsvColumnType("CZY_PRZETERMINOWANY", "*"),    
        new CsvColumnType("CZY_PRZETERMINOWANY_K", "*"),    
        new CsvColumnType("CZY_KOREKTA", "*"),    
        new CsvColumnType("NAZWA_KONTA", "*"),    
        new CsvColumnType("KIERUNEK_ZAPLATY", "* Przyjmuje wartości: '1' , '-1' "),    
        new CsvColumnType("SUMA_ODSETEK", "*"),    
        new CsvColumnType("ID_RACHUNKU", "* Unikalny identyfikator rachunku(Rachunek_firmy.CSV, Rachunek_kontrahenta.CSV, Rachunek_urzedu.CSV, Rachunek_pracownika.CSV"),
        new CsvColumnType("PP", "* Czy podzielona płatność?"),    
        new CsvColumnType("PP_NIP"),    
        new CsvColumnType("PP_NR_FAKTURY"),    
        new CsvColumnType("PP_KW_VAT_K"),    
        new CsvColumnType("PP_KW_VAT_R"),    
        new CsvColumnType("OPIS"),    
        new CsvColumnType("UWAGI"),    
    ];
}
