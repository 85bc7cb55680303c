/*
 * Builds a new TableData on each call that describes the FIRMA table for the copy. It holds every
 * column with its type, size, nullability and textual default, two unique keys, the caller's
 * position and dependencies, NIP and REGON validators, and an export batch. The batch stages are
 * linked by data: the MsSQL pre-export query returns MaxIdFirmy, and the parameter string
 * "[0]['MaxIdFirmy']" on the SQLite select names that value as @0, which is added to every source
 * ID_FIRMY. The post-export MsSQL script takes the single highest ID_FIRMY in the target and runs
 * the initialisation and deletes for that one id only, then the SQLite index statements follow.
 * The declared columns and the SELECT list name the same columns in the same order, so a column
 * added to one list is only read or described if it is added to the other as well.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using Shared.Services.Validators;
using SyvaNix.Services.Validators;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma
{
    /// <summary>
    /// Definition of the company master table as used by the copy process.
    /// </summary>
    public class Firma
    {
        /// <summary>
        /// Builds the definition for copying the FIRMA table. It lists the columns with their types
        /// and defaults, adds the unique keys, and attaches the export batch and the NIP and REGON
        /// validators. The caller supplies the position and the list of tables that must be handled
        /// before this one.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // ID_FIRMY is declared in the initializer and is the only column marked as primary
            // key; every other column is appended below in the same order the export SELECT lists
            // them. Worked example: if the target's highest ID_FIRMY is 5 and the source holds ids
            // 1 and 2, the select returns 6 and 7; on an empty target ISNULL turns the missing
            // maximum into 0, so source ids are kept unchanged.
            var model = new TableData("FIRMA",
            "KONTRAHENT", "Kontrahent")
            {
                StructureColumns =
                {
                    new KeyValuePair<string, ColumnType>("ID_FIRMY", new ColumnType(
                        columnDataType: ColumnDataType.Numeric,
                        precision: 18,
                        scale: 0,
                        isNullable: false,
                        isPrimaryKey: true
                    ))
                }
            };

            // NAZWA is the only column that omits the isNullable argument, so its nullability is
            // whatever ColumnType uses by default. It allows 50 characters, while NAZWA_PELNA
            // below allows 200.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAZWA", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 50
            )));

            // Nullable text of up to 200 characters, copied from the source without change.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAZWA_PELNA", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 200,
                isNullable: true
            )));

            // A nullable TinyInt with no default, so a row that omits it stays NULL rather than 0,
            // unlike the flag columns further down that default to "0".
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("PLATNIK_VAT", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true
            )));

            // Nullable Varchar of 50 characters with no default.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NKP", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 50,
                isNullable: true
            )));

            // EKD is the only Char column here; as a fixed-length SQL char of 4, shorter values
            // are padded with spaces, unlike the Varchar columns around it.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("EKD", new ColumnType(
                columnDataType: ColumnDataType.Char,
                length: 4,
                isNullable: true
            )));

            // Nullable Varchar of 30 characters with no default.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("STRUKT_WL_FIRMY", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 30,
                isNullable: true
            )));

            // Nullable Varchar of 40 characters with no default.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODZAJ_PLATNIKA", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 40,
                isNullable: true
            )));

            // Stored as text of up to 20 characters rather than as a number, so leading zeros and
            // any separators in the source value are kept as they are.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NIP", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 20,
                isNullable: true
            )));

            // Same shape as NIP, a nullable Varchar of 20, and likewise checked by a validator
            // attached further down.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("REGON", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 20,
                isNullable: true
            )));

            // Shares the nullable Varchar(20) shape of NIP and REGON, but no validator is attached
            // for it.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_BDO", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 20,
                isNullable: true
            )));

            // The three RODZAJ_DZIAL_ columns (U, P and H) share one shape: a nullable TinyInt
            // with no default, so each stays NULL when omitted.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODZAJ_DZIAL_U", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true
            )));

            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODZAJ_DZIAL_P", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true
            )));

            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODZAJ_DZIAL_H", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true
            )));

            // Like ID_ZUS, ID_US and ID_RACHUNKU, this column uses Numeric(18,0) as ID_FIRMY does,
            // yet the export SELECT copies it without adding @0. Only ID_FIRMY is shifted, so
            // these references keep their source values.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_ADRESU_DOMYSLNEGO", new ColumnType(
                columnDataType: ColumnDataType.Numeric,
                precision: 18,
                scale: 0,
                isNullable: true
            )));

            // Not shifted by @0 in the select, so the copied value is the source value.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_ZUS", new ColumnType(
                columnDataType: ColumnDataType.Numeric,
                precision: 18,
                scale: 0,
                isNullable: true
            )));

            // Not shifted by @0 in the select, so the copied value is the source value.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_US", new ColumnType(
                columnDataType: ColumnDataType.Numeric,
                precision: 18,
                scale: 0,
                isNullable: true
            )));

            // Nullable text of up to 100 characters, the same size as NAZWA_REJ.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ORGAN_ZAL", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 100,
                isNullable: true
            )));

            // Nullable text of up to 100 characters, the same size as ORGAN_ZAL.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAZWA_REJ", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 100,
                isNullable: true
            )));

            // DATA_REJ and DATA_ROZP_DZIAL are Integer, the type RODO_DATA also uses for its
            // computed default, while the KP_ date columns are DateTime. The two kinds are stored
            // differently, and a value of one kind cannot be moved into the other without
            // conversion.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DATA_REJ", new ColumnType(
                columnDataType: ColumnDataType.Integer,
                isNullable: true
            )));

            // Nullable text of up to 25 characters.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_W_REJ", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 25,
                isNullable: true
            )));

            // The Integer counterpart of KP_DATA_ROZP_DZIAL, which is declared as DateTime further
            // down.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("DATA_ROZP_DZIAL", new ColumnType(
                columnDataType: ColumnDataType.Integer,
                isNullable: true
            )));

            // AKTYWNA is a TinyInt with no default and is a separate column from kp_aktywna, an
            // Integer that defaults to 1; both are copied independently.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("AKTYWNA", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true
            )));

            // NAGLOWEK, UWAGI and NAGLOWEK2 share the longest explicit length in this table, 500
            // characters.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAGLOWEK", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 500,
                isNullable: true
            )));

            // Nullable text of up to 500 characters, matching NAGLOWEK.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("UWAGI", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 500,
                isNullable: true
            )));

            // Declared as DateTime, unlike the Integer DATA_REJ.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_DATA_REJ", new ColumnType(
                columnDataType: ColumnDataType.DateTime,
                isNullable: true
            )));

            // Nullable yet defaulted. An insert that omits the column gets 0, while an explicit
            // NULL, such as a copied row may carry, stays NULL, because a SQL default applies only
            // to omitted columns.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_TRYB_NUMERACJI", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true,
                defaultValue: "0"
            )));

            // Nullable DateTime with no default.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_MIESIAC_AKTUALNY", new ColumnType(
                columnDataType: ColumnDataType.DateTime,
                isNullable: true
            )));

            // Nullable DateTime with no default; the DateTime counterpart of DATA_ROZP_DZIAL.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_DATA_ROZP_DZIAL", new ColumnType(
                columnDataType: ColumnDataType.DateTime,
                isNullable: true
            )));

            // FAKIR, KAPER and MAG share the same shape: a nullable TinyInt with default "0".
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("FAKIR", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true,
                defaultValue: "0"
            )));

            // Same shape as FAKIR: a nullable TinyInt with default "0".
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KAPER", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true,
                defaultValue: "0"
            )));

            // Same shape as FAKIR: a nullable TinyInt with default "0".
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("MAG", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true,
                defaultValue: "0"
            )));

            // Same TinyInt type as FAKIR, KAPER and MAG but with no default, so an omitted value
            // stays NULL instead of 0.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("EST2000", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true
            )));

            // Nullable TinyInt that gets 0 when omitted on insert.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_OSOBA_FIZYCZNA", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true,
                defaultValue: "0"
            )));

            // Nullable Integer with no default, so it stays NULL when omitted.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_NUMER_STARTOWY", new ColumnType(
                columnDataType: ColumnDataType.Integer,
                isNullable: true
            )));

            // Text of up to 255 characters; binary image data for the same subject lives in the
            // separate LOGO_FIRMY_BLOB column, and the select copies the two independently.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("LOGO_FIRMY", new ColumnType(
                        columnDataType: ColumnDataType.Varchar,
                        length: 255,
                        isNullable: true
                    )));

            // Declared as TinyInt, unlike the Numeric(18,0) ID_ columns, so it cannot hold the
            // larger values those columns allow.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_ID_RODZAJU", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true
            )));

            // SEMAFOR forms the composite unique key with ID_FIRMY declared below, but the select
            // copies it unshifted, so only its partner ID_FIRMY changes during the copy.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("SEMAFOR", new ColumnType(
                columnDataType: ColumnDataType.Numeric,
                precision: 18,
                scale: 0,
                isNullable: true
            )));

            // Nullable TinyInt that gets 0 when omitted on insert.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_RCA", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true,
                defaultValue: "0"
            )));

            // Nullable TinyInt that gets 0 when omitted on insert.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KWARTALNY_VAT", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true,
                defaultValue: "0"
            )));

            // Nullable TinyInt that gets 0 when omitted on insert.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("MP", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true,
                defaultValue: "0"
            )));

            // A Numeric(18,0) reference that the select copies without adding @0.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_RACHUNKU", new ColumnType(
                columnDataType: ColumnDataType.Numeric,
                precision: 18,
                scale: 0,
                isNullable: true
            )));

            // One of the two Bit columns here; neither has a default, so both stay NULL when
            // omitted.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_WLASCICIEL_PLATNIKIEM_ZUS", new ColumnType(
                columnDataType: ColumnDataType.Bit,
                isNullable: true
            )));

            // The mixed-case name is spelled the same way in the export SELECT; when editing, keep
            // both spellings in step.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_Odliczenie_ZUS_DW", new ColumnType(
                columnDataType: ColumnDataType.Bit,
                isNullable: true
            )));

            // Defaults are given as text for every type. Here "1" is a number for an Integer
            // column, not a date string.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("kp_aktywna", new ColumnType(
                columnDataType: ColumnDataType.Integer,
                isNullable: true,
                defaultValue: "1"
            )));

            // Lower bound of the NR_FK_PULA_ range. It is nullable, so a copied NULL is kept, and
            // the 0 default applies only when the column is omitted.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_FK_PULA_OD", new ColumnType(
                columnDataType: ColumnDataType.Integer,
                isNullable: true,
                defaultValue: "0"
            )));

            // Together with NR_FK_PULA_OD at 0, this default makes the range run from 0 to
            // 99999999 when neither bound is supplied.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_FK_PULA_DO", new ColumnType(
                columnDataType: ColumnDataType.Integer,
                isNullable: true,
                defaultValue: "99999999"
            )));

            // Its default matches NR_FK_PULA_OD, so when all three range columns are omitted the
            // current value equals the lower bound: 0 within 0 to 99999999.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_FK_PULA_AKTUALNY", new ColumnType(
                columnDataType: ColumnDataType.Integer,
                isNullable: true,
                defaultValue: "0"
            )));

            // Nullable TinyInt that gets 0 when omitted on insert.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("FLAGA_STANU", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true,
                defaultValue: "0"
            )));

            // Unlike the other Numeric(18,0) references, this one defaults to 0 instead of staying
            // NULL when omitted. It is also copied without the @0 shift.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("ID_KONTRAHENTA_JST", new ColumnType(
                columnDataType: ColumnDataType.Numeric,
                precision: 18,
                scale: 0,
                isNullable: true,
                defaultValue: "0"
            )));

            // Nullable text of up to 50 characters with no default.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("IDENTYFIKATOR_KSEF", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 50,
                isNullable: true
            )));

            // Nullable TinyInt that gets 0 when omitted on insert.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("GANG", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true,
                defaultValue: "0"
            )));

            // Nullable text of up to 260 characters with no default.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KATALOG", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 260,
                isNullable: true
            )));

            // Nullable TinyInt that gets 0 when omitted on insert.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("METODA_KASOWA", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: true,
                defaultValue: "0"
            )));

            // One of the two Image columns; binary data passes through the select unchanged, in
            // the same row as the text column LOGO_FIRMY.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("LOGO_FIRMY_BLOB", new ColumnType(
                columnDataType: ColumnDataType.Image,
                isNullable: true
            )));

            // The default is written with SQL quotes, so it yields an empty string rather than the
            // text of two quote marks. Removing the inner quotes would change what the default
            // evaluates to.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NR_EORI", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 20,
                isNullable: true,
                defaultValue: "''"
            )));

            // Text of up to 255 characters, paired with STOPKA_FIRMY_BLOB in the same way
            // LOGO_FIRMY is paired with LOGO_FIRMY_BLOB.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("STOPKA_FIRMY", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 255,
                isNullable: true
            )));

            // The second Image column, holding binary data alongside the text in STOPKA_FIRMY.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("STOPKA_FIRMY_BLOB", new ColumnType(
                columnDataType: ColumnDataType.Image,
                isNullable: true
            )));

            // Variable-length text of up to 15 characters, unlike the fixed-length Char(4) used
            // for EKD.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("PKD", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 15,
                isNullable: true
            )));

            // Nullable text of up to 300 characters with no default.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("KP_KDU_PATH", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 300,
                isNullable: true
            )));

            // Same 500-character size as NAGLOWEK.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("NAGLOWEK2", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                length: 500,
                isNullable: true
            )));

            // POLE1 to POLE10 are ten nullable Varchar columns that pass no length, so their size
            // is whatever ColumnType uses when length is left out. Giving one of them a length
            // here does not change the others.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE1", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                isNullable: true
            )));

            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE2", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                isNullable: true
            )));

            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE3", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                isNullable: true
            )));

            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE4", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                isNullable: true
            )));

            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE5", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                isNullable: true
            )));

            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE6", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                isNullable: true
            )));

            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE7", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                isNullable: true
            )));

            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE8", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                isNullable: true
            )));

            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE9", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                isNullable: true
            )));

            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("POLE10", new ColumnType(
                columnDataType: ColumnDataType.Varchar,
                isNullable: true
            )));

            // The default is a SQL expression, not a literal. Rows inserted without this column
            // get a fresh GUID from newid().
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("GUID_RODO_FIRMA", new ColumnType(
                columnDataType: ColumnDataType.UniqueIdentifier,
                isNullable: false,
                defaultValue: "newid()"
            )));

            // This default is also SQL text that is evaluated on insert. It converts the day
            // before the insert into the Clarion date number that the DATE-typed columns store.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODO_DATA", new ColumnType(
                columnDataType: ColumnDataType.Integer,
                isNullable: false,
                defaultValue: "[dbo].[WAPROERP_Func_DateTimeToClarionDate](getdate()-(1))"
            )));

            // Together with ID_FIRMY, GUID_RODO_FIRMA and RODO_DATA, this is one of only four
            // columns that pass isNullable: false. Each of the three non-key ones has a default,
            // so an insert that omits them still gets a value.
            model.StructureColumns.Add(new KeyValuePair<string, ColumnType>("RODO_ZANONIMIZOWANY", new ColumnType(
                columnDataType: ColumnDataType.TinyInt,
                isNullable: false,
                defaultValue: "0"
            )));

            // Each inner list is one unique key. The pair SEMAFOR plus ID_FIRMY counts as a single
            // composite key, not as two separate keys.
            model.UniqueConstraints.Add(new List<string>() { "SEMAFOR", "ID_FIRMY" });
            // A company name must be unique. If a copied company has the same NAZWA as one already
            // present in the target, this constraint is violated even though the shifted ids do
            // not clash.
            model.UniqueConstraints.Add(new List<string>() { "NAZWA" });

            // The position and the required tables control when this table is handled relative to
            // the others. They are applied after all columns and constraints are defined, so the
            // whole definition is complete when they are set.
            model.ApplyPositionAndRequiredTables(position: position, requiredTables: requiredTables);

            // The batch runs in three stages: read the highest company id already present, copy
            // the rows with their ids shifted past it, then initialise the new company and strip
            // the default data that the initialisation creates. Reordering the stages breaks the
            // id offset that the post-export step relies on.
            var exportQueryBatch = new ExportQueryBatch
            {
                PreExportSqlQueries = new List<ExportQueryCommand>
                {
                    new ExportQueryCommand(
                        source: ExportQuerySource.MsSQL,
                        query: "SELECT ISNULL(MAX(ID_FIRMY), 0) AS MaxIdFirmy FROM FIRMA;"
                    )
                },
                SqlExport = new ExportQueryCommand(
                    source: ExportQuerySource.SQLite, query: @"SELECT
                    ID_FIRMY + @0 AS ID_FIRMY,
                    NAZWA,
                    NAZWA_PELNA,
                    PLATNIK_VAT,
                    NKP,
                    EKD,
                    STRUKT_WL_FIRMY,
                    RODZAJ_PLATNIKA,
                    NIP,
                    REGON,
                    NR_BDO,
                    RODZAJ_DZIAL_U,
                    RODZAJ_DZIAL_P,
                    RODZAJ_DZIAL_H,
                    ID_ADRESU_DOMYSLNEGO,
                    ID_ZUS,
                    ID_US,
                    ORGAN_ZAL,
                    NAZWA_REJ,
                    DATA_REJ,
                    NR_W_REJ,
                    DATA_ROZP_DZIAL,
                    AKTYWNA,
                    NAGLOWEK,
                    UWAGI,
                    KP_DATA_REJ,
                    KP_TRYB_NUMERACJI,
                    KP_MIESIAC_AKTUALNY,
                    KP_DATA_ROZP_DZIAL,
                    FAKIR,
                    KAPER,
                    MAG,
                    EST2000,
                    KP_OSOBA_FIZYCZNA,
                    KP_NUMER_STARTOWY,
                    LOGO_FIRMY,
                    KP_ID_RODZAJU,
                    SEMAFOR,
                    KP_RCA,
                    KWARTALNY_VAT,
                    MP,
                    ID_RACHUNKU,
                    KP_WLASCICIEL_PLATNIKIEM_ZUS,
                    KP_Odliczenie_ZUS_DW,
                    kp_aktywna,
                    NR_FK_PULA_OD,
                    NR_FK_PULA_DO,
                    NR_FK_PULA_AKTUALNY,
                    FLAGA_STANU,
                    ID_KONTRAHENTA_JST,
                    IDENTYFIKATOR_KSEF,
                    GANG,
                    KATALOG,
                    METODA_KASOWA,
                    LOGO_FIRMY_BLOB,
                    NR_EORI,
                    STOPKA_FIRMY,
                    STOPKA_FIRMY_BLOB,
                    PKD,
                    KP_KDU_PATH,
                    NAGLOWEK2,
                    POLE1,
                    POLE2,
                    POLE3,
                    POLE4,
                    POLE5,
                    POLE6,
                    POLE7,
                    POLE8,
                    POLE9,
                    POLE10,
                    GUID_RODO_FIRMA,
                    RODO_DATA,
                    RODO_ZANONIMIZOWANY
                FROM FIRMA",

                    parameters: "[0]['MaxIdFirmy']"
                ),
                PostExportSqlQueries = new List<ExportQueryCommand>
                {
                    new ExportQueryCommand(
                        source: ExportQuerySource.MsSQL,
                        query: "DECLARE @idFirmy NUMERIC(18,0);SET @idFirmy = (SELECT TOP 1 ID_FIRMY FROM FIRMA ORDER BY ID_FIRMY DESC);exec AP_InicjacjaSystemu @idFirmy;DELETE FROM PRACOWNIK WHERE ID_FIRMY = @idFirmy;DELETE FROM CENA WHERE ID_FIRMY = @idFirmy;DELETE FROM JEDNOSTKA WHERE ID_FIRMY = @idFirmy;DELETE FROM MAGAZYN WHERE ID_FIRMY = @idFirmy;DELETE FROM KASY_FIRMY WHERE ID_FIRMY = @idFirmy;DELETE FROM PRACOWNIK WHERE ID_FIRMY = @idFirmy;DELETE FROM KATEGORIA_ARTYKULU WHERE NOT EXISTS(SELECT 1 FROM MAGAZYN WHERE MAGAZYN.ID_MAGAZYNU = KATEGORIA_ARTYKULU.ID_MAGAZYNU);DELETE FROM KATEGORIA_ARTYKULU_TREE WHERE ID_FIRMY = @idFirmy;DELETE FROM ARTYKUL_OPIS WHERE NOT EXISTS(SELECT 1 FROM ARTYKUL WHERE ARTYKUL.ID_ARTYKULU = ARTYKUL_OPIS.ID_ARTYKULU);DELETE FROM CENA_ARTYKULU WHERE NOT EXISTS(SELECT 1 FROM ARTYKUL WHERE ARTYKUL.ID_ARTYKULU = CENA_ARTYKULU.ID_ARTYKULU);DELETE FROM KOD_KRESKOWY WHERE NOT EXISTS(SELECT 1 FROM ARTYKUL WHERE ARTYKUL.ID_ARTYKULU = KOD_KRESKOWY.ID_ARTYKULU AND ARTYKUL.ID_MAGAZYNU = KOD_KRESKOWY.ID_MAGAZYNU);DELETE FROM NUMERACJA WHERE ID_FIRMY = @idFirmy;DELETE FROM INTERMAGAZYNGRUPA WHERE NOT EXISTS(SELECT 1 FROM MAGAZYN WHERE MAGAZYN.ID_MAGAZYNU = INTERMAGAZYNGRUPA.ID_MAGAZYNU);DELETE FROM INTER_UZYTKOWNIK_KAT_TREE WHERE NOT EXISTS(SELECT 1 FROM KATEGORIA_ARTYKULU_TREE WHERE KATEGORIA_ARTYKULU_TREE.ID_KATEGORII_TREE = INTER_UZYTKOWNIK_KAT_TREE.ID_KATEGORII_TREE);DELETE FROM ARTYKUL_CENA_IE WHERE ID_FIRMY = @idFirmy;"),
                    new ExportQueryCommand(
                        source: ExportQuerySource.SQLite, query: "CREATE INDEX IF NOT EXISTS idx_kod_art ON KOD_KRESKOWY(ID_ARTYKULU, ID_MAGAZYNU);"),

                    new ExportQueryCommand(
                        source: ExportQuerySource.SQLite, query: @"CREATE INDEX IF NOT EXISTS idx_art_pole10_mag ON ARTYKUL(POLE10, ID_MAGAZYNU);"),
                    new ExportQueryCommand(
                        source: ExportQuerySource.SQLite, query: "CREATE INDEX IF NOT EXISTS idx_mag_id ON MAGAZYN(ID_MAGAZYNU);"),
                    new ExportQueryCommand(
                        source: ExportQuerySource.SQLite, query: "CREATE INDEX IF NOT EXISTS idx_art_jedn ON ARTYKUL(ID_JEDNOSTKI);"),
                    new ExportQueryCommand(
                        source: ExportQuerySource.SQLite, query: "CREATE INDEX IF NOT EXISTS idx_jedn ON JEDNOSTKA(ID_JEDNOSTKI, ID_FIRMY);"),
                    new ExportQueryCommand(
                        source: ExportQuerySource.SQLite, query: "CREATE INDEX IF NOT EXISTS idx_kod_mag_art ON KOD_KRESKOWY(ID_MAGAZYNU, ID_ARTYKULU);"),
                    new ExportQueryCommand(
                        source: ExportQuerySource.SQLite, query: "CREATE INDEX IF NOT EXISTS idx_kod_jedn ON KOD_KRESKOWY(ID_JEDNOSTKI);"),
                    new ExportQueryCommand(
                        source: ExportQuerySource.SQLite, query: "CREATE INDEX IF NOT EXISTS idx_art_pole10_mag ON ARTYKUL(POLE10, ID_MAGAZYNU);"),
                    new ExportQueryCommand(
                        source: ExportQuerySource.SQLite, query: "CREATE INDEX IF NOT EXISTS idx_mag_id_firma ON MAGAZYN(ID_MAGAZYNU, ID_FIRMY);"),
                    new ExportQueryCommand(
                        source: ExportQuerySource.SQLite, query: "CREATE INDEX IF NOT EXISTS idx_jedn_id_firma ON JEDNOSTKA(ID_JEDNOSTKI, ID_FIRMY);")
                }
            };
            // The validators find their column by name, so these strings must match the column
            // names defined above. Renaming either column without changing its string here would
            // leave that column unchecked.
            model.Validators.Add(new NipValidator("NIP"));
            model.Validators.Add(new RegonValidator("REGON"));
            // The batch is attached last, so the returned model already carries every column,
            // constraint and validator defined above.
            model.ExportQueryBatch = exportQueryBatch;
            // Each call builds a new TableData and a new ExportQueryBatch, so definitions returned
            // by separate calls never share columns, constraints or validators.
            return model;
        }
    }
}
