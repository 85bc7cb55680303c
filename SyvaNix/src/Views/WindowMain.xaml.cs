using System.Windows;

namespace SyvaNix.Views
{
    /// <summary>
    /// Shell window; its DataContext is the WindowMainViewModel, whose CurrentView is the menu or
    /// the wizard.
    /// </summary>
    public partial class WindowMain : Window
    {
        public WindowMain()
        {
            InitializeComponent();
        }
    }
}
