/*
 * Reads open settlements from a SQL Server source and turns each result row into a ROZRACHUNEK
 * row. SelectSql is the query, and MapRow is called once per reader row, adding that row to the
 * TableData it is given. The query takes the company ID from the first STCOMPANYDATA row whose
 * ENDDATE is 9999-12-31. It computes the amount left once, in a CROSS APPLY: the absolute gross
 * total minus the summed ILOSC_ROZL of the transaction's operations, with no operations counting
 * as 0. It then keeps only buffer-free documents with something left, ordered by transaction ID.
 * Most output columns are fixed constants, so only the document, contractor, amount, currency and
 * date columns vary per row.
 */
using Shared.PluginCore.Helpers;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;
using Microsoft.Data.SqlClient;

namespace SymfoniaImportPlugin.Definitions.Rozrachunek;

/// <summary>
/// Defines the ROZRACHUNEK rows: one per money transaction of a posted sale or purchase document
/// that is not settled in full, with the amount still left to settle.
/// </summary>
public class Rozrachunek : ISqlTableDefinition
{
    /// <summary>
    /// Fixed name of the target table. It is independent of the query, but every column key written
    /// by MapRow must exactly match an alias in SelectSql, so renaming an alias in one place means
    /// renaming it in the other.
    /// </summary>
    public string Name => "ROZRACHUNEK";

