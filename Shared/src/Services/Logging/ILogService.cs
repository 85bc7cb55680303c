using Shared.DataStructures;
using Shared.Enums;
using System;
using System.Collections.Generic;

namespace Shared.Services.Logging
{
    /// <summary>
    /// Interfejs definiujący kontrakt dla usług logowania w systemie.
    /// </summary>
    public interface ILogService
    {
        /// <summary>
        /// Zdarzenie wywoływane po pomyślnym dodaniu logu.
        /// </summary>
        event Action<LogTarget, TableData> LogChanged;

        /// <summary>
        /// Dodaje wpis do logu importu z określonym poziomem logowania.
        /// </summary>
        /// <param name="level">Poziom logowania.</param>
        /// <param name="message">Treść wpisu do logu.</param>
        /// <param name="showMessageBox">
        /// Określa, czy oprócz logu ma zostac wyświetlone okno informujące o zdarzeniu.
        /// Domyślnie ustawione na false.
        /// </param>
        void AddImportLog(LogLevel level, string message, bool showMessageBox = false);

        /// <summary>
        /// Dodaje wpis do logu odpowiedniej tabeli z określonym poziomem logowania.
        /// </summary>
        /// <param name="level">Poziom logowania.</param>
        /// <param name="message">Treść wpisu do logu.</param>
        /// <param name="table">Obiekt reprezentujący logi tabeli.</param>
        /// <param name="showMessageBox">
        /// Określa, czy oprócz logu ma zostac wyświetlone okno informujące o zdarzeniu.
        /// Domyślnie ustawione na false.
        /// </param>
        void AddTableLog(LogLevel level, string message, TableData table, bool showMessageBox = false);

        /// <summary>
        /// Pobiera zestaw logów importu.
        /// </summary>
        /// <returns>Lista wpisów logu.</returns>
        IEnumerable<LogItem> GetImportLogs();

        /// <summary>
        /// Pobiera zestaw logów dla określonej tabeli.
        /// </summary>
        /// <param name="tableName">Nazwa tabeli.</param>
        /// <returns>Lista wpisów logu dla wskazanej tabeli.</returns>
        IEnumerable<LogItem> GetTableLogs(string tableName);

        /// <summary>
        /// Czyści logi importu.
        /// </summary>
        void ClearImportLogs();

        /// <summary>
        /// Czyści logi wszystkich załadowanych tabel.
        /// </summary>
        void ClearAllTableLogs();

        /// <summary>
        /// Wymusza ustawienie logów dla konkretnej tabeli, zastępując poprzednie.
        /// </summary>
        /// <param name="tableName">Nazwa tabeli</param>
        /// <param name="logs">Lista logów do ustawienia</param>
        void SetTableLogs(string tableName, List<LogItem> logs);

        /// <summary>
        /// Zawiesza wywoływanie zdarzenia LogChanged.
        /// </summary>
        void SuspendLogChanged();

        /// <summary>
        /// Wznawia wywoływanie zdarzenia LogChanged.
        /// </summary>
        void ResumeLogChanged();
    }
}
