using Shared.Connections;
using Shared.DataStructures;
using Shared.Enums;

namespace Shared.PluginCore
{
    /// <summary>
    /// Kontekst przekazywany do pluginów importu. Zawiera informacje o połączeniu, tabeli docelowej oraz parametrach.
    /// </summary>
    /// <remarks>
    /// Zawiera informacje o połączeniu, tabeli docelowej oraz parametrach, które są używane podczas importu danych.
    /// </remarks>
    public class PluginExecutionContext
    {
        /// <summary>
        /// Zwraca wykorzystywany plugin
        /// </summary>
        public IPlugin? Plugin { get; set; }

        /// <summary>
        /// Zwraca typ połączenia używany do importu danych.
        /// </summary>
        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// Zwraca konfigurację połączenia używaną do importu danych.
        /// </summary>
        public IConnectionConfig? ConnectionConfig { get; set; }

        /// <summary>
        /// Zwraca tabelę docelową, do której dane będą importowane.
        /// </summary>
        public TableData TargetTable { get; set; } = null!;

        /// <summary>
        /// Zwraca parametry używane do importu danych. Klucze to nazwy parametrów, a wartości to ich wartości.
        /// </summary>
        public Dictionary<string, object?> Parameters { get; set; } = null!;
    }
}
