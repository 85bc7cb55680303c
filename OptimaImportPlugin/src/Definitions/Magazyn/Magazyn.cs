/*
 * Reads warehouse rows from CDN.Magazyny and has MapRow copy each record's aliased columns into a
 * new MAGAZYN row. SelectSql first looks up the company id in the configuration database's
 * CDN.Bazy by database name and repeats it on every row; when no name matches, the variable stays
 * NULL and so does ID_FIRMY. The casts in the query fix each column's SQL type, and MapRow reads
 * each one with the getter that suits it: NUMERIC as decimal, VARCHAR as string, TINYINT as byte.
 * The query and MapRow share only the alias names, so a renamed alias must change in both.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Magazyn
{
    /// <summary>
    /// Maps the warehouses of CDN.Magazyny into MAGAZYN, each tied to the company id resolved from
    /// the configuration database. Id, name, symbol, description and the inactive flag come from
    /// the source; the other columns are fixed defaults.
    /// </summary>
    public class Magazyn : ISqlTableDefinition
    {
        public string Name => "MAGAZYN";

        /// <summary>
        /// With $SkipInactiveWarehouses ticked, warehouses marked Mag_Nieaktywny are left out,
        /// unless an unfulfilled order (308 - rezerwacja odbiorcy, 309 - zamówienie u dostawcy, not
        /// cancelled, TrN_Stan below 2 - zrealizowane) is issued on them, because ZAMOWIENIE needs
        /// its warehouse.
        /// </summary>
        public string SelectSql => @"
                DECLARE @SkipInactiveWarehouses BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveWarehouses') = 'true' THEN 1 ELSE 0 END AS BIT);

                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName';

                SELECT
                    CAST(Mag_MagId AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(Mag_Nazwa AS VARCHAR(50)) AS NAZWA,
                    CAST(Mag_Symbol AS VARCHAR(10)) AS SYMBOL,
                    CAST(NULL AS VARCHAR(100)) AS LOKALIZACJA,
                    CAST(Mag_Opis AS VARCHAR(200)) AS OPIS,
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
                    CAST(Mag_Nieaktywny AS TINYINT) AS NIEAKTYWNY,
                    CAST(0 AS TINYINT) AS KOSZTOWY
                FROM 
                    CDN.Magazyny
                WHERE 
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
                ORDER BY Mag_MagId;";

        /// <summary>
        /// Turns the current reader record into one MAGAZYN row. Every name here must match an
        /// alias in SelectSql. Columns the query always fills with NULL (LOKALIZACJA, the three
        /// KONTO_FK columns, NAGLOWEK, MIEJSCE_WYSTAWIENIA, POLE1 to POLE10) go through the same
        /// GetString as the filled ones, so what they become depends on that getter. NIEAKTYWNY
        /// carries Mag_Nieaktywny as a byte, so an inactive warehouse kept because of an open order
        /// still arrives flagged inactive.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // The calls follow the query's select list; STAN_MAGAZYNU is 'Praca', ID_RACHUNKU 0
            // and the remaining flags 0 for every warehouse, as the query fixes them.
            tableData.CreateRow()
                .AddColumn("ID_MAGAZYNU",              reader.GetDecimal("ID_MAGAZYNU"))
                .AddColumn("ID_FIRMY",                 reader.GetDecimal("ID_FIRMY"))
                .AddColumn("NAZWA",                    reader.GetString("NAZWA"))
                .AddColumn("SYMBOL",                   reader.GetString("SYMBOL"))
                .AddColumn("LOKALIZACJA",              reader.GetString("LOKALIZACJA"))
                .AddColumn("OPIS",                     reader.GetString("OPIS"))
                .AddColumn("STAN_MAGAZYNU",            reader.GetString("STAN_MAGAZYNU"))
                .AddColumn("KONTO_FK_MAGAZYNU",        reader.GetString("KONTO_FK_MAGAZYNU"))
                .AddColumn("KONTO_FK_OPAKOWAN",        reader.GetString("KONTO_FK_OPAKOWAN"))
                .AddColumn("KONTO_FK_TOWWDRODZE",      reader.GetString("KONTO_FK_TOWWDRODZE"))
                .AddColumn("NAGLOWEK",                 reader.GetString("NAGLOWEK"))
                .AddColumn("MIEJSCE_WYSTAWIENIA",      reader.GetString("MIEJSCE_WYSTAWIENIA"))
                .AddColumn("WYROZNIK_SYNCHRONIZACJI",  reader.GetString("WYROZNIK_SYNCHRONIZACJI"))
                .AddColumn("ID_RACHUNKU",              reader.GetDecimal("ID_RACHUNKU"))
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
                .AddColumn("REMANENT_CZASTKOWY",       reader.GetByte("REMANENT_CZASTKOWY"))
                .AddColumn("WSPOLNA_NUM_INDEKSOW",     reader.GetByte("WSPOLNA_NUM_INDEKSOW"))
                .AddColumn("MASKA_I_KATALOG",          reader.GetString("MASKA_I_KATALOG"))
                .AddColumn("MASKA_I_HANDL",            reader.GetString("MASKA_I_HANDL"))
                .AddColumn("WZORZEC_KAT_ART_TREE",     reader.GetByte("WZORZEC_KAT_ART_TREE"))
                .AddColumn("NIEAKTYWNY",               reader.GetByte("NIEAKTYWNY"))
                .AddColumn("KOSZTOWY",                 reader.GetByte("KOSZTOWY"))
                .Insert();

            // Returns the same instance it was given, now holding one more row, so successive
            // calls add to a single TableData.
            return tableData;
        }
    }
}
