/*
 * Plain data holder for one face entry with its schedule: identity strings, start and end held
 * both as strings and as ulong values, a ulong cam_mask and a photo count.
 */
using System.Windows.Controls;
using SetupUI;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace SetupUI
{
    public class FaceSchedule
    {
        public string uuid;
        public string name;
        public string group;
        public string org;
        public string note;
        public int adv_group;
        public string start_time;
        public string end_time;
        public ulong start_t;
        public ulong end_t;
        public ulong cam_mask;
        public int n_photos;
    }
}
