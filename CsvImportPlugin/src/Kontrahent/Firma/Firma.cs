/*
 * Describes the FIRMA CSV table, the company record that the other Firma definitions point at
 * through ID_FIRMY. It also points outward: ID_ZUS and ID_US refer to Urzedy.csv, and ID_RACHUNKU
 * refers to RachunekFirmy.csv. Because that file's ID_FIRMY points back here, the two files refer
 * to each other.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Firma;

public class Firma : IFileTableDefinition {
    public string Name => "FIRMA";
    /// <summary>
    /// Only the first four descriptions begin with '*'. RODZAJ_PLATNIKA lists the texts it accepts,
    /// and one of them is the empty text.
    /// </summary>
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_FIRMY", "* Unikalny Identyfikator Firmy"),
        new CsvColumnType("NAZWA", "*"),
        new CsvColumnType("NAZWA_PELNA", "*"), 
        new CsvColumnType("NIP", "*"),
        new CsvColumnType("PLATNIK_VAT"),
        new CsvColumnType("MP", "Mały Podatnik"), 
        new CsvColumnType("NKP"), 
        new CsvColumnType("EKD"),
        new CsvColumnType("RODZAJ_PLATNIKA", "Przyjmuje wartość: 'Płatnik nie będący osobą fizyczną', 'Osoba fizyczna', ''"), 
        new CsvColumnType("REGON"),
        new CsvColumnType("DATA_ROZP_DZIAL"), 
        new CsvColumnType("AKTYWNA"),
        new CsvColumnType("KWARTALNY_VAT"), 
        new CsvColumnType("PKD"), 
        new CsvColumnType("METODA_KASOWA"), 
        new CsvColumnType("NR_BDO"), 
        new CsvColumnType("NR_EORI"), 
        new CsvColumnType("ID_ZUS", "Unikalny Identyfikator Urzędu (Urzedy.csv)"),
        new CsvColumnType("ID_US", "Unikalny Identyfikator Urzędu (Urzedy.csv)"),
        new CsvColumnType("ID_RACHUNKU", "Unikalny Identyfikator Rachunku (RachunekFirmy.csv)"),
        new CsvColumnType("ID_ADRESU_DOMYSLNEGO")
        ];
}
