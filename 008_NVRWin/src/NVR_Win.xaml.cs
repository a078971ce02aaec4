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

            Application.Current.MainWindow = this;
            main = new Window_Main();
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
