/*
 * Defines the KONTAKT import table: a contact person row keyed by ID_KONTAKTU and attached to a
 * contractor in Kontrahent.csv through ID_KONTRAHENTA, followed by name, job, phone, e-mail and
 * messenger columns.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;
using System.Collections.Generic;

namespace CsvImportPlugin.Definitions.Kontrahent
{
    public class Kontakt : IFileTableDefinition
    {
        public string Name => "KONTAKT";
        /// <summary>
        /// Only the two identifiers and NAZWISKO (surname) carry an asterisk-prefixed description,
        /// and DOMYSLNY is described as flagging the contractor's default contact.
        /// </summary>
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_KONTAKTU", "* Unikalny Identyfikator Kontaktu"),
            new CsvColumnType("ID_KONTRAHENTA", "* Unikalny Identyfikator Kontrahenta (Kontrahent.csv)"),
            new CsvColumnType("NAZWISKO", "*"),
            new CsvColumnType("IMIE"),
            new CsvColumnType("TYTUL"),
            new CsvColumnType("STANOWISKO"),
            new CsvColumnType("TEL"),
            new CsvColumnType("TEL_KOM"),
            new CsvColumnType("FAX"),
            new CsvColumnType("E_MAIL"),
            new CsvColumnType("UWAGI"),
            new CsvColumnType("DOMYSLNY", "Czy jest domyślny dla kontrahenta?"),
            new CsvColumnType("E_MAIL_DW"),
            new CsvColumnType("GG_NR"),
            new CsvColumnType("SKYPE_NR"),
            new CsvColumnType("SMS_ZGODA"),
        ];
    }
}
