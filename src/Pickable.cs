using UnityEngine;
using System.Collections.Generic;
using LORREDOR.Displayer.Layers;
using LORREDOR.Utils;


/// <summary>
/// Selectable scene item. Each instance has an id from a static pool. The root of a selection draws
/// the highlight for itself and for every pickable that shares that root.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/Items/Pickable")]
public class Pickable : PickableBase 
{
	public Pickable()
	{
	}

	// give Nothing const to get null pickable
	public static Pickable Nothing { 
		get {
			return null; 
		}
	}

	// Id getter
	public int Id {
		get { 
			return m_id;
		}
	}

	// SelectedChildren getter
	public List<Pickable> SelectedChildren{
		get {
			return m_selectedChildren;
		}
	}

	// Transform getter
	public Transform Transform {
		get {
			return m_transform;
		}
	}

	// snapable getter
	public Snapable Snapable {
		get{
			return m_snapable;
		}
	}

	// SelectionRoot getter and setter

	// get this selected pickable root
	// base pickable is the root
	public Pickable GetSelectionRoot() {
		return m_selectionRoot;
	}
    
    /// <summary>
    /// When this pickable is the root, it caches the bounds of its whole hierarchy. The center is
    /// stored in NodeTransform local space so that DrawSelectionHighlight2 can transform it back
    /// each frame and follow the node. For any other root the cached bounds are left as they were.
    /// </summary>
    protected void SetSelectionRoot(Pickable selectionRoot){
        m_selectionRoot = selectionRoot;
        if (m_selectionRoot == this)
        {
            m_selectionRootHierarchyBounds = MiscUtils.GetHierarchicalBounds(NodeTransform);
            // Convert to local space
            m_selectionRootHierarchyBounds.center = NodeTransform.InverseTransformPoint(m_selectionRootHierarchyBounds.center);
        }
    }

    // get bounds extents
	public override Vector3 GetExtents() {
		// Members of a composite all report the shared extents that CheckPickableComposite
		// distributed, not their own bounds.
		if (!m_isPickableComposite){
			return m_nodeAlignedBounds.extents;
		}
		return m_pickableCompositeAlignedExtents;
	}

	//get center
	public override Vector3 GetCenter() {
		if (!m_isPickableComposite){
			return NodeTransform.TransformPoint(GetLocalCenter());
		}
		return NodeTransform.TransformPoint(m_pickableCompositeLocalCenter);
	}

	// Gets the local center of the pickable.
	public override Vector3 GetLocalCenter() {
		if (!m_isPickableComposite) {
			return m_nodeAlignedBounds.center;
		}
		return m_pickableCompositeLocalCenter;
	}

	// get point to align on the pickable
	// we simply return pickable position
	public override Vector3 GetAnchor(){
		return NodeTransform.position;
	}

	// Gets the local anchor.
	public override Vector3 GetLocalAnchor(){
		return Vector3.zero;
	}

	// GetAxisSnapLocalOffset
	public Vector3 GetAxisSnapLocalOffset(){
		// Worked example: local center (0,1,0) and extents.y 1 give (0,-1,0) - (0,1,0) = (0,-2,0).
		return -GetLocalCenter() - GetExtents().y * Vector3.up;
	}

	// set point to align on the pickable
	// we simply set pickable origin
	public override void SetAnchor(Vector3 position) {
		NodeTransform.position = position;
	}

	// pickable selected
	public bool Selected { 
		get {
			return m_selected;
		}
	}

	// pickable selected as child of other
	public bool SelectedAsChild {
		get {
			return m_selectedAsChild;
		}
	}

	//Add OnInitializedCallback
	public void AddOnInitializedCallback(System.Action<Pickable> callback){
		// Callbacks accumulate and all fire together in Start. Adding the same delegate twice
		// makes it fire twice.
		if (m_onInitializedCallback == null) {
			m_onInitializedCallback = callback;
		}
		else {
			m_onInitializedCallback += callback;
		}
	}

