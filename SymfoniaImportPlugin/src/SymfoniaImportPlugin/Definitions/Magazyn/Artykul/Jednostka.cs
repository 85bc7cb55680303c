/*
 * Produces the JEDNOSTKA rows from three SELECTs joined by UNION ALL. The first returns each
 * SSCOMMON.STELEMENTS element of kind 'JEDNOSTKI MIARY' as a global unit with ratio 1. The second
 * returns, for each selected HM.TW article, the element whose TITLE equals its JMDOD1, with ratio
 * PRZELJMDOD1, and the third does the same for JMDOD2 with PRZELJMDOD2. An article unit title with
 * no matching element yields no row, and a title shared by several elements yields one row per
 * element. @MAXID is read before the union so that article unit ids start above every element id.
 * MapRow copies each result row into the given TableData.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.Data;

namespace SymfoniaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Import definition for the JEDNOSTKA table. It unions the global list of measurement units
    /// with the first and second extra unit of each selected article.
    /// </summary>
    public class Jednostka : ISqlTableDefinition
    {
        /// <summary>
        /// Target table name. The article branches of SelectSql filter differently from
        /// ARTYKUL_OPIS and CENA_ARTYKULU: the dated HM.MZ check also needs a matching HM.TR row.
        /// The open invoice and receipt checks also divide the unsettled quantity by the line
        /// unit's ratio before comparing it with 0. For example, ILOSC 10, ILOSC_ROZL 4 and JMWP
        /// equal to JMDOD1 with PRZELJMDOD1 2 give (10 - 4) / 2 = 3, so the article passes. When
        /// the LEFT JOIN finds no article with SUBTYPEXT other than 3, the CASE falls through to a
        /// divisor of 1.
        /// </summary>
        public string Name => "JEDNOSTKA";

        /// <summary>
        /// The outer OR lets an article through if it passes the activity and date filters, or if
        /// any of the three EXISTS checks finds an open invoice, an open receipt or a posted
        /// warehouse movement for it. Those three checks ignore both import settings.
        /// </summary>
        public string SelectSql =>
            @"
                 DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);
                 DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);

                DECLARE @MAXID NUMERIC(18,0);				

                SELECT @MAXID = MAX(EL.ELEMENTID)
                FROM SSCOMMON.STELEMENTS AS EL 
                JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID=EL.ELEMENTKINDID
                WHERE ELK.NAME = 'JEDNOSTKI MIARY'

                SELECT 
                    CAST(EL.ELEMENTID AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ARTYKULU,
	                CAST((SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000') AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(IIF(ISNULL(EL.DESCRIPTION, '') = '', EL.TITLE, EL.DESCRIPTION) AS VARCHAR(20)) AS NAZWA,
                    CAST(EL.TITLE AS VARCHAR(10)) AS SKROT,
                    CAST(1 AS DECIMAL(16,6)) AS PRZELICZNIK,
                    CAST(1 AS TINYINT) AS PODZIELNA,
                    CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                    GETDATE() AS LAST_MODIFIED,
                    CAST(0 AS TINYINT) AS ARCHIWALNA
                FROM SSCOMMON.STELEMENTS AS EL 
                JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID=EL.ELEMENTKINDID
                WHERE ELK.NAME = 'JEDNOSTKI MIARY'

                UNION ALL

                SELECT  
	                CAST(ISNULL(@MAXID, 0) + 2 * ROW_NUMBER() OVER (ORDER BY TW.ID) - 1 AS NUMERIC(18,0)) AS ID_JEDNOSTKI,  
	                CAST(TW.ID AS NUMERIC(18,0)) AS ID_ARTYKULU,
	                CAST((SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000') AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(IIF(ISNULL(EL.DESCRIPTION, '') = '', EL.TITLE, EL.DESCRIPTION) AS VARCHAR(20)) AS NAZWA,
                    CAST(CONCAT(ISNULL(EL.TITLE, ELK.SHORTCUT), ';') AS VARCHAR(10)) AS SKROT,
                    CAST(TW.PRZELJMDOD1 AS DECIMAL(16,6)) AS PRZELICZNIK,
                    CAST(NULL AS TINYINT) AS PODZIELNA,
                    CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                    GETDATE() AS LAST_MODIFIED,
                    CAST(IIF(EL.ACTIVE = 1, 0, 1) AS TINYINT) AS ARCHIWALNA
                FROM HM.TW AS TW
                JOIN SSCOMMON.STELEMENTS AS EL ON TW.JMDOD1 = EL.TITLE 
                JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID=EL.ELEMENTKINDID
                WHERE TW.TYP = 0 AND ELK.NAME = 'JEDNOSTKI MIARY'
                      AND((
                      (
                            @SkipInactiveArticles = 0
                            OR TW.AKTYWNY = 1
                      )
                      AND
                        (
                            YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                            OR
                            EXISTS
                            (
                                SELECT 1
                                FROM HM.ZP AS D
                                WHERE D.SUBTYP IN(1, 203) AND D.IDTW = TW.ID
                                AND TRY_CAST(TRY_CONVERT(DATE, D.DATA, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                AND TRY_CAST(TRY_CONVERT(DATE, D.DATA, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)
                            )
                            OR
                            EXISTS
                            (
                                SELECT 1
                                FROM HM.MZ
                                JOIN HM.TR ON TR.OWNER_ID = MZ.SUPER
                                WHERE MZ.IDTW = TW.ID 
                                    AND TRY_CAST(TRY_CONVERT(DATE, MZ.DATA, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                    AND TRY_CAST(TRY_CONVERT(DATE, MZ.DATA, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)
                            )
                        ))
                         OR
                         EXISTS(
                             SELECT
                                 CAST(ZP.IDTW AS NUMERIC(18,0)) AS ID_ARTYKULU
                             FROM HM.ZP
                             JOIN HM.ZO ON ZO.ID = ZP.SUPER AND ZP.IDPOZKORYG IS NULL
                             JOIN HM.TR ON (TR.OWNER_ID = CASE WHEN ZO.IDDOKKORYG IS NULL THEN ZO.ID ELSE ZO.IDDOKKORYG END) AND TR.OWNER_BASE=46 AND TR.TYP=0
                             LEFT JOIN HM.TW AS T ON T.ID = ZP.IDTW AND T.SUBTYPEXT <> 3
                             JOIN HM.OP OPER_FAK ON OPER_FAK.ID_TRANSAKCJI = TR.ID AND OPER_FAK.OWNER_ID = ZP.ID
                             WHERE ZO.SUBTYP in(104,87) AND ZO.TYP = 203 AND ZP.IDTW = TW.ID
                             AND CAST((ABS(ZP.ilosc)- oper_fak.ilosc_rozl) / CASE WHEN ZP.JMWP = T.jmdod1
                             THEN T.przeljmdod1 WHEN  ZP.JMWP = T.jmdod2 THEN T.przeljmdod2 ELSE 1 END AS NUMERIC(14,4)) > 0
                         )
                         OR
                         EXISTS(
                             SELECT
                                 CAST(ZP.IDTW AS NUMERIC(18,0))
                             FROM HM.ZP
                             JOIN HM.ZO ON ZO.ID = ZP.SUPER
                             LEFT JOIN HM.TR ON (TR.OWNER_ID = CASE WHEN ZO.IDDOKKORYG IS NULL THEN ZO.ID ELSE ZO.IDDOKKORYG END) AND TR.OWNER_BASE=45 AND TR.TYP=0
                             JOIN HM.OP OPER_FAK ON OPER_FAK.ID_TRANSAKCJI = TR.ID AND OPER_FAK.OWNER_ID = ZP.ID
                             LEFT JOIN HM.TW AS T ON T.ID = ZP.IDTW AND T.SUBTYPEXT <> 3
                             WHERE ZO.subtyp in(103,86) AND ZO.TYP = 1 AND ZP.IDTW = TW.ID
                             AND CAST((ABS(ZP.ilosc)- oper_fak.ilosc_rozl) / CASE WHEN ZP.JMWP = T.jmdod1
                             THEN T.przeljmdod1 WHEN  ZP.JMWP = T.jmdod2 THEN T.przeljmdod2 ELSE 1 END AS NUMERIC(14,4)) > 0
                         )
                         OR
                         EXISTS(
                             SELECT
                                 CAST(T.ID AS NUMERIC(18,0)) AS ID_ARTYKULU
                             FROM HM.MZ
                             JOIN HM.TR ON TR.OWNER_ID = MZ.SUPER
                             JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND MZ.IDTW = OP.ID_CO AND MZ.ID = OP.OWNER_ID
                             JOIN HM.PW ON PW.IDMG = MZ.ID
                             JOIN HM.DW ON PW.IDDW = DW.ID
                             JOIN HM.TW AS T ON T.ID = DW.IDTW AND T.TYP = 0
                             JOIN HM.VATRATE V ON V.ID = T.VATSP
                             WHERE DW.BUFOR <> 1 AND DW.NUMER > 0 AND TR.SUBTYP = 2 AND T.ID = TW.ID
                         )
                        )

                UNION ALL

                SELECT  
	                CAST(ISNULL(@MAXID, 0) + 2 * ROW_NUMBER() OVER (ORDER BY T.ID) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,  
	                CAST(T.ID AS NUMERIC(18,0)) AS ID_ARTYKULU,
	                CAST((SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000') AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(IIF(ISNULL(EL.DESCRIPTION, '') = '', EL.TITLE, EL.DESCRIPTION) AS VARCHAR(20)) AS NAZWA,
                    CAST(CONCAT(ISNULL(EL.TITLE, ELK.SHORTCUT), ';') AS VARCHAR(10)) AS SKROT,
                    CAST(T.PRZELJMDOD2 AS DECIMAL(16,6)) AS PRZELICZNIK,
                    CAST(NULL AS TINYINT) AS PODZIELNA,
                    CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                    GETDATE() AS LAST_MODIFIED,
                    CAST(IIF(EL.ACTIVE = 1, 0, 1) AS TINYINT) AS ARCHIWALNA
                FROM HM.TW AS T
                JOIN SSCOMMON.STELEMENTS AS EL ON T.JMDOD2 = EL.TITLE 
                JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID=EL.ELEMENTKINDID
                WHERE T.TYP = 0 AND ELK.NAME = 'JEDNOSTKI MIARY'
                      AND((
                      (
                            @SkipInactiveArticles = 0
                            OR T.AKTYWNY = 1
                      )
                      AND
                        (
                            YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                            OR
                            EXISTS
                            (
                                SELECT 1
                                FROM HM.ZP AS D
                                WHERE D.SUBTYP IN(1, 203) AND D.IDTW = T.ID
                                AND TRY_CAST(TRY_CONVERT(DATE, D.DATA, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                AND TRY_CAST(TRY_CONVERT(DATE, D.DATA, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)
                            )
                            OR
                            EXISTS
                            (
                                SELECT 1
                                FROM HM.MZ
                                JOIN HM.TR ON TR.OWNER_ID = MZ.SUPER
                                WHERE MZ.IDTW = T.ID 
                                    AND TRY_CAST(TRY_CONVERT(DATE, MZ.DATA, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                    AND TRY_CAST(TRY_CONVERT(DATE, MZ.DATA, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)
                            )
                        ))
                         OR
                         EXISTS(
                             SELECT
                                 CAST(ZP.IDTW AS NUMERIC(18,0)) AS ID_ARTYKULU
                             FROM HM.ZP
                             JOIN HM.ZO ON ZO.ID = ZP.SUPER AND ZP.IDPOZKORYG IS NULL
                             JOIN HM.TR ON (TR.OWNER_ID = CASE WHEN ZO.IDDOKKORYG IS NULL THEN ZO.ID ELSE ZO.IDDOKKORYG END) AND TR.OWNER_BASE=46 AND TR.TYP=0
                             LEFT JOIN HM.TW AS TW ON TW.ID = ZP.IDTW AND TW.SUBTYPEXT <> 3
                             JOIN HM.OP OPER_FAK ON OPER_FAK.ID_TRANSAKCJI = TR.ID AND OPER_FAK.OWNER_ID = ZP.ID
                             WHERE ZO.SUBTYP in(104,87) AND ZO.TYP = 203 AND ZP.IDTW = T.ID
                             AND CAST((ABS(ZP.ilosc)- oper_fak.ilosc_rozl) / CASE WHEN ZP.JMWP = TW.jmdod1
                             THEN TW.przeljmdod1 WHEN  ZP.JMWP = TW.jmdod2 THEN TW.przeljmdod2 ELSE 1 END AS NUMERIC(14,4)) > 0
                         )
                         OR
                         EXISTS(
                             SELECT
                                 CAST(ZP.IDTW AS NUMERIC(18,0))
                             FROM HM.ZP
                             JOIN HM.ZO ON ZO.ID = ZP.SUPER
                             LEFT JOIN HM.TR ON (TR.OWNER_ID = CASE WHEN ZO.IDDOKKORYG IS NULL THEN ZO.ID ELSE ZO.IDDOKKORYG END) AND TR.OWNER_BASE=45 AND TR.TYP=0
                             JOIN HM.OP OPER_FAK ON OPER_FAK.ID_TRANSAKCJI = TR.ID AND OPER_FAK.OWNER_ID = ZP.ID
                             LEFT JOIN HM.TW AS TW ON TW.ID = ZP.IDTW AND TW.SUBTYPEXT <> 3
                             WHERE ZO.subtyp in(103,86) AND ZO.TYP = 1 AND ZP.IDTW = T.ID
                             AND CAST((ABS(ZP.ilosc)- oper_fak.ilosc_rozl) / CASE WHEN ZP.JMWP = TW.jmdod1
                             THEN TW.przeljmdod1 WHEN  ZP.JMWP = TW.jmdod2 THEN TW.przeljmdod2 ELSE 1 END AS NUMERIC(14,4)) > 0
                         )
                         OR
                         EXISTS(
                             SELECT
                                 CAST(TW.ID AS NUMERIC(18,0)) AS ID_ARTYKULU
                             FROM HM.MZ
                             JOIN HM.TR ON TR.OWNER_ID = MZ.SUPER
                             JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND MZ.IDTW = OP.ID_CO AND MZ.ID = OP.OWNER_ID
                             JOIN HM.PW ON PW.IDMG = MZ.ID
                             JOIN HM.DW ON PW.IDDW = DW.ID
                             JOIN HM.TW AS TW ON TW.ID = DW.IDTW AND TW.TYP = 0
                             JOIN HM.VATRATE V ON V.ID = TW.VATSP
                             WHERE DW.BUFOR <> 1 AND DW.NUMER > 0 AND TR.SUBTYP = 2 AND TW.ID = T.ID
                         ))";

        /// <summary>
        /// Column names passed to the reader must match the aliases in SelectSql exactly. Each call
        /// appends one row to tableData and returns that same instance.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Global units keep their element id as ID_JEDNOSTKI. Article units count on from
            // @MAXID, which is 0 when no unit element exists. They are odd as MAXID + 2n - 1 in
            // the JMDOD1 branch and even as MAXID + 2n in the JMDOD2 branch, with n running by
            // article id within each branch. With @MAXID 40, three articles with a first unit get
            // 41, 43 and 45, and two with a second unit get 42 and 44, so one article's ids need
            // not be neighbours. ID_ARTYKULU is NULL on global rows and PODZIELNA is NULL on
            // article rows. An article SKROT is the title plus ';', such as 'kg;', cut to 10
            // characters.
            tableData
                .CreateRow()
                .AddColumn("ID_JEDNOSTKI", ReaderHelper.GetDecimal(reader, "ID_JEDNOSTKI"))
                .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("SKROT", ReaderHelper.GetString(reader, "SKROT"))
                .AddColumn("PRZELICZNIK", ReaderHelper.GetDecimal(reader, "PRZELICZNIK"))
                .AddColumn("PODZIELNA", ReaderHelper.GetByte(reader, "PODZIELNA"))
                .AddColumn("WZORZEC_INNEJ", ReaderHelper.GetByte(reader, "WZORZEC_INNEJ"))
                .AddColumn("ARCHIWALNA", ReaderHelper.GetByte(reader, "ARCHIWALNA"))
                .Insert();

            // The same tableData comes back with the row added, so successive calls fill one
            // table.
            return tableData;
        }
    }
}
