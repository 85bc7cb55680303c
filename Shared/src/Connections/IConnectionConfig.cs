namespace Shared.Connections
{
    /// <summary>
    /// Wspólny typ konfiguracji połączenia przekazywanej do pluginów (MS SQL albo pliki).
    /// </summary>
    public interface IConnectionConfig
    {
    }
}
