/*
 * Builds the single FIRMA row from the current company record, and MapRow copies that record's
 * columns into the target TableData. SelectSql finds the company ID with the same ENDDATE lookup
 * that KasyFirmy, InterFirmaPozycja and Pracownik use, so the ID_FIRMY written here matches
 * theirs, while FormaPlatnosci writes 0 instead. Most columns are constants cast to fixed SQL
 * types, which keeps the result shape the same for MapRow even where the source gives nothing. If
 * no row has the open-ended ENDDATE, @FirmaID is NULL, CD.ID = NULL matches nothing, and FIRMA
 * gets no row. MapRow only reads the record the reader is already on.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Import definition for the FIRMA table. It reads the one current version of the company data
    /// from SSCOMMON.STCOMPANYDATA, the row whose ENDDATE is 9999-12-31, the same row whose ID the
    /// other definitions put in ID_FIRMY.
    /// </summary>
    public class Firma : ISqlTableDefinition
    {
        /// <summary>
        /// The same value is returned on every call. The three ISqlTableDefinition members work as
        /// a set: SelectSql holds the query whose aliases MapRow reads, and MapRow turns one record
        /// of that result into one FIRMA row.
        /// </summary>
        public string Name => "FIRMA";

        /// <summary>
        /// The company row doubles as its default address, so ID_ADRESU_DOMYSLNEGO is the company
        /// ID, as in AdresyFirmy. NIP loses hyphens and spaces. The source keeps no registration
        /// dates, logo or VAT settlement method here, so those columns stay NULL or 0.
        /// GUID_RODO_FIRMA is new on every run and RODO_DATA is today's day count from 1800-12-28.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                SELECT
                    CAST(CD.ID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(LTRIM(RTRIM(CD.NAME)) AS VARCHAR(50)) AS NAZWA,
                    CAST(LTRIM(RTRIM(ISNULL(CD.FULLNAME, CD.NAME))) AS VARCHAR(200)) AS NAZWA_PELNA,
                    CAST(NULL AS TINYINT) AS PLATNIK_VAT,
                    CAST(NULL AS VARCHAR(50)) AS NKP,
                    CAST(NULL AS CHAR(4)) AS EKD,
                    CAST(NULL AS VARCHAR(30)) AS STRUKT_WL_FIRMY,
                    CAST(NULL AS VARCHAR(40)) AS RODZAJ_PLATNIKA,
                    CAST(REPLACE(REPLACE(CD.NIP, '-', ''), ' ', '') AS VARCHAR(20)) AS NIP,
                    CAST(CD.REGON AS VARCHAR(20)) AS REGON,
                    CAST(NULL AS TINYINT) AS RODZAJ_DZIAL_U,
                    CAST(NULL AS TINYINT) AS RODZAJ_DZIAL_P,
                    CAST(NULL AS TINYINT) AS RODZAJ_DZIAL_H,
                    CAST(CD.ID AS NUMERIC(18,0)) AS ID_ADRESU_DOMYSLNEGO,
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
                FROM SSCOMMON.STCOMPANYDATA AS CD
                WHERE CD.ID = @FirmaID;";

        /// <summary>
        /// Column names passed to the reader must match the aliases in SelectSql exactly, and each
        /// reader method must fit the CAST type, such as TINYINT with GetByte.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Copies each alias in the order of the SELECT list, with one helper per CAST type:
            // NUMERIC uses GetDecimal, VARCHAR and CHAR use GetString, TINYINT uses GetByte, INT
            // uses GetInt, BIT uses GetBool, DATETIME uses GetDateTime, IMAGE uses GetBinary and
            // UNIQUEIDENTIFIER uses GetGuid. The query has already shaped the values. A NIP stored
            // as '123-456 78' reads as '12345678'. A name longer than 50 characters after trimming
            // is cut to 50. NAZWA_PELNA falls back to NAME only when FULLNAME is NULL, not when it
            // is empty. The FK number pool spans 0 to 99999999, with the current number at 0.
            tableData
                .CreateRow()
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("NAZWA_PELNA", ReaderHelper.GetString(reader, "NAZWA_PELNA"))
                .AddColumn("PLATNIK_VAT", ReaderHelper.GetByte(reader, "PLATNIK_VAT"))
                .AddColumn("NKP", ReaderHelper.GetString(reader, "NKP"))
                .AddColumn("EKD", ReaderHelper.GetString(reader, "EKD"))
                .AddColumn("STRUKT_WL_FIRMY", ReaderHelper.GetString(reader, "STRUKT_WL_FIRMY"))
                .AddColumn("RODZAJ_PLATNIKA", ReaderHelper.GetString(reader, "RODZAJ_PLATNIKA"))
                .AddColumn("NIP", ReaderHelper.GetString(reader, "NIP"))
                .AddColumn("REGON", ReaderHelper.GetString(reader, "REGON"))
                .AddColumn("RODZAJ_DZIAL_U", ReaderHelper.GetByte(reader, "RODZAJ_DZIAL_U"))
                .AddColumn("RODZAJ_DZIAL_P", ReaderHelper.GetByte(reader, "RODZAJ_DZIAL_P"))
                .AddColumn("RODZAJ_DZIAL_H", ReaderHelper.GetByte(reader, "RODZAJ_DZIAL_H"))
                .AddColumn("ID_ADRESU_DOMYSLNEGO", ReaderHelper.GetDecimal(reader, "ID_ADRESU_DOMYSLNEGO"))
                .AddColumn("ID_ZUS", ReaderHelper.GetDecimal(reader, "ID_ZUS"))
                .AddColumn("ID_US", ReaderHelper.GetDecimal(reader, "ID_US"))
                .AddColumn("ORGAN_ZAL", ReaderHelper.GetString(reader, "ORGAN_ZAL"))
                .AddColumn("NAZWA_REJ", ReaderHelper.GetString(reader, "NAZWA_REJ"))
                .AddColumn("DATA_REJ", ReaderHelper.GetInt(reader, "DATA_REJ"))
                .AddColumn("NR_W_REJ", ReaderHelper.GetString(reader, "NR_W_REJ"))
                .AddColumn("DATA_ROZP_DZIAL", ReaderHelper.GetInt(reader, "DATA_ROZP_DZIAL"))
                .AddColumn("AKTYWNA", ReaderHelper.GetByte(reader, "AKTYWNA"))
                .AddColumn("NAGLOWEK", ReaderHelper.GetString(reader, "NAGLOWEK"))
                .AddColumn("UWAGI", ReaderHelper.GetString(reader, "UWAGI"))
                .AddColumn("KP_DATA_REJ", ReaderHelper.GetDateTime(reader, "KP_DATA_REJ"))
                .AddColumn("KP_TRYB_NUMERACJI", ReaderHelper.GetByte(reader, "KP_TRYB_NUMERACJI"))
                .AddColumn("KP_MIESIAC_AKTUALNY", ReaderHelper.GetDateTime(reader, "KP_MIESIAC_AKTUALNY"))
                .AddColumn("KP_DATA_ROZP_DZIAL", ReaderHelper.GetDateTime(reader, "KP_DATA_ROZP_DZIAL"))
                .AddColumn("FAKIR", ReaderHelper.GetByte(reader, "FAKIR"))
                .AddColumn("KAPER", ReaderHelper.GetByte(reader, "KAPER"))
                .AddColumn("MAG", ReaderHelper.GetByte(reader, "MAG"))
                .AddColumn("EST2000", ReaderHelper.GetByte(reader, "EST2000"))
                .AddColumn("KP_OSOBA_FIZYCZNA", ReaderHelper.GetByte(reader, "KP_OSOBA_FIZYCZNA"))
                .AddColumn("KP_NUMER_STARTOWY", ReaderHelper.GetInt(reader, "KP_NUMER_STARTOWY"))
                .AddColumn("LOGO_FIRMY", ReaderHelper.GetString(reader, "LOGO_FIRMY"))
                .AddColumn("KP_ID_RODZAJU", ReaderHelper.GetByte(reader, "KP_ID_RODZAJU"))
                .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
                .AddColumn("KP_RCA", ReaderHelper.GetByte(reader, "KP_RCA"))
                .AddColumn("KWARTALNY_VAT", ReaderHelper.GetByte(reader, "KWARTALNY_VAT"))
                .AddColumn("MP", ReaderHelper.GetByte(reader, "MP"))
                .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
                .AddColumn("KP_WLASCICIEL_PLATNIKIEM_ZUS", ReaderHelper.GetBool(reader, "KP_WLASCICIEL_PLATNIKIEM_ZUS"))
                .AddColumn("KP_Odliczenie_ZUS_DW", ReaderHelper.GetBool(reader, "KP_Odliczenie_ZUS_DW"))
                .AddColumn("kp_aktywna", ReaderHelper.GetInt(reader, "kp_aktywna"))
                .AddColumn("NR_FK_PULA_OD", ReaderHelper.GetInt(reader, "NR_FK_PULA_OD"))
                .AddColumn("NR_FK_PULA_DO", ReaderHelper.GetInt(reader, "NR_FK_PULA_DO"))
                .AddColumn("NR_FK_PULA_AKTUALNY", ReaderHelper.GetInt(reader, "NR_FK_PULA_AKTUALNY"))
                .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
                .AddColumn("GANG", ReaderHelper.GetByte(reader, "GANG"))
                .AddColumn("KATALOG", ReaderHelper.GetString(reader, "KATALOG"))
                .AddColumn("PKD", ReaderHelper.GetString(reader, "PKD"))
                .AddColumn("KP_KDU_PATH", ReaderHelper.GetString(reader, "KP_KDU_PATH"))
                .AddColumn("NAGLOWEK2", ReaderHelper.GetString(reader, "NAGLOWEK2"))
                .AddColumn("METODA_KASOWA", ReaderHelper.GetByte(reader, "METODA_KASOWA"))
                .AddColumn("LOGO_FIRMY_BLOB", ReaderHelper.GetBinary(reader, "LOGO_FIRMY_BLOB"))
                .AddColumn("ID_KONTRAHENTA_JST", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA_JST"))
                .AddColumn("GUID_RODO_FIRMA", ReaderHelper.GetGuid(reader, "GUID_RODO_FIRMA"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .AddColumn("NR_BDO", ReaderHelper.GetString(reader, "NR_BDO"))
                .AddColumn("NR_EORI", ReaderHelper.GetString(reader, "NR_EORI"))
                .AddColumn("STOPKA_FIRMY", ReaderHelper.GetString(reader, "STOPKA_FIRMY"))
                .AddColumn("STOPKA_FIRMY_BLOB", ReaderHelper.GetBinary(reader, "STOPKA_FIRMY_BLOB"))
                .AddColumn("IDENTYFIKATOR_KSEF", ReaderHelper.GetString(reader, "IDENTYFIKATOR_KSEF"))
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
                .Insert();

            // The chain's result is dropped and the parameter is returned, so the row reaches the
            // caller only through what CreateRow and Insert store in tableData. The caller gets
            // back the same instance it passed in.
            return tableData;
        }
    }
}