    /// <summary>
    /// A document's money transaction (HM.TR of type 1) is settled by its operations (HM.OP); what
    /// they have not settled of the document's gross total is left. A sale document (type 203) is
    /// a receivable of its contractor, a purchase document (type 1) a payable. Open settlements are
    /// moved whatever the contractor filters say. Days count from 1800-12-28.
    /// </summary>
    public string SelectSql =>
        @"
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                SELECT
                    CAST(TR.ID AS NUMERIC(18,0)) AS ID_ROZRACHUNKU,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_NAG_DOK_F,
                    CAST(0 AS NUMERIC(18,0)) AS ID_POZ_DOK_F,
                    CAST(0 AS NUMERIC(18,0)) AS ID_NAG_DOK_M,
                    CAST(0 AS NUMERIC(18,0)) AS ID_POZ_DOK_M,
                    CAST('' AS CHAR(1)) AS TYP_DOK,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(0 AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_ROZRACHUNEK_KLASYFIKACJA,
                    CAST(3000001 AS NUMERIC(18,0)) AS ID_UZYTKOWNIKA,
                    CAST(DK.KHID AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST('k' AS CHAR(1)) AS TYP_KARTOTEKI,
                    CAST('' AS VARCHAR(10)) AS KARTOTEKA,
                    CAST(ABS(DK.RAZEM) AS DECIMAL(15,2)) AS KWOTA,
                    CAST(IIF(ISNULL(DK.WALUTA, '') IN ('', 'PLN'), 0, ABS(DK.RAZEM) / NULLIF(DK.KURS, 0)) AS DECIMAL(15,2)) AS KWOTA_W,
                    CAST(R.POZOSTALO AS DECIMAL(15,2)) AS POZOSTALO,
                    CAST(IIF(ISNULL(DK.WALUTA, '') IN ('', 'PLN'), 0, R.POZOSTALO / NULLIF(DK.KURS, 0)) AS DECIMAL(15,2)) AS POZOSTALO_W,
                    CAST(0 AS DECIMAL(15,2)) AS POZOSTALO_K,
                    CAST(0 AS DECIMAL(15,2)) AS POZOSTALO_W_K,
                    CAST(IIF(ISNULL(DK.WALUTA, '') = '', 'PLN', DK.WALUTA) AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(IIF(DK.TYP = 203, 'WN', 'MA') AS CHAR(2)) AS STRONA,
                    CAST(DK.KOD AS VARCHAR(30)) AS SYMBOL,
                    CAST(DK.KOD AS VARCHAR(30)) AS NR_DOK,
                    CAST(DATEDIFF(DAY, '1800-12-28', DK.DATA) AS INT) AS DATA_DOK,
                    CAST(DATEDIFF(DAY, '1800-12-28', IIF(ISNULL(DK.PLATTERMIN, DK.DATA) < DK.DATA, DK.DATA, ISNULL(DK.PLATTERMIN, DK.DATA))) AS INT) AS TERMIN_PLATNOSCI,
                    CAST(IIF(DK.TYP = 203, 'N', 'Z') AS CHAR(1)) AS RODZAJ,
                    CAST(CONCAT(DK.KOD, ' (', CAST(ABS(DK.RAZEM) AS DECIMAL(15,2)), ')') AS VARCHAR(250)) AS OPIS,
                    CAST(CONCAT('Dokument: ', DK.KOD, ' | Kontrahent: ', KH.NAZWA, ' | Pozostało: ', CAST(R.POZOSTALO AS DECIMAL(15,2))) AS VARCHAR(1000)) AS UWAGI,
                    CAST('gotówka' AS VARCHAR(50)) AS FORMA_PLATNOSCI,
                    CAST(0 AS TINYINT) AS CZY_ROZLICZONY,
                    CAST(0 AS TINYINT) AS CZY_ROZLICZONY_K,
                    CAST(IIF(ISNULL(DK.PLATTERMIN, DK.DATA) < CAST(GETDATE() AS DATE), 1, 0) AS TINYINT) AS CZY_PRZETERMINOWANY,
                    CAST(0 AS TINYINT) AS CZY_PRZETERMINOWANY_K,
                    CAST(0 AS TINYINT) AS CZY_KOREKTA,
                    CAST(0 AS TINYINT) AS CZY_RK,
                    CAST(0 AS TINYINT) AS CZY_BO,
                    CAST(0 AS TINYINT) AS CZY_KOMPENSATA,
                    CAST('' AS VARCHAR(60)) AS NR_KONTA,
                    CAST('' AS VARCHAR(60)) AS AGREGAT,
                    CAST(KH.NAZWA AS VARCHAR(150)) AS NAZWA_KONTA,
                    CAST('' AS VARCHAR(30)) AS ZNACZNIK_TRANSAKCJI,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(NULL AS VARCHAR(100)) AS POLE1,
                    CAST(NULL AS VARCHAR(100)) AS POLE2,
                    CAST(NULL AS VARCHAR(100)) AS POLE3,
                    CAST(NULL AS VARCHAR(100)) AS POLE4,
                    CAST(NULL AS VARCHAR(100)) AS POLE5,
                    CAST(NULL AS VARCHAR(100)) AS POLE6,
                    CAST(NULL AS VARCHAR(100)) AS POLE7,
                    CAST(NULL AS VARCHAR(100)) AS POLE8,
                    CAST(NULL AS VARCHAR(100)) AS POLE9,
                    CAST(NULL AS VARCHAR(100)) AS POLE10,
                    CAST(IIF(DK.TYP = 203, 1, -1) AS INT) AS KIERUNEK_ZAPLATY,
                    CAST(0 AS DECIMAL(16,2)) AS SUMA_ODSETEK,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_FAKTURY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ZAMOWIENIA,
                    CAST(0 AS INT) AS APLIKACJA_STATUS,
                    CAST(0 AS NUMERIC(18,0)) AS ID_ETYKIETY,
                    CAST(0 AS INT) AS DATA_OST_ROZL,
                    CAST(0 AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(GETDATE() AS DATETIME) AS DATA_UTWORZENIA_WIERSZA,
                    CAST(GETDATE() AS DATETIME) AS DATA_BLOKADY_WIERSZA,
                    CAST(0 AS TINYINT) AS PP,
                    CAST('' AS VARCHAR(30)) AS PP_NIP,
                    CAST('' AS VARCHAR(30)) AS PP_NR_FAKTURY,
                    CAST(0 AS DECIMAL(15,2)) AS PP_KW_VAT_K,
                    CAST(0 AS DECIMAL(15,2)) AS PP_KW_VAT_R,
                    CAST('B' AS VARCHAR(2)) AS KOD_RODZAJU_KWOTY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_TERMINARZA
                FROM HM.DK
                JOIN HM.TR ON TR.OWNER_ID = DK.ID AND TR.TYP = 1
                LEFT JOIN HM.KH ON KH.ID = DK.KHID
                CROSS APPLY (
                    SELECT ABS(DK.RAZEM) - ISNULL((SELECT SUM(OP.ILOSC_ROZL) FROM HM.OP WHERE OP.ID_TRANSAKCJI = TR.ID), 0) AS POZOSTALO
                ) AS R
                WHERE DK.BUFOR <> 1 AND DK.TYP IN (203, 1) AND R.POZOSTALO > 0
                ORDER BY TR.ID;";

    /// <summary>
    /// Copies each column under the same name as the SELECT alias: NUMERIC and DECIMAL are read
    /// as decimal, INT as int, TINYINT as byte, the character types as string and DATETIME as
    /// DateTime.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // Each call adds one row and commits it with Insert. Worked example: a purchase document
        // of type 1 with RAZEM -1230.00, of which operations have settled 1000.00, gives KWOTA
        // 1230.00 and POZOSTALO 230.00. The same row gets STRONA MA, RODZAJ Z and KIERUNEK_ZAPLATY
        // -1, while a type 203 sale gives WN, N and 1. With WALUTA EUR and KURS 4.00, KWOTA_W is
        // 307.50 and POZOSTALO_W is 57.50. With KURS 0, NULLIF yields NULL for both. With PLN or
        // no currency, both are 0. A payment term earlier than the document date, or missing,
        // makes TERMIN_PLATNOSCI equal to DATA_DOK.
        tableData.CreateRow()
            .AddColumn("ID_ROZRACHUNKU", ReaderHelper.GetDecimal(reader, "ID_ROZRACHUNKU"))
            .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
            .AddColumn("ID_NAG_DOK_F", ReaderHelper.GetDecimal(reader, "ID_NAG_DOK_F"))
            .AddColumn("ID_POZ_DOK_F", ReaderHelper.GetDecimal(reader, "ID_POZ_DOK_F"))
            .AddColumn("ID_NAG_DOK_M", ReaderHelper.GetDecimal(reader, "ID_NAG_DOK_M"))
            .AddColumn("ID_POZ_DOK_M", ReaderHelper.GetDecimal(reader, "ID_POZ_DOK_M"))
            .AddColumn("TYP_DOK", ReaderHelper.GetString(reader, "TYP_DOK"))
            .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
            .AddColumn("ID_PRACOWNIKA", ReaderHelper.GetDecimal(reader, "ID_PRACOWNIKA"))
            .AddColumn("ID_ROZRACHUNEK_KLASYFIKACJA", ReaderHelper.GetDecimal(reader, "ID_ROZRACHUNEK_KLASYFIKACJA"))
            .AddColumn("ID_UZYTKOWNIKA", ReaderHelper.GetDecimal(reader, "ID_UZYTKOWNIKA"))
            .AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
            .AddColumn("TYP_KARTOTEKI", ReaderHelper.GetString(reader, "TYP_KARTOTEKI"))
            .AddColumn("KARTOTEKA", ReaderHelper.GetString(reader, "KARTOTEKA"))
            .AddColumn("KWOTA", ReaderHelper.GetDecimal(reader, "KWOTA"))
            .AddColumn("KWOTA_W", ReaderHelper.GetDecimal(reader, "KWOTA_W"))
            .AddColumn("POZOSTALO", ReaderHelper.GetDecimal(reader, "POZOSTALO"))
            .AddColumn("POZOSTALO_W", ReaderHelper.GetDecimal(reader, "POZOSTALO_W"))
            .AddColumn("POZOSTALO_K", ReaderHelper.GetDecimal(reader, "POZOSTALO_K"))
            .AddColumn("POZOSTALO_W_K", ReaderHelper.GetDecimal(reader, "POZOSTALO_W_K"))
            .AddColumn("SYM_WALUTY", ReaderHelper.GetString(reader, "SYM_WALUTY"))
            .AddColumn("STRONA", ReaderHelper.GetString(reader, "STRONA"))
            .AddColumn("SYMBOL", ReaderHelper.GetString(reader, "SYMBOL"))
            .AddColumn("NR_DOK", ReaderHelper.GetString(reader, "NR_DOK"))
            .AddColumn("DATA_DOK", ReaderHelper.GetInt(reader, "DATA_DOK"))
            .AddColumn("TERMIN_PLATNOSCI", ReaderHelper.GetInt(reader, "TERMIN_PLATNOSCI"))
            .AddColumn("RODZAJ", ReaderHelper.GetString(reader, "RODZAJ"))
            .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
            .AddColumn("UWAGI", ReaderHelper.GetString(reader, "UWAGI"))
            .AddColumn("FORMA_PLATNOSCI", ReaderHelper.GetString(reader, "FORMA_PLATNOSCI"))
            .AddColumn("CZY_ROZLICZONY", ReaderHelper.GetByte(reader, "CZY_ROZLICZONY"))
            .AddColumn("CZY_ROZLICZONY_K", ReaderHelper.GetByte(reader, "CZY_ROZLICZONY_K"))
            .AddColumn("CZY_PRZETERMINOWANY", ReaderHelper.GetByte(reader, "CZY_PRZETERMINOWANY"))
            .AddColumn("CZY_PRZETERMINOWANY_K", ReaderHelper.GetByte(reader, "CZY_PRZETERMINOWANY_K"))
            .AddColumn("CZY_KOREKTA", ReaderHelper.GetByte(reader, "CZY_KOREKTA"))
            .AddColumn("CZY_RK", ReaderHelper.GetByte(reader, "CZY_RK"))
            .AddColumn("CZY_BO", ReaderHelper.GetByte(reader, "CZY_BO"))
            .AddColumn("CZY_KOMPENSATA", ReaderHelper.GetByte(reader, "CZY_KOMPENSATA"))
            .AddColumn("NR_KONTA", ReaderHelper.GetString(reader, "NR_KONTA"))
            .AddColumn("AGREGAT", ReaderHelper.GetString(reader, "AGREGAT"))
            .AddColumn("NAZWA_KONTA", ReaderHelper.GetString(reader, "NAZWA_KONTA"))
            .AddColumn("ZNACZNIK_TRANSAKCJI", ReaderHelper.GetString(reader, "ZNACZNIK_TRANSAKCJI"))
            .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
            .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
            .AddColumn("POLE1", ReaderHelper.GetString(reader, "POLE1"))
            .AddColumn("POLE2", ReaderHelper.GetString(reader, "POLE2"))
            .AddColumn("POLE3", ReaderHelper.GetString(reader, "POLE3"))
            .AddColumn("POLE4", ReaderHelper.GetString(reader, "POLE4"))
            .AddColumn("POLE5", ReaderHelper.GetString(reader, "POLE5"))
            .AddColumn("POLE6", ReaderHelper.GetString(reader, "POLE6"))
            .AddColumn("POLE7", ReaderHelper.GetString(reader, "POLE7"))
            .AddColumn("POLE8", ReaderHelper.GetString(reader, "POLE8"))
            .AddColumn("POLE9", ReaderHelper.GetString(reader, "POLE9"))
            .AddColumn("POLE10", ReaderHelper.GetString(reader, "POLE10"))
            .AddColumn("KIERUNEK_ZAPLATY", ReaderHelper.GetInt(reader, "KIERUNEK_ZAPLATY"))
            .AddColumn("SUMA_ODSETEK", ReaderHelper.GetDecimal(reader, "SUMA_ODSETEK"))
            .AddColumn("ID_FAKTURY", ReaderHelper.GetDecimal(reader, "ID_FAKTURY"))
            .AddColumn("ID_ZAMOWIENIA", ReaderHelper.GetDecimal(reader, "ID_ZAMOWIENIA"))
            .AddColumn("APLIKACJA_STATUS", ReaderHelper.GetInt(reader, "APLIKACJA_STATUS"))
            .AddColumn("ID_ETYKIETY", ReaderHelper.GetDecimal(reader, "ID_ETYKIETY"))
            .AddColumn("DATA_OST_ROZL", ReaderHelper.GetInt(reader, "DATA_OST_ROZL"))
            .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
            .AddColumn("DATA_UTWORZENIA_WIERSZA", ReaderHelper.GetDateTime(reader, "DATA_UTWORZENIA_WIERSZA"))
            .AddColumn("DATA_BLOKADY_WIERSZA", ReaderHelper.GetDateTime(reader, "DATA_BLOKADY_WIERSZA"))
            .AddColumn("PP", ReaderHelper.GetByte(reader, "PP"))
            .AddColumn("PP_NIP", ReaderHelper.GetString(reader, "PP_NIP"))
            .AddColumn("PP_NR_FAKTURY", ReaderHelper.GetString(reader, "PP_NR_FAKTURY"))
            .AddColumn("PP_KW_VAT_K", ReaderHelper.GetDecimal(reader, "PP_KW_VAT_K"))
            .AddColumn("PP_KW_VAT_R", ReaderHelper.GetDecimal(reader, "PP_KW_VAT_R"))
            .AddColumn("KOD_RODZAJU_KWOTY", ReaderHelper.GetString(reader, "KOD_RODZAJU_KWOTY"))
            .AddColumn("ID_TERMINARZA", ReaderHelper.GetDecimal(reader, "ID_TERMINARZA"))
            .Insert();
        // The same TableData instance that came in is returned with one more row, so the caller
        // keeps passing it to the next MapRow call. The overdue flag was fixed in the query by
        // comparing the unclamped payment term, or the document date when there is none, with
        // today's date.
        return tableData;
    }
}
