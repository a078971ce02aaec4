/*
 * Holds a recording setup as plain public fields and can dump it to the console. A RecConfig
 * carries the overall mode, pre- and post-event seconds and the mo_mask and di_mask values, plus a
 * list of RecSchedule entries. Each RecSchedule repeats those settings for the TimePeriod it
 * holds. print_RecConfig reads them all without changing anything.
 */
using System;
using System.Collections.Generic;

namespace SetupUI
{
    public class RecConfig
    {
        public int active = 0;
	    public int keep_days;
	    public int record_mode = 0; /* 0-disable, 1-uncond, 2-motion, 3-digital input, 4- 1&2, 5- 1&3, 6- 2&3, 7-1&2&3, 1or2&3 */
	    public int pre_ev_secs;
	    public int post_ev_secs;
	    public ulong mo_mask = 0;
	    public ulong di_mask = 0;
	    public int nschs = 0;
        public List<RecSchedule> schs;    //默认最多8个，但这个面板需要分为24小时，所以是24个
        public int vstream_num = 0; //uncond stream, vstream1 or vstream2
        public int alarm_vstream_num = 0;   //alarm stream, vstream1 or vstream2
        public int rec_2nd_stream = 0;  //VSN889 with enable-disable buttons for each stream

	    public void print_RecConfig(int index)
        {
            System.Console.WriteLine("[RecConfig{0}] :", index);
            System.Console.WriteLine("active={0}, keep_days={1}, record_mode={2}, pre_ev_secs={3}, post_ev_secs={4}, mo_mask={5}, di_mask={6}", active, keep_days, record_mode, pre_ev_secs, post_ev_secs, mo_mask, di_mask);
            System.Console.WriteLine("[RecConfig{0}.RecSchedule nschs={1}]", index, nschs);
            // nschs only decides whether the loop runs at all; how many entries are visited
            // follows schs.Count.
            for (int i = 0; nschs > 0 && i < schs.Count; ++i)
            {
                RecSchedule sch = schs[i];
	            // Entries with no TimePeriod print nothing, so the printed schedule numbers can
	            // have gaps.
	            if (null != sch.tp)
	            {
		            System.Console.WriteLine("schedule{0}, TimePeriod({1},{2},{3}): record_mode={4}, pre_ev_secs={5}, post_ev_secs={6}, mo_mask={7}, di_mask={8}",
			            i, sch.tp.wday, sch.tp.stime, sch.tp.etime, sch.record_mode, sch.pre_ev_secs, sch.post_ev_secs, sch.mo_mask, sch.di_mask);
                }
            }
            System.Console.WriteLine("[/RecConfig{0}]", index);
        }
    }

    public class RecSchedule
    {
	    public TimePeriod tp;	
	    public int record_mode;
	    public int pre_ev_secs;
	    public int post_ev_secs;
	    public ulong mo_mask;
	    public ulong di_mask;
    }

    public class TimePeriod
    {
        public int wday;
        public ulong stime;
        public ulong etime;
    }
}
