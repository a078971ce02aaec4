namespace LanriVik
{
    /// <summary>
    /// The stream server every tile of the grid connects to.
    /// </summary>
    internal struct ServerInfo
    {
        public string addr;
        public int port;
        public string user;
        public string pass;
    }

    // Type of MediaElement.videoMode; the field is never read or written
    internal enum VideoMode
    {
    }
}