	// Awake is called when the script instance is being loaded.
	public override void Awake() {
        // base.Awake runs first, then the transform is cached for every later use of m_transform.
        base.Awake();

		m_transform = transform;

        // Cache the snapable
        m_snapable = GetComponent<Snapable>();

		// The component is forced on here. Start switches it off again unless the pickable is
		// selected.
		if (!enabled) {
			enabled = true;
		}

		// Both managers are static, so only the first Awake fetches them and every pickable shares
		// them.
		if (m_manipulationManager == null) { 
			m_manipulationManager = ManipulationsManager.GetInstance ();
		}
        
        if (m_cullingManager == null)
        {
            m_cullingManager = ContributionCullingManager.GetInstance();
        }

		// register only if not already registered
		if (m_id == -1) {
			Register ();
		}
	}

	// register gameObject in containers
	public void Register() {
        // Each call adds another entry to the shared pool and overwrites m_id. Awake only calls
        // this while m_id is still -1.
        m_id = m_pickables.AddObject(this);
	}

	public void UnregisterPickable () {
		m_pickables.TryRemoveObject (m_id);
	}

	// Gets the pickable with this id.
	public static Pickable Get (int id) {
        return m_pickables.GetObjectById(id);
    }

	// Gets all.
	public static List<Pickable> GetAll () {
		return m_pickables.GetAllObjects(); 
	}

	private void CalculateBounds() {
        Bounds bounds;
        // If there is no renderer, the renderer is disabled, or GetBounds fails, the previous
        // bounds are kept. Before the first success these are zero-size bounds at the origin.
        if (NodeTransform != null && Renderer != null &&
            Renderer.enabled && 
            MiscUtils.GetBounds(m_transform, NodeTransform, out bounds))
        {
            m_nodeAlignedBounds = bounds;
        }
	}


	// Start is used for initialization
	public override void Start(){

		base.Start ();

		// check layer
		if (((1 << gameObject.layer) & LayerDefines.allPickablesMask) == 0) {
			gameObject.layer = LayerDefines.pickable;
		}

		// by default disabled unless selected
		if (!m_selected) {
			enabled = false;
		}

        if (Node != null)
        {
            SetLayerVisibility(!Node.IgnoreRayCast, Node.IsVisible && IsActive);
        }

        if (m_manipulationManager == null)
        { 
			m_manipulationManager = ManipulationsManager.GetInstance ();
		}
        
        //Fire on init callback 
		if (m_onInitializedCallback != null)
			m_onInitializedCallback (this);

        // register to contribution culling manager
        if (m_cullable && m_cullingManager != null)
        {
            // Registration is skipped when m_cullable is cleared, or when no culling manager was
            // found in Awake.
            m_cullingManager.Register(m_transform);
        }
    }

	private UnityEngine.Color m_selectionColor = Color.green;

    //Compute bounds when async loading is done
	//can only do this after render to have right bounds even when the node is 
	//hidden during changes
	public override void Render(bool display){
		base.Render (display);

		// Bounds are computed only on the first render that displays the node. Later changes reach
		// the bounds only through RefreshBounds.
		if (!_boundsInitialized & display) {
			CalculateBounds ();
			CheckPickableComposite();
			_boundsInitialized = true;
		}
	}

    //Refresh bounds on axis setupjust in case asset has moved
    public override void OnSetUpAxis()
    {
        RefreshBounds();
    }

	public override void OnAssetTransformChanged(){
		RefreshBounds ();
	}

	//When on axis setup we need to recalculate the alignement
	//of the bounds because the item is moving with the globe
	public void RefreshBounds() {

		// Each member's own bounds are recomputed first, because the composite box is built from
		// the members' bounds.
		if (m_isPickableComposite) {
			List<NodeObject> nodeObjects = Node.NodeObjects;
			for (int i = 0; i < nodeObjects.Count; i++) {
				Pickable pickable = nodeObjects [i] as Pickable;
				if (pickable != null) {
					pickable.CalculateBounds();
				}
			}

			// A composite that was drawn as a whole is selected again so that its members pick up
			// the new box.
			if (m_drawPickableComposite) {
				TrySelectPickableComposite ();
			} else {
				CheckPickableComposite ();
			}
		} else {
			CalculateBounds ();
		}

		// Recaches the hierarchy bounds that the root highlight uses.
		if (m_selected && m_selectionRoot == this) {
			SetSelectionRoot (this);
		}
	}

