/*
 * Four input kinds for plugin parameters: combo box, text, boolean and date.
 */
namespace Shared.Parameters
{
    public enum ParameterInputType
    {
        ComboBox,
        Text,
        Boolean,
        Date
    }
}
