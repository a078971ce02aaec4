/*
 * Shows one image with a caption in a window that is reused rather than destroyed. load_bitmap
 * reads the file fully into memory, puts it in the image element, stores the caption in the
 * myTitle dependency property and queues a restore and activate on the window's dispatcher. A
 * normal close is cancelled and becomes a minimize and hide. The window really closes only after
 * close() sets m_Quit or once AppInfo.AppQuit is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Window_Main_Control;

namespace Window_Main_Control
{
	/// <summary>
	/// imageviewer.xaml 的互動邏輯
	/// </summary>
	public partial class image_viewer : Window
	{	
		/// <summary>
		/// Set on the first Loaded event; later Loaded events only log and return.
		/// </summary>
		private int m_Loaded = 0;
		/// <summary>
		/// 0 while a close should be turned into a hide. close() and an app quit set it to 1, and
		/// nothing sets it back.
		/// </summary>
		private int m_Quit = 0;

		private object m_Lock = new object();

		public string myTitle
		{
			get { return (string)GetValue(myTitleProperty); }
			set { SetValue(myTitleProperty, value); }
		}
		/// <summary>
		/// Registered as a dependency property with a null default, so bindings see each new
		/// caption that load_bitmap stores.
		/// </summary>
		public static readonly DependencyProperty myTitleProperty =
			DependencyProperty.Register("myTitle", typeof(string), typeof(image_viewer), new PropertyMetadata(null));
	
		Label title = new Label();

		//-------------------------------------------------------------------------------------------------
		//
		//      constructer
		//
		//-------------------------------------------------------------------------------------------------
		public image_viewer()
		{
			InitializeComponent();
		}

		//-------------------------------------------------------------------------------------------------
		//
		//      close
		//
		//-------------------------------------------------------------------------------------------------
		public void close()
		{
			// Must be set before Close so that Window_Closing lets this close through instead of
			// hiding the window.
			m_Quit = 1;
			Close();
		}

		//-------------------------------------------------------------------------------------------------
		//
		//      Window_Closing
		//
		//-------------------------------------------------------------------------------------------------
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (AppInfo.AppQuit == true) {
				// The window is already closing, so mark it as quitting and let the close proceed.
				m_Quit = 1;
			} else {
				if (m_Quit == 0) {			         
					// Cancelling keeps the window object and its loaded image alive, so the next
					// load_bitmap can reuse the same instance.
					e.Cancel = true;
					this.WindowState = System.Windows.WindowState.Minimized;
					this.Hide();
				}
			}
		}

		//-------------------------------------------------------------------------------------------------
		//
		//      load_bitmap
		//
		//-------------------------------------------------------------------------------------------------
		public void load_bitmap(string path, string msg)
		{			
			Console.WriteLine("imageviewer load_bitmap path: \"" + path + "\" msg: \"" + msg + "\""); 
			BitmapImage bi = new BitmapImage();
			bi.BeginInit();
			// OnLoad decodes the whole file at EndInit, so the file is not held open afterward and
			// can be overwritten or deleted.
			bi.CacheOption = BitmapCacheOption.OnLoad;
			// new Uri(path) needs an absolute path or URI; a relative string throws
			// UriFormatException.
			bi.UriSource = new Uri(path);
			bi.EndInit();
			image.Source = bi;

			myTitle = msg;

			// Queued on the window's dispatcher instead of run inline, so the restore and
			// activation happen after the current work, including this image and title update, has
			// finished.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				this.WindowState = System.Windows.WindowState.Normal;
                this.Activate();
            }));
		}

		//-------------------------------------------------------------------------------------------------
		//
		//      Window_Loaded
		//
		//-------------------------------------------------------------------------------------------------
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Console.WriteLine("image_viewer Window_Loaded");
			if(m_Loaded == 1)
				return;

			m_Loaded = 1;
		}

		//-------------------------------------------------------------------------------------------------
		//
		//      Window_SizeChanged
		//
		//-------------------------------------------------------------------------------------------------
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
		}
	}

}
