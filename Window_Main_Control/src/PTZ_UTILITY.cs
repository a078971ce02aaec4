/*
 * Declares the pan-tilt-zoom command codes and a struct that bundles a camera id, one command and
 * one integer option.
 */
namespace Window_Main_Control
{
    public enum PTZCommand
    {
        /// <summary>
        /// At -1, the undefined command sits outside the 0-based run, so PTZ_UP is 0 and PTZ_WIPER
        /// is 24.
        /// </summary>
        PTZ_UNDEF = -1,
        PTZ_UP,
        PTZ_RIGHT_UP,
        PTZ_RIGHT,
        PTZ_RIGHT_DOWN,
        PTZ_DOWN,
        PTZ_LEFT_DOWN,
        PTZ_LEFT,
        PTZ_LEFT_UP,
        PTZ_HOME,
        PTZ_ZOOM_IN,
        PTZ_ZOOM_OUT,
        PTZ_FOCUS_NEAR,
        PTZ_FOCUS_FAR,
        PTZ_IRIS_OPEN,
        PTZ_IRIS_CLOSE,
        PTZ_AUTO_PAN_START,
        PTZ_AUTO_PAN_STOP,
        PTZ_GOTO_PRESET,
        PTZ_SET_PRESET,
        PTZ_SPEED,
        PTZ_PATROL_SET,
        PTZ_PATROL_GET,
        PTZ_STOP,
        PTZ_AUTO_FOCUS,
        PTZ_WIPER
    }

    /// <summary>
    /// A default PTZControl has cmd 0, which is PTZ_UP and not PTZ_UNDEF, so cmd must be set
    /// explicitly.
    /// </summary>
    struct PTZControl
    {
        public int camId;
        public PTZCommand cmd;
        public int option;
    }
}
