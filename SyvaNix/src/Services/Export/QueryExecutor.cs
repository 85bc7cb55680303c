/*
 * Runs a raw query against MS SQL or SQLite and returns the rows as column-name-to-value
 * dictionaries. Exceptions and SQLite failures become failed Results with a prefixed message.
 */
using CSharpFunctionalExtensions;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;

namespace SyvaNix.Services.Export
{
    public static class QueryExecutor
    {
        public static Result<List<Dictionary<string, object?>>> ExecuteMsSqlQuery(SqlConnection connection, string query)
        {
            var responseCache = new List<Dictionary<string, object?>>();

            try
            {
                // The transaction is committed only after every row has been read; if anything
                // throws, it is disposed uncommitted, which rolls it back.
                using var transaction = connection.BeginTransaction();
                using (var command = connection.CreateCommand())
                {
                    // SqlClient rejects a command on a connection that has an open transaction
                    // unless the command is enlisted in it.
                    command.Transaction = transaction;
                    command.CommandText = query;
                    // Zero means no timeout, so a long query runs until it finishes.
                    command.CommandTimeout = 0;
                    using var reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object?>();
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            var columnName = reader.GetName(i);
                            // Database NULL becomes C# null; a repeated column name keeps the
                            // value of its last column.
                            var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            row[columnName] = value;
                        }
                        responseCache.Add(row);
                    }
                }
                transaction.Commit();
            }
            catch (Exception ex)
            {
                return Result.Failure<List<Dictionary<string, object?>>>("błąd wykonania zapytania MsSql: " + ex.Message);
            }

            return Result.Success(responseCache);
        }

        public static Result<List<Dictionary<string, object?>>> ExecuteSqliteQuery(ExportContext context, string query)
        {
            // Requires the context's SqliteService to be set; on success its rows are passed
            // through unchanged.
            var result = context.SqliteService!.ExecuteQuery(query);
            if (result.IsFailure)
                return Result.Failure<List<Dictionary<string, object?>>>("błąd wykonania zapytania SQLite: " + result.Error);
            return Result.Success(result.Value);
        }
    }
}
