namespace TalbeRa
{
    /// <summary>
    /// An entry of CustomDeviceViewControl.myDataContext; no code reads a member of it.
    /// </summary>
    public class Folder
    {
    }
}
