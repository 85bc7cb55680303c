namespace SmallBusinessCyvatixImportPlugin.Definitions.Kontrahent.Firma;

using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

/// <summary>
///     Definicja pliku Firmy z informacjami o firmie – dane identyfikacyjne wykorzystywane w systemie. Dane z tego
///     pliku są przypisane do konkretnych funkcjonalności za pomocą ID_FIRMY (klucz główny dla Firmy)
/// </summary>
public class Firma : IFileTableDefinition
{
    /// <inheritdoc />
    public string Name
    {
        get
        {
            return "FIRMA";
        }
    }

    /// <inheritdoc />
    public string Root
    {
        get
        {
            return "Kontrahent";
        }
    }

    /// <summary>
    ///     Kolumny w pliku CSV.
    /// </summary>
    public List<FileColumnType> Columns
    {
        get;
    } =
    [
        new CsvColumnType("ID_FIRMY", "* Unikalny Identyfikator Firmy"),
        new CsvColumnType("NAZWA", "*"),
        new CsvColumnType("NAZWA_PELNA", "*"),
        new CsvColumnType("NIP", "*"),
        new CsvColumnType("PLATNIK_VAT", null),
        new CsvColumnType("MP", "Mały Podatnik"),
        new CsvColumnType("NKP", null),
        new CsvColumnType("EKD", null),
        new CsvColumnType("RODZAJ_PLATNIKA",
            "Przyjmuje wartość: 'Płatnik nie będący osobą fizyczną', 'Osoba fizyczna', ''"),
        new CsvColumnType("REGON", null),
        new CsvColumnType("DATA_ROZP_DZIAL", null),
        new CsvColumnType("AKTYWNA", null),
        new CsvColumnType("KWARTALNY_VAT", null),
        new CsvColumnType("PKD", null),
        new CsvColumnType("METODA_KASOWA", null),
        new CsvColumnType("NR_BDO", null),
        new CsvColumnType("NR_EORI", null),
        new CsvColumnType("ID_ZUS", "Unikalny Identyfikator Urzędu (Urzedy.csv)"),
        new CsvColumnType("ID_US", "Unikalny Identyfikator Urzędu (Urzedy.csv)"),
        new CsvColumnType("ID_RACHUNKU", "Unikalny Identyfikator Rachunku (RachunekFirmy.csv)"),
        new CsvColumnType("ID_ADRESU_DOMYSLNEGO", null)
    ];
}
