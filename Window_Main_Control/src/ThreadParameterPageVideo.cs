/*
 * Pairs a device with an integer view value in a single object exposing two settable properties.
 */
using TalvaTor;
using LanriVik;

namespace Window_Main_Control
{
    class ThreadParameterPageVideo
    {
        public NodeDevice device { get; set; }
        public int view { get; set; }     
    }
}
