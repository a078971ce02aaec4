/*
 * Drives the map editor's add-object form, dragging and selection of map objects on canvas_root,
 * scrolling the viewer to an object, and the popup camera windows. When the object type combo
 * changes, the icon list is rebuilt and change_source_index refills the source index combo and
 * shows or collapses rows of grid_popup_add_object, depending on whether the control talks to a
 * remote server (REMOTE_SERVER) or a local CMS (IS_CMS). Selection state lives in
 * cur_select_obj_idx and the red focus rectangle: draw_selected_obj sets both, unfocus clears
 * both, and canvas_root_MouseMove only drags while an index is set. Moving an object relies on
 * canvas_root's children order, where the map image is the first Image and each object's Image
 * follows in obj_list order. create_new_popup_cam_window anchors its Popup to focus, so it belongs
 * after a selection, and returns a MediaDisplay that later handlers such as toggle_ptz_Click use
 * to resize and show the PTZ panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Net.Security;
using System.Threading;
using SetupHelperDll;
using VideoMediaElementCore;

using TalvaTor;
using MapCtl;
using System.Windows.Controls.Primitives;

namespace MapCtl
{
    /// <summary>
    /// CMapCtl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CMapCtl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Refills cbox_sourc_index with one-based source numbers for the chosen type and sets the
        /// form rows: a row height of GridLength.Auto shows a row, a height of 0 collapses it. Rows
        /// 2, 3, 4 and 6 are set per type; row 5 is never touched. Example: a camera on a remote
        /// server with cam_num 4 yields items 1, 2, 3, 4 with the first selected.
        /// </summary>
        void change_source_index(IconTab.OBJ_TYPE obj_type)
        {
            // Items are only ever appended below, so without this clear, switching types back and
            // forth would pile up duplicate numbers.
            cbox_sourc_index.Items.Clear();
            int num = 0;
            switch (obj_type)
            {
            case IconTab.OBJ_TYPE.OBJ_CAM:
                // num is only read by the remote loop below; with neither a remote server nor a
                // CMS it stays 0 and the combo stays empty.
                if (REMOTE_SERVER) // 원격 서버
                {
                    num = cam_num;
                }
                else
                {
                    if( IS_CMS == true ) /* 로컬 CMS*/
                    {
                        // Only the first entry of dev_list is consulted, here and in every CMS
                        // branch of this method.
                        if (dev_list != null && dev_list.Count > 0) num = dev_list.First().ChannelNum;
                    }
                }
                
                if (REMOTE_SERVER) // 원격 서버
                {                    
                    for( int i = 0; i < num; i++ )
                    {
                        cbox_sourc_index.Items.Add(i + 1);
                    }                   
                }
                else
                {
                    /* 로컬 CMS */
                    if (dev_list != null && dev_list.Count > 0)
                    {
                        // Stored channel numbers are zero-based and shown one-based; short + 1 is
                        // an int, so the combo holds boxed ints, which
                        // cbox_object_type_SelectionChanged relies on when it casts SelectedValue
                        // to int.
                        foreach (short i in dev_list.First().ChannelList)
                            cbox_sourc_index.Items.Add(i + 1);
                    }
                }
                
                // For cameras the row 2 section is shown only under a CMS and collapsed otherwise.
                if(IS_CMS)
                    grid_popup_add_object.RowDefinitions[2].Height = GridLength.Auto;
                else
                {
                    grid_popup_add_object.RowDefinitions[2].Height = new GridLength( 0 );
                }

                grid_popup_add_object.RowDefinitions[3].Height = GridLength.Auto;
                grid_popup_add_object.RowDefinitions[4].Height = GridLength.Auto;
                grid_popup_add_object.RowDefinitions[6].Height = new GridLength(0);
                // A selection is made only when something was added, so an empty list is left
                // without a selection.
                if (cbox_sourc_index.Items.Count > 0)
                    cbox_sourc_index.SelectedIndex = 0;
                // The source IP comes from the first CMS device; on a remote server the text box
                // is left unchanged here.
                if (IS_CMS && dev_list != null && dev_list.Count > 0) tbox_source_ip.Text = dev_list.First().IPAddress;
                break;
            case IconTab.OBJ_TYPE.OBJ_DIN:
                if (REMOTE_SERVER)
                {
                    // On a remote server the DIN numbers are filled by set_dio_cbox_source_index
                    // instead of from dev_list.
                    set_dio_cbox_source_index(IconTab.OBJ_TYPE.OBJ_DIN);
                }
                else
                {
                    if( IS_CMS == true )
                    {
                        if (dev_list != null && dev_list.Count > 0)
                            foreach (short i in dev_list.First().DinList)
                                cbox_sourc_index.Items.Add(i + 1);
                    }
                }

                grid_popup_add_object.RowDefinitions[2].Height = GridLength.Auto;
                // For digital inputs row 3 is collapsed on a remote server and shown otherwise;
                // the DOUT case below uses the same rule.
                if( REMOTE_SERVER )
                {
                    grid_popup_add_object.RowDefinitions[3].Height = new GridLength( 0 );
                }
                else
                {
                    grid_popup_add_object.RowDefinitions[3].Height = GridLength.Auto;
                }
                grid_popup_add_object.RowDefinitions[4].Height = GridLength.Auto;
                grid_popup_add_object.RowDefinitions[6].Height = new GridLength(0);
                if (cbox_sourc_index.Items.Count > 0)
                    cbox_sourc_index.SelectedIndex = 0;
                if (IS_CMS && dev_list != null && dev_list.Count > 0)
                {
                    tbox_source_ip.Text = dev_list.First().IPAddress;
                }
                else
                {
                    // Without a CMS device list, source IP and name are filled by
                    // setup_obj_source_ip_and_name for index 0 instead.
                    setup_obj_source_ip_and_name(IconTab.OBJ_TYPE.OBJ_DIN,0);
                }
                break;
            case IconTab.OBJ_TYPE.OBJ_DOUT:
                if( REMOTE_SERVER )
                {
                    set_dio_cbox_source_index( IconTab.OBJ_TYPE.OBJ_DOUT);                  
                }
                else
                {
                    if( IS_CMS == true )
                    {
                        if (dev_list != null && dev_list.Count > 0)
                            foreach (short i in dev_list.First().DoutList)
                                cbox_sourc_index.Items.Add(i + 1);
                    }
                }

                grid_popup_add_object.RowDefinitions[2].Height = GridLength.Auto;
                if( REMOTE_SERVER )
                {
                    grid_popup_add_object.RowDefinitions[3].Height = new GridLength( 0 );
                }
                else
                {
                    grid_popup_add_object.RowDefinitions[3].Height = GridLength.Auto;
                }
                grid_popup_add_object.RowDefinitions[4].Height = GridLength.Auto;
                grid_popup_add_object.RowDefinitions[6].Height = new GridLength(0);
                if (cbox_sourc_index.Items.Count > 0)
                    cbox_sourc_index.SelectedIndex = 0;
                if (IS_CMS && dev_list != null && dev_list.Count > 0)
                {
                    tbox_source_ip.Text = dev_list.First().IPAddress;
                }
                else
                {
                    setup_obj_source_ip_and_name(IconTab.OBJ_TYPE.OBJ_DOUT,0);
                }
                break;
            case IconTab.OBJ_TYPE.OBJ_NVR:
                if( IS_CMS )
                {
                    // The object name mirrors the selected source device; the as-cast gives null
                    // when the selected value is not a string.
                    tbox_object_name.Text = cbox_source_device.SelectedValue as string;
                    grid_popup_add_object.RowDefinitions[2].Height = GridLength.Auto;
                }
                else
                {
                    grid_popup_add_object.RowDefinitions[2].Height = new GridLength( 0 );
                }
                grid_popup_add_object.RowDefinitions[3].Height = GridLength.Auto;
                grid_popup_add_object.RowDefinitions[4].Height = new GridLength( 0 );
                grid_popup_add_object.RowDefinitions[6].Height = new GridLength( 0 );
                cbox_sourc_index.SelectedIndex = 0;
                // The remote IP is written first, so when both flags hold, the CMS device IP on
                // the next line is the one that remains.
                if (REMOTE_SERVER) tbox_source_ip.Text = remote_ip;
                if (IS_CMS && dev_list != null && dev_list.Count > 0) 
                    tbox_source_ip.Text = dev_list.First().IPAddress;
                setup_obj_source_ip_and_name(IconTab.OBJ_TYPE.OBJ_NVR, 0);
                break;
            case IconTab.OBJ_TYPE.OBJ_DEVICE:

                grid_popup_add_object.RowDefinitions[2].Height = GridLength.Auto;
                if( REMOTE_SERVER )
                {
                    grid_popup_add_object.RowDefinitions[3].Height = new GridLength( 0 );
                    grid_popup_add_object.RowDefinitions[4].Height = new GridLength( 0 );
                }
                else
                {
                    grid_popup_add_object.RowDefinitions[3].Height = GridLength.Auto;
                    grid_popup_add_object.RowDefinitions[4].Height = GridLength.Auto;
                }
                grid_popup_add_object.RowDefinitions[6].Height = new GridLength( 0 );
                // The first source device is selected and the name cleared before
                // setup_obj_source_ip_and_name fills IP and name for index 0.
                cbox_source_device.SelectedIndex = 0;
                tbox_object_name.Text = "";
                if (IS_CMS && dev_list != null && dev_list.Count > 0)
                    tbox_source_ip.Text = dev_list.First().IPAddress;
                setup_obj_source_ip_and_name(IconTab.OBJ_TYPE.OBJ_DEVICE, 0);
                break;
            case IconTab.OBJ_TYPE.OBJ_MAP: /* 맵 객체추가 */
                // Default map names: "Map0" with no current map, otherwise layer plus one and the
                // object count; layer 0 with a count of 3 gives "Map1_3".
                if (cur_map == null)
                    tbox_object_name.Text = "Map0";
                else
                    tbox_object_name.Text = "Map" + (cur_map.layer + 1) + "_" + get_map_obj_count(cur_map);

                // Map objects hide the source rows 2 to 4 and show only row 6.
                grid_popup_add_object.RowDefinitions[2].Height = new GridLength( 0 );
                grid_popup_add_object.RowDefinitions[3].Height = new GridLength( 0 );
                grid_popup_add_object.RowDefinitions[4].Height = new GridLength(0);
                grid_popup_add_object.RowDefinitions[6].Height = GridLength.Auto;
                break;
            case IconTab.OBJ_TYPE.OBJ_IPBPX:
                grid_popup_add_object.RowDefinitions[2].Height = new GridLength(0);
                grid_popup_add_object.RowDefinitions[3].Height = new GridLength(0);
                grid_popup_add_object.RowDefinitions[4].Height = GridLength.Auto;
                grid_popup_add_object.RowDefinitions[6].Height = new GridLength(0);
                // One numbered entry per ext_list item, 1 to Count, with the name defaulting to
                // the first item's name.
                for(int i = 0; i < ext_list.Count; i++)
                {
                    cbox_sourc_index.Items.Add(i + 1);
                }
                if (ext_list.Count > 0)
                {
                    cbox_sourc_index.SelectedIndex = 0;
                    tbox_object_name.Text = ext_list[0].name;
                }
                break;
            default:
                tbox_object_name.Text = "";
                // The default case collapses rows 4 and 6 only, leaving rows 2 and 3 as the
                // previous type set them.
                grid_popup_add_object.RowDefinitions[4].Height = new GridLength( 0 );
                grid_popup_add_object.RowDefinitions[6].Height = new GridLength(0);
                break;
            }
        }
        /*
         *  function: UI 이벤트 핸들러
         *  param: X
         *  return: X
         */
        private void cbox_object_type_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // The combo is zero-based while the OBJ_TYPE values used here start at 1, so combo
            // index 2 maps to type value 3; the combo's item order must follow the enum order.
            int idx = cbox_object_type.SelectedIndex + 1;

            if (REMOTE_SERVER)
            {
                // On a remote server the name is editable only for digital inputs and outputs.
                if(idx == (int)IconTab.OBJ_TYPE.OBJ_DIN || idx == (int)IconTab.OBJ_TYPE.OBJ_DOUT)
                    tbox_object_name.IsEnabled = true;
                else
                    tbox_object_name.IsEnabled = false;
            }
            else if (IS_CMS)
            {                
                // The device combo is refreshed before change_source_index below, which reads
                // cbox_source_device for NVR names.
                set_cbox_source_device_items();
                
                if(idx == (int)IconTab.OBJ_TYPE.OBJ_NVR)
                    tbox_object_name.IsEnabled = false;
                else
                    tbox_object_name.IsEnabled = true;
            }

            cbox_obj_icon.Items.Clear();

            foreach( IconEntry ie in IconTab.get_icon_list( ( IconTab.OBJ_TYPE )idx ) ) // 객체타입 idx를 이용하여 해당 타입에 맞는 이미지를 리스트로 가져옴
            {
                Image img = new Image();
                // Each icon is loaded by its file name from map_images, passing getBitmapImage
                // both a relative path and a component resource URI.
                BitmapImage bi = getBitmapImage( "/map_images/" + ie.fname, new Uri( "/MapCtl;component/map_images/" + ie.fname, UriKind.Relative ) );


                img.Source = bi;
                cbox_obj_icon.Items.Add( img );
            }
            cbox_obj_icon.SelectedIndex = 0; // 선택시 0번째꺼가 디폴트로 뜨도록 설정

            // Both selections are reset before change_source_index, which clears and refills the
            // index combo for the new type.
            cbox_source_device.SelectedIndex = 0;
            cbox_sourc_index.SelectedIndex = 0;
            
            change_source_index( ( IconTab.OBJ_TYPE )idx );

            // For type value 3 a default name is built from the current selections; on a remote
            // server index item 2 gives "IO-Device2", locally device "A" with index 2 gives
            // "A-IO-Device2". The int casts need the combo to hold boxed ints.
            if( idx == 3 )
            {
                string name = "IO-Device"; // 기존 디폴트 900-DIO로 사용했는데, 외부장비의 경우 시리얼 명칭대신에 IO-Device를 사용해서 기본 명칭으로 사용
                if (REMOTE_SERVER)
                {
                    if (cbox_sourc_index.SelectedValue != null)
                        name += ((int)cbox_sourc_index.SelectedValue).ToString();
                }
                else
                {
                    if (cbox_source_device.SelectedValue != null)
                        name = (cbox_source_device.SelectedValue as string) + "-IO-Device";
                    if (cbox_sourc_index.SelectedValue != null)
                        name += ((int)cbox_sourc_index.SelectedValue).ToString();
                }                
                tbox_object_name.Text = name;
            }
        }

        /// <summary>
        /// Handles two exclusive modes: while a line is being drawn its end point follows the mouse
        /// and nothing else happens; otherwise the selected object is dragged when DRAG_BEGIN is
        /// set, no double click is active, the left button is down and an object is selected.
        /// </summary>
        private void canvas_root_MouseMove( object sender, System.Windows.Input.MouseEventArgs e )
        {
            if( EDITABLE == false )
                return;

            // draw line
            if( this.event_draw_line == 1 && cur_draw_line != null )
            {
                Point p = System.Windows.Input.Mouse.GetPosition( canvas_root );
                // A position of exactly (0,0) is skipped, leaving the line end where it was.
                if (p.X == 0 && p.Y == 0)
                    return;
                // The drawn Line and the stored line object are updated together so their end
                // points stay equal.
                cur_draw_line.X2 = cur_line_obj.X2 = p.X;
                cur_draw_line.Y2 = cur_line_obj.Y2 = p.Y;
                return;
            }

            // normal: drag current object
            if( !DRAG_BEGIN )
                return;

            if( MOUSE_DOUBLE_CLICK == true ) // 20.11.27 객체 변경시 이동 헷깔림 방지
            {
                return;
            }

            if( e.LeftButton == MouseButtonState.Pressed )
            {
                if( cur_select_obj_idx == -1 )
                {
                    return;
                }

                Point currentpoint = System.Windows.Input.Mouse.GetPosition( canvas_root );
                // 20.11.27 객체 흔들림 방지
                if(       Math.Abs(lastMousPosition.X - currentpoint.X) <= DRAG_THRESH
                    && Math.Abs(lastMousPosition.Y - currentpoint.Y) <= DRAG_THRESH)
                {
                    return;
                }

                MapObj obj = cur_map.obj_list[cur_select_obj_idx];
                // The object's top-left corner must keep the whole object on the canvas; with a
                // canvas 1000 wide and obj.w 40, any x above 960 drops the move rather than
                // clamping it.
                if( currentpoint.X < 0 || currentpoint.Y < 0 || currentpoint.X > ( canvas_root.Width - obj.w ) || currentpoint.Y > ( canvas_root.Height - obj.h ) )
                {
                    return;
                }

                move_map_obj( cur_select_obj_idx, currentpoint );
            }
        }

        /// <summary>
        /// Records the right-click position in cur_pos and ends any line drawing by resetting
        /// event_draw_line; cur_draw_line itself is left in place.
        /// </summary>
        private void canvas_root_MouseRightButtonUp( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            cur_pos = System.Windows.Input.Mouse.GetPosition( canvas_root );

            // cancel line drawing
            if( this.event_draw_line != 0)
            {
                this.event_draw_line = 0; // 0 is no event
            }
        }
        
        /*
         *      function:
         *      param: X
         *      return: X
         */
        private int get_real_obj_img_real_index(int index)
        {
            int camIdx = 0;
            int img_idx = 0;
            foreach (var item in canvas_root.Children)
            {
                if (item as Image != null)
                {
                    if (img_idx == index)
                    {
                        return camIdx;
                    }
                    img_idx++;
                }
                camIdx++;
            }

            return -1;
        }

        private void move_map_obj( int obj_idx, Point p )
        {
            MapObj obj = cur_map.obj_list[obj_idx];

            // The +1 skips the map image, so this assumes obj_list order matches the order the
            // object Images were added; the focus Rectangle and name StackPanels are not Images
            // and do not shift the count.
            int real_index = get_real_obj_img_real_index( obj_idx + 1 ); // index 0 is map image
            if( real_index == -1 )
            {
                return;
            }

            Image img = canvas_root.Children[real_index] as Image; // maybe object
            if( img == null )
            {
                return;
            }

            // The model coordinates and the canvas position are updated together, and the focus
            // rectangle is moved by the same STROKE offset draw_selected_obj uses so it keeps
            // surrounding the image.
            obj.x = p.X;
            obj.y = p.Y;
            Canvas.SetLeft( img, p.X );
            Canvas.SetTop( img, p.Y );

            Canvas.SetLeft( focus, p.X - STROKE );
            Canvas.SetTop( focus, p.Y - STROKE );

            // An object's name label is expected as the StackPanel directly after its Image; if
            // another child sits there, the label is not moved.
            if( real_index + 1 < canvas_root.Children.Count && canvas_root.Children[real_index + 1] as StackPanel != null )
                draw_attached_obj_name( obj, canvas_root.Children[real_index + 1] as StackPanel );
        }
        

        /*
         *      function:
         *      param: X
         *      return: X
         */
        int get_obj_idx( MapObj obj )
        {
            if( obj == null || obj.cur_mapinfo == null )
                return -1;
            int i;
            MapInfo cur_map = obj.cur_mapinfo;

            if( cur_map.obj_list == null )
                return -1;
            for( i = 0; i < cur_map.obj_list.Count; i++ )
                if( cur_map.obj_list[i] == obj )
                    return i;
            return -1;
        }
        
        /// <summary>
        /// Returns 1 when xy lies past the far edge, -1 before the near edge and 0 inside, both
        /// edges counting as inside. With offset 100 and size 500: 650 gives 1, 50 gives -1, 600
        /// gives 0.
        /// </summary>
        private int check_inside_viewport( double xy, double xy0, double w_h )
        {
            if( xy > ( xy0 + w_h ) ) // x가 viewport 오른쪽에 놓인 경우
                return 1;
            else if( xy < xy0 ) // x가 viewport 왼쪽에 놓인 경우
                return -1;
            return 0;
        }
        
        /*
         *      function:
         *      param: X
         *      return: X
         */
        public void viewport_scroll_move( MapObj obj )
        {
            if( SCROLL_MOVE == false )
            {
                SCROLL_MOVE = true;
                return;
            }
            int sc = check_inside_viewport( obj.x, viewer_root.HorizontalOffset, viewer_root.ViewportWidth );
            if( sc >= 0 )
            {
                viewer_root.ScrollToHorizontalOffset( obj.x - viewer_root.ViewportWidth / 2 );
                System.Console.WriteLine( "====> x exceed....scroll to {0}", obj.x + viewer_root.ViewportWidth / 2 );
            }
            else if( sc < 0 )
            {
                // Before the near edge the new offset is clamped at 0, so x 100 with width 600
                // scrolls to 0 rather than -200.
                double xx = obj.x - viewer_root.ViewportWidth / 2;
                if( xx > 0 )
                    viewer_root.ScrollToHorizontalOffset( xx );
                else
                    viewer_root.ScrollToHorizontalOffset( 0 );
                System.Console.WriteLine( "====> x under exceed....scroll to {0}", xx>0 ? xx : 0);
            }

            sc = check_inside_viewport( obj.y, viewer_root.VerticalOffset, viewer_root.ViewportHeight );
            if( sc >= 0 )
            {
                viewer_root.ScrollToVerticalOffset( obj.y - viewer_root.ViewportHeight / 2 );
                System.Console.WriteLine( "====> y exceed....scroll to {0}", obj.y + viewer_root.ViewportHeight / 2 );
            }
            else if( sc < 0 )
            {
                double yy = obj.y - viewer_root.ViewportHeight / 2;
                if( yy > 0 )
                    viewer_root.ScrollToVerticalOffset( yy );
                else
                    viewer_root.ScrollToVerticalOffset( 0 );
                System.Console.WriteLine( "====> y under exceed....scroll to {0}", yy > 0 ? yy : 0);
            }
        }
        
        /*
         *      function:
         *      param: X
         *      return: X
         */
        private void draw_selected_obj( MapObj obj )
        {
            unfocus();
            if( obj == null )
            {
                return;
            }

            Rectangle rt = new Rectangle();
            rt.Height = obj.h + STROKE * 2;
            rt.Width = obj.w + STROKE * 2;
            rt.StrokeThickness = STROKE;
            rt.Stroke = new SolidColorBrush( Colors.Red );
            Canvas.SetLeft( rt, obj.x - STROKE );
            Canvas.SetTop( rt, obj.y - STROKE );
            canvas_root.Children.Add( rt );

            focus = rt;
            cur_select_obj_idx = get_obj_idx( obj );
            if (mObjCntl != null)
                this.mObjCntl.SetInfo(obj);
            System.Console.WriteLine( "draw_selected_obj : cur_select_obj_idx={0}", cur_select_obj_idx );
        }
        /// <summary>
        /// Removing the rectangle and resetting the index to -1 makes canvas_root_MouseMove ignore
        /// drags until something is selected again.
        /// </summary>
        public void unfocus()
        {
            if( focus != null )
            {
                canvas_root.Children.Remove( focus );
            }
            focus = null;
            cur_select_obj_idx = -1;
        }

        /// <summary>
        /// Redraws the focus for the stored index after checking it against cur_map.
        /// draw_selected_obj(obj) calls unfocus, which resets the index, and then sets it again
        /// through get_obj_idx; the tree view node with the object's uuid is selected as well.
        /// </summary>
        private void draw_selected_obj()
        {
            if( cur_select_obj_idx < 0 )                return;
            if( cur_map == null || cur_map.obj_list == null )                return;
            if( cur_select_obj_idx >= cur_map.obj_list.Count)                return;

            MapObj obj = cur_map.obj_list[cur_select_obj_idx];
            draw_selected_obj( obj );
            if( mTreeCntl != null )
                mTreeCntl.set_tree_node_selected( obj.uuid.ToString());
        }
        

        /// <summary>
        /// Returns the streaming port of the device whose Id matches obj.db_id, or -1 when none
        /// matches. A CMS client that is not the CMS server asks the device itself through
        /// sysvars.cgi, using HTTPS settings when UseSSL is 1, and takes
        /// setup_globals.streaming_port when parsing returns 0; otherwise, or on a parse failure,
        /// the port stored in dev_list is used.
        /// </summary>
        private int mapobj_get_streaming_port( MapObj obj )
        {
            int dev_idx = search_dev_list_idx_by_Id( obj.db_id );
            int streaming_port = 8554;
            System.Console.WriteLine( "*******************========>mapobj_get_streaming_port:enter idx={0} obj.db_id={1} dev_list.count={2} obj.source_ip={3}", dev_idx, obj.db_id, dev_list.Count, obj.source_ip );
            foreach( CMS_Device dev in dev_list )
                System.Console.WriteLine( "db_id={0} NvrId={1} ip={2} http_port={3} streaming_port={4}", dev.Id, dev.NvrId, dev.IPAddress, dev.HttpPort, dev.StreamingPort );

            if( dev_idx == -1 || dev_list == null || dev_idx >= dev_list.Count)
            {
                return -1;
            }

            CMS_Device cms_dev = dev_list[dev_idx];


            if(IS_CMS && !IS_CMS_SERVER)
            {
                CGIRequest cgi = new CGIRequest( cms_dev.IPAddress, cms_dev.HttpPort, cms_dev.HttpsPort, cms_dev.LoginUser, cms_dev.LoginPass, "sysvars.cgi", cms_dev.UseSSL == 1 ? true : false );
                System.Console.WriteLine( "*******************========>mapobj_get_streaming_port:source_ip={0} LoginUser={1}", cms_dev.IPAddress, cms_dev.LoginUser );
                if( cgi.ParseXmlToSetupui_Globals() == 0 )
                    streaming_port = setup_globals.streaming_port;
                else
                    streaming_port = cms_dev.StreamingPort;
            }
            else
            {
                streaming_port = cms_dev.StreamingPort;
            }
            
            return streaming_port;
        }

        /// <summary>
        /// Converts a local DateTime to Unix seconds by moving it to UTC with the current time zone
        /// and subtracting the 1970 epoch; 00:01:00 UTC on 1 Jan 1970 gives 60. Fractional seconds
        /// are rounded by Convert.ToUInt64, which throws OverflowException for times before the
        /// epoch.
        /// </summary>
        private ulong ConvertToTime_t( DateTime dp )
        {
            //create Timespan by subtracting the value provided from
            //the Unix Epoch
            DateTime Jan1st1970 = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
            TimeSpan span = ( System.TimeZone.CurrentTimeZone.ToUniversalTime( dp ) - Jan1st1970 );
            //return the total seconds (which is a UNIX timestamp)
            return Convert.ToUInt64( span.TotalSeconds );
        }
        /*
         *      function:
         *      param: X
         *      return: X
         */
        private MediaDisplay create_new_popup_cam_window(MapObj obj, int id, int is_playback)
        {
            MediaDisplay md = new MediaDisplay();
            md.cam = obj;
            md.id = id;
            md.playback_mode = is_playback;
            // Playback starts one minute before now; md.dp keeps the DateTime, and play_time holds
            // the same moment in Unix seconds for set_source.
            DateTime dp = DateTime.Now.Subtract(new TimeSpan( 0, 1, 0 ));
            md.dp = dp;
            System.Console.WriteLine("=======================> 0 play_time={0}", ConvertToTime_t( DateTime.Now));
            ulong play_time = ConvertToTime_t(dp);
            System.Console.WriteLine("=======================> play_time={0}", play_time);
            Popup p = new Popup();
            if (new_ui_style == 0)
            {
                p.Width = 362.0;
                p.Height = 242.0;
            }
            else
            {
                p.Width = 375.0;
                p.Height = 282.0;
            }
            // The popup opens below the current focus rectangle, so it appears under the selected
            // object.
            p.PlacementTarget = focus;
            p.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            md.pop_win = p;

            StackPanel st = new StackPanel();
            p.Child = st;
            if (new_ui_style == 1)
            {
                Border b = new Border();
                // In the new style the Border replaces the stack panel as the popup's child and
                // wraps it, with no top edge.
                p.Child = b;
                b.Child = st;
                b.BorderBrush = new SolidColorBrush(Colors.DarkGray);
                b.BorderThickness = new Thickness(1, 0, 1, 1);
                // FindResource throws when no resource by this key is found.
                st.Background = FindResource("defaultGradientBackground") as Brush;
            }
            else
            {
                st.Background = new SolidColorBrush( Colors.Gray );
            }
            st.Orientation = Orientation.Vertical;

            Canvas cv_cam = new Canvas();
            cv_cam.Background = new SolidColorBrush( Colors.Gray );
            st.Children.Add(cv_cam);

            MediaElementCore mec = new MediaElementCore(id);
            cv_cam.Children.Add(mec);
            mec.Margin = new Thickness( 1, 1, 1, 1 );
            if (new_ui_style == 0)
            {
                mec.set_size(360, 240);
            }
            else
            {
                mec.set_size(372, 280);
            }
            
            // The first set_source argument mirrors is_playback. A remote server uses remote_ip
            // and the first netcfg entry's port; with no netcfg entries no source is set, yet play
            // is still called below.
            if( REMOTE_SERVER ) // 원격지 서버용
            {
                if( netcfg_list != null && netcfg_list.Count > 0 )
                {
                    if( is_playback == 1 )
                    {
                        mec.set_source(1, this.remote_ip, this.netcfg_list[0].streaming_port, obj.source_index, 1, (System.Int64)play_time);
                    }
                    else
                    {
                        mec.set_source(0, this.remote_ip, this.netcfg_list[0].streaming_port, obj.source_index, /*playback_mode*/1, 1, 1);
                    }
                }
            }
            else if( IS_CMS )
            {
                // The CMS path uses the object's own source IP with the port from the device
                // lookup.
                int port = mapobj_get_streaming_port( obj );
                if( is_playback == 1 )
                {
                    mec.set_source(1, obj.source_ip, port, obj.source_index, 1, (System.Int64)play_time);
                }
                else
                {
                    mec.set_source(0, obj.source_ip, port, obj.source_index, /*playback_mode*/1, 1, 1);
                }
                System.Console.WriteLine( "!!!!! ip={0} streaming_port={1} index={2}", obj.source_ip, port, obj.source_index ); 
            }

            mec.play();

            // 팝업 창을 띄웠을때 오디오 항상 실행
            mec.play_audio(1);

            // [playback] temp source code to disable fwd button
            if( is_playback == 1 )
            {
                // In playback the calling thread is blocked for one second before
                // set_playback_cmd, so the UI freezes for that time.
                md.speed = 1;
                // restore play state
                System.Threading.Thread.Sleep(1000); // MediaCore 상태 반영 시간 확보
                mec.set_playback_cmd(1, 1);
            }

            md.cam_media = mec;

            Image img_close = new Image();
            BitmapImage bimg_close = getBitmapImage("/map_images/Close.png",
                    new System.Uri("/MapCtl;component/map_images/Close.png", System.UriKind.Relative));

            img_close.Source = bimg_close;
            cv_cam.Children.Add( img_close );
            Canvas.SetRight( img_close, 2 );
            Canvas.SetTop( img_close, 2 );
            // The close image, the canvas drag handlers and the popup mouse handlers are attached
            // before the popup opens.
            img_close.MouseDown += new MouseButtonEventHandler( img_close_MouseDown );
            cv_cam.PreviewMouseLeftButtonDown += new MouseButtonEventHandler( canvas_cam_window_MouseDown );// popup 창 위치 탐색기처럼 동작하도록 변경
            cv_cam.PreviewMouseMove += new MouseEventHandler(canvas_cam_window_PreviewMouseMove);
            p.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(popup_cam_window_MouseDown); //popup 영역에서 이벤트를 처리하기 위한 코드
            p.MouseLeftButtonUp += popup_cam_window_MouseUp;

            // Opened is subscribed before IsOpen becomes true, so popup_cam_window_Opened runs on
            // this first opening.
            p.Opened += new EventHandler(popup_cam_window_Opened);
            p.IsOpen = false; // 20.12.18 팝업 닫기 후 재 팝업 오류 해결
            p.IsOpen = true;

            md.img_close = img_close;

            // playback pane slider timeline setup
            Label labelPlyabackTimeline = new Label();
            // The timeline label starts hidden; it is stored on md for use while playing back.
            md.lab_pb_slider_time = labelPlyabackTimeline;
            cv_cam.Children.Add(labelPlyabackTimeline);
            Canvas.SetRight(labelPlyabackTimeline, 0);
            Canvas.SetBottom(labelPlyabackTimeline, 0);
            labelPlyabackTimeline.FontWeight = FontWeights.Bold;
            labelPlyabackTimeline.Foreground = new SolidColorBrush( Colors.Red );
            labelPlyabackTimeline.Visibility = Visibility.Hidden;
            
            // if play back mode
            if( md.playback_mode == 1 )
            {
                // The popup grows by 26 for the button strip, which is placed 26 above the new
                // bottom: style 0 goes 242 to 268 with the strip at 242, style 1 goes 282 to 308
                // with the strip at 282.
                cv_cam.Height = 241;
                p.Height += 26;
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                create_playback_buttons(sp, md);

                cv_cam.Children.Add(sp);
                Canvas.SetLeft(sp, 1);
                Canvas.SetTop(sp, p.Height - 25 - 1);

                md.pb_stpan = sp;
            }
            else if( control_auth == 0 || (control_auth & (int)RIGHT_PTZ_CONTROL.RPC_PRESET_CAMERA) != 0 ) // 플레이백 모드 아닐때 PTZ 그려라ㅏ
            {
                ToggleButton tbPtz = new ToggleButton();

                cv_cam.Children.Add(tbPtz);
                // The lambda captures md so the click handler knows which popup to resize.
                tbPtz.Click += (sender, e) => toggle_ptz_Click(sender, e, md);
                
                tbPtz.Content = "PTZ";
                Canvas.SetRight(tbPtz, 30);
                Canvas.SetTop(tbPtz, 2);

                
                if (new_ui_style == 0)
                {
                    cv_cam.Height = 241;
                    tbPtz.Width = 30;
                    tbPtz.Height = img_close.ActualHeight;
                    
                }
                else //global design
                {
                    cv_cam.Height = 282;
                    tbPtz.Background = new SolidColorBrush(Colors.LightGray);
                    tbPtz.Foreground = new SolidColorBrush(Colors.Black);
                    tbPtz.Width = 30;
                    tbPtz.Height = img_close.ActualHeight - 4;
                    Canvas.SetTop(tbPtz, 1);
                    tbPtz.Style = null;
                    Canvas.SetTop(tbPtz, 2);
                }

                StackPanel stPan = new StackPanel();
                stPan.Orientation = Orientation.Vertical;
                // The PTZ panel goes into the outer stack panel below the video canvas and starts
                // hidden; show_ptz_pannel makes room for it by growing the popup.
                st.Children.Add(stPan);
                create_ptz_buttons(stPan, md);
                stPan.Visibility = Visibility.Hidden;
                md.stpan_ptz = stPan;
            }

            return md;
        }

        /// <summary>
        /// function: 팝업되는 조이스틱을 끄덕혀 높이가 무너지는 걸 방지하기 위해 강제로 리프레쉬 시켜줌
        /// param: obj 없음
        /// return: function 없음
        /// </summary>
        private void popup_cam_window_Opened(object sender, EventArgs e)
        {
            Popup p = sender as Popup;
            
            p.Visibility = Visibility.Visible;

            IntPtr ptrWnd = ((HwndSource)PresentationSource.FromVisual(p.Child)).Handle;        
            WindowsApi.ForcePaint(ptrWnd);
            if (p.Width > 363.0 && p.Width < 370.0)
            {
                p.Width = 362;
            }
            else if (p.Width > 370)
            {
                return;
            }
            else
            {
                p.Width = 364;
            }

            
            WindowsApi.ForcePaint(ptrWnd);
        }

        /// <summary>
        /// function: 팝업시 PTZ 버튼 활성화 처리
        /// param: obj X
        /// return: function X
        /// </summary>
        private void show_ptz_pannel(MediaDisplay md)
        {
            if (md.is_ptz_mode)
            {
                if (new_ui_style == 0)
                {
                    md.pop_win.Height += (30 + 20 + 1);
                }
                else
                {
                    md.pop_win.Height += (30 + 20 + 1+1);
                }


                md.stpan_ptz.Visibility = Visibility.Visible;
                System.Console.WriteLine("====> Height={0} real_height={1}", md.pop_win.Height, md.pop_win.ActualHeight);
            }
            else
            {
                if (new_ui_style == 0)
                {
                    md.pop_win.Height -= (30 + 20 + 1);
                }
                else
                {
                    md.pop_win.Height -= (30 + 20 + 1+1);
                }
                md.stpan_ptz.Visibility = Visibility.Hidden;
            }
            
        }
    
        /// <summary>
        /// Resets the shared point P0 first, then reads the toggle state; an indeterminate
        /// IsChecked (null) counts as off.
        /// </summary>
        private void toggle_ptz_Click( object sender, RoutedEventArgs e, MediaDisplay md )
        {
            P0.X = 0; P0.Y = 0;
            if( md == null )
                return;
            ToggleButton tb = sender as ToggleButton;
            // is_ptz_mode is set before show_ptz_pannel runs because that method reads it to
            // decide whether to grow or shrink.
            md.is_ptz_mode = tb.IsChecked == true;
            
            show_ptz_pannel(md);
        }
    }

}
