using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Utils;
using static LORREDOR.Utils.MathUtils;
using LORREDOR.Collision;

/// <summary>
/// Kinematic capsule controller. Move tests the capsule against CustomColliders found through the
/// scene node hierarchy and CollisionManager.MiscColliders, and pushes it out of contacts. Its axis
/// is always world up.
/// </summary>
public class CustomCharacterController : MonoBehaviour {

    // Member fields
    // -----------------
    public float m_height = 2.0f;
    public float m_radius = 0.25f;
    public Vector3 m_centerWorldOffset = Vector3.zero;
    public float m_skinDepth = 0.08f;
    /// <summary>
    /// m_minStepSize and m_maxStepSize bound the hit height, measured from the capsule bottom, used
    /// in ProcessHit.
    /// </summary>
    public float m_minStepSize = 0.05f;
    public float m_maxStepSize = 0.25f;
    /// <summary>
    /// Longest sub-step Move takes, unless that would need more than m_maxComputationTimeSteps
    /// sub-steps.
    /// </summary>
    public float m_computationStepDeltaPosMax = 0.05f;
    public int m_maxComputationTimeSteps = 10;
    public LayerMask m_collisionLayers;
    
    private bool m_detectCollisions = true;
    // -----------------
    
    // Member fields
    // -----------------
    private Transform m_transform;
    private Capsule3 m_capsule;
    private List<Node> m_hitNodes;
    private List<CustomCollider> m_collidersToTest;
    private List<CustomMeshCollider> m_meshCollidersToTest;
    private List<CustomPlaneCollider> m_planeCollidersToTest;
    private List<MeshContactInfo> m_meshCollidersContacts;
    private List<GenContactInfo> m_othersContacts;
    /// <summary>
    /// Bit flags, combined with |; rebuilt from None on each collision pass.
    /// </summary>
    private CCCollisionFlags m_collisionFlags;
    private CCCollisionFlags m_lastCollisionFlags;
    // -----------------

    // References
    // -----------------
    private CollisionManager m_collisionManager;
    private SceneManager m_sceneManager;
    // -----------------

    public enum CCCollisionFlags {
        None = 0,
        Sides = 1 << 0,
        Above = 1 << 1,
        Below = 1 << 2
    }

    public class MeshContactInfo {
        public CustomMeshCollider meshCollider;
        public Triangle3InterInfo[] contacts;

        public MeshContactInfo(CustomMeshCollider meshCollider, Triangle3InterInfo[] contacts) {
            this.meshCollider = meshCollider;
            this.contacts = contacts;
        }
    }

    public class GenContactInfo {
        public CustomCollider collider;
        public ContactInfo[] contacts;
    }

    public class ContactInfo {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    private void Awake() {
        m_transform = transform;
        m_hitNodes = new List<Node>();
        m_collidersToTest = new List<CustomCollider>();
        m_meshCollidersToTest = new List<CustomMeshCollider>();
        m_planeCollidersToTest = new List<CustomPlaneCollider>();
        m_meshCollidersContacts = new List<MeshContactInfo>();
        m_othersContacts = new List<GenContactInfo>();
    }

    private void Start() {
        InitCapsule();
    }

    private void InitCapsule() {
        // The character orientation is supposed fixed, rotations are ignored
        Vector3 a = m_transform.position;
        // Example: height 2 and radius 0.25 give a half extent of 0.75, so the segment spans 1.5
        // and the caps add 0.25 each. A height below twice the radius clamps to 0, leaving a
        // sphere.
        float segmentHalfExtent = Mathf.Max(0, 0.5f * m_height - m_radius);
        m_capsule = new Capsule3(new Segment3(a + m_centerWorldOffset - segmentHalfExtent * Vector3.up,
                                              a + m_centerWorldOffset + segmentHalfExtent * Vector3.up),
                                 m_radius);
    }

    /// <summary>
    /// Only the center follows the transform; radius and extent stay as built in InitCapsule or set
    /// by Height.
    /// </summary>
    private void UpdateCapsule() {
        // The character orientation is supposed fixed, rotations are ignored
        m_capsule.segment.center = m_transform.position + m_centerWorldOffset;
    }

