using Shared.DataStructures;

namespace Shared.PluginCore;

/// <summary>
/// Reprezentuje definicję kolumn w pliku CSV lub tabeli docelowej - określoną tabele plik plugina,
/// zawiera informacje o nazwie kolumny w pliku źródłowym (CSV) i docelowej tabeli,
/// a także opis kolumny.
/// </summary>
public class FileColumnType
{
    /// <summary>
    /// Nazwa kolumny w pliku plugina.
    /// </summary> 
    public string ColumnSource { get; set; }

    /// <summary>
    /// Nazwa kolumny docelowej odwołującej się do kolumny w tabeli enova365 w bazie.
    /// </summary>
    public string ColumnTarget { get; set; }

    /// <summary>
    /// Never null after construction: the constructor turns a missing description into an empty
    /// string.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Typ kolumny w tabeli
    /// </summary>
    public ColumnType TypeInfo { get; set; } = null!;

    /// <summary>
    /// Inicjalizuje nową instancję kolumny z nazwami kolumn źródłowej i docelowej oraz opisem.
    /// </summary>
    /// <param name="columnSource">Nazwa kolumny w pliku CSV.</param>
    /// <param name="columnTarget">Nazwa kolumny docelowej w tabeli.</param>
    /// <param name="description">Opis kolumny.</param>
    public FileColumnType(string columnSource, string columnTarget, string description = null!)
    {
        // TypeInfo is not set here; it stays null until the plugin base fills it from the target
        // table structure, so reading it earlier throws.
        ColumnSource = columnSource;
        ColumnTarget = columnTarget;
        Description = description ?? string.Empty;
    }
}
