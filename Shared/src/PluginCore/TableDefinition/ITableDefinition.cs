namespace Shared.PluginCore.TableDefinition
{
    /// <summary>
    /// Interfejs definiujący dane tabeli systemu ERP.
    /// </summary>
    public interface ITableDefinition
    {
        /// <summary>
        /// Nazwa wyświetlana w tabeli.
        /// </summary>
        string Name { get; }
    }
}
