namespace SetupHelperDll {
    using System;
    using System.Linq;
    using System.Collections.Generic;
    public class DioConfig
    {
	    public static int  MAX_DIO_DEVS = 64;
		// default connection ports
		public static int DEF_DIN_PORT =  103;
		public static int DEF_DOUT_PORT = 102;

		public static List<string> dio_name = new List<string>() { 
			"AP-SIO20", "PCI-1762", "Arlotto DIO", "EX9043/EX9053", 
			"ZIGBEE DIO", "SLMC DIO", "FITI DIO",
			"EM13", "EM7060", "EM13W", "EM13D", "EM13DD", "ERE0008", "AMC_H301D",
			"Local DIO", "Disable", "I-7041", "I-7041CP", "I-7050", "I-7055", "I-7055CP", "I-8050",
			"I-8055", "I-8111", "I-8111CP", "I-8112", "I-8112CP", "IP I-7041", "IP I-7055", "IP I-51XX",
			"H2V 7041", "H2V 7055", "A-4150", "IIS MODBUS", "HTTP DIO", "IPCAM CGI", "IPCAM ONVIF",
			"RENRALIO DIO"
		};
		// output slots of the NVR
		public const int MAX_DOUTS = EVENT_CONST_DEFS.MAX_DOUTS;

		public enum DIO_TYPE {
			E_P232_X_DIO = 1,
			PCI_1762_DIO = 2,
			ARLOTTO_IPCAM = 3,
			TOPSCCC_9043_9053 = 4,
			ZIGBEE_DIO = 5,
			SLMC_DIO = 6,
			IPUX_IPCAM =7,
			// value = position in dio_name + 1 (get_dio_type_by_name)
			EM13 = 8,
			EM7060 = 9,
			EM13W = 10,
			EM13D = 11,
			EM13DD = 12,
			ERE0008 = 13,
			AMC_H301D = 14,
			DIO_LOCAL = 15,
			DIO_DISABLE = 16,
			I_7041 = 17,
			I_7041CP = 18,
			I_7050 = 19,
			I_7055 = 20,
			I_7055CP = 21,
			I_8050 = 22,
			I_8055 = 23,
			I_8111 = 24,
			I_8111CP = 25,
			I_8112 = 26,
			I_8112CP = 27,
			IP_I_7041 = 28,
			IP_I_7055 = 29,
			IP_I_51XX = 30,
			H2V_7041 = 31,
			H2V_7055 = 32,
			A_4150 = 33,
			IIS_MODBUS = 34,
			HTTP_DIO = 35,
			IPCAM_CGI = 36,
			IPCAM_ONVIF = 37,
			RENRALIO_DIO = 38,
			// no module
			DIO_NONE = 0
		}

		// an IP camera's own DIO, reached through ONVIF events
		public static bool check_ipcam_onvif_dio(DIO_TYPE dio_type) {
			return dio_type == DIO_TYPE.IPCAM_ONVIF;
		}
		public List<DevConfig> dev;
		public List<int> din_is_nc;
		public List<int> din_stats;
		public List<int> dout_stats;
		public List<string> din_name = new List<string>();	// It will be init in AlarmIO_Setup_Page::acq_dev_info
		public List<string> dout_name = new List<string>();	// It will be init in AlarmIO_Setup_Page::acq_dev_info

		public static int get_din_num(int dio_type) {
			switch(dio_type) {
			case (int) DIO_TYPE.E_P232_X_DIO: return 8;
			case (int) DIO_TYPE.PCI_1762_DIO: return 16;
			case (int) DIO_TYPE.ARLOTTO_IPCAM: return 1;
			case (int) DIO_TYPE.TOPSCCC_9043_9053: return 16;
			case (int) DIO_TYPE.ZIGBEE_DIO: return 16;
			case (int) DIO_TYPE.SLMC_DIO: return 16;
			case (int) DIO_TYPE.IPUX_IPCAM: return 1;
			default: return 0;
			}
		}

		public static int get_dout_num(int dio_type) {
			switch(dio_type) {
			case (int) DIO_TYPE.E_P232_X_DIO: return 3;
			case (int) DIO_TYPE.PCI_1762_DIO: return 16;
			case (int) DIO_TYPE.ARLOTTO_IPCAM: return 1;
			case (int) DIO_TYPE.TOPSCCC_9043_9053: return 16;
			case (int) DIO_TYPE.ZIGBEE_DIO: return 16;
			case (int) DIO_TYPE.SLMC_DIO: return 8;
			case (int) DIO_TYPE.IPUX_IPCAM: return 1;
			default: return 0;
			}
		}

		public static string get_module_name(int dio_type) {
			if(dio_type <= 0 || dio_type > dio_name.Count) {
				return "";
			} else {
				return dio_name[dio_type - 1];
			}
		}

		public static int get_dio_type_by_name(string name) {
			int idx = (int) DIO_TYPE.E_P232_X_DIO;
			foreach(string module in dio_name) {
				if(module == name) {
					return idx;
				}
				idx ++;
			}
			return -1;
		}
    }

	public class DevConfig
	{	/* The same data structure with DioConfigPage.cs::dev_info */
		public int type;					// PCI-1762 : 2, AP-SIO20 : 1
		public string ipaddr;
		public string port_di;
		public string port_do;
		public string user;
		public string pass;
		public int di_rs485_id;
		public int do_rs485_id;
		public int num_di;
		public int num_do;
		public List<string> din_mac = new List<string>();
		public List<string> dout_mac = new List<string>();
	}

	public class DioAdd {
		public int type;				// PCI-1762 : 2, AP-SIO20 : 1, EX9043 : 4, SLMC_ID : 6
		public string ipaddr;			// 0.0.0.0, device Ethernet I.P. (NVR default value)
		public string port_di;			// 103
		public string port_do;			// 102, 
		public string user;				// Empty , The user name used to access to DIO module
		public string pass;
		public int di_rs485_id;			// 0: smart, 1: slave
		public int do_rs485_id;			// 0: smart, 1: slave
		public string din_is_nc;
		public List<string> din_name = new List<string>();
		public List<string> dout_name = new List<string>();
		public List<string> din_mac = new List<string>();
		public List<string> dout_mac = new List<string>();
		// 1 device: 9043 xxx yyy; 2 device: 9043 xxx yyy; uuu; 1、設定一台 9043 2、設定二台 9043。
		// 包含 DI number , DO number , DI Enable , DO Enable的參數，用分號隔開。
	}

	public class DioModify
	{
		public string dev_index; /* wizard start by dev_index 1. */
		public int type;					// PCI-1762 : 2, AP-SIO20 : 1, EX9043 : 4, SLMC_ID : 6
		public string ipaddr;				// 0.0.0.0, device Ethernet I.P. (NVR default value)
		public string port_di;				// 103
		public string port_do;				// 102, 
		public string user;						// Empty , The user name used to access to DIO module
		public string pass;
		public int di_rs485_id;				// 0: smart, 1: slave
		public int do_rs485_id;				// 0: smart, 1: slave
		public string din_is_nc;
		public List<string> din_name = new List<string>();
		public List<string> dout_name = new List<string>();
		public List<string> din_mac = new List<string>();
		public List<string> dout_mac = new List<string>();
		// 1 device: 9043 xxx yyy; 2 device: 9043 xxx yyy; uuu; 1、設定一台 9043 2、設定二台 9043。
		// 包含 DI number , DO number , DI Enable , DO Enable的參數，用分號隔開。
	}
}
