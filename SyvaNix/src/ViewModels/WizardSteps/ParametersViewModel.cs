/*
 * Turns the selected import plugin's parameter definitions into editable view models and moves
 * their values between those view models, the import context's Parameters dictionary and SQLite
 * storage. LoadParameters must run first to fill Parameters. LoadParameterValues then restores
 * stored values and SaveParameters writes edited ones, and both keep the dictionary in step as
 * strings. ResetParameters empties both collections so that the next LoadParameters builds them
 * again.
 */
using System.Collections.ObjectModel;
using CSharpFunctionalExtensions;
using Shared.Enums;
using Shared.Parameters;
using SyvaNix.Context;
using SyvaNix.ViewModels.Base;
using SyvaNix.ViewModels.Parameters;

namespace SyvaNix.ViewModels.WizardSteps
{
    public class ParametersViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Gives access to the import context, the SQLite service and the log service used by every
        /// method.
        /// </summary>
        private IntegrationContext _integrationContext;

        #endregion

        #region Constructor

        public ParametersViewModel(IntegrationContext integrationContext)
        {
            _integrationContext = integrationContext;
        }

        #endregion

        #region Properties

        public ObservableCollection<IParameterViewModel> Parameters { get; } = [];

        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing once Parameters has items, so a second call keeps current edits, and
        /// ResetParameters must run first to rebuild. Definitions passed in are used as given.
        /// Without them, definitions are built from the plugin and the connection config, and each
        /// is saved to SQLite, where a failed save is logged but does not stop loading.
        /// </summary>
        public Result LoadParameters(IList<ParameterDefinition>? definitions = null)
        {
            if (Parameters.Count > 0)
                return Result.Success();

            if (definitions == null)
            {
                try
                {
                    definitions =
                        _integrationContext.ImportContext.Plugin.BuildParameterDefinitions(_integrationContext
                            .ImportContext.ConnectionConfig);

                    foreach (var def in definitions)
                    {
                        var saveResult = _integrationContext.SqliteService.SaveParameterDefinition(def);
                        if (saveResult.IsFailure)
                            _integrationContext.LogService.AddImportLog(LogLevel.Error, saveResult.Error, true);
                    }
                }
                catch (Exception ex)
                {
                    // A build error is logged as critical without being shown and returns a failed
                    // Result, leaving Parameters empty.
                    _integrationContext.LogService.AddImportLog(LogLevel.Critical,
                        "Błąd podczas budowania definicji parametrów: " + ex.Message, false);
                    return Result.Failure("Error");
                }
            }

            foreach (var def in definitions)
            {
                // A type outside these four cases adds no view model, so that parameter is
                // silently skipped.
                switch (def.ParameterInputType)
                {
                    case ParameterInputType.Text:
                        Parameters.Add(new TextParameterViewModel(def.ParameterId, def.LabelText, def.DefaultValue,
                            def.ToolTipTitle, def.ToolTipText, def.Required));
                        break;
                    case ParameterInputType.Boolean:
                        Parameters.Add(new BooleanParameterViewModel(def.ParameterId, def.LabelText, def.DefaultValue,
                            def.ToolTipTitle, def.ToolTipText, def.Required));
                        break;
                    case ParameterInputType.ComboBox:
                        Parameters.Add(new ComboBoxParameterViewModel(def.ParameterId, def.LabelText, def.Items,
                            def.DefaultValue, def.ToolTipTitle, def.ToolTipText, def.Required));
                        break;
                    case ParameterInputType.Date:
                        Parameters.Add(new DateParameterViewModel(def.ParameterId, def.LabelText, def.DefaultValue,
                            def.ToolTipTitle, def.ToolTipText, def.Required));
                        break;
                }
            }

            return Result.Success();
        }

        public void SaveParameters()
        {
            // Creates the dictionary on first use.
            _integrationContext.ImportContext.Parameters ??= new Dictionary<string, object>();

            foreach (var param in Parameters)
            {
                var parameterId = param.ParameterId;
                // Null values are stored as empty strings.
                var value = param.Value?.ToString() ?? string.Empty;

                // Zapis do ImportContext
                _integrationContext.ImportContext.Parameters[parameterId] = value;

                // Zapis do SQLite
                var saveResult = _integrationContext.SqliteService.SaveParameter(parameterId, value);
                if (saveResult.IsFailure)
                {
                    _integrationContext.LogService.AddImportLog(LogLevel.Error, saveResult.Error, false);
                    // Stops at the first failed save. Parameters handled earlier keep their saved
                    // values, and this parameter's entry is already in the dictionary.
                    break;
                }
            }
        }

        /// <summary>
        /// A parameter whose load fails keeps its current value and is logged, and the loop goes on
        /// with the others.
        /// </summary>
        public void LoadParameterValues()
        {
            _integrationContext.ImportContext.Parameters ??= new Dictionary<string, object>();

            foreach (var param in Parameters)
            {
                var result = _integrationContext.SqliteService.LoadParameter(param.ParameterId);
                if (result.IsSuccess)
                {
                    param.Value = result.Value;

                    // Zapis do ImportContext
                    var key = param.ParameterId;
                    // The dictionary receives the string form of the value, matching what
                    // SaveParameters writes.
                    var val = param.Value?.ToString() ?? string.Empty;
                    _integrationContext.ImportContext.Parameters[key] = val;

                    _integrationContext.LogService.AddImportLog(LogLevel.Info,
                        $"Wczytano wartość '{result.Value}' dla parametru '{param.ParameterId}'.", false);
                }
                else
                {
                    _integrationContext.LogService.AddImportLog(LogLevel.Error, result.Error, false);
                }
            }
        }

        public void ResetParameters()
        {
            Parameters.Clear();
            _integrationContext.ImportContext.Parameters?.Clear();
        }

        #endregion
    }
}
