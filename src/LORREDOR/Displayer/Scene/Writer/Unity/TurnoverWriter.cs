using LORREDOR.Displayer.Scene.Document;
using LORREDOR.Displayer.Turnover;
using System;
using System.Xml;
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    /// <summary>
    /// Encapsulates all logic to write and serialize turnover information (turnover zones) for guidelines
    /// </summary>
    public class TurnoverWriter : ISceneWriterComponent
    {
        /// <summary>
        /// Writes all zones from current guideline
        /// </summary>
        /// <param name="writer">The current representation of the document</param>
        /// <param name="dataSerializer"></param>
        /// <returns></returns>
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            // Null check
            if (TurnoverController.GetInstance() == null) return false;
            // Get all zones
            var zones = TurnoverController.GetInstance().GetZones();
            // With no zones, nothing is written, not even the showZones flag.
            if (zones.Count <= 0) return true;
            
            // The wrapper for serialization into XML
            var documentTurnover = new DocumentTurnover();
            
            // Iterate over all turnover zones
            for (var i = 0; i < zones.Count; ++i)
            {
                // Zones without shape points are left out of the document.
                var zone = zones[i];
                // Continue if no shape points exist
                if (zone.ShapePoints == null || zone.ShapePoints.Count <= 0)
                    continue;
                
                // XML wrapping
                var documentZone = new DocumentTurnover.Zone(zone.id.ToString(), zone.name, zone.Color, zone.ShapePoints);
                documentTurnover.zones.Add(documentZone);
            }
            
            // The flag is written even when every zone was skipped, which gives an empty zone
            // list.
            documentTurnover.showZones = TurnoverController.GetInstance().ShowZones.Value;
            try
            {
                // XML Serialization
                var xmlSerializer = new XmlSerializer(typeof(DocumentTurnover));
                var xmlns = new XmlSerializerNamespaces();
                xmlns.Add(String.Empty, string.Empty);
                xmlSerializer.Serialize(writer, documentTurnover, xmlns);
            }
            catch (Exception e)
            {
                // Serialization errors return false; the caller only logs them, and in V5 sessions
                // it does not log them at all.
                Logger.LogError("Error in TurnoverWriter :\n" + e);
                return false;
            }
            
            
            return true;
        }
    }
}
