using System.Windows;
using Shared.Properties;

namespace Shared.Helpers
{
    /// <summary>
    /// Pomocnicza klasa do wyświetlania komunikatów użytkownikowi
    /// </summary>
    public static class MessageHelper
    {
        /// <summary>
        /// Pokazuje komunikat informacyjny użytkownikowi (ikona informacji w MessageBox)
        /// </summary>
        /// <param name="message">Treść komunikatu</param>
        /// <param name="title">Tytuł okna (opcjonalnie)</param>
        public static void ShowInfo(string message, string? title = null)
        {
            MessageBox.Show(
                message,
                title ?? Resources.MessageHelper_ShowInfo_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Information
            );
        }

        /// <summary>
        /// Pokazuje komunikat o błędzie użytkownikowi (ikona błędu w MessageBox)
        /// </summary>
        /// <param name="message">Treść komunikatu</param>
        /// <param name="title">Tytuł okna (opcjonalnie)</param>
        public static void ShowError(string message, string? title = null)
        {
            MessageBox.Show(
                message,
                title ?? Resources.MessageHelper_ShowError_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Error
            );
        }

        /// <summary>
        /// Pokazuje komunikat ostrzeżenia użytkownikowi (wykrzyknik w trójkącie w MessageBox)
        /// </summary>
        /// <param name="message">Treść komunikatu</param>
        /// <param name="title">Tytuł okna (opcjonalnie)</param>
        public static void ShowWarning(string message, string? title = null)
        {
            MessageBox.Show(
                message,
                title ?? Resources.MessageHelper_ShowWarning_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Warning
            );
        }

        /// <summary>
        /// Pokazuje pytanie (TAK/NIE)
        /// </summary>
        /// <param name="message">Treść komunikatu</param>
        /// <param name="title">Tytuł okna (opcjonalnie)</param>
        /// <returns>true jeśli użytkownik wybrał TAK, false jeśli NIE</returns>
        public static bool ShowQuestion(string message, string? title = null)
        {
            var result = MessageBox.Show(
                message,
                title ?? Resources.MessageHelper_ShowQuestion_Title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
            );

            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Pokazuje pytanie z możliwością anulowania (TAK/NIE/ANULUJ)
        /// </summary>
        public static MessageBoxResult ShowYesNoCancel(string message, string? title = null)
        {
            var result = MessageBox.Show(
                message,
                title ?? Resources.MessageHelper_ShowQuestion_Title,
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Warning
            );

            return result;
        }
    }
}
