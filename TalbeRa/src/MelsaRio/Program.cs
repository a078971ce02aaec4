/*
 * Declares integer-backed enums for device and node kinds, digital I/O levels,
 * configuration-change flags, the EventHDFail values and event sort fields. EventCFGChg members
 * are single bits, so several changes can be combined in one int; for example, CHGCFG_SYS |
 * CHGCFG_CAM gives 0x11. Members without an explicit value count up from the one before, so
 * DEV_VSERV is 1 and FIELD_EVENT_ARGU is 1.
 */
using System.Windows;
using System.Windows.Controls;

using TalbeRa;


namespace MelsaRio{
    #region enumerates of Solrevex Video Utilities
    public enum DioStat          : int{DIO_OFF,  DIO_ON };  //DIO Leve
    public enum CNodeType        : int{NODE_VIDEO=1, NODE_DIN=2, NODE_DOUT=3 };
    public enum DeviceType       : int{DEV_CMS=-1, DEV_IPCAM=0, DEV_VSERV, DEV_APSERV, DEV_IOBOX, DEV_PCI176, DEV_IOCAM, DEV_SLMCBOX};
    #endregion
    
    #region enumerates of LogServer & EventPQ
    public enum EventCFGChg 
        : int{CHGCFG_SYS=0x01, 
            CHGCFG_RECD=0x02, 
            CHGCFG_EVENT=0x04, 
            CHGCFG_SYSTIME=0x08, 
            CHGCFG_CAM=0x10, 
            CHGCFG_USER=0x20, 
            CHGCFG_STORAGE=0x40, 
            CHGCFG_NETWORK=0x80,
			CHGCFG_DIO=0x100};

    public enum EventHDFail 
        : int{RAID_PN_BEGIN=9, 
            RAID_PN_UNKNOWN=26,};

    public enum EventOrderField 
        : int{FIELD_EVENT_ID=-1, 
            FIELD_EVENT_TYPE=0, 
            FIELD_EVENT_ARGU, 
            FIELD_EVENT_TIME, 
            FIELD_EVENT_NVRNAME,
            FIELD_EVENT_NVRIP,
            FIELD_EVENT_DEVICENAME};
    #endregion
}
