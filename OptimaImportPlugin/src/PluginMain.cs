/*
 * Sets up the import plugin for COMARCH ERP OPTIMA on top of MsSqlImportPluginBase: it hands the
 * base class a fixed list of table definitions, builds the parameter form shown before an import,
 * and builds the commands run after export. The form is built from four helpers that append text,
 * combo, boolean and date parameters to one shared list. Only the combo helper reads live data,
 * querying attribute definitions in the source database. The cleanup path runs in a fixed order:
 * read a company id from the configuration database, look up its staging row in SQLite, then run
 * target-database updates that bind to that row's first result.
 */
using OptimaImportPlugin.Definitions.Dokument.Zamowienie;
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Shared.Connections.MsSql;
using Shared.Connections;
using Shared.DataStructures.ExportQuery;
using Shared.Parameters;
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;
using OptimaImportPlugin.Definitions.Magazyn.Artykul;
using OptimaImportPlugin.Definitions.Kontrahent;
using OptimaImportPlugin.Definitions.Kontrahent.Bank;
using OptimaImportPlugin.Definitions.Magazyn.Kategoria;
using OptimaImportPlugin.Definitions.Magazyn.Cena;
using OptimaImportPlugin.Definitions.Magazyn;
using OptimaImportPlugin.Definitions.Kontrahent.Urzedy;
using OptimaImportPlugin.Definitions.Kontrahent.Cennik;
using OptimaImportPlugin.Definitions.Kontrahent.Firma;
using OptimaImportPlugin.Definitions.Rozrachunek;
using OptimaImportPlugin.Definitions.Stan;
using OptimaImportPlugin.Definitions.Kontrahent.Firma.Pracownik;

namespace OptimaImportPlugin
{
    /// <summary>
    /// Everything beyond the name, the table list and these two builders comes from
    /// MsSqlImportPluginBase.
    /// </summary>
    public class PluginMain : MsSqlImportPluginBase
    {
        public override string Name => "COMARCH ERP OPTIMA";

        /// <summary>
        /// Every table definition the plugin handles is passed to the base constructor in this one
        /// list. To include a table in the import, add an instance here.
        /// </summary>
        public PluginMain()
            : base(new List<ISqlTableDefinition>
            {
                new Firma(),
                new InterFirmaPozycja(),
                new DefinicjaNumeracji(),
                new AdresyFirmy(),
                new FormaPlatnosci(),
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
                new Kontrahent(),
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
                new Rozrachunek(),
                new ArtykulOpis(),
                new KasyFirmy(),
                new RemArtykul(),
                new Zamowienie(),
                new PozycjaZamowienia()
            })
        {
        }

        /// <summary>
        /// Returns the parameters in the order the four helpers append them: one text field, two
        /// combo boxes, nine check boxes, then two date pickers.
        /// </summary>
        public override IList<ParameterDefinition> BuildParameterDefinitions(IConnectionConfig connectionConfig)
        {
            // The hard cast throws InvalidCastException for a config of any other type. The combo
            // helper needs the MS SQL config to query attribute definitions before the form can be
            // shown.
            var msSqlConnectionConfig = (MsSqlConnectionConfig)connectionConfig;
            var parameterDefinitions = new List<ParameterDefinition>();

            AddTextParameter(parameterDefinitions);
            AddComboParameters(parameterDefinitions, msSqlConnectionConfig);
            AddBooleanParameters(parameterDefinitions);
            AddDateParametersControl(parameterDefinitions);
            return parameterDefinitions;
        }

