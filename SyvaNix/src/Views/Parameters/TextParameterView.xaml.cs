/*
 * Code-behind for a user control that only loads its XAML, with no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyvaNix.Views.Parameters
{
    /// <summary>
    /// Interaction logic for TextParameterView.xaml
    /// </summary>
    public partial class TextParameterView : UserControl
    {
        public TextParameterView()
        {
            InitializeComponent();
        }
    }
}
