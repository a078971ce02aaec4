using System;
using System.Windows;
using System.Windows.Controls;

namespace SetupUI
{
    /// <summary>
    /// The Map tab: edits the e-map in the map control that the host hands SetupUICtl
    /// (set_map_control), linked to the host's map tree (set_map_tree_control). The control can
    /// have one parent only, so it is added on Loaded and taken out again on Unloaded, when the
    /// host's own map page may show it.
    /// </summary>
    public partial class map_setup : Page
    {
        public delegate void btn_return_clicked_Delegate();
        public static event btn_return_clicked_Delegate return_clicked;
        public delegate void page_unloaded_Delegate();
        public static event page_unloaded_Delegate page_unloaded;

        private MapCtl.CMapCtl mapctl = null;

        public map_setup()
        {
            InitializeComponent();
        }

        private void map_setup_Loaded(object sender, RoutedEventArgs e)
        {
            btn_return.Visibility = SetupUICtl.show_return_button ? Visibility.Visible : Visibility.Collapsed;

            mapctl = setupui_globals.mapctl;
            if (mapctl == null)
            {
                Console.WriteLine("map_setup: no map control");
                return;
            }

            if (setupui_globals.map_tree != null)
                mapctl.set_map_tree_control(setupui_globals.map_tree);
            mapctl.set_map_editable(true);
            mapctl.enable_map_apply(true);

            if (mapctl.Parent == null)
                grid_map_area.Children.Add(mapctl);
        }

        private void map_setup_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mapctl != null && grid_map_area.Children.Contains(mapctl))
                grid_map_area.Children.Remove(mapctl);

            if (page_unloaded != null)
                page_unloaded();
        }

        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            if (return_clicked != null)
                return_clicked();
        }
    }
}
