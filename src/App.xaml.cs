using System.Windows;

namespace Fenbevel
{
/// <summary>
/// Логика взаимодействия для App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Opens the main window by hand, so no StartupUri is needed.
    /// </summary>
    private void App_Startup(object sender, StartupEventArgs e)
    {
        var f = new MainWindow();
        f.Show();
    }
}
}
