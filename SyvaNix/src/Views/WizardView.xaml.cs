using System.Windows.Controls;
using SyvaNix.Context;
using SyvaNix.ViewModels;

namespace SyvaNix.Views
{
    /// <summary>
    /// Wizard shell: step list, current step, progress, log and navigation. It creates its own
    /// WizardViewModel, which WindowMainViewModel reads back from DataContext.
    /// </summary>
    public partial class WizardView : UserControl
    {
        public WizardView(IntegrationContext integrationContext)
        {
            InitializeComponent();
            DataContext = new WizardViewModel(integrationContext);
        }
    }
}
