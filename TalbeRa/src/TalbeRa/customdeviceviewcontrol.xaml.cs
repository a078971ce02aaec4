/*
 * Hosts tree views whose selected entries can be dragged out, and exposes a header string, a
 * visibility flag and a list of Folder objects as dependency properties so the XAML can bind them.
 * A press on tview_device records a start point in tview_start. A preview mouse move past the
 * system drag distance calls StartDrag, which packages the selected TreeViewItem and runs a
 * blocking drag. tviewdragging stays true while that drag runs. Separately, moving over items of
 * tview with the left button held drags its selected item and logs its name by view-model type.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;

using System.Drawing;
using System.Drawing.Imaging;



namespace TalbeRa
{
    public partial class CustomDeviceViewControl : UserControl
    {
        //드래그 시작 위치
        private System.Windows.Point tview_start;
        /// <summary>
        /// Set true by StartDrag so that the move handler does not begin a second drag while one is
        /// in progress; it is reset on every exit from StartDrag.
        /// </summary>
        private bool tviewdragging;

        // 사용자 컨트롤 설정 변수
        public String myDeviceViewHeader
        {
            get { return (String)GetValue(myDeviceViewHeaderProperty); }
            set { SetValue(myDeviceViewHeaderProperty, value); }
        }

        // Using a DependencyProperty as the backing store for myDeviceViewHeader.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty myDeviceViewHeaderProperty =
            DependencyProperty.Register("myDeviceViewHeader", typeof(String), typeof(CustomDeviceViewControl), new PropertyMetadata(null));

        //트리뷰 visibility 속성
        public bool myDeviceViewVisible
        {
            // Reads false until assigned, since the registered metadata default is false.
            get { return (bool)GetValue(myDeviceViewVisibleProperty); }
            set { SetValue(myDeviceViewVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for myDeviceViewVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty myDeviceViewVisibleProperty =
            DependencyProperty.Register("myDeviceViewVisible", typeof(bool), typeof(CustomDeviceViewControl), new PropertyMetadata(false));

        /// <summary>
        /// 사용자 컨트롤 데이터 컨텍스트 속성
        /// </summary>
        public List<Folder> myDataContext  
        {
            // Returns null until assigned, because the registered default is null.
            get { return (List<Folder>)GetValue(myDataContextProperty); }
            set { SetValue(myDataContextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for myDataContext.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty myDataContextProperty  =
            DependencyProperty.Register("myDataContext", typeof(List<Folder>), typeof(CustomDeviceViewControl), new PropertyMetadata(null));

        /// <summary> 
        /// 컨트롤 초기화
        /// </summary>
        public CustomDeviceViewControl()
        {
            // Builds the XAML-defined tree, creating the tview_device and tview elements that the
            // handlers below use.
            InitializeComponent();
        }

        /// <summary> 
        /// 트리뷰에 마우스 다운
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //드래그 시작 위치를 기록
            tview_start = Mouse.GetPosition(this);
        }

        /// <summary> 
        /// 트리뷰에 마우스 이동
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            //마우스 좌버튼이 눌려있고 tviewdragging = false 이고 마우스를 설정 거리만큼 이동한 경우 드래깅 시작
            if (e.LeftButton == MouseButtonState.Pressed && tviewdragging == false)
            {
                // Measured relative to this control, the same reference as tview_start, so the two
                // points can be subtracted.
                System.Windows.Point position = Mouse.GetPosition(this);
                // Either axis alone can trigger the drag, and the comparison is strict: with a
                // threshold of 4 and a start X of 10, X 15 starts a drag but X 14 does not.
                if (Math.Abs(position.X - tview_start.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - tview_start.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    StartDrag(sender, e);
                }
            }
        }

        /// <summary>
        /// Packages the selected tree item as drag data and blocks in DoDragDrop until the drop
        /// completes or is cancelled.
        /// </summary>
        private void StartDrag(object sender, MouseEventArgs e)
        {
            tviewdragging = true;

            //드랍데이터 생성
            TreeViewItem item = tview_device.SelectedItem as TreeViewItem;
            // When the tree is populated through bound data, SelectedItem is the data object
            // rather than a TreeViewItem, so the cast yields null and no drag starts.
            if (item == null)
            {
                tviewdragging = false;
                return;
            }
            DataObject dataObject;
            dataObject = new DataObject(item);
            // The text payload comes from the item's Tag, so any draggable item needs a Tag.
            dataObject.SetData(DataFormats.StringFormat, item.Tag.ToString());
            // Under the "Object" key, drop targets receive the control that raised the mouse
            // event.
            dataObject.SetData("Object", sender);

            Console.WriteLine("CustomDeviceList before dodragdrop");

            // Only a move effect is offered, and the call does not return until the drag ends.
            DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move);

            Console.WriteLine("CustomDeviceList after dodragdrop");

            //드레깅 끝
            tviewdragging = false;
        }

        /// <summary>
        /// The per-item drag handlers only log the item and its header; they neither read the data
        /// nor set e.Effects.
        /// </summary>
        private void treeviewItem_DragEnter(object sender, DragEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            Console.WriteLine("tviewitem_DragEnter item {0}:{1}", item, item.Header.ToString());
        }

        private void treeviewItem_DragLeave(object sender, DragEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            Console.WriteLine("tviewitem_DragLeave item {0}:{1}", item, item.Header.ToString());
        }

        private void treeviewItem_Drop(object sender, DragEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            Console.WriteLine("tviewitem_DragDrop item {0}:{1}", item, item.Header.ToString());
        }

        private void treeviewItem_MouseMove(object sender, MouseEventArgs e)
        {
            Object item = tview.SelectedItem;
            if (item == null)
            {
                Console.WriteLine("treeviewItem_MouseMove selected null, return");
                return;
            }
            
            // Unlike the preview handler, this applies no minimum drag distance, so any move with
            // the button held starts a drag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DataObject dataObject = new DataObject(item);
                // Here "Object" holds the selected data item itself, not the sender.
                dataObject.SetData("Object", item);
                DragDrop.DoDragDrop(tview, dataObject, DragDropEffects.Move);
                Console.WriteLine("treeviewItem_MouseMove dropped");

                // These checks are independent ifs, so an item matching several view-model types
                // is logged once for each.
                if (item is TreeViewServerViewModel)
                {
                    Console.WriteLine("treeviewItem_MouseMove server name {0}", (item as TreeViewServerViewModel).ServerName);
                }
                if (item is TreeViewCameraViewModel)
                {
                    Console.WriteLine("treeviewItem_MouseMove camera name {0}", (item as TreeViewCameraViewModel).CameraName);
                }
                if (item is TreeViewMapViewModel)
                {
                    Console.WriteLine("treeviewItem_MouseMove map name {0}", (item as TreeViewMapViewModel).MapName);
                }
            }
        }
    }
}
