using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SetupUI
{
    /// <summary>
    /// The weekly recording schedule of Recd_Page, drawn over grid_schedule (816 x 256): a
    /// 48 px day column and a 32 px hour row, then one 32 px row per week day (Sunday first) and
    /// one 32 px column per hour. Times are minutes since midnight (0 to 1440). A drag marks a
    /// bounded area (one schedule per day it covers, in barea_sch_list); a click focuses the
    /// schedule under the mouse.
    /// </summary>
    public class ScheduleArea
    {
        const double LEFT = 48;
        const double TOP = 32;
        const double HOUR_W = 32;
        const double DAY_H = 32;
        const int DAYS = 7;
        const int DAY_MINUTES = 1440;
        const int STEP_MINUTES = 30;

        public Grid grid = null;
        public List<RecSchedule> schedule_list = new List<RecSchedule>();
        public List<RecSchedule> barea_sch_list = new List<RecSchedule>();
        public RecSchedule focus_schedule = null;
        public RECORD_MODE record_mode = RECORD_MODE.RECORD_ALWAYS;
        public bool drag_begin = false;
        public Point lastMouseDown = new Point(-1, -1);

        private Point drag_point;
        private Canvas canvas = null;
        private Rectangle barea_rect = null;

        /// <summary>
        /// Shows the schedules of cfg (a copy of them, so the page's config stays as read until it
        /// is applied) and drops any selection.
        /// </summary>
        public void Reset(RecConfig cfg)
        {
            schedule_list = new List<RecSchedule>();
            if (cfg != null && cfg.schs != null)
            {
                for (int i = 0; i < cfg.schs.Count && i < cfg.nschs; i++)
                {
                    if (cfg.schs[i] != null && cfg.schs[i].tp != null)
                        schedule_list.Add(copy_schedule(cfg.schs[i]));
                }
            }
            focus_schedule = null;
            hide_bounded_area();
            redraw();
        }

        public void Clear()
        {
            schedule_list.Clear();
            focus_schedule = null;
            hide_bounded_area();
            redraw();
        }

        public bool inside_schedule_area(Point p)
        {
            return (p.X >= LEFT && p.X < LEFT + 24 * HOUR_W && p.Y >= TOP && p.Y < TOP + DAYS * DAY_H);
        }

        /// <summary>
        /// Called while the left button moves: a drag begins once the mouse has left the point
        /// where it went down inside the area.
        /// </summary>
        public bool is_drag_begin(Point cur_p)
        {
            if (lastMouseDown.X < 0)
                return false;
            if (!drag_begin &&
                (Math.Abs(cur_p.X - lastMouseDown.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(cur_p.Y - lastMouseDown.Y) >= SystemParameters.MinimumVerticalDragDistance))
            {
                drag_begin = true;
                focus_schedule = null;
                redraw();
            }
            if (drag_begin)
                drag_point = cur_p;
            return drag_begin;
        }

        public void draw_bounded_area()
        {
            make_bounded_area(lastMouseDown, drag_point);
            bounded_area_update_boundary();
        }

        public void drag_stop(Point cur_p)
        {
            drag_point = cur_p;
            make_bounded_area(lastMouseDown, drag_point);
            drag_begin = false;
            lastMouseDown = new Point(-1, -1);
            bounded_area_update_boundary();
        }

        public void hide_bounded_area()
        {
            barea_sch_list.Clear();
            drag_begin = false;
            lastMouseDown = new Point(-1, -1);
            if (barea_rect != null)
                barea_rect.Visibility = Visibility.Collapsed;
        }

        public void unset_schedule_focus()
        {
            if (focus_schedule == null)
                return;
            focus_schedule = null;
            redraw();
        }

        /// <summary>
        /// Focuses the schedule under p; false when there is none.
        /// </summary>
        public bool bounded_area_get_selected_schedule(Point p)
        {
            focus_schedule = null;
            if (inside_schedule_area(p))
            {
                int wday = point_to_wday(p);
                ulong minute = (ulong)((p.X - LEFT) / HOUR_W * 60);
                foreach (RecSchedule s in schedule_list)
                {
                    if (s.tp.wday == wday && s.tp.stime <= minute && minute < s.tp.etime)
                    {
                        focus_schedule = s;
                        break;
                    }
                }
            }
            redraw();
            return focus_schedule != null;
        }

        /// <summary>
        /// The number of schedules that lie wholly inside the bounded area.
        /// </summary>
        public int bounded_area_get_selected_schedule()
        {
            return schedule_list.Count(s => barea_sch_list.Any(b => is_inside(s, b)));
        }

        /// <summary>
        /// True when a schedule is cut by the bounded area (overlaps it without lying inside it).
        /// </summary>
        public bool is_bounded_area_schedule_overlapped()
        {
            return schedule_list.Any(s => barea_sch_list.Any(b => is_overlapped(s, b) && !is_inside(s, b)));
        }

        /// <summary>
        /// True when sche overlaps a schedule other than the focused one.
        /// </summary>
        public bool check_schedule_overlapped(RecSchedule sche)
        {
            return schedule_list.Any(s => s != focus_schedule && is_overlapped(s, sche));
        }

        /// <summary>
        /// Takes the times typed for the bounded area; the day only when one day is marked.
        /// </summary>
        public void bounded_area_update_schedule(RecSchedule sche)
        {
            foreach (RecSchedule b in barea_sch_list)
            {
                if (barea_sch_list.Count == 1)
                    b.tp.wday = sche.tp.wday;
                b.tp.stime = sche.tp.stime;
                b.tp.etime = sche.tp.etime;
                b.record_mode = sche.record_mode;
            }
        }

        public void bounded_area_update_boundary()
        {
            if (barea_sch_list.Count == 0 || get_canvas() == null)
                return;
            if (barea_rect == null)
            {
                barea_rect = new Rectangle();
                barea_rect.Stroke = Brushes.Blue;
                barea_rect.StrokeThickness = 2;
                barea_rect.StrokeDashArray = new DoubleCollection() { 2, 2 };
                barea_rect.Fill = new SolidColorBrush(Color.FromArgb(0x40, 0x00, 0x00, 0xFF));
                barea_rect.IsHitTestVisible = false;
                Panel.SetZIndex(barea_rect, 1);
                canvas.Children.Add(barea_rect);
            }
            int wday0 = barea_sch_list.Min(b => b.tp.wday);
            int wday1 = barea_sch_list.Max(b => b.tp.wday);
            RecSchedule first = barea_sch_list[0];
            place(barea_rect, wday0, wday1, first.tp.stime, first.tp.etime);
            barea_rect.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Adds the bounded area's schedules with record_mode.
        /// </summary>
        public void bounded_area_draw_add_schedule()
        {
            foreach (RecSchedule b in barea_sch_list)
            {
                RecSchedule s = copy_schedule(b);
                s.record_mode = (int)record_mode;
                schedule_list.Add(s);
            }
            schedule_list = schedule_list.OrderBy(s => s.tp.wday).ThenBy(s => s.tp.stime).ToList();
            redraw();
        }

        public void bounded_area_delete_focus_schedule()
        {
            if (focus_schedule != null)
                schedule_list.Remove(focus_schedule);
            focus_schedule = null;
            redraw();
        }

        /// <summary>
        /// Deletes the schedules that lie wholly inside the bounded area.
        /// </summary>
        public void bounded_area_delete_schedule()
        {
            schedule_list.RemoveAll(s => barea_sch_list.Any(b => is_inside(s, b)));
            redraw();
        }

        /// <summary>
        /// Gives the focused schedule the new day, times and mode, unless that overlaps another.
        /// </summary>
        public void bounded_area_modify_schedule(RecSchedule sche)
        {
            if (focus_schedule == null)
                return;
            if (check_schedule_overlapped(sche))
            {
                MessageBox.Show(grid.FindResource("Schedule Overlapped! Could not change it!") as string);
                return;
            }
            focus_schedule.tp.wday = sche.tp.wday;
            focus_schedule.tp.stime = sche.tp.stime;
            focus_schedule.tp.etime = sche.tp.etime;
            focus_schedule.record_mode = sche.record_mode;
            redraw();
        }

        private static RecSchedule copy_schedule(RecSchedule s)
        {
            RecSchedule c = new RecSchedule();
            c.tp = new TimePeriod();
            c.tp.wday = s.tp.wday;
            c.tp.stime = s.tp.stime;
            c.tp.etime = s.tp.etime;
            c.record_mode = s.record_mode;
            c.pre_ev_secs = s.pre_ev_secs;
            c.post_ev_secs = s.post_ev_secs;
            c.mo_mask = s.mo_mask;
            c.di_mask = s.di_mask;
            return c;
        }

        private static bool is_overlapped(RecSchedule a, RecSchedule b)
        {
            return a.tp.wday == b.tp.wday && a.tp.stime < b.tp.etime && b.tp.stime < a.tp.etime;
        }

        private static bool is_inside(RecSchedule s, RecSchedule area)
        {
            return s.tp.wday == area.tp.wday && s.tp.stime >= area.tp.stime && s.tp.etime <= area.tp.etime;
        }

        private static int point_to_wday(Point p)
        {
            int wday = (int)((p.Y - TOP) / DAY_H);
            return Math.Max(0, Math.Min(DAYS - 1, wday));
        }

        /// <summary>
        /// The x position as minutes, rounded to STEP_MINUTES and kept within the day.
        /// </summary>
        private static ulong point_to_minute(Point p)
        {
            double minute = (p.X - LEFT) / HOUR_W * 60;
            int step = (int)Math.Round(minute / STEP_MINUTES) * STEP_MINUTES;
            return (ulong)Math.Max(0, Math.Min(DAY_MINUTES, step));
        }

        /// <summary>
        /// One schedule per day between the two points, all with the same times.
        /// </summary>
        private void make_bounded_area(Point p0, Point p1)
        {
            barea_sch_list.Clear();
            int wday0 = Math.Min(point_to_wday(p0), point_to_wday(p1));
            int wday1 = Math.Max(point_to_wday(p0), point_to_wday(p1));
            ulong stime = Math.Min(point_to_minute(p0), point_to_minute(p1));
            ulong etime = Math.Max(point_to_minute(p0), point_to_minute(p1));
            if (etime == stime)
            {
                if (etime < DAY_MINUTES)
                    etime += STEP_MINUTES;
                else
                    stime -= STEP_MINUTES;
            }
            for (int wday = wday0; wday <= wday1; wday++)
            {
                RecSchedule b = new RecSchedule();
                b.tp = new TimePeriod();
                b.tp.wday = wday;
                b.tp.stime = stime;
                b.tp.etime = etime;
                b.record_mode = (int)record_mode;
                barea_sch_list.Add(b);
            }
        }

        private void place(Rectangle rect, int wday0, int wday1, ulong stime, ulong etime)
        {
            Canvas.SetLeft(rect, LEFT + stime * HOUR_W / 60);
            Canvas.SetTop(rect, TOP + wday0 * DAY_H);
            rect.Width = Math.Max(1, (double)(etime - stime) * HOUR_W / 60);
            rect.Height = (wday1 - wday0 + 1) * DAY_H;
        }

        /// <summary>
        /// The canvas the area draws on, laid over the grid on first use.
        /// </summary>
        private Canvas get_canvas()
        {
            if (canvas == null && grid != null)
            {
                canvas = new Canvas();
                canvas.IsHitTestVisible = false;
                grid.Children.Add(canvas);
            }
            return canvas;
        }

        /// <summary>
        /// Draws the day and hour lines and labels, then every schedule: record always in green,
        /// record on event in orange, the focused one with a thick border.
        /// </summary>
        private void redraw()
        {
            if (get_canvas() == null)
                return;
            canvas.Children.Clear();
            barea_rect = null;

            string[] wdays = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
            for (int d = 0; d <= DAYS; d++)
            {
                Line l = new Line() { X1 = 0, X2 = LEFT + 24 * HOUR_W, Y1 = TOP + d * DAY_H, Y2 = TOP + d * DAY_H, Stroke = Brushes.Gray, StrokeThickness = 1 };
                canvas.Children.Add(l);
                if (d < DAYS)
                {
                    TextBlock t = new TextBlock();
                    t.Text = (grid.TryFindResource(wdays[d]) as string) ?? wdays[d];
                    Canvas.SetLeft(t, 4);
                    Canvas.SetTop(t, TOP + d * DAY_H + 8);
                    canvas.Children.Add(t);
                }
            }
            for (int h = 0; h <= 24; h++)
            {
                Line l = new Line() { X1 = LEFT + h * HOUR_W, X2 = LEFT + h * HOUR_W, Y1 = 0, Y2 = TOP + DAYS * DAY_H, Stroke = Brushes.Gray, StrokeThickness = 1 };
                canvas.Children.Add(l);
                if (h < 24)
                {
                    TextBlock t = new TextBlock();
                    t.Text = h.ToString();
                    Canvas.SetLeft(t, LEFT + h * HOUR_W + 8);
                    Canvas.SetTop(t, 8);
                    canvas.Children.Add(t);
                }
            }

            foreach (RecSchedule s in schedule_list)
            {
                Rectangle r = new Rectangle();
                r.Fill = (s.record_mode == (int)RECORD_MODE.RECORD_WHEN_EVENT) ? Brushes.Orange : Brushes.LightGreen;
                r.Stroke = Brushes.Black;
                r.StrokeThickness = (s == focus_schedule) ? 3 : 1;
                place(r, s.tp.wday, s.tp.wday, s.tp.stime, s.tp.etime);
                canvas.Children.Add(r);
            }

            bounded_area_update_boundary();
        }
    }
}
