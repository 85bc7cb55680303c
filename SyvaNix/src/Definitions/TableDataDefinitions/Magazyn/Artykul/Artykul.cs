/*
 * Builds the definition used to copy stock articles into the target ARTYKUL table. The column list
 * and unique constraints give the target's shape, then the export order and dependencies are
 * applied, and then the export batch is attached. That batch runs in three stages. An MsSQL query
 * reads the target's highest article id. The SQLite export binds it as @0 to number copied rows
 * above that id and swaps foreign keys for the idExport values of already copied tables. MsSQL
 * updates then fill missing categories and assign catalogue and trade codes to target rows.
 */
using System.Collections.Generic;
using Shared.DataStructures;
using Shared.Enums;
using Shared.DataStructures.ExportQuery;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Artykul
{
    /// <summary>
    /// Export definition for stock articles. It covers the target table's columns and keys, the
    /// query that renumbers and remaps articles, and the follow-up steps that fill categories and
    /// assign codes.
    /// </summary>
    public class Artykul
    {
        /// <summary>
        /// Builds the table definition for ARTYKUL in the Magazyn group. position sets its place in
        /// the export order, and requiredTables lists the tables it depends on. Both are passed
        /// unchanged to ApplyPositionAndRequiredTables.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // The column list describes the target ARTYKUL table. Defaults are SQL expression
            // text, so "''" is an empty string literal, "'0'" is a character literal and "newid()"
            // produces a new GUID per row. The check constraints accept NULL, 0 or 1 for the two
            // flag columns. The unique constraints require INDEKS_KATALOGOWY to be unique within a
            // warehouse and SEMAFOR to be unique together with ID_ARTYKULU. Any change to
            // catalogue code assignment has to respect the first of these.
            var tableData = new TableData("ARTYKUL", "MAGAZYN", "Magazyn")
            {
                StructureColumns =
                {
                    new KeyValuePair<string, ColumnType>("ID_ARTYKULU", new ColumnType(ColumnDataType.Varchar, isPrimaryKey: true)),
                    new KeyValuePair<string, ColumnType>("ID_MAGAZYNU", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_KATEGORII", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_CENY_DOM", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_JEDNOSTKI", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_JEDNOSTKI_ZAK", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_JEDNOSTKI_SPRZ", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("VAT_ZAKUPU", new ColumnType(ColumnDataType.Char, 3, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("VAT_SPRZEDAZY", new ColumnType(ColumnDataType.Char, 3, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("NAZWA", new ColumnType(ColumnDataType.Varchar, 40, defaultValue: "''")),
                    new KeyValuePair<string, ColumnType>("NAZWA_ORYG", new ColumnType(ColumnDataType.Varchar, 200, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("NAZWA2", new ColumnType(ColumnDataType.Varchar, 190, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("STAN", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")), 
                    new KeyValuePair<string, ColumnType>("ILOSC_EDYTOWANA", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ZAMOWIONO", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("DO_REZERWACJI", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ZAREZERWOWANO", new ColumnType(ColumnDataType.Decimal, precision: 16, scale: 6, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("OD_DOSTAWCOW", new ColumnType(ColumnDataType.Decimal, precision: 16, scale: 6, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("DO_ODBIORCOW", new ColumnType(ColumnDataType.Decimal, precision: 16, scale: 6, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("INDEKS_KATALOGOWY", new ColumnType(ColumnDataType.Varchar, 20, defaultValue: "''")),
                    new KeyValuePair<string, ColumnType>("IND_KAT_TOWAR_ZAST", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("INDEKS_HANDLOWY", new ColumnType(ColumnDataType.Varchar, 20, defaultValue: "''")),
                    new KeyValuePair<string, ColumnType>("RODZAJ", new ColumnType(ColumnDataType.Varchar, 10, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("PLU", new ColumnType(ColumnDataType.Integer, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("SWWKU", new ColumnType(ColumnDataType.Varchar, 10, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("PKWIU", new ColumnType(ColumnDataType.Varchar, 14, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("KOD_KRESKOWY", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true, defaultValue: "''")),
                    new KeyValuePair<string, ColumnType>("STAN_MINIMALNY", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("STAN_MAKSYMALNY", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("CERTYFIKAT", new ColumnType(ColumnDataType.TinyInt, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("DATA_CERTYFIKATU", new ColumnType(ColumnDataType.Integer, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("NAZWA_CERTYFIKATU", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("LOKALIZACJA", new ColumnType(ColumnDataType.Varchar, 30, isNullable: true, defaultValue: "''")),
                    new KeyValuePair<string, ColumnType>("CENA_ZAKUPU_BRUTTO", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("CENA_ZAKUPU_NETTO", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("DATA_ZM_CZ", new ColumnType(ColumnDataType.Integer, isNullable: false, defaultValue: "36163")),
                    new KeyValuePair<string, ColumnType>("OPIS", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("OSTRZEZENIE", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("POKAZUJ_OSTRZEZENIE", new ColumnType(ColumnDataType.TinyInt, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("SEMAFOR", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("FLAGA_STANU", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ID_ARTYKULU_PROD", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("JEDNOSTKA_PROD", new ColumnType(ColumnDataType.Varchar, 10, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("PRZELICZNIK_PROD", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ILOSC_PROD", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("UWAGI", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("KRAJ_POCHODZENIA", new ColumnType(ColumnDataType.Varchar, 3, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("WAGA", new ColumnType(ColumnDataType.Decimal, precision: 20, scale: 3, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("JED_WAGI", new ColumnType(ColumnDataType.Varchar, 10, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("WYMIAR_W", new ColumnType(ColumnDataType.Decimal, precision: 20, scale: 3, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("WYMIAR_S", new ColumnType(ColumnDataType.Decimal, precision: 20, scale: 3, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("WYMIAR_G", new ColumnType(ColumnDataType.Decimal, precision: 20, scale: 3, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("JED_WYMIARU", new ColumnType(ColumnDataType.Varchar, 10, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("WYROZNIK", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true, defaultValue: "''")),
                    new KeyValuePair<string, ColumnType>("C_ZAKUPU_NETTO_WAL", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("C_ZAKUPU_BRUTTO_WAL", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("SYM_WAL", new ColumnType(ColumnDataType.Varchar, 3, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("POLE1", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("POLE2", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("POLE3", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("POLE4", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("POLE5", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("POLE6", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("POLE7", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("POLE8", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("POLE9", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("POLE10", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("GUID_ARTYKUL", new ColumnType(ColumnDataType.UniqueIdentifier, isNullable: true, defaultValue: "newid()")),
                    new KeyValuePair<string, ColumnType>("PODLEGA_RABATOWANIU", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "1")),
                    new KeyValuePair<string, ColumnType>("KOD_CN", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("NAZWA_INTRASTAT", new ColumnType(ColumnDataType.Varchar, 250, isNullable: true, defaultValue: "''")),
                    new KeyValuePair<string, ColumnType>("ID_JEDNOSTKI_REF", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_JEDNOSTKI_INTRASTAT", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("PROMOCJA_OD", new ColumnType(ColumnDataType.Integer, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("PROMOCJA_DO", new ColumnType(ColumnDataType.Integer, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("CENA_PROMOCJI_N", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("CENA_PROMOCJI_B", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("PROMOCJA_PROCENT", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("PROMOCJA_RABAT", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ZABLOKOWANY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("WYLACZ_CENY_IND", new ColumnType(ColumnDataType.Char, 10, isNullable: true, defaultValue: "'0'", checkConstraint: "([WYLACZ_CENY_IND] IS NULL OR [WYLACZ_CENY_IND]='1' OR [WYLACZ_CENY_IND]='0')")),
                    new KeyValuePair<string, ColumnType>("AKT_CEN_PRZY_DOSTAWIE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "1", checkConstraint: "([AKT_CEN_PRZY_DOSTAWIE] IS NULL OR [AKT_CEN_PRZY_DOSTAWIE]=1 OR [AKT_CEN_PRZY_DOSTAWIE]=0)")),
                    new KeyValuePair<string, ColumnType>("PRODUCENT", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_OPAKOWANIA_REF", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("CENA_N_KGO", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("CENA_B_KGO", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("TYP_OPLATY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("JEST_ZDJECIE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("AKTYWNY_DLA_SYS_ZEW", new ColumnType(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("MIN_NARZUT", new ColumnType(ColumnDataType.Decimal, precision: 10, scale: 2, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("WYMUSZAJ_DOSTAWY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ID_FPROM", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("MARZOWY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("DOMYSLNY_VAT_ZA_GRANICA", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("DOSTEPNY_W_SKLEPIE_INTER", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ZASADA_ZDEJMOWANIA_ZE_STANU", new ColumnType(ColumnDataType.Varchar, 10, isNullable: true, defaultValue: "''")),
                    new KeyValuePair<string, ColumnType>("ROZCHODY_ROZBIJAJ_PO_DOSTAWACH", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ID_ETYKIETY", new ColumnType(ColumnDataType.Varchar, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("AKCYZA", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("AKCYZA_JM", new ColumnType(ColumnDataType.Varchar, 10, isNullable: true, defaultValue: "''")),
                    new KeyValuePair<string, ColumnType>("AKCYZA_PRZELICZNIK", new ColumnType(ColumnDataType.Decimal, precision: 14, scale: 6, isNullable: true, defaultValue: "1")),
                    new KeyValuePair<string, ColumnType>("AKCYZA_STAWKA_ZA_JM", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ODWROTNY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ID_PRODUCENTA", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_DOSTAWCY_PREFEROWANEGO", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("DOSTEPNY_W_AUKCJACH", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("NAZWA_CALA", new ColumnType(ColumnDataType.Varchar, 230, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("INDEKS_PRODUCENTA", new ColumnType(ColumnDataType.Varchar, 230, isNullable: false, defaultValue: "''")),
                    new KeyValuePair<string, ColumnType>("PODLEGA_PP", new ColumnType(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("RODZAJ_TRANSAKCJI_HANDLOWEJ", new ColumnType(ColumnDataType.Varchar, 255, isNullable: true, defaultValue: "''")),
                    new KeyValuePair<string, ColumnType>("PC_AKTYWNY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("PC_ILOSC_ML", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("PC_ILOSC_GR_NA100ML", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("PC_KWOTA_STALA", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("PC_KWOTA_ZMIENNA", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("PC_KOF_TAUR", new ColumnType(ColumnDataType.TinyInt, isNullable: true , defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("PC_SOKI", new ColumnType(ColumnDataType.TinyInt, isNullable: true , defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("PC_ROZTWOR_WE", new ColumnType(ColumnDataType.TinyInt, isNullable: true , defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("PODLEGA_FOR", new ColumnType(ColumnDataType.TinyInt, isNullable: true , defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ID_IMPORTERA_GPSR", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ID_ODPOWIEDZIALNEGO_GPSR", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("ID_KATEGORII_TREE", new ColumnType(ColumnDataType.Varchar, isNullable: true )),
                    new KeyValuePair<string, ColumnType>("PRG_LOJAL", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("PRG_ILOSC", new ColumnType(ColumnDataType.Decimal, precision: 16, scale: 2, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("AKCYZA_PRZELICZNIK_JM_JA", new ColumnType(ColumnDataType.Decimal, precision: 14, scale: 6, isNullable: true, defaultValue: "1")),
                    new KeyValuePair<string, ColumnType>("KOD_KAUCJI", new ColumnType(ColumnDataType.Varchar, 10, isNullable: true, defaultValue: "0")),
                    new KeyValuePair<string, ColumnType>("PODLEGA_KAUCJI", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0"))
                },

                UniqueConstraints =
                {
                    new List<string> { "SEMAFOR", "ID_ARTYKULU" },
                    new List<string> { "ID_MAGAZYNU", "INDEKS_KATALOGOWY" }
                }
            };
            // Position and required tables are applied before the export batch is attached. The
            // export query reads idExport from MAGAZYN, CENA, KONTRAHENT, KATEGORIA_ARTYKULU and
            // KATEGORIA_ARTYKULU_TREE, so those tables must already hold their values when this
            // query runs.
            tableData.ApplyPositionAndRequiredTables(position, requiredTables);
            // Each source article gets @0 plus its rank by source ID_ARTYKULU, and
            // ID_ARTYKULU_PROD gets the same value. With a target maximum of 500, three articles
            // become 501, 502 and 503. Inner joins drop articles whose warehouse, or home price in
            // the same firm, has no match. Left joins leave producer, supplier and categories
            // NULL. The post-export steps give NULL categories the warehouse's lowest-id default
            // category and its lowest-id tree category. For each article with a category and an
            // integer catalogue code, they call JL_NadajIndeksKatalogowy with the category masks
            // and write its results over codes that are still integers.
            tableData.ExportQueryBatch = new ExportQueryBatch{
                PreExportSqlQueries = new List<ExportQueryCommand>
                {
                    new ExportQueryCommand(
                        source: ExportQuerySource.MsSQL,
                        query: @"SELECT ISNULL(MAX(ID_ARTYKULU), 0) AS MaxIdArtykulu FROM ARTYKUL;"
                    )
                },
                SqlExport = new ExportQueryCommand(
                source: ExportQuerySource.SQLite,
                query: @"SELECT
                @0 + ROW_NUMBER() OVER (ORDER BY ARTYKUL.ID_ARTYKULU) AS ID_ARTYKULU,
                MAGAZYN.idExport AS ID_MAGAZYNU,
                KATEGORIA_ARTYKULU.idExport AS ID_KATEGORII,
                CENA.idExport AS ID_CENY_DOM,
                ARTYKUL.ID_JEDNOSTKI,
                ARTYKUL.ID_JEDNOSTKI_ZAK,
                ARTYKUL.ID_JEDNOSTKI_SPRZ,
                ARTYKUL.VAT_ZAKUPU,
                ARTYKUL.VAT_SPRZEDAZY,
                ARTYKUL.NAZWA,
                ARTYKUL.NAZWA_ORYG,
                ARTYKUL.NAZWA2,
                ARTYKUL.STAN,
                ARTYKUL.ILOSC_EDYTOWANA,
                ARTYKUL.ZAMOWIONO,
                ARTYKUL.DO_REZERWACJI,
                ARTYKUL.ZAREZERWOWANO,
                ARTYKUL.OD_DOSTAWCOW,
                ARTYKUL.DO_ODBIORCOW,
                ARTYKUL.INDEKS_KATALOGOWY,
                ARTYKUL.IND_KAT_TOWAR_ZAST,
                ARTYKUL.INDEKS_HANDLOWY,
                ARTYKUL.RODZAJ,
                ARTYKUL.PLU,
                ARTYKUL.SWWKU,
                ARTYKUL.PKWIU,
                ARTYKUL.KOD_KRESKOWY,
                ARTYKUL.STAN_MINIMALNY,
                ARTYKUL.STAN_MAKSYMALNY,
                ARTYKUL.CERTYFIKAT,
                ARTYKUL.DATA_CERTYFIKATU,
                ARTYKUL.NAZWA_CERTYFIKATU,
                ARTYKUL.LOKALIZACJA,
                ARTYKUL.CENA_ZAKUPU_BRUTTO,
                ARTYKUL.CENA_ZAKUPU_NETTO,
                ARTYKUL.DATA_ZM_CZ,
                ARTYKUL.OPIS,
                ARTYKUL.OSTRZEZENIE,
                ARTYKUL.POKAZUJ_OSTRZEZENIE,
                ARTYKUL.SEMAFOR,
                ARTYKUL.FLAGA_STANU,
                @0 + ROW_NUMBER() OVER (ORDER BY ARTYKUL.ID_ARTYKULU) AS ID_ARTYKULU_PROD,
                ARTYKUL.JEDNOSTKA_PROD,
                ARTYKUL.PRZELICZNIK_PROD,
                ARTYKUL.ILOSC_PROD,
                ARTYKUL.UWAGI,
                ARTYKUL.KRAJ_POCHODZENIA,
                ARTYKUL.WAGA,
                ARTYKUL.JED_WAGI,
                ARTYKUL.WYMIAR_W,
                ARTYKUL.WYMIAR_S,
                ARTYKUL.WYMIAR_G,
                ARTYKUL.JED_WYMIARU,
                ARTYKUL.WYROZNIK,
                ARTYKUL.C_ZAKUPU_NETTO_WAL,
                ARTYKUL.C_ZAKUPU_BRUTTO_WAL,
                ARTYKUL.SYM_WAL,
                ARTYKUL.POLE1,
                ARTYKUL.POLE2,
                ARTYKUL.POLE3,
                ARTYKUL.POLE4,
                ARTYKUL.POLE5,
                ARTYKUL.POLE6,
                ARTYKUL.POLE7,
                ARTYKUL.POLE8,
                ARTYKUL.POLE9,
                ARTYKUL.POLE10,
                ARTYKUL.GUID_ARTYKUL,
                ARTYKUL.PODLEGA_RABATOWANIU,
                ARTYKUL.KOD_CN,
                ARTYKUL.NAZWA_INTRASTAT,
                ARTYKUL.ID_JEDNOSTKI_REF,
                ARTYKUL.ID_JEDNOSTKI_INTRASTAT,
                ARTYKUL.PROMOCJA_OD,
                ARTYKUL.PROMOCJA_DO,
                ARTYKUL.CENA_PROMOCJI_N,
                ARTYKUL.CENA_PROMOCJI_B,
                ARTYKUL.PROMOCJA_PROCENT,
                ARTYKUL.PROMOCJA_RABAT,
                ARTYKUL.ZABLOKOWANY,
                ARTYKUL.WYLACZ_CENY_IND,
                ARTYKUL.AKT_CEN_PRZY_DOSTAWIE,
                ARTYKUL.PRODUCENT,
                ARTYKUL.ID_OPAKOWANIA_REF,
                ARTYKUL.CENA_N_KGO,
                ARTYKUL.CENA_B_KGO,
                ARTYKUL.TYP_OPLATY,
                ARTYKUL.JEST_ZDJECIE,
                ARTYKUL.AKTYWNY_DLA_SYS_ZEW,
                ARTYKUL.MIN_NARZUT,
                ARTYKUL.WYMUSZAJ_DOSTAWY,
                ARTYKUL.ID_FPROM,
                ARTYKUL.MARZOWY,
                ARTYKUL.DOMYSLNY_VAT_ZA_GRANICA,
                ARTYKUL.DOSTEPNY_W_SKLEPIE_INTER,
                ARTYKUL.ZASADA_ZDEJMOWANIA_ZE_STANU,
                ARTYKUL.ROZCHODY_ROZBIJAJ_PO_DOSTAWACH,
                ARTYKUL.ID_ETYKIETY,
                ARTYKUL.AKCYZA,
                ARTYKUL.AKCYZA_JM,
                ARTYKUL.AKCYZA_PRZELICZNIK,
                ARTYKUL.AKCYZA_STAWKA_ZA_JM,
                ARTYKUL.ODWROTNY,
                p.idExport AS ID_PRODUCENTA,
                d.idExport AS ID_DOSTAWCY_PREFEROWANEGO,
                ARTYKUL.DOSTEPNY_W_AUKCJACH,
                ARTYKUL.NAZWA_CALA,
                ARTYKUL.INDEKS_PRODUCENTA,
                ARTYKUL.PODLEGA_PP,
                ARTYKUL.RODZAJ_TRANSAKCJI_HANDLOWEJ,
                ARTYKUL.PC_AKTYWNY,
                ARTYKUL.PC_ILOSC_ML,
                ARTYKUL.PC_ILOSC_GR_NA100ML,
                ARTYKUL.PC_KWOTA_STALA,
                ARTYKUL.PC_KWOTA_ZMIENNA,
                ARTYKUL.PC_KOF_TAUR,
                ARTYKUL.PC_SOKI,
                ARTYKUL.PC_ROZTWOR_WE,
                ARTYKUL.PODLEGA_FOR,
                ARTYKUL.ID_IMPORTERA_GPSR,
                ARTYKUL.ID_ODPOWIEDZIALNEGO_GPSR,
                KATEGORIA_ARTYKULU_TREE.idExport AS ID_KATEGORII_TREE,
                ARTYKUL.PRG_LOJAL,
                ARTYKUL.PRG_ILOSC,
                ARTYKUL.AKCYZA_PRZELICZNIK_JM_JA,
                ARTYKUL.KOD_KAUCJI,
                ARTYKUL.PODLEGA_KAUCJI
            FROM ARTYKUL
            JOIN MAGAZYN ON MAGAZYN.ID_MAGAZYNU = ARTYKUL.ID_MAGAZYNU
            JOIN CENA ON CENA.ID_CENY = ARTYKUL.ID_CENY_DOM AND CENA.ID_FIRMY = MAGAZYN.ID_FIRMY
            LEFT JOIN KONTRAHENT p ON p.ID_KONTRAHENTA = ARTYKUL.ID_PRODUCENTA AND p.ID_FIRMY = MAGAZYN.ID_FIRMY
            LEFT JOIN KONTRAHENT d ON d.ID_KONTRAHENTA = ARTYKUL.ID_DOSTAWCY_PREFEROWANEGO AND d.ID_FIRMY = MAGAZYN.ID_FIRMY
            LEFT JOIN KATEGORIA_ARTYKULU ON KATEGORIA_ARTYKULU.ID_KATEGORII = ARTYKUL.ID_KATEGORII AND KATEGORIA_ARTYKULU.ID_MAGAZYNU = MAGAZYN.ID_MAGAZYNU
            LEFT JOIN KATEGORIA_ARTYKULU_TREE ON KATEGORIA_ARTYKULU_TREE.ID_KATEGORII_TREE = ARTYKUL.ID_KATEGORII_TREE AND KATEGORIA_ARTYKULU_TREE.ID_MAGAZYNU = MAGAZYN.ID_MAGAZYNU AND KATEGORIA_ARTYKULU_TREE.ID_FIRMY = MAGAZYN.ID_FIRMY",
                parameters: "[0]['MaxIdArtykulu']"),
                PostExportSqlQueries = new List<ExportQueryCommand>
                {
                    new ExportQueryCommand(
                        source: ExportQuerySource.MsSQL,
                        query: @"
                  UPDATE ARTYKUL
                    SET ID_KATEGORII = 
                    (
                        SELECT TOP 1 KATEGORIA_ARTYKULU.ID_KATEGORII
                        FROM KATEGORIA_ARTYKULU
                        WHERE KATEGORIA_ARTYKULU.DOMYSLNA = 1 AND KATEGORIA_ARTYKULU.ID_MAGAZYNU = ARTYKUL.ID_MAGAZYNU
                        ORDER BY KATEGORIA_ARTYKULU.ID_KATEGORII ASC
                    )
                  WHERE ARTYKUL.ID_KATEGORII IS NULL
                ;"),
                    new ExportQueryCommand(
                        source: ExportQuerySource.MsSQL,
                        query: @"
                  UPDATE ARTYKUL
                    SET ID_KATEGORII_TREE = 
                    (
                        SELECT TOP 1 KATEGORIA_ARTYKULU_TREE.ID_KATEGORII_TREE
                        FROM KATEGORIA_ARTYKULU_TREE
                        JOIN MAGAZYN ON MAGAZYN.ID_MAGAZYNU = ARTYKUL.ID_MAGAZYNU AND KATEGORIA_ARTYKULU_TREE.ID_FIRMY = MAGAZYN.ID_FIRMY
                        WHERE KATEGORIA_ARTYKULU_TREE.ID_MAGAZYNU = ARTYKUL.ID_MAGAZYNU
                        ORDER BY KATEGORIA_ARTYKULU_TREE.ID_KATEGORII_TREE ASC
                    )
                  WHERE ARTYKUL.ID_KATEGORII_TREE IS NULL
                ;"),
                    new ExportQueryCommand(
                        source: ExportQuerySource.MsSQL,
                        query: @"IF OBJECT_ID('tempdb..#DANE') IS NOT NULL
                DROP TABLE #DANE;

            SELECT
                ROW_NUMBER() OVER (ORDER BY (SELECT NULL)) AS RN,
                KAT.MASKA_I_KATALOG,
                KAT.MASKA_I_HANDL,
                A.ID_KATEGORII,
                A.ID_MAGAZYNU,
                A.POLE10,
                A.ID_ARTYKULU,
                M.ID_FIRMY
            INTO #DANE
            FROM ARTYKUL A
            JOIN KATEGORIA_ARTYKULU KAT ON KAT.ID_KATEGORII = A.ID_KATEGORII
            JOIN MAGAZYN M ON M.ID_MAGAZYNU = A.ID_MAGAZYNU
            WHERE TRY_CAST(A.INDEKS_KATALOGOWY AS INT) IS NOT NULL;

            DECLARE @I INT = 1;
            DECLARE @MAX INT = (SELECT MAX(RN) FROM #DANE);

            DECLARE 
                @MASKA_I_KATALOG VARCHAR(20),
                @MASKA_I_HANDL VARCHAR(20),
                @ID_KATEGORII INT,
                @ID_MAGAZYNU INT,
                @ID_FIRMY INT,
                @POLE10 VARCHAR(100),
                @ID_ARTYKULU INT;

            DECLARE @WYNIK TABLE
            (
                RES_MASKA_I_KATALOG VARCHAR(20),
                RES_MASKA_I_HANDL VARCHAR(20),
                KOL1 INT,
                KOL2 INT,
                ID_ARTYKUL_ZEW_SYS VARCHAR(100)
            );


            WHILE @I <= @MAX
            BEGIN
                SELECT
                    @MASKA_I_KATALOG = MASKA_I_KATALOG,
                    @MASKA_I_HANDL = MASKA_I_HANDL,
                    @ID_KATEGORII = ID_KATEGORII,
                    @ID_MAGAZYNU = ID_MAGAZYNU,
                    @ID_FIRMY = ID_FIRMY,
                    @POLE10 = POLE10,
                    @ID_ARTYKULU = ID_ARTYKULU
                FROM #DANE
                WHERE RN = @I;

                DELETE FROM @WYNIK;

                INSERT INTO @WYNIK (RES_MASKA_I_KATALOG, RES_MASKA_I_HANDL, KOL1, KOL2)
                EXEC JL_NadajIndeksKatalogowy
                    @ID_FIRMY,
                    @ID_MAGAZYNU,
                    @ID_KATEGORII,
                    @MASKA_I_KATALOG,
                    @MASKA_I_HANDL,
                    '',
                    '';

                UPDATE @WYNIK
                SET ID_ARTYKUL_ZEW_SYS = @POLE10;

                UPDATE ARTYKUL
                SET
                    ARTYKUL.INDEKS_KATALOGOWY = W.RES_MASKA_I_KATALOG
                FROM ARTYKUL
                JOIN @WYNIK W ON W.ID_ARTYKUL_ZEW_SYS = ARTYKUL.POLE10
                WHERE TRY_CAST(ARTYKUL.INDEKS_KATALOGOWY AS INT) IS NOT NULL
                AND ARTYKUL.ID_ARTYKULU = @ID_ARTYKULU;

                UPDATE ARTYKUL
                SET
                    ARTYKUL.INDEKS_HANDLOWY = W.RES_MASKA_I_HANDL
                FROM ARTYKUL
                JOIN @WYNIK W ON W.ID_ARTYKUL_ZEW_SYS = ARTYKUL.POLE10
                WHERE TRY_CAST(ARTYKUL.INDEKS_HANDLOWY AS INT) IS NOT NULL
                AND ARTYKUL.ID_ARTYKULU = @ID_ARTYKULU;

                SET @I += 1;
            END

            IF OBJECT_ID('tempdb..#DANE') IS NOT NULL
            DROP TABLE #DANE"),
                }
            };


            // The returned definition already carries its columns, constraints, ordering and full
            // export batch.
            return tableData;
        }
    }
}
