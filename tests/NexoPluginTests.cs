using System.Reflection;
using Shared.Connections.MsSql;
using Shared.PluginCore;
using SyvaNix.Tests.Support;
using SyvaNix.ViewModels.WizardSteps;
using Xunit;

namespace SyvaNix.Tests;

/// <summary>
/// The Insert Nexo plug-in as the wizard finds it in its DLL and shows it on the parameter step.
/// PluginLoader itself can't run here (its error path needs WPF), so the test looks the DLL up the
/// way it does: the first concrete IPlugin type, made with its parameterless constructor.
/// </summary>
public class NexoPluginTests
{
    [Fact]
    public void LoadsAndOffersTheParametersItsDefinitionsRead()
    {
        using var staging = new StagingContext();
        var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "InsertNexoImportPlugin.dll"));
        var type = Assert.Single(assembly.GetTypes(), t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);
        var plugin = (IPlugin)Activator.CreateInstance(type)!;
        Assert.Equal("Insert Nexo", plugin.Name);
        staging.Context.ImportContext.Plugin = plugin;
        staging.Context.ImportContext.ConnectionConfig = new MsSqlConnectionConfig();
        var parameters = new ParametersViewModel(staging.Context);

        Assert.True(parameters.LoadParameters().IsSuccess);

        Assert.Equal(
            ["$SkipInactiveContractors", "$SkipContractorsWithoutTaxId", "$SkipInactiveArticles", "$CustomersTransactionsFromlDate", "$ArticlesTransactionsFromDate"],
            parameters.Parameters.Select(p => p.ParameterId));
        Assert.True(plugin.CheckExistTable("JEDNOSTKA"));
        Assert.False(plugin.CheckExistTable("FIRMA"));
    }
}
