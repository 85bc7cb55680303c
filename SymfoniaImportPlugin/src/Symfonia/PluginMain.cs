/*
 * Sets up the import plugin that reads an MS SQL source. The constructor passes the base class a
 * fixed, ordered list of table definitions, BuildParameterDefinitions returns the options the user
 * fills in, and BuildPostExportCleanupQueries prepares follow-up commands for after the export.
 * Options reach the definitions only through their $-ids, which appear as literals inside the
 * definitions' SQL. Cleanup first reads the current company id from the source. It then queues a
 * SQLite lookup of that company's exported id, followed by three MS SQL updates that use that id
 * to blank POLE fields on articles, contractors and orders.
 */
using SymfoniaImportPlugin.Definitions.Kontrahent;
using SymfoniaImportPlugin.Definitions.Kontrahent.Cennik;
using SymfoniaImportPlugin.Definitions.Kontrahent.Firma;
using SymfoniaImportPlugin.Definitions.Kontrahent.Firma.Pracownik;
using SymfoniaImportPlugin.Definitions.Kontrahent.Urzedy;
using SymfoniaImportPlugin.Definitions.Magazyn.Artykul;
using SymfoniaImportPlugin.Definitions.Magazyn.Cena;
using SymfoniaImportPlugin.Definitions.Magazyn.Kategoria;
using SymfoniaImportPlugin.Definitions.Magazyn;
using SymfoniaImportPlugin.Definitions.Rozrachunek;
using SymfoniaImportPlugin.Definitions.Stan;
using Shared.Connections;
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Parameters;
using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Microsoft.Data.SqlClient;
using SymfoniaImportPlugin.Definitions.Dokument.Zamowienie;

namespace Symfonia;

/// <summary>
/// Holds no state of its own; every method builds new lists on each call.
/// </summary>
public class PluginMain : MsSqlImportPluginBase
{
    /// <summary>
    /// The order of this list follows dependencies: companies, warehouses and offices come before
    /// staff and contractors, categories and prices come before articles, and articles come before
    /// stock, receivables and orders. The definitions are presumably processed in this order, so
    /// moving one ahead of a table it refers to would be risky.
    /// </summary>
    public PluginMain() : base(

        [
            new Firma(),
            new InterFirmaPozycja(),
            new AdresyFirmy(),
            new FormaPlatnosci(),
            new KasyFirmy(),
            new RachunekFirmy(),
            new Magazyn(),
            new DefinicjaNumeracji(),
            new Urzedy(),
            new RachunekUrzedu(),
            new Pracownik(),
            new RachunekPracownika(),
            new AdresyPracownika(),
            new KlasyfikacjaKontrahenta(),
            new SymfoniaImportPlugin.Definitions.Kontrahent.Kontrahent(),
            new AdresyKontrahenta(),
            new MiejsceDostawy(),
            new Kontakt(),
            new RachunekKontrahenta(),
            new KategoriaArtykulu(),
            new KategoriaArtykuluTree(),
            new Cena(),
            new CenaKategorii(),
            new GrupaKontrahenta(),
            new Artykul(),
            new ArtykulBlob(),
            new ArtykulOpis(),
            new CenaArtykulu(),
            new Jednostka(),
            new KodKreskowy(),
            new CennikIndywidualny(),
            new CennikKontrahenta(),
            new Rozrachunek(),
            new RemArtykul(),
            new Zamowienie(),
            new PozycjaZamowienia()
        ])
    {
    }

