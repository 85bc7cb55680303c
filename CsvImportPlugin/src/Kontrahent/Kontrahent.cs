/*
 * Describes the KONTRAHENT CSV table, the largest definition here, as a name plus an ordered list
 * of column definitions. Rows reference a company in Firma.csv, plus a group file, an account file
 * and a classification file. Through ID_PLATNIKA, a row can also reference another row of this
 * same table. MiejsceDostawy and RachunekKontrahenta point back here through ID_KONTRAHENTA.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent;

/// <summary>
/// Like the other definitions, this type carries no logic. Name is a constant text, and Columns is
/// built once per instance by a collection expression, so each instance owns its own list.
/// </summary>
public class Kontrahent : IFileTableDefinition{
    /// <summary>
    /// This is the table name for the definition. It differs from file names such as Kontrahent.csv
    /// that appear in the column descriptions.
    /// </summary>
    public string Name => "KONTRAHENT";
    /// <summary>
    /// The first seven columns have descriptions beginning with '*', and POLE10 carries the same
    /// description as ID_KONTRAHENTA. KOD_POCZTOWY gives the ##-### pattern without '*'. The
    /// columns ending in _KOR repeat the address set, with no descriptions. Columns is get-only,
    /// but a caller can still change the list itself, and that change affects only this instance.
    /// </summary>
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_KONTRAHENTA", "* Unikalny Identyfikator Kontrahenta"),
        new CsvColumnType("POLE10", "* Unikalny Identyfikator Kontrahenta"), 
        new CsvColumnType("ID_FIRMY", "* Unikalny Identyfikator Firmy (Firma.csv)"), 
        new CsvColumnType("NAZWA", "*"),
        new CsvColumnType("NAZWA_PELNA", "*"), 
        new CsvColumnType("ODBIORCA", "*"), 
        new CsvColumnType("DOSTAWCA", "*"), 
        new CsvColumnType("VAT_CZYNNY"), 
        new CsvColumnType("ID_GRUPY", "Unikalny Identyfikator Grupy Kontrahenta (GrupaKontrahenta.csv)"), 
        new CsvColumnType("ID_RACHUNKU", "Unikalny Identyfikator Rachunku (RachunekKontrahenta.csv)"),
        new CsvColumnType("ID_KLASYFIKACJI", "Unikalny Identyfikator Klasyfikacji (KlasyfikacjaKontrahenta.csv)"),
        new CsvColumnType("SYM_KRAJU"), 
        new CsvColumnType("ID_PLATNIKA", "Unikalny Identyfikator Kontrahenta (Kontrahent.csv)"), 
        new CsvColumnType("WOJEWODZTWO"), 
        new CsvColumnType("NIP"), 
        new CsvColumnType("REGON"),
        new CsvColumnType("PLATNIK_VAT"), 
        new CsvColumnType("LIMIT_KUPIECKI"), 
        new CsvColumnType("FORMA_PLATNOSCI"), 
        new CsvColumnType("TERMIN_NALEZNOSCI"), 
        new CsvColumnType("TERMIN_ZOBOWIAZAN"), 
        new CsvColumnType("PRIORYTET"), 
        new CsvColumnType("KOD_KRESKOWY"), 
        new CsvColumnType("UWAGI"), 
        new CsvColumnType("KOD_POCZTOWY", "Format ##-###"),
        new CsvColumnType("MIEJSCOWOSC"), 
        new CsvColumnType("ULICA_LOKAL"), 
        new CsvColumnType("POWIAT"), 
        new CsvColumnType("ADRES_WWW"), 
        new CsvColumnType("NIPL"), 
        new CsvColumnType("DOMYSLNY_RABAT"), 
        new CsvColumnType("ADRES_EMAIL"),
        new CsvColumnType("KONTRAHENTUE"), 
        new CsvColumnType("SYM_KRAJU_KOR"), 
        new CsvColumnType("KOD_POCZTOWY_KOR"), 
        new CsvColumnType("MIEJSCOWOSC_KOR"), 
        new CsvColumnType("ULICA_LOKAL_KOR"), 
        new CsvColumnType("WOJEWODZTWO_KOR"), 
        new CsvColumnType("POWIAT_KOR"), 
        new CsvColumnType("PESEL"), 
        new CsvColumnType("DOKUMENT_DATA_WYDANIA"), 
        new CsvColumnType("DOKUMENT_TOZSAMOSCI_NAZWA"), 
        new CsvColumnType("DOKUMENT_TOZSAMOSCI_NUMER"), 
        new CsvColumnType("DOKUMENT_WYDANY_PRZEZ"), 
        new CsvColumnType("INCYDENTALNY"), 
        new CsvColumnType("ZABLOKOWANY"), 
        new CsvColumnType("AUTOFISKALIZACJA"), 
        new CsvColumnType("ZBIORCZE_PLATNOSCI"), 
        new CsvColumnType("LOJAL_PKT"), 
        new CsvColumnType("LOJAL_WARTOSC"), 
        new CsvColumnType("MP"), 
        new CsvColumnType("PRG_LOJAL"), 
        new CsvColumnType("PRG_LOJAL_KWOTA"), 
        new CsvColumnType("DNI_PO_TERMINIE"), 
        new CsvColumnType("PODLEGA_PROMOCJI"), 
        new CsvColumnType("WEWNETRZNY"), 
        new CsvColumnType("OPERATOR_PLATNOSCI"), 
        new CsvColumnType("ZGODA_NA_FAKTURY_ELEKTRONICZNE"), 
        new CsvColumnType("NR_AKCYZOWY"), 
        new CsvColumnType("AKCYZA_ZWOLNIONY"), 
        new CsvColumnType("DOM_SYM_WAL"), 
        new CsvColumnType("UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM"),
        new CsvColumnType("TELEFON_FIRMOWY"), 
        new CsvColumnType("DOSTEPNY_W_B2B"), 
        new CsvColumnType("KTORY_MAIL_DO_RAPORTOW"), 
        new CsvColumnType("ID_ALLEGRO"), 
        new CsvColumnType("LOGIN_ALLEGRO"), 
        new CsvColumnType("ID_KONTRAHENTA_JST"), 
        new CsvColumnType("PP_PREFEROWANA"), 
        new CsvColumnType("PLATNIK_CUKROWY"), 
        new CsvColumnType("NR_EORI"), 
        new CsvColumnType("GRUPA_VAT"), 
        new CsvColumnType("KOSZTOWY"), 
        new CsvColumnType("IDENTYFIKATOR_KSEF"), 
        new CsvColumnType("PRODUCENT"), 
        new CsvColumnType("IMPORTER")
    ];
}
