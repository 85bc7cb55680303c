/*
 * Declares the DBF import plugin. Its constructor hands the base class a fixed list of twelve
 * table definitions. The overrides give the display name, a DBF file connection type, an empty
 * parameter list and no cleanup queries.
 */
using Shared.Connections;
using Shared.DataStructures.ExportQuery;
using Shared.Parameters;
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;
using Shared.Enums;
using SmallBusinessCyvatixImportPlugin.Definitions.Kontrahent;
using SmallBusinessCyvatixImportPlugin.Definitions.Kontrahent.Firma;
using SmallBusinessCyvatixImportPlugin.Definitions.Magazyn;
using SmallBusinessCyvatixImportPlugin.Definitions.Magazyn.Artykul;
using SmallBusinessCyvatixImportPlugin.Definitions.Magazyn.Cena;

namespace SmallBusinessCyvatixImportPlugin
{
    public class PluginMain : FileImportPluginBase
    {
        /// <summary>
        /// Both CenaKategorii and Artykul read the warehouseCount that Magazyn writes into the
        /// shared import context, and Magazyn is listed before both of them.
        /// </summary>
        public PluginMain()
            : base(new List<IFileTableDefinition>
            {
                new Firma(),
                new KasyFirmy(),
                new Kontrahent(),
                new Kontakt(),
                new RachunekKontrahenta(),
                new Magazyn(),
                new Cena(),
                new CenaKategorii(),
                new Artykul(),
                new ArtykulOpis(),
                new Jednostka(),
                new CenaArtykulu()
            })
        {
        }

        public override string Name => "Small Business Cyvatix";

        public override ConnectionType ConnectionType => ConnectionType.FileDbf;

        public override IList<ParameterDefinition> BuildParameterDefinitions(IConnectionConfig connectionConfig)
        {
            return new List<ParameterDefinition>();
        }

        public override List<ExportQueryCommand> BuildPostExportCleanupQueries(PluginExecutionContext context)
        {
            return new List<ExportQueryCommand>();
        }
    }
}
