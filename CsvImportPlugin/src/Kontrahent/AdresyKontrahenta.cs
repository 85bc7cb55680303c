/*
 * Describes the ADRESY_KONTRAHENTA import table for the plugin core: a fixed table name plus an
 * ordered list of CSV columns, each with an optional description, where address rows refer to
 * Kontrahent.csv through ID_KONTRAHENTA.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;
using System.Collections.Generic;

namespace CsvImportPlugin.Definitions.Kontrahent
{
    public class AdresyKontrahenta : IFileTableDefinition
    {
        public string Name => "ADRESY_KONTRAHENTA";
        /// <summary>
        /// The postal code description expects the ##-### form: two digits, a hyphen, then three
        /// digits.
        /// </summary>
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_ADRESY_KONTRAHENTA", "* Unikalny Identyfikator Adresu Kontrahenta"),
            new CsvColumnType("ID_KONTRAHENTA", "* Unikalny Identyfikator Kontrahenta (Kontrahent.csv)"),
            new CsvColumnType("NAZWA_PELNA", "*"),
            new CsvColumnType("DATA_OD", "*"),
            new CsvColumnType("SYM_KRAJU"),
            new CsvColumnType("KOD_POCZTOWY", "Format ##-###"),
            new CsvColumnType("MIEJSCOWOSC"),
            new CsvColumnType("ULICA_LOKAL"),
            new CsvColumnType("WOJEWODZTWO"),
            new CsvColumnType("NIP"),
            new CsvColumnType("POWIAT"),
        ];
    }
}
