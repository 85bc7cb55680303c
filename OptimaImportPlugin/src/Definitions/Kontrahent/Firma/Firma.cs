/*
 * Turns the company record of an Optima database into one row of the FIRMA table. SelectSql runs
 * as one batch: it looks up the company id in the configuration database's CDN.Bazy by database
 * name, then reads a current stamp from CDN.Pieczatki and casts every output column to a fixed SQL
 * type, using constants or NULL where the stamp has no source. MapRow reads those aliases back by
 * name and inserts them as one row into the TableData it receives. The query and MapRow share only
 * the alias names and their types, so a column renamed or retyped in the query must change in
 * MapRow as well.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Builds the single FIRMA row from the company's current stamp in CDN.Pieczatki, keyed by the
    /// company id looked up in the configuration database by database name.
    /// </summary>
    public class Firma : ISqlTableDefinition
    {
        public string Name => "FIRMA";

        /// <summary>
        /// The current stamp is the one valid until 2999-12-31, as in INTERFIRMAPOZYCJA. NAZWA is
        /// the first name line, NAZWA_PELNA all three lines joined. NIP loses hyphens and spaces,
        /// so '123-456-78-90' becomes '1234567890'. ID_ADRESU_DOMYSLNEGO is the company id, which
        /// ADRESY_FIRMY uses as the id of the company's only address. GUID_RODO_FIRMA is new on
        /// every run, and RODO_DATA is the day count from 1800-12-28 at query time. Settings that
        /// Optima keeps outside the stamp are sent as NULL or as the defaults the target expects.
        /// </summary>
        public string SelectSql => $@"
                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName'

                SELECT TOP 1
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(LTRIM(RTRIM(PC_Nazwa1)) AS VARCHAR(50)) AS NAZWA,
                    CAST(LTRIM(RTRIM(CONCAT(PC_Nazwa1, ' ', PC_Nazwa2, ' ', PC_Nazwa3))) AS VARCHAR(200)) AS NAZWA_PELNA,
                    CAST(NULL AS TINYINT) AS PLATNIK_VAT,
                    CAST(NULL AS VARCHAR(50)) AS NKP,
                    CAST(NULL AS CHAR(4)) AS EKD,
                    CAST(NULL AS VARCHAR(30)) AS STRUKT_WL_FIRMY,
                    CAST(NULL AS VARCHAR(40)) AS RODZAJ_PLATNIKA,
                    CAST(REPLACE(REPLACE(PC_NIP, '-', ''), ' ', '') AS VARCHAR(20)) AS NIP,
                    CAST(PC_Regon AS VARCHAR(20)) AS REGON,
                    CAST(NULL AS TINYINT) AS RODZAJ_DZIAL_U,
                    CAST(NULL AS TINYINT) AS RODZAJ_DZIAL_P,
                    CAST(NULL AS TINYINT) AS RODZAJ_DZIAL_H,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_ADRESU_DOMYSLNEGO,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ZUS,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_US,
                    CAST(NULL AS VARCHAR(100)) AS ORGAN_ZAL,
                    CAST(NULL AS VARCHAR(300)) AS NAZWA_REJ,
                    CAST(NULL AS INT) AS DATA_REJ,
                    CAST(NULL AS VARCHAR(25)) AS NR_W_REJ,
                    CAST(NULL AS INT) AS DATA_ROZP_DZIAL,
                    CAST(NULL AS TINYINT) AS AKTYWNA,
                    CAST(NULL AS VARCHAR(500)) AS NAGLOWEK,
                    CAST(NULL AS VARCHAR(500)) AS UWAGI,
                    CAST(NULL AS DATETIME) AS KP_DATA_REJ,
                    CAST(0 AS TINYINT) AS KP_TRYB_NUMERACJI,
                    CAST(NULL AS DATETIME) AS KP_MIESIAC_AKTUALNY,
                    CAST(NULL AS DATETIME) AS KP_DATA_ROZP_DZIAL,
                    CAST(0 AS TINYINT) AS FAKIR,
                    CAST(0 AS TINYINT) AS KAPER,
                    CAST(1 AS TINYINT) AS MAG,
                    CAST(NULL AS TINYINT) AS EST2000,
                    CAST(0 AS TINYINT) AS KP_OSOBA_FIZYCZNA,
                    CAST(NULL AS INT) AS KP_NUMER_STARTOWY,
                    CAST(NULL AS VARCHAR(255)) AS LOGO_FIRMY,
                    CAST(NULL AS TINYINT) AS KP_ID_RODZAJU,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS KP_RCA,
                    CAST(0 AS TINYINT) AS KWARTALNY_VAT,
                    CAST(0 AS TINYINT) AS MP,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(NULL AS BIT) AS KP_WLASCICIEL_PLATNIKIEM_ZUS,
                    CAST(NULL AS BIT) AS KP_Odliczenie_ZUS_DW,
                    CAST(1 AS INT) AS kp_aktywna,
                    CAST(0 AS INT) AS NR_FK_PULA_OD,
                    CAST(99999999 AS INT) AS NR_FK_PULA_DO,
                    CAST(0 AS INT) AS NR_FK_PULA_AKTUALNY,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(0 AS TINYINT) AS GANG,
                    CAST(NULL AS VARCHAR(260)) AS KATALOG,
                    CAST(NULL AS VARCHAR(15)) AS PKD,
                    CAST(NULL AS VARCHAR(300)) AS KP_KDU_PATH,
                    CAST(NULL AS VARCHAR(500)) AS NAGLOWEK2,
                    CAST(0 AS TINYINT) AS METODA_KASOWA,
                    CAST(NULL AS IMAGE) AS LOGO_FIRMY_BLOB,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_KONTRAHENTA_JST,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_FIRMA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                    CAST(NULL AS VARCHAR(20)) AS NR_BDO,
                    CAST(NULL AS VARCHAR(20)) AS NR_EORI,
                    CAST(NULL AS VARCHAR(255)) AS STOPKA_FIRMY,
                    CAST(NULL AS IMAGE) AS STOPKA_FIRMY_BLOB,
                    CAST(NULL AS VARCHAR(50)) AS IDENTYFIKATOR_KSEF,
                    CAST(NULL AS VARCHAR(100)) AS POLE1,
                    CAST(NULL AS VARCHAR(100)) AS POLE2,
                    CAST(NULL AS VARCHAR(100)) AS POLE3,
                    CAST(NULL AS VARCHAR(100)) AS POLE4,
                    CAST(NULL AS VARCHAR(100)) AS POLE5,
                    CAST(NULL AS VARCHAR(100)) AS POLE6,
                    CAST(NULL AS VARCHAR(100)) AS POLE7,
                    CAST(NULL AS VARCHAR(100)) AS POLE8,
                    CAST(NULL AS VARCHAR(100)) AS POLE9,
                    CAST(NULL AS VARCHAR(100)) AS POLE10
                FROM 
                    CDN.Pieczatki
                WHERE 
                    PC_DataDo = CONVERT(DATETIME, '2999-12-31 00:00:00.000', 120);";

        /// <summary>
        /// Each getter matches the SQL type its alias is cast to: NUMERIC(18,0) with GetDecimal,
        /// TINYINT with GetByte, INT with GetInt, VARCHAR with GetString and UNIQUEIDENTIFIER with
        /// GetGuid, so retyping a CAST means changing the getter here too. Many aliases are NULL by
        /// construction, so those getters receive DBNull, and what they yield then is up to the
        /// helpers. Text arrives already shaped by the query: CONCAT treats a NULL name line as
        /// empty, so lines 'ABC', NULL, NULL give 'ABC  ', which the trims cut to 'ABC', while a
        /// NULL middle line leaves two spaces inside.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // DATETIME, BIT and IMAGE columns have no extension getter, so they are read through
            // ReaderHelper directly.
            tableData.CreateRow()
                .AddColumn("ID_FIRMY",                       reader.GetDecimal("ID_FIRMY"))
                .AddColumn("NAZWA",                          reader.GetString("NAZWA"))
                .AddColumn("NAZWA_PELNA",                    reader.GetString("NAZWA_PELNA"))
                .AddColumn("PLATNIK_VAT",                    reader.GetByte("PLATNIK_VAT"))
                .AddColumn("NKP",                            reader.GetString("NKP"))
                .AddColumn("EKD",                            reader.GetString("EKD"))
                .AddColumn("STRUKT_WL_FIRMY",                reader.GetString("STRUKT_WL_FIRMY"))
                .AddColumn("RODZAJ_PLATNIKA",                reader.GetString("RODZAJ_PLATNIKA"))
                .AddColumn("NIP",                            reader.GetString("NIP"))
                .AddColumn("REGON",                          reader.GetString("REGON"))
                .AddColumn("RODZAJ_DZIAL_U",                 reader.GetByte("RODZAJ_DZIAL_U"))
                .AddColumn("RODZAJ_DZIAL_P",                 reader.GetByte("RODZAJ_DZIAL_P"))
                .AddColumn("RODZAJ_DZIAL_H",                 reader.GetByte("RODZAJ_DZIAL_H"))
                .AddColumn("ID_ADRESU_DOMYSLNEGO",           reader.GetDecimal("ID_ADRESU_DOMYSLNEGO"))
                .AddColumn("ID_ZUS",                         reader.GetDecimal("ID_ZUS"))
                .AddColumn("ID_US",                          reader.GetDecimal("ID_US"))
                .AddColumn("ORGAN_ZAL",                      reader.GetString("ORGAN_ZAL"))
                .AddColumn("NAZWA_REJ",                      reader.GetString("NAZWA_REJ"))
                .AddColumn("DATA_REJ",                       reader.GetInt("DATA_REJ"))
                .AddColumn("NR_W_REJ",                       reader.GetString("NR_W_REJ"))
                .AddColumn("DATA_ROZP_DZIAL",                reader.GetInt("DATA_ROZP_DZIAL"))
                .AddColumn("AKTYWNA",                        reader.GetByte("AKTYWNA"))
                .AddColumn("NAGLOWEK",                       reader.GetString("NAGLOWEK"))
                .AddColumn("UWAGI",                          reader.GetString("UWAGI"))
                .AddColumn("KP_DATA_REJ",                    ReaderHelper.GetDateTime(reader, "KP_DATA_REJ"))
                .AddColumn("KP_TRYB_NUMERACJI",              reader.GetByte("KP_TRYB_NUMERACJI"))
                .AddColumn("KP_MIESIAC_AKTUALNY",            ReaderHelper.GetDateTime(reader, "KP_MIESIAC_AKTUALNY"))
                .AddColumn("KP_DATA_ROZP_DZIAL",             ReaderHelper.GetDateTime(reader, "KP_DATA_ROZP_DZIAL"))
                .AddColumn("FAKIR",                          reader.GetByte("FAKIR"))
                .AddColumn("KAPER",                          reader.GetByte("KAPER"))
                .AddColumn("MAG",                            reader.GetByte("MAG"))
                .AddColumn("EST2000",                        reader.GetByte("EST2000"))
                .AddColumn("KP_OSOBA_FIZYCZNA",              reader.GetByte("KP_OSOBA_FIZYCZNA"))
                .AddColumn("KP_NUMER_STARTOWY",              reader.GetInt("KP_NUMER_STARTOWY"))
                .AddColumn("LOGO_FIRMY",                     reader.GetString("LOGO_FIRMY"))
                .AddColumn("KP_ID_RODZAJU",                  reader.GetByte("KP_ID_RODZAJU"))
                .AddColumn("SEMAFOR",                        reader.GetDecimal("SEMAFOR"))
                .AddColumn("KP_RCA",                         reader.GetByte("KP_RCA"))
                .AddColumn("KWARTALNY_VAT",                  reader.GetByte("KWARTALNY_VAT"))
                .AddColumn("MP",                             reader.GetByte("MP"))
                .AddColumn("ID_RACHUNKU",                    reader.GetDecimal("ID_RACHUNKU"))
                .AddColumn("KP_WLASCICIEL_PLATNIKIEM_ZUS",   ReaderHelper.GetBool(reader, "KP_WLASCICIEL_PLATNIKIEM_ZUS"))
                .AddColumn("KP_Odliczenie_ZUS_DW",           ReaderHelper.GetBool(reader, "KP_Odliczenie_ZUS_DW"))
                .AddColumn("kp_aktywna",                     reader.GetInt("kp_aktywna"))
                .AddColumn("NR_FK_PULA_OD",                  reader.GetInt("NR_FK_PULA_OD"))
                .AddColumn("NR_FK_PULA_DO",                  reader.GetInt("NR_FK_PULA_DO"))
                .AddColumn("NR_FK_PULA_AKTUALNY",            reader.GetInt("NR_FK_PULA_AKTUALNY"))
                .AddColumn("FLAGA_STANU",                    reader.GetByte("FLAGA_STANU"))
                .AddColumn("GANG",                           reader.GetByte("GANG"))
                .AddColumn("KATALOG",                        reader.GetString("KATALOG"))
                .AddColumn("PKD",                            reader.GetString("PKD"))
                .AddColumn("KP_KDU_PATH",                    reader.GetString("KP_KDU_PATH"))
                .AddColumn("NAGLOWEK2",                      reader.GetString("NAGLOWEK2"))
                .AddColumn("METODA_KASOWA",                  reader.GetByte("METODA_KASOWA"))
                .AddColumn("LOGO_FIRMY_BLOB",                ReaderHelper.GetBinary(reader, "LOGO_FIRMY_BLOB"))
                .AddColumn("ID_KONTRAHENTA_JST",             reader.GetDecimal("ID_KONTRAHENTA_JST"))
                .AddColumn("GUID_RODO_FIRMA",                reader.GetGuid("GUID_RODO_FIRMA"))
                .AddColumn("RODO_DATA",                      reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY",            reader.GetByte("RODO_ZANONIMIZOWANY"))
                .AddColumn("NR_BDO",                         reader.GetString("NR_BDO"))
                .AddColumn("NR_EORI",                        reader.GetString("NR_EORI"))
                .AddColumn("STOPKA_FIRMY",                   reader.GetString("STOPKA_FIRMY"))
                .AddColumn("STOPKA_FIRMY_BLOB",              ReaderHelper.GetBinary(reader, "STOPKA_FIRMY_BLOB"))
                .AddColumn("IDENTYFIKATOR_KSEF",             reader.GetString("IDENTYFIKATOR_KSEF"))
                .AddColumn("POLE1",                          reader.GetString("POLE1"))
                .AddColumn("POLE2",                          reader.GetString("POLE2"))
                .AddColumn("POLE3",                          reader.GetString("POLE3"))
                .AddColumn("POLE4",                          reader.GetString("POLE4"))
                .AddColumn("POLE5",                          reader.GetString("POLE5"))
                .AddColumn("POLE6",                          reader.GetString("POLE6"))
                .AddColumn("POLE7",                          reader.GetString("POLE7"))
                .AddColumn("POLE8",                          reader.GetString("POLE8"))
                .AddColumn("POLE9",                          reader.GetString("POLE9"))
                .AddColumn("POLE10",                         reader.GetString("POLE10"))
                .Insert();

            // Returns the same TableData it was given, now holding one more row, so rows from
            // successive reader rows build up in one object. The query hands over at most one
            // reader row. It returns none when no stamp carries the open end date. It returns only
            // one even if several stamps do, since TOP 1 with no ORDER BY leaves the choice of
            // stamp to SQL Server.
            return tableData;
        }
    }
}
