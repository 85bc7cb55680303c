/*
 * Describes the ROZRACHUNEK table for export as a TableData object: its columns, its single unique
 * key and the queries that move its rows. CreateTableData builds the object, passes the caller's
 * position and required tables to it, then attaches an export batch. In that batch, one MS SQL
 * query reads the highest existing ID_ROZRACHUNKU. A SQLite select then adds that value to every
 * source ID and replaces company, counterparty and bank account references with the idExport
 * values of joined tables. The select's @0 placeholder depends on the MS SQL result, so the
 * pre-export query has to run first.
 */
using System.Collections.Generic;
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Rozrachunek
{
    /// <summary>
    /// Carries no state; its only member is the static factory below, so callers never need an
    /// instance.
    /// </summary>
    public class Rozrachunek
    {
        /// <summary>
        /// Builds a new TableData on each call and returns it; the queries are only stored here,
        /// not run, and position and requiredTables are only forwarded. The export shifts every
        /// ID_ROZRACHUNKU past the target's current maximum: with a maximum of 500, source IDs 1
        /// and 7 become 501 and 507. On an empty target ISNULL turns the NULL maximum into 0, so
        /// IDs pass unchanged. The inner JOIN on FIRMA leaves out rows whose ID_FIRMY has no
        /// company row. Other ID columns such as ID_MAGAZYNU, ID_PRACOWNIKA and ID_NAG_DOK_F are
        /// copied without any remapping.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables) {
            // Each ColumnType names the data type first, then a length for Char and Varchar (30
            // for SYMBOL), or a precision and scale for Numeric and Decimal (18,0 for IDs, 15,2
            // for most amounts). The fifth argument is false only for ID_ROZRACHUNKU and the two
            // DateTime columns. The sixth is true only for ID_ROZRACHUNKU, which is also the sole
            // unique key. Defaults are SQL expression text, so string defaults keep their quotes,
            // as in "'PLN'", and "getdate()" is a function call. The SQLite select below lists its
            // columns in this same order, keeping the two lists aligned by position.
            var tableData = new TableData("ROZRACHUNEK", null, "Rozrachunek")
            {
                StructureColumns = {
                    new KeyValuePair<string, ColumnType>("ID_ROZRACHUNKU", new ColumnType(ColumnDataType.Numeric, null, 18, 0, false, true, false, null, null)),
                    new KeyValuePair<string, ColumnType>("ID_FIRMY", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("ID_NAG_DOK_F", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("ID_POZ_DOK_F", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("ID_NAG_DOK_M", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("ID_POZ_DOK_M", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("TYP_DOK", new ColumnType(ColumnDataType.Char, 1, null, null, true, false, false, "''", null)),
                    new KeyValuePair<string, ColumnType>("ID_MAGAZYNU", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("ID_PRACOWNIKA", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("ID_ROZRACHUNEK_KLASYFIKACJA", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("ID_UZYTKOWNIKA", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("ID_KONTRAHENTA", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("TYP_KARTOTEKI", new ColumnType(ColumnDataType.Char, 1, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("KARTOTEKA", new ColumnType(ColumnDataType.Varchar, 10, null, null, true, false, false, "''", null)),
                    new KeyValuePair<string, ColumnType>("KWOTA", new ColumnType(ColumnDataType.Decimal, null, 15, 2, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("KWOTA_W", new ColumnType(ColumnDataType.Decimal, null, 15, 2, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("POZOSTALO", new ColumnType(ColumnDataType.Decimal, null, 15, 2, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("POZOSTALO_W", new ColumnType(ColumnDataType.Decimal, null, 15, 2, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("POZOSTALO_K", new ColumnType(ColumnDataType.Decimal, null, 15, 2, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("POZOSTALO_W_K", new ColumnType(ColumnDataType.Decimal, null, 15, 2, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("SYM_WALUTY", new ColumnType(ColumnDataType.Varchar, 3, null, null, true, false, false, "'PLN'", null)),
                    new KeyValuePair<string, ColumnType>("STRONA", new ColumnType(ColumnDataType.Char, 2, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("SYMBOL", new ColumnType(ColumnDataType.Varchar, 30, null, null, true, false, false, "''", null)),
                    new KeyValuePair<string, ColumnType>("NR_DOK", new ColumnType(ColumnDataType.Varchar, 30, null, null, true, false, false, "''", null)),
                    new KeyValuePair<string, ColumnType>("DATA_DOK", new ColumnType(ColumnDataType.Integer, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("TERMIN_PLATNOSCI", new ColumnType(ColumnDataType.Integer, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("RODZAJ", new ColumnType(ColumnDataType.Char, 1, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("OPIS", new ColumnType(ColumnDataType.Varchar, 250, null, null, true, false, false, "''", null)),
                    new KeyValuePair<string, ColumnType>("UWAGI", new ColumnType(ColumnDataType.Varchar, 1000, null, null, true, false, false, "''", null)),
                    new KeyValuePair<string, ColumnType>("FORMA_PLATNOSCI", new ColumnType(ColumnDataType.Varchar, 50, null, null, true, false, false, "'gotówka'", null)),
                    new KeyValuePair<string, ColumnType>("CZY_ROZLICZONY", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("CZY_ROZLICZONY_K", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("CZY_PRZETERMINOWANY", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("CZY_PRZETERMINOWANY_K", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("CZY_KOREKTA", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("CZY_RK", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("CZY_BO", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("CZY_KOMPENSATA", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("NR_KONTA", new ColumnType(ColumnDataType.Varchar, 60, null, null, true, false, false, "''", null)),
                    new KeyValuePair<string, ColumnType>("AGREGAT", new ColumnType(ColumnDataType.Varchar, 60, null, null, true, false, false, "''", null)),
                    new KeyValuePair<string, ColumnType>("NAZWA_KONTA", new ColumnType(ColumnDataType.Varchar, 150, null, null, true, false, false, "''", null)),
                    new KeyValuePair<string, ColumnType>("ZNACZNIK_TRANSAKCJI", new ColumnType(ColumnDataType.Varchar, 30, null, null, true, false, false, "''", null)),
                    new KeyValuePair<string, ColumnType>("SEMAFOR", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("FLAGA_STANU", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("POLE1", new ColumnType(ColumnDataType.Varchar, 100, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("POLE2", new ColumnType(ColumnDataType.Varchar, 100, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("POLE3", new ColumnType(ColumnDataType.Varchar, 100, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("POLE4", new ColumnType(ColumnDataType.Varchar, 100, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("POLE5", new ColumnType(ColumnDataType.Varchar, 100, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("POLE6", new ColumnType(ColumnDataType.Varchar, 100, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("POLE7", new ColumnType(ColumnDataType.Varchar, 100, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("POLE8", new ColumnType(ColumnDataType.Varchar, 100, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("POLE9", new ColumnType(ColumnDataType.Varchar, 100, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("POLE10", new ColumnType(ColumnDataType.Varchar, 100, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("KIERUNEK_ZAPLATY", new ColumnType(ColumnDataType.Integer, null, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("SUMA_ODSETEK", new ColumnType(ColumnDataType.Decimal, null, 16, 2, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("ID_FAKTURY", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("ID_ZAMOWIENIA", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("APLIKACJA_STATUS", new ColumnType(ColumnDataType.Integer, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("ID_ETYKIETY", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("DATA_OST_ROZL", new ColumnType(ColumnDataType.Integer, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("ID_RACHUNKU", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("DATA_UTWORZENIA_WIERSZA", new ColumnType(ColumnDataType.DateTime, null, null, null, false, false, false, "getdate()", null)),
                    new KeyValuePair<string, ColumnType>("DATA_BLOKADY_WIERSZA", new ColumnType(ColumnDataType.DateTime, null, null, null, false, false, false, "getdate()", null)),
                    new KeyValuePair<string, ColumnType>("PP", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("PP_NIP", new ColumnType(ColumnDataType.Varchar, 30, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("PP_NR_FAKTURY", new ColumnType(ColumnDataType.Varchar, 30, null, null, true, false, false, null, null)),
                    new KeyValuePair<string, ColumnType>("PP_KW_VAT_K", new ColumnType(ColumnDataType.Decimal, null, 15, 2, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("PP_KW_VAT_R", new ColumnType(ColumnDataType.Decimal, null, 15, 2, true, false, false, "0", null)),
                    new KeyValuePair<string, ColumnType>("KOD_RODZAJU_KWOTY", new ColumnType(ColumnDataType.Varchar, 2, null, null, true, false, false, "'B'", null)),
                    new KeyValuePair<string, ColumnType>("ID_TERMINARZA", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false, "0", null))
                },
                UniqueConstraints = {
                    new List<string> { "ID_ROZRACHUNKU" }
                }
            };
            // Runs once the initializer has filled StructureColumns and UniqueConstraints and
            // before ExportQueryBatch is assigned, so anything this call reads sees the full
            // column list and unique key but no export batch yet.
            tableData.ApplyPositionAndRequiredTables(position, requiredTables);

            // ID_KONTRAHENTA is resolved by TYP_KARTOTEKI: 'k', 'p' and 'u' take idExport from
            // KONTRAHENT, PRACOWNIK or URZEDY, and any other type or a missing match gives 0.
            // ID_RACHUNKU depends on the sign of KIERUNEK_ZAPLATY: below zero it takes the account
            // of the same card type, and above zero it takes the company account with the same
            // ID_FIRMY. Zero or NULL gives 0. For example, TYP_KARTOTEKI 'p' with KIERUNEK_ZAPLATY
            // -1 yields RACHUNEK_PRACOWNIKA.idExport. The type and sign conditions keep the joins
            // apart, so at most one branch of each CASE finds a joined row.
            tableData.ExportQueryBatch = new ExportQueryBatch
            {
                PreExportSqlQueries = new List<ExportQueryCommand>
                {
                    new ExportQueryCommand(
                        ExportQuerySource.MsSQL,
                        "SELECT ISNULL(MAX(ID_ROZRACHUNKU), 0) AS MaxIdRozrachunku FROM ROZRACHUNEK;",
                        null)
                },
                SqlExport = new ExportQueryCommand(
                    ExportQuerySource.SQLite,
                    @"SELECT
                ROZRACHUNEK.ID_ROZRACHUNKU + @0 AS ID_ROZRACHUNKU,
                FIRMA.idExport AS ID_FIRMY,
                ROZRACHUNEK.ID_NAG_DOK_F,
                ROZRACHUNEK.ID_POZ_DOK_F,
                ROZRACHUNEK.ID_NAG_DOK_M,
                ROZRACHUNEK.ID_POZ_DOK_M,
                ROZRACHUNEK.TYP_DOK,
                ROZRACHUNEK.ID_MAGAZYNU,
                ROZRACHUNEK.ID_PRACOWNIKA,
                ROZRACHUNEK.ID_ROZRACHUNEK_KLASYFIKACJA,
                ROZRACHUNEK.ID_UZYTKOWNIKA,
                CASE
                    WHEN KONTRAHENT.ID_KONTRAHENTA IS NOT NULL THEN KONTRAHENT.idExport
                    WHEN PRACOWNIK.ID_PRACOWNIKA IS NOT NULL THEN PRACOWNIK.idExport
                    WHEN URZEDY.ID_URZEDU IS NOT NULL THEN URZEDY.idExport
                    ELSE 0 
                END AS ID_KONTRAHENTA,
                ROZRACHUNEK.TYP_KARTOTEKI,
                ROZRACHUNEK.KARTOTEKA,
                ROZRACHUNEK.KWOTA,
                ROZRACHUNEK.KWOTA_W,
                ROZRACHUNEK.POZOSTALO,
                ROZRACHUNEK.POZOSTALO_W,
                ROZRACHUNEK.POZOSTALO_K,
                ROZRACHUNEK.POZOSTALO_W_K,
                ROZRACHUNEK.SYM_WALUTY,
                ROZRACHUNEK.STRONA,
                ROZRACHUNEK.SYMBOL,
                ROZRACHUNEK.NR_DOK,
                ROZRACHUNEK.DATA_DOK,
                ROZRACHUNEK.TERMIN_PLATNOSCI,
                ROZRACHUNEK.RODZAJ,
                ROZRACHUNEK.OPIS,
                ROZRACHUNEK.UWAGI,
                ROZRACHUNEK.FORMA_PLATNOSCI,
                ROZRACHUNEK.CZY_ROZLICZONY,
                ROZRACHUNEK.CZY_ROZLICZONY_K,
                ROZRACHUNEK.CZY_PRZETERMINOWANY,
                ROZRACHUNEK.CZY_PRZETERMINOWANY_K,
                ROZRACHUNEK.CZY_KOREKTA,
                ROZRACHUNEK.CZY_RK,
                ROZRACHUNEK.CZY_BO,
                ROZRACHUNEK.CZY_KOMPENSATA,
                ROZRACHUNEK.NR_KONTA,
                ROZRACHUNEK.AGREGAT,
                ROZRACHUNEK.NAZWA_KONTA,
                ROZRACHUNEK.ZNACZNIK_TRANSAKCJI,
                ROZRACHUNEK.SEMAFOR,
                ROZRACHUNEK.FLAGA_STANU,
                ROZRACHUNEK.POLE1,
                ROZRACHUNEK.POLE2,
                ROZRACHUNEK.POLE3,
                ROZRACHUNEK.POLE4,
                ROZRACHUNEK.POLE5,
                ROZRACHUNEK.POLE6,
                ROZRACHUNEK.POLE7,
                ROZRACHUNEK.POLE8,
                ROZRACHUNEK.POLE9,
                ROZRACHUNEK.POLE10,
                ROZRACHUNEK.KIERUNEK_ZAPLATY,
                ROZRACHUNEK.SUMA_ODSETEK,
                ROZRACHUNEK.ID_FAKTURY,
                ROZRACHUNEK.ID_ZAMOWIENIA,
                ROZRACHUNEK.APLIKACJA_STATUS,
                ROZRACHUNEK.ID_ETYKIETY,
                ROZRACHUNEK.DATA_OST_ROZL,
                CASE
                    WHEN RACHUNEK_KONTRAHENTA.ID_KONTRAHENTA IS NOT NULL THEN RACHUNEK_KONTRAHENTA.idExport
                    WHEN RACHUNEK_PRACOWNIKA.ID_PRACOWNIKA IS NOT NULL THEN RACHUNEK_PRACOWNIKA.idExport
                    WHEN RACHUNEK_URZEDU.ID_URZEDU IS NOT NULL THEN RACHUNEK_URZEDU.idExport
                    WHEN RACHUNEK_FIRMY.ID_FIRMY IS NOT NULL THEN RACHUNEK_FIRMY.idExport
                    ELSE 0 
                END AS ID_RACHUNKU,
                ROZRACHUNEK.DATA_UTWORZENIA_WIERSZA,
                ROZRACHUNEK.DATA_BLOKADY_WIERSZA,
                ROZRACHUNEK.PP,
                ROZRACHUNEK.PP_NIP,
                ROZRACHUNEK.PP_NR_FAKTURY,
                ROZRACHUNEK.PP_KW_VAT_K,
                ROZRACHUNEK.PP_KW_VAT_R,
                ROZRACHUNEK.KOD_RODZAJU_KWOTY,
                ROZRACHUNEK.ID_TERMINARZA
            FROM ROZRACHUNEK
            JOIN FIRMA ON ROZRACHUNEK.ID_FIRMY = FIRMA.ID_FIRMY
            LEFT JOIN KONTRAHENT ON KONTRAHENT.ID_KONTRAHENTA = ROZRACHUNEK.ID_KONTRAHENTA AND ROZRACHUNEK.TYP_KARTOTEKI = 'k'
            LEFT JOIN PRACOWNIK ON PRACOWNIK.ID_PRACOWNIKA = ROZRACHUNEK.ID_KONTRAHENTA AND ROZRACHUNEK.TYP_KARTOTEKI = 'p'
            LEFT JOIN URZEDY ON URZEDY.ID_URZEDU = ROZRACHUNEK.ID_KONTRAHENTA AND ROZRACHUNEK.TYP_KARTOTEKI = 'u'
            LEFT JOIN RACHUNEK_KONTRAHENTA ON RACHUNEK_KONTRAHENTA.ID_RACHUNKU = ROZRACHUNEK.ID_RACHUNKU AND ROZRACHUNEK.TYP_KARTOTEKI = 'k' AND ROZRACHUNEK.KIERUNEK_ZAPLATY < 0
            LEFT JOIN RACHUNEK_PRACOWNIKA ON RACHUNEK_PRACOWNIKA.ID_RACHUNKU = ROZRACHUNEK.ID_RACHUNKU AND ROZRACHUNEK.TYP_KARTOTEKI = 'p' AND ROZRACHUNEK.KIERUNEK_ZAPLATY < 0
            LEFT JOIN RACHUNEK_URZEDU ON RACHUNEK_URZEDU.ID_RACHUNKU = ROZRACHUNEK.ID_RACHUNKU AND ROZRACHUNEK.TYP_KARTOTEKI = 'u' AND ROZRACHUNEK.KIERUNEK_ZAPLATY < 0
            LEFT JOIN RACHUNEK_FIRMY ON RACHUNEK_FIRMY.ID_RACHUNKU = ROZRACHUNEK.ID_RACHUNKU AND ROZRACHUNEK.KIERUNEK_ZAPLATY > 0 AND RACHUNEK_FIRMY.ID_FIRMY = ROZRACHUNEK.ID_FIRMY",
                    "[0]['MaxIdRozrachunku']")
            };

            // Hands back the configured definition. The SQLite command's last argument,
            // "[0]['MaxIdRozrachunku']", points to the first row of the MS SQL result by the alias
            // that query gives its ISNULL(MAX(...)) value, so renaming that alias means changing
            // both strings.
            return tableData;
        }
    }
}
