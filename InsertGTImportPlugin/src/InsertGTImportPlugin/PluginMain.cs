/*
 * Configures the import: it hands the base class the table definitions to move, describes the
 * options offered to the user, and builds the commands that run after export.
 * BuildParameterDefinitions appends boolean options first and date options second, through two
 * private helpers that fill one shared list. BuildPostExportCleanupQueries reads the company id
 * from the source database. It then returns a command list in which the SQLite lookup at index 0
 * turns that id into the exported id. The three MS SQL updates after it take that value as @0 and
 * blank POLE10 and POLE9 columns.
 */
using InsertGTImportPlugin.Definitions.Dokument.Zamowienie;
using InsertGTImportPlugin.Definitions.Kontrahent;
using InsertGTImportPlugin.Definitions.Kontrahent.Bank;
using InsertGTImportPlugin.Definitions.Kontrahent.Cennik;
using InsertGTImportPlugin.Definitions.Kontrahent.Firma;
using InsertGTImportPlugin.Definitions.Kontrahent.Firma.Pracownik;
using InsertGTImportPlugin.Definitions.Kontrahent.Urzedy;
using InsertGTImportPlugin.Definitions.Magazyn;
using InsertGTImportPlugin.Definitions.Magazyn.Artykul;
using InsertGTImportPlugin.Definitions.Magazyn.Cena;
using InsertGTImportPlugin.Definitions.Magazyn.Kategoria;
using InsertGTImportPlugin.Definitions.Rozrachunek;
using InsertGTImportPlugin.Definitions.Stan;
using Shared.DataStructures.ExportQuery;
using Shared.Connections.MsSql;
using Shared.Connections;
using Shared.DataStructures;
using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using Shared.Parameters;

namespace InsertGTImportPlugin
{
    public class PluginMain : MsSqlImportPluginBase
    {
        /// <summary>
        /// Each entry is a table definition: a target table name with the query and row mapping
        /// that fill it, as RemArtykul shows for REM_ARTYKUL. A new table is added by adding its
        /// definition to this list.
        /// </summary>
        public PluginMain() : base(new List<ISqlTableDefinition>
        {
            new Firma(),
            new InterFirmaPozycja(),
            new DefinicjaNumeracji(),
            new AdresyFirmy(),
            new KasyFirmy(),
            new RachunekFirmy(),
            new Pracownik(),
            new AdresyPracownika(),
            new RachunekPracownika(),
            new Banki(),
            new Urzedy(),
            new RachunekUrzedu(),
            new AdresyKontrahenta(),
            new MiejsceDostawy(),
            new GrupaKontrahenta(),
            new KlasyfikacjaKontrahenta(),
            new Kontakt(),
            new Definitions.Kontrahent.Kontrahent(),
            new RachunekKontrahenta(),
            new Artykul(),
            new ArtykulBlob(),
            new CenaArtykulu(),
            new Jednostka(),
            new KodKreskowy(),
            new Cena(),
            new CenaKategorii(),
            new KategoriaArtykulu(),
            new KategoriaArtykuluTree(),
            new Magazyn(),
            new CennikIndywidualny(),
            new CennikKontrahenta(),
            new KlasyfikacjaKontrahenta(),
            new Rozrachunek(),
            new ArtykulOpis(),
            new RemArtykul(),
            new Zamowienie(),
            new PozycjaZamowienia(),
        }) { }

        public override string Name => "Insert GT";

        /// <summary>
        /// Builds a fresh list on every call, with the seven boolean options first and the two date
        /// options after them.
        /// </summary>
        public override IList<ParameterDefinition> BuildParameterDefinitions(IConnectionConfig connectionConfig)
        {
            var parameterDefinitions = new List<ParameterDefinition>();
            AddBooleanParameters(parameterDefinitions);
            AddDateParametersControl(parameterDefinitions);
            return parameterDefinitions;
        }

