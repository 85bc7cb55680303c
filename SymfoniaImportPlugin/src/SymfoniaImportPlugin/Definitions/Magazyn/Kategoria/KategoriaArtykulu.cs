/*
 * Produces one default article category row per warehouse for the KATEGORIA_ARTYKULU import.
 * SelectSql walks the elements of the 'MAGAZYNY' dictionary and applies the same
 * inactive-warehouse filter as MAGAZYN. Every other column is filled with constants, so rows
 * differ only in ID_MAGAZYNU and GUID_KATEGORIA. MapRow then copies one reader row into TableData.
 * The flag is on only when the text in '$SkipInactiveWarehouses', lowercased, equals 'true'; with
 * it off, every warehouse element is returned.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Magazyn.Kategoria
{
    /// <summary>
    /// Import definition for the KATEGORIA_ARTYKULU table. Every warehouse that MAGAZYN moves gets
    /// one default category with id 1, the category that ARTYKUL and REM_ARTYKUL put every article
    /// in.
    /// </summary>
    public class KategoriaArtykulu : ISqlTableDefinition
    {
        /// <summary>
        /// Target table. Under the flag, an inactive warehouse is kept when a ZP line with
        /// IDPOZKORYG NULL, under a ZO header whose MAGAZYN is that element, has ABS(ZP.ILOSC) -
        /// OP.ILOSC_ROZL above 0. The OP row is reached through TR, whose OWNER_ID is ZO.IDDOKKORYG
        /// when set and ZO.ID otherwise. ILOSC -10 with ILOSC_ROZL 4 leaves 6 and keeps the
        /// warehouse; ILOSC 5 with ILOSC_ROZL 5 leaves 0 and does not.
        /// </summary>
        public string Name => "KATEGORIA_ARTYKULU";

        /// <summary>
        /// The warehouses are picked as in MAGAZYN: with $SkipInactiveWarehouses an inactive one is
        /// kept only while an order in it still has a quantity left to realise. Both masks are the
        /// first three letters of the name followed by six '#'.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @SkipInactiveWarehouses BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveWarehouses') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(1 AS NUMERIC(18,0)) AS ID_KATEGORII,
                    CAST(EL.ELEMENTID AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(0 AS CHAR(3)) AS KOD_VAT,
                    CAST('Towary' AS VARCHAR(50)) AS NAZWA,
                    CAST(NULL AS INT) AS NUMER_DZIALU,
                    CAST('TOW######' AS VARCHAR(30)) AS MASKA_I_KATALOG,
                    CAST('TOW######' AS VARCHAR(30)) AS MASKA_I_HANDL,
                    CAST(0 AS NUMERIC(18,0)) AS ID_DOMYSLNEJ_CENY,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(NULL AS VARCHAR(70)) AS KONTO_FK_KATEGORII,
                    CAST(0 AS CHAR(3)) AS KOD_VAT_ZAK,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_KATEGORIA,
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
                    CAST(1 AS TINYINT) AS DOMYSLNA,
                    CAST('' AS VARCHAR(255)) AS DOMYSLNY_KOD_JPK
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
        /// The accessor per column follows the SQL type: CHAR(3) is read as a string, INT as an
        /// int and UNIQUEIDENTIFIER as a Guid.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // GUID_KATEGORIA comes from NEWID() in the query, so every run gives each category a
            // new Guid. KOD_VAT and KOD_VAT_ZAK are 0 cast to CHAR(3), which pads the value to '0'
            // followed by two spaces before the reader sees it. NAZWA is always 'Towary' and
            // DOMYSLNA always 1. The ten POLE columns, SEMAFOR, NUMER_DZIALU and
            // KONTO_FK_KATEGORII arrive as NULL.
            tableData
                .CreateRow()
                .AddColumn("ID_KATEGORII", ReaderHelper.GetDecimal(reader, "ID_KATEGORII"))
                .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
                .AddColumn("KOD_VAT", ReaderHelper.GetString(reader, "KOD_VAT"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("NUMER_DZIALU", ReaderHelper.GetInt(reader, "NUMER_DZIALU"))
                .AddColumn("MASKA_I_KATALOG", ReaderHelper.GetString(reader, "MASKA_I_KATALOG"))
                .AddColumn("MASKA_I_HANDL", ReaderHelper.GetString(reader, "MASKA_I_HANDL"))
                .AddColumn("ID_DOMYSLNEJ_CENY", ReaderHelper.GetDecimal(reader, "ID_DOMYSLNEJ_CENY"))
                .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
                .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
                .AddColumn("KONTO_FK_KATEGORII", ReaderHelper.GetString(reader, "KONTO_FK_KATEGORII"))
                .AddColumn("KOD_VAT_ZAK", ReaderHelper.GetString(reader, "KOD_VAT_ZAK"))
                .AddColumn("GUID_KATEGORIA", ReaderHelper.GetGuid(reader, "GUID_KATEGORIA"))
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
                .AddColumn("DOMYSLNA", ReaderHelper.GetByte(reader, "DOMYSLNA"))
                .AddColumn("DOMYSLNY_KOD_JPK", ReaderHelper.GetString(reader, "DOMYSLNY_KOD_JPK"))
                .Insert();

            // The TableData passed in is returned after Insert, the same object, so the caller can
            // hand it to the next MapRow call.
            return tableData;
        }
    }
}
