/*
 * Builds RACHUNEK_URZEDU rows from bank accounts that rb__RachBankowy ties to offices
 * (rb_TypObiektu = 3). The SQL query fixes the currency to PLN and splits the number the same way
 * as for contractor accounts. MapRow copies the result by alias into TableData.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Urzedy;

public class RachunekUrzedu : ISqlTableDefinition
{
    public string Name => "RACHUNEK_URZEDU";

    public string SelectSql =>
        @"
                WITH R AS (
                    SELECT 
                        CAST(rb_Id AS NUMERIC(18,0))  AS ID_RACHUNKU,
                        CAST(rb_IdObiektu AS NUMERIC(18,0)) AS ID_URZEDU,
                        CAST(0 AS NUMERIC(18,0)) AS ID_BANKU,
                        CAST('PLN' AS VARCHAR(3)) AS SYM_WALUTY,
                        CAST(CASE 
                            WHEN rb_NumerZnormalizowany LIKE '[A-Z][A-Z]%' 
                                THEN SUBSTRING(rb_NumerZnormalizowany, 5, LEN(rb_NumerZnormalizowany))
                            ELSE SUBSTRING(rb_NumerZnormalizowany, 3, LEN(rb_NumerZnormalizowany))
                        END AS VARCHAR(100)) AS NUMER_RACHUNKU,                  
                        CAST(1 AS TINYINT) AS AKTYWNY,
                        CAST(rb_NumerZnormalizowany AS VARCHAR(50)) AS NAZWA,
                        CAST(CASE 
                            WHEN rb_NumerZnormalizowany LIKE '[A-Z][A-Z]%' 
                                THEN SUBSTRING(rb_NumerZnormalizowany, 3, 2)
                            ELSE LEFT(rb_NumerZnormalizowany, 2)
                        END AS VARCHAR(2)) AS LK,                    
                        CAST(rb_IBAN AS TINYINT) AS NRB,
                        CAST(0 AS TINYINT) AS RODZAJ_RACHUNKU,
                        ROW_NUMBER() OVER (
                            PARTITION BY rb_Id, rb_NumerZnormalizowany
                            ORDER BY rb_Id
                        ) AS rn
                    FROM dbo.rb__RachBankowy
                    WHERE ISNULL(rb_NumerZnormalizowany,'') <> '' AND rb_NumerZnormalizowany LIKE '[0-9][0-9]%'
                      AND rb_TypObiektu = 3
                )
                SELECT *
                FROM R
                WHERE rn = 1;";

    /// <summary>
    /// Appends one row from the reader's current record. Each name must match an alias in
    /// SelectSql.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        tableData.CreateRow().AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
      .AddColumn("ID_URZEDU", ReaderHelper.GetDecimal(reader, "ID_URZEDU"))
      .AddColumn("ID_BANKU", ReaderHelper.GetDecimal(reader, "ID_BANKU"))
      .AddColumn("SYM_WALUTY", ReaderHelper.GetString(reader, "SYM_WALUTY"))
      .AddColumn("NUMER_RACHUNKU", ReaderHelper.GetString(reader, "NUMER_RACHUNKU"))
      .AddColumn("AKTYWNY", ReaderHelper.GetByte(reader, "AKTYWNY"))
      .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
      .AddColumn("LK", ReaderHelper.GetString(reader, "LK"))
      .AddColumn("NRB", ReaderHelper.GetByte(reader, "NRB"))
      .AddColumn("RODZAJ_RACHUNKU", ReaderHelper.GetByte(reader, "RODZAJ_RACHUNKU"))
      .Insert();

        return tableData;
    }
}
