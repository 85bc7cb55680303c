using System.Windows.Controls;

namespace SyvaNix.Views.WizardSteps
{
    /// <summary>
    /// Lists the plug-ins found in the plugins folder; the chosen one is taken on Next.
    /// </summary>
    public partial class PluginSelectionView : UserControl
    {
        public PluginSelectionView()
        {
            InitializeComponent();
        }
    }
}
