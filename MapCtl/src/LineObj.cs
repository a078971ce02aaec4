/*
 * Plain data holder for one line object, with public fields for its ids, event type, name, alarm
 * and selection state, coordinates X1, Y1, X2, Y2, a label panel and a timer.
 */
using System;

namespace MapCtl
{
    public class LineObj
    {
        public Guid uuid;
        public int event_type;
        public string name;
        public int db_id;
        public int source_index;
        public int alarm_status;
        public bool is_selected;
        public double X1, Y1, X2, Y2;
        public System.Windows.Controls.StackPanel stpan_lab;
        public System.Timers.Timer timer;
    }
    
}
