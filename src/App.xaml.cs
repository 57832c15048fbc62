using System.Windows;

namespace NMEAGEN
{
    /// <summary>
    /// Opens MainWindow through StartupUri in App.xaml.
    /// </summary>
    public partial class App : Application
    {
    }
}
