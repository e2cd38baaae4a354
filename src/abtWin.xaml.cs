/*
 * Code-behind of a dialog owned by the main window: Show opens it modally and returns true once it
 * closes, the close button closes it, and the link handlers open fixed web addresses with
 * Process.Start.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fenbevel
{
    /// <summary>
    /// Логика взаимодействия для abtWin.xaml
    /// </summary>
    public partial class abtWin : Window
    {
        public abtWin()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }
        /// <summary>
        /// This Show hides Window.Show by name, so a call made through a Window reference still
        /// opens the dialog modelessly.
        /// </summary>
        public bool Show()
        {
            this.ShowDialog();
            return true;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void forumLinkClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://forum.chipvendor.example");
        }

        private void siteLinkClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.chipvendor.example");
        }
    }
}
