using System;
using System.IO;
using System.Windows;
using Window_Main_Control;

namespace NVR_Win
{
    /// <summary>
    /// The program's main window: it hosts Window_Main (login page, then the main page).
    /// </summary>
    public partial class MainWindow : Window
    {
        Window_Main main;

        public MainWindow()
        {
            InitializeComponent();

            string cfgdir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PridaTro\\NVR";
            string privdir = Path.Combine(Path.GetTempPath(), "NVR_Win_" + Guid.NewGuid().ToString());
            Directory.CreateDirectory(cfgdir);
            Directory.CreateDirectory(privdir);

            // "type N" on the command line picks Window_Main's AppType (0 NVR, 1 CMS, 2 CMS-Pro, 3 VDU);
            // no "type", or another value, keeps NVR.
            int type = 0;
            String[] args = Environment.GetCommandLineArgs();
            for (int k = 1; k + 1 < args.Length; k++)
            {
                int value;
                if (args[k] == "type" && int.TryParse(args[k + 1], out value) && value >= 0 && value <= 3)
                {
                    type = value;
                }
            }

            Application.Current.MainWindow = this;
            main = new Window_Main(type, 0, -1, -1);
            main.set_top_window(this);
            main.set_dir(cfgdir);
            main.set_ini("\\NVR.ini");
            main.set_cli_ini("\\Client.ini");
            main.set_privdatadir(privdir);

            StateChanged += (s, e) => main.window_state_changed(WindowState == WindowState.Minimized ? 0 : 1);
            Closing += (s, e) => main.application_exit();
            Application.Current.Exit += main.on_application_exit;
            Content = main;
        }
    }
}
