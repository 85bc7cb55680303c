using System.Windows.Controls;
using SyvaNix.ViewModels;

namespace SyvaNix.Views
{
    /// <summary>
    /// Start menu: a new migration, a resumed one, or closing the program.
    /// </summary>
    public partial class MenuView : UserControl
    {
        public MenuView(MenuViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
