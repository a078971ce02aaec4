/*
 * Handles the text tag overlay, the fisheye dewarp and digital-zoom view, snapshot files, the
 * one-time build of the video canvas, and mouse input on the video. Zoom works by giving clipImage
 * a scale-then-translate TransformGroup inside clipCanvas, which is clipped by the shared
 * ClipRctGeo rectangle. The dewarp fields (dewarp_type, dewarp_mode, dewarp_pos, dewarp_base_pos,
 * dewarp_scale, dewarp_base_y) are set by dewarp_control, changed by dewarp_move and the mouse
 * handlers, and read back through get_dewarp_type. A drag starts in left_mouse_down, which stores
 * startPoint in canvas coordinates, and ends in cv_video_mouse_left_up, which turns the drawn
 * ptzRect into a zoom window. InitializeElement must run before any of these, because they all use
 * the elements it adds to cv_video.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;

namespace VideoMediaElementCore
{
	public sealed partial class MediaElementCore : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Sets how many text lines the tag block holds and resizes it to match; passing -1
		/// restores DefaultTagLineNumber. Only tagSTBlock is resized here, and its background
		/// border follows later through tag_region_size_changed.
		/// </summary>
		public void set_tag_linenum(int num)
		{
			if (num == -1)
				tagLineNumber = DefaultTagLineNumber;
			else
				tagLineNumber = num;

			tagSTBlock.Width = (double)(eleWidth - 10);
			// The division is done before the cast to double, so with integer operands each line
			// height is truncated before it is multiplied by the line count.
			tagSTBlock.Height = ((double)(eleHeight / tagHeightDiv) * tagLineNumber);
			// The 10 px offset matches the 10 px taken off the width and the layout used in
			// InitializeElement.
			Canvas.SetLeft(tagSTBlock, 10.0);
			Canvas.SetTop(tagSTBlock, 10.0);
		}

		public void set_tag_background(double opacity, byte r, byte g, byte b)
		{
			// Opacity goes on the border only; the text is a separate sibling with a higher Z
			// index, so the text is not faded.
			tagBgBorder.Opacity = opacity;
			tagBgBorder.Background = new SolidColorBrush(Color.FromRgb(r, g, b));
			Console.WriteLine(string.Format("tagBgBorder {0} {1} {2}",
				tagBgBorder.Opacity, tagBgBorder.ActualWidth, tagBgBorder.ActualHeight));
		}

		public void set_tag_scrolling(int scroll)
		{
			// Any nonzero value turns scrolling on with the default interval; it is not used as an
			// interval itself.
			if (scroll == 0) {
				tagScrollInterval = 0;
			} else {
				tagScrollInterval = tagScrollIntervalDef;
			}
		}

		/// <summary>
		/// Sets up dewarp for square frames only; if width and height differ it returns before any
		/// state is touched. The working size is capped at 1024, so a 2048x2048 source gives swidth
		/// = sheight = 1024.
		/// </summary>
		public void dewarp_control(int type, int mode, int pos, int skip)
		{
			if (sinfo.width != sinfo.height) {
				return;
			}

			if (sinfo.width > 1024) {
				sinfo.swidth = sinfo.sheight = 1024;
			} else {
				sinfo.swidth = sinfo.sheight = sinfo.width;
			}

			dewarp_type = type;
			dewarp_mode = mode;
			// A mode outside 0..2 falls back to 0, which then gives the 360 degree view below.
			if (dewarp_mode > 2 || dewarp_mode < 0) {
				dewarp_mode = 0;
			}
			dewarp_skip = skip;

			// Type 0 resets the base position and leaves dewarp_degree unchanged.
			if (dewarp_type == 0) {
				dewarp_base_pos = 0;
			} else {
				// A negative pos keeps the current base position, and other values wrap into
				// 0..359, e.g. 450 becomes 90.
				if (pos >= 0) {
					dewarp_base_pos = pos % 360;
				}
				if (dewarp_mode == 1) {
					dewarp_degree = 180;
				} else if (dewarp_mode == 2) {
					dewarp_degree = 90;
				} else {
					dewarp_degree = 360;
				}
			}
		}

		/// <summary>
		/// Direction 0 and 1 rotate the view, 2 and 3 pan up and down, and 4 and 5 zoom in and out.
		/// Pan and zoom only run in mode 2.
		/// </summary>
		public void dewarp_move(int direction, int step)
		{
			if (direction == 0) { //swing right
				// Adding 360 before the modulo keeps the result in 0..359 for steps up to 360. For
				// example, 355 + 10 gives 5 and 3 - 10 gives 353; both the live and the base
				// position are updated.
				dewarp_base_pos = dewarp_pos = (dewarp_pos + step + 360) % 360;
			} else if (direction == 1) { //swing left
				dewarp_base_pos = dewarp_pos = (dewarp_pos - step + 360) % 360;
			} else if (direction == 2 || direction == 3) {//up and down
				if (dewarp_mode != 2) {
					return;
				}
				// Vertical panning only means something while zoomed in; at scale 1.0 the whole
				// picture already shows.
				if (dewarp_scale != 1.0f) {
					scaleFactor = 1.0f / dewarp_scale;
					ScaleTransform myScaleTransform = new ScaleTransform();
					TranslateTransform myTranslateTransform = new TranslateTransform();
					TransformGroup myTransformGroup = new TransformGroup();
					// The image's native size is mapped onto the canvas size enlarged by
					// 1/dewarp_scale, e.g. a scale of 0.5 gives scaleFactor 2, so the image is
					// drawn at twice the canvas size.
					myScaleTransform.ScaleX = cv_video.ActualWidth * scaleFactor / clipImage.Width;
					myScaleTransform.ScaleY = cv_video.ActualHeight * scaleFactor / clipImage.Height;
					int conw = (int)clipImage.Width;
					int conh = (int)clipImage.Height;
					// This is integer arithmetic before the cast, e.g. conh 720 and step 10 give
					// 7200/360 = 20 px per move.
					double offset_single = (double)(conh * step / 360);
					// The pan limit is half of the hidden image height, negative when moving up.
					// For example, a scale of 0.5 and conh 720 give 0.5*720/2 = 180, so upward
					// moves stop at -180.
					int offset_y = (int)(((1 - dewarp_scale) * conh / 2) * (direction == 2 ? -1 : 1));
					dewarp_base_y = (int)(dewarp_base_y + (offset_single * (direction == 2 ? -1 : 1)));
					// Only the bound in the direction of travel is clamped, which keeps
					// dewarp_base_y within plus or minus the limit.
					if (direction == 2) {
						if (dewarp_base_y < offset_y) {
							dewarp_base_y = offset_y;
						}
					} else {
						if (dewarp_base_y > offset_y) {
							dewarp_base_y = offset_y;
						}
					}
					// The translate follows the scale in the group, so the offsets are in image
					// pixels multiplied by ScaleX and ScaleY. For example, conw 720 at scale 0.5
					// shifts left by 180 image px, which centres the window; Y adds dewarp_base_y
					// to that centring.
					myTranslateTransform.X = (-((conw - conw * dewarp_scale) / 2) * myScaleTransform.ScaleX);
					myTranslateTransform.Y = (-(((conh - conh * dewarp_scale) / 2) + dewarp_base_y) * myScaleTransform.ScaleY);
					myTransformGroup.Children.Add(myScaleTransform);
					myTransformGroup.Children.Add(myTranslateTransform);
					clipImage.RenderTransform = myTransformGroup;
					// The clip covers the whole video canvas, so the zoomed view fills it with no
					// selection border inset.
					ClipRctGeo.Rect = new Rect(0, 0, cv_video.ActualWidth, cv_video.ActualHeight);

					Console.WriteLine(string.Format("dewarp_move {0} {1} {2} canvas:{3}x{4} {5}/{6} image:{7}x{8} \"{9}\" - \"{10}\"",
						direction, dewarp_base_y, offset_y, clipCanvas.Width, clipCanvas.Height, dewarp_scale, scaleFactor,
						clipImage.Width, clipImage.Height, (int)myTranslateTransform.X, (int)myTranslateTransform.Y));
				}
			} else if (direction == 4 || direction == 5) {// zoom in & out
				if (dewarp_mode != 2)
					return;

				// Zooming in shows the overlay and stops at dewarp_scale_min. Zooming out snaps to
				// 1.0, then hides the overlay and clears the vertical pan.
				if (direction == 4) {
					if (dewarp_scale <= dewarp_scale_min)
						return;
					clipCanvas.Visibility = Visibility.Visible;
					dewarp_scale -= dewarp_scale_step;
					if (dewarp_scale < dewarp_scale_min) {
						dewarp_scale = dewarp_scale_min;
					}
				} else {
					if (dewarp_scale >= 1.0f)
						return;
					dewarp_scale += dewarp_scale_step;
					if (dewarp_scale >= 1.0f) {
						dewarp_scale =1.0f;
						clipCanvas.Visibility = Visibility.Hidden;
						dewarp_base_y = 0;
					}
				}

				clipCanvas.Width = cv_video.ActualWidth;
				clipCanvas.Height = cv_video.ActualHeight;
				scaleFactor = 1.0f / dewarp_scale;
				ScaleTransform myScaleTransform = new ScaleTransform();
				TranslateTransform myTranslateTransform = new TranslateTransform();
				TransformGroup myTransformGroup = new TransformGroup();
				myScaleTransform.ScaleX = cv_video.ActualWidth * scaleFactor / clipImage.Width;
				myScaleTransform.ScaleY = cv_video.ActualHeight * scaleFactor / clipImage.Height;
				int conw = (int)clipImage.Width;
				int conh = (int)clipImage.Height;
				// The limit is recomputed for the new scale. Zooming in clamps only the lower
				// bound. Zooming out pulls dewarp_base_y back inside the narrower range on
				// whichever side it currently sits.
				int offset_y = (int)(((1 - dewarp_scale) * conh / 2) * (direction == 4 ? -1 : 1));
				if (direction == 4) {
					if (dewarp_base_y < offset_y) {
						dewarp_base_y = offset_y;
					}
				} else {
					if (dewarp_base_y > 0) {
						if (dewarp_base_y > offset_y) {
							dewarp_base_y = offset_y;
						}
					} else {
						offset_y *= -1;
						if (dewarp_base_y < offset_y) {
							dewarp_base_y = offset_y;
						}
					}
				}
				myTranslateTransform.X = (-((conw - conw * dewarp_scale) / 2) * myScaleTransform.ScaleX);
				myTranslateTransform.Y = (-(((conh - conh * dewarp_scale) / 2) + dewarp_base_y) * myScaleTransform.ScaleY);
				myTransformGroup.Children.Add(myScaleTransform);
				myTransformGroup.Children.Add(myTranslateTransform);
				clipImage.RenderTransform = myTransformGroup;
				ClipRctGeo.Rect = new Rect(0, 0, cv_video.ActualWidth, cv_video.ActualHeight);
				// The zoom overlay is pinned to the top-left corner so that it lines up with the
				// full-canvas clip.
				Canvas.SetLeft(clipCanvas, 0);
				Canvas.SetTop(clipCanvas, 0);

				Console.WriteLine(string.Format("dewarp_move {0} {1} {2} {3} {4} {5}/{6} {7}x{8} {9} - {10}",
						direction, dewarp_base_y, offset_y, clipCanvas.Width, clipCanvas.Height, dewarp_scale, scaleFactor,
						clipImage.Width, clipImage.Height, myTranslateTransform.X, myTranslateTransform.Y));
			}
		}

		public int get_dewarp_type()
		{
			return dewarp_type;
		}

		public long get_videotime()
		{
			return sinfo.videotime;
		}

		/// <summary>
		/// Handler for tagSTBlock.TextRegionSizeChanged, wired in InitializeElement; it keeps the
		/// background border the same size as the text region.
		/// </summary>
		private void tag_region_size_changed(int width, int height)
		{
			Console.WriteLine(string.Format("tag_region_size_changed {0}x{1}", width, height));
			tagBgBorder.Width = width;
			tagBgBorder.Height = height;
		}

		/// <summary>
		/// Saves a frame with a caption burned in. fmt 2 is read as 24-bit RGB and anything else as
		/// 16-bit 565. The caption text is also the file name, in the form CHnn-name-L- or -P- plus
		/// the time.
		/// </summary>
		private void save_snapshot_file(string imgTime, byte[] img_data, int size, int ww, int hh, int fmt)
		{
			if (print_msg > 0) {
				Console.WriteLine("Core {0} save_snapshot_file", index);
			}

			System.Drawing.Imaging.PixelFormat pixfmt = System.Drawing.Imaging.PixelFormat.Undefined;
			if (fmt == 2) {
				snapBmp = new WriteableBitmap(ww, hh, 96, 96, PixelFormats.Rgb24, null);
				pixfmt = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
			} else {
				snapBmp = new WriteableBitmap(ww, hh, 96, 96, PixelFormats.Bgr565, null);
				pixfmt = System.Drawing.Imaging.PixelFormat.Format16bppRgb565;
			}

			float fsize = 20;
			string stype = "-L-";
			string stime = string.Empty;
			string sfilename = string.Empty;
			DateTime t;
			// If the time does not parse, t stays DateTime.MinValue and the stamp becomes
			// 00010101-000000.
			DateTime.TryParse(imgTime, out t);
			stime = t.Year.ToString("D4") + t.Month.ToString("D2") + t.Day.ToString("D2") + "-" + t.Hour.ToString("D2") + t.Minute.ToString("D2") + t.Second.ToString("D2");
			if (srcType == SourceType.REMOTE_FILE) {
				stype = "-P-";
			}
			// The caption font shrinks for small frames: 10 pt for frames up to 400 px wide that
			// pass the height check, 16 pt for frames under 1280 wide and at most 720 high, and 20
			// pt otherwise.
			if (ww <= 400 && hh <= tagScrollIntervalDef) {
				fsize = 10.0F;
			} else if (ww < 1280 && hh <= 720) {
				fsize = 16.0F;
			}

			int bw = 16;
			if (fmt == 2)
				bw = 24;
			// Bits per row are rounded up to whole bytes, e.g. 640 px at 24 bits gives (15360+7)/8
			// = 1920 bytes. img_data must be laid out with this stride.
			int stride = (ww * bw + 7) / 8;
			snapBmp.Lock();
			snapBmp.WritePixels(new Int32Rect(0, 0, ww, hh), img_data.ToArray(), stride, 0);
			// The GDI+ bitmap wraps the locked WPF back buffer directly, so the text is drawn
			// straight into snapBmp's pixels. This has to happen between Lock and Unlock, with the
			// Graphics and Bitmap disposed before Unlock.
			System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(snapBmp.PixelWidth, snapBmp.PixelHeight,
				snapBmp.BackBufferStride, pixfmt, snapBmp.BackBuffer);
			System.Drawing.Graphics grp = System.Drawing.Graphics.FromImage(bmp);
			System.Drawing.PointF txtPt = new System.Drawing.PointF();
			txtPt.X = fsize * 2;
			// The text origin is placed 2*fsize in from the left and up from the bottom, e.g.
			// fsize 20 on a 1080-high frame gives (40, 1040).
			txtPt.Y = (float)(snapBmp.PixelHeight - txtPt.X);
			sfilename = "CH" + (sinfo.camid + 1).ToString("D2") + "-" + sinfo.cname + stype + stime;
			grp.DrawString(sfilename, new System.Drawing.Font("Arial", fsize), new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 0, 0)), txtPt);
			grp.Dispose();
			bmp.Dispose();
			// Marking the full area dirty before Unlock makes WPF pick up the pixels changed by
			// both WritePixels and GDI+.
			snapBmp.AddDirtyRect(new Int32Rect(0, 0, ww, hh));
			snapBmp.Unlock();

			// The encoder works on a copy, so later writes into snapBmp cannot change what is
			// saved.
			BitmapSource cloned = snapBmp.Clone();
			// A backslash is inserted here, while the overload below concatenates snapShotPath
			// directly.
			string pathfilename = snapShotPath + @"\" + sfilename + snapShotExt;
			if (print_msg > 0) {
				Console.WriteLine("save file {0}", pathfilename);
			}
			// FileMode.Create overwrites an existing file with the same name. Any unknown
			// extension falls through to JPEG.
			using (FileStream fileStream = new FileStream(pathfilename, FileMode.Create)) {
				if (snapShotExt == ".gif") {
					GifBitmapEncoder encoder = new GifBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(cloned));
					encoder.Save(fileStream);
					fileStream.Close();
				} else if (snapShotExt == ".bmp") {
					BmpBitmapEncoder encoder = new BmpBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(cloned));
					encoder.Save(fileStream);
					fileStream.Close();
				} else if (snapShotExt == ".png") {
					PngBitmapEncoder encoder = new PngBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(cloned));
					encoder.Save(fileStream);
					fileStream.Close();
				} else if (snapShotExt == ".tiff") {
					TiffBitmapEncoder encoder = new TiffBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(cloned));
					encoder.Save(fileStream);
					fileStream.Close();
				} else {
					JpegBitmapEncoder encoder = new JpegBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(cloned));
					encoder.Save(fileStream);
					fileStream.Close();
				}
			}
		}

		/// <summary>
		/// Saves a frame with no caption, named from snapShotFilename or a fresh GUID when that is
		/// empty. It then reports the path through snapshotcb3. Errors while writing the file are
		/// not caught here.
		/// </summary>
		private void save_snapshot_file(byte[] img_data, int size, int ww, int hh, int fmt)
		{
			if (print_msg > 0) {
				Console.WriteLine(string.Format("Core {0} save_snapshot_file", index));
			}

			if (fmt == 2) {
				snapBmp = new WriteableBitmap(ww, hh, 96, 96, PixelFormats.Rgb24, null);
			} else {
				// The 16-bit path uses Bgr565 to match the Format16bppRgb565 layout expected by
				// the other overload.
				snapBmp = new WriteableBitmap(ww, hh, 96, 96, PixelFormats.Bgr565, null); //this supports windows more than bgr555
			}

			string sfilename = snapShotFilename;
			if (string.IsNullOrEmpty(sfilename)) {
				sfilename = Guid.NewGuid().ToString();
			}

			int bw = 16;
			if (fmt == 2)
				bw = 24;
			int stride = (ww * bw + 7) / 8;
			snapBmp.Lock();
			snapBmp.WritePixels(new Int32Rect(0, 0, ww, hh), img_data.ToArray(), stride, 0);
			snapBmp.AddDirtyRect(new Int32Rect(0, 0, ww, hh));
			snapBmp.Unlock();

			BitmapSource cloned = snapBmp.Clone();
			// No separator is added, so snapShotPath must already end with one for the file to
			// land inside that folder.
			string pathfilename = snapShotPath + sfilename + snapShotExt;
			if (print_msg > 0) {
				Console.WriteLine("save file {0}", pathfilename);
			}
			using (FileStream fileStream = new FileStream(pathfilename, FileMode.Create)) {
				if (snapShotExt == ".gif") {
					GifBitmapEncoder encoder = new GifBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(cloned));
					encoder.Save(fileStream);
					fileStream.Close();
				} else if (snapShotExt == ".bmp") {
					BmpBitmapEncoder encoder = new BmpBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(cloned));
					encoder.Save(fileStream);
					fileStream.Close();
				} else if (snapShotExt == ".png") {
					PngBitmapEncoder encoder = new PngBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(cloned));
					encoder.Save(fileStream);
					fileStream.Close();
				} else if (snapShotExt == ".tiff") {
					TiffBitmapEncoder encoder = new TiffBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(cloned));
					encoder.Save(fileStream);
					fileStream.Close();
				} else {
					JpegBitmapEncoder encoder = new JpegBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(cloned));
					encoder.Save(fileStream);
					fileStream.Close();
				}
			}

			// An exception from the callback is logged and swallowed, so the reset of the one-shot
			// request fields below still runs.
			try {
				Console.WriteLine(string.Format("Core {0} trigger snapshotcb3 {1} {2}", index, snapShotObjPos, pathfilename));
				snapshotcb3(snapShotObjPos, pathfilename, snapShotOpenDlg);
			} catch (Exception ex) {
				Console.WriteLine(string.Format("Core {0} snapshotcb3 got {1}", index, ex.Message));
			}
			// The dialog flag and file name apply to a single snapshot only; clearing them makes
			// the next request fall back to a GUID name.
			snapShotOpenDlg = 0;
			snapShotFilename = string.Empty;
		}

		/// <summary>
		/// Builds the visual tree once, guarded by m_Loaded. The Z order is video and PTZ rectangle
		/// at 0, zoom overlay at 1, tag background at 2 and tag text at 3, so the tag stays
		/// readable over a zoomed view.
		/// </summary>
		private void InitializeElement()
		{
			if (m_Loaded == false) {
				grid_root.Width = eleWidth;
				grid_root.Height = eleHeight;

				grid_root.MouseLeftButtonUp += new MouseButtonEventHandler(left_mouse_up);
				grid_root.MouseRightButtonUp += new MouseButtonEventHandler(right_mouse_up);
				grid_root.MouseLeftButtonDown += new MouseButtonEventHandler(left_mouse_down);

				// Only index 0 or 129 and above get the silver-to-white gradient on dp_1.
				if (index == 0 || index >= 129) {
					LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
					linearGradientBrush.StartPoint = new Point(0, 0);
					linearGradientBrush.EndPoint = new Point(0, 1);
					linearGradientBrush.GradientStops.Add(new GradientStop(Colors.Silver, 0));
					linearGradientBrush.GradientStops.Add(new GradientStop(Colors.White, 1));
					dp_1.Background = linearGradientBrush;
				}

				// Removing the handler before adding it stops it being attached twice.
				cv_video.IsVisibleChanged -= cv_video_IsVisibleChanged;
				cv_video.IsVisibleChanged += cv_video_IsVisibleChanged;

				cv_video.Children.Add(videoImage);
				cv_video.Margin = new Thickness(0);

				//Ptz Select Rectangle
				ptzRect.Stroke = Brushes.CornflowerBlue;
				ptzRect.StrokeThickness = 2;
				ptzRect.Width = 0;
				ptzRect.Height = 0;
				cv_video.Children.Add(ptzRect);
				Canvas.SetLeft(ptzRect, 0);
				Canvas.SetTop(ptzRect, 0);

				//TagBlock
				int tagWidth = eleWidth - 10;
				// This uses the same sizing rule as set_tag_linenum, so both give the same height
				// for the same line count.
				int tagHeight = eleHeight / tagHeightDiv * tagLineNumber;

				tagSTBlock.ForeColor = new SolidColorBrush(Color.FromRgb(0, 0xff, 0)); //byte r,g,b
				tagSTBlock.FontFamily = tagFont;

				tagBgBorder.Width = tagWidth;
				tagBgBorder.Height = tagHeight;
				// The background starts fully transparent until set_tag_background gives it an
				// opacity.
				tagBgBorder.Opacity = 0.0;

				tagSTBlock.Width = tagWidth;
				tagSTBlock.Height = tagHeight;

				Canvas.SetLeft(tagBgBorder, 10.0);
				Canvas.SetTop(tagBgBorder, 10.0);
				Canvas.SetLeft(tagSTBlock, 10.0);
				Canvas.SetTop(tagSTBlock, 10.0);

				cv_video.Children.Add(tagBgBorder);
				cv_video.Children.Add(tagSTBlock);
				Panel.SetZIndex(tagBgBorder, 2);
				Panel.SetZIndex(tagSTBlock, 3);
				tagSTBlock.TextRegionSizeChanged -= tag_region_size_changed;
				tagSTBlock.TextRegionSizeChanged += tag_region_size_changed;

				//Digital zoom in Rect
				cv_video.Background = Brushes.Black;
				clipImage.Cursor = Cursors.SizeAll;
				clipCanvas.Children.Add(clipImage);
				clipCanvas.Background = new SolidColorBrush(Colors.Black);
				clipCanvas.Margin = new Thickness(0);
				cv_video.Children.Add(clipCanvas);
				clipCanvas.SetValue(Panel.ZIndexProperty, 1);
				Canvas.SetLeft(clipCanvas, 0);
				Canvas.SetTop(clipCanvas, 0);
				// The same RectangleGeometry serves as the Path's outline and as the canvas clip,
				// so setting its Rect moves the visible area and the border together.
				ClipRctGeo.Rect = new Rect();
				ClipPath.Stroke = Brushes.Gainsboro;
				ClipPath.StrokeThickness = 2;
				ClipPath.Data = ClipRctGeo;
				clipCanvas.Children.Add(ClipPath);
				clipCanvas.Clip = ClipRctGeo;

				//Image mouse event
				cv_video.MouseLeftButtonDown += new MouseButtonEventHandler(cv_video_mouse_left_down);
				cv_video.MouseMove += new MouseEventHandler(cv_video_mouse_move);
				cv_video.MouseLeftButtonUp += new MouseButtonEventHandler(cv_video_mouse_left_up);
				cv_video.MouseRightButtonUp += new MouseButtonEventHandler(cv_video_mouse_right_up);
				cv_video.MouseWheel += new MouseWheelEventHandler(cv_video_mouse_wheel);
				// clipCanvas sits above the video, so it gets its own move, wheel and right-up
				// handlers.
				clipCanvas.MouseMove += new MouseEventHandler(clipCanvas_mouse_move);
				clipCanvas.MouseWheel += new MouseWheelEventHandler(cv_video_mouse_wheel);
				clipCanvas.MouseRightButtonUp += new MouseButtonEventHandler(cv_video_mouse_right_up);
			}
		}

		/// <summary>
		/// With dewarp_type 0, a selection larger than 25x25 becomes a 1.25x zoom window over that
		/// area; a smaller one is discarded. Other types commit the live dewarp position as the new
		/// base.
		/// </summary>
		private void cv_video_mouse_left_up(object sender, MouseButtonEventArgs e)
		{
			rectDrawing = false;
			if (dewarp_type == 0) { //PTZ toppest
				if (ptzRect.Width > 25 && ptzRect.Height > 25) {
					// centerP is used as a swap temporary here, so startPoint becomes the top-left
					// corner whatever way the user dragged.
					if (endPoint.X < startPoint.X) {
						centerP.X = startPoint.X;
						startPoint.X = endPoint.X;
						endPoint.X = centerP.X;
					}
					if (endPoint.Y < startPoint.Y) {
						centerP.Y = startPoint.Y;
						startPoint.Y = endPoint.Y;
						endPoint.Y = centerP.Y;
					}
					clipCanvas.Visibility = Visibility.Visible;
					centerP.X = (startPoint.X + endPoint.X) / 2;
					centerP.Y = (startPoint.Y + endPoint.Y) / 2;
					// startPoint was stored relative to the canvas, so in panel mode 1 the status
					// panel height is added back before the OS cursor is moved to the selection
					// centre.
					Point screenP = this.PointToScreen(centerP);
					if (myVideoStatusPanelMode == 1)
						screenP.Y += (double)dp_1.ActualHeight;
					NativeMethods.SetCursorPos((int)screenP.X, (int)screenP.Y);

					ptzRect.Visibility = Visibility.Hidden;
					clipCanvas.Width = ptzRect.Width;
					clipCanvas.Height = ptzRect.Height;
					minPtzRect.Width = ptzRect.Width;
					minPtzRect.Height = ptzRect.Height;

					scaleFactor = 1.25;
					ScaleTransform myScaleTransform = new ScaleTransform();
					TranslateTransform myTranslateTransform = new TranslateTransform();
					TransformGroup myTransformGroup = new TransformGroup();
					myScaleTransform.ScaleX = cv_video.ActualWidth * scaleFactor / (double)clipImage.Width;
					myScaleTransform.ScaleY = cv_video.ActualHeight * scaleFactor / (double)clipImage.Height;
					// For example, with a canvas 800 wide and a start X of 100, the result is
					// -(100*1.25 + 0.25*800/4) = -(125 + 50) = -175.
					myTranslateTransform.X = -(startPoint.X * scaleFactor + (scaleFactor - 1.0) * cv_video.ActualWidth / 4.0);
					myTranslateTransform.Y = -(startPoint.Y * scaleFactor + (scaleFactor - 1.0) * cv_video.ActualHeight / 4.0);
					myTransformGroup.Children.Add(myScaleTransform);
					myTransformGroup.Children.Add(myTranslateTransform);
					clipImage.RenderTransform = myTransformGroup;
					// The clip and the overlay position both follow the selection, so the zoomed
					// content appears exactly where the rectangle was drawn.
					ClipRctGeo.Rect = new Rect(0, 0, ptzRect.Width, ptzRect.Height);
					Canvas.SetLeft(clipCanvas, startPoint.X);
					Canvas.SetTop(clipCanvas, startPoint.Y);
				} else {
					ptzRect.Width = ptzRect.Height = 0;
				}
			} else {
				dewarp_base_pos = dewarp_pos;
			}
		}

		/// <summary>
		/// For type 0 the wheel changes scaleFactor in 0.25 steps, capped at 16 going up and
		/// stopping at 1.5 going down. Other types zoom the dewarp view; that branch steps by
		/// dewarp_scale_step, not by the 5 passed in.
		/// </summary>
		private void cv_video_mouse_wheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Delta > 0) {
				if(dewarp_type== 0) {
					if (scaleFactor < 16) {
						scaleFactor += 0.25;
						ChangeMagnifierSize(1);
					}
				} else {
					dewarp_move(4, 5);
				}
			} else {
				if (dewarp_type == 0) {
					if (scaleFactor > 1.5) {
						scaleFactor -= 0.25;
						ChangeMagnifierSize(-1);
					}
				} else {
					dewarp_move(5, 5);
				}
			}
		}

		/// <summary>
		/// Clears the selection and hides the zoom overlay; scaleFactor and the image transform are
		/// left as they were.
		/// </summary>
		private void cv_video_mouse_right_up(object sender, MouseButtonEventArgs e)
		{
			ptzRect.Width = 0;
			ptzRect.Height = 0;
			clipCanvas.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Maps where the mouse lies relative to a centre into eight sectors, 0 = north clockwise
		/// to 7 = northwest, with screen Y growing downward. 0.414 and 2.414 are tan 22.5 and tan
		/// 67.5 degrees, the sector boundaries.
		/// </summary>
		private int ptz_direction(Point mp, Point cp)
		{
			int direction = 0;
			double tanValue = 0;
			if (mp.X == cp.X) {//vertical
				if (mp.Y < cp.Y) { //north
					direction = 0;
				} else {//south
					direction = 4;
				}
			} else if (mp.Y == cp.Y) {//horizontal
				if (mp.X > cp.X) { //east
					direction = 2;
				} else { //west
					direction = 6;
				}
			} else if (mp.X > cp.X) {
				// For example, a mouse at (150,80) with the centre at (100,100) gives -20/50 =
				// -0.4, which is above -0.414, so the result is east (2).
				tanValue = (mp.Y - cp.Y) / (mp.X - cp.X);
				if (tanValue > 2.414) { //south
					direction = 4;
				} else if (tanValue > 0.414) { //southeast
					direction = 3;
				} else if (tanValue > -0.414) { //east
					direction = 2;
				} else if (tanValue > -2.414) { //northeast
					direction = 1;
				} else { //north
					direction = 0;
				}
			} else {
				// Dividing by cp.X - mp.X keeps the divisor positive, so on the left side a
				// positive value still means below the centre.
				tanValue = (mp.Y - cp.Y) / (cp.X - mp.X);
				if (tanValue > 2.414) { //south
					direction = 4;
				} else if (tanValue > 0.414) { //southwest
					direction = 5;
				} else if (tanValue > -0.414) { //west
					direction = 6;
				} else if (tanValue > -2.414) { //northwest
					direction = 7;
				} else { //north
					direction = 0;
				}
			}

			return direction;
		}

		private void left_mouse_up(object sender, RoutedEventArgs e)
		{
			if (print_msg > 0) {
				Console.WriteLine(
					"Core {0} left_mouse_up {1} isnosig = {2} sinfo.frame_t = {3} decodemode = {4} videoImage.source = {5} videoBmp = {6}",
					index,
					sinfo.camid,
					client == null ? "client is null" : client.is_no_signal() ? "nosignal" : "signal",
					sinfo.videotime,
					decodeMode,
					videoImage.Source == ResourceGlobal.Instance.MyConn ? "Conn" :
						videoImage.Source == ResourceGlobal.Instance.MyNosig ? "nosig" : 
						videoImage.Source == videoBmp ? "videobmp" : "unknown",
					videoBmp == null ? "null" : "valid"
					);
				Console.WriteLine("Core {0} {1}x{2} decoded_num {3} rec_stat {4} name {5} motstat {6}-{7}.",
					index, sinfo.width, sinfo.height, sinfo.dec_vframe_num, sinfo.rec_stat, sinfo.cname,
					sinfo.mot_stat, m_caminfo.MyMotionStat);
			}
			// The drag state and cursor are reset before the camid check, so even clicks on an
			// empty slot end a drag.
			leftDown = 0;
			Mouse.OverrideCursor = null;
			if (sinfo.camid == -1) {
				e.Handled = true;
				return;
			}
			// Exceptions from MouseUpHandler are ignored so the click handling below still runs.
			try {
				MouseUpHandler(sinfo.url, sinfo.camid);
			} catch (Exception) {
			}
			timeCur = DateTime.Now;
			leftClick = enStatLeftClick.CLICKED;
			// Ticks are 100 ns, so dividing by 100000 gives 10 ms units; a span under 40 means two
			// releases within 400 ms count as a double click.
			long tValue = timeCur.Ticks - timeBase.Ticks;
			int direction = 0;
			// Both points are in this control's coordinates, and the centre's Y includes a 30 px
			// addition.
			Point centerP = new Point(cv_video.ActualWidth / 2, (cv_video.ActualHeight + 30) / 2);
			Point currP = Mouse.GetPosition(this);
			// Mode 1 clamps clicks on the status panel to the top edge, and mode 3 clamps clicks
			// below the video to its bottom edge.
			if (myVideoStatusPanelMode == 1) {
				if (currP.Y < dp_1.ActualHeight)
					currP.Y = 0;
			} else if (myVideoStatusPanelMode == 3) {
				if (currP.Y > cv_video.ActualHeight)
					currP.Y = cv_video.ActualHeight;
			}
			// The first release only records its time. A double click sends no PTZ command for its
			// second release, but the first release already sent one.
			if (lastLeftUpTicks == 0) {
				lastLeftUpTicks = tValue;
			} else {
				long span = (tValue - lastLeftUpTicks) / 100000;
				lastLeftUpTicks = tValue;
				if (span < 40 && lscalecb != null) { //double left click
					leftClick = enStatLeftClick.DBL_CLICKED;
					lscalecb(this);
				}
			}

			if (srcType == SourceType.LAN_RTSP) {
				if (leftClick == enStatLeftClick.CLICKED && controlptzcb != null) {
					direction = ptz_direction(currP, centerP);
					controlptzcb(sinfo.camid, direction);
				}
			}

			// The event is left unhandled so it keeps routing up the tree.
			e.Handled = false;

			// On loss of signal the frame is dropped and m_VideoSourceIsSetToNull is set, then
			// display_stat_image(0) is called.
			if (client != null && client.is_no_signal()) {
				videoImage.Source = null;

				m_VideoSourceIsSetToNull = true;
				display_stat_image(0);
			}
		}

		/// <summary>
		/// Starts a drag by storing startPoint in video-canvas coordinates; in mode 1 the status
		/// panel height is subtracted, and a press on the panel maps to 0.
		/// </summary>
		private void left_mouse_down(object sender, RoutedEventArgs e)
		{
			if (sinfo.camid == -1) {
				e.Handled = true;
				return;
			}
			if (print_msg > 0) {
				Console.WriteLine(string.Format("Core {0} left_mouse_down. decodeMode = {1}", index, decodeMode));
			}
			leftDown = 1;
			startPoint = Mouse.GetPosition(this);
			if (myVideoStatusPanelMode == 1) {
				if (startPoint.Y < dp_1.ActualHeight)
					startPoint.Y = 0;
				else
					startPoint.Y -= dp_1.ActualHeight;
			} else if (myVideoStatusPanelMode == 3) {
				if (startPoint.Y > cv_video.ActualHeight)
					startPoint.Y = cv_video.ActualHeight;
			}
			// A move cursor is shown only while a selection rectangle exists, and left_mouse_up
			// clears it.
			if (ptzRect.Width > 0) {
				Mouse.OverrideCursor = Cursors.SizeAll;
			}
			// Marking the press handled stops it from routing further up the tree.
			e.Handled = true;
		}
	}
}
