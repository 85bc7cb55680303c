/*
 * Turns each element of the 'MAGAZYNY' dictionary into a MAGAZYN row. SelectSql reads the elements
 * together with the company id and derives the names and the inactive flag, and MapRow copies each
 * reader row into TableData. ELEMENTID becomes ID_MAGAZYNU unchanged, the same value that
 * KATEGORIA_ARTYKULU, KATEGORIA_ARTYKULU_TREE and KOD_KRESKOWY write. Their rows therefore match
 * these warehouses as long as all of them run with the same '$SkipInactiveWarehouses' value. Most
 * other columns are constants, NULL or empty strings.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Magazyn
{
    /// <summary>
    /// Import definition for the MAGAZYN table. The warehouses are the elements of the 'MAGAZYNY'
    /// dictionary: the title is the symbol and the description, when filled, the name.
    /// </summary>
    public class Magazyn : ISqlTableDefinition
    {
        public string Name => "MAGAZYN";

        /// <summary>
        /// With $SkipInactiveWarehouses an inactive warehouse is left out unless an order placed in
        /// it still has a line with a quantity left to realise, because such orders are always
        /// moved and need their warehouse.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @SkipInactiveWarehouses BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveWarehouses') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                SELECT
                    CAST(EL.ELEMENTID AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(IIF(ISNULL(EL.DESCRIPTION, '') = '', EL.TITLE, EL.DESCRIPTION) AS VARCHAR(50)) AS NAZWA,
                    CAST(EL.TITLE AS VARCHAR(10)) AS SYMBOL,
                    CAST(NULL AS VARCHAR(100)) AS LOKALIZACJA,
                    CAST(EL.DESCRIPTION AS VARCHAR(200)) AS OPIS,
                    CAST('Praca' AS VARCHAR(10)) AS STAN_MAGAZYNU,
                    CAST(NULL AS VARCHAR(70)) AS KONTO_FK_MAGAZYNU,
                    CAST(NULL AS VARCHAR(70)) AS KONTO_FK_OPAKOWAN,
                    CAST(NULL AS VARCHAR(70)) AS KONTO_FK_TOWWDRODZE,
                    CAST(NULL AS VARCHAR(500)) AS NAGLOWEK,
                    CAST(NULL AS VARCHAR(50)) AS MIEJSCE_WYSTAWIENIA,
                    CAST('' AS VARCHAR(20)) AS WYROZNIK_SYNCHRONIZACJI,
                    CAST(0 AS NUMERIC(18,0)) AS ID_RACHUNKU,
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
                    CAST(0 AS TINYINT) AS REMANENT_CZASTKOWY,
                    CAST(0 AS TINYINT) AS WSPOLNA_NUM_INDEKSOW,
                    CAST('' AS VARCHAR(30)) AS MASKA_I_KATALOG,
                    CAST('' AS VARCHAR(30)) AS MASKA_I_HANDL,
                    CAST(0 AS TINYINT) AS WZORZEC_KAT_ART_TREE,
                    CAST(IIF(EL.ACTIVE = 1, 0, 1) AS TINYINT) AS NIEAKTYWNY,
                    CAST(0 AS TINYINT) AS KOSZTOWY
                FROM SSCOMMON.STELEMENTS AS EL
                JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID = EL.ELEMENTKINDID
                WHERE ELK.NAME = 'MAGAZYNY'
                  AND (
                        @SkipInactiveWarehouses = 0
                        OR EL.ACTIVE = 1
                        OR EXISTS (
                            SELECT 1
                            FROM HM.ZP
                            JOIN HM.ZO ON ZO.ID = ZP.SUPER
                            JOIN HM.TR ON TR.OWNER_ID = ISNULL(ZO.IDDOKKORYG, ZO.ID) AND TR.TYP = 0 AND TR.OWNER_BASE = IIF(ZO.TYP = 203, 46, 45)
                            JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND OP.OWNER_ID = ZP.ID
                            WHERE ZO.MAGAZYN = EL.ELEMENTID AND ZP.IDPOZKORYG IS NULL
                              AND ((ZO.TYP = 203 AND ZO.SUBTYP IN (104, 87)) OR (ZO.TYP = 1 AND ZO.SUBTYP IN (103, 86)))
                              AND ABS(ZP.ILOSC) - OP.ILOSC_ROZL > 0
                        )
                      );";

        /// <summary>
        /// Column names passed to the reader must match the aliases in SelectSql exactly: NUMERIC
        /// is read as decimal, TINYINT as byte and VARCHAR as string.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // NAZWA is DESCRIPTION unless that is NULL or empty, in which case it is TITLE, cut to
            // 50 characters by the cast: title 'MG1' with an empty description gives 'MG1'. SYMBOL
            // is TITLE cut to 10 characters, while OPIS keeps DESCRIPTION as it is, NULL included.
            // NIEAKTYWNY inverts ACTIVE: 1 gives 0, and 0 or NULL gives 1, because IIF takes its
            // else branch when the comparison is not true. With the flag on, a kept warehouse
            // still carries NIEAKTYWNY 1 when only its ZP lines kept it.
            tableData
                .CreateRow()
                .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("SYMBOL", ReaderHelper.GetString(reader, "SYMBOL"))
                .AddColumn("LOKALIZACJA", ReaderHelper.GetString(reader, "LOKALIZACJA"))
                .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
                .AddColumn("STAN_MAGAZYNU", ReaderHelper.GetString(reader, "STAN_MAGAZYNU"))
                .AddColumn("KONTO_FK_MAGAZYNU", ReaderHelper.GetString(reader, "KONTO_FK_MAGAZYNU"))
                .AddColumn("KONTO_FK_OPAKOWAN", ReaderHelper.GetString(reader, "KONTO_FK_OPAKOWAN"))
                .AddColumn("KONTO_FK_TOWWDRODZE", ReaderHelper.GetString(reader, "KONTO_FK_TOWWDRODZE"))
                .AddColumn("NAGLOWEK", ReaderHelper.GetString(reader, "NAGLOWEK"))
                .AddColumn("MIEJSCE_WYSTAWIENIA", ReaderHelper.GetString(reader, "MIEJSCE_WYSTAWIENIA"))
                .AddColumn("WYROZNIK_SYNCHRONIZACJI", ReaderHelper.GetString(reader, "WYROZNIK_SYNCHRONIZACJI"))
                .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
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
                .AddColumn("REMANENT_CZASTKOWY", ReaderHelper.GetByte(reader, "REMANENT_CZASTKOWY"))
                .AddColumn("WSPOLNA_NUM_INDEKSOW", ReaderHelper.GetByte(reader, "WSPOLNA_NUM_INDEKSOW"))
                .AddColumn("MASKA_I_KATALOG", ReaderHelper.GetString(reader, "MASKA_I_KATALOG"))
                .AddColumn("MASKA_I_HANDL", ReaderHelper.GetString(reader, "MASKA_I_HANDL"))
                .AddColumn("WZORZEC_KAT_ART_TREE", ReaderHelper.GetByte(reader, "WZORZEC_KAT_ART_TREE"))
                .AddColumn("NIEAKTYWNY", ReaderHelper.GetByte(reader, "NIEAKTYWNY"))
                .AddColumn("KOSZTOWY", ReaderHelper.GetByte(reader, "KOSZTOWY"))
                .Insert();

            // Returns the TableData it was given after Insert. MASKA_I_KATALOG and MASKA_I_HANDL
            // arrive here as empty strings, unlike the 'TOW######' masks that KATEGORIA_ARTYKULU
            // writes for the same warehouses.
            return tableData;
        }
    }
}