	// determine if pickable is inside screen square using extents (and center)
	// start point implicitly has a z = 0 and end have a z = 1
	// with x and y = normalized screen pos
	public bool IsInsideScreenSquare(Vector2 start, Vector3 end, Camera camera) {
		return MathUtils.IsBoxInsideScreenSquare (GetExtents(), GetCenter(),
		                                          NodeTransform, start, end, camera);
	}

	// draw selection highlight
	// only for root
	public void Update()
    {
        // Only the selection root draws, so a selection shows one box however many pickables share
        // it.
        if ((m_selected ||
			m_drawSelectionHighlightWhenOverrided) &&
			m_selectionRoot == this) {
            DrawSelectionHighlight2();
        }
    }

	/// <summary>
	///	Draws a PickableComposite selection highlight.
	///	A PickableComposite is a group of pickable now treated as one single
	/// pickable.
	/// </summary>
	private void DrawPickableCompositeSelectionHighlight(){

		Transform itemTransform = NodeTransform;

		//draw box
		Vector3 centerGlobal = itemTransform.TransformPoint(m_pickableCompositeLocalCenter);
		Vector3 extents = m_pickableCompositeAlignedExtents;
		DrawUtils.DrawBox (extents, centerGlobal, itemTransform, m_selectionColor, false); 

		// draw axis
		float minExtent = Mathf.Min(extents.x, Mathf.Min (extents.y, extents.z));
		Vector3 origin = itemTransform.position;					
		DrawUtils.DrawLine (origin, origin + 0.5f * minExtent * itemTransform.right, Color.red);
		DrawUtils.DrawLine (origin, origin + 0.5f * minExtent * itemTransform.forward, Color.blue);
		DrawUtils.DrawLine (origin, origin + minExtent * itemTransform.up, Color.green); 
	}

	/// <summary>
	///	Draws a PickableComposite selection highlight.
	///	A PickableComposite is a group of pickable now treated as one single
	/// pickable.
	/// </summary>
	private void DrawPickableCompositeSelectionHighlightSeparated(){
		
		//get all node objects from node
		List<NodeObject> nodeObjects = Node.NodeObjects;		
		
		for (int i = 0; i < nodeObjects.Count; i++) {
			Pickable pickable = nodeObjects [i] as Pickable;
			if (pickable != null) {

				// get extents
				Vector3 extents = pickable.m_nodeAlignedBounds.extents;
				// The extents are scaled by the member's world scale before drawing.
				extents.Scale (pickable.m_transform.lossyScale);
				
				float minExtent = Mathf.Min (extents.x, Mathf.Min (extents.y, extents.z));
				
				Vector3 localCenter = pickable.m_nodeAlignedBounds.center;
				Vector3 globalCenter = NodeTransform.TransformPoint (localCenter);
				
				// draw box
				DrawUtils.DrawBox (extents + 0.001f * minExtent * Vector3.one, 
				             globalCenter, 
				             NodeTransform, 
				             Color.cyan);
				
				DrawUtils.DrawPoint (globalCenter, Color.magenta, 0.01f);
				
				// draw axis
				DrawUtils.DrawLine (globalCenter, globalCenter + extents.x * NodeTransform.right, Color.red);
				DrawUtils.DrawLine (globalCenter, globalCenter + extents.y * NodeTransform.up, Color.green);
				DrawUtils.DrawLine (globalCenter, globalCenter + extents.z * NodeTransform.forward, Color.blue);
			}
		}
	}

