namespace Shared.PluginCore;

/// <summary>
/// Reprezentuje definicję kolumny CSV, określając nazwę kolumny w pliku CSV i odpowiadającą jej kolumnę docelową.
/// </summary>

public class CsvColumnType : FileColumnType
{ 
    /// <summary>
    /// Inicjalizuje nową instancję <see cref="CsvColumnType"/> z nazwami kolumn źródłowej i docelowej.
    /// </summary>
    /// <param name="column">Nazwa kolumny w pliku CSV.</param>
    public CsvColumnType(string column, string description = null!) : base(column, column, description)
    {
    } 
}
