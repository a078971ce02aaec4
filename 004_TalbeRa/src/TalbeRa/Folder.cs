namespace TalbeRa
{
    /// <summary>
    /// An entry of CustomDeviceViewControl.myDataContext; nothing reads its members yet.
    /// </summary>
    public class Folder
    {
    }
}
