/*
 * Describes the MIEJSCE_DOSTAWY CSV table of delivery places, each tied to a contractor row in
 * Kontrahent.csv through ID_KONTRAHENTA. The first six descriptions begin with '*', and one of
 * them carries the ##-### postal-code pattern.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent;

public class MiejsceDostawy : IFileTableDefinition{
    public string Name => "MIEJSCE_DOSTAWY";
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_MIEJSCA_DOSTAWY", "* Unikalny Identyfikator Miejsca Dostawy"),
        new CsvColumnType("ID_KONTRAHENTA", "* Unikalny Identyfikator Kontrahenta (Kontrahent.csv)"),
        new CsvColumnType("SYM_KRAJU", "*"), 
        new CsvColumnType("KOD_POCZTOWY", "* Format ##-###"), 
        new CsvColumnType("MIEJSCOWOSC", "*"), 
        new CsvColumnType("ULICA_LOKAL", "*"),
        new CsvColumnType("FIRMA"), 
        new CsvColumnType("TEL"),
        new CsvColumnType("EMAIL"), 
        new CsvColumnType("OPIS")
    ];
}
