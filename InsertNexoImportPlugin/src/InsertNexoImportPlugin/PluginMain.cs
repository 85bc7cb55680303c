/*
 * Registers seven table definitions with the import base class, contractor definitions first, and
 * builds the user options whose values feed those definitions' SQL. BuildParameterDefinitions runs
 * the two Add helpers in a fixed order on one new list. Each ParameterId is written with the
 * leading $ that the SQL placeholders carry, so the two must be spelled identically. The boolean
 * options default to "0", and the date options have no default.
 */
using InsertNexoImportPlugin.Definitions.Kontrahent;
using InsertNexoImportPlugin.Definitions.Magazyn.Artykul;
using Shared.Connections;
using Shared.Parameters;
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace InsertNexoImportPlugin
{
    /// <summary>
    /// Import plugin that reads the source SQL Server database through the table definitions passed
    /// to the base class. Tables it has no definition for are left out of the migration.
    /// </summary>
    public class PluginMain : MsSqlImportPluginBase
    {
        /// <summary>
        /// Contractor tables come ahead of the article tables, in the order of the Insert GT list.
        /// </summary>
        public PluginMain() : base(new List<ISqlTableDefinition>
        {
            new AdresyKontrahenta(),
            new GrupaKontrahenta(),
            new ArtykulBlob(),
            new CenaArtykulu(),
            new Jednostka(),
            new KodKreskowy(),
            new ArtykulOpis(),
        }) { }

        public override string Name => "Insert Nexo";

        /// <summary>
        /// Offers only the parameters the definitions read: boolean options first, date cut-offs
        /// after them.
        /// </summary>
        public override IList<ParameterDefinition> BuildParameterDefinitions(IConnectionConfig connectionConfig)
        {
            // Each call builds a new list holding five entries: three booleans followed by two
            // dates.
            var parameterDefinitions = new List<ParameterDefinition>();
            AddBooleanParameters(parameterDefinitions);
            AddDateParametersControl(parameterDefinitions);
            return parameterDefinitions;
        }

        private void AddBooleanParameters(List<ParameterDefinition> parameterDefinitions)
        {
            // AdresyKontrahenta compares this value in lower case against 'true'. The default "0"
            // therefore leaves inactive contractors in the import until the option is ticked.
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
            // When this is on, a contractor whose NIPSformatowany is NULL or empty is dropped by
            // the date and no-date branches of the address query. The open-settlement and
            // open-order branches do not check it.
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
            // Defaults to "0", like the other flags, so nothing is skipped unless the user turns
            // it on.
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$SkipInactiveArticles",
                LabelText = "Pomiń nieaktywne artykuły: ",
                ParameterInputType = ParameterInputType.Boolean,
                DefaultValue = "0",
                ToolTipTitle = "Pomijanie nieaktywnych artykułów",
                ToolTipText =
                    "Zaznacz, aby nie importować artykułów, które są oznaczone jako nieaktywne. Towary, które widnieją na niezrealizowanych zamówieniach zostaną przeniesione"
            });
        }

        private void AddDateParametersControl(List<ParameterDefinition> parameterDefinitions)
        {
            // The id, including its "Froml" spelling, must match the placeholder in
            // AdresyKontrahenta. If only one side is renamed, the literal placeholder text stays
            // in the SQL. TRY_CAST then yields NULL, ISNULL gives 1900-01-01, and the year-1900
            // branch runs as if no date filter were set. Leaving the field empty ends the same
            // way.
            parameterDefinitions.Add(new ParameterDefinition
            {
                ParameterId = "$CustomersTransactionsFromlDate",
                LabelText = "Przenoś kontrahentów posiadających transakcje od daty: ",
                ParameterInputType = ParameterInputType.Date,
                ToolTipTitle = "Data rozpoczęcia importu kontrahentów",
                ToolTipText =
                    "Wybierz datę, od której kontrahenci posiadający transakcje będą brani pod uwagę podczas importu. Kontrahenci, którzy występują na nierozliczonym rozrachunku oraz niezrealizowanych zamówieniach zostaną przeniesieni."
            });
            // Like the contractor date, this has no DefaultValue, so an unset field reaches the
            // SQL as empty text.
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
    }
}
