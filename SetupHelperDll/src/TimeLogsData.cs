/*
 * Holds one record as five settable properties, an integer id and four strings, with no logic of
 * its own.
 */
namespace SetupHelperDll
{
    public class TimeLogsData
    {
        public int id { get; set; }
        public string time_str { get; set; }
        public string protocol { get; set; }
        public string result { get; set; }
        public string offset { get; set; }
    }
}
