using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Dokument.Zamowienie
{
    #pragma warning disable CS1591
    /// <summary>
    /// Definition of the ZAMOWIENIE order table as read from the source database and rewritten into
    /// the SQLite export.
    /// </summary>
    public static class Zamowienie
    {
        /// <summary>
        /// Builds the export definition for the order table: its structure, its place in the export
        /// order and the tables it depends on, plus the queries that fill it.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // Every column listed here except ID_ZAMOWIENIA appears by name in the SELECT below;
            // adding a column means adding it to both places, or the export and the structure
            // drift apart.
            var tableData = new TableData(
                "ZAMOWIENIE",
                "DOKUMENT",
                "Dokument")
            {
                StructureColumns =
                {
                    new("ID_ZAMOWIENIA", new ColumnType(ColumnDataType.SqlText, null, null, null, false, true, true)),
                    new("ID_KONTRAHENTA", new ColumnType(ColumnDataType.SqlText, isNullable: true)),
                    new("ID_FIRMY", new ColumnType(ColumnDataType.SqlText)),
                    new("ID_MAGAZYNU", new ColumnType(ColumnDataType.SqlText)),
                    new("NUMER", new ColumnType(ColumnDataType.SqlMemo, isNullable: true)),
                    new("DATA", new ColumnType(ColumnDataType.SqlDate, isNullable: true)),
                    new("DATA_REALIZACJI", new ColumnType(ColumnDataType.SqlDate, isNullable: true)),
                    new("ZALICZKA", new ColumnType(ColumnDataType.SqlCurrency, isNullable: true)),
                    new("PRIORYTET", new ColumnType(ColumnDataType.SqlInt32, isNullable: true, defaultValue: "0")),
                    new("AUTO_REZERWACJA", new ColumnType(ColumnDataType.SqlInt32, isNullable: true, defaultValue: "0")),
                    new("NR_ZAMOWIENIA_KLIENTA", new ColumnType(ColumnDataType.SqlMemo, isNullable: true)),
                    new("TYP", new ColumnType(ColumnDataType.SqlInt32, isNullable: true)),
                    new("AUTONUMER", new ColumnType(ColumnDataType.SqlText)),
                    new("WARTOSC_BRUTTO", new ColumnType(ColumnDataType.SqlCurrency, isNullable: true)),
                    new("WARTOSC_NETTO", new ColumnType(ColumnDataType.SqlCurrency, isNullable: true)),
                    new("WARTOSC_NETTO_WAL", new ColumnType(ColumnDataType.SqlCurrency, isNullable: true)),
                    new("WARTOSC_BRUTTO_WAL", new ColumnType(ColumnDataType.SqlCurrency, isNullable: true)),
                    new("PRZELICZNIK_WAL", new ColumnType(ColumnDataType.SqlDouble, null, 14, 8, isNullable: true)),
                    new("SYM_WAL", new ColumnType(ColumnDataType.SqlChar, 3, isNullable: true)),
                    new("DOK_WAL", new ColumnType(ColumnDataType.SqlInt32, isNullable: true, defaultValue: "0")),
                    new("DATA_KURS_WAL", new ColumnType(ColumnDataType.SqlDate, isNullable: true)),
                    new("SEMAFOR", new ColumnType(ColumnDataType.SqlText, isNullable: true)),
                    new("STAN_REALIZ", new ColumnType(ColumnDataType.SqlChar, 1, isNullable: true)),
                    new("STATUS_ZAM", new ColumnType(ColumnDataType.SqlChar, 1, isNullable: true)),
                    new("FLAGA_STANU", new ColumnType(ColumnDataType.SqlInt32, isNullable: true)),
                    new("UWAGI", new ColumnType(ColumnDataType.SqlChar, 1000, isNullable: true)),
                    new("ID_PRACOWNIKA", new ColumnType(ColumnDataType.SqlText, isNullable: true)),
                    new("ID_UZYTKOWNIKA", new ColumnType(ColumnDataType.SqlText, isNullable: true)),
                    new("POLE1", new ColumnType(ColumnDataType.SqlVarChar, isNullable: true)),
                    new("POLE2", new ColumnType(ColumnDataType.SqlVarChar, isNullable: true)),
                    new("POLE3", new ColumnType(ColumnDataType.SqlVarChar, isNullable: true)),
                    new("POLE4", new ColumnType(ColumnDataType.SqlVarChar, isNullable: true)),
                    new("POLE5", new ColumnType(ColumnDataType.SqlVarChar, isNullable: true)),
                    new("POLE6", new ColumnType(ColumnDataType.SqlVarChar, isNullable: true)),
                    new("POLE7", new ColumnType(ColumnDataType.SqlVarChar, isNullable: true)),
                    new("POLE8", new ColumnType(ColumnDataType.SqlVarChar, isNullable: true)),
                    new("POLE9", new ColumnType(ColumnDataType.SqlVarChar, isNullable: true)),
                    new("POLE10", new ColumnType(ColumnDataType.SqlVarChar, isNullable: true)),
                    new("DOK_ZABLOKOWANY", new ColumnType(ColumnDataType.SqlInt32, isNullable: true, defaultValue: "0")),
                    new("TRYBREJESTRACJI", new ColumnType(ColumnDataType.SqlSmallInt, isNullable: true)),
                    new("RABAT_NARZUT", new ColumnType(ColumnDataType.SqlDouble, null, 6, 2, isNullable: true)),
                    new("OBLICZANIE_WG_CEN", new ColumnType(ColumnDataType.SqlNChar, 6, isNullable: true)),
                    new("ID_RACHUNKU", new ColumnType(ColumnDataType.SqlText)),
                    new("ID_ETYKIETY", new ColumnType(ColumnDataType.SqlText, isNullable: true)),
                    new("INFORMACJE_DODATKOWE", new ColumnType(ColumnDataType.SqlChar, 1000, isNullable: true)),
                    new("ZAMOWIENIE_INTERNETOWE", new ColumnType(ColumnDataType.SqlSmallInt, isNullable: true, defaultValue: "0")),
                    new("KOD_KRESKOWY", new ColumnType(ColumnDataType.SqlChar, 20, isNullable: true)),
                    new("KONTRAHENT_NAZWA", new ColumnType(ColumnDataType.SqlChar, 50, isNullable: true)),
                    new("ID_KONTAKTU", new ColumnType(ColumnDataType.SqlText, isNullable: true)),
                    new("OSOBA_ZAMAWIAJACA", new ColumnType(ColumnDataType.SqlChar, 101, isNullable: true)),
                    new("FORMA_PLATNOSCI", new ColumnType(ColumnDataType.SqlChar, 50, isNullable: true)),
                    new("DNI_PLATNOSCI", new ColumnType(ColumnDataType.SqlInt16, isNullable: true)),
                    new("FAKTURA_DO_ZAMOWIENIA", new ColumnType(ColumnDataType.SqlSmallInt, isNullable: true, defaultValue: "0")),
                    new("NUMER_PRZESYLKI", new ColumnType(ColumnDataType.SqlChar, 50, isNullable: true)),
                    new("ID_OPERATORA_PRZESYLKI", new ColumnType(ColumnDataType.SqlText, isNullable: true)),
                    new("OPLACONE_INTERNETOWO", new ColumnType(ColumnDataType.SqlSmallInt, isNullable: true, defaultValue: "0")),
                    new("TYP_SYS_INTERNETOWEGO", new ColumnType(ColumnDataType.SqlSmallInt, isNullable: true)),
                    new("ZAMOWIENIE_INTERNETOWE_ID", new ColumnType(ColumnDataType.SqlChar, 50, isNullable: true)),
                    new("DOKUMENT_Z_BUFORA", new ColumnType(ColumnDataType.SqlSmallInt, isNullable: true, defaultValue: "0")),
                    new("DOK_ZWERYFIKOWANY", new ColumnType(ColumnDataType.SqlSmallInt, isNullable: true, defaultValue: "0")),
                    new("ID_TYPU_DH", new ColumnType(ColumnDataType.SqlInt16, isNullable: true)),
                    new("ID_DOK_POWIELONEGO", new ColumnType(ColumnDataType.SqlDecimal, null, 18, 0)),
                    new("DATA_UTWORZENIA_WIERSZA", new ColumnType(ColumnDataType.SqlDateTime, defaultValue: "GETDATE()")),
                    new("DATA_BLOKADY_WIERSZA", new ColumnType(ColumnDataType.SqlDateTime, defaultValue: "GETDATE()")),
                },
            };

            // Position and required tables are applied before the export queries are attached;
            // this call does not depend on the query batch.
            tableData.ApplyPositionAndRequiredTables(position, requiredTables);
            
            // The SQL export runs against the source database, then the SQLite command runs on the
            // exported copy, so the UPDATE only ever touches exported rows and never the source
            // table.
            tableData.ExportQueryBatch = new ExportQueryBatch
            {
                SqlExport = new ExportQueryCommand(
                    ExportQuerySource.SQL,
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
			JOIN KONTRAHENT ON ZAMOWIENIE.ID_KONTRAHENTA = KONTRAHENT.ID_KONTRAHENTA
			JOIN MAGAZYN ON ZAMOWIENIE.ID_MAGAZYNU = MAGAZYN.ID_MAGAZYNU;
"""),
                PostExportSqlQueries =
                [
                    new ExportQueryCommand(
                        ExportQuerySource.SQLite,
"""
UPDATE ZAMOWIENIE
                  SET NUMER = POLE10
                  FROM ZAMOWIENIE
                  WHERE NUMER <> POLE10 AND POLE10 IS NOT NULL AND POLE10 <> '';
                 
"""),
                ],
            };

            // The returned definition carries both the column layout and the export queries;
            // callers get no other handle on the post-export step.
            return tableData;
        }
    }
}
