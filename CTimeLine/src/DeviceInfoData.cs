/*
 * Property bag for one camera on a device and its network endpoint; the constructor sets nothing.
 */
namespace CTimeLine
{
    public class DeviceInfoData
    {
        public DeviceInfoData()
        {

        }
        public int dev_id {get; set;}
        public string dev_name {get; set;}
        public int cam_id {get; set; }
        public string cam_id_str { get; set;}
        public string cam_name { get; set; }
        public string ip {get; set;}
        public int port {get; set;}
    }
}
