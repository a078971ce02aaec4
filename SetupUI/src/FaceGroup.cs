/*
 * Plain data holder that pairs a numeric group_id with its group_name; it has no behavior.
 */
using System.Windows.Controls;
using SetupUI;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace SetupUI
{
    public class FaceGroup
    {
        public int group_id;
        public string group_name;
    }
}
