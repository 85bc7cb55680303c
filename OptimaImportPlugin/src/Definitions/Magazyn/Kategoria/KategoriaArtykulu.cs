/*
 * Creates the per-warehouse category rows of KATEGORIA_ARTYKULU from the group nodes of
 * CDN.TwrGrupy. SelectSql crosses every group node with every warehouse that passes the
 * $SkipInactiveWarehouses test, so 4 groups and 2 kept warehouses give 8 rows, ordered by group
 * and then by warehouse. MapRow copies the current result row into the TableData it receives,
 * looking each value up by its alias. Apart from the group id, the warehouse, the name, the masks
 * and the GUID, every column is a fixed default.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Magazyn.Kategoria
{
    /// <summary>
    /// Builds one KATEGORIA_ARTYKULU row for every pairing of an article group of CDN.TwrGrupy
    /// (TwG_GIDTyp = -16) and a transferred warehouse, because the target keeps its categories per
    /// warehouse. ID_KATEGORII is TwG_GIDNumer, the number Twr_TwGGIDNumer of an article points to.
    /// </summary>
    public class KategoriaArtykulu : ISqlTableDefinition
    {
        /// <summary>
        /// With the skip flag off, every warehouse is kept. With it on, an inactive warehouse is
        /// still kept when it is the source warehouse TrN_MagZrdId of a 308 or 309 document that is
        /// not cancelled and has TrN_Stan below 2. Only the text 'true', in any letter case, turns
        /// the flag on.
        /// </summary>
        public string Name => "KATEGORIA_ARTYKULU";

        /// <summary>
        /// The warehouses are the ones MAGAZYN transfers, under the same $SkipInactiveWarehouses
        /// test. NAZWA is the group's name, or its code when the name is empty; both masks are the
        /// first three letters of the upper-cased code followed by six '#'.
        /// </summary>
        public string SelectSql => @"
                DECLARE @SkipInactiveWarehouses BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveWarehouses') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(TwG_GIDNumer AS NUMERIC(18,0)) AS ID_KATEGORII,
                    CAST(Mag_MagId AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(0 AS CHAR(3)) AS KOD_VAT,
                    CAST(CASE WHEN LEN(LTRIM(RTRIM(TwG_Nazwa))) > 0 THEN TwG_Nazwa ELSE TwG_Kod END AS VARCHAR(50)) AS NAZWA,
                    CAST(NULL AS INT) AS NUMER_DZIALU,
                    CAST(LEFT(UPPER(TwG_Kod), 3) + '######' AS VARCHAR(30)) AS MASKA_I_KATALOG,
                    CAST(LEFT(UPPER(TwG_Kod), 3) + '######' AS VARCHAR(30)) AS MASKA_I_HANDL,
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
                    CAST(0 AS TINYINT) AS DOMYSLNA,
                    CAST('' AS VARCHAR(255)) AS DOMYSLNY_KOD_JPK
                FROM 
                    CDN.TwrGrupy
                CROSS JOIN 
                    CDN.Magazyny
                WHERE 
                    TwG_GIDTyp = -16
                    AND
                    (
                        @SkipInactiveWarehouses = 0
                        OR Mag_Nieaktywny = 0
                        OR EXISTS
                        (
                            SELECT 1
                            FROM CDN.TraNag
                            WHERE TrN_TypDokumentu IN (308, 309) -- 308 - rezerwacja odbiorcy, 309 - zamówienie u dostawcy
                                  AND TrN_Anulowany = 0
                                  AND TrN_Stan < 2 -- zamówienie niezrealizowane, od 2 - zrealizowane
                                  AND TrN_MagZrdId = Mag_MagId
                        )
                    )
                ORDER BY TwG_GIDNumer, Mag_MagId;";

        /// <summary>
        /// A group name that is empty or holds only spaces falls back to TwG_Kod. The masks take
        /// the first three upper-cased characters of the code, so the code 'narzedzia' gives
        /// 'NAR######' and a two-letter code 'ab' gives 'AB######'. NEWID() gives GUID_KATEGORIA a
        /// new value on each row, so one group gets a different GUID in each warehouse and on each
        /// run. KOD_VAT and KOD_VAT_ZAK are cast from 0 to CHAR(3), which pads them to '0' followed
        /// by two spaces.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // GUID_KATEGORIA is read with GetGuid to fit its UNIQUEIDENTIFIER cast, and the
            // CHAR(3) VAT codes are read with GetString. NUMER_DZIALU, which is NULL in every row,
            // is read with GetInt to fit its INT cast.
            tableData.CreateRow()
                .AddColumn("ID_KATEGORII",             reader.GetDecimal("ID_KATEGORII"))
                .AddColumn("ID_MAGAZYNU",              reader.GetDecimal("ID_MAGAZYNU"))
                .AddColumn("KOD_VAT",                  reader.GetString("KOD_VAT"))
                .AddColumn("NAZWA",                    reader.GetString("NAZWA"))
                .AddColumn("NUMER_DZIALU",             reader.GetInt("NUMER_DZIALU"))
                .AddColumn("MASKA_I_KATALOG",          reader.GetString("MASKA_I_KATALOG"))
                .AddColumn("MASKA_I_HANDL",            reader.GetString("MASKA_I_HANDL"))
                .AddColumn("ID_DOMYSLNEJ_CENY",        reader.GetDecimal("ID_DOMYSLNEJ_CENY"))
                .AddColumn("SEMAFOR",                  reader.GetDecimal("SEMAFOR"))
                .AddColumn("FLAGA_STANU",              reader.GetByte("FLAGA_STANU"))
                .AddColumn("KONTO_FK_KATEGORII",       reader.GetString("KONTO_FK_KATEGORII"))
                .AddColumn("KOD_VAT_ZAK",              reader.GetString("KOD_VAT_ZAK"))
                .AddColumn("GUID_KATEGORIA",           reader.GetGuid("GUID_KATEGORIA"))
                .AddColumn("POLE1",                    reader.GetString("POLE1"))
                .AddColumn("POLE2",                    reader.GetString("POLE2"))
                .AddColumn("POLE3",                    reader.GetString("POLE3"))
                .AddColumn("POLE4",                    reader.GetString("POLE4"))
                .AddColumn("POLE5",                    reader.GetString("POLE5"))
                .AddColumn("POLE6",                    reader.GetString("POLE6"))
                .AddColumn("POLE7",                    reader.GetString("POLE7"))
                .AddColumn("POLE8",                    reader.GetString("POLE8"))
                .AddColumn("POLE9",                    reader.GetString("POLE9"))
                .AddColumn("POLE10",                   reader.GetString("POLE10"))
                .AddColumn("DOMYSLNA",                 reader.GetByte("DOMYSLNA"))
                .AddColumn("DOMYSLNY_KOD_JPK",         reader.GetString("DOMYSLNY_KOD_JPK"))
                .Insert();

            // Returns the TableData it was given, now holding the inserted row.
            return tableData;
        }
    }
}
