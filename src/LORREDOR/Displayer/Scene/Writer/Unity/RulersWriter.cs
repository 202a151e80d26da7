/*
 * Writes HUD rulers into a rulers element, each as an id and two endpoints. Given a node list, a
 * ruler is kept if either endpoint's parent node is in it; with no list or an empty one, every
 * ruler is a candidate. Each endpoint record holds the world position, drawing offset, approximate
 * normal, a copy of the surface normals and the parent node id. Guideline-save mode also records
 * ruler visibility and the highest ruler id. Nothing is written when no ruler survives, and only a
 * serialization failure returns false.
 */
using System.Collections.Generic;
using System.Xml;
using LORREDOR.Displayer.Scene.Document;
using System.Xml.Serialization;
using UnityEngine;
using static HUDRuler;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class RulersWriter : ISceneWriterComponent
    {
        SceneWriter.Mode m_mode;
        List<Node> m_nodesToWrite;

        public RulersWriter(SceneWriter.Mode mode, List<Node> nodesToWrite)
        {
            m_mode = mode;
            m_nodesToWrite = nodesToWrite;
        }

        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            List<HUDRuler> rulers = HUDRuler.GetAll();
            if (m_nodesToWrite != null && m_nodesToWrite.Count > 0)
            {
                List<HUDRuler> validRulers = new List<HUDRuler>();
                for (int i = 0; i < rulers.Count; ++i)
                {
                    HUDRuler ruler = rulers[i];
                    // One endpoint on a listed node is enough; for example, a ruler from a listed
                    // node to an unlisted one is still written.
                    if (!ruler.IsDeleted && 
                        (m_nodesToWrite.Contains(ruler.StartParentNode) || m_nodesToWrite.Contains(ruler.EndParentNode))
                        )
                    {
                        validRulers.Add(ruler);
                    }
                }
                rulers = validRulers;
            }

            // The null case can only reach here without a node filter, since the filter loop reads
            // rulers.Count first.
            if (rulers == null || rulers.Count == 0)
                return true;

            DocumentRulers rulerDocument = new DocumentRulers();
            if (m_mode == SceneWriter.Mode.SaveGuideline)
            {
                rulerDocument.showRulers = HUDRuler.ShowRulers;
                rulerDocument.MaxInternalId = HUDRuler.MaxRulerInternalId;
            }
            for (int i = 0; i < rulers.Count; i++)
            {
                HUDRuler r = rulers[i];
                // Deleted rulers are skipped again because the unfiltered path keeps them.
                if (!r.IsDeleted)
                {
                    EndPointInfo start = r.StartPoint;
                    EndPointInfo end   = r.EndPoint;

                    DocumentRulers.Ruler.EndPoint.MeasureDrawingInfo startInfo = null;
                    DocumentRulers.Ruler.EndPoint.MeasureDrawingInfo endInfo = null;

                    
                    // The normals are copied into new lists, so the document does not hold the
                    // endpoint's own collection, and a null set stays null instead of becoming
                    // empty.
                    List<Vector3> startNormal = null;
                    if (start.surfaceNormals != null)
                    {
                        startNormal = new List<Vector3>();
                        startNormal.AddRange(start.surfaceNormals);
                    }
                    List<Vector3> endNormal = null;
                    if (end.surfaceNormals != null)
                    {
                        endNormal = new List<Vector3>();
                        endNormal.AddRange(end.surfaceNormals);
                    }
                    
                    startInfo = new DocumentRulers.Ruler.EndPoint.MeasureDrawingInfo(start.measureDrawingLocalOffset, start.approxSurfaceNormal, startNormal);
                    endInfo = new DocumentRulers.Ruler.EndPoint.MeasureDrawingInfo(end.measureDrawingLocalOffset, end.approxSurfaceNormal, endNormal);

                    // -1 marks an endpoint with no node reference, a missing node or a deleted
                    // node, so a record never points at a removed node.
                    int startID = -1;
                    if (start.parentNodeRef != null
                        && start.parentNodeRef.Node != null
                        && !start.parentNodeRef.Node.IsDeleted)
                    {
                        startID = start.parentNodeRef.Node.m_id;
                    }
                    int endID = -1;
                    if (end.parentNodeRef != null
                        && end.parentNodeRef.Node != null
                        && !end.parentNodeRef.Node.IsDeleted)
                    {
                        endID = end.parentNodeRef.Node.m_id;
                    }
                    // The ruler keeps its own id, while each endpoint refers to its parent node by
                    // m_id.
                    rulerDocument.list.Add(
                        new DocumentRulers.Ruler(
                            r.Id,
                            // start
                            new DocumentRulers.Ruler.EndPoint(startID, start.WorldPosition, startInfo),
                            // end
                            new DocumentRulers.Ruler.EndPoint(endID, end.WorldPosition, endInfo)
                        )
                    );
                }
            }

            if (rulerDocument.list.Count > 0)
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(DocumentRulers));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");

                    serializer.Serialize(writer, rulerDocument, ns);
                }
                catch (System.Exception e)
                {
                    Logger.LogError("Error in RulersWriter :\n" + e);
                    return false;
                }
            }
            return true;
        }
    }
}
