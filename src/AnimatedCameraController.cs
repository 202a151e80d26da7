using System;
using System.Collections.Generic;
using System.Linq;
using LORREDOR;
using UnityEngine;

/// <summary>
/// This class inherits CameraController and will add an animation between each camera in WayPoints list.
/// </summary>
public class AnimatedCameraController : CameraController
{
    /// <summary>
    /// Array of waypoints describing all the view possibilities.
    /// </summary>
    protected List<CameraWayPoint> m_animWaypoints = new List<CameraWayPoint>();
    [SerializeField] private float _positionThreshold = 0.025f;
    [SerializeField] private float _rotationThreshold = 1f;
    [SerializeField] private float _fovThreshold = 0.01f;
    [SerializeField] private float _nearClipThreshold = 0.1f;

    /// <summary>
    /// Last camera manually selected, to know where to start from when the auto camera system starts.
    /// </summary>
    private CameraWayPoint _selected;

    /// <summary>
    /// Called when the camera list changed.
    /// </summary>
    public event Action OnChange;

    /// <summary>
    /// Called when the selected camera was changed.
    /// </summary>
    public event Action<CameraWayPoint> OnSelected;

    /// <summary>
    /// Last selected camera when user selected one.
    /// </summary>
    public CameraWayPoint Selected
    {
        get { return _selected; }
        set
        {
            // OnSelected is raised on every assignment, even when the value is unchanged.
            _selected = value;
            if (OnSelected != null)
            {
                OnSelected(_selected);
            }
        }
    }

    /// <summary>
    /// Choose the camera following the selected one.
    /// </summary>
    /// <returns>Next camera to see.</returns>
    public CameraWayPoint GetNextCamera()
    {
        // With nothing selected, the cycle starts at the first waypoint. An empty list gives null.
        if (_selected == null)
        {
            if (m_animWaypoints.Count > 0) {
                return m_animWaypoints[0];
            }

            return null;
        }
        
        // A lone selected waypoint has no other camera to move to, so this returns null rather
        // than the same waypoint.
        if (m_animWaypoints.Count == 1) 
        { 
            return null; 
        }
       
        for (int i = 0; i < m_animWaypoints.Count; i++)
        {
            if (m_animWaypoints[i] == _selected)
            {
                // After the last waypoint, the cycle wraps to the first.
                if (i >= m_animWaypoints.Count - 1)
                {
                    return m_animWaypoints[0];
                }

                return m_animWaypoints[i + 1];
            }
        }
        // The selected waypoint is no longer in the list, so there is no next camera.
        return null;
    } 

    /// <summary>
    /// Add a camera to the list.
    /// </summary>
    /// <param name="wayPointName">Name of the waypoint.</param>
    /// <param name="position">Translation</param>
    /// <param name="rotation">Rotate</param>
    /// <param name="fov">Horizontal FOV</param>
    /// <param name="nearClipPlane">NearClipPlane</param>
    /// <param name="index">Where to insert the element. Put before existing element with index. -1 to put at the end.</param>
    public bool AddAnimWayPoint(string wayPointName, Vector3 position, Quaternion rotation, float fov, float nearClipPlane, int index= -1)
    {
        CameraWayPoint newWp = new CameraWayPoint(wayPointName, position, rotation, fov, nearClipPlane);
        try
        {
            // Any negative index appends. An index equal to Count also appends. An index above
            // Count makes Insert throw, which returns false without raising OnChange.
            if (index >= 0)
            {
                m_animWaypoints.Insert(index, newWp);
            }
            else
            {
                m_animWaypoints.Add(newWp);
            }
        }
        catch (Exception)
        {
            Logger.LogError("Could not add or insert the waypoint at index = " + index);
            return false;
        }
        // Raised only after the list is updated, so handlers see the new contents.
        if (OnChange != null)
        {
            OnChange();
        }
        
        return true;
    }

