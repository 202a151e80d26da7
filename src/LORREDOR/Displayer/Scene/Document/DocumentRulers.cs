/*
 * XML mapping for the "rulers" section: a visibility flag, the highest ruler internal id as text,
 * and a list of rulers, each with an internal id and a start and an end point. Each endpoint
 * stores its parent's id, a world position and optional drawing data for the measure. Vector
 * values live in Vector3 fields excluded from XML and are exposed through string properties that
 * VectorUtils and MiscUtils convert, so XmlSerializer only sees text attributes.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Utils;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("rulers")]
    public class DocumentRulers
    {
        public bool showRulers;
        public string maxInternalId = string.Empty;

        public class Ruler
        {
            [XmlAttribute] public int internalId;
            public EndPoint start;
            public EndPoint end;

            /// <summary>
            /// Used by XmlSerializer; internalId stays -1 and both endpoints stay null unless the
            /// document supplies them.
            /// </summary>
            public Ruler()
            {
                internalId = -1;
                start = null;
                end = null;
            }

            public Ruler(int id, EndPoint start, EndPoint end)
            {
                this.internalId = id;
                this.start = start;
                this.end = end;
            }

            public class EndPoint
            {
                [XmlAttribute] public int parentId;
                
                /// <summary>
                /// Attribute text for wPosition; an empty attribute resets the position to zero,
                /// and when the attribute is absent the setter never runs, leaving the
                /// constructor's zero.
                /// </summary>
                [XmlAttribute("wPosition")]
                public string sWPosition
                {
                    get
                    {
                        return VectorUtils.VectorToString(wPosition);
                    }
                    set
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            wPosition = VectorUtils.ParseVector3(value);
                        }
                        else
                        {
                            wPosition = Vector3.zero;
                        }
                    }
                }
                [XmlIgnore] public Vector3 wPosition;

                /// <summary>
                /// Null by default, in which case the serializer writes no element for it.
                /// </summary>
                public MeasureDrawingInfo measureDrawingInfo;
                public class MeasureDrawingInfo
                {
                    /// <summary>
                    /// offset and approxNormal follow the wPosition rule: empty text gives
                    /// Vector3.zero.
                    /// </summary>
                    [XmlAttribute("offset")]
                    public string sOffset
                    {
                        get
                        {
                            return VectorUtils.VectorToString(offset);
                        }
                        set
                        {
                            if (!string.IsNullOrEmpty(value))
                            {
                                offset = VectorUtils.ParseVector3(value);
                            }
                            else
                            {
                                offset = Vector3.zero;
                            }
                        }
                    }
                    [XmlIgnore] public Vector3 offset;

                    [XmlAttribute("approxNormal")]
                    public string sApproxNormal
                    {
                        get
                        {
                            return VectorUtils.VectorToString(approxNormal);
                        }
                        set
                        {
                            if (!string.IsNullOrEmpty(value))
                            {
                                approxNormal = VectorUtils.ParseVector3(value);
                            }
                            else
                            {
                                approxNormal = Vector3.zero;
                            }
                        }
                    }
                    [XmlIgnore]
                    public Vector3 approxNormal;

                    /// <summary>
                    /// Returns null for a null or empty list, so the attribute is left out instead
                    /// of being written empty.
                    /// </summary>
                    [XmlAttribute("surfaceNormals")]
                    public string sSurfaceNormals
                    {
                        get
                        {
                            if (surfaceNormals == null || surfaceNormals.Count == 0)
                            {
                                return null;
                            }
                            return MiscUtils.ListToString(surfaceNormals);
                        }
                        // Empty text leaves surfaceNormals as it was, which after the default
                        // constructor is null rather than an empty list.
                        set
                        {
                            if (!string.IsNullOrEmpty(value))
                            {
                                surfaceNormals = VectorUtils.ParseVector3List(value);
                            }
                        }
                    }
                    [XmlIgnore]
                    public List<Vector3> surfaceNormals;

                    public MeasureDrawingInfo()
                    {
                        offset = Vector3.zero;
                        approxNormal = Vector3.zero;
                        surfaceNormals = null;
                    }

                    public MeasureDrawingInfo(Vector3 offset, Vector3 approxNormal, List<Vector3> surfaceNormals)
                    {
                        this.offset = offset;
                        this.approxNormal = approxNormal;
                        this.surfaceNormals = surfaceNormals;
                    }
                }

                /// <summary>
                /// Serializer constructor: parentId -1, position zero, no drawing info.
                /// </summary>
                public EndPoint()
                {
                    parentId = -1;
                    wPosition = Vector3.zero;
                    measureDrawingInfo = null;
                }

                public EndPoint(int parentId, Vector3 wPosition, MeasureDrawingInfo measureDrawingInfo)
                {
                    this.parentId = parentId;
                    this.wPosition = wPosition;
                    this.measureDrawingInfo = measureDrawingInfo;
                }
            }
        }

        /// <summary>
        /// Serialized as a "list" element whose children are named after the Ruler type.
        /// </summary>
        public List<Ruler> list = new List<Ruler>();

        /// <summary>
        /// Parses maxInternalId: "12" gives 12, while empty or non-numeric text is logged and gives
        /// 0.
        /// </summary>
        [XmlIgnore]
        public int MaxInternalId
        {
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
