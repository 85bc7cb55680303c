using CSharpFunctionalExtensions;
using SyvaNix.Properties;

namespace SyvaNix.Services.Export.DataGenerator
{
    /// <summary>
    /// Uruchamianie generatorów danych na podstawie nazwy klasy
    /// </summary>
    public static class DataGeneratorRunner
    {
        private const string GeneratorsNamespace = "SyvaNix.Definitions.DataGeneratorDefinitions";

        /// <summary>
        /// Uruchamia generator danych na podstawie nazwy klasy z TableData.
        /// </summary>
        /// <param name="context">Kontekst eksportu z TableData (z polem DataGeneratorClassName) </param>
        /// <returns></returns>
        public static Result Run(ExportContext context)
        {
            try
            {
                // With a namespace-qualified name but no assembly name, Type.GetType only searches
                // the calling assembly and the core library, so generators must live in this
                // assembly.
                var type = Type.GetType($"{GeneratorsNamespace}.{context.ExportTable.DataGeneratorClassName}");
                if (type == null)
                    throw new InvalidOperationException($"Nie znaleziono klasy generatora: {context.ExportTable.DataGeneratorClassName}");

                // The generator needs a public parameterless constructor for
                // Activator.CreateInstance.
                if (Activator.CreateInstance(type) is not IDataGenerator generator)
                    throw new InvalidOperationException($"Klasa {context.ExportTable.DataGeneratorClassName} nie implementuje IDataGenerator");

                generator.Execute(context);
                return Result.Success();
            }
            catch (Exception ex)
            {
                // Every failure, including one thrown by the generator itself, comes back as a
                // Result failure carrying only the exception message.
                return Result.Failure(string.Format(Resources.DataGeneratorRunner_Run_Error, ex.Message));
            }
        }
    }
}
