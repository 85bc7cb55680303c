using CSharpFunctionalExtensions;
using Shared.DataStructures;

namespace Shared.Services.Validators
{
    /// <summary>
    /// Interfejs walidatora.
    /// </summary>
    public interface IValidator
    {
        /// <summary>
        /// Identyfikator walidatora.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Nazwa walidatora.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Opis działania walidatora.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Czy walidator jest uwzględniany w weryfikacji statusu.
        /// </summary>
        bool Active { get; set; }

        /// <summary>
        /// Standardowa treść log-a informująca o braku wymaganej kolumny.
        /// </summary>
        string MissingColumnText { get; }

        /// <summary>
        /// Standardowa treść log-a informująca o pomyślnej walidacji.
        /// </summary>
        string SuccessText { get; }

        /// <summary>
        /// Standardowa treść log-a informująca o ostrzeżeniu.
        /// </summary>
        string WarningText { get; }

        /// <summary>
        /// Standardowa treść log-a informująca o ustawieniu walidatora jako nieaktywnego.
        /// </summary>
        string NotActiveText { get; }

        /// <summary>
        /// Standardowa treść log-a informująca o kryteriach walidacji.
        /// </summary>
        string WarningInfo { get; }

        /// <summary>
        /// Wykonuje walidację danych tabeli.
        /// </summary>
        /// <param name="tableData">Dane tabeli do walidacji.</param>
        /// <returns>Komunikat o popowodzeniu lub błędzie.</returns>
        Result Validate(TableData tableData);
    }
}