    /// <summary>
    /// Find if any camera waypoints corresponds to given translation, rotation and fov. Returns true if found.
    /// </summary>
    /// <param name="position">Translation</param>
    /// <param name="rotation">Rotate</param>
    /// <param name="fov">HFOV</param>
    /// <param name="nearClipPlane">NearClipPlane</param>
    /// <param name="foundWaypointName">Name of the waypoint if it exists, empty string otherwise</param>
    /// <returns>True or False if a camera has been found</returns>
    public bool FindWaypoint(Vector3 position, Quaternion rotation, float fov, float nearClipPlane, out string foundWaypointName)
    {
        foundWaypointName = "";
        // The first match in list order wins, even if later waypoints are also within tolerance.
        foreach (CameraWayPoint cameraWayPoint in m_animWaypoints)
        {
            if (AreConsideredEqual(position, cameraWayPoint.Translate, _positionThreshold) && 
                AreConsideredEqual(rotation, Quaternion.Euler(cameraWayPoint.Rotate), _rotationThreshold) && 
                AreConsideredEqual(fov, cameraWayPoint.HFov, _fovThreshold) &&
                AreConsideredEqual(nearClipPlane, cameraWayPoint.NearClipPlane, _nearClipThreshold))
            {
                foundWaypointName = cameraWayPoint.name;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Modify the name of the camera waypoint.
    /// </summary>
    /// <param name="cameraWayPoint">Waypoint to modify.</param>
    /// <param name="name">New name.</param>
    public void SetAnimWayPointName(CameraWayPoint cameraWayPoint, string name)
    {
        cameraWayPoint.name = name;

        if (OnChange != null)
        {
            OnChange();
        }
    }

    /// <summary>
    /// Return the ith camera waypoint.
    /// </summary>
    /// <param name="index">Index of CameraWayPoint.</param>
    public CameraWayPoint GetAnimWayPoint(int index)
    {
        if (!IsWayPointIndexValid(index)) { return null; }

        return m_animWaypoints[index];
    }

    /// <summary>
    /// Search in list to find index of given CameraWaypoint.
    /// </summary>
    /// <param name="cameraWayPoint"></param>
    /// <returns></returns>
    public int GetAnimWayPointIndex(CameraWayPoint cameraWayPoint)
    {
        for (int i = 0; i < m_animWaypoints.Count; i++)
        {
            if(m_animWaypoints[i] == cameraWayPoint)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Remove a camera from the list.
    /// </summary>
    /// <param name="index">CameraWayPoint's index.</param>
    public bool RemoveAnimWaypoint(int index)
    {
        if (!IsWayPointIndexValid(index)) { return false; }

        // Deselect the camera if it is the one being removed
        if (Selected == GetAnimWayPoint(index))
        {
            Selected = null;
        }

        m_animWaypoints.RemoveAt(index);

        if (OnChange != null)
        {
            OnChange();
        }

        return true;
    }

    /// <summary>
    /// Change the index of the camera in the list.
    /// </summary>
    /// <param name="srcIndex">Initial camera's index.</param>
    /// <param name="dstIndex">New camera's index.</param>
    public void MoveAnimWayPointInList(int srcIndex, int dstIndex)
    {
        if (dstIndex == srcIndex) { return; }

        CameraWayPoint cameraWayPoint = m_animWaypoints[srcIndex];
        m_animWaypoints.RemoveAt(srcIndex);
        if (dstIndex < srcIndex) { m_animWaypoints.Insert(dstIndex, cameraWayPoint); }
        // After RemoveAt, the items after srcIndex shift down by one, so dstIndex means "before
        // the element that was at dstIndex". With [A,B,C,D], moving 0 to 3 gives [B,C,A,D], and
        // moving 0 to 4 appends A. Indexes are not validated, so an out-of-range srcIndex throws.
        if (dstIndex > srcIndex) { m_animWaypoints.Insert(dstIndex-1, cameraWayPoint); }

        if (OnChange != null)
        {
            OnChange();
        }
    }

    /// <summary>
    /// Returns copy of animated waypoints.
    /// </summary>
    public List<CameraWayPoint> GetAnimWaypoints()
    {
        // Changes to the returned list do not alter m_animWaypoints and raise no OnChange.
        return new List<CameraWayPoint>(m_animWaypoints);
    }

    /// <summary>
    /// Check if 2 floats are equal with a tolerance.
    /// </summary>
    private bool AreConsideredEqual(float f1, float f2, float threshold)
    {
        // The comparison is strict, so a zero threshold never matches, even for identical values.
        return Mathf.Abs(f1 - f2) < threshold;
    }

    /// <summary>
    /// Check if 2 quaternions are equal with a tolerance.
    /// </summary>
    private bool AreConsideredEqual(Quaternion rotation1, Quaternion rotation2, float threshold)
    {
        return Mathf.Abs(Quaternion.Angle(rotation1, rotation2)) < threshold;
    }

    /// <summary>
    /// Check if 2 vectors are equal with a tolerance.
    /// </summary>
    private bool AreConsideredEqual(Vector3 position1, Vector3 position2, float threshold)
    {
        // Comparing squared lengths avoids a square root. A 0.025 threshold accepts distances
        // below 0.025.
        return (position1 - position2).sqrMagnitude < threshold * threshold;
    }

    private bool IsWayPointIndexValid(int index)
    {
        return index >= 0 && index < m_animWaypoints.Count;
    }
}
