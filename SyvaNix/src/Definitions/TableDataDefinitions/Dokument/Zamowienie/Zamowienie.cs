/*
 * Builds the definition for the ZAMOWIENIE table: its column schema, its position and required
 * tables, and the queries that move its rows. CreateTableData is the only entry point. It returns
 * a fresh TableData on each call, and no state is shared between calls. During export, rows are
 * read from the staging SQLite database, where the ID_FIRMY, ID_KONTRAHENTA and ID_MAGAZYNU keys
 * are replaced by the idExport values of the matching FIRMA, KONTRAHENT and MAGAZYN rows. Once the
 * export is done, one MsSQL statement copies POLE10 into NUMER wherever POLE10 holds a different
 * non-empty value.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Dokument.Zamowienie
{
    #pragma warning disable CS1591
    /// <summary>
    /// The class holds no fields and caches nothing, so two callers that ask for this definition
    /// get two independent objects, and changing one never affects the other.
    /// </summary>
    public static class Zamowienie
    {
        /// <summary>
        /// position and requiredTables are not checked or read here; they are only passed to
        /// ApplyPositionAndRequiredTables, so any rules about them are enforced there. The method
        /// works in three steps: it fills the schema, applies those two values, then attaches the
        /// export batch. It returns the same object it built.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // The first constructor argument matches the table name that both queries use.
            // ID_ZAMOWIENIA is the only column built with the full positional form ending in three
            // flags. It is also the only column that the SELECT below does not return, so exported
            // rows carry no value for it. Where a second argument is given to ColumnType, as in
            // SYM_WAL with 3 or UWAGI with 1000, it sets the Varchar or Char length. Most TinyInt
            // flag columns default to "0". The two row-time DateTime columns default to the SQL
            // Server expression GETDATE(). DATA, DATA_REALIZACJI and DATA_KURS_WAL are stored as
            // Integer, not as DateTime.
            var tableData = new TableData(
                "ZAMOWIENIE",
                "DOKUMENT",
                "Dokument")
            {
                StructureColumns =
                {
                    new("ID_ZAMOWIENIA", new ColumnType(ColumnDataType.Varchar, null, null, null, false, true, true)),
                    new("ID_KONTRAHENTA", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("ID_FIRMY", new ColumnType(ColumnDataType.Varchar)),
                    new("ID_MAGAZYNU", new ColumnType(ColumnDataType.Varchar)),
                    new("NUMER", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("DATA", new ColumnType(ColumnDataType.Integer, isNullable: true)),
                    new("DATA_REALIZACJI", new ColumnType(ColumnDataType.Integer, isNullable: true)),
                    new("ZALICZKA", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new("PRIORYTET", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new("AUTO_REZERWACJA", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new("NR_ZAMOWIENIA_KLIENTA", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("TYP", new ColumnType(ColumnDataType.TinyInt, isNullable: true)),
                    new("AUTONUMER", new ColumnType(ColumnDataType.Numeric, null, 18, 0)),
                    new("WARTOSC_BRUTTO", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new("WARTOSC_NETTO", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new("WARTOSC_NETTO_WAL", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new("WARTOSC_BRUTTO_WAL", new ColumnType(ColumnDataType.Decimal, isNullable: true)),
                    new("PRZELICZNIK_WAL", new ColumnType(ColumnDataType.Decimal, null, 14, 8, isNullable: true)),
                    new("SYM_WAL", new ColumnType(ColumnDataType.Varchar, 3, isNullable: true)),
                    new("DOK_WAL", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new("DATA_KURS_WAL", new ColumnType(ColumnDataType.Integer, isNullable: true)),
                    new("SEMAFOR", new ColumnType(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                    new("STAN_REALIZ", new ColumnType(ColumnDataType.Varchar, 1, isNullable: true)),
                    new("STATUS_ZAM", new ColumnType(ColumnDataType.Varchar, 1, isNullable: true)),
                    new("FLAGA_STANU", new ColumnType(ColumnDataType.TinyInt, isNullable: true)),
                    new("UWAGI", new ColumnType(ColumnDataType.Varchar, 1000, isNullable: true)),
                    new("ID_PRACOWNIKA", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("ID_UZYTKOWNIKA", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("POLE1", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("POLE2", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("POLE3", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("POLE4", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("POLE5", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("POLE6", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("POLE7", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("POLE8", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("POLE9", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("POLE10", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("DOK_ZABLOKOWANY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new("TRYBREJESTRACJI", new ColumnType(ColumnDataType.TinyInt, isNullable: true)),
                    new("RABAT_NARZUT", new ColumnType(ColumnDataType.Decimal, null, 6, 2, isNullable: true)),
                    new("OBLICZANIE_WG_CEN", new ColumnType(ColumnDataType.Char, 6, isNullable: true)),
                    new("ID_RACHUNKU", new ColumnType(ColumnDataType.Varchar)),
                    new("ID_ETYKIETY", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("INFORMACJE_DODATKOWE", new ColumnType(ColumnDataType.Varchar, 1000, isNullable: true)),
                    new("ZAMOWIENIE_INTERNETOWE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new("KOD_KRESKOWY", new ColumnType(ColumnDataType.Varchar, 20, isNullable: true)),
                    new("KONTRAHENT_NAZWA", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)),
                    new("ID_KONTAKTU", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("OSOBA_ZAMAWIAJACA", new ColumnType(ColumnDataType.Varchar, 101, isNullable: true)),
                    new("FORMA_PLATNOSCI", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)),
                    new("DNI_PLATNOSCI", new ColumnType(ColumnDataType.Integer, isNullable: true)),
                    new("FAKTURA_DO_ZAMOWIENIA", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new("NUMER_PRZESYLKI", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)),
                    new("ID_OPERATORA_PRZESYLKI", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                    new("OPLACONE_INTERNETOWO", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new("TYP_SYS_INTERNETOWEGO", new ColumnType(ColumnDataType.TinyInt, isNullable: true)),
                    new("ZAMOWIENIE_INTERNETOWE_ID", new ColumnType(ColumnDataType.Varchar, 50, isNullable: true)),
                    new("DOKUMENT_Z_BUFORA", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new("DOK_ZWERYFIKOWANY", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                    new("ID_TYPU_DH", new ColumnType(ColumnDataType.Integer, isNullable: true)),
                    new("ID_DOK_POWIELONEGO", new ColumnType(ColumnDataType.Decimal, null, 18, 0)),
                    new("DATA_UTWORZENIA_WIERSZA", new ColumnType(ColumnDataType.DateTime, defaultValue: "GETDATE()")),
                    new("DATA_BLOKADY_WIERSZA", new ColumnType(ColumnDataType.DateTime, defaultValue: "GETDATE()")),
                },
            };

            // The SELECT below returns every column in the same order as StructureColumns, except
            // ID_ZAMOWIENIA. Its three remapped keys keep the target column names through aliases.
            // When a column is added or removed, changing both lists keeps them aligned. FIRMA and
            // MAGAZYN are inner joins, so an order whose ID_FIRMY or ID_MAGAZYNU has no match in
            // staging is dropped from the export. KONTRAHENT is a LEFT JOIN, so an order with no
            // matching contractor row is still exported, with ID_KONTRAHENTA as NULL, which that
            // column allows. ID_RACHUNKU, ID_KONTAKTU and the other ID columns are passed through
            // unchanged.
            tableData.ApplyPositionAndRequiredTables(position, requiredTables);
            
            // The SQL export reads the staging SQLite tables, then the post-export command runs on
            // the target database, so the UPDATE touches the target's ZAMOWIENIE and never the
            // staging table.
            tableData.ExportQueryBatch = new ExportQueryBatch
            {
                SqlExport = new ExportQueryCommand(
                    ExportQuerySource.SQLite,
"""
SELECT
	               KONTRAHENT.idExport AS ID_KONTRAHENTA, 
	               FIRMA.idExport AS ID_FIRMY, 
	               MAGAZYN.idExport AS ID_MAGAZYNU, 
	               ZAMOWIENIE.NUMER, 
	               ZAMOWIENIE.DATA, 
	               ZAMOWIENIE.DATA_REALIZACJI, 
	               ZAMOWIENIE.ZALICZKA, 
	               ZAMOWIENIE.PRIORYTET, 
	               ZAMOWIENIE.AUTO_REZERWACJA, 
	               ZAMOWIENIE.NR_ZAMOWIENIA_KLIENTA, 
	               ZAMOWIENIE.TYP, 
	               ZAMOWIENIE.AUTONUMER, 
	               ZAMOWIENIE.WARTOSC_BRUTTO, 
	               ZAMOWIENIE.WARTOSC_NETTO, 
	               ZAMOWIENIE.WARTOSC_NETTO_WAL, 
	               ZAMOWIENIE.WARTOSC_BRUTTO_WAL, 
	               ZAMOWIENIE.PRZELICZNIK_WAL, 
	               ZAMOWIENIE.SYM_WAL, 
	               ZAMOWIENIE.DOK_WAL, 
	               ZAMOWIENIE.DATA_KURS_WAL, 
	               ZAMOWIENIE.SEMAFOR, 
	               ZAMOWIENIE.STAN_REALIZ, 
	               ZAMOWIENIE.STATUS_ZAM, 
	               ZAMOWIENIE.FLAGA_STANU, 
	               ZAMOWIENIE.UWAGI, 
	               ZAMOWIENIE.ID_PRACOWNIKA, 
	               ZAMOWIENIE.ID_UZYTKOWNIKA, 
	               ZAMOWIENIE.POLE1, 
	               ZAMOWIENIE.POLE2, 
	               ZAMOWIENIE.POLE3, 
	               ZAMOWIENIE.POLE4, 
	               ZAMOWIENIE.POLE5, 
	               ZAMOWIENIE.POLE6, 
	               ZAMOWIENIE.POLE7, 
	               ZAMOWIENIE.POLE8, 
	               ZAMOWIENIE.POLE9, 
	               ZAMOWIENIE.POLE10, 
	               ZAMOWIENIE.DOK_ZABLOKOWANY, 
	               ZAMOWIENIE.TRYBREJESTRACJI, 
	               ZAMOWIENIE.RABAT_NARZUT,
	               ZAMOWIENIE.OBLICZANIE_WG_CEN, 
	               ZAMOWIENIE.ID_RACHUNKU, 
	               ZAMOWIENIE.ID_ETYKIETY, 
	               ZAMOWIENIE.INFORMACJE_DODATKOWE, 
	               ZAMOWIENIE.ZAMOWIENIE_INTERNETOWE, 
	               ZAMOWIENIE.KOD_KRESKOWY, 
	               ZAMOWIENIE.KONTRAHENT_NAZWA, 
	               ZAMOWIENIE.ID_KONTAKTU, 
	               ZAMOWIENIE.OSOBA_ZAMAWIAJACA, 
	               ZAMOWIENIE.FORMA_PLATNOSCI, 
	               ZAMOWIENIE.DNI_PLATNOSCI, 
	               ZAMOWIENIE.FAKTURA_DO_ZAMOWIENIA,
	               ZAMOWIENIE.NUMER_PRZESYLKI, 
	               ZAMOWIENIE.ID_OPERATORA_PRZESYLKI, 
	               ZAMOWIENIE.OPLACONE_INTERNETOWO, 
	               ZAMOWIENIE.TYP_SYS_INTERNETOWEGO, 
	               ZAMOWIENIE.ZAMOWIENIE_INTERNETOWE_ID, 
	               ZAMOWIENIE.DOKUMENT_Z_BUFORA, 
	               ZAMOWIENIE.DOK_ZWERYFIKOWANY, 
	               ZAMOWIENIE.ID_TYPU_DH, 
	               ZAMOWIENIE.ID_DOK_POWIELONEGO, 
	               ZAMOWIENIE.DATA_UTWORZENIA_WIERSZA, 
	               ZAMOWIENIE.DATA_BLOKADY_WIERSZA
            FROM ZAMOWIENIE
            JOIN FIRMA ON ZAMOWIENIE.ID_FIRMY = FIRMA.ID_FIRMY 
			LEFT JOIN KONTRAHENT ON ZAMOWIENIE.ID_KONTRAHENTA = KONTRAHENT.ID_KONTRAHENTA
			JOIN MAGAZYN ON ZAMOWIENIE.ID_MAGAZYNU = MAGAZYN.ID_MAGAZYNU
"""),
                PostExportSqlQueries =
                [
                    new ExportQueryCommand(
                        ExportQuerySource.MsSQL,
"""
UPDATE ZAMOWIENIE
                  SET NUMER = POLE10
                  FROM ZAMOWIENIE
                  WHERE NUMER <> POLE10 AND POLE10 IS NOT NULL AND POLE10 <> '';
                 
"""),
                ],
            };

            // In the post-export UPDATE, a row with NUMER 'A/1' and POLE10 'B/7' ends up with
            // NUMER 'B/7'. A row whose POLE10 is NULL or an empty string is left unchanged. Under
            // standard NULL comparison, a row whose NUMER is NULL is also skipped, because NUMER
            // <> POLE10 is then not true.
            return tableData;
        }
    }
}
