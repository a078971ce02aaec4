/*
 * Shows the monitor layout as a grid of numbered buttons and lets a dragged function button be
 * dropped onto one of them. prepare_screen reads each screen's bounds, reduces them to grid
 * coordinates, sizes grid_root to match and stores the row and column counts in screen_cfg. The
 * drag handlers use those counts to turn the pointer position over cv_grid_base into a cell and
 * outline the cell under the pointer. On drop they raise screen_picked with the function number
 * from the dragged control's Tag, the zero-based screen index and that screen's working area.
 * Drops and highlights do nothing until prepare_screen has run.
 */
using TalbeRa;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TalbeRa
{
	public partial class CustomScreenPickerWindow : Window
	{
		/// <summary>
		/// Holds "rows x columns" as written by prepare_screen. While it is empty no grid exists
		/// yet, and the drop and highlight code returns early.
		/// </summary>
		private string screen_cfg = string.Empty;

		// Declare a delegate type for screen pick event:
		public delegate void ScreenPickedEventHandler(int function, int screen, System.Drawing.Rectangle warea);

		// Declare an event of delegate type:
		public ScreenPickedEventHandler screen_picked;

		/// <summary>
		/// Screen index passed to the last prepare_screen call; -1 until then.
		/// </summary>
		int org_screen_idx = -1;

		public CustomScreenPickerWindow() 
		{
			InitializeComponent();
		}

		public void quit()
		{
			this.Close();
		}

		/// <summary>
		/// Rebuilds the grid from the current monitors. Each call clears grid_root and rewrites
		/// screen_cfg, so it can be called again after the layout changes.
		/// </summary>
		public void prepare_screen(int screen_idx)
		{
			// 7. store
			org_screen_idx = screen_idx;


			#region DUMP SCREEN INFO

			System.Console.WriteLine("##############################\nscreen num {0}",
				System.Windows.Forms.Screen.AllScreens.Length
				);

			for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
			{
				Console.WriteLine("#{0} - Name:{1}, isPrimary:{2}, WArea:{3}, Bounds:{4}, Bpp:{5}",
					i,
					System.Windows.Forms.Screen.AllScreens[i].DeviceName,
					System.Windows.Forms.Screen.AllScreens[i].Primary,
					System.Windows.Forms.Screen.AllScreens[i].WorkingArea,
					System.Windows.Forms.Screen.AllScreens[i].Bounds,
					System.Windows.Forms.Screen.AllScreens[i].BitsPerPixel
					);
			}
			Console.WriteLine(
				"-----\n{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}\n-----\n##################################",
				System.Windows.SystemParameters.WorkArea,
				System.Windows.SystemParameters.VirtualScreenLeft,
				System.Windows.SystemParameters.VirtualScreenTop,
				System.Windows.SystemParameters.VirtualScreenWidth,
				System.Windows.SystemParameters.VirtualScreenHeight,
				System.Windows.SystemParameters.FullPrimaryScreenWidth,
				System.Windows.SystemParameters.FullPrimaryScreenHeight,
				System.Windows.SystemParameters.PrimaryScreenWidth,
				System.Windows.SystemParameters.PrimaryScreenHeight);



			#endregion

			#region COLLECT SCREEN GEOMETRY INFO

			int num = System.Windows.Forms.Screen.AllScreens.Length;
			System.Drawing.Rectangle[] rect_org = new System.Drawing.Rectangle[num];
			int i2;
			for (i2 = 0; i2 < num; i2++)
			{
				rect_org[i2] = System.Windows.Forms.Screen.AllScreens[i2].Bounds;
			}

			Rect[] rect_scaled = new Rect[num];
			// 3. default image 4k(highest) 
			int unit_width = 4096;
			// The cell unit is the smallest screen width and height, never above 4096. All
			// positions and sizes are divided by it.
			int unit_height = 4096;
			// 5. '필요이상 큰' 후보지 이므로 기준에서 16개만 허용 
			int min_hposition = 16;
			// The minimum offset starts at 16, so it only drops lower when a scaled position is
			// below 16, for example a screen to the left of the primary.
			int min_vposition = 16;
			int i3;
			for (i3 = 0; i3 < num; i3++)
			{
				rect_scaled[i3].X = rect_org[i3].X;
				rect_scaled[i3].Y = rect_org[i3].Y;
				rect_scaled[i3].Width = rect_org[i3].Width;
				rect_scaled[i3].Height = rect_org[i3].Height;
				if (unit_width > rect_org[i3].Width)
				{
					unit_width = rect_org[i3].Width;
				}
				if (unit_height > rect_org[i3].Height)
				{
					unit_height = rect_org[i3].Height;
				}
			}
			int i4;
			for (i4 = 0; i4 < num; i4++)
			{
				// Scaled values are truncated toward zero. Example: two 1920x1080 screens at (0,0)
				// and (1920,0) give a unit of 1920x1080 and cells (0,0) and (1,0). A screen at
				// (-1920,0) would get X -1.
				rect_scaled[i4].X = (int)(rect_scaled[i4].X / unit_width);
				rect_scaled[i4].Y = (int)(rect_scaled[i4].Y / unit_height);
				rect_scaled[i4].Width = (int)(rect_scaled[i4].Width / unit_width);
				rect_scaled[i4].Height = (int)(rect_scaled[i4].Height / unit_height);
				if (((int)rect_scaled[i4].X) < min_hposition)
				{
					min_hposition = (int)rect_scaled[i4].X;
				}
				if (((int)rect_scaled[i4].Y) < min_vposition)
				{
					min_vposition = (int)rect_scaled[i4].Y;
				}
			}
			int horizontal_block = 0;
			int vertical_block = 0;
			int i5;
			for (i5 = 0; i5 < num; i5++)
			{
				// Shifts the grid so the lowest column and row become 0. With screens at X -1 and
				// 0 the minimum is -1, so they move to columns 0 and 1.
				rect_scaled[i5].X = (int)(rect_scaled[i5].X - min_hposition);
				rect_scaled[i5].Y = (int)(rect_scaled[i5].Y - min_vposition);
				if (((int)rect_scaled[i5].X) > horizontal_block)
				{
					horizontal_block = (int)rect_scaled[i5].X;
				}
				if (((int)rect_scaled[i5].Y) > vertical_block)
				{
					vertical_block = (int)rect_scaled[i5].Y;
				}
				Console.WriteLine("#{0} {1},{2} {3}x{4}", i5, rect_scaled[i5].X, rect_scaled[i5].Y, rect_scaled[i5].Width, rect_scaled[i5].Height);
			}
			// Block counts are the largest index plus one, so two side-by-side screens give 2
			// columns and 1 row.
			horizontal_block++;
			vertical_block++;

			#endregion

			#region ARRANGE SCREEN TO GRID

			this.grid_root.Children.Clear();
			this.grid_root.ColumnDefinitions.Clear();
			this.grid_root.RowDefinitions.Clear();
			// Rows come first in this string, and the drop handlers split on 'x' and read it back
			// in the same order.
			this.screen_cfg = string.Format("{0}x{1}", vertical_block, horizontal_block);
			Console.WriteLine("screen: {0}", this.screen_cfg);

			for (int i = 0; i < horizontal_block; i++)
			{
				ColumnDefinition cd = new ColumnDefinition();
				// Auto Star Variable MinWidth Max
				cd.Width = new GridLength(1, GridUnitType.Star);
				this.grid_root.ColumnDefinitions.Add(cd);
			}
			for (int i = 0; i < vertical_block; i++)
			{
				RowDefinition rd = new RowDefinition();
				// Auto Star Variable MinHeight Max
				rd.Height = new GridLength(1, GridUnitType.Star);
				this.grid_root.RowDefinitions.Add(rd);
			}

			// Only each screen's top-left cell gets a control, and its scaled width and height are
			// not used. If two screens land on the same cell, both get a Border in it.
			for (int row = 0; row < vertical_block; row++)
			{
				for (int col = 0; col < horizontal_block; col++)
				{
					for (int i = 0; i < num; ++i)
					{
						if (rect_scaled[i].X == col && rect_scaled[i].Y == row)
						{
							Border br = new Border();
							br.Background = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
							br.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.DarkRed);
							br.Margin = new Thickness(1);
							br.SetValue(Grid.RowProperty, row);
							br.SetValue(Grid.ColumnProperty, col);
							br.SetValue(Panel.ZIndexProperty, 1);
							this.grid_root.Children.Add(br);

							Button bt = new Button();
							// The label is the one-based screen index. The drop handler subtracts
							// 1 to get back the Screen.AllScreens index.
							bt.Content = (i + 1).ToString();
							br.Child = bt;
						}
					}
				}
			}


			#endregion

		}

		/// <summary>
		/// Finds the cell under the pointer, reads the function number from the dragged control's
		/// Tag and the screen number from that cell's button, then raises screen_picked.
		/// </summary>
		private void cv_grid_base_PreviewDrop(object sender, DragEventArgs e)
		{
			if (string.IsNullOrEmpty(screen_cfg))
			{
				return;
			}

			// 5. get local param
			int canvas_width = (int)this.cv_grid_base.ActualWidth;
			int canvas_height = (int)this.cv_grid_base.ActualHeight;
			char[] split_sp = { 'x', '*' };
			string[] buff = this.screen_cfg.Split(split_sp);
			int vertical_block = int.Parse(buff[0]);
			int horizontal_block = int.Parse(buff[1]);

			// 6. convert event location to grid number
			Point p = e.GetPosition(this.cv_grid_base);
			// Cell size is the canvas size divided by the block count in integer math. For
			// example, an 800-pixel canvas with 2 columns gives 400-pixel cells, so X 450 maps to
			// column 1.
			int col_num = (int)p.X / (canvas_width / horizontal_block);
			int row_num = (int)p.Y / (canvas_height / vertical_block);

			// 7. get drag info
			CustomImageButtonControl dragged = e.Data.GetData(typeof(CustomImageButtonControl)) as CustomImageButtonControl;
			if (null == dragged)
			{
				return;
			}
			int function = int.Parse(dragged.Tag.ToString());
			Console.WriteLine("func {0}", function);


			// 2. search intersect control
			foreach (UIElement u in this.grid_root.Children)
			{
				// Every child is a Border holding a Button, as prepare_screen builds them, and the
				// casts below rely on that.
				int row = (int)u.GetValue(Grid.RowProperty);
				int col = (int)u.GetValue(Grid.ColumnProperty);
				if (row_num == row && col_num == col)
				{
					Border br = u as Border;
					Button bt = br.Child as Button;

					// 4. Arrange window
					int screen = int.Parse(bt.Content.ToString()) - 1;
					Console.WriteLine("func {0} assign to screen {1}", function, screen);

					// 2. do assign
					try
					{
						// Any exception from the handler or the screen lookup is written to the
						// console and not rethrown. This includes invoking screen_picked with no
						// subscribers, which throws NullReferenceException. The loop then stops at
						// the first matching cell.
						screen_picked(function, screen, System.Windows.Forms.Screen.AllScreens[screen].WorkingArea);
					}
					catch (Exception ee)
					{
						Console.WriteLine("ScreenPicked not triggered {0}", ee.Message);
					}

					break;
				}
			}

		}

		private void cv_grid_base_PreviewDragEnter(object sender, DragEventArgs e)
		{
			update_drop_target(e);
		}

		private void cv_grid_base_PreviewDragLeave(object sender, DragEventArgs e)
		{
			// Leaving the canvas passes null, which removes the outline from every cell.
			update_drop_target(null);
		}


		private void cv_grid_base_PreviewDragOver(object sender, DragEventArgs e)
		{
			update_drop_target(e);
		}

		#region DRAG N DROP RELATIVE
		/// <summary>
		/// With null, this clears every outline. Otherwise it uses the same cell math as the drop
		/// handler and gives the first Border in the pointer's cell a 2-pixel outline.
		/// </summary>
		private void update_drop_target(DragEventArgs e)
		{
			if (null == e)
			{
				// erase prev function 
				foreach (UIElement u in this.grid_root.Children)
				{
					Border br = u as Border;
					br.BorderThickness = new Thickness(0);

				}
				return;
			}
			if (string.IsNullOrEmpty(screen_cfg))
			{
				return;
			}

			// 5. get local param
			int canvas_width = (int)this.cv_grid_base.ActualWidth;
			int canvas_height = (int)this.cv_grid_base.ActualHeight;
			char[] split_sp = { 'x', '*' };
			string[] buff = this.screen_cfg.Split(split_sp);
			int vertical_block = int.Parse(buff[0]);
			int horizontal_block = int.Parse(buff[1]);

			// 6. convert event location to grid number
			Point p = e.GetPosition(this.cv_grid_base);
			int col_num = (int)p.X / (canvas_width / horizontal_block);
			int row_num = (int)p.Y / (canvas_height / vertical_block);

			// 2. search intersect control
			foreach (UIElement u in this.grid_root.Children)
			{
				Border br = u as Border;
				int row = (int)u.GetValue(Grid.RowProperty);
				int col = (int)u.GetValue(Grid.ColumnProperty);
				if (col_num == col && row_num == row)
				{
					br.BorderThickness = new Thickness(2);
					break;
				}
			}
		}
		#endregion
	}
}
