namespace Shared.PluginCore.Helpers.Configuration
{
    /// <summary>
    /// Konfiguracja dla konwersji dat Clarion
    /// </summary>
    internal static class ClarionDateConfig
    {
        /// <summary>
        /// Epoch Clarion — 28 grudnia 1800
        /// </summary>
        internal static readonly DateTime ClarionEpoch = new(1800, 12, 28);

        /// <summary>
        /// Marker dla funkcji konwersji daty na datę Clarion w SQL
        /// </summary>
        internal static readonly string ClarionDateFunctionMarker = "WAPROERP_Func_DateTimeToClarionDate";

        /// <summary>
        /// Marker dla getdate() w SQL
        /// </summary>
        internal static readonly string SqlGetDateMarker = "getdate()";

        internal static readonly string[] ClarionDateColumnKeywords =
        {
            "DATA_OD",
            "RODO_DATA",
            "DATA_REJ",
            "DATA_ROZP_DZIAL",
            "DATA",
            "DATA_REALIZACJI",
            "DATA_KURS_WAL"
        };

        internal static readonly string[] DateFormats =
        {
            "yyyy-MM-dd",            "yyyy/MM/dd",            "yyyy.MM.dd",
            "dd-MM-yyyy",            "dd/MM/yyyy",            "dd.MM.yyyy",
            "MM-dd-yyyy",            "MM/dd/yyyy",            "MM.dd.yyyy",
            "d-M-yyyy",              "d/M/yyyy",              "d.M.yyyy",
            "yyyy-M-d",              "yyyy/M/d",              "yyyy.M.d"
        };

    }
}
