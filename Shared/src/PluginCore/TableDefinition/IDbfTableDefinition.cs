using Shared.PluginCore.Helpers;

namespace Shared.PluginCore.TableDefinition;

/// <summary>
/// Interfejs definiujący definicję tabeli dla plików DBF, zawierający nazwę pliku i kolumny.
/// </summary>
public interface IDbfTableDefinition : IFileTableDefinition, ITableDefinition
{
    /// <summary>
    /// Zwraca nazwę plik bazowego
    /// </summary>
    string NameFile { get; }

    /// <summary>
    /// Zwraca czy tabela jest obługiwana wielu plików, czy musi być połączona z innym plikiem
    /// </summary>
    bool IsMultiFile { get; }

    /// <summary>
    /// Umożliwia modyfikację wierszy DBF przed zbudowaniem rekordów do importu.
    /// Domyślna implementacja pozostawia wiersze bez zmian.
    /// </summary>
    /// <param name="rows">Odczytane wiersze</param>
    /// <param name="columnIndex">Mapa: nazwa kolumny źródłowej -> indeks</param>
    /// <param name="columnDefinitions">Definicja kolumn z mapowaniem source/target</param>
    /// <param name="importContext">Wspólny kontekst importu</param>
    /// <returns>Przetworzone wiersze do importu</returns>
    List<object[]> ProcessRows(List<object[]> rows, Dictionary<string, int> columnIndex, List<FileColumnType> columnDefinitions, Dictionary<string, object> importContext)
    {
        // Default interface method: definitions that don't override it import rows unchanged, one
        // record per DBF row.
        return rows;
    }
}
