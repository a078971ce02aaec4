/*
 * Plain data holder with a single integer field, total_num, and no behavior.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SetupUI
{
    public class EvelogConfig
    {
        public int total_num;
    }
}
