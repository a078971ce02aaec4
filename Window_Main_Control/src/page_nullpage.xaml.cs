/*
 * Page with no behaviour of its own: it builds its content from markup and writes a console line
 * when its Loaded event fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TalvaTor;
using System.Windows.Forms;

namespace Window_Main_Control
{
    /// <summary>
    /// page_nullpage.xaml 的互動邏輯
    /// </summary>
    public partial class page_nullpage : System.Windows.Controls.Page
    {
        public page_nullpage()
        {
            InitializeComponent();
        }

		private void Page_NullPage_Loaded(object sender, RoutedEventArgs e)
		{
            Console.WriteLine("page_nullpage loaded");
        }
    }
}
