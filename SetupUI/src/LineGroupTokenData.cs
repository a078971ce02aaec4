/*
 * Pairs a group ID with its notification token, as two string properties, following the comments
 * on the properties.
 */
using System;
using System.Windows.Controls;
using SetupUI;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace SetupUI
{
    public class LineGroupTokenData
    {
        public String group { get; set; }//群組ID
        public String token { get; set; }//通知Token
    }
}
