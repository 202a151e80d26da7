/*
 * XML mapping for the "starItemIcons" section: the highest icon internal id as text, plus a list
 * of icons, each with its own internal id and the id of the node it belongs to, both as
 * attributes.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("starItemIcons")]
    public class DocumentStarItemIcons
    {
        public string maxInternalId = string.Empty;

        public class StarItemIcon
        {
            [XmlAttribute] public int internalId;
            [XmlAttribute] public int parentId;

            public StarItemIcon(int id, int parentId)
            {
                this.internalId = id;
                this.parentId = parentId;
            }

            /// <summary>
            /// Parameterless constructor for XmlSerializer; both ids start at -1 until attributes
            /// overwrite them.
            /// </summary>
            public StarItemIcon()
            {
                this.internalId = -1;
                this.parentId = -1;
            }
        }

        public List<StarItemIcon> list = new List<StarItemIcon>();

        [XmlIgnore]
        public int MaxInternalId
        {
            // Parses maxInternalId; empty or non-integer text is logged and read as 0.
            get
            {
                if (!string.IsNullOrEmpty(maxInternalId))
                {
                    int value;
                    if (int.TryParse(maxInternalId, out value))
                    {
                        return value;
                    }
                    Logger.LogError("Unable to parse max internal id from string : " + maxInternalId + "\n");
                }
                else
                {
                    Logger.LogError("Undefined maxInternalId string\n");
                }

                return 0;
            }
            set
            {
                maxInternalId = value.ToString();
            }
        }
    }
}
