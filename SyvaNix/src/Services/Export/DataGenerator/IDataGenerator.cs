/*
 * Defines a generator that works on an export context and returns nothing.
 */
namespace SyvaNix.Services.Export.DataGenerator;

public interface IDataGenerator
{
    void Execute(ExportContext context);
}
