using System.Collections.Generic;

namespace SetupWizard
{
  /// <summary>
  /// class object that contain detail information of IP camera
  /// </summary>
  public class CamList
  {
    /// <summary>
    /// The constructor sets nothing. select starts false, port and channel values 0, and
    /// channel_no_list null until assigned, so check for null before iterating the list.
    /// </summary>
    public CamList() {
    }
    
    /// <summary>
    /// defuit setting for IP camera selected or not
    /// </summary>
    public bool select { get ; set ; }
    /// <summary>
    /// define whether the IP device is a multiple channel IP camera or single channel IP camera
    /// </summary>
    public bool is_multi_channel { get; set; }
    /// <summary>
    /// define the IP address of the active IP camera
    /// </summary>
    public string IP { get ; set ; }
    /// <summary>
    /// define the port number of the active IP camera
    /// </summary>
    public int port { get ; set ; }
    /// <summary>
    /// define the channel number of active IP camera if it is  multi-channel IP camera
    /// if it is not multi-channel camera (single channel), the default value is 0
    /// </summary>
    public int channel_no { get ; set ; }
    /// <summary>
    /// define the MAC of IP camera
    /// </summary>
    public string MAC { get ; set ; }
    /// <summary>
    /// define the IP camera Vendor brand
    /// </summary>
    public string vendor { get ; set ; }
    /// <summary>
    /// define the IP camera Model
    /// </summary>
    public string Model { get ; set ; }
    /// <summary>
    /// define the channel list of a active IP camera (if it is a multi-channel IP camera)
    /// if it is not a multi-channel device, the channel list is empty
    /// </summary>
    public List<int> channel_no_list { get ; set ; }
    /// <summary>
    /// define the channel index of active IP camera
    /// </summary>
    public int channel_id { get ; set ; }


  }//end of CamList
}
