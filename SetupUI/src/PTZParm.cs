/*
 * Holds one PTZParm record: a device string and three integers.
 */
namespace SetupUI
{
    public class PTZParm
    {
        public string device;
        public int id;
        public int baud;
        public int protocol;

    }

}
