namespace Shared.Connections.MsSql
{
    /// <summary>
    /// Konfiguracja połączenia z bazą MS SQL
    /// </summary>
    public class MsSqlConnectionConfig : IConnectionConfig
    {
        /// <summary>
        /// Nazwa serwera SQL (np. localhost, .\SQLEXPRESS)
        /// </summary>
        public string? Server { get; set; }

        /// <summary>
        /// Nazwa bazy danych (np. WAPROFK2024)
        /// </summary>
        public string? Database { get; set; }

        /// <summary>
        /// Tryb uwierzytelniania (Windows lub SQL)
        /// </summary>
        public MsSqlAuthenticationMode AuthenticationMode { get; set; }

        /// <summary>
        /// Login (używany tylko dla SQL Authentication)
        /// </summary>
        public string? Login { get; set; }

        /// <summary>
        /// Hasło (używany tylko dla SQL Authentication)
        /// </summary>
        public string? Password { get; set; }

        /// <summary>
        /// Czy ufać certyfikatowi serwera (dla Optional i Mandatory)
        /// </summary>
        public bool TrustServerCertificate { get; set; }

        /// <summary>
        /// Nazwa hosta w certyfikacie SSL (dla Strict)
        /// </summary>
        public string? HostNameInCertificate { get; set; }

        /// <summary>
        ///  Tryb szyfrowania połączenia
        /// </summary>
        public MsSqlEncryptionMode EncryptionMode { get; set; }
    }
}
