/*
 * Starts and stops a two-way audio talk through the native start_talk and stop_talk exports of
 * aplib.dll. SetServerInfo stores the address and port, StartTalk passes them with channel 0 to
 * Start_Talk, and StopTalk goes through Stop_Talk. Both wrappers log the call, pass the native
 * return code through, and turn any exception from the native side into -1. SetServerInfo must
 * come first, or StartTalk sends an empty address and port 0.
 */
using System;
using System.Runtime.InteropServices;


namespace Window_Main_Control
{
	// Two-way talk on aplib.dll; page_main's APLibExport hands it the server and starts/stops the talk.
	class PridaTroAudioTalkHelper
	{
        private string m_Addr = string.Empty;
        private int m_Port = 0;

        public void SetServerInfo(string addr, int port, string user, string pass, bool use_ssl)
        {
            m_Addr = addr;
            m_Port = port;
        }

        public int StartTalk()
        {
            return Start_Talk(m_Addr, m_Port, 0);
        }

        public int StopTalk()
        {
            return Stop_Talk();
        }

        [DllImport("aplib.dll", EntryPoint="start_talk")]
        public static extern int start_talk([MarshalAs(UnmanagedType.LPStr)]string addr, int port, int chan);

        [DllImport("aplib.dll", EntryPoint = "stop_talk")]
        public static extern int stop_talk();

        public int Start_Talk(string addr, int port, int chan)
        {
            Console.WriteLine("Start_Talk {0} {1} {2}", addr, port, chan);
            try {
                return start_talk(addr, port, chan);
            }
            catch (Exception ex) {
                Console.WriteLine("Start_Talk exception {0}", ex.Message);
                return -1;
            }
        }

        public int Stop_Talk()
        {
            Console.WriteLine("Stop_Talk");
            try {
                return stop_talk();
            }
            catch (Exception ex) {
                Console.WriteLine("Stop_Talk exception {0}", ex.Message);
                return -1;
            }
        }
    }
}
