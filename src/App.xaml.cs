using System.Linq;
using System.Windows;

namespace TalraTec
{
    public partial class App : Application
    {
        /// <summary>
        /// "-m" starts the program hidden in the tray. A login cancelled while MainWindow is built
        /// closes it before it is shown; the program then ends without showing it.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            WindowStateChanged.IsStartMin = e.Args.Contains("-m");
            var mainWindow = new MainWindow();
            if (Windows.OfType<Window>().Contains(mainWindow))
            {
                mainWindow.Show();
            }
        }
    }
}
