/*
 * XML mapping for the "selectionGroups" section: a list of groups, each storing its node ids as
 * text in a "nodesList" element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using LORREDOR.Utils;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("selectionGroups")]
    public class DocumentSelectionGroups
    {
        public class SelectionGroup
        {
            [XmlElement("nodesList")]
            public string sNodeList
            {
                get
                {
                    return MiscUtils.ListToString(nodesList);
                }
                // Splits on ';', so "3;8;15" gives [3, 8, 15]; empty text keeps the existing empty
                // list.
                set
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        nodesList = MiscUtils.ParseIntegerList(value, ';');
                    }
                }
            }
            [XmlIgnore] public List<int> nodesList = new List<int>();
        }

        public List<SelectionGroup> list = new List<SelectionGroup>();
    }
}
