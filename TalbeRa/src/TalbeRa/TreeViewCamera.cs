/*
 * Holds one camera's identity, address, HTTP port and login values for a tree view entry.
 */
namespace TalbeRa
{
    public class TreeViewCamera
    {
        /// <summary>
        /// Identity and connection values are fixed here through private setters; only CameraModel
        /// and CameraStatus can change afterwards.
        /// </summary>
        public TreeViewCamera(int cameraId, string cameraName, string cameraAddr, int cameraHttpPort, string cameraUser, string cameraPass)
        {
            this.CameraId = cameraId;
            this.CameraName = cameraName;
            this.CameraAddr = cameraAddr;
            this.CameraHttpPort = cameraHttpPort;
            this.CameraUser = cameraUser;
            this.CameraPass = cameraPass;
        }

        public int CameraId { get; private set; }
        public string CameraName { get; private set; }
        public string CameraAddr { get; private set; }
        public int CameraHttpPort { get; private set; }
        public string CameraUser { get; private set; }
        public string CameraPass { get; private set; }
        public string CameraModel { get; set; }
        public int CameraStatus { get; set; }
    }
}