    /// <summary>
    /// Parameters are added in a fixed group order, which is likely the order they are shown in.
    /// Their ParameterIds are referenced as $-literals inside the SQL of the definitions, so an id
    /// must not change without updating those queries.
    /// </summary>
    public override IList<ParameterDefinition> BuildParameterDefinitions(IConnectionConfig connectionConfig)
    {
        // A new list is built on each call, and connectionConfig is not read, so every connection
        // gets the same options.
        var parameterDefinitions = new List<ParameterDefinition>();
        // Eight yes/no switches, each starting at "0".
        AddBooleanParameters(parameterDefinitions);
        // Two date limits, neither given a default value.
        AddDateParametersControl(parameterDefinitions);
        // The three delivery-name settings are added one after another: this switch, then the
        // separator text, then the order choice.
        AddExpiryDateSerialNumberParameter(parameterDefinitions);
        AddTextParameter(parameterDefinitions);
        AddComboParameters(parameterDefinitions);
        // Thirteen definitions in all: eight switches, two dates, the delivery-name switch, the
        // separator and the order combo.
        return parameterDefinitions;
    }
    /// <summary>
    /// ParameterId is what the SQL looks for; changing the label or tooltip strings does not affect
    /// that link.
    /// </summary>
    private void AddTextParameter(List<ParameterDefinition> parameterDefinitions)
    {
        // The separator is pasted unescaped into a quoted SQL literal in RemArtykul and is
        // truncated to NVARCHAR(10) there. An empty value turns off splitting of the delivery
        // name.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$ConfigurationExpiryDateSerialNumber",
            LabelText = "Wpisz separator dla pola „Nazwa dostawy”: ",
            ParameterInputType = ParameterInputType.Text,
            DefaultValue = "",
            ToolTipTitle = "Konfiguracyjna pola „Nazwa dostawy” dla przyjęcia pozycji",
            ToolTipText = "Jeżeli pole „Nazwa dostawy” zawiera dane w formacie Seria/Data ważności lub Data ważności/Seria (np. 123/01.01.2026), wpisz w polu obok separator użyty między wartościami (np. / ; -)."
        });
    }
    /// <summary>
    /// The default below matches the first key, so a new setup starts with the first choice
    /// selected.
    /// </summary>
    private void AddComboParameters(List<ParameterDefinition> parameterDefinitions)
    {
        // The key "0" with an empty label means no split. RemArtykul casts the key to an integer
        // and only acts on 1 (serial first) or 2 (expiry date first).
        var choices = new List<KeyValuePair<string, string>>
        {
            new("0", ""),
            new("1", "Seria/Data ważności"),
            new("2", "Data ważności/Seria")
        };
        // Each pair in Items is a key and a label, and DefaultValue "0" refers to a key, not a
        // label.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$IDAttributeExpiryDateSerialNumber",
            LabelText = "Wybierz odpowiednią kolejność dla pola „Nazwa dostawy”: ",
            ParameterInputType = ParameterInputType.ComboBox,
            Items = choices,
            DefaultValue = "0",
            ToolTipTitle = "Data ważności / Seria", 
            ToolTipText = "Wybierz atrybut, który będzie używany jako data ważności artykułu w dokumentach magazynowych."
        });
    }
    /// <summary>
    /// All eight switches default to "0". Zamowienie turns its numbering transfer on only when the
    /// substituted text reads "true" in any letter case, so the default leaves it off.
    /// </summary>
    private void AddBooleanParameters(List<ParameterDefinition> parameterDefinitions)
    {
        // Asks whether the stocktaking should be approved during the import; off by default.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$ApproveInventory",
            LabelText = "Zatwierdź remanent: ",
            ParameterInputType = ParameterInputType.Boolean,
            DefaultValue = "0",
            ToolTipTitle = "Zatwierdzanie remanentu",
            ToolTipText = "Zaznacz, jeśli remanent magazynowy ma być automatycznie zatwierdzany w RALSAVEL podczas importu."
        });
        // Off by default, so inactive warehouses are imported unless the box is ticked.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$SkipInactiveWarehouses",
            LabelText = "Pomiń nieaktywne magazyny: ",
            ParameterInputType = ParameterInputType.Boolean,
            DefaultValue = "0",
            ToolTipTitle = "Pomijanie nieaktywnych magazynów",
            ToolTipText = "Zaznacz, aby podczas importu ignorować magazyny oznaczone jako nieaktywne. Magazyny, na których widnieją niezrealizowane zamówienia zostaną przeniesione"
        });
        // Off by default, so inactive articles are imported unless the box is ticked.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$SkipInactiveArticles",
            LabelText = "Pomiń nieaktywne artykuły: ",
            ParameterInputType = ParameterInputType.Boolean,
            DefaultValue = "0",
            ToolTipTitle = "Pomijanie nieaktywnych artykułów",
            ToolTipText = "Zaznacz, aby nie importować artykułów, które są oznaczone jako nieaktywne. Towary, które widnieją na niezrealizowanych zamówieniach zostaną przeniesione"
        });
        // Off by default, so inactive contractors are imported unless the box is ticked.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$SkipInactiveContractors",
            LabelText = "Pomiń nieaktywnych kontrahentów: ",
            ParameterInputType = ParameterInputType.Boolean,
            DefaultValue = "0",
            ToolTipTitle = "Pomijanie nieaktywnych kontrahentów",
            ToolTipText = "Zaznacz, aby nie importować kontrahentów oznaczonych jako nieaktywni. Kontrahenci, którzy występują na nierozliczonym rozrachunku oraz niezrealizowanych zamówieniach zostaną przeniesieni."
        });
        // Off by default, so contractors without a tax number are imported unless the box is
        // ticked.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$SkipContractorsWithoutTaxId",
            LabelText = "Pomiń kontrahentów bez NIP: ",
            ParameterInputType = ParameterInputType.Boolean,
            DefaultValue = "0",
            ToolTipTitle = "Pomijanie kontrahentów bez NIP",
            ToolTipText = "Zaznacz, aby nie importować kontrahentów, którzy nie posiadają numeru NIP. Kontrahenci, którzy występują na nierozliczonym rozrachunku oraz niezrealizowanych zamówieniach  zostaną przeniesieni."
        });
        // Off by default; according to its tooltip, trade documents then get new numbers in the
        // target.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$TransferTradeDocumentsNumbering",
            LabelText = "Przenieś numerację dokumentów handlowych: ",
            ParameterInputType = ParameterInputType.Boolean,
            DefaultValue = "0",
            ToolTipTitle = "Przenoszenie numeracji dokumentów handlowych",
            ToolTipText = "Zaznacz, aby podczas importu przenieść numerację dokumentów handlowych (np. faktur, paragonów, korekty faktur, korekty paragonów). W przeciwnym wypadku dokumenty otrzymają nową numerację w systemie Ralsavel."
        });
        // Off by default; according to its tooltip, warehouse documents then get new numbers in
        // the target.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$TransferWarehouseDocumentsNumbering",
            LabelText = "Przenieś numerację dokumentów magazynowych: ",
            ParameterInputType = ParameterInputType.Boolean,
            DefaultValue = "0",
            ToolTipTitle = "Przenoszenie numeracji dokumentów magazynowych",
            ToolTipText = "Zaznacz, aby podczas importu przenieść numerację dokumentów magazynowych (np. PZ, WZ, RW, PW). W przeciwnym wypadku dokumenty otrzymają nową numerację w systemie Ralsavel."
        });
        // Zamowienie reads this id to copy the source order code into POLE10, and the cleanup
        // queries empty ZAMOWIENIE.POLE10 for the company afterwards.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$TransferOrdersDocumentsNumbering",
            LabelText = "Przenieś numerację zamówień: ",
            ParameterInputType = ParameterInputType.Boolean,
            DefaultValue = "0",
            ToolTipTitle = "Przenoszenie numeracji zamówień",
            ToolTipText = "Zaznacz, aby podczas importu przenieść numerację zamówień (np. zamówień od klientów i do dostawców). W przeciwnym wypadku zamówienia otrzymają nową numerację w systemie Ralsavel."
        });
    }
    private void AddExpiryDateSerialNumberParameter(List<ParameterDefinition> parameterDefinitions)
    {
        // Off by default; the separator and order settings added after it describe the same
        // delivery-name field.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$ExpiryDateSerialNumber",
            LabelText = "Czy używasz pola „Nazwa dostawy”?",
            ParameterInputType = ParameterInputType.Boolean,
            DefaultValue = "0",
            ToolTipTitle = "Konfiguracyjna pola „Nazwa dostawy” dla przyjęcia pozycji",
            ToolTipText = "Zaznacz, jeśli używasz pola „Nazwa dostawy” zawierającego dane przyjęcia pozycji w formacie Seria/Data ważności lub Data ważności/Seria."
        });
    }
    /// <summary>
    /// Both dates carry no DefaultValue, unlike every other parameter here.
    /// </summary>
    private void AddDateParametersControl(List<ParameterDefinition> parameterDefinitions)
    {
        // Contractors are limited to those with transactions from this date; its tooltip says
        // contractors on open settlements or orders still move.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$CustomersTransactionsFromlDate",
            LabelText = "Przenoś kontrahentów posiadających transakcje od daty: ",
            ParameterInputType = ParameterInputType.Date,
            ToolTipTitle = "Data rozpoczęcia importu kontrahentów",
            ToolTipText = "Wybierz datę, od której kontrahenci posiadający transakcje będą brani pod uwagę podczas importu. Kontrahenci, którzy występują na nierozliczonym rozrachunku oraz niezrealizowanych zamówieniach zostaną przeniesieni.",
        });
        // Articles are limited to those that appear on documents from this date; its tooltip says
        // articles on older open orders still move.
        parameterDefinitions.Add(new ParameterDefinition
        {
            ParameterId = "$ArticlesTransactionsFromDate",
            LabelText = "Przenoś artykuły, które wystąpiły na dokumentach od daty: ",
            ParameterInputType = ParameterInputType.Date,
            ToolTipTitle = "Data rozpoczęcia importu artykułów",
            ToolTipText = "Wybierz datę, od której artykuły pojawiające się na dokumentach będą brane pod uwagę podczas importu. Towary występujące na niezrealizowanych zamówieniach starszych niż wybrana data zostną przeniesione.",
        });
    }
    /// <summary>
    /// The connection type is not overridden here, so it comes from MsSqlImportPluginBase.
    /// </summary>
    public override string Name => "Symfonia Handel";

    /// <summary>
    /// The source is queried right away through context.ConnectionConfig and context.Parameters;
    /// the commands that are returned are only built here, not run.
    /// </summary>
    public override List<ExportQueryCommand> BuildPostExportCleanupQueries(PluginExecutionContext context)
    {
        // Stays 0 when the lookup returns no row, and the SQLite query then searches for ID_FIRMY
        // = 0.
        var firma = 0;
        var cleanupQueries = new List<ExportQueryCommand>();
        
        // The current company, as every definition reads it. If there are no rows the loop body
        // never runs, so firma stays 0 and the exception below is never thrown.
        var selectFirmaSQL = @$"SELECT TOP 1 ID AS ID_FIRMY FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000'";
        // The explicit cast throws InvalidCastException if the context holds a different kind of
        // connection config; the using block disposes the reader once the loop ends.
        using (var firmReader = Shared.Connections.MsSql.MsSqlConnectionService
                   .ExecuteQuery((Shared.Connections.MsSql.MsSqlConnectionConfig)context.ConnectionConfig, selectFirmaSQL, context.Parameters))
        {
            // Pobranie danych firmy
            while (firmReader.Read())
            {
                if (firmReader.HasRows)
                {
                    // Convert.ToInt32 throws if the column is DBNull.
                    firma = Convert.ToInt32(firmReader["ID_FIRMY"]);
                }
                else
                {
                    throw new Exception("Brak id firmy do finalizacji eksportu");
                }
            }
        }
        
        // The SQLite query runs first because the three updates that follow read its first row
        // through "[0]['ID_FIRMY']"; if this command is reordered or removed, the updates lose
        // their @0 value.
        cleanupQueries.Add(new ExportQueryCommand(
                ExportQuerySource.SQLite,
                "SELECT idExport AS ID_FIRMY FROM FIRMA "
                + @$"WHERE ID_FIRMY = {firma}; ",
                null
            ));
        
        // @0 is the idExport found for firma, not firma itself. For example, with firma 3 the
        // SQLite text ends in "WHERE ID_FIRMY = 3; " and @0 becomes that row's idExport. Articles
        // are matched to the company through their warehouse, hence the join, and both POLE9 and
        // POLE10 are emptied.
        cleanupQueries.Add(new ExportQueryCommand(
            ExportQuerySource.MsSQL,
            "UPDATE ARTYKUL "
            + "SET ARTYKUL.POLE10 = '', ARTYKUL.POLE9 = '' "
            + "FROM ARTYKUL "
            + "JOIN MAGAZYN ON ARTYKUL.ID_MAGAZYNU = MAGAZYN.ID_MAGAZYNU "
            + "WHERE MAGAZYN.ID_FIRMY = @0;",
            "[0]['ID_FIRMY']"
        ));

        // Uses the same @0; contractors carry ID_FIRMY themselves, so no join is needed, and only
        // POLE10 is emptied.
        cleanupQueries.Add(new ExportQueryCommand(
            ExportQuerySource.MsSQL,
            "UPDATE KONTRAHENT "
            + "SET KONTRAHENT.POLE10 = '' "
            + "FROM KONTRAHENT "
            + "WHERE KONTRAHENT.ID_FIRMY = @0;",
            "[0]['ID_FIRMY']"
        ));
        
        // Empties the POLE10 that Zamowienie fills with the source order code when
        // $TransferOrdersDocumentsNumbering is on.
        cleanupQueries.Add(new ExportQueryCommand(
            ExportQuerySource.MsSQL,
            "UPDATE ZAMOWIENIE "
            + "SET ZAMOWIENIE.POLE10 = '' "
            + "FROM ZAMOWIENIE "
            + "WHERE ZAMOWIENIE.ID_FIRMY = @0;",
            "[0]['ID_FIRMY']"
        ));
        // Four commands in order: one SQLite lookup, then three MS SQL updates.
        return cleanupQueries;
    }
}
