/*
 * Registers a plugin that imports data from CSV files by handing the FileImportPluginBase
 * constructor a fixed list of 34 table definitions, each of which only declares a table name and
 * its columns. The plugin reports ConnectionType.FileCsv. It asks the user for no parameters and
 * supplies no cleanup queries after export, so all its behaviour beyond these declarations comes
 * from the base class.
 */
using CsvImportPlugin.Properties;
using Shared.Connections;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using Shared.Parameters;
using Shared.PluginCore;
using CsvImportPlugin.Definitions.Kontrahent.Firma;
using CsvImportPlugin.Definitions.Magazyn;
using CsvImportPlugin.Definitions.Magazyn.Kategoria;
using CsvImportPlugin.Definitions.Kontrahent.Urzedy;
using CsvImportPlugin.Definitions.Kontrahent.Firma.Pracownik;
using CsvImportPlugin.Definitions.Kontrahent;
using CsvImportPlugin.Definitions.Magazyn.Cena;
using CsvImportPlugin.Definitions.Magazyn.Artykul;
using CsvImportPlugin.Definitions.Kontrahent.Cennik;
using CsvImportPlugin.Definitions.Rozrachunek;
using CsvImportPlugin.Definitions.Stan;
using CsvImportPlugin.Definitions.Dokument.Zamowienie;

namespace CsvImportPlugin;

public class PluginMain : FileImportPluginBase
{
    /// <summary>
    /// A new set of definition objects is created for each PluginMain instance and passed to the
    /// base in the order listed. Several entries are written with their full namespace path because
    /// a class such as Magazyn or Cena shares its name with a namespace imported above, and the
    /// short name would be ambiguous.
    /// </summary>
    public PluginMain() : base([
        new Definitions.Kontrahent.Firma.Firma(),
        new AdresyFirmy(),
        new KasyFirmy(),
        new RachunekFirmy(),
        new Definitions.Magazyn.Magazyn(),
        new FormaPlatnosci(),
        new Definitions.Kontrahent.Urzedy.Urzedy(),
        new RachunekUrzedu(),
        new Pracownik(),
        new RachunekPracownika(),
        new AdresyPracownika(),
        new KlasyfikacjaKontrahenta(),
        new Definitions.Kontrahent.Kontrahent(),
        new Definitions.Kontrahent.AdresyKontrahenta(),
        new MiejsceDostawy(),
        new Kontakt(),
        new RachunekKontrahenta(),
        new KategoriaArtykulu(),
        new KategoriaArtykuluTree(),
        new Definitions.Magazyn.Cena.Cena(),
        new CenaKategorii(),
        new GrupaKontrahenta(),
        new Definitions.Magazyn.Artykul.Artykul(),
        new ArtykulBlob(),
        new ArtykulOpis(),
        new CenaArtykulu(),
        new Jednostka(),
        new KodKreskowy(),
        new CennikIndywidualny(),
        new CennikKontrahenta(),
        new Rozrachunek(),
        new RemArtykul(),
        new Definitions.Dokument.Zamowienie.Zamowienie(),
        new PozycjaZamowienia()
    ])
    {
    }

    /// <summary>
    /// A fixed Polish display name.
    /// </summary>
    public override string Name => "Import z plików CSV";
    /// <summary>
    /// With ConnectionType.FileCsv the plugin reads only the CSV files and opens no external source.
    /// </summary>
    public override ConnectionType ConnectionType => ConnectionType.FileCsv;

    /// <summary>
    /// Ignores connectionConfig and returns a new empty list on every call, so the plugin defines
    /// no parameters and each caller gets its own list.
    /// </summary>
    public override IList<ParameterDefinition> BuildParameterDefinitions(IConnectionConfig connectionConfig)
    {
        return new List<ParameterDefinition>();
    }

    /// <summary>
    /// Returns a new empty list on every call, so no cleanup commands are queued after an export.
    /// </summary>
    public override List<ExportQueryCommand> BuildPostExportCleanupQueries(PluginExecutionContext context)
    {
        return [];
    }
}
