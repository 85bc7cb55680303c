/*
 * Builds the description of the KONTRAHENT table together with the queries that copy its rows from
 * a SQLite source into an MS SQL target. CreateTableData first fills a TableData with ordered
 * column definitions and two composite unique constraints, then passes on the caller's position
 * and required tables. It then builds an ExportQueryBatch whose three stages depend on each other
 * in order. A pre-export MS SQL query reads the current highest ID_KONTRAHENTA, the SQLite SELECT
 * adds that number to the identifiers it copies, and post-export MS SQL updates fill
 * classification and group links that are still empty. Validators for the NIP, ADRES_EMAIL, REGON
 * and PESEL columns go onto the table, and the finished batch is attached to it before it is
 * returned.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using SyvaNix.Services.Validators;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent
{
    /// <summary>
    /// Holds a single static factory and keeps no fields, so every call builds a new TableData and
    /// a new ExportQueryBatch and shares nothing between calls.
    /// </summary>
    public static class Kontrahent
    {
        #region Definicja tabeli

        /// <summary>
        /// Returns the KONTRAHENT definition with its export batch already attached. The method
        /// reads position and requiredTables only to hand them to ApplyPositionAndRequiredTables
        /// once the columns and unique constraints exist; it does not check them itself for null,
        /// duplicates or range.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // The initializer adds the primary key and five further identifier columns first, all
            // numeric(18,0). Only ID_KONTRAHENTA is marked as the primary key. The other five
            // accept NULL, which the export relies on when a LEFT JOIN below finds no matching
            // group or classification row.
            TableData kontrahentTable = new TableData("KONTRAHENT", null, "Kontrahent", 0)
            {
                StructureColumns =
                {
                    new KeyValuePair<string, ColumnType>("ID_KONTRAHENTA", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isPrimaryKey: true)),
                    new KeyValuePair<string, ColumnType>("ID_GRUPY", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_FIRMY", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_TABELI_ODSETEK", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_RACHUNKU", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                    new KeyValuePair<string, ColumnType>("ID_KLASYFIKACJI", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                }
            };

            // Columns are added in exactly the order in which the SQLite SELECT further down lists
            // them, name for name. When a column is added or removed here, the SELECT must change
            // in the same place so the two lists stay aligned.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAZWA", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            // SYM_KRAJU is three characters wide, the same width used later for SYM_KRAJU_KOR and
            // DOM_SYM_WAL.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SYM_KRAJU", new ColumnType(ColumnDataType.Varchar, 3, isNullable: true)));
            // ID_PLATNIKA has no default, but the export never writes NULL into it. A NULL source
            // value falls back to the contractor's own ID before the offset is added.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_PLATNIKA", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("WOJEWODZTWO", new ColumnType(ColumnDataType.Varchar, 30, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAZWA_PELNA", new ColumnType(ColumnDataType.Varchar, 200, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ODBIORCA", new ColumnType(ColumnDataType.TinyInt, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DOSTAWCA", new ColumnType(ColumnDataType.TinyInt, isNullable: true)));
            // Defaults written as "''" are SQL literals for an empty string, with the quotes being
            // part of the text, unlike numeric defaults such as "0". The same form is used on
            // REGON, KOD_POCZTOWY, KLUCZ, RODZAJ_TRANSAKCJI_HANDLOWEJ, NR_EORI and other text
            // columns.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NIP", new ColumnType(ColumnDataType.Varchar, 30, isNullable: true, defaultValue: "''")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("REGON", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true, defaultValue: "''")));
            // Among the TinyInt columns that declare a default, every one uses "0" except
            // PODLEGA_PROMOCJI and VAT_CZYNNY, which default to "1".
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("PLATNIK_VAT", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            // Decimal with precision 14 and scale 4.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("LIMIT_KUPIECKI", new ColumnType(ColumnDataType.Decimal, null, 14, 4, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("FORMA_PLATNOSCI", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            // TERMIN_NALEZNOSCI and TERMIN_ZOBOWIAZAN are plain Integer columns defaulting to 0,
            // as is DNI_PO_TERMINIE at the end of the list.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TERMIN_NALEZNOSCI", new ColumnType(ColumnDataType.Integer, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TERMIN_ZOBOWIAZAN", new ColumnType(ColumnDataType.Integer, isNullable: true, defaultValue: "0")));
            // PRIORYTET is the only SmallInt column and the only numeric column whose default is 2
            // rather than 0.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("PRIORYTET", new ColumnType(ColumnDataType.SmallInt, isNullable: true, defaultValue: "2")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KOD_KRESKOWY", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DRUKUJ_OSTRZEZENIE", new ColumnType(ColumnDataType.TinyInt, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POKAZUJ_OSTRZEZENIE", new ColumnType(ColumnDataType.TinyInt, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("OSTRZEZENIE", new ColumnType(ColumnDataType.Varchar, 1000, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("UWAGI", new ColumnType(ColumnDataType.Varchar, 1000, isNullable: true)));
            // KOD_KONTRAHENTA is an Integer, not numeric(18,0) like the identifiers, yet the
            // export shifts it by the same offset as ID_KONTRAHENTA. Together with ID_FIRMY it
            // forms the second unique constraint.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KOD_KONTRAHENTA", new ColumnType(ColumnDataType.Integer, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KOD_POCZTOWY", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true, defaultValue: "''")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("MIEJSCOWOSC", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ULICA_LOKAL", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ADRES_WWW", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            // SEMAFOR is paired with ID_KONTRAHENTA in the first unique constraint and is copied
            // from the source without any offset.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SEMAFOR", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("FLAGA_STANU", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NIPL", new ColumnType(ColumnDataType.Varchar, 30, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DOS_KOD", new ColumnType(ColumnDataType.Varchar, 5, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ZGODA_NA_PRZETWARZANIE", new ColumnType(ColumnDataType.TinyInt, isNullable: true)));
            // KTO_WPISAL, KTO_POPRAWIL and POLE1 to POLE10 are Varchar columns given no length
            // here, so their size is whatever ColumnType uses when no length is passed.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KTO_WPISAL", new ColumnType(ColumnDataType.Varchar, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KTO_POPRAWIL", new ColumnType(ColumnDataType.Varchar, isNullable: true)));
            // Numeric with precision 6 and scale 2.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DOMYSLNY_RABAT", new ColumnType(ColumnDataType.Numeric, null, 6, 2, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ADRES_EMAIL", new ColumnType(ColumnDataType.Varchar, 255, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_HANDLOWCA", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("WYROZNIK", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            // The loop adds ten columns, POLE1 through POLE10, in ascending order, matching the
            // ten POLE lines of the SELECT. Changing the loop bound changes the column count, and
            // the SELECT would then have to supply the same number of POLE values.
            for (var i = 1; i <= 10; ++i) kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>($"POLE{i}", new ColumnType(ColumnDataType.Varchar, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KontrahentUE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KLUCZ", new ColumnType(ColumnDataType.Varchar, 200, isNullable: true, defaultValue: "''")));
            // Five columns are marked isNullable: false: this one, NR_AKCYZOWY, AKCYZA_ZWOLNIONY,
            // GUID_RODO_KONTRAHENT and RODO_ZANONIMIZOWANY. Each of them also carries a default.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM", new ColumnType(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")));
            // ID_KONTRAHENTA_JST defaults to 0 and, unlike ID_PLATNIKA, is copied without adding
            // the offset, so it keeps the source numbering.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_KONTRAHENTA_JST", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("IDENTYFIKATOR_KSEF", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SYM_KRAJU_KOR", new ColumnType(ColumnDataType.Varchar, 3, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KOD_POCZTOWY_KOR", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("MIEJSCOWOSC_KOR", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ULICA_LOKAL_KOR", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("WOJEWODZTWO_KOR", new ColumnType(ColumnDataType.Varchar, 30, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("PESEL", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DOKUMENT_TOZSAMOSCI_NAZWA", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DOKUMENT_TOZSAMOSCI_NUMER", new ColumnType(ColumnDataType.Varchar, 30, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DOKUMENT_WYDANY_PRZEZ", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)));
            // DOKUMENT_DATA_WYDANIA, like RODO_DATA, is stored as an Integer rather than a date
            // type.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DOKUMENT_DATA_WYDANIA", new ColumnType(ColumnDataType.Integer, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RAKS_KOD_KONTRAHENTA", new ColumnType(ColumnDataType.Varchar, 70, isNullable: true, defaultValue: "''")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("BLOKOWANIE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_ID_Zdarzenia", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("Incydentalny", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODZAJ_TRANSAKCJI_HANDLOWEJ", new ColumnType(ColumnDataType.Varchar, 255, isNullable: true, defaultValue: "''")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_EORI", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true, defaultValue: "''")));
            // The check constraint admits only NULL, 0 or 1. A row carrying any other ZABLOKOWANY
            // value, for example 2, fails the constraint in the target database.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ZABLOKOWANY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0", checkConstraint: "(ZABLOKOWANY IS NULL OR ZABLOKOWANY = 1 OR ZABLOKOWANY = 0)")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("AUTOFISKALIZACJA", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ZBIORCZE_PLATNOSCI", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            // ZAKUP_WG_CEN defaults to the five-character text 'Netto', which fits within its
            // width of 6.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ZAKUP_WG_CEN", new ColumnType(ColumnDataType.Varchar, 6, isNullable: true, defaultValue: "'Netto'")));
            // LOJAL_PKT and PRG_LOJAL_KWOTA use Decimal(16,2), which leaves 14 digits before the
            // point. LOJAL_WARTOSC passes no precision or scale, leaving those to ColumnType.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("LOJAL_PKT", new ColumnType(ColumnDataType.Decimal, null, 16, 2, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("LOJAL_WARTOSC", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("MP", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("PODLEGA_PROMOCJI", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "1")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("WEWNETRZNY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("OPERATOR_PLATNOSCI", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ZGODA_NA_FAKTURY_ELEKTRONICZNE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            // ID_FORMY_DOSTAWY_DOM, ID_MIEJSCA_DOSTAWY_DOM and ID_ETYKIETY use T_ID_TYP instead of
            // numeric(18,0), and of these three only ID_ETYKIETY defaults to 0.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_FORMY_DOSTAWY_DOM", new ColumnType(ColumnDataType.T_ID_TYP, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_MIEJSCA_DOSTAWY_DOM", new ColumnType(ColumnDataType.T_ID_TYP, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_ETYKIETY", new ColumnType(ColumnDataType.T_ID_TYP, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_AKCYZOWY", new ColumnType(ColumnDataType.Varchar, 30, isNullable: false, defaultValue: "''")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_GLN", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true, defaultValue: "''")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("AKCYZA_ZWOLNIONY", new ColumnType(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DOM_SYM_WAL", new ColumnType(ColumnDataType.Varchar, 3, isNullable: true, defaultValue: "''")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("VAT_CZYNNY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "1")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("TELEFON_FIRMOWY", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KTORY_MAIL_DO_RAPORTOW", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DOSTEPNY_W_B2B", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POWIAT", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POWIAT_KOR", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_ALLEGRO", new ColumnType(ColumnDataType.Varchar, 30, isNullable: true, defaultValue: null)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("LOGIN_ALLEGRO", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true, defaultValue: null)));
            // ID_RACHUNKU_FIRMY defaults to 0. Like ID_RACHUNKU, ID_TABELI_ODSETEK and
            // ID_HANDLOWCA, it is copied from the source as is, without idExport translation or
            // the offset.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_RACHUNKU_FIRMY", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("PP_PREFEROWANA", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("PLATNIK_CUKROWY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KOSZTOWY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("PRODUCENT", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("IMPORTER", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("PRG_LOJAL", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("PRG_LOJAL_KWOTA", new ColumnType(ColumnDataType.Decimal, null, 16, 2, isNullable: true, defaultValue: "0")));
            // newid() is the SQL Server function that generates a new GUID for each row. The
            // export copies the source GUID into this column, so the default applies only where an
            // insert supplies no value.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("GUID_RODO_KONTRAHENT", new ColumnType(ColumnDataType.UniqueIdentifier, isNullable: false, defaultValue: "newid()")));
            // RODO_DATA passes neither isNullable nor a default, leaving both to ColumnType's own
            // parameter defaults.
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODO_DATA", new ColumnType(ColumnDataType.Integer)));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODO_ZANONIMIZOWANY", new ColumnType(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DNI_PO_TERMINIE", new ColumnType(ColumnDataType.Integer, isNullable: true, defaultValue: "0")));
            kontrahentTable.StructureColumns.Add(new KeyValuePair<string, ColumnType>("GRUPA_VAT", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));

            // Each inner list is one composite unique constraint naming columns from
            // StructureColumns. This first one covers SEMAFOR together with ID_KONTRAHENTA.
            kontrahentTable.UniqueConstraints.Add(new List<string>
                {
                    "SEMAFOR",
                    "ID_KONTRAHENTA"
                });

            // No two rows may share a KOD_KONTRAHENTA within the same ID_FIRMY. For example, code
            // 12 may appear in firm 1 and in firm 2, but not twice in firm 1.
            kontrahentTable.UniqueConstraints.Add(new List<string>
                {
                    "KOD_KONTRAHENTA",
                    "ID_FIRMY"
                });

            // Called only after all columns and both constraints have been added, so it sees the
            // finished structure.
            kontrahentTable.ApplyPositionAndRequiredTables(position, requiredTables);
            #endregion

            #region Tworzenie ExportQuery

            // The batch is filled stage by stage and is attached to the table only near the end,
            // after the validators have been added.
            var exportBatch = new ExportQueryBatch();

            // ISNULL turns the MAX of an empty target KONTRAHENT table into 0, so the offset is
            // then 0 and source IDs are kept unchanged. If the highest existing ID is 150, the
            // offset is 150, and source contractor 3 is written as 153.
            exportBatch.PreExportSqlQueries = new List<ExportQueryCommand>
            {
                new ExportQueryCommand(ExportQuerySource.MsSQL, "SELECT ISNULL(MAX(ID_KONTRAHENTA), 0) AS MaxIdKontrahenta FROM KONTRAHENT;")
            };

            #region Pobieranie Rekordów z danych źródłowych do zapytania

            // Runs against the SQLite source. The second argument names the MaxIdKontrahenta alias
            // returned by the first pre-export query, the value the SELECT uses as @0. With @0 =
            // 150, code 20 becomes 170. A NULL ID_PLATNIKA on contractor 3 becomes 153, the
            // contractor's own shifted ID. A payer of 7 becomes 157, matching contractor 7's
            // shifted ID. Group, firm and classification are taken from the joined tables'
            // idExport columns. The inner JOIN on FIRMA drops contractors without a matching FIRMA
            // row, while the LEFT JOINs keep rows and yield NULL where no group or classification
            // matches.
            exportBatch.SqlExport = new ExportQueryCommand(ExportQuerySource.SQLite, @"SELECT
                KONTRAHENT.ID_KONTRAHENTA + @0 AS ID_KONTRAHENTA,
                GRUPA_KONTRAHENTA.idExport AS ID_GRUPY,
                FIRMA.idExport AS ID_FIRMY,
                KONTRAHENT.ID_TABELI_ODSETEK,
                KONTRAHENT.ID_RACHUNKU,
                KLASYFIKACJA_KONTRAHENTA.idExport AS ID_KLASYFIKACJI,
                KONTRAHENT.NAZWA,
                KONTRAHENT.SYM_KRAJU,
                IFNULL(KONTRAHENT.ID_PLATNIKA, KONTRAHENT.ID_KONTRAHENTA) + @0 AS ID_PLATNIKA,
                KONTRAHENT.WOJEWODZTWO,
                KONTRAHENT.NAZWA_PELNA,
                KONTRAHENT.ODBIORCA,
                KONTRAHENT.DOSTAWCA,
                KONTRAHENT.NIP,
                KONTRAHENT.REGON,
                KONTRAHENT.PLATNIK_VAT,
                KONTRAHENT.LIMIT_KUPIECKI,
                KONTRAHENT.FORMA_PLATNOSCI,
                KONTRAHENT.TERMIN_NALEZNOSCI,
                KONTRAHENT.TERMIN_ZOBOWIAZAN,
                KONTRAHENT.PRIORYTET,
                KONTRAHENT.KOD_KRESKOWY,
                KONTRAHENT.DRUKUJ_OSTRZEZENIE,
                KONTRAHENT.POKAZUJ_OSTRZEZENIE,
                KONTRAHENT.OSTRZEZENIE,
                KONTRAHENT.UWAGI,
                KONTRAHENT.KOD_KONTRAHENTA + @0 AS KOD_KONTRAHENTA,
                KONTRAHENT.KOD_POCZTOWY,
                KONTRAHENT.MIEJSCOWOSC,
                KONTRAHENT.ULICA_LOKAL,
                KONTRAHENT.ADRES_WWW,
                KONTRAHENT.SEMAFOR,
                KONTRAHENT.FLAGA_STANU,
                KONTRAHENT.NIPL,
                KONTRAHENT.DOS_KOD,
                KONTRAHENT.ZGODA_NA_PRZETWARZANIE,
                KONTRAHENT.KTO_WPISAL,
                KONTRAHENT.KTO_POPRAWIL,
                KONTRAHENT.DOMYSLNY_RABAT,
                KONTRAHENT.ADRES_EMAIL,
                KONTRAHENT.ID_HANDLOWCA,
                KONTRAHENT.WYROZNIK,
                KONTRAHENT.POLE1,
                KONTRAHENT.POLE2,
                KONTRAHENT.POLE3,
                KONTRAHENT.POLE4,
                KONTRAHENT.POLE5,
                KONTRAHENT.POLE6,
                KONTRAHENT.POLE7,
                KONTRAHENT.POLE8,
                KONTRAHENT.POLE9,
                KONTRAHENT.POLE10,
                KONTRAHENT.KontrahentUE,
                KONTRAHENT.KLUCZ,
                KONTRAHENT.UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM,
                KONTRAHENT.ID_KONTRAHENTA_JST,
                KONTRAHENT.IDENTYFIKATOR_KSEF,
                KONTRAHENT.SYM_KRAJU_KOR,
                KONTRAHENT.KOD_POCZTOWY_KOR,
                KONTRAHENT.MIEJSCOWOSC_KOR,
                KONTRAHENT.ULICA_LOKAL_KOR,
                KONTRAHENT.WOJEWODZTWO_KOR,
                KONTRAHENT.PESEL,
                KONTRAHENT.DOKUMENT_TOZSAMOSCI_NAZWA,
                KONTRAHENT.DOKUMENT_TOZSAMOSCI_NUMER,
                KONTRAHENT.DOKUMENT_WYDANY_PRZEZ,
                KONTRAHENT.DOKUMENT_DATA_WYDANIA,
                KONTRAHENT.RAKS_KOD_KONTRAHENTA,
                KONTRAHENT.BLOKOWANIE,
                KONTRAHENT.KP_ID_Zdarzenia,
                KONTRAHENT.Incydentalny,
                KONTRAHENT.RODZAJ_TRANSAKCJI_HANDLOWEJ,
                KONTRAHENT.NR_EORI,
                KONTRAHENT.ZABLOKOWANY,
                KONTRAHENT.AUTOFISKALIZACJA,
                KONTRAHENT.ZBIORCZE_PLATNOSCI,
                KONTRAHENT.ZAKUP_WG_CEN,
                KONTRAHENT.LOJAL_PKT,
                KONTRAHENT.LOJAL_WARTOSC,
                KONTRAHENT.MP,
                KONTRAHENT.PODLEGA_PROMOCJI,
                KONTRAHENT.WEWNETRZNY,
                KONTRAHENT.OPERATOR_PLATNOSCI,
                KONTRAHENT.ZGODA_NA_FAKTURY_ELEKTRONICZNE,
                KONTRAHENT.ID_FORMY_DOSTAWY_DOM,
                KONTRAHENT.ID_MIEJSCA_DOSTAWY_DOM,
                KONTRAHENT.ID_ETYKIETY,
                KONTRAHENT.NR_AKCYZOWY,
                KONTRAHENT.NR_GLN,
                KONTRAHENT.AKCYZA_ZWOLNIONY,
                KONTRAHENT.DOM_SYM_WAL,
                KONTRAHENT.VAT_CZYNNY,
                KONTRAHENT.TELEFON_FIRMOWY,
                KONTRAHENT.KTORY_MAIL_DO_RAPORTOW,
                KONTRAHENT.DOSTEPNY_W_B2B,
                KONTRAHENT.POWIAT,
                KONTRAHENT.POWIAT_KOR,
                KONTRAHENT.ID_ALLEGRO,
                KONTRAHENT.LOGIN_ALLEGRO,
                KONTRAHENT.ID_RACHUNKU_FIRMY,
                KONTRAHENT.PP_PREFEROWANA,
                KONTRAHENT.PLATNIK_CUKROWY,
                KONTRAHENT.KOSZTOWY,
                KONTRAHENT.PRODUCENT,
                KONTRAHENT.IMPORTER,
                KONTRAHENT.PRG_LOJAL,
                KONTRAHENT.PRG_LOJAL_KWOTA,
                KONTRAHENT.GUID_RODO_KONTRAHENT,
                KONTRAHENT.RODO_DATA,
                KONTRAHENT.RODO_ZANONIMIZOWANY,
                KONTRAHENT.DNI_PO_TERMINIE,
                KONTRAHENT.GRUPA_VAT
            FROM KONTRAHENT
            JOIN FIRMA ON KONTRAHENT.ID_FIRMY = FIRMA.ID_FIRMY
            LEFT JOIN KLASYFIKACJA_KONTRAHENTA ON KONTRAHENT.ID_KLASYFIKACJI = KLASYFIKACJA_KONTRAHENTA.ID_KLASYFIKACJI
            LEFT JOIN GRUPA_KONTRAHENTA ON KONTRAHENT.ID_GRUPY = GRUPA_KONTRAHENTA.ID_GRUPY", "[0]['MaxIdKontrahenta']");
            #endregion

            #region Walidatory
            // These validators go on the table, not on the export batch. Each is given the name of
            // the column it checks, and all four names match columns defined above.
            kontrahentTable.Validators.Add(new NipValidator("NIP"));
            kontrahentTable.Validators.Add(new EmailValidator("ADRES_EMAIL"));
            kontrahentTable.Validators.Add(new RegonValidator("REGON"));
            // PESEL is Varchar(20) and nullable, so the validator receives whatever text or NULL
            // the source row holds.
            kontrahentTable.Validators.Add(new PeselValidator("PESEL"));
            #endregion

            #region Zapytania po Imporcie danych

            // Both updates run on the MS SQL target after the rows are written, in the order
            // listed. They touch every KONTRAHENT row whose link is still NULL, imported or not,
            // except the row with ID_KONTRAHENTA 1. For the contractor's own ID_FIRMY, each update
            // picks the lowest ID among rows with DOMYSLNA = 1. For example, if firm 5 has default
            // classifications 4 and 7, its contractors get 4. When a firm has no default row, the
            // subquery yields NULL and the column stays NULL.
            exportBatch.PostExportSqlQueries = new List<ExportQueryCommand>
            {
                new ExportQueryCommand(ExportQuerySource.MsSQL, @"
                  UPDATE KONTRAHENT
                    SET ID_KLASYFIKACJI = 
                    (
                        SELECT TOP 1 KLASYFIKACJA_KONTRAHENTA.ID_KLASYFIKACJI
                        FROM KLASYFIKACJA_KONTRAHENTA
                        WHERE KLASYFIKACJA_KONTRAHENTA.DOMYSLNA = 1 AND KLASYFIKACJA_KONTRAHENTA.ID_FIRMY = KONTRAHENT.ID_FIRMY
                        ORDER BY ID_KLASYFIKACJI ASC
                    )
                  WHERE KONTRAHENT.ID_KLASYFIKACJI IS NULL AND KONTRAHENT.ID_KONTRAHENTA <> 1
                ;"),
                new ExportQueryCommand(ExportQuerySource.MsSQL, @"
                  UPDATE KONTRAHENT
                    SET ID_GRUPY = 
                    (
                        SELECT TOP 1 GRUPA_KONTRAHENTA.ID_GRUPY
                        FROM GRUPA_KONTRAHENTA
                        WHERE GRUPA_KONTRAHENTA.DOMYSLNA = 1 AND GRUPA_KONTRAHENTA.ID_FIRMY = KONTRAHENT.ID_FIRMY
                        ORDER BY GRUPA_KONTRAHENTA.ID_GRUPY ASC
                    )
                  WHERE KONTRAHENT.ID_GRUPY IS NULL AND KONTRAHENT.ID_KONTRAHENTA <> 1
                ;")
            };
            #endregion

            // Assigned only after the pre-export, export and post-export parts are all set, so the
            // table never holds a partly built batch.
            kontrahentTable.ExportQueryBatch = exportBatch;

            #endregion

            // Returns the same instance created at the top, now carrying columns, constraints,
            // validators and the export batch.
            return kontrahentTable;
        }
    }
}
