using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;
using System.Collections.Generic;

namespace Shared.PluginCore
{
    /// <summary>
    /// Interfejs plugin-u, określający metody dostarczane przez wtyczkę importu danych.
    /// </summary>
    public interface IFilePlugin : IPlugin
    {
        /// <summary>
        /// Metoda zwraca listę definicji tabel dostępnych w wtyczce.
        /// </summary>
        /// <returns>Lista definicji tabel.</returns>
        List<IFileTableDefinition> GetDefinitions();

        /// <summary>
        /// Zwraca listę kolumn danej tabeli w wtyczce.
        /// </summary>
        /// <param name="tableName">Nazwa tabeli.</param>
        /// <returns>Lista kolumn wtyczki.</returns>
        List<FileColumnType> GetColumns(string tableName);

        /// <summary>
        /// Przekazuje do wtyczki dane tabel.
        /// </summary>
        /// <param name="tables">Lista danych tabel.</param>
        void SetTables(List<TableData> tables);
    }
}
