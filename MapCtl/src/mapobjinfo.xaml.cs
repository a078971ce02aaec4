/*
 * Shows a small label and value table describing one map object, with the label text drawn from a
 * swappable language dictionary. set_lang_dictionary loads Lang\<lang>.xaml into this control's
 * merged resources. SetInfo then fills grid_info with one row per field, looking up each label by
 * key through FindResource. Which fields appear depends on the object's type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace MapCtl
{
    public partial class CMapObjInfo : UserControl
    {
        public CMapObjInfo()
        {
            InitializeComponent();
        }

        public void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new Uri(@"Lang\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;

            // Clearing before adding keeps only one language dictionary merged, so a new language
            // replaces the earlier one instead of layering over it.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        public void SetInfo(MapObj obj)
        {
            if (obj == null)
                return;

            grid_info.Children.Clear();
            // Object types not listed here leave grid_info with no children after the clear above.
            switch (obj.type)
            {
                case IconTab.OBJ_TYPE.OBJ_CAM:
                case IconTab.OBJ_TYPE.OBJ_DIN:
                case IconTab.OBJ_TYPE.OBJ_DOUT:
                    set_text_info(0, FindResource("Object Name :") as string, obj.name);
                    // source_index is shown one-based, so an index of 0 appears as "1".
                    set_text_info(1, FindResource("Index :") as string, (obj.source_index + 1).ToString());
                    set_text_info(2, FindResource("Source IP :") as string, obj.source_ip);
                    break;
                case IconTab.OBJ_TYPE.OBJ_NVR:
                case IconTab.OBJ_TYPE.OBJ_DEVICE:
                    set_text_info(0, FindResource("Object Name :") as string, obj.name);
                    set_text_info(1, FindResource("Source IP :") as string, obj.source_ip);
                    break;
                case IconTab.OBJ_TYPE.OBJ_MAP:
                    set_text_info(0, FindResource("Object Name :") as string, obj.name);
                    // A map object without mapinfo shows only its name row.
                    if(obj.mapinfo != null)
                        set_text_info(1, FindResource("Layer :") as string, obj.mapinfo.layer.ToString());
                    break;
            }
        }

        /// <summary>
        /// Adds an auto-height row, then puts a bold, right-aligned label in column 0 and the value
        /// text in column 1 of that row.
        /// </summary>
        void set_text_info(int row, string name, string value)
        {
            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            grid_info.RowDefinitions.Add(rd);

            Label lb = new Label();
            lb.FontWeight = FontWeights.Bold;
            lb.HorizontalAlignment = HorizontalAlignment.Right;
            lb.Content = name;
            grid_info.Children.Add(lb);
            Grid.SetRow(lb, row);

            TextBlock tb = new TextBlock();
            tb.Text = value;
            tb.VerticalAlignment = VerticalAlignment.Center;
            grid_info.Children.Add(tb);
            Grid.SetRow(tb, row);
            Grid.SetColumn(tb, 1);
        }
    }
}
