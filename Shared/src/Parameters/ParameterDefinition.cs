using System.Collections.Generic;

namespace Shared.Parameters
{
    /// <summary>
    /// Definicja parametru wejściowego dla eksportera
    /// </summary>
    public class ParameterDefinition
    {
        /// <summary>
        /// Używany w sql przez @paramId
        /// </summary>
        public string? ParameterId { get; set; }

        /// <summary>
        /// Etykieta na oknie
        /// </summary>
        public string? LabelText { get; set; }

        /// <summary>
        /// Typ elementu do wyboru
        /// </summary>
        public ParameterInputType ParameterInputType { get; set; }

        /// <summary>
        /// Dla ParameterInputType = SelectItem zawiera możliwe elementy do wyboru
        /// Key - text elementu
        /// Value - wartość dla parametru ParameterId, używane w sql przez  @paramId
        /// </summary>
        public List<KeyValuePair<string, string>>? Items { get; set; }

        /// <summary>
        /// Wartość domyślna parametru
        /// </summary>
        public string? DefaultValue { get; set; }

        /// <summary>
        /// Tytuł podpowiedzi
        /// </summary>
        public string? ToolTipTitle { get; set; }

        /// <summary>
        /// Podpowiedź
        /// </summary>
        public string? ToolTipText { get; set; }

        /// <summary>
        /// Czy parametr jest wymagany
        /// </summary>
        public bool Required { get; set; }
    }
}
