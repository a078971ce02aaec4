/*
 * Data holders for recording settings and their weekly schedules, with one debug printer.
 * RecConfig holds the default mode, pre and post event seconds and motion and input masks, and
 * each RecSchedule in schs repeats those values for the TimePeriod it covers.
 */
using System;
using System.Collections.Generic;

namespace SetupHelperDll
{
    public class RecConfig
    {
        public int active;
        public int keep_days;
        public int record_mode;
        public int pre_ev_secs;
        public int post_ev_secs;
        public UInt64 mo_mask;
        public UInt64 di_mask;
        public int nschs;
        public List<RecSchedule> schs;

        public void print_RecConfig(int index)
        {
            Console.WriteLine("[RecConfig{0}] :", index);
            Console.WriteLine("active={0}, keep_days={1}, record_mode={2}, pre_ev_secs={3}, post_ev_secs={4}, mo_mask={5}, di_mask={6}",
                this.active, this.keep_days, this.record_mode, this.pre_ev_secs, this.post_ev_secs, this.mo_mask, this.di_mask);

            Console.WriteLine("[RecConfig{0}.RecSchedule nschs={1}]", index, this.nschs);
            // The nschs check comes first, so with nschs at 0 schs is never touched, even when
            // null; otherwise the loop runs over schs.Count, so nschs 2 with three entries prints
            // all three.
            for (int i = 0; this.nschs > 0 && i < this.schs.Count; i++)
            {
                RecSchedule ch = this.schs[i];
                // Schedules without a time period are skipped but keep their index in the output.
                if (ch.tp != null)
                {
                    Console.WriteLine("schedule{0}, TimePeriod({1},{2},{3}): record_mode={4}, pre_ev_secs={5}, post_ev_secs={6}, mo_mask={7}, di_mask={8}",
                        i, ch.tp.wday, ch.tp.stime, ch.tp.etime, ch.record_mode, ch.pre_ev_secs, ch.post_ev_secs, ch.mo_mask, ch.di_mask);
                }
            }
            Console.WriteLine("[/RecConfig{0}]", index); 
        }
    }

    public class RecSchedule
    {
        public TimePeriod tp;
        public int record_mode;
        public int pre_ev_secs;
        public int post_ev_secs;
        public UInt64 mo_mask;
        public UInt64 di_mask;
    }

    public class TimePeriod
    {
        public int wday;
        public UInt64 stime;
        public UInt64 etime;
    }

    

}
