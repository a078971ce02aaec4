/*
 * Reads and sets a volume control through the Windows multimedia mixer API, using PCWin32 wrappers
 * and VolumeStructs layouts. GetVolume and SetVolume each open a mixer and get a handle into r.
 * They then call GetMixer to find a line by component type and a control on it by control type,
 * and close the handle at the end. SetVolume clamps the request to the control's lMinimum–lMaximum
 * range, writes it through SetMixer, then reads it back and logs any difference.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace TalbeRa
{
    public class VolumeControl
    {

        /// <summary>
        /// i is an open mixer handle. Returns true only when both the line lookup and the control
        /// lookup succeed. If the line lookup fails, mixerControl stays default and currVolume
        /// stays -1.
        /// </summary>
        private static bool GetMixer(int i, int type, int ctrlType, out VolumeStructs.Mixer mixerControl, out int currVolume)
        {
            int r;
            bool bSupported;
            VolumeStructs.LineControls lineControls = new VolumeStructs.LineControls();
            VolumeStructs.MixerLine waveInLine = new VolumeStructs.MixerLine();
            VolumeStructs.MixerDetails mixerDetails = new VolumeStructs.MixerDetails();
            VolumeStructs.UnsignedMixerDetails udMixerDetails = new VolumeStructs.UnsignedMixerDetails();
            mixerControl = new VolumeStructs.Mixer();
            currVolume = -1;

            // The API reads cbStruct to know the size of the structure it is filling.
            waveInLine.cbStruct = Marshal.SizeOf(waveInLine);
            waveInLine.dwComponentType = type;

            // Finds the line by component type, which fills in dwLineID for the control query.
            r = PCWin32.mixerGetLineInfoA(i, ref waveInLine, PCWin32.MIXER_GETLINEINFOF_COMPONENTTYPE);
            if (r == PCWin32.MMSYSERR_NOERROR)
            {
                
                int lineControlsSizeInBytes = 152;
                int mixerControlSizeInBytes = Marshal.SizeOf(typeof(VolumeStructs.Mixer));

                // SETUP the LINECONTROL datastructure
                lineControls.pamxctrl = Marshal.AllocCoTaskMem(lineControlsSizeInBytes);
                lineControls.cbStruct = Marshal.SizeOf(lineControls);
                lineControls.dwLineID = waveInLine.dwLineID;
                lineControls.dwControl = ctrlType;
                // One control is requested, matched by dwControl as its type (ONEBYTYPE), into the
                // buffer whose size cbmxctrl states.
                lineControls.cControls = 1;
                lineControls.cbmxctrl = lineControlsSizeInBytes;

                // SETUP the CONTROL (VOLUME) datastructure
                mixerControl.cbStruct = lineControlsSizeInBytes;

                r = PCWin32.mixerGetLineControlsA(i, ref lineControls, PCWin32.MIXER_GETLINECONTROLSF_ONEBYTYPE);
                if (r == PCWin32.MMSYSERR_NOERROR)
                {
                    bSupported = true;
                    // The copied Mixer supplies dwControlID for the details query and
                    // lMinimum/lMaximum for SetVolume's clamping.
                    mixerControl = (VolumeStructs.Mixer)Marshal.PtrToStructure(lineControls.pamxctrl, typeof(VolumeStructs.Mixer));
                }
                else
                {
                    bSupported = false;
                }

                // SETUP the CONTROL DETAILS
                int mixerDetailsSizeInBytes = Marshal.SizeOf(typeof(VolumeStructs.MixerDetails));
                int udMixerDetailsSizeInBytes = Marshal.SizeOf(typeof(VolumeStructs.UnsignedMixerDetails));

                mixerDetails.cbStruct = mixerDetailsSizeInBytes;
                mixerDetails.dwControlID = mixerControl.dwControlID;

                mixerDetails.paDetails = Marshal.AllocCoTaskMem(udMixerDetailsSizeInBytes);

                mixerDetails.cChannels = 1;
                mixerDetails.item = 0;
                mixerDetails.cbDetails = udMixerDetailsSizeInBytes;

                // Asks for one channel's value. currVolume is then taken from the first unsigned
                // value in the buffer.
                r = PCWin32.mixerGetControlDetailsA(i, ref mixerDetails, PCWin32.MIXER_GETCONTROLDETAILSF_VALUE);

                udMixerDetails = (VolumeStructs.UnsignedMixerDetails)Marshal.PtrToStructure(mixerDetails.paDetails,
                                                            typeof(VolumeStructs.UnsignedMixerDetails));

                currVolume = udMixerDetails.dwValue;


                return bSupported;
            }

            return false;
        }

        /// <summary>
        /// Copies volumeLevel into unmanaged memory as a single-channel value for the given
        /// control. Returns true only when mixerSetControlDetails returns MMSYSERR_NOERROR.
        /// </summary>
        private static bool SetMixer(int i, VolumeStructs.Mixer mixerControl, int volumeLevel)
        {
            bool bSuccess;
            VolumeStructs.MixerDetails mixerDetails = new VolumeStructs.MixerDetails();
            VolumeStructs.UnsignedMixerDetails udMixerDetails = new VolumeStructs.UnsignedMixerDetails();

            mixerDetails.item = 0;
            mixerDetails.dwControlID = mixerControl.dwControlID;
            mixerDetails.cbStruct = Marshal.SizeOf(mixerDetails);

            mixerDetails.cbDetails = Marshal.SizeOf(udMixerDetails);
            mixerDetails.cChannels = 1;

            udMixerDetails.dwValue = volumeLevel;
            mixerDetails.paDetails = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(VolumeStructs.UnsignedMixerDetails)));
            // fDeleteOld is false because the buffer was just allocated and holds nothing to
            // release.
            Marshal.StructureToPtr(udMixerDetails, mixerDetails.paDetails, false);

            int r = PCWin32.mixerSetControlDetails(i, ref mixerDetails, PCWin32.MIXER_SETCONTROLDETAILSF_VALUE);
            if (r == PCWin32.MMSYSERR_NOERROR)
            {
                bSuccess = true;
            }
            else
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// GetMixer's bool result is ignored, so the caller sees -1 only when the line lookup
        /// failed.
        /// </summary>
        public static int GetVolume()
        {
            int currVolume, r;
            VolumeStructs.Mixer mixerControl = new VolumeStructs.Mixer();
            PCWin32.mixerOpen(out r, 0, 0, 0, 0);
            int volumeControl = 0x50030001;

            GetMixer(r, 5,
                                    volumeControl,
                                    out mixerControl,
                                    out currVolume
                     );
            PCWin32.mixerClose(r);

            return currVolume;
        }

        public static void SetVolume(int volumeLevel)
        {
            System.Console.WriteLine("SetVolume {0}", volumeLevel);
            try
            {
                int currVolume, r;
                VolumeStructs.Mixer mixerControl = new VolumeStructs.Mixer();
                PCWin32.mixerOpen(out r, 0, 0, 0, 0);
                int volumeControl = 0x50030001;

                GetMixer(r, 5,
                                        volumeControl,
                                        out mixerControl,
                                        out currVolume
                         );

                // Check if volume is within range
                if (volumeLevel > mixerControl.lMaximum)
                {
                    volumeLevel = mixerControl.lMaximum;
                }
                else if (volumeLevel < mixerControl.lMinimum)
                {
                    volumeLevel = mixerControl.lMinimum;
                }

                SetMixer(r, mixerControl, volumeLevel);

                // Reads the control back to confirm the write. A mismatch is only logged, not
                // returned.
                GetMixer(r, 5,
                                        volumeControl,
                                        out mixerControl,
                                        out currVolume
                         );

                if (volumeLevel != currVolume)
                {
                    System.Console.WriteLine("SetVolume volumeLevel {0} currVolume {1}", volumeLevel, currVolume);
                }

                PCWin32.mixerClose(r);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
