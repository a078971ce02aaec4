/*
 * Sets up the application when it starts. With no command-line arguments, it sets the startup
 * thread's culture and UI culture to the current culture if that culture is in a fixed supported
 * list, and to en-us otherwise. With arguments, it leaves the culture alone, looks for "-debug
 * <n>", and opens a console window when n is 1. It then registers two unhandled-exception
 * handlers. Both share dbgfile: they create it with a header line on first use, append the
 * version, exception details and command line, and end the process with exit code 0.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Interop;

using System.IO;
namespace NVR_Win
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class App : Application
    {

        [DllImport("Kernel32.dll")]
        public static extern bool AllocConsole();
        [DllImport("Kernel32.dll")]
        public static extern bool FreeConsole();

        /// <summary>
        /// Both exception handlers write to this path under the machine-wide application data
        /// folder.
        /// </summary>
        private String dbgfile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)+"\\PridaTro\\NVR\\debug.txt";
        public App()
        {
            new HwndSource(new HwndSourceParameters());
        }



        private void Application_Startup(object sender, StartupEventArgs e)
        {

            // The culture is adjusted only when no arguments are passed, so a run with "-debug 1"
            // keeps the system culture even if it is unsupported.
            if (e.Args.Count() == 0)
            {
                int forceDefaultCulture = 0;
                //current support culture
                string[] supportedUICultures = { "en-us", "zh-tw", "ja-jp", "zh-cn", "ru-ru" };
                CultureInfo curCulture = CultureInfo.CurrentCulture;
                // The culture name is lowercased so it can match the list exactly. For example,
                // "zh-TW" becomes "zh-tw" and matches, while "fr-FR" becomes "fr-fr", finds no
                // match, and falls back to en-us.
                string strCurCulture = (curCulture.ToString().ToLower());
                Console.WriteLine("application_startup culture {0} {1}", curCulture, strCurCulture);

                // Matching is by exact full name, so a neutral or regional variant such as "en-gb"
                // also falls back to en-us.
                foreach (string str in supportedUICultures)
                {
                    if (str == strCurCulture)
                    {
                        forceDefaultCulture = 1;
                        break;
                    }
                }
                if (forceDefaultCulture == 0)
                {
                    curCulture = CultureInfo.GetCultureInfo("en-us");
                }
                System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
                // Set the UI culture.
                System.Threading.Thread.CurrentThread.CurrentUICulture = curCulture;

            }

            if (e.Args.Count() > 0)
            {
               
                int demo = 0;
                int meshdebug = 0;
                // The loop index also serves as the read position, so the increment after "-debug"
                // skips over its value. A later "-debug" overrides an earlier one.
                for (demo = 0; demo < e.Args.Count(); demo++)
                {
                    Console.WriteLine("Application_Startup argument #{0} = {1}", demo, e.Args[demo]);

				try {
                    if (e.Args[demo] == "-debug")
                    {
                        // If "-debug" is the last argument, or its value is not an integer, the
                        // exception is swallowed and meshdebug keeps its previous value.
                        meshdebug = (Int32.Parse(e.Args[demo+1]));
                        demo++;
                    }
				}catch(Exception e1){}
                }
				// Only the value 1 opens a console; "-debug 2" or "-debug 0" do nothing.
				if (meshdebug == 1)
				{
					App.AllocConsole();
					Console.WriteLine("show console");
				}
			}	
			
			
            // The handlers are attached only after culture and console setup, so exceptions thrown
            // earlier in startup are not logged by them.
            Current.DispatcherUnhandledException += (App_DispatcherUnhandledException);
            AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;
        }


        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
            // The header line names the handler that first created the file, so it shows which
            // kind of failure started the log.
            if (!File.Exists(dbgfile))
            {
                using(StreamWriter sw = File.CreateText(dbgfile))
                {
                    var descAttr = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
                    sw.WriteLine("App_DispatcherUnhandledException ver {0} release {1} CREATE file @ {2}",  Assembly.GetEntryAssembly().GetName().Version.ToString(), descAttr.Description, DateTime.Now);
                }
            }

            using (StreamWriter sw = File.AppendText(dbgfile))
            {
                var descAttr = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
                sw.WriteLine("Application ver {0} release {1} UnhandledException @ {2}", Assembly.GetEntryAssembly().GetName().Version.ToString(), descAttr.Description, DateTime.Now);
                sw.WriteLine(args.Exception.ToString());
                sw.WriteLine("CommandLine {0}", Environment.CommandLine);
                sw.WriteLine("CommandLineArgs {0}", Environment.GetCommandLineArgs());
                sw.Close();
            }
           
             // After logging, the process ends immediately with exit code 0 instead of letting WPF
             // or the runtime handle the exception.
             Environment.Exit(0);

        }
        private void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            if (!File.Exists(dbgfile))
            {
                using(StreamWriter sw = File.CreateText(dbgfile))
                {
                    var descAttr = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
                    sw.WriteLine("AppDomain_UnhandledException ver {0} release {1} CREATE file @ {2}",  Assembly.GetEntryAssembly().GetName().Version.ToString(), descAttr.Description, DateTime.Now);
                }
            

            }

            using (StreamWriter sw = File.AppendText(dbgfile))
            {
                var descAttr = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
                // The exception's properties are written one by one, unlike the dispatcher
                // handler, which writes the exception's ToString.
                Exception err = (Exception)args.ExceptionObject;
			
                sw.WriteLine("AppDomain_UnhandledException ver {0} release {1} @ {2}", Assembly.GetEntryAssembly().GetName().Version.ToString(), descAttr.Description, DateTime.Now);
                sw.WriteLine("caught \nMessage: {0}\nData: {1}\nHelpLink: {2}\nInnerException: {3}\nSource: {4}\nStackTrace: {5}\nTargetSite: {6}",
                                    err.Message, err.Data, err.HelpLink, err.InnerException, err.Source, err.StackTrace, err.TargetSite);
                // Records whether the runtime was already terminating. The process is exited below
                // in either case.
                sw.WriteLine("Runtime terminating: {0}", args.IsTerminating);
                sw.WriteLine("CommandLine {0}", Environment.CommandLine);
                sw.WriteLine("CommandLineArgs {0}", Environment.GetCommandLineArgs());
                sw.Close();
            }

             Environment.Exit(0);

        }



    }
}
