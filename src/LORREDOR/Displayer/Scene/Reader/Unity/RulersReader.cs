using System;
using System.Xml.Serialization;
using UnityEngine;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    /// <summary>
    /// Reads the rulers of a scene document (written by RulersWriter) and creates them.
    /// Ruler end points are stored in world space; they are moved by the reset position offset of the document.
    /// </summary>
    public class RulersReader : ISceneReaderComponent
    {
        private Vector3 m_resetPositionOffset;

        public RulersReader(Vector3 resetPositionOffset)
        {
            m_resetPositionOffset = resetPositionOffset;
        }

        /// <summary>
        /// Reads from the shared Reader, which must be positioned on the rulers element.
        /// </summary>
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentRulers));
                DocumentRulers readRulers = serializer.Deserialize(sceneDocument.Reader) as DocumentRulers;

                if (readRulers == null)
                {
                    return true;
                }

                // Show flag and max id are only written when saving a guideline
                if (!string.IsNullOrEmpty(readRulers.maxInternalId))
                {
                    // Set on the type, so they are shared by every ruler. A document without
                    // maxInternalId leaves them as they were.
                    HUDRuler.MaxRulerInternalId = readRulers.MaxInternalId;
                    HUDRuler.ShowRulers = readRulers.showRulers;
                }

                if (readRulers.list != null)
                {
                    SceneManager sceneManager = SceneManager.GetInstance();
                    for (int i = 0; i < readRulers.list.Count; i++)
                    {
                        DocumentRulers.Ruler ruler = readRulers.list[i];
                        // A ruler missing either end point is skipped without logging.
                        if (ruler.start == null || ruler.end == null)
                        {
                            continue;
                        }

                        // A negative parentId means the end point has no parent node.
                        Node startNode = ruler.start.parentId >= 0 ? sceneManager.GetNode(ruler.start.parentId) : null;
                        Node endNode = ruler.end.parentId >= 0 ? sceneManager.GetNode(ruler.end.parentId) : null;

                        // For example, wPosition (2,0,0) with offset (0,1,0) gives (2,1,0).
                        HUDRuler hudRuler = HUDRuler.Create(ruler.internalId,
                            ruler.start.wPosition + m_resetPositionOffset, startNode,
                            ruler.end.wPosition + m_resetPositionOffset, endNode);

                        // Also writes normals onto hudRuler's end points, so it must run after
                        // Create.
                        Vector3 startOffset = ReadMeasureDrawingInfo(ruler.start.measureDrawingInfo, hudRuler.StartPoint);
                        Vector3 endOffset = ReadMeasureDrawingInfo(ruler.end.measureDrawingInfo, hudRuler.EndPoint);
                        // When both offsets are zero, the ruler keeps its default drawing data.
                        if (startOffset != Vector3.zero || endOffset != Vector3.zero)
                        {
                            hudRuler.SetMeasureDrawingData(startOffset, endOffset);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure stops the remaining rulers. Rulers already created stay.
                Logger.LogError("Error in RulersReader :\n" + e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restores the surface normals of an end point (stored in its parent node space) and returns its measure drawing offset
        /// </summary>
        private static Vector3 ReadMeasureDrawingInfo(DocumentRulers.Ruler.EndPoint.MeasureDrawingInfo info, HUDRuler.EndPointInfo endPoint)
        {
            // Without info, the end point's normals are left untouched and the offset is zero.
            if (info == null)
            {
                return Vector3.zero;
            }

            endPoint.approxSurfaceNormal = info.approxNormal;
            // A null list clears the normals instead of keeping the previous ones.
            endPoint.surfaceNormals = info.surfaceNormals != null ? info.surfaceNormals.ToArray() : null;

            return info.offset;
        }
    }
}