    /// <summary>
    /// Subtrees whose hierarchy AABB misses the capsule are pruned; every node whose AABB is hit is
    /// added, inner nodes included.
    /// </summary>
    private void TestSceneNodesIntersection(Node node) {
        // Test intersection between this node's hierarchy AABB and the perso's capsule
        if(TestAABBIntersection(node.HierarchyAABB)) {
            m_hitNodes.Add(node);
            // Continue recursion, there is an intersection somewhere in this node hierarchy
            List<Node> children = node.Children;
            for(int i = 0; i < children.Count; ++i) {
                TestSceneNodesIntersection(children[i]);
            }
        }
        // Otherwise, there is no intersection and no child above can have an intersection with the perso for sure
    }

    /// <summary>
    /// Uses the AABB point closest to the segment center. Example: radius 0.25, extent 0.75, point
    /// 0.1 off-axis and 0.9 above: the horizontal check passes, 0.9 exceeds the extent, and the
    /// distance to the top end, sqrt(0.01 + 0.0225) ≈ 0.18, is under 0.25, so it intersects.
    /// </summary>
    private bool TestAABBIntersection(AABB aabb) {
        // Compute capsule segment point closest to this AABB
        Vector3 closestPoint = MathUtils.GetClosestPoint3OnAABB(m_capsule.segment.center, aabb);
        // Compute independently vertical (resp. horizontal) component of this vector
        float verticalProjLength = (closestPoint - m_capsule.segment.center).y;
        Vector3 horizontalProj = closestPoint - verticalProjLength * Vector3.up;
        // If this vector is smaller than capsule radius -> potential intersection <-> sphere/capsule intersects AABB
        float radiusSqr = m_capsule.radius * m_capsule.radius;
        if((horizontalProj - m_capsule.segment.center).sqrMagnitude <= radiusSqr &&
            (
                // Not outside the capsule's segment along the vertical axis (i.e. point inside the caspsule's segment infinite cylinder)
                Mathf.Abs(verticalProjLength) <= m_capsule.segment.extent ||
                // Project the closest point to the segment along its direction, starting from segment.P0/P1
                // i.e. project the point on the vertical edge of the cylinder (point is outside of the cylinder, but in the sphere)
                ((closestPoint - m_capsule.segment.center - Mathf.Sign(verticalProjLength) * m_capsule.segment.extent * m_capsule.segment.direction).sqrMagnitude < radiusSqr)
            )) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves by deltaPos corrected for contacts. Order matters: the transform moves first, the
    /// capsule is rebuilt, colliders are gathered and tested at the target, and only then is the
    /// final position set.
    /// </summary>
    private bool CheckCollisions(Vector3 deltaPos) {
        // Avoid GetComponent calls for each operation
        if(m_collisionManager == null) {
            m_collisionManager = CollisionManager.GetInstance();
            if(m_collisionManager == null) {
                // Without managers the move is dropped: the transform has not moved yet.
                return false;
            }
        }
        if(m_sceneManager == null) {
            m_sceneManager = SceneManager.GetInstance();
            if(m_sceneManager == null) {
                return false;
            }
        }

        // Test each BS to know if we have any intersection
        Vector3 curPos = m_transform.position;
        m_transform.position += deltaPos;
        // Update internal representation after tentative move
        UpdateCapsule();

        #region COLLECTION OF COLLIDERS ON SCENE NODES
        // Clear every frame to get fresh results (no caching)
        m_hitNodes.Clear();
        m_meshCollidersToTest.Clear();
        m_planeCollidersToTest.Clear();
        m_meshCollidersContacts.Clear();

        List<Node> nodes = m_sceneManager.GetRootNode().Children;
        for(int i = 0; i < nodes.Count; ++i) {
            TestSceneNodesIntersection(nodes[i]);
        }

        // At this point, if there is at least one node in the hit list, we know the player is colliding with one/several objects
        // Get all mesh colliders instantiated by this node hierarchy from the node's asset
        if(m_hitNodes.Count > 0) {
            
            // Clear every frame to get fresh results (no caching)
            m_collidersToTest.Clear();
            // First test all collider's AABB intersection and find which ones will need an explicit full intersection test
            for(int i = 0; i < m_hitNodes.Count; ++i) {
                Node node = m_hitNodes[i];
                // For each node, get colliders attached to the node's asset instance
                if(node.AssetTransform != null) {
                    CustomCollider[] colliders = node.AssetTransform.GetComponentsInChildren<CustomCollider>();
                    // If they exist
                    if(colliders != null && colliders.Length > 0) {
                        // Test if the player's capsule intersects their AABB
                        for(int j = 0; j < colliders.Length; ++j) {
                            CustomCollider collider = colliders[j];
                            if(TestAABBIntersection(collider.AABB)) {
                                m_collidersToTest.Add(collider);
                            }
                        }
                    }
                }
            }

            // Search potential colliders to test intersections for
            if(m_collidersToTest.Count > 0) {
                for(int i = 0; i < m_collidersToTest.Count; ++i) {
                    CustomCollider collider = m_collidersToTest[i];
                    if(collider is CustomMeshCollider) {
                        m_meshCollidersToTest.Add(collider as CustomMeshCollider);
                    }
                    else if(collider is CustomPlaneCollider) {
                        m_planeCollidersToTest.Add(collider as CustomPlaneCollider);
                    }
                    else {
                        // Other types not supported yet
                        continue;
                    }
                }
            }
        }
        #endregion
        #region COLLECTION OF MISC COLLIDERS
        // Misc colliders skip the AABB pretest and always go to the exact test.
        List<CustomCollider> miscColliders = m_collisionManager.MiscColliders;
        if(miscColliders.Count > 0) {
            for(int i = 0; i < miscColliders.Count; ++i) {
                CustomCollider collider = miscColliders[i];
                if(collider is CustomMeshCollider) {
                    m_meshCollidersToTest.Add(collider as CustomMeshCollider);
                }
                else if(collider is CustomPlaneCollider) {
                    m_planeCollidersToTest.Add(collider as CustomPlaneCollider);
                }
                else {
                    // Other types not supported yet
                    continue;
                }
            }
        }
        #endregion
        #region MESH COLLIDERS TESTS
        // If there are any potential mesh collider, test intersections
        if(m_meshCollidersToTest.Count > 0) {
            TestMeshCollidersIntersection();
        }
        #endregion
        #region OTHER COLLIDERS TESTS
        // Cleared even when no plane is tested, so stale plane contacts are not processed again.
        m_othersContacts.Clear();
        if(m_planeCollidersToTest.Count > 0) {
            TestPlaneCollidersIntersection();
        }
        #endregion
        #region COLLISIONS PROCESSING
        Vector3 correctionDelta = Vector3.zero;
        // Corrections are accumulated into deltaPos, so the final position below is the start plus
        // the corrected delta.
        ProcessCollisions(deltaPos.normalized, ref deltaPos, out correctionDelta);
        #endregion

        // Reset perso position
        m_transform.position = curPos + deltaPos;
        // Update internal representation after final move
        UpdateCapsule();

        return false;
    }

    private void TestPlaneCollidersIntersection() {
        for(int i = 0; i < m_planeCollidersToTest.Count; ++i) {
            CustomPlaneCollider planeCollider = m_planeCollidersToTest[i];
            // No orientation to the plane (at least from the CustomPlaneCollider's type, the transform of the object could possibly have a strange orientation)
            Plane3 plane = new Plane3(planeCollider.Transform.up, planeCollider.Transform.position);
            // Signed distances of the segment ends; opposite signs mean the segment crosses the
            // plane, recorded at the crossing with distance 0.
            float sp0 = plane.DistanceTo(m_capsule.segment.P0);
            float sp1 = plane.DistanceTo(m_capsule.segment.P1);
            // Segment intersecting with plane
            if(sp0 * sp1 < 0) {
                Vector3 intersVec;
                if(MathUtils.GetLine3Plane3Intersection(new Line3(m_capsule.segment), plane, out intersVec)) {
                    GenContactInfo info = new GenContactInfo();
                    info.collider = planeCollider;
                    info.contacts = new ContactInfo[1];
                    ContactInfo ctInfo = new ContactInfo();
                    ctInfo.point = intersVec;
                    ctInfo.normal = plane.normal;
                    ctInfo.distance = 0.0f;
                    info.contacts[0] = ctInfo;
                    m_othersContacts.Add(info);
                }
            }
            else {
                // Use the segment point closest to the plane, projected onto the plane
                Vector3 contactPoint;
                float dist;
                if(Mathf.Abs(sp0) < Mathf.Abs(sp1)) {
                    // Example: radius 0.25 and nearer end 0.2 from the plane give dist -0.05, a
                    // 0.05 overlap. The contact point is that end projected onto the plane.
                    dist = Mathf.Abs(sp0) - m_capsule.radius;
                    contactPoint = m_capsule.segment.P0 - sp0 * plane.normal;
                }
                else {
                    dist = Mathf.Abs(sp1) - m_capsule.radius;
                    contactPoint = m_capsule.segment.P1 - sp1 * plane.normal;
                }
                // Contact if this segment point is within the capsule radius of the plane
                if(dist <= 0.0f) {
                    GenContactInfo info = new GenContactInfo();
                    info.collider = planeCollider;
                    info.contacts = new ContactInfo[1];
                    ContactInfo ctInfo = new ContactInfo();
                    ctInfo.point = contactPoint;
                    ctInfo.normal = plane.normal; // The normal is not necessarily of unit length
                    ctInfo.distance = dist;
                    info.contacts[0] = ctInfo;
                    m_othersContacts.Add(info);
                }
            }
        }
    }

    private void TestMeshCollidersIntersection() {
        for(int i = 0; i < m_meshCollidersToTest.Count; ++i) {
            CustomMeshCollider meshCollider = m_meshCollidersToTest[i];
            // Without a usable BVH, every triangle of the mesh is tested.
            BVH bvh = meshCollider.BVH;
            // If the BVH is present for this collider, use it to refine broadphase
            if(bvh != null && bvh.IsAvailable) {
                Triangle3InterInfo[] contacts;
                if(bvh.TestCharacterControllerIntersection(m_capsule, out contacts)) {
                    m_meshCollidersContacts.Add(new MeshContactInfo(meshCollider, contacts));
                }
            }
            // Else
            else {
                Triangle3InterInfo[] contacts;
                if(MathUtils.GetCapsuleMeshIntersection(m_capsule, meshCollider.Transform, meshCollider.Indices, meshCollider.Vertices, 0, meshCollider.Indices.Length, out contacts)) {
                    m_meshCollidersContacts.Add(new MeshContactInfo(meshCollider, contacts));
                }
            }
        }
    }

    private void DrawMeshCollidersContacts() {
        for(int i = 0; i < m_meshCollidersContacts.Count; ++i) {
            MeshContactInfo info = m_meshCollidersContacts[i];
            int[] indices = info.meshCollider.Indices;
            Vector3[] vertices = info.meshCollider.Vertices;
            Vector3[] normals = info.meshCollider.Normals;
            for(int j = 0; j < info.contacts.Length; ++j) {
                Triangle3InterInfo interInfo = info.contacts[j];
                Vector3 worldPos = info.meshCollider.Transform.TransformPoint(
                                                interInfo.barycentricCoords.x * vertices[indices[interInfo.triangleIndex + 0]] +
                                                interInfo.barycentricCoords.y * vertices[indices[interInfo.triangleIndex + 1]] +
                                                interInfo.barycentricCoords.z * vertices[indices[interInfo.triangleIndex + 2]]);
                Vector3 worldNormal = info.meshCollider.Transform.TransformPoint(
                                                interInfo.barycentricCoords.x * normals[indices[interInfo.triangleIndex + 0]] +
                                                interInfo.barycentricCoords.y * normals[indices[interInfo.triangleIndex + 1]] +
                                                interInfo.barycentricCoords.z * normals[indices[interInfo.triangleIndex + 2]]);
                DrawUtils.DrawPoint(worldPos, Color.red, 0.1f, true, true);
                DrawUtils.DrawLine(worldPos, worldPos + 0.5f * worldNormal, Color.magenta, true, true);
            }
        }
    }

    private void DrawOtherCollidersContacts() {
        for(int i = 0; i < m_othersContacts.Count; ++i) {
            GenContactInfo info = m_othersContacts[i];
            for(int j = 0; j < info.contacts.Length; ++j) {
                ContactInfo ctInfo = info.contacts[j];
                DrawUtils.DrawPoint(ctInfo.point, Color.blue, 0.1f, true, true);
                DrawUtils.DrawLine(ctInfo.point, ctInfo.point + 0.5f * ctInfo.normal, Color.magenta, true, true);
            }
        }
    }

    private void ProcessCollisions(Vector3 moveDirection, ref Vector3 deltaPos, out Vector3 correctionDelta) {
        correctionDelta = Vector3.zero;
        // Previous flags are kept so ProcessHit can tell whether the same kind of contact also
        // existed on the last pass.
        m_lastCollisionFlags = m_collisionFlags;
        m_collisionFlags = CCCollisionFlags.None;

        if(m_meshCollidersContacts.Count > 0) {
            for(int i = 0; i < m_meshCollidersContacts.Count; ++i) {
                MeshContactInfo info = m_meshCollidersContacts[i];
                int contactsCount = info.contacts.Length;
                int numStep = 1;
                // Caps work per collider by striding: 12 contacts give step 2, processing 0, 2,
                // ..., 10; up to 9 contacts give step 1, all processed.
                if(contactsCount > 5) {
                    numStep = contactsCount / 5;
                }
                int[] indices = info.meshCollider.Indices;
                Vector3[] vertices = info.meshCollider.Vertices;
                Vector3[] normals = info.meshCollider.Normals;
                for(int j = 0; j < contactsCount; j+= numStep) {
                    Triangle3InterInfo interInfo = info.contacts[j];
                    // triangleIndex is used as the offset of the triangle's first index; position
                    // and normal are interpolated with the barycentric weights, the normal
                    // transformed as a direction and normalized.
                    Vector3 worldPos = info.meshCollider.Transform.TransformPoint(
                                                    interInfo.barycentricCoords.x * vertices[indices[interInfo.triangleIndex + 0]] +
                                                    interInfo.barycentricCoords.y * vertices[indices[interInfo.triangleIndex + 1]] +
                                                    interInfo.barycentricCoords.z * vertices[indices[interInfo.triangleIndex + 2]]);
                    Vector3 worldNormal = info.meshCollider.Transform.TransformDirection(
                                                    interInfo.barycentricCoords.x * normals[indices[interInfo.triangleIndex + 0]] +
                                                    interInfo.barycentricCoords.y * normals[indices[interInfo.triangleIndex + 1]] +
                                                    interInfo.barycentricCoords.z * normals[indices[interInfo.triangleIndex + 2]]);

                    ProcessHit(worldPos, worldNormal.normalized, interInfo.distance, moveDirection, ref deltaPos, ref correctionDelta);
                }
            }
        }
        
        if(m_othersContacts.Count > 0) {
            for(int i = 0; i < m_othersContacts.Count; ++i) {
                GenContactInfo info = m_othersContacts[i];
                for(int j = 0; j < info.contacts.Length; ++j) {
                    ContactInfo ctInfo = info.contacts[j];
                    ProcessHit(ctInfo.point, ctInfo.normal.normalized, ctInfo.distance, moveDirection, ref deltaPos, ref correctionDelta);
                }
            }
        }
    }

    private void ProcessHit(Vector3 hitPoint, Vector3 hitNormal, float hitDistance, Vector3 moveDirection, ref Vector3 deltaPos, ref Vector3 correctionDelta) {
        // Measured from the center already shifted by earlier corrections in this pass.
        Vector3 hitVector = hitPoint - m_capsule.segment.center - correctionDelta;

        // Update used to determine which type of hit occurred and reset collision flags
        bool wasContactRegistered = false;
        // Above or Below only when the hit lies past the segment end, on a cap; otherwise Sides.
        if(Mathf.Abs(hitVector.y) > m_capsule.segment.extent) {
            if(Mathf.Sign(hitVector.y) < 0) {
                if((m_lastCollisionFlags & CCCollisionFlags.Below) != 0) {
                    wasContactRegistered = true;
                }
                m_collisionFlags |= CCCollisionFlags.Below;
            }
            else {
                if((m_lastCollisionFlags & CCCollisionFlags.Above) != 0) {
                    wasContactRegistered = true;
                }
                m_collisionFlags |= CCCollisionFlags.Above;
            }
        }
        else {
            if((m_lastCollisionFlags & CCCollisionFlags.Sides) != 0) {
                wasContactRegistered = true;
            }
            m_collisionFlags |= CCCollisionFlags.Sides;
        }

        // Detemrine if it is a step hit
        bool shouldTreatAsStep = false;
        // Height above the capsule bottom, assuming a vertical segment. Example: height 2, center
        // y 1, hit y 0.1 gives 0.1, inside the default 0.05 to 0.25 interval.
        float hitHeight = (hitPoint - m_capsule.segment.center - correctionDelta + 0.5f * m_height * m_capsule.segment.direction).y;
        // If this was already a contact for this controller and if the hit height is outside the budget of acceptable intervals:
        if(wasContactRegistered && (hitHeight < m_minStepSize || hitHeight > m_maxStepSize)) {
            shouldTreatAsStep = true;
        }

        // A repeat contact whose height falls outside the interval only loses the motion into the
        // surface; any other hit is pushed out along the normal.
        if(shouldTreatAsStep) {
            float curScalarProj = Vector3.Dot(deltaPos, hitNormal);
            // Motion away from or along the surface is left unchanged.
            if(curScalarProj < -Mathf.Epsilon) {
                deltaPos = deltaPos + (-curScalarProj) * hitNormal;
                correctionDelta = correctionDelta + (-curScalarProj) * hitNormal;
            }
        }
        else {
            // hitDistance -0.05 and skin 0.08 move 0.01 along the normal, leaving a 0.04 overlap.
            correctionDelta = correctionDelta + (-hitDistance - 0.5f * m_skinDepth) * hitNormal;
            deltaPos = deltaPos + (-hitDistance - 0.5f * m_skinDepth) * hitNormal;
        }
    }

    public bool DetectCollisions {
        get {
            return m_detectCollisions;
        }

        set {
            m_detectCollisions = value;
        }
    }

    /// <summary>
    /// Reflects only the last collision pass.
    /// </summary>
    public bool IsGrounded {
        get {
            return (m_collisionFlags & CCCollisionFlags.Below) != 0;
        }
    }

    public Vector3 Center {
        get {
            return m_capsule.segment.center;
        }
    }

    public float Height {
        get {
            return m_height;
        }

        // Same formula as InitCapsule; the segment center is not moved.
        set {
            m_height = value;
            // Update capsule extent along the vertical axis
            float segmentHalfExtent = Mathf.Max(0, 0.5f * m_height - m_radius);
            m_capsule.segment.extent = segmentHalfExtent;
        }
    }

    public CCCollisionFlags CollisionFlags {
        get {
            return m_collisionFlags;
        }
    }

    /// <summary>
    /// Keeps the capsule on the transform when other code moves it between Move calls.
    /// </summary>
    private void LateUpdate() {
        UpdateCapsule();
    }

    /// <summary>
    /// Long moves are split into sub-steps. Example: step 0.05, length 0.12: passes of 0.05, 0.05
    /// and a final 0.02. Length 1 with a cap of 10 steps would need 20, so each step is 0.1.
    /// </summary>
    public CCCollisionFlags Move(Vector3 deltaPos) {
        // Normalize move delta len if too high, to compute it in several steps
        float moveLength = deltaPos.magnitude;
        if(moveLength > m_computationStepDeltaPosMax) {
            float remainingLength = m_computationStepDeltaPosMax;
            // If the number of time steps would exceed thresholds, clamp it to [m_maxComputationTimeSteps]
            if(Mathf.FloorToInt(moveLength / m_computationStepDeltaPosMax) > m_maxComputationTimeSteps) {
                remainingLength = moveLength / m_maxComputationTimeSteps;
            }
            
            Vector3 deltaNorm = deltaPos / moveLength;
            float curLength = 0;
            int numStep = 0;
            do {
                curLength += remainingLength;
                numStep++;

                if(curLength >= moveLength) {
                    // Last sub-step covers only what remains so the total equals moveLength.
                    CheckCollisions((moveLength - curLength + remainingLength) * deltaNorm);
                    break;
                }
            } while(!CheckCollisions(remainingLength * deltaNorm));
        }
        else {
            CheckCollisions(deltaPos);
        }

        // Flags come from the last sub-step only, since each pass resets them.
        return m_collisionFlags;
    }
}
