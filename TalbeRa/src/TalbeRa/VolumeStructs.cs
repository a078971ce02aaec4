/*
 * Declares managed layouts of the winmm mixer structures, plus P/Invoke entry points and flags, so
 * that a mixer control's value can be read and written. Under the winmm API a caller opens a
 * handle with mixerOpen, looks up a line by component type through MixerLine, and then fetches one
 * control of a given type through LineControls, which points at a Mixer buffer. It then reads or
 * writes the value through MixerDetails, whose paDetails points at UnsignedMixerDetails records,
 * and finally closes the handle. Every call returns an MMRESULT that is compared with
 * MMSYSERR_NOERROR.
 */
using System;
using System.Runtime.InteropServices;

namespace TalbeRa
{
    /// <summary>
    /// The winmm mixer structures VolumeControl passes (mmsystem.h, packed to 1 byte, 32-bit
    /// handles): MIXERCONTROLA, MIXERCONTROLDETAILS, MIXERCONTROLDETAILS_UNSIGNED, MIXERLINEA and
    /// MIXERLINECONTROLSA.
    /// </summary>
    public class VolumeStructs
    {
        /// <summary>
        /// Pack = 1 and the fixed string sizes make Marshal.SizeOf give 148 bytes (20 for five
        /// ints, 80 for the names, 48 for the bounds and the reserved ints), and that value must go
        /// into cbStruct, because the mixer functions check it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct Mixer
        {
            public int cbStruct;
            public int dwControlID;
            public int dwControlType;
            public int fdwControl;
            public int cMultipleItems;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szShortName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szName;
            public int lMinimum;
            public int lMaximum;
            /// <summary>
            /// The ten ints stand in for the rest of the native bounds union and the metrics block,
            /// so only lMinimum and lMaximum are meant to be read.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public int[] reserved;
        }

        /// <summary>
        /// cbStruct takes Marshal.SizeOf of this struct, and cbDetails takes the size of one detail
        /// record, which is 4 bytes for UnsignedMixerDetails.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MixerDetails
        {
            public int cbStruct;
            public int dwControlID;
            public int cChannels;
            public int item;
            public int cbDetails;
            /// <summary>
            /// This must point at unmanaged memory large enough for the records the call reads or
            /// writes; the caller allocates that memory and also frees it.
            /// </summary>
            public IntPtr paDetails;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct UnsignedMixerDetails
        {
            /// <summary>
            /// A reading falls between the control's lMinimum and lMaximum, and a value that is set
            /// should stay inside that range.
            /// </summary>
            public int dwValue;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct MixerLine
        {
            public int cbStruct;
            public int dwDestination;
            public int dwSource;
            public int dwLineID;
            public int fdwLine;
            public int dwUser;
            public int dwComponentType;
            public int cChannels;
            public int cConnections;
            public int cControls;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szShortName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szName;
            public int dwType;
            public int dwDeviceID;
            public short wMid;
            public short wPid;
            public int vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
        }

        /// <summary>
        /// With MIXER_GETLINECONTROLSF_ONEBYTYPE, dwControl carries the wanted control type,
        /// cControls is 1, cbmxctrl is Marshal.SizeOf of Mixer and pamxctrl points at one unmanaged
        /// Mixer buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LineControls
        {
            public int cbStruct;
            public int dwLineID;
            public int dwControl;
            public int cControls;
            public int cbmxctrl;
            public IntPtr pamxctrl;
        }
    }

    /// <summary>
    /// winmm mixer calls and flags used by VolumeControl.
    /// </summary>
    public class PCWin32
    {
        public const int MMSYSERR_NOERROR = 0;
        /// <summary>
        /// With this flag, mixerGetLineInfoA finds the line from the dwComponentType already set in
        /// the MixerLine that is passed in.
        /// </summary>
        public const int MIXER_GETLINEINFOF_COMPONENTTYPE = 0x3;
        public const int MIXER_GETLINECONTROLSF_ONEBYTYPE = 0x2;
        public const int MIXER_GETCONTROLDETAILSF_VALUE = 0x0;
        public const int MIXER_SETCONTROLDETAILSF_VALUE = 0x0;

        [DllImport("winmm.dll")]
        public static extern int mixerOpen(out int phmx, int uMxId, int dwCallback, int dwInstance, int fdwOpen);

        [DllImport("winmm.dll")]
        public static extern int mixerClose(int hmx);

        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        public static extern int mixerGetLineInfoA(int hmxobj, ref VolumeStructs.MixerLine pmxl, int fdwInfo);

        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        public static extern int mixerGetLineControlsA(int hmxobj, ref VolumeStructs.LineControls pmxlc, int fdwControls);

        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        public static extern int mixerGetControlDetailsA(int hmxobj, ref VolumeStructs.MixerDetails pmxcd, int fdwDetails);

        /// <summary>
        /// This call takes no A suffix because MIXERCONTROLDETAILS holds no strings.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern int mixerSetControlDetails(int hmxobj, ref VolumeStructs.MixerDetails pmxcd, int fdwDetails);
    }
}
