/*
 * Code-behind for a user control that just loads its XAML markup, nothing more.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyvaNix.Views.Parameters
{
    /// <summary>
    /// Interaction logic for DateParameterView.xaml
    /// </summary>
    public partial class DateParameterView : UserControl
    {
        public DateParameterView()
        {
            InitializeComponent();
        }
    }
}
