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
			"ZIGBEE DIO", "SLMC DIO", "FITI DIO"
		};

		public enum DIO_TYPE {
			E_P232_X_DIO = 1,
			PCI_1762_DIO = 2,
			ARLOTTO_IPCAM = 3,
			TOPSCCC_9043_9053 = 4,
			ZIGBEE_DIO = 5,
			SLMC_DIO = 6,
			IPUX_IPCAM =7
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
