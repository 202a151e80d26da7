/*
 * XML mapping for the "manipulators" section, which holds only a maximum internal id kept as text,
 * so a missing value stays empty.
 */
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("manipulators")]
    public class DocumentManipulators
    {
        public string maxInternalId = string.Empty;

        [XmlIgnore]
        public int MaxInternalId
        {
            get
            {
                // Parses the text: "42" yields 42, while empty or non-numeric text such as "x1" is
                // logged and yields 0.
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
