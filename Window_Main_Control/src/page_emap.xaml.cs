/*
 * Hosts a map control on a WPF page, sets its data source from the global AppInfo settings
 * according to the application type, and relays alarms to it. The control is created with the
 * page, but its source is set only during the first Loaded event, and alarms are dropped until
 * that event has run. Each Loaded adds the control to grid_main and each Unloaded removes it, so
 * the page can be shown again later. A map tree can be attached through MapTree, and close, quit
 * and unload release the map or detach the control.
 */
namespace Window_Main_Control
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using TalvaTor;
    using MapCtl;

    public partial class page_emap : Page
    {
        /// <summary>
        /// Set at the end of the first Loaded; it gates both the one-time source setup and
        /// TriggerAlarm.
        /// </summary>
        private bool m_PageLoaded = false;
        private CMapCtl m_MapCtl = new CMapCtl();
        private CMapTree m_MapTree = null;

        public CMapCtl MapCtl
        {
            get { return this.m_MapCtl; }
        }

        public CMapTree MapTree
        {
            // Write-only; a null value is ignored, so any tree already attached stays in place.
            set
            {
                if (value != null)
                {
                    this.m_MapTree = value;
                    this.m_MapCtl.set_map_tree_control(this.m_MapTree);
                    Console.WriteLine("page_emap set_map_tree_control");
                }
            }
        }

        public page_emap()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Unloads the map only in single-server mode and only if the control exists; in CMS modes
        /// the map stays loaded.
        /// </summary>
        public void close()
        {
            Console.WriteLine("page_emap close");
            if (AppInfo.Type == AppType.TYPE_SINGLE && this.m_MapCtl != null)
            {
                this.m_MapCtl.unload_map();
            }
        }

        /// <summary>
        /// Unlike close, unloads the map in every application type.
        /// </summary>
        public void quit()
        {
            Console.WriteLine("page_emap quit");
            this.m_MapCtl.unload_map();
        }

        public void unload()
        {
            Console.WriteLine("page_emap unload");
            // Any exception from removing the control is discarded.
            try
            {
                this.grid_main.Children.Remove(this.m_MapCtl);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Callable from any thread: Dispatcher.Invoke runs the work on the page's UI thread and
        /// blocks the caller until it finishes. Alarms that arrive before the first Loaded are
        /// dropped.
        /// </summary>
        public void TriggerAlarm(string nvrip, int index, int type, int state)
        {
            if (this.m_PageLoaded == false)
            {
                return;
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    Console.WriteLine("Page_Emap TriggerALarm {0} {1} {2} {3}", nvrip, index, type, state);
                    if (AppInfo.Type == AppType.TYPE_SINGLE)
                    {
                        // Single-server mode addresses the alarm by address and index, while both
                        // CMS modes hand the same first argument to the UUID-based lookup.
                        this.m_MapCtl.TriggerAlarm(nvrip, index, type, state);
                    }
                    else if (AppInfo.Type == AppType.TYPE_CMS)
                    {
                        var devices = this.m_MapCtl.get_dev_list();
                        foreach (var dev in AppInfo.CMS_User.Device)
                        {
                            Console.WriteLine(String.Format("page_emap TriggerAlarm dev {0} : {1} {2} {3}", dev.IPAddress, dev.HttpPort, dev.StreamingPort, dev.DeviceUUID));
                        }

                        this.m_MapCtl.TriggerAlarmByUUID(nvrip, index, type, state);
                    }
                    else if (AppInfo.Type == AppType.TYPE_CMS_P)
                    {
                        this.m_MapCtl.TriggerAlarmByUUID(nvrip, index, type, state);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so they never reach the calling thread.
                    Console.WriteLine("Page_Emap TriggerAlarm exception {0}", ex.Message);
                }
            }));
        }

        /// <summary>
        /// Reapplies whatever connection settings AppInfo holds now, so its ports must be updated
        /// before calling; CMS_P uses the cms-prefixed fields and every other type the
        /// single-server fields.
        /// </summary>
        public void ChangeHttpPort()
        {
            if (AppInfo.Type == AppType.TYPE_CMS_P)
            {
                this.m_MapCtl.set_cms_source(AppInfo.cmsserverAddr, AppInfo.cmshttpPort, AppInfo.cmshttpsPort, AppInfo.CMS_User.User, AppInfo.pass, AppInfo.locale, AppInfo.cmsuseSSL == 1);
            }
            else
            {
                this.m_MapCtl.set_source(AppInfo.serverAddr, AppInfo.httpPort, AppInfo.httpsPort, AppInfo.user, AppInfo.sskey, AppInfo.locale, AppInfo.useSSL == 1);
            }
        }

        private void Page_EMap_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine(String.Format("page_emap Page_EMap_Loaded CultureInfo = {0}, AppInfo = {1}, cfgdir {2}.",
                System.Globalization.CultureInfo.CurrentCulture, AppInfo.locale, AppInfo.CfgDir));

            if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
            {
                foreach (var dev in AppInfo.CMS_User.Device)
                {
                    Console.WriteLine(String.Format("page_emap Page_EMap_Loaded dev {0} : {1} {2}", dev.IPAddress, dev.HttpPort, dev.StreamingPort));
                }
            }

            if (this.m_PageLoaded == false)
            {
                // Plain CMS mode configures the map only when hosted in a window; in any other
                // container the source is left unset.
                if (AppInfo.Type == AppType.TYPE_CMS)
                {
                    if (AppInfo.Container_Type == AppContainerType.TYPE_WINDOW)
                    {
                        this.m_MapCtl.IS_CMS = true;
                        this.m_MapCtl.set_source(AppInfo.CMS_User);
                        this.m_MapCtl.set_lang(AppInfo.locale);
                    }
                }
                else if (AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    this.m_MapCtl.IS_CMS = true;
                    Console.WriteLine("page_emap set_cms_source {0}",
                        AppInfo.CMS_User.User);
                    foreach (var dev in AppInfo.CMS_User.Device)
                    {
                        Console.WriteLine("dev {0} : {1} {2}, uuid {3}", dev.IPAddress, dev.HttpPort, dev.StreamingPort, dev.DeviceUUID);
                    }
                    // The CMS server connection is set first, then the device source from the CMS
                    // user.
                    this.m_MapCtl.set_cms_source(AppInfo.cmsserverAddr, AppInfo.cmshttpPort, AppInfo.cmshttpsPort, AppInfo.CMS_User.User, AppInfo.pass, AppInfo.locale, AppInfo.cmsuseSSL == 1);
                    this.m_MapCtl.set_source(AppInfo.CMS_User);
                }
                else if (AppInfo.Type == AppType.TYPE_SINGLE)
                {
                    this.m_MapCtl.set_source(AppInfo.serverAddr, AppInfo.httpPort, AppInfo.httpsPort, AppInfo.user, AppInfo.sskey, AppInfo.locale, AppInfo.useSSL == 1);
                }
            }
            // These steps run on every Loaded, re-adding the control that Unloaded removed; a
            // UIElement can have only one parent, so adding it while it is still in the grid would
            // throw.
            this.m_MapCtl.set_map_editable(false);
            this.m_MapCtl.SetValue(MarginProperty, new Thickness(10.0));
            this.grid_main.Children.Add(this.m_MapCtl);
            this.m_PageLoaded = true;
        }

        private void Page_EMap_Unloaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Page_EMap unloaded");
            try
            {
                this.grid_main.Children.Remove(this.m_MapCtl);
            }
            catch (Exception)
            {
            }
        }
    }
}
