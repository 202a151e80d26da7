/*
 * Static helpers that compute a transform hierarchy's mesh bounds in the root's local space, wait
 * on WWW requests from coroutines, and turn Virtools-style matrix strings into Unity position,
 * axes and scale. Others parse comma-separated vectors and 0–255 colours with the invariant
 * culture, and walk XmlNode trees. GetXmlValue and GetXmlNode share a query form
 * "name,attr=value/child": each '/' step picks a child by name, and every attr=value filter is
 * checked through HasAttribute. Numbers go through float.Parse, so a malformed number throws
 * FormatException to the caller.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using UnityEngine;

// Just a bunch of functions that can help to solve specific problems
public class JTools
{
    // Get the bounds of a transform, including all of its children bounds inside its local space
    public static Bounds GetHierarchicalBounds(Transform iRoot)
    {
        // A null root, or a hierarchy with no renderable mesh, yields zero-size bounds at the
        // origin.
        Bounds lBounds = new Bounds();
        if (iRoot && GetHierarchicalBounds(iRoot, iRoot, out lBounds))
        {
            return lBounds;
        }
        else
        {
            lBounds.center = Vector3.zero;
            lBounds.size = Vector3.zero;
            return lBounds;
        }
    }

    /// <summary>
    /// Starts with this object's own mesh bounds, then merges each child's subtree bounds by
    /// component-wise min and max. The flag records whether anything was found yet, so an empty
    /// default Bounds at the origin is never merged in and cannot stretch the result toward the
    /// root's origin.
    /// </summary>
    private static bool GetHierarchicalBounds(Transform iObj, Transform iRoot, out Bounds oBounds)
    {
        // Get all bounds hierarchical
        oBounds = new Bounds();
        bool oNotEmpty = GetBounds(iObj, iRoot, out oBounds);
        Bounds lTmpBounds = new Bounds();
        for (int i = 0; i < iObj.childCount; i++)
        {
            if (GetHierarchicalBounds(iObj.GetChild(i), iRoot, out lTmpBounds))
            {
                // When this object has no mesh, the first non-empty child's box is taken as it is;
                // later boxes are merged into it.
                if (oNotEmpty)
                {
                    // We expand bounds in that case
                    oBounds.min = Vector3.Min(oBounds.min, lTmpBounds.min);
                    oBounds.max = Vector3.Max(oBounds.max, lTmpBounds.max);
                }
                else
                {
                    // We affect the bounds in that case
                    oBounds = lTmpBounds;
                    oNotEmpty = true;
                }
            }
        }

        return oNotEmpty;
    }

    /// <summary>
    /// Counts only objects with both a MeshRenderer and a MeshFilter holding a mesh; otherwise it
    /// returns false and leaves oBounds empty.
    /// </summary>
    private static bool GetBounds(Transform iObj, Transform iRoot, out Bounds oBounds)
    {
        oBounds = new Bounds();
        if ((iObj.gameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer))
        {
            // Get the verts of the current object
            MeshFilter lMeshFilter = iObj.gameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
            if (lMeshFilter && lMeshFilter.mesh)
            {
                Vector3[] lMeshVerts = lMeshFilter.mesh.vertices;
                // We start this to zero
                Vector3 lCurVert = Vector3.zero;
                Vector3 lMinBounds = lCurVert;
                Vector3 lMaxBounds = lCurVert;

                // We transform mesh data from local space to iRoot(passed to function) local space
                for (int j = 0; j < lMeshVerts.Length; j++)
                {
                    // Each vertex goes from object-local to world to root-local space, so the box
                    // is axis-aligned in the root's space, not the object's.
                    lCurVert = iRoot.InverseTransformPoint(iObj.TransformPoint(lMeshVerts[j]));

                    // We set the min/max bounds
                    if (j == 0)
                    {
                        // Seeding from the first vertex keeps the zero start value out of the min
                        // and max; a mesh with no vertices still returns true, with a zero box at
                        // the origin.
                        lMinBounds = lCurVert;
                        lMaxBounds = lCurVert;
                    }
                    else
                    {
                        lMinBounds = Vector3.Min(lMinBounds, lCurVert);
                        lMaxBounds = Vector3.Max(lMaxBounds, lCurVert);
                    }
                }

                oBounds.min = lMinBounds;
                oBounds.max = lMaxBounds;
                return true;
            }
        }

        return false;
    }

    // Use that when you want to wait for WWW to be done
    public static IEnumerator WaitForRequest(WWW iWww, bool iStopIfError)
    {
        // Polls once per end of frame until the request finishes. On error it logs, and with
        // iStopIfError it then yields forever, so the calling coroutine never resumes past it.
        Debug.Log("Waiting for request: " + iWww.url);
        while (!iWww.isDone)
        {
            yield return new WaitForEndOfFrame();
        }
        if (iWww.error != null)
        {
            Debug.LogError(iWww.url + " Error: " + iWww.error);
            while (iStopIfError)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    // Use that to set position out of a rooms.xml/objects.xml files. E.G GetXmlValue(Xml,"matrix",out lString);
    public static bool SetMatrixPosition(Transform iObj, string iMatrix)
    {
        // Applies only position and rotation, since scale is read separately through
        // GetMatrixScale; returns false and leaves the transform untouched when the string does
        // not parse.
        Vector3 lPos = Vector3.zero;
        Vector3 lDir = Vector3.zero;
        Vector3 lUp = Vector3.zero;
        Vector3 lRight = Vector3.zero;
        Vector3 lScale = Vector3.zero;
        if (!VirtoolsMatrixToUnity(iMatrix, out lPos, out lDir, out lUp, out lRight, out lScale))
        {
            return false;
        }

        Transform lCurParent = iObj.parent;

        // We need to rotate using a LookAt with iObj parent to nullptr
        iObj.parent = null;
        // With the parent cleared, LookAt builds a rotation in plain world axes whose forward is
        // the matrix dir and whose up is the matrix up.
        iObj.position = lPos;
        iObj.LookAt(lPos + lDir, lUp);
        Quaternion lRotation = iObj.rotation;
        // The values computed in world space are then assigned as local values after reattaching,
        // so the matrix is read relative to the parent.
        iObj.parent = lCurParent;
        // We set the new local position/scale
        iObj.localPosition = lPos;
        iObj.localRotation = lRotation;

        return true;
    }

    // Get the scale out of a matrix string
    public static Vector3 GetMatrixScale(string iMatrix)
    {
        Vector3 lPos = Vector3.zero;
        Vector3 lDir = Vector3.zero;
        Vector3 lUp = Vector3.zero;
        Vector3 lRight = Vector3.zero;
        Vector3 lScale = Vector3.zero;
        if (!VirtoolsMatrixToUnity(iMatrix, out lPos, out lDir, out lUp, out lRight, out lScale))
        {
            // Unit scale when the string does not parse.
            return Vector3.one;
        }
        return lScale;
    }

    // Convert a Virtools Matrix string into whatever you need
    public static bool VirtoolsMatrixToUnity(string matrixString, out Vector3 pos, out Vector3 dir, out Vector3 up, out Vector3 right, out Vector3 scale)
    {
        // Expects four bracketed rows of four numbers (right, up, dir, position), e.g.
        // "[2,0,0,0][0,1,0,0][0,0,1,0][5,2,3,1]". Splitting on ']' gives four rows plus the empty
        // tail, hence the count of five. That example yields scale (2,1,1), right (1,0,0) and
        // position (5,2,3), and each row's fourth value is ignored. On a shape mismatch, the
        // outputs keep these defaults and false is returned.
        pos = Vector3.zero;
        dir = Vector3.forward;
        up = Vector3.up;
        right = Vector3.right;
        scale = Vector3.one;

        string[] lValues = matrixString.Split(']');

        if (lValues.Length != 5)
        {
            return false;
        }

        for (int i = 0; i < 4; i++)
        {
            // Drops the row's first character, the opening '['.
            lValues[i] = lValues[i].Substring(1, lValues[i].Length - 1);
            string[] lLine = lValues[i].Split(',');
            

            if (lLine.Length != 4) // there are four values per line
            {
                return false;
            }

            switch (i)
            {
                case 0:
                    right.x = float.Parse(lLine[0], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    right.y = float.Parse(lLine[1], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    right.z = float.Parse(lLine[2], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    break;
                case 1:
                    up.x = float.Parse(lLine[0], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    up.y = float.Parse(lLine[1], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    up.z = float.Parse(lLine[2], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    break;
                case 2:
                    dir.x = float.Parse(lLine[0], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    dir.y = float.Parse(lLine[1], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    dir.z = float.Parse(lLine[2], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    break;
                case 3:
                    pos.x = float.Parse(lLine[0], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    pos.y = float.Parse(lLine[1], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    pos.z = float.Parse(lLine[2], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    break;
                default:
                    break;		
            }
        }
        // Row lengths become the axis scales, and the axes are then normalized so they carry
        // direction only.
        scale.x = right.magnitude;
        scale.y = up.magnitude;
        scale.z = dir.magnitude;

        right = right.normalized;
        up = up.normalized;
        dir = dir.normalized;

        return true;
    }

    // Convert a string into a Vector3
    public static Vector3 ParseVector3(string iString)
    {
        // The x value is required, missing y or z stay 0, and extra values are ignored; e.g.
        // "1.5,2" gives (1.5, 2, 0).
        string[] lValues = iString.Split(',');
        Vector3 lVec = Vector3.zero;
        lVec.x = float.Parse(lValues[0], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        if (lValues.Length >= 2)
        {
            lVec.y = float.Parse(lValues[1], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            if (lValues.Length >= 3)
            {
                lVec.z = float.Parse(lValues[2], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
        }

        return lVec;
    }

    // Convert a string into a Vector2
    public static Vector2 ParseVector2(string iString)
    {
        // Same rule for two components: "3" gives (3, 0).
        string[] lValues = iString.Split(',');
        Vector2 lVec = Vector2.zero;
        lVec.x = float.Parse(lValues[0], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        if (lValues.Length >= 2)
        {
            lVec.y = float.Parse(lValues[1], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        }

        return lVec;
    }

    // Convert a string into a rgba Color
    public static Color ParseColor(string iString)
    {
        // Components are given on a 0–255 scale; alpha defaults to 255, so it ends at 1 when
        // omitted. Example: "255,128" gives (1, 0.502, 0, 1) after the division.
        string[] lValues = iString.Split(',');
        Color lColor = new Color(0f, 0f, 0f, 255f);
        lColor.r = float.Parse(lValues[0], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        if (lValues.Length >= 2)
        {
            lColor.g = float.Parse(lValues[1], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            if (lValues.Length >= 3)
            {
                lColor.b = float.Parse(lValues[2], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                if (lValues.Length >= 4)
                {
                    lColor.a = float.Parse(lValues[3], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                }
            }
        }
        // Divides all four channels, alpha included.
        lColor /= 255f; // normalize
        return lColor;
    }

    // Does a given node has a given attribute
    public static bool HasAttribute(XmlNode iNode, string iName, out string oValue)
    {
        // Returns the first attribute whose name matches exactly; oValue stays "" when none does.
        oValue = "";
        foreach (XmlAttribute xmlAttrib in iNode.Attributes)
        {
            if (xmlAttrib.Name == iName)
            {
                oValue = xmlAttrib.Value;
                return true;
            }
        }

        return false;
    }

    // Get the value of the node found by a '/'-separated query, e.g. "node,attrib=value/child"
    public static bool GetXmlValue(XmlNode iNode, string iQuery, out string oValue)
    {
        // Follows one step per '/' segment, taking the first child that matches the name and every
        // attr=value filter; a filter without exactly one '=' fails the match. Only that first
        // match is followed, so later siblings are not tried if a deeper step fails. Example:
        // "room,id=3/name" under a node holding <room id="3"><name>Hall</name></room> gives
        // "Hall".
        oValue = "";
        XmlNode lCurNode = iNode;
        string[] lQueryList = iQuery.Split('/');
        bool lOK = false;
        string lValue = "";
        for (int i = 0; i < lQueryList.Length; i++)
        {
            string[] lQueryNodeList = lQueryList[i].Split(',');
            lOK = false;
            foreach (XmlNode node in lCurNode.ChildNodes)
            {
                if (node.Name == lQueryNodeList[0])
                {
                    lOK = true;
                    for (int j = 1; j < lQueryNodeList.Length; j++)
                    {
                        String[] lAttribList = lQueryNodeList[j].Split('=');
                        if (lAttribList.Length != 2 || !HasAttribute(node, lAttribList[0], out lValue) || lAttribList[1] != lValue)
                        {
                            lOK = false;
                        }

                        if (!lOK)
                        {
                            break;
                        }
                    }
                    if (lOK)
                    {
                        lCurNode = node;
                        break;
                    }
                }
            }
            if (!lOK)
            {
                return false;
            }
        }
        // The result is the Value of the found node's first child, its text for an element with
        // text content; with no children, oValue stays "" yet true is returned.
        if (lOK && lCurNode.FirstChild != null)
        {
            oValue = lCurNode.FirstChild.Value;
        }
        return lOK;
    }

    // Get a xmlnode quey
    public XmlNode GetXmlNode(XmlNode iNode, string iQuery)
    {
        // Matches the first query segment among iNode's children by the same rules as GetXmlValue,
        // then recurses on the rest of the query under the match. Unlike GetXmlValue it
        // backtracks: when the deeper search returns null, later matching siblings are tried.
        // Returns null when no path matches.
        string lCurQuery = iQuery;
        // Only a '/' after the first character splits the query here.
        if (lCurQuery.IndexOf('/') > 0)
        {
            lCurQuery = lCurQuery.Substring(0, lCurQuery.IndexOf('/'));
        }

        bool lOK = false;
        string lValue = "";
        string[] lInterQueryNode = lCurQuery.Split(',');
        lOK = false;
        foreach (XmlNode lNode in iNode.ChildNodes)
        {
            if (lNode.Name == lInterQueryNode[0])
            {
                lOK = true;
                for (int j = 1; j < lInterQueryNode.Length; j++)
                {
                    String[] lAttribList = lInterQueryNode[j].Split('=');
                    if (lAttribList.Length != 2 || !HasAttribute(lNode, lAttribList[0], out lValue) || lAttribList[1] != lValue)
                    {
                        lOK = false;
                    }

                    if (!lOK)
                    {
                        break;
                    }
                }

                // We check if that's our end node, else we call recursive function
                if (lOK)
                {
                    if (lCurQuery == iQuery) // end of story
                    {
                        return lNode;
                    }
                    else
                    {
                        // The part after the first '/' becomes the query for the matched child.
                        int lSlashIndex = iQuery.IndexOf('/');
                        string lSubQuery = iQuery.Substring(lSlashIndex + 1, iQuery.Length - lSlashIndex - 1);
                        XmlNode lXmlNode = GetXmlNode(lNode, lSubQuery);
                        if (lXmlNode != null)
                        {
                            return lXmlNode;
                        }
                    }
                }
            }
        }

        return null;
    }
}