        private void AddBooleanParameters(List<ParameterDefinition> parameterDefinitions)
        {
            // Boolean options use "0" as their default, so each starts unchecked. The labels and
            // tooltips are the Polish texts shown to the user.
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$ApproveInventory",
                LabelText = "Zatwierdź remanent: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Zatwierdzanie remanentu",
                ToolTipText =
                    "Zaznacz, jeśli remanent magazynowy ma być automatycznie zatwierdzany w RALSAVEL podczas importu."
            });

            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$SkipInactiveContractors",
                LabelText = "Pomiń nieaktywnych kontrahentów: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Pomijanie nieaktywnych kontrahentów",
                ToolTipText =
                    "Zaznacz, aby nie importować kontrahentów oznaczonych jako nieaktywni. Kontrahenci, którzy występują na nierozliczonym rozrachunku oraz niezrealizowanych zamówieniach zostaną przeniesieni."
            });

            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$SkipContractorsWithoutTaxId",
                LabelText = "Pomiń kontrahentów bez NIP: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Pomijanie kontrahentów bez NIP",
                ToolTipText =
                    "Zaznacz, aby nie importować kontrahentów, którzy nie posiadają numeru NIP. Kontrahenci, którzy występują na nierozliczonym rozrachunku oraz niezrealizowanych zamówieniach  zostaną przeniesieni."
            });

            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$SkipOrdersWithUndefinedContractor",
                LabelText = "Pomiń zamówienia dla kontrahenta JEDNORAZOWEGO: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Pomijanie zamówień bez przypisanego kontrahenta",
                ToolTipText =
                    "Po włączeniu tej opcji zamówienia wystawione na kontrahenta JEDNORAZOWEGO nie będą przeniesione do Ralsavel"
            });

            // The three numbering options are separate flags for trade, warehouse and order
            // documents. Per their tooltips, any left at "0" means those documents get new numbers
            // in the target.
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$TransferTradeDocumentsNumbering",
                LabelText = "Przenieś numerację dokumentów handlowych: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Przenoszenie numeracji dokumentów handlowych",
                ToolTipText =
                    "Zaznacz, aby podczas importu przenieść numerację dokumentów handlowych (np. faktur, paragonów, korekty faktur, korekty paragonów). W przeciwnym wypadku dokumenty otrzymają nową numerację w systemie Ralsavel."
            });

            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$TransferWarehouseDocumentsNumbering",
                LabelText = "Przenieś numerację dokumentów magazynowych: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Przenoszenie numeracji dokumentów magazynowych",
                ToolTipText =
                    "Zaznacz, aby podczas importu przenieść numerację dokumentów magazynowych (np. PZ, WZ, RW, PW). W przeciwnym wypadku dokumenty otrzymają nową numerację w systemie Ralsavel."
            });

            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$TransferOrdersDocumentsNumbering",
                LabelText = "Przenieś numerację zamówień: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Przenoszenie numeracji zamówień",
                ToolTipText =
                    "Zaznacz, aby podczas importu przenieść numerację zamówień (np. zamówień od klientów i do dostawców). W przeciwnym wypadku zamówienia otrzymają nową numerację w systemie Ralsavel."
            });
        }

        private void AddDateParametersControl(List<ParameterDefinition> parameterDefinitions)
        {
            // Unlike the booleans, the date options set no DefaultValue. This id is spelled
            // $CustomersTransactionsFromlDate and has to be matched exactly as written wherever it
            // is read.
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$CustomersTransactionsFromlDate",
                LabelText = "Przenoś kontrahentów posiadających transakcje od daty: ",
                ParameterInputType = ParameterInputType.Date,
                ToolTipTitle = "Data rozpoczęcia importu kontrahentów",
                ToolTipText =
                    "Wybierz datę, od której kontrahenci posiadający transakcje będą brani pod uwagę podczas importu. Kontrahenci, którzy występują na nierozliczonym rozrachunku oraz niezrealizowanych zamówieniach zostaną przeniesieni."
            });

            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$ArticlesTransactionsFromDate",
                LabelText = "Przenoś artykuły, które wystąpiły na dokumentach od daty: ",
                ParameterInputType = ParameterInputType.Date,
                ToolTipTitle = "Data rozpoczęcia importu artykułów",
                ToolTipText =
                    "Wybierz datę, od której artykuły pojawiające się na dokumentach będą brane pod uwagę podczas importu. Towary występujące na niezrealizowanych zamówieniach starszych niż wybrana data zostną przeniesione."
            });
        }

        /// <summary>
        /// The company id is known now, but the exported id it maps to exists only once command 0
        /// runs. For that reason the MS SQL updates receive it through the "[0]['ID_FIRMY']"
        /// binding path rather than as text.
        /// </summary>
        public override List<ExportQueryCommand> BuildPostExportCleanupQueries(PluginExecutionContext context)
        {
            int id_firmy = 0;
            var commands = new List<ExportQueryCommand>();

            // TOP 1 without ORDER BY takes whichever pd__Podmiot row the server returns first, so
            // the result is only fixed when the table holds a single row.
            string selectFirmaIdQuery = "SELECT TOP 1 pd_Id AS ID_FIRMY FROM dbo.pd__Podmiot";

            // The cast requires context.Parameters to be a Dictionary<string, object> at run time;
            // otherwise it throws InvalidCastException before the query runs.
            using (var reader = MsSqlConnectionService.ExecuteQuery((MsSqlConnectionConfig)context.ConnectionConfig,
                       selectFirmaIdQuery, (Dictionary<string, object>)context.Parameters))
            {
                while (reader.Read())
                {
                    if (!reader.HasRows)
                    {
                        throw new Exception(
                            "Brak id firmy do finalizacji eksportu");
                    }

                    // If the query returns no row, the loop body never runs and id_firmy stays 0,
                    // and that 0 goes into the SQLite lookup below.
                    id_firmy = Convert.ToInt32(reader["ID_FIRMY"]);
                }
            }

            // This first command reads the staging file and yields the ID_FIRMY that the
            // later commands bind as @0 through the "[0]['ID_FIRMY']" path. It has to stay at
            // index 0.
            commands.Add(new ExportQueryCommand
            (
                ExportQuerySource.SQLite,
                $"SELECT idExport AS ID_FIRMY FROM FIRMA WHERE ID_FIRMY = {id_firmy}; "
            ));

            // ARTYKUL rows are tied to the company through the joined MAGAZYN row, so only
            // articles in that company's warehouses have POLE10 and POLE9 cleared.
            commands.Add(new ExportQueryCommand
            (
                ExportQuerySource.MsSQL,
                "UPDATE ARTYKUL SET ARTYKUL.POLE10 = '', ARTYKUL.POLE9 = '' FROM ARTYKUL JOIN MAGAZYN ON ARTYKUL.ID_MAGAZYNU = MAGAZYN.ID_MAGAZYNU WHERE MAGAZYN.ID_FIRMY = @0;",
                "[0]['ID_FIRMY']")
            );

            // This uses the same @0 binding as the article update, but clears only POLE10, on the
            // company's contractors.
            commands.Add(new ExportQueryCommand
            (
                ExportQuerySource.MsSQL,
                "UPDATE KONTRAHENT SET KONTRAHENT.POLE10 = '' FROM KONTRAHENT WHERE KONTRAHENT.ID_FIRMY = @0;",
                "[0]['ID_FIRMY']")
            );

            // This clears POLE10 on the company's orders, again bound to the exported id from
            // command 0.
            commands.Add(new ExportQueryCommand
            (
                ExportQuerySource.MsSQL,
                "UPDATE ZAMOWIENIE SET ZAMOWIENIE.POLE10 = '' FROM ZAMOWIENIE WHERE ZAMOWIENIE.ID_FIRMY = @0;",
                "[0]['ID_FIRMY']")
            );

            return commands;
        }
    }
}
