using CSharpFunctionalExtensions;
using Shared.Connections;
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using Shared.Parameters;
using Shared.PluginCore.TableDefinition;
using Shared.Services.Logging;
using Shared.Services.Validators;
using System.Collections.Generic;

namespace Shared.PluginCore
{
    /// <summary>
    /// Interferjs pluginu, określający metody dostarczane przez wtyczkę.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Nazwa pluginu.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Definiuje typ połączenia pluginu.
        /// </summary>
        ConnectionType ConnectionType { get; }

        /// <summary>
        /// Inicjalizuje plugin i przekazuje obiekt usługi logowania.
        /// </summary>
        /// <param name="logService">Obiekt usługi logowania.</param>
        void Initialize(ILogService logService);


        /// <summary>
        /// Wykonuje proces importu danych przekazany przez definicję tabeli.
        /// </summary>
        /// <param name="context">
        ///     Kontekst wykonania pluginu, zawierający parametry oraz połączenie.
        /// </param>
        /// <returns>Obiekt zawierający wygenerowane dane.</returns>
        TableData Execute(PluginExecutionContext context);

        /// <summary>
        /// Sprawdza czy istnieją potrzebne tabele/pliki w danym połączeniu.
        /// </summary>
        /// <param name="tableName">Nazwa tabeli.</param>
        /// <returns>Zwraca true jeżeli tabela/plik istnieje.</returns>
        public bool CheckExistTable(string tableName);

        /// <summary>
        /// Zwraca listę definicji parametrów wymaganych przez plugin.
        /// </summary>
        /// <param name="connectionConfig">Konfiguracja połączenia (np. ścieżka, dane logowania).</param>
        /// <returns>Lista definicji parametrów.</returns>
        public IList<ParameterDefinition> BuildParameterDefinitions(IConnectionConfig connectionConfig);

        /// <summary>
        /// Queries run after export to clean up; each carries its own ExportQuerySource, so cleanup
        /// may target SQLite or SQL Server.
        /// </summary>
        public List<ExportQueryCommand> BuildPostExportCleanupQueries(PluginExecutionContext context);
    }
}
