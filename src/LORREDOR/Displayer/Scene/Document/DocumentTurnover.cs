/*
 * XML mapping for the "turnover" section: a flag for showing zones and a list of zones. Each zone
 * has a string id, a name, an ARGB color stored as an unsigned integer attribute, and a shape made
 * of Vector3 points held as element text.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Utils;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("turnover")]
    public class DocumentTurnover
    {
        public bool showZones;

        public class Zone
        {
            [XmlAttribute] public string internalId;
            [XmlAttribute] public string name;

            /// <summary>
            /// MiscUtils converts between the Color field and its integer form in both directions.
            /// </summary>
            [XmlAttribute("color")]
            public uint iColor
            {
                get
                {
                    return MiscUtils.ARGBColorToInteger(color);
                }
                set
                {
                    this.color = MiscUtils.ParseARGBColorInteger(value);
                }
            }
            [XmlIgnore] public Color color;

            [XmlElement("shape")]
            public string sShapePoints
            {
                // Returns null for a null or empty point list, so no "shape" element is written.
                get
                {
                    if (shapePoints == null || shapePoints.Count == 0)
                    {
                        return null;
                    }
                    return MiscUtils.ListToString(shapePoints);
                }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        shapePoints = VectorUtils.ParseVector3List(value);
                    }
                    else
                    {
                        shapePoints = null;
                    }
                }
            }
            [XmlIgnore] public List<Vector3> shapePoints;

            public Zone(string id, string name, Color color, List<Vector3> shapePoints)
            {
                this.internalId = id;
                this.name = name;
                this.color = color;
                this.shapePoints = shapePoints;
            }

            /// <summary>
            /// Serializer defaults are a white color and an empty point list; a zone with no
            /// "shape" element keeps that empty list, and TurnoverReader later skips it.
            /// </summary>
            public Zone()
            {
                this.internalId = string.Empty;
                this.name = string.Empty;
                this.color = Color.white;
                this.shapePoints = new List<Vector3>();
            }
        }

        public List<Zone> zones = new List<Zone>();
    }
}
