/*
 * Holds a server's name and address, which are fixed when it is built, a settable model and
 * status, and camera and map lists that callers fill through the read-only list properties.
 */
using System.Collections.Generic;

namespace TalbeRa
{
    /// <summary>
    /// A server in the navigation tree with its cameras and maps; TreeViewServerViewModel wraps it.
    /// </summary>
    public class TreeViewServer
    {
        /// <summary>
        /// Both lists are created once and never replaced, so code holding a reference sees later
        /// additions.
        /// </summary>
        private readonly List<TreeViewCamera> _cameras = new List<TreeViewCamera>();
        private readonly List<TreeViewMap> _maps = new List<TreeViewMap>();

        public TreeViewServer(string serverName, string serverAddr)
        {
            this.ServerName = serverName;
            this.ServerAddr = serverAddr;
        }

        public string ServerName { get; private set; }
        public string ServerAddr { get; private set; }
        public string ServerModel { get; set; }
        public int ServerStatus { get; set; }

        public List<TreeViewCamera> Cameras
        {
            get { return _cameras; }
        }

        public List<TreeViewMap> Maps
        {
            get { return _maps; }
        }
    }
}
