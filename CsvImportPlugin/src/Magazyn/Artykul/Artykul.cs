/*
 * Defines the ARTYKUL import table, the widest definition here. An article row is keyed by
 * ID_ARTYKULU and, per the column descriptions, references Magazyn.CSV, Kategoria_Artykulu.CSV,
 * Kategoria_Artykulu_Tree.CSV, Cena.CSV and, three times, Jednostka.CSV. The class holds only a
 * constant name and a list of CsvColumnType entries, and nothing here reads, validates or converts
 * values. Sibling tables such as ARTYKUL_OPIS, CENA_ARTYKULU, JEDNOSTKA and KOD_KRESKOWY point
 * back at this table through ID_ARTYKULU, while ARTYKUL_BLOB links through INDEKS_KATALOGOWY
 * instead.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Adding a column means appending one CsvColumnType entry to the list below, and the
    /// one-argument form passes only the column name.
    /// </summary>
    public class Artykul : IFileTableDefinition
    {
        /// <summary>
        /// Name is expression-bodied, so each read returns the same constant string and no field
        /// stores it.
        /// </summary>
        public string Name => "ARTYKUL";
        /// <summary>
        /// Columns is get-only but initialized once per instance, so every read on one object
        /// returns the same mutable List in declaration order. The first sixteen entries carry
        /// asterisk-prefixed descriptions, among them INDEKS_KATALOGOWY and INDEKS_HANDLOWY, both
        /// described as unique indexes, and RODZAJ, whose description lists the four values
        /// 'Materiał', 'Produkt', 'Towar' and 'Usługa'. ID_JEDNOSTKI, ID_JEDNOSTKI_ZAK and
        /// ID_JEDNOSTKI_SPRZ all refer to Jednostka.CSV, the JEDNOSTKA table, and JEST_ZDJECIE is
        /// the flag that the ARTYKUL_BLOB description asks to be set.
        /// </summary>
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_ARTYKULU", "* Unikalny Identyfikator Artykułu"),
            new CsvColumnType("POLE10", "* Unikalny Identyfikator Artykułu"),

            new CsvColumnType("ID_MAGAZYNU", "* Unikalny Identyfikator Magazynu(Magazyn.CSV)"),
            new CsvColumnType("ID_KATEGORII", "* Unikalny Identyfikator Kategorii(Kategoria_Artykulu.CSV)"),
            new CsvColumnType("ID_CENY_DOM", "* Unikalny Identyfikator Ceny Domyślnej(Cena.CSV)"),
            new CsvColumnType("ID_JEDNOSTKI", "* Unikalny Identyfikator Jednostki(Jednostka.CSV)"),
            new CsvColumnType("ID_JEDNOSTKI_ZAK", "* Unikalny Identyfikator Jednostki(Jednostka.CSV)"),
            new CsvColumnType("ID_JEDNOSTKI_SPRZ", "* Unikalny Identyfikator Jednostki(Jednostka.CSV)"),
            new CsvColumnType("VAT_ZAKUPU", "*"),
            new CsvColumnType("VAT_SPRZEDAZY", "*"),
            new CsvColumnType("NAZWA", "*"),
            new CsvColumnType("NAZWA_ORYG", "*"),
            new CsvColumnType("INDEKS_KATALOGOWY", "* Unikalny indeks katalogowy"),
            new CsvColumnType("INDEKS_HANDLOWY", "* Unikalny indeks handlowy"),
            new CsvColumnType("RODZAJ", "* Przyjmuje wartości: 'Materiał', 'Produkt', 'Towar', 'Usługa'"),
            new CsvColumnType("ID_KATEGORII_TREE", "* Unikalny identyfikator kategorii(Kategoria_Artykulu_Tree.CSV)"),
            new CsvColumnType("NAZWA2"),
            new CsvColumnType("PLU"),
            new CsvColumnType("SWWKU"),
            new CsvColumnType("PKWIU"),
            new CsvColumnType("KOD_KRESKOWY"),
            new CsvColumnType("STAN_MINIMALNY"),
            new CsvColumnType("STAN_MAKSYMALNY"),
            new CsvColumnType("CERTYFIKAT"),
            new CsvColumnType("DATA_CERTYFIKATU"),
            new CsvColumnType("NAZWA_CERTYFIKATU"),
            new CsvColumnType("CENA_ZAKUPU_BRUTTO"),
            new CsvColumnType("CENA_ZAKUPU_NETTO"),
            new CsvColumnType("OPIS"),
            new CsvColumnType("UWAGI"),
            new CsvColumnType("KRAJ_POCHODZENIA"),
            new CsvColumnType("WAGA"),
            new CsvColumnType("JED_WAGI"),
            new CsvColumnType("WYMIAR_W"),
            new CsvColumnType("WYMIAR_S"),
            new CsvColumnType("WYMIAR_G"),
            new CsvColumnType("JED_WYMIARU"),
            new CsvColumnType("C_ZAKUPU_NETTO_WAL"),
            new CsvColumnType("C_ZAKUPU_BRUTTO_WAL"),
            new CsvColumnType("SYM_WAL"),
            new CsvColumnType("PODLEGA_RABATOWANIU"),
            new CsvColumnType("KOD_CN"),
            new CsvColumnType("NAZWA_INTRASTAT"),
            new CsvColumnType("AKT_CEN_PRZY_DOSTAWIE"),
            new CsvColumnType("ID_OPAKOWANIA_REF"),
            new CsvColumnType("JEST_ZDJECIE"),
            new CsvColumnType("AKTYWNY_DLA_SYS_ZEW"),
            new CsvColumnType("MIN_NARZUT"),
            new CsvColumnType("WYMUSZAJ_DOSTAWY"),
            new CsvColumnType("PRG_LOJAL"),
            new CsvColumnType("PRG_ILOSC"),
            new CsvColumnType("MARZOWY"),
            new CsvColumnType("DOMYSLNY_VAT_ZA_GRANICA"),
            new CsvColumnType("DOSTEPNY_W_SKLEPIE_INTER"),
            new CsvColumnType("ZASADA_ZDEJMOWANIA_ZE_STANU"),
            new CsvColumnType("PROMOCJA_PROCENT"),
            new CsvColumnType("AKCYZA"),
            new CsvColumnType("AKCYZA_JM"),
            new CsvColumnType("AKCYZA_PRZELICZNIK"),
            new CsvColumnType("AKCYZA_STAWKA_ZA_JM"),
            new CsvColumnType("AKCYZA_PRZELICZNIK_JM_JA"),
            new CsvColumnType("ID_PRODUCENTA"),
            new CsvColumnType("PRODUCENT"),
            new CsvColumnType("ID_DOSTAWCY_PREFEROWANEGO"),
            new CsvColumnType("DOSTEPNY_W_AUKCJACH"),
            new CsvColumnType("NAZWA_CALA"),
            new CsvColumnType("INDEKS_PRODUCENTA"),
            new CsvColumnType("TYP_OPLATY"),
            new CsvColumnType("ROZCHODY_ROZBIJAJ_PO_DOSTAWACH"),
            new CsvColumnType("PODLEGA_PP"),
            new CsvColumnType("PC_AKTYWNY"),
            new CsvColumnType("PC_ILOSC_ML"),
            new CsvColumnType("PC_ILOSC_GR_NA100ML"),
            new CsvColumnType("PC_KWOTA_STALA"),
            new CsvColumnType("PC_KWOTA_ZMIENNA"),
            new CsvColumnType("PC_KOF_TAUR"),
            new CsvColumnType("PC_SOKI"),
            new CsvColumnType("PC_ROZTWOR_WE"),
            new CsvColumnType("ID_JEDNOSTKI_INTRASTAT"),
            new CsvColumnType("PODLEGA_FOR"),
            new CsvColumnType("KOD_KAUCJI"),
            new CsvColumnType("PODLEGA_KAUCJI")
        ];
    }
}
