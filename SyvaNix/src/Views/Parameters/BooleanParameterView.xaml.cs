/*
 * Code-behind for a user control that only loads its XAML markup and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyvaNix.Views.Parameters
{
    /// <summary>
    /// Interaction logic for BooleanParameterView.xaml
    /// </summary>
    public partial class BooleanParameterView : UserControl
    {
        public BooleanParameterView()
        {
            InitializeComponent();
        }
    }
}
