/*
 * Extends the table definition with a file table's FileColumnType list, the same kind of list
 * CreateSampleCsv turns into header text.
 */
using CSharpFunctionalExtensions;
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using System.Collections.Generic;

namespace Shared.PluginCore.TableDefinition
{
    /// <summary>
    /// Interfejs reprezentujący definicję pliku wejściowego.
    /// </summary>
    public interface IFileTableDefinition : ITableDefinition
    {
        List<FileColumnType> Columns { get; }
    }
}
