/*
 * Receives a raw camera frame, copies it into a WPF bitmap and stamps a red caption onto its
 * pixels through a GDI+ Bitmap that shares the bitmap's back buffer, then shows it stretched over
 * the canvas and lets the user save it. snap_shot_callback fills camId, camName, imgTime, fileName
 * and snapBmp. save_click reads those fields, takes the directory from the folder dialog and the
 * format from fileExt, which the extension combo box sets. The caption text is also the saved
 * file's base name. Loading the page or cancelling runs reset, which drops the bitmap.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Media;
using System.Windows.Media;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Threading;

namespace Window_Main_Control
{
    /// <summary>
    /// page_snapshot.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class page_snapshot : Page
    {
        /// <summary>
        /// -1 after reset; cameras are numbered from zero here and shown as camId + 1.
        /// </summary>
        private int camId = -1;
        private string camName = string.Empty;
        private string imgTime = string.Empty;
        private string fileName = string.Empty;
        /// <summary>
        /// Set from the combo box text; save_click matches it exactly against ".gif", ".bmp",
        /// ".png" and ".tiff", and encodes anything else as JPEG.
        /// </summary>
        private string fileExt = ".jpg";
        private string dstDir = string.Empty;
        private WriteableBitmap snapBmp = null;
        /// <summary>
        /// Kept for the page's lifetime because save_click reads SelectedPath from it rather than
        /// from the text box.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

        /// <summary>
        /// Show is invoked with 1 and Cancel with 0.
        /// </summary>
        public delegate void ButtonClickEventHandler(int mode);
        public ButtonClickEventHandler ButtonCancelClickHandler = null;
        public ButtonClickEventHandler ButtonShowClickHandler = null;

        public page_snapshot()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// fmt 2 means 24-bit RGB and any other value means 16-bit RGB565. The size argument is
        /// only logged. Any exception is caught and logged, leaving the previous image on screen.
        /// </summary>
        public void snap_shot_callback(int camid, string cam_name, string image_time, byte[] img_data, int size, int ww, int hh, int fmt)
        {
            System.Console.WriteLine("page_snapshot snap_shot_callback camId = {0} camname = {1} image_time = {2} size = {3} ww = {4} hh = {5} fmt == {6}.", camid, cam_name, image_time, size, ww, hh, fmt);
            try
            {
                // Called before anything else, so a null handler throws straight into the catch
                // and no image is built.
                ButtonShowClickHandler(1);
                camId = camid;
                camName = cam_name;
                imgTime = image_time;
                System.Drawing.Imaging.PixelFormat format = System.Drawing.Imaging.PixelFormat.Undefined;

                if (fmt == 2)
                {
                    snapBmp = new WriteableBitmap(ww, hh, 96, 96, System.Windows.Media.PixelFormats.Rgb24, null);
                    format = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                }
                else
                {
                    snapBmp = new WriteableBitmap(ww, hh, 96, 96, System.Windows.Media.PixelFormats.Bgr565, null);
                    format = System.Drawing.Imaging.PixelFormat.Format16bppRgb565;
                }
                float fsize = 20.0f;
                string type = "-L-";
                string strTime = string.Empty;
                DateTime dt;

                // A failed parse leaves dt at DateTime.MinValue, so the stamp becomes
                // "00010101-000000".
                DateTime.TryParse(imgTime, out dt);
                strTime = dt.Year.ToString("D4") + dt.Month.ToString("D2") + dt.Day.ToString("D2") + "-" + dt.Hour.ToString("D2") + dt.Minute.ToString("D2") + dt.Second.ToString("D2");

                if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
                {
                    type = "-P-";
                }

                // Font size by frame size: 352x288 gives 10, 640x480 gives 16, and 1920x1080 falls
                // through to 20.
                if (ww <= 400 && hh <= 300)
                {
                    fsize = 10.0f;
                }
                else if (ww < 1280 && hh <= 720)
                {
                    fsize = 16.0f;
                }

                int bpp = 16;
                if (fmt == 2)
                {
                    bpp = 24;
                }
                // Bytes per source row, assuming rows are tightly packed: 640 wide at 24 bpp gives
                // (15360+7)/8 = 1920, and at 16 bpp gives 1280. img_data must hold at least
                // dataStride * hh bytes.
                int dataStride = (ww * bpp + 7) / 8;

                // The back buffer stays locked while GDI+ draws into it. The Bitmap wraps the
                // BackBuffer pointer with the same stride and matching pixel format, so the text
                // lands directly in the WPF pixels. It is disposed before Unlock, and the dirty
                // rect makes WPF redraw.
                snapBmp.Lock();
                snapBmp.WritePixels(new Int32Rect(0, 0, ww, hh), img_data.ToArray(), dataStride, 0);
                Bitmap bmp = new Bitmap(snapBmp.PixelWidth, snapBmp.PixelHeight, snapBmp.BackBufferStride, format, snapBmp.BackBuffer);
                System.Drawing.Graphics dc = System.Drawing.Graphics.FromImage(bmp);
                System.Drawing.PointF drawPoint = new System.Drawing.PointF();
                // The text sits two font sizes in from the left and up from the bottom; for fsize
                // 16 on a 480-high frame that is (32, 448).
                drawPoint.X = fsize*2;
                drawPoint.Y = snapBmp.PixelHeight-drawPoint.X;
                // For camid 0, camName "Door" and live mode this gives "CH01-Door-L-" followed by
                // the time stamp.
                fileName = "CH"+(camid+1).ToString("D2")+"-"+camName+type+strTime;
                dc.DrawString(fileName, new System.Drawing.Font("Arial", fsize), new SolidBrush(System.Drawing.Color.FromArgb(255, 0, 0)), drawPoint);
                dc.Dispose();
                bmp.Dispose();
                snapBmp.AddDirtyRect(new Int32Rect(0, 0, ww, hh));
                snapBmp.Unlock();

                image_image.Source = snapBmp;
                image_image.Width = ww;
                image_image.Height = hh;

                System.Windows.Media.ScaleTransform trans = new ScaleTransform();
                System.Windows.Media.TransformGroup group = new TransformGroup();
                // Each axis is scaled separately so the image fills the canvas, which can change
                // the aspect ratio. It uses the canvas's laid-out size at the moment of the
                // callback.
                double scaleX = canvas_image.ActualWidth / image_image.Width;
                double scaleY = canvas_image.ActualHeight / image_image.Height;
                trans.ScaleX = scaleX;
                trans.ScaleY = scaleY;
                group.Children.Add(trans);
                image_image.RenderTransform = group;
                image_image.InvalidateVisual();
                System.Console.WriteLine("page_snapshot snap_shot_callback {0} {1} {2}", ww, hh, fmt);
            }
            catch (Exception exp)
            {
                System.Console.WriteLine("snap_shot_callback exception {0}", exp.Message);
            }
        }

        /// <summary>
        /// Reapplies the localized captions; call it after the resource culture changes.
        /// </summary>
        public void update_locale()
        {
            label_target.Content = Properties.Resources.string_export_target_path;
            btn_save.Content = Properties.Resources.string_snap_save;
            btn_exit.Content = Properties.Resources.string_snap_exit;
        }

        private void Page_Snapshot_Loaded(object sender, RoutedEventArgs e)
        {
            this.reset();
        }

        /// <summary>
        /// fileName and fileExt are not cleared, so the last name and format survive.
        /// </summary>
        private void reset()
        {
            camId = -1;
            camName = string.Empty;
            imgTime = string.Empty;
            dstDir = string.Empty;
            snapBmp = null;
        }

        private void save_click(object sender, RoutedEventArgs e)
        {
            // The text box is only checked for emptiness; the directory actually used comes from
            // the dialog.
            if (string.IsNullOrEmpty(tbox_dst.Text))
            {
                MessageBox.Show(Properties.Resources.string_export_err_null_path);
                return;
            }
            // Writability test: a temporary file is created, closed and deleted in the target
            // directory. Any failure leads to the read-only message instead of an encoding error
            // later.
            bool write_probe = false;
            FileStream fs = null;
            dstDir = dlg.SelectedPath;
            DateTime dt;
            DateTime.TryParse(imgTime, out dt);
            // The probe name is camId + 1, an underscore and the capture time in ticks, e.g. "1_"
            // plus ticks for camera 0.
            string probe = dstDir + "\\" + (camId + 1).ToString() + "_" + dt.Ticks.ToString();
            try
            {
                fs = new FileStream(probe, FileMode.OpenOrCreate);
                fs.Close();
                fs = null;
                File.Delete(probe);
                write_probe = true;
                
            }
            catch (Exception se)
            {
                System.Console.WriteLine("se.Message {0}",se.Message);
                if(fs != null)
                    fs.Close();
            }

            if (write_probe == false)
            {
                MessageBox.Show(Properties.Resources.string_export_err_path_readonly);
                return;
            }

            try
            {
                if (snapBmp == null)
                {
                    MessageBox.Show("null bitmap");
                    return;
                }

                // The encoder works on a copy, not on the displayed WriteableBitmap.
                BitmapSource currentWpfImage = snapBmp.Clone();
                string dstFile = dstDir + "\\" + fileName + fileExt;
                System.Console.WriteLine("save file {0}", dstFile);

                // FileMode.Create overwrites an existing file, so two captures with the same
                // camera, mode and second replace each other.
                using (FileStream stream = new FileStream(dstFile, FileMode.Create))
                {
                    if (fileExt == ".gif")
                    {
                        GifBitmapEncoder encoder = new GifBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(currentWpfImage));
                        encoder.Save(stream);
                        stream.Close();
                    }
                    else if (fileExt == ".bmp")
                    {
                        BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(currentWpfImage));
                        encoder.Save(stream);
                        stream.Close();
                    }
                    else if (fileExt == ".png")
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(currentWpfImage));
                        encoder.Save(stream);
                        stream.Close();
                    }
                    else if (fileExt == ".tiff")
                    {
                        TiffBitmapEncoder encoder = new TiffBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(currentWpfImage));
                        encoder.Save(stream);
                        stream.Close();
                    }
                    else
                    {
                        JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                        // 100 is the highest JPEG quality the encoder accepts.
                        encoder.QualityLevel = 100;
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(currentWpfImage));
                        encoder.Save(stream);
                        stream.Close();
                    }
                }
            }
            catch (Exception se)
            {
                System.Console.WriteLine("save_click exception = {0}", se.Message);
                MessageBox.Show(se.Message);
            }
        }

        private void cancel_click(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("page_snapshot cancel_click");
            reset();
            try
            {
                // Exceptions, including a null handler, are swallowed so cancelling always
                // completes after reset.
                ButtonCancelClickHandler(0);
            }
            catch (Exception)
            {
            }
        }

        private void path_picker_click(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("path_picker_click");
            
            // Only an OK result with a non-empty path updates the text box; the dialog keeps its
            // last selection for later saves.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(dlg.SelectedPath))
            {
                tbox_dst.Text = dlg.SelectedPath;
                
            }
            
        }

        private void fext_selection_changed(object sender, SelectionChangedEventArgs e)
        { 
            // File extension
            ComboBoxItem extitem = this.cbox_fext.SelectedItem as ComboBoxItem;
            // Expects each item to be a ComboBoxItem whose content is the extension text,
            // including the dot.
            fileExt = extitem.Content.ToString();
        }
    }
}