	// Draws the selection highlight2. This version is more performant but 
	// is not the node real world oriented bundling box
	// Applies on every pickable sharing the same selection root
	private void DrawSelectionHighlight2(){
		
		Transform itemTransform = NodeTransform;
		
		Vector3 minBounds = m_selectionRootHierarchyBounds.extents;
		
		float minExtent = Mathf.Min (minBounds.x, Mathf.Min (minBounds.y, minBounds.z));
		
		Vector3 globalCenter = itemTransform.TransformPoint (m_selectionRootHierarchyBounds.center);
		
		// The axes start at the bottom center of the cached box.
		Vector3 axisOrigin = globalCenter - minBounds.y * Vector3.up;
		
		// draw box
		DrawUtils.DrawBox (minBounds + 0.001f * minExtent * Vector3.one, 
		             globalCenter, 
		             itemTransform, 
		             m_selectionColor);
		
		// draw axis
		DrawUtils.DrawLine (axisOrigin, axisOrigin + 0.5f *minExtent * itemTransform.right, Color.red);
		DrawUtils.DrawLine (axisOrigin, axisOrigin + 0.5f *minExtent * itemTransform.forward, Color.blue);
		DrawUtils.DrawLine (axisOrigin, axisOrigin + minExtent * itemTransform.up, Color.green);
	}

	// Try selecting a group of objects.
	private void TrySelectGroup(){

        //To find the group safely we now need to search all the nodes instead of starting from only one.
        if (Node == null)
        {
            // Group lookup needs the node; without it nothing in the group is selected.
            Logger.LogError("Trying to access undefined parent node on pickable\n", this);
            return;
        }

        if (Node.IsInGroup)
        {

            List<NodeReference> nodeReferences = Node.GroupNodeRefs;

            if (nodeReferences == null)
            {
                Logger.LogError("Node : "+Node.m_id+" is in group but group node list is undefined\n", Node);
                return;
            }

            List<Node> nodes = new List<Node>();

            for (int i = 0; i < nodeReferences.Count; i++)
            {
                if (nodeReferences[i] == null)
                {
                    Logger.LogError("Node reference is undefined, unable to select this node is group\n");
                    continue;
                }

                Node node = nodeReferences[i].Node;

                if (node == null)
                    continue;


                Node root = node.Root;

                // Each root is handled only once, even when several group references lead to it.
                if (!nodes.Contains(root))
                {
                    nodes.Add(root);

                    // if composite3d then get the children node too
                    if (root is Composite3dItem)
                    {
                        // For a Composite3dItem root, the pickables of its children are selected
                        // instead of one pickable of the root.
                        SelectNodeChildrenInGroup(root);
                    }
                    else
                    {                        
                        Pickable pickable = root.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
                        if (pickable != null)
                        {
                            pickable.SelectInGroup();
                        }
                    }
                }

            }
            nodes.Clear();
            nodes = null;

        }
    }

    //if pickable is in composite composed of multiple children we will select all children pickables
    private void SelectNodeChildrenInGroup(Node node)
    {
        // The search descends into a nested Composite3dItem only when that child has no visible
        // pickable of its own.
        List<Node> nodes = node.Children;

        for (int i = 0; i < nodes.Count; i++)
        {
            Pickable pickable = nodes[i].GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
            if (pickable != null)
            {
                pickable.SelectInGroup();
            }
            else if (nodes[i] is Composite3dItem)
            {
                SelectNodeChildrenInGroup(nodes[i]);
            }
        }
    }    

    //selets PickableComposite as a whole if not selected
    //used when drawing is requested of when trying to select object we have alread manipulated
    private void TrySelectPickableComposite()
    {
		// The flag is cleared first, so after this call it is true only if the node is still a
		// composite.
		m_drawPickableComposite = false;
		CheckPickableComposite (); 
		if (m_isPickableComposite) {
			m_drawPickableComposite = true;

			//get all node objects from node
			List<NodeObject> nodeObjects = Node.NodeObjects;
            
			for (int i = 0; i < nodeObjects.Count; i++) {
				Pickable pickable = nodeObjects [i] as Pickable;
				if (pickable != null && pickable.IsActive) {
					// Members take this pickable's root and color. m_selectedAsPickableComposite
					// makes a later SelectAsChild on them stop early instead of recursing again.
					pickable.m_selected = true;
                    pickable.SetSelectionRoot (m_selectionRoot);
					pickable.m_selectionColor = m_selectionColor;
					pickable.m_selectedAsPickableComposite = true;
				}
			}
		}


    }

