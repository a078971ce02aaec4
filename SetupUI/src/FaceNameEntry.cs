/*
 * Plain data holder for one named face entry: UUID, name, organization, group, note1 and an
 * integer adv_group.
 */
using System.Windows.Controls;
using SetupUI;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace SetupUI
{
    public class FaceNameEntry
    {
        public string UUID;
        public string name;
        public string organization;
        public string group;
        public string note1;
        public int adv_group;
    }
}
