using System.Windows.Controls;

namespace SyvaNix.Views.WizardSteps
{
    /// <summary>
    /// Lists the plug-in's parameters, each through the view of its input type.
    /// </summary>
    public partial class ParametersView : UserControl
    {
        public ParametersView()
        {
            InitializeComponent();
        }
    }
}
