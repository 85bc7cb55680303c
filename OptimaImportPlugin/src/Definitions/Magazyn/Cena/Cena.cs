/*
 * Copies each price kind of CDN.DefCeny into a CENA row. SelectSql first takes the company id from
 * Baz_BazID, in the CDN.Bazy row of the configuration database whose Baz_NazwaBazy equals the
 * quoted '@DatabaseName' text, and then pairs that id with every price kind. MapRow moves one
 * result row into TableData by alias name.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Magazyn.Cena
{
    /// <summary>
    /// Maps the price kinds defined in CDN.DefCeny into CENA, one row per kind, each tied to the
    /// company id resolved from the configuration database.
    /// </summary>
    public class Cena : ISqlTableDefinition
    {
        public string Name => "CENA";

        /// <summary>
        /// ID_CENY and KOLEJNOSC are DfC_DfCID, the number by which the article prices
        /// (TwC_TwCNumer) and the article's default price (Twr_TwCNumer) refer to a price kind, so
        /// CENA_ARTYKULU and ARTYKUL.ID_CENY_DOM meet these rows. The other columns are fixed
        /// defaults.
        /// </summary>
        public string SelectSql => @"
                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName';

                SELECT
                    CAST(DfC_DfCID AS NUMERIC(18,0))      AS ID_CENY,
                    CAST(@FirmaID AS NUMERIC(18,0))       AS ID_FIRMY,
                    CAST(DfC_Nazwa AS VARCHAR(50))        AS NAZWA,
                    CAST(NULL AS VARCHAR(100))            AS OPIS,
                    CAST(1 AS TINYINT)                    AS DLA_WSZYSTKICH,
                    CAST(NULL AS NUMERIC(18,0))           AS SEMAFOR,
                    CAST(0 AS TINYINT)                    AS FLAGA_STANU,
                    CAST(2 AS INT)                        AS ZAOKR_CENY_ZAL,
                    CAST(1 AS TINYINT)                    AS AKT_CEN_PRZY_DOSTAWIE,
                    CAST(0 AS NUMERIC(18,0))              AS ID_CENY_ZAL,
                    CAST(0 AS DECIMAL(8,4))               AS PROCENT_CENY_ZAL,
                    CAST(DfC_DfCID AS NUMERIC(18,0))      AS KOLEJNOSC,
                    CAST(0 AS TINYINT)                    AS RODZAJ_ZAL,
                    CAST(0 AS DECIMAL(14,4))              AS KWOTA_CENY_ZAL
                FROM 
                    CDN.DefCeny
                ORDER BY DfC_DfCID;";

        /// <summary>
        /// Each getter fits the type the query casts that column to: TINYINT uses GetByte, INT uses
        /// GetInt, and NUMERIC or DECIMAL uses GetDecimal. A changed CAST therefore needs the
        /// matching getter here. OPIS and SEMAFOR are NULL in every row.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_CENY",                  reader.GetDecimal("ID_CENY"))
                .AddColumn("ID_FIRMY",                 reader.GetDecimal("ID_FIRMY"))
                .AddColumn("NAZWA",                    reader.GetString("NAZWA"))
                .AddColumn("OPIS",                     reader.GetString("OPIS"))
                .AddColumn("DLA_WSZYSTKICH",           reader.GetByte("DLA_WSZYSTKICH"))
                .AddColumn("SEMAFOR",                  reader.GetDecimal("SEMAFOR"))
                .AddColumn("FLAGA_STANU",              reader.GetByte("FLAGA_STANU"))
                .AddColumn("ZAOKR_CENY_ZAL",           reader.GetInt("ZAOKR_CENY_ZAL"))
                .AddColumn("AKT_CEN_PRZY_DOSTAWIE",    reader.GetByte("AKT_CEN_PRZY_DOSTAWIE"))
                .AddColumn("ID_CENY_ZAL",              reader.GetDecimal("ID_CENY_ZAL"))
                .AddColumn("PROCENT_CENY_ZAL",         reader.GetDecimal("PROCENT_CENY_ZAL"))
                .AddColumn("KOLEJNOSC",                reader.GetDecimal("KOLEJNOSC"))
                .AddColumn("RODZAJ_ZAL",               reader.GetByte("RODZAJ_ZAL"))
                .AddColumn("KWOTA_CENY_ZAL",           reader.GetDecimal("KWOTA_CENY_ZAL"))
                .Insert();

            // Returns the instance it was given, now holding the inserted row.
            return tableData;
        }
    }
}
