using System.Windows;
using System.Windows.Controls;

namespace KeyMacro
{
    /// <summary>Логика взаимодействия для Style.xaml</summary>
    public partial class Style : ResourceDictionary
    {
        private void MiExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void MiSetting_Click(object sender, RoutedEventArgs e)
        {
            // The tab index is set before the window is shown, so the settings tab (index 2) is
            // the one on screen when the window appears.
            MainWindow.tabIndex = 2;
            
            // Show, then restore, then activate: a minimized or hidden main window comes back in
            // front of other windows.
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.WindowState = WindowState.Normal;
            Application.Current.MainWindow.Activate();
        }

        private void openApp_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 opens the first tab, matching a left click on the tray icon.
            MainWindow.tabIndex = 0;

            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.WindowState = WindowState.Normal;
            Application.Current.MainWindow.Activate();
        }
    }
}
