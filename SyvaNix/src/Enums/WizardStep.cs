/*
 * Lists the wizard's steps in declared order, from welcome to finish.
 */
namespace SyvaNix.Enums;

public enum WizardStep
{
    Welcome,
    PluginSelection,
    SourceConfig,
    TargetConfig,
    Parameters,
    DataLoad,
    DataVerification,
    DataMigration,
    Finish,
}
