/*
 * Defines one table of an import: a SQL query that builds stock-item rows from the HM schema, and
 * a mapper that copies each result row into a TableData. MapRow is called once per reader row and
 * reads back exactly the column aliases the query produces, so the two must change together. The
 * query joins document, transaction, item, batch and VAT tables and converts units, prices, and
 * optional serial and expiry data into fixed-width output columns.
 */
using Shared.PluginCore.Helpers;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;
using Microsoft.Data.SqlClient;

namespace SymfoniaImportPlugin.Definitions.Stan;

/// <summary>
/// Each output row describes one DW entry that passes the WHERE filters, with placeholder values
/// for document and category links.
/// </summary>
public class RemArtykul : ISqlTableDefinition
{
    /// <summary>
    /// Name of the target table that rows from this definition feed.
    /// </summary>
    public string Name => "REM_ARTYKUL";
    public string SelectSql =>
        @"
                DECLARE @ExpiryDateSerialNumber BIT = TRY_CAST(CASE WHEN LOWER('$ExpiryDateSerialNumber') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @Separator NVARCHAR(10) = '$ConfigurationExpiryDateSerialNumber';
                DECLARE @Order INT = TRY_CAST('$IDAttributeExpiryDateSerialNumber' AS INT);

                SELECT
                    CAST(ROW_NUMBER() OVER (ORDER BY DW.ID) AS NUMERIC(18,0)) AS ID_POZYCJI,
                    CAST(1 AS NUMERIC(18,0)) AS ID_DOK_MAGAZYNOWEGO,
                    CAST(TW.ID AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(DW.MAGAZYN AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(1 AS NUMERIC(18,0)) AS ID_KATEGORII,
                    CAST(REPLACE(V.NAME, '%', '') AS CHAR(3)) AS VAT_ZAKUPU,
                    CAST(TW.NAZWA AS VARCHAR(40)) AS NAZWA,
                    CAST(TW.NAZWAFISKAL AS VARCHAR(40)) AS NAZWA2,
                    CAST(TW.ID AS VARCHAR(20)) AS INDEKS_KATALOGOWY,
                    CAST(TW.ID AS VARCHAR(20)) AS INDEKS_HANDLOWY,
                    CAST('Towar' AS VARCHAR(10)) AS RODZAJ,
                    CAST(ROUND(DW.CENA * (CASE WHEN MZ.JMWP = TW.JMDOD1 THEN TW.PRZELJMDOD1 WHEN MZ.JMWP = TW.JMDOD2 THEN PRZELJMDOD2 ELSE 1.000000 END), 2) AS DECIMAL(18,4)) AS CENA_ZAKUPU_NETTO,
                    CAST(ROUND(DW.CENA * (1 + CASE WHEN V.Value LIKE '%[A-Za-z]%' THEN 0 ELSE CAST(REPLACE(V.Value, ',', '.') AS DECIMAL(5,2)) END) * (CASE WHEN MZ.JMWP = TW.JMDOD1 THEN TW.PRZELJMDOD1 WHEN MZ.JMWP = TW.JMDOD2 THEN PRZELJMDOD2 ELSE 1.000000 END), 2) AS DECIMAL(18,4)) AS CENA_ZAKUPU_BRUTTO,   
                    CAST(0 AS DECIMAL(18,6)) AS STAN,
                    CAST(DW.STAN AS DECIMAL(18,6)) AS STAN_PO,
                    CAST(CASE WHEN MZ.JMWP = TW.JMDOD1 THEN TW.JMDOD1 + ';' WHEN MZ.JMWP = TW.JMDOD2 THEN JMDOD2 + ';' ELSE MZ.JMWP END AS VARCHAR(10)) AS JEDNOSTKA,
                    CAST(CASE WHEN MZ.JMWP = TW.JMDOD1 THEN TW.PRZELJMDOD1 WHEN MZ.JMWP = TW.JMDOD2 THEN PRZELJMDOD2 ELSE 1.000000 END AS FLOAT) AS PRZELICZNIK,
                    CAST(1 AS NUMERIC(18,0)) AS ID_DOK_MAG_OLD,
                    TRY_CAST(
                        CASE
                            WHEN @ExpiryDateSerialNumber = 1
                                 AND IIF(TR.KOD <> DW.KOD, DW.KOD, '') <> ''
                                 AND @Separator <> ''
                                 AND CHARINDEX(@Separator, IIF(TR.KOD <> DW.KOD, DW.KOD, '')) > 0
                            THEN
                                CASE
                                    WHEN @Order = 1 THEN LTRIM(RTRIM(LEFT(IIF(TR.KOD <> DW.KOD, DW.KOD, ''), CHARINDEX(@Separator, IIF(TR.KOD <> DW.KOD, DW.KOD, '')) - 1)))
                                    WHEN @Order = 2 THEN LTRIM(RTRIM(SUBSTRING(IIF(TR.KOD <> DW.KOD, DW.KOD, ''), CHARINDEX(@Separator, IIF(TR.KOD <> DW.KOD, DW.KOD, '')) + LEN(@Separator), LEN(IIF(TR.KOD <> DW.KOD, DW.KOD, '')))))
                                    ELSE NULL
                                END
                            ELSE NULL
                        END
                    AS VARCHAR(50)) AS NR_SERII,
                    TRY_CAST(
                        CASE
                            WHEN @ExpiryDateSerialNumber = 1
                                 AND IIF(TR.KOD <> DW.KOD, DW.KOD, '') <> ''
                                 AND @Separator <> ''
                                 AND CHARINDEX(@Separator, IIF(TR.KOD <> DW.KOD, DW.KOD, '')) > 0
                            THEN
                                DATEDIFF(DAY, '1800-12-28',
                                    TRY_CAST(
                                        CASE
                                            WHEN @Order = 1 THEN LTRIM(RTRIM(SUBSTRING(IIF(TR.KOD <> DW.KOD, DW.KOD, ''), CHARINDEX(@Separator, IIF(TR.KOD <> DW.KOD, DW.KOD, '')) + LEN(@Separator), LEN(IIF(TR.KOD <> DW.KOD, DW.KOD, '')))))
                                            WHEN @Order = 2 THEN LTRIM(RTRIM(LEFT(IIF(TR.KOD <> DW.KOD, DW.KOD, ''), CHARINDEX(@Separator, IIF(TR.KOD <> DW.KOD, DW.KOD, '')) - 1)))
                                            ELSE NULL
                                        END
                                    AS DATE)
                                )
                            ELSE NULL
                        END
                    AS INT) AS DATA_WAZNOSCI,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_POZ_DOK_MAG,
                    CAST((SELECT DATEDIFF(DAY, '1800-12-28', DW.DATA)) AS INT) AS DATA,
                    CAST(NULL AS VARCHAR(30)) AS NR_DOSTAWY,
                    CAST(0 AS TINYINT) AS WYKONANY    
                FROM HM.MZ 
                JOIN HM.TR ON TR.OWNER_ID = MZ.SUPER
                JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND MZ.IDTW = OP.ID_CO AND MZ.ID = OP.OWNER_ID
                JOIN HM.PW ON PW.IDMG = MZ.ID
                JOIN HM.DW ON PW.IDDW = DW.ID
                JOIN HM.TW ON TW.ID = DW.IDTW AND TW.TYP = 0
                JOIN HM.VATRATE V ON V.ID = TW.VATSP
                WHERE DW.BUFOR <> 1 AND DW.NUMER > 0 AND TR.SUBTYP = 2;";

    /// <summary>
    /// Adds one row for the reader's current record and returns the same TableData instance it was
    /// given. The reader must already be positioned on a row.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // Each getter's type follows the query's cast: NUMERIC and DECIMAL columns use GetDecimal,
        // FLOAT uses GetDouble, INT uses GetInt and TINYINT uses GetByte. Changing a cast in
        // SelectSql without changing the getter here would mismatch types. Insert finishes the row
        // built by CreateRow.
        tableData.CreateRow()
            .AddColumn("ID_POZYCJI", ReaderHelper.GetDecimal(reader, "ID_POZYCJI"))
            .AddColumn("ID_DOK_MAGAZYNOWEGO", ReaderHelper.GetDecimal(reader, "ID_DOK_MAGAZYNOWEGO"))
            .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
            .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
            .AddColumn("ID_KATEGORII", ReaderHelper.GetDecimal(reader, "ID_KATEGORII"))
            .AddColumn("VAT_ZAKUPU", ReaderHelper.GetString(reader, "VAT_ZAKUPU"))
            .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
            .AddColumn("NAZWA2", ReaderHelper.GetString(reader, "NAZWA2"))
            .AddColumn("INDEKS_KATALOGOWY", ReaderHelper.GetString(reader, "INDEKS_KATALOGOWY"))
            .AddColumn("INDEKS_HANDLOWY", ReaderHelper.GetString(reader, "INDEKS_HANDLOWY"))
            .AddColumn("RODZAJ", ReaderHelper.GetString(reader, "RODZAJ"))
            .AddColumn("CENA_ZAKUPU_NETTO", ReaderHelper.GetDecimal(reader, "CENA_ZAKUPU_NETTO"))
            .AddColumn("CENA_ZAKUPU_BRUTTO", ReaderHelper.GetDecimal(reader, "CENA_ZAKUPU_BRUTTO"))
            .AddColumn("STAN", ReaderHelper.GetDecimal(reader, "STAN"))
            .AddColumn("STAN_PO", ReaderHelper.GetDecimal(reader, "STAN_PO"))
            .AddColumn("JEDNOSTKA", ReaderHelper.GetString(reader, "JEDNOSTKA"))
            .AddColumn("PRZELICZNIK", ReaderHelper.GetDouble(reader, "PRZELICZNIK"))
            .AddColumn("ID_DOK_MAG_OLD", ReaderHelper.GetDecimal(reader, "ID_DOK_MAG_OLD"))
            .AddColumn("NR_SERII", ReaderHelper.GetString(reader, "NR_SERII"))
            .AddColumn("DATA_WAZNOSCI", ReaderHelper.GetInt(reader, "DATA_WAZNOSCI"))
            .AddColumn("ID_POZ_DOK_MAG", ReaderHelper.GetDecimal(reader, "ID_POZ_DOK_MAG"))
            .AddColumn("DATA", ReaderHelper.GetInt(reader, "DATA"))
            .AddColumn("NR_DOSTAWY", ReaderHelper.GetString(reader, "NR_DOSTAWY"))
            .AddColumn("WYKONANY", ReaderHelper.GetByte(reader, "WYKONANY"))
            .Insert();
        // Returning the same instance lets the caller keep accumulating rows across calls.
        return tableData;
    }
}
