using System.Windows.Controls;

namespace SyvaNix.Views.WizardSteps
{
    /// <summary>
    /// Welcome step; the view model holds nothing to bind.
    /// </summary>
    public partial class WizardWelcomeView : UserControl
    {
        public WizardWelcomeView()
        {
            InitializeComponent();
        }
    }
}
