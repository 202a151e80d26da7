/*
 * XML mapping for the "metadata" section: a documentInfo element holding a writer element with the
 * application version, and a scene element with the item count and the highest item internal id as
 * attributes. The numbers are kept as attribute strings, so absent attributes stay empty, and
 * integer properties excluded from XML parse them on demand. Constructors pre-create every nested
 * object, so documentInfo.writer and documentInfo.scene resolve even when the document omits those
 * elements.
 */
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("metadata")]
    public class DocumentMetadata
    {
        public DocumentInfo documentInfo;

        public class DocumentInfo
        {
            public Writer writer;
            public class Writer
            {
                [XmlAttribute] public string appVersion = string.Empty;
            }

            public Scene scene;
            public class Scene
            {
                [XmlAttribute] public string itemsCount = string.Empty;
                [XmlIgnore]
                public int ItemsCount
                {
                    // Returns the parsed count; empty or non-numeric text is logged and gives 0,
                    // so a real count of 0 and a bad value look the same to callers.
                    get
                    {
                        if (!string.IsNullOrEmpty(itemsCount))
                        {
                            int value;
                            if (int.TryParse(itemsCount, out value))
                            {
                                return value;
                            }
                            Logger.LogError("Unable to parse items count from string : " + itemsCount + "\n");
                        }
                        else
                        {
                            Logger.LogError("Undefined itemsCount string\n");
                        }
                        return 0;
                    }
                    set
                    {
                        itemsCount = value.ToString();
                    }
                }

                [XmlAttribute] public string maxItemInternalId = string.Empty;
                [XmlIgnore]
                public int MaxItemInternalId
                {
                    // Same rule as ItemsCount: "150" gives 150, while "" or "15a" is logged and
                    // gives 0; callers that must tell these apart test the raw string first.
                    get
                    {
                        if (!string.IsNullOrEmpty(maxItemInternalId))
                        {
                            int value;
                            if (int.TryParse(maxItemInternalId, out value))
                            {
                                return value;
                            }
                            Logger.LogError("Unable to parse max item internal id from string : " + maxItemInternalId + "\n");
                        }
                        else
                        {
                            Logger.LogError("Undefined maxItemInternalId string\n");
                        }
                        return 0;
                    }
                    set
                    {
                        maxItemInternalId = value.ToString();
                    }
                }
            }

            public DocumentInfo()
            {
                writer = new Writer();
                scene = new Scene();
            }
        }

        public DocumentMetadata()
        {
            documentInfo = new DocumentInfo();
        }
    }
}
