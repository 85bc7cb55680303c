using System.Windows.Controls;

namespace SyvaNix.Views.WizardSteps
{
    /// <summary>
    /// Table list of the load, verification, migration and finish steps; the progress of the
    /// running step is shown by the wizard around it.
    /// </summary>
    public partial class ProcessingView : UserControl
    {
        public ProcessingView()
        {
            InitializeComponent();
        }
    }
}