        /// <summary>
        /// The id "$ConfigurationDatabaseName" appears as the same token in the company-id query of
        /// BuildPostExportCleanupQueries, which is run with context.Parameters. Renaming the id
        /// here means changing that query too.
        /// </summary>
        private void AddTextParameter(List<ParameterDefinition> parameterDefinitions)
        {
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$ConfigurationDatabaseName",
                LabelText = "Nazwa bazy konfiguracyjnej ERP Optima: ",
                ParameterInputType = ParameterInputType.Text,
                DefaultValue = "CDN_KNF_Konfiguracja",
                ToolTipTitle = "Baza konfiguracyjna ERP Optima",
                ToolTipText = "Wprowadź nazwę bazy konfiguracyjnej ERP Optima. Baza ta jest wykorzystywana do zapytań SQL i może różnić się w zależności od środowiska.",
                Required = true
            });
        }

        /// <summary>
        /// Every flag defaults to "0", so each one stays off until the user checks it. None of them
        /// is marked Required.
        /// </summary>
        private void AddBooleanParameters(List<ParameterDefinition> parameterDefinitions)
        {
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$ApproveInventory",
                LabelText = "Zatwierdź remanent: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Zatwierdzanie remanentu",
                ToolTipText = "Zaznacz, jeśli remanent magazynowy ma być automatycznie zatwierdzany w RALSAVEL podczas importu."
            });
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$SkipInactiveWarehouses",
                LabelText = "Pomiń nieaktywne magazyny: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Pomijanie nieaktywnych magazynów",
                ToolTipText = "Zaznacz, aby podczas importu ignorować magazyny oznaczone jako nieaktywne. Magazyny, na których widnieją niezrealizowane zamówienia zostaną przeniesione"
            });
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$SkipInactiveArticles",
                LabelText = "Pomiń nieaktywne artykuły: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Pomijanie nieaktywnych artykułów",
                ToolTipText = "Zaznacz, aby nie importować artykułów, które są oznaczone jako nieaktywne. Towary, które widnieją na niezrealizowanych zamówieniach zostaną przeniesione"
            });
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$SkipInactiveContractors",
                LabelText = "Pomiń nieaktywnych kontrahentów: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Pomijanie nieaktywnych kontrahentów",
                ToolTipText = "Zaznacz, aby nie importować kontrahentów oznaczonych jako nieaktywni. Kontrahenci, którzy występują na nierozliczonym rozrachunku oraz niezrealizowanych zamówieniach zostaną przeniesieni."
            });
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$SkipContractorsWithoutTaxId",
                LabelText = "Pomiń kontrahentów bez NIP: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Pomijanie kontrahentów bez NIP",
                ToolTipText = "Zaznacz, aby nie importować kontrahentów, którzy nie posiadają numeru NIP. Kontrahenci, którzy występują na nierozliczonym rozrachunku oraz niezrealizowanych zamówieniach  zostaną przeniesieni."
            });
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$SkipOrdersWithUndefinedContractor",
                LabelText = "Pomiń zamówienia dla kontrahenta: '!NIEOKREŚLONY!': ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Pomijanie zamówień bez przypisanego kontrahenta",
                ToolTipText = "Po włączeniu tej opcji zamówienia wystawione na kontrahenta „!NIEOKREŚLONY!” nie będą przeniesione do Ralsavel"
            });
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$TransferTradeDocumentsNumbering",
                LabelText = "Przenieś numerację dokumentów handlowych: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Przenoszenie numeracji dokumentów handlowych",
                ToolTipText = "Zaznacz, aby podczas importu przenieść numerację dokumentów handlowych (np. faktur, paragonów, korekty faktur, korekty paragonów). W przeciwnym wypadku dokumenty otrzymają nową numerację w systemie Ralsavel."
            });
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$TransferWarehouseDocumentsNumbering",
                LabelText = "Przenieś numerację dokumentów magazynowych: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Przenoszenie numeracji dokumentów magazynowych",
                ToolTipText = "Zaznacz, aby podczas importu przenieść numerację dokumentów magazynowych (np. PZ, WZ, RW, PW). W przeciwnym wypadku dokumenty otrzymają nową numerację w systemie Ralsavel."
            });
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

        /// <summary>
        /// Neither date has a DefaultValue or Required, so both may be left empty. Other code must
        /// refer to these ids exactly as spelled here.
        /// </summary>
        private void AddDateParametersControl(List<ParameterDefinition> parameterDefinitions)
        {
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$CustomersTransactionsFromlDate",
                LabelText = "Przenoś kontrahentów posiadających transakcje od daty: ",
                ParameterInputType = ParameterInputType.Date,
                ToolTipTitle = "Data rozpoczęcia importu kontrahentów",
                ToolTipText = "Wybierz datę, od której kontrahenci posiadający transakcje będą brani pod uwagę podczas importu. Kontrahenci, którzy występują na nierozliczonym rozrachunku oraz niezrealizowanych zamówieniach zostaną przeniesieni."
            });
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$ArticlesTransactionsFromDate",
                LabelText = "Przenoś artykuły, które wystąpiły na dokumentach od daty: ",
                ParameterInputType = ParameterInputType.Date,
                ToolTipTitle = "Data rozpoczęcia importu artykułów",
                ToolTipText = "Wybierz datę, od której artykuły pojawiające się na dokumentach będą brane pod uwagę podczas importu. Towary występujące na niezrealizowanych zamówieniach starszych niż wybrana data zostną przeniesione."
            });            
        }

        /// <summary>
        /// Builds the two attribute pickers from the source database's attribute definitions. Only
        /// attributes with DeA_CzyPrzenosicNaDostawy = 1 and DeA_Nieaktywny = 0 are offered. Those
        /// with DeA_Format = 4 go to the expiry-date list, and all other formats go to the
        /// serial-number list, so an attribute appears in at most one picker.
        /// </summary>
        private void AddComboParameters(List<ParameterDefinition> parameterDefinitions, MsSqlConnectionConfig msSqlConnectionConfig)
        {
            var AtrybutyDat = new List<KeyValuePair<string, string>>();
            var AtrybutyTekstowe = new List<KeyValuePair<string, string>>();
            // The first SELECT adds a fixed row (Id 0, 'Brak') to the result through UNION ALL.
            // This row gives the DefaultValue "0" set below an item to match even when no
            // attribute qualifies. A label is built as "[" + code + "] " + name; code ABC with
            // name X gives "[ABC] X".
            string query = @"SELECT 0 AS [Id], 'Brak' AS [Nazwa]
                                 UNION ALL
                                 SELECT DeA_DeAId AS [Id], CONCAT('[',DeA_Kod, '] ', DeA_Nazwa) AS [Nazwa] 
                                 FROM CDN.DefAtrybuty
                                 WHERE DeA_CzyPrzenosicNaDostawy = 1 
                                   AND DeA_Nieaktywny = 0
                                   AND DeA_Format = 4";

            // This query repeats the first one except for the format test, so a change to the
            // shared filters has to be made in both.
            string query2 = @"SELECT 0 AS [Id], 'Brak' AS [Nazwa]
                                 UNION ALL
                                 SELECT DeA_DeAId AS [Id], CONCAT('[',DeA_Kod, '] ', DeA_Nazwa) AS [Nazwa] 
                                 FROM CDN.DefAtrybuty
                                 WHERE DeA_CzyPrzenosicNaDostawy = 1 
                                   AND DeA_Nieaktywny = 0
                                   AND DeA_Format <> 4";



            // Both queries run with null parameters because they contain no placeholders. Each
            // reader is disposed by its using block before the next query starts.
            using (var reader = MsSqlConnectionService.ExecuteQuery(msSqlConnectionConfig, query, null))
            {
                while (reader.Read())
                {
                    // Ids are turned into strings, so the numeric 0 of the fixed row becomes the
                    // key "0", which is compared with DefaultValue.
                    var key = reader["Id"].ToString();
                    var label = reader["Nazwa"].ToString();
                    AtrybutyDat.Add(new KeyValuePair<string, string>(key, label));
                }
            }
            using (var reader = MsSqlConnectionService.ExecuteQuery(msSqlConnectionConfig, query2, null))
            {
                while (reader.Read())
                {
                    var key = reader["Id"].ToString();
                    var label = reader["Nazwa"].ToString();
                    AtrybutyTekstowe.Add(new KeyValuePair<string, string>(key, label));
                }
            }

            // The default "0" selects the fixed 'Brak' row, which leaves the expiry-date attribute
            // unset until the user picks one.
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$IDAttributeExpiryDate",
                LabelText = "Wybierz atrybut daty ważności: ",
                ParameterInputType = ParameterInputType.ComboBox,
                Items = AtrybutyDat,
                DefaultValue = "0",
                ToolTipTitle = "Atrybut daty ważności",
                ToolTipText = "Wybierz atrybut, który będzie używany jako data ważności artykułu w dokumentach magazynowych."
            });
            // The serial-number picker gets the same default, pointing at the 'Brak' row of the
            // second list.
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$IDAttributeSerialNumber",
                LabelText = "Wybierz atrybut numer serii: ",
                ParameterInputType = ParameterInputType.ComboBox,
                Items = AtrybutyTekstowe,
                DefaultValue = "0",
                ToolTipTitle = "Atrybut numeru serii",
                ToolTipText = "Wybierz atrybut, który będzie używany jako numer seryjny artykułu."
            });
        }


        /// <summary>
        /// Builds the statements run after export. One company id is read from the configuration
        /// database, the matching Ralsavel company is resolved, and then temporary marker fields are
        /// reset in the target tables, scoped to that company.
        /// </summary>
        public override List<ExportQueryCommand> BuildPostExportCleanupQueries(PluginExecutionContext context)
        {
            // If the configuration query returns no row, the loop body never runs. firmaID then
            // stays 0, and the SQLite lookup below searches for ID_FIRMY = 0.
            int firmaID = 0;
            var queries = new List<ExportQueryCommand>();
            // TOP 1 keeps the read to at most one row. $ConfigurationDatabaseName is the text
            // parameter from AddTextParameter, and the query is handed to ExecuteQuery together
            // with context.Parameters.
            string query = @"SELECT TOP 1 Baz_BazID AS ID_FIRMY FROM $ConfigurationDatabaseName.CDN.Bazy WHERE Baz_NazwaBazy = '@DatabaseName'";
            using (var reader = MsSqlConnectionService.ExecuteQuery((MsSqlConnectionConfig)context.ConnectionConfig, query, context.Parameters))
            {
                while (reader.Read())
                {
                    if (reader.HasRows)
                    {
                        // Convert.ToInt32 turns the database value into the int that is
                        // interpolated into the SQLite statement below.
                        firmaID = Convert.ToInt32(reader["ID_FIRMY"]);
                    }
                    else { throw new Exception("Brak id firmy do finalizacji eksportu"); }
                }
            }

            // This looks up the staging file's FIRMA row by the configuration database's Baz_BazID.
            // Its idExport becomes result row 0, column ID_FIRMY, which the cleanup statements
            // below, run on the target database, read through the "[0]['ID_FIRMY']" binding. Keep
            // this command first so that path resolves.
            queries.Add(new ExportQueryCommand(
                ExportQuerySource.SQLite,
                @$"SELECT idExport AS ID_FIRMY FROM FIRMA WHERE ID_FIRMY = {firmaID}; "
            ));

            // ARTYKUL is scoped to the company through its warehouse: rows are joined to MAGAZYN
            // on ID_MAGAZYNU and filtered on MAGAZYN.ID_FIRMY. For each matching article, POLE10
            // and POLE9 are set to empty strings. @0 takes the value bound from "[0]['ID_FIRMY']".
            queries.Add(new ExportQueryCommand(
                ExportQuerySource.MsSQL,
                @"UPDATE ARTYKUL SET ARTYKUL.POLE10 = '', ARTYKUL.POLE9 = '' FROM ARTYKUL JOIN MAGAZYN ON ARTYKUL.ID_MAGAZYNU = MAGAZYN.ID_MAGAZYNU WHERE MAGAZYN.ID_FIRMY = @0;",
                "[0]['ID_FIRMY']"
            ));

            // Contractors carry ID_FIRMY themselves, so no join is needed. Only POLE10 is cleared
            // here.
            queries.Add(new ExportQueryCommand(
                ExportQuerySource.MsSQL,
                @"UPDATE KONTRAHENT SET KONTRAHENT.POLE10 = '' FROM KONTRAHENT WHERE KONTRAHENT.ID_FIRMY = @0;",
                "[0]['ID_FIRMY']"
            ));

            // Orders are cleared the same way as contractors, filtered directly on
            // ZAMOWIENIE.ID_FIRMY and resetting only POLE10.
            queries.Add(new ExportQueryCommand(
                ExportQuerySource.MsSQL,
                @"UPDATE ZAMOWIENIE SET ZAMOWIENIE.POLE10 = '' FROM ZAMOWIENIE WHERE ZAMOWIENIE.ID_FIRMY = @0;",
                "[0]['ID_FIRMY']"
            ));

            // The commands are returned in the order they were added, with the SQLite lookup first
            // and the three MS SQL updates after it, each bound to that lookup's first row.
            return queries;
        }




    }




}
