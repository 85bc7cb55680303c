/*
 * Help window whose constructor loads its markup first and then overwrites the title with fixed
 * text plus the executing assembly's version.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace AlneZa.UI.Popups
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : Window
    {
        public Help()
        {
            InitializeComponent();
            this.Title = $"MigratorAnyCloud RALSAVEL ERP {Assembly.GetExecutingAssembly().GetName().Version}";
        }
    }
}
