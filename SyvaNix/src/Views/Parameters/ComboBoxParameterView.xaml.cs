/*
 * Code-behind for a user control that only loads its XAML markup, adding no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyvaNix.Views.Parameters
{
    /// <summary>
    /// Interaction logic for ComboBoxParameterView.xaml
    /// </summary>
    public partial class ComboBoxParameterView : UserControl
    {
        public ComboBoxParameterView()
        {
            InitializeComponent();
        }
    }
}