	/// <summary>
	/// A composite needs more than one node object and more than one active pickable. Node must be
	/// set, because it is read without a check.
	/// </summary>
	public void CheckPickableComposite(){

		m_isPickableComposite = false;

		//get all node objects from node
		List<NodeObject> nodeObjects = Node.NodeObjects;

		if (nodeObjects.Count > 1) {

			if (m_pickableCompositePoints != null) {
				m_pickableCompositePoints.Clear ();
			} else { 
				m_pickableCompositePoints = new List<Vector3> (); 
			}

			int nbActiveItem = 0;

			for (int i = 0; i < nodeObjects.Count; i++) {
				Pickable pickable = nodeObjects [i] as Pickable;

				if (pickable != null && pickable.IsActive) {

					nbActiveItem += 1;
					// The member flag is cleared before GetCenter and GetExtents are read, so each
					// member reports its own bounds and not stale composite values.
					pickable.m_isPickableComposite = false;

					Vector3 center = pickable.GetCenter ();
					Vector3 extents = pickable.GetExtents ();
					Vector3 xAxis = extents.x * pickable.NodeTransform.right;
					Vector3 yAxis = extents.y * pickable.NodeTransform.up;
					Vector3 zAxis = extents.z * pickable.NodeTransform.forward;

					// save global bounding box limits
					m_pickableCompositePoints.Add (center + xAxis + yAxis + zAxis);
					m_pickableCompositePoints.Add (center + xAxis + yAxis - zAxis);
					m_pickableCompositePoints.Add (center + xAxis - yAxis + zAxis);
					m_pickableCompositePoints.Add (center + xAxis - yAxis - zAxis);
					m_pickableCompositePoints.Add (center - xAxis + yAxis + zAxis);
					m_pickableCompositePoints.Add (center - xAxis + yAxis - zAxis);
					m_pickableCompositePoints.Add (center - xAxis - yAxis + zAxis);
					m_pickableCompositePoints.Add (center - xAxis - yAxis - zAxis);

				} 
			}

			// With only one active member nothing is distributed, and every member stays
			// non-composite.
			if(nbActiveItem>1)
			{
				//get limits extents
				Vector3 MinPoint = new Vector3 (float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
				Vector3 MaxPoint = new Vector3 (float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
				Transform compositeTransform = NodeTransform;
				for (int i = 0; i < m_pickableCompositePoints.Count; i++) {
					// The corners are brought into this NodeTransform local space, so the union is
					// a box aligned to this node. For example, unit cubes centered at local x 0
					// and x 2 give min -0.5 and max 2.5, so the center x is 1 and the extent x is
					// 1.5.
					Vector3 point = compositeTransform.InverseTransformPoint (m_pickableCompositePoints [i]);
					for (int j = 0; j < 3; j++) {
						if (point [j] < MinPoint [j])
							MinPoint [j] = point [j];
						if (point [j] > MaxPoint [j])
							MaxPoint [j] = point [j];
					}	
				}

				//calculate local center
				m_pickableCompositeLocalCenter = 0.5f * (MaxPoint + MinPoint);

				//calculate extents
				for (int j = 0; j < 3; j++) {
					m_pickableCompositeAlignedExtents [j] = Mathf.Abs(0.5f * (MaxPoint [j] - MinPoint [j]));
				}

				m_isPickableComposite = true;

				//distribute results
				for (int i = 0; i < nodeObjects.Count; i++) {
					Pickable pickable = nodeObjects [i] as Pickable;

					if (pickable != null && pickable.IsActive) {
						pickable.m_isPickableComposite = true;
						pickable.m_pickableCompositeAlignedExtents = m_pickableCompositeAlignedExtents;
						pickable.m_pickableCompositeLocalCenter = m_pickableCompositeLocalCenter;
					}
				}
			}

			// The corner list is emptied but kept, and it is reused on the next call.
			m_pickableCompositePoints.Clear ();
		}
		
	}

	// Selects under pickable - called with group on
	// the group root is the first pickable with selection root equal itself
	private void SelectInGroup()
    {

		// Group variant of Select. It uses the group color and also adds the node to the manager's
		// selection.
		if (m_selectedChildren == null) {
			m_selectedChildren = new List<Pickable> ();
		}

		m_selected = true;
		enabled = true;

        SetSelectionRoot (this);
		m_selectionColor = m_manipulationManager.m_selectionGroupColor;

		m_manipulationManager.AddToSelection (Node);

		TrySelectPickableComposite ();
        
        // get all children
        List<Node> children = Node.Children;        

        // for each node child if in composite        
        for (int i = 0; i < children.Count; i++)
        {
            // Pickables under a Composite3dItem are taken from its direct children without a
            // visibility check. Other children are taken only if visible, and only their own node
            // objects.
            if (children[i] is Composite3dItem)
            {
                // we need to select all the pickables in the composite
                foreach (Node child in children[i].Children)
                {
                    List<NodeObject> nodeObjects = child.NodeObjects;

                    // select them if any
                    if (nodeObjects.Count > 0)
                    {
                        for (int j = 0; j < nodeObjects.Count; j++)
                        {
                            Pickable pickable = nodeObjects[j] as Pickable;
                            // avoid adding itself or a null pickable
                            if ( pickable != null &&
                                  pickable != this &&
                                  pickable.IsActive)
                            {
                                m_selectedChildren.Add(pickable);
                                pickable.SelectAsChild(m_selectionRoot);

                            }
                        }
                    }
                }
                continue;
            }
            
            if (!children[i].IsVisible)
            {
                continue;
            }

            List<NodeObject> activeNodeObjects = children[i].NodeObjects;
            if (activeNodeObjects.Count > 0)
            {
                for (int j = 0; j < activeNodeObjects.Count; j++)
                {
                    Pickable pickable = activeNodeObjects[j] as Pickable;
                    // avoid adding itself or a null pickable
                    if ( pickable != null &&
                          pickable != this &&
                          pickable.IsActive)
                    {
                        m_selectedChildren.Add(pickable);
                        pickable.SelectAsChild(m_selectionRoot);
                    }
                }
            }
        }
	}


	// Selects the pickable, store the selected children and toggle on update
	public void Select() {
        

		if (m_selectedChildren == null) {
			m_selectedChildren = new List<Pickable> ();
		}

		m_selected = true;
		enabled = true;

		SetSelectionRoot (this);
        m_selectionColor = m_manipulationManager.m_selectionDefaultColor;

        TrySelectPickableComposite ();

        // get all children
        List<Node> children = Node.Children;

		// for each node child if in composite        
        for (int i = 0; i < children.Count; i++)
        {
            if (children[i] is Composite3dItem)
            {
                // we need to select all the pickables in the composite
                foreach (Node child in children[i].Children)
                {
                    List<NodeObject> nodeObjects = child.NodeObjects;
                    if (nodeObjects.Count > 0)
                    {
                        for (int j = 0; j < nodeObjects.Count; j++)
                        {
                            Pickable pickable = nodeObjects[j] as Pickable;
                            // avoid adding itself or a null pickable
                            if (pickable != null && 
                                pickable != this && pickable.IsActive)
                            {
                                m_selectedChildren.Add(pickable);
                                pickable.SelectAsChild(m_selectionRoot);
                            }
                        }
                    }
                }
            }
            else
            {
                Node child = FindVisibleNodeWithNodeObjects(children[i]);
                if (child != null)
                {
                    List<NodeObject> nodeObjects = child.NodeObjects;
                    if (nodeObjects.Count > 0)
                    {
                        for (int j = 0; j < nodeObjects.Count; j++)
                        {
                            Pickable pickable = nodeObjects[j] as Pickable;
                            // avoid adding itself or a null pickable
                            if (pickable != null && pickable != this && pickable.IsActive)
                            {                                
                                m_selectedChildren.Add(pickable);
                                pickable.SelectAsChild(m_selectionRoot);                                
                            }
                        }
                    }
                }
            }
        }

		//select group if any
		TrySelectGroup ();

	}

    // Selects as child of another pickable, 
    // store the parent and toggle on update
    private void SelectAsChild(Pickable selectionRoot)
    {

        // Marks this pickable as part of another root's selection. The node is removed from the
        // manager's selected nodes so that only roots stay listed there.
        if (m_selectedChildren == null)
        {
            m_selectedChildren = new List<Pickable>();
        }

		if (Node.IsInGroup) {
			m_selectionColor = m_manipulationManager.m_selectionGroupChildColor;
		} else {
			m_selectionColor = m_manipulationManager.m_selectionChildrenColor;
		}

		if (m_manipulationManager.SelectedNodes.Contains (Node)) {
			m_manipulationManager.SelectedNodes.Remove(Node);
		}

		SetSelectionRoot (selectionRoot);

		// if the pickable is already selected as a child of pickable composite
		if (m_selectedAsPickableComposite) {
			m_selectedAsChild = true;
			return;
		}

		m_selected = true;
		m_selectedAsChild = true;
		enabled = true;

		//if one pickable is touched inside a composite 
		//we must draw it all
		TrySelectPickableComposite ();

		//try to find the first node under node with node objects
		//case of multiple pickable object
        List<Node> descendant = Node.Children;
        for (int i = 0; i < descendant.Count; i++)
        {
            Node child = FindVisibleNodeWithNodeObjects(descendant[i]);
            if (child != null)
            {
                List<NodeObject> nodeObjects = child.NodeObjects;
                if (nodeObjects.Count > 0)
                {
                    for (int j = 0; j < nodeObjects.Count; j++)
                    {
                        Pickable pickable = nodeObjects[j] as Pickable;
                        // avoid adding itself or a null pickable
                        if (pickable != null && pickable != this && pickable.IsActive)
                        {
                            if (m_selectionRoot == null)
                            {
                                Logger.LogError("m_selectionRoot is null\n", this);
                                continue;
                            }
                            // Descendants are added to the root's list, not to this one, so
                            // Unselect on the root reaches the whole tree.
                            m_selectionRoot.m_selectedChildren.Add(pickable);
                            pickable.SelectAsChild(m_selectionRoot);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Depth-first search. It returns the node itself when it is visible and has objects, otherwise
    /// the first match among its descendants, otherwise null.
    /// </summary>
    Node FindVisibleNodeWithNodeObjects(Node node)
    {
        if (node.NodeObjects.Count > 0 && node.IsVisible)
        {
            return node;
        }

        List<Node> children = node.Children;
        if (children.Count > 0)
        {
            for (int i = 0; i < children.Count; i++)
            {
                Node child = FindVisibleNodeWithNodeObjects(children[i]);
                if (child != null)
                {
                    return child;
                }
            }
        }

        return null;
    }

	// disable update and do not draw extents selection box
	public void Unselect(){
		// Only acts on a selected pickable. Every pickable on the same node, this one included, is
		// cleared together.
		if (m_selected) {

			m_drawPickableComposite = false;
			enabled = false;

			//set flags and selection root on links
			if (Node != null) {
				List<NodeObject> nodeObjects = Node.NodeObjects;
                if (nodeObjects != null)
                {
                    for (int i = 0; i < nodeObjects.Count; i++)
                    {
                        Pickable pickable = nodeObjects[i] as Pickable;
                        if (pickable != null)
                        {
                            pickable.m_selectedAsPickableComposite = false;
                            pickable.m_selected = false;
                            pickable.m_selectedAsChild = false;
                            pickable.SetSelectionRoot(null);
                            if (pickable.m_overrideDrawSelectionHighlight)
                            {
                                pickable.StopOverrideDrawSelectionHighlight();
                            }
                        }
                    }
                }
			}

			// recursively unselect children
			if (m_selectedChildren != null && m_selectedChildren.Count >0) {
				// Children that were already cleared return at once because m_selected is now
				// false.
				for (int i = 0; i < m_selectedChildren.Count; i++) {
					Pickable child = m_selectedChildren[i];
					if (child != null) {
						child.Unselect();
					}
				}
				// The list is emptied but kept for the next selection.
				m_selectedChildren.Clear ();
			}
		}
	}

	/// <summary>
	/// Draws the Selection Highlight.
	/// </summary>
	public void OverrideDrawSelectionHighlight(bool draw){
		// An unselected pickable is enabled only when drawing is requested. A selected one is
		// disabled when drawing is refused.
		m_overrideDrawSelectionHighlight = true;
		m_drawSelectionHighlightWhenOverrided = draw;
		if (!m_selected) {
			if (m_drawSelectionHighlightWhenOverrided) {
				enabled = true;
			}
		} else if(!m_drawSelectionHighlightWhenOverrided) {
			enabled = false;
		}
	}

	/// <summary>
	/// Stops overriding the Selection Highlight.
	/// </summary>
	public void StopOverrideDrawSelectionHighlight(){
		// Reverses the enable change made by OverrideDrawSelectionHighlight for the same selection
		// state.
		m_overrideDrawSelectionHighlight = false;
		if (!m_selected) {
			if (m_drawSelectionHighlightWhenOverrided) {
				enabled = false;
			}
		} else if(!m_drawSelectionHighlightWhenOverrided) {
			enabled = true;
		}
	}
	
	/// <summary>
	/// Determines if draw selection highlight is overrided.
	/// </summary>
	/// <returns><c>true</c> if is overrided; otherwise, <c>false</c>.</returns>
	public bool IsOverrideDrawSelectionHighlight(){
		return m_overrideDrawSelectionHighlight;
	}

	// This is called when node is build
	public override void OnInit(){
		// Bounds first, because the composite check reads each member's bounds.
		CalculateBounds ();
		CheckPickableComposite ();
	}

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    void OnDestroy()
    {
        // Frees the pool id and removes this object from its node, so node object lists do not
        // keep a destroyed pickable.
        UnregisterPickable();

		if (!IsNodeNull())
		{            
            Node.RemoveNodeObject(this);
		}
    }
	// Attributes

	// proxy transform for efficiency
	private Transform m_transform = null;

    private Snapable m_snapable;
	
	public bool m_cullable = true;

	// static
	static ManipulationsManager m_manipulationManager = null;
    static ContributionCullingManager m_cullingManager = null;
    
    /// <summary>
    /// -1 means not registered; Awake checks for it.
    /// </summary>
    private int m_id = -1; //avoid 0 ! tag index could be used then!
	private bool m_selected = false;
	private bool m_selectedAsChild = false;
	private Pickable m_selectionRoot = null; // for selection use only

    private Bounds m_selectionRootHierarchyBounds; // use for selection only

	private List<Pickable> m_selectedChildren = null;

	/// <summary>
	/// Shared by all pickables, and used by Get and GetAll.
	/// </summary>
	private static IdPool<Pickable> m_pickables = new IdPool<Pickable>();

	private bool m_overrideDrawSelectionHighlight = false;
	private bool m_drawSelectionHighlightWhenOverrided = false;
	private Bounds m_nodeAlignedBounds = new Bounds (Vector3.zero, Vector3.zero);
	private bool _boundsInitialized = false;

	// multiple pickable belonging to the same node
	private bool m_isPickableComposite = false;
	private bool m_selectedAsPickableComposite = false;
	private bool m_drawPickableComposite = false;
	private Vector3 m_pickableCompositeAlignedExtents = Vector3.zero;
	private Vector3 m_pickableCompositeLocalCenter = Vector3.zero;
	private List<Vector3> m_pickableCompositePoints = null;

	//callback fired on Start
	private System.Action<Pickable> m_onInitializedCallback = null;
}
