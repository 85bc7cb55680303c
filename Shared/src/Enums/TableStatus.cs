namespace Shared.Enums
{
    /// <summary>
    /// Statuses roughly follow the table lifecycle: loading, then verification, then export
    /// results; Unknown covers unexpected states.
    /// </summary>
    public enum TableStatus
    {
        Empty,                      // Brak wczytanych danych
        Loaded,                     // Wczytano dane
        Unavailable,                // Niedostępne
        Disabled,                   // Wyłączone przez użytkownika
        Verified,                   // Tabela zweryfikowana, dane poprawne
        WithWarnings,               // Tabela zweryfikowana, wykryto ostrzeżenia
        Error,                      // Błędna struktura danych
        PrerequisitesWithErrors,    // Nie spełniono wymogów wstępnych (eksport)
        ExportedPartially,          // Tabela wyeksportowana częściowo (pojawił się błąd lub odfiltrowano dane)
        Exported,                   // Tabela wyeksportowana (tylko poprawne dane)
        ExportedWithErrors,         // Tabela wyeksportowana z problemami (wykryto błędy na etapie eksportu)
        NoRowsExported,             // Brak wierszy przeznaczonych do eksportu
        NoMappedRows,               // Brak wierszy przeznaczonych do eksportu (wyeksportowano same niepowiązane)
        Unknown,                    // Nieznany (obsługa błędnych sytuacji)
    }
}
