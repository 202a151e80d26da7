/*
 * Plays an item's animation variants on a skinned mesh and keeps its collider, bounds and visible
 * triangles in step with the pose. SetupAnims stores the original shared mesh on a MeshFilter as
 * the full reference topology, then gives the renderer its own copy to edit. Each variant change
 * writes the new index to the model, then UpdateBoundsAfterAnimFinish bakes the pose into
 * colliders once a one-shot clip has ended. ProcessVisibility runs a coroutine that renders the
 * body and each clothing child against the others and writes the surviving triangles back as
 * submeshes. Mannequin variants also get a kd-tree over the mesh vertices for nearest-vertex
 * queries.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Collections;
using LORREDOR.Displayer.Items.Model;

using System.Linq;

#pragma warning disable 0693

public class AnimatedItem : Item {

    /// <summary>
    /// Set in Init or CloneModel; its AnimIndex holds the current variant id parsed as an integer.
    /// </summary>
    protected AnimatedItemModel _animatedItemModel;
    private CustomMeshCollider _meshCollider;
    private SkinnedMeshRenderer _smr;
    /// <summary>
    /// Holds the unmodified shared mesh, whose triangles are copied onto baked collider meshes and
    /// restored before each occlusion pass.
    /// </summary>
    private MeshFilter _unskinnedMeshFilter;
    private bool _isScreenshoterContext;
    /// <summary>
    /// The occlusion pass in progress; ProcessVisibility stops it and disposes its processors
    /// before starting a new one, so one pass runs at a time.
    /// </summary>
    private Coroutine _processingCoroutine;

    private List<TriangleVisibilityProcessor> _processors = new List<TriangleVisibilityProcessor>();
    /// <summary>
    /// Static, so one NotSupportedException from a processor switches occlusion off for every
    /// AnimatedItem until the process ends.
    /// </summary>
    private static bool _computeShadersSupported = true;

    public KdTree KDTree { get; private set; }
    /// <summary>
    /// Indexes every vertex of the first child SkinnedMeshRenderer's shared mesh under its index
    /// 0..vertexCount-1, using unposed local-space positions; clones reuse the same tree through
    /// OnPostClone.
    /// </summary>
    public void BuildKdTree(){
        SkinnedMeshRenderer smr = this.AssetTransform.GetComponentInChildren<SkinnedMeshRenderer>();
        KDTree = new KdTree();
        KDTree.build(smr.sharedMesh.vertices, Enumerable.Range(0, smr.sharedMesh.vertexCount).ToArray());
    }

    /// <summary>
    /// The query point must be in the same unposed local space as the mesh vertices, and the tree
    /// exists only after BuildKdTree has run, which OnLoaded does for mannequin variants.
    /// </summary>
    public int NearestVertexIndexKDTree(Vector3 pos){
        return KDTree.nearest(pos);
    }

    public override bool CanHaveBlisterBehaviour
    {
        get
        {
            return false;
        }
    }

    public override void OnLoaded(bool success){
        // Without a visual representation there are no variants to animate, so the base is told
        // loading failed and the item destroys itself before SetupAnims runs.
        if (VisualRepresentation==null){
            Logger.LogError("AnimatedItem : "+m_id.ToString()+" variant is null (external id "+Model.LibEntry.CatalogItem.Id+")\n");
            base.OnLoaded(false);
            DestroySelf(true);
            return;
        }
        SetupAnims();
        if (this.VisualRepresentation.CurrentVariant.IsMannequin){
                BuildKdTree();
        }
        base.OnLoaded(success);
    }

    public override void Init(int id, LORREDOR.Displayer.Items.Model.ItemModel itemModel){
        base.Init(id, itemModel);
        this._animatedItemModel = itemModel as AnimatedItemModel;
        if(this._animatedItemModel == null){
          DestroySelf(true);
          return;
        }
    }

    public void SetupAnims(){

        _meshCollider = AssetTransform.GetComponentInChildren<CustomMeshCollider>();
        _smr = this.AssetTransform.GetComponentInChildren<SkinnedMeshRenderer>();
        _unskinnedMeshFilter = _smr.gameObject.GetComponent<MeshFilter>();
        // If no MeshFilter exists, one is added with the original mesh before the copy is made
        // below, so the untouched topology is preserved.
        if(!_unskinnedMeshFilter){
            _unskinnedMeshFilter = _smr.gameObject.AddComponent<MeshFilter>();
            _unskinnedMeshFilter.sharedMesh = _smr.sharedMesh;
        }

        // The copy keeps SetTriangles in ProcessOcclusion from altering the shared mesh asset.
        _smr.sharedMesh = Mesh.Instantiate(_smr.sharedMesh);

        // For this kind of item, the shape type is always 0
        this.VisualRepresentation.Set(ShapeType.Laid, _animatedItemModel.AnimIndex.ToString());
        RefreshVisibility();

        // Needed as default idle anim could be not the shortest, so default visibility calculation may be wrong
        StartCoroutine(UpdateBoundsAfterAnimFinish());

    }

    override public void Awake(){
        base.Awake();
        // Casting a Unity object to bool is true only for a live instance; in that case occlusion
        // runs in a single frame.
        _isScreenshoterContext = (bool)ScreenshoterManager.GetInstance();
    }

    override public void SetNextVariant(Action onDone){

        // The base is given null so onDone fires only at the end of UpdateBoundsAfterAnimFinish; a
        // non-numeric variant id makes int.Parse throw.
        base.SetNextVariant(null);
        Debug.Log("Set anim index = "+VisualRepresentation.CurrentVariant.Id);
        _animatedItemModel.AnimIndex = int.Parse(VisualRepresentation.CurrentVariant.Id);

        StartCoroutine(UpdateBoundsAfterAnimFinish(onDone));
    }

    override public void SetPreviousVariant(Action onDone){

        base.SetPreviousVariant(null);
        _animatedItemModel.AnimIndex = int.Parse(VisualRepresentation.CurrentVariant.Id);

        StartCoroutine(UpdateBoundsAfterAnimFinish(onDone));
    }

    /// <summary>
    /// Non-looping clips are waited out for their full length so the bake captures the last pose,
    /// e.g. 2.5 s plus one frame for a 2.5 s clip; looping clips are baked at the end of the
    /// current frame.
    /// </summary>
    private IEnumerator UpdateBoundsAfterAnimFinish(Action onDone = null){ 

        if(!(this.VisualRepresentation.CurrentVariant as IAnimatedVariant).AnimationClip.isLooping){
            yield return new WaitForSeconds((this.VisualRepresentation.CurrentVariant as IAnimatedVariant).AnimationClip.length);
        }
        yield return new WaitForEndOfFrame();

        if(this.NodeObjects != null && this.NodeObjects.Count > 0){
            Pickable pickable = this.NodeObjects[0] as Pickable;
            if(pickable != null){
                pickable.RefreshBounds();
            }
        }

        if (SessionInfo.Instance.Project != Project.SCREENSHOTER)
        {
            if (_meshCollider)
            {
                Mesh mesh = new Mesh();
                // BakeMesh carries the renderer mesh's triangles, which occlusion may have
                // reduced, so the reference triangles are put back and the collider keeps the
                // whole surface.
                _smr.BakeMesh(mesh);
                mesh.triangles = _unskinnedMeshFilter.sharedMesh.triangles;
                _meshCollider.SetMesh(mesh, false);
                if (SnapManager.GetInstance() != null)
                {
                    // Lets the snap system drop data it cached from the previous collider mesh.
                    SnapManager.GetInstance().InvalidateMeshColliderData(_meshCollider);
                }
            }

            //If it's a mannequin species, we update the meshes of the items on top of it that aren't skin transferred
            if (this.VisualRepresentation.CurrentVariant.IsMannequin)
            {
                List<Node> children = new List<Node>();
                // Only loaded MultiShapeItems with a SkinTransfer are re-baked; other children are
                // skipped.
                this.GetChildren(ref children, true);

                foreach(Node child in children)
                {
                    MultiShapeItem m = child as MultiShapeItem;
                    if(m != null && m.IsLoaded && m.SkinTransfer!=null)
                    {
                        Pickable pickable = m.VisualRepresentation.CurrentVariant.Pickables[0];
                        if (pickable != null)
                        {
                            pickable.RefreshBounds();

                            Mesh mesh = new Mesh();
                            m.SkinTransfer.SkinnedClothRenderer.BakeMesh(mesh);
                            // As above, the pickable's unskinned triangles replace the baked ones
                            // so the collider covers the full cloth surface.
                            mesh.triangles = pickable.GetComponent<MeshFilter>().sharedMesh.triangles;
                            var meshCollider = pickable.GetComponent<CustomMeshCollider>();

                            // Unlike the item's own collider, a child's collider is updated only
                            // while a SnapManager exists.
                            if (SnapManager.GetInstance() != null && meshCollider)
                            {
                                meshCollider.SetMesh(mesh, false);
                                SnapManager.GetInstance().InvalidateMeshColliderData(meshCollider);
                            }
                        }
                    }
                }
            }
            UpdateBoundsFull();
        }
        // Runs in the screenshoter project too, where baking is skipped.
        onDone?.Invoke();
    }

    override public void CloneModel(ItemModel referenceModel){

        // Cloning model
        if(referenceModel is AnimatedItemModel){
            // A reference of another model type only logs a warning and is wrapped by the
            // base-model constructor, so _animatedItemModel is set either way and Model points to
            // the same object.
            this._animatedItemModel = new AnimatedItemModel(referenceModel as AnimatedItemModel);
        }else{
            Debug.LogWarning("Cloning model whose type is not AnimatedItemModel\n");
            this._animatedItemModel = new AnimatedItemModel(referenceModel);
        }
        this.Model = _animatedItemModel;
    }

    override public void OnPostClone(Node referenceNode){
        base.OnPostClone(referenceNode);
        // SetupAnims refetches components and makes a fresh mesh copy for the clone; the kd-tree
        // is shared because the vertices are the same.
        SetupAnims();
        this.KDTree = (referenceNode as AnimatedItem).KDTree;
    }

    void OnDestroy(){
        VisualRepresentation?.Destroy(false);
    }

    private void OnApplicationQuit()
    {
        (_animatedItemModel.LibEntry.VisualRepresentationSource)?.Destroy(false);
    }

    #region Clothes processing

    /// <summary>
    /// toInclude lets a clothing renderer that is not yet among the direct children take part in
    /// the pass.
    /// </summary>
    public void ProcessVisibility(SkinnedMeshRenderer toInclude){
        if (!_computeShadersSupported){
            return;
        }

        if(_processingCoroutine != null){
            this.StopCoroutine(_processingCoroutine);
            foreach (TriangleVisibilityProcessor toDispose in _processors){
                toDispose.Dispose();
            }
            _processors.Clear();
        }
        // In screenshoter context every frame wait below is skipped.
        _processingCoroutine = this.StartCoroutine(ProcessOcclusion(toInclude, allInOneFrame: _isScreenshoterContext));
    }

    private IEnumerator ProcessOcclusion(SkinnedMeshRenderer toInclude, bool allInOneFrame = false){

        Dictionary<SkinnedMeshRenderer, MeshFilter> clothesRenderers = GetClothesRenderers();

        if (toInclude != null && !clothesRenderers.ContainsKey(toInclude)){
            clothesRenderers.Add(toInclude, toInclude.GetComponent<MeshFilter>());
        }

        //No clothes to process, simply apply torso visibility
        if (clothesRenderers.Count == 0){
            _smr.sharedMesh.subMeshCount = _unskinnedMeshFilter.sharedMesh.subMeshCount;
            for (int i = 0; i < _unskinnedMeshFilter.sharedMesh.subMeshCount; i++){
                _smr.sharedMesh.SetTriangles(_unskinnedMeshFilter.sharedMesh.GetTriangles(i), i);
            }
            yield break;
        }

        // The body goes in last, so each garment is tested against the body and the other
        // garments, and the body against all garments.
        clothesRenderers.Add(_smr, _unskinnedMeshFilter);
        // Full triangles are restored on every renderer so processors start from complete meshes;
        // this step and its two frame waits are skipped while a scene is loading.
        if (!SceneManager.GetInstance().IsLoadingAnyScene){
            foreach(KeyValuePair<SkinnedMeshRenderer, MeshFilter> pair in clothesRenderers) {
                pair.Key.sharedMesh.subMeshCount = pair.Value.sharedMesh.subMeshCount;
                for (int i = 0; i < pair.Value.sharedMesh.subMeshCount; i++){
                    pair.Key.sharedMesh.SetTriangles(pair.Value.sharedMesh.GetTriangles(i), i);
                }
            }

            if (!allInOneFrame){
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
        }

        _processors.Clear();
        ComputeShader cs = GraphicsManager.GetInstance().OcclusionComputeShader;

        foreach(KeyValuePair<SkinnedMeshRenderer, MeshFilter> pair in clothesRenderers){
            // Every other MeshFilter in the set serves as an occluder for this one.
            MeshFilter[] others = clothesRenderers.Values.Except(new List<MeshFilter>(){pair.Value}).ToArray();
            TriangleVisibilityProcessor processor;
            try{   //Try is needed since it's perfectly possible the compute shader is not supported by current hardware     
                // A NotSupportedException turns compute processing off for good and notifies the
                // user; any other exception only ends this pass.
                processor = new TriangleVisibilityProcessor(pair.Value, others, cs, textureSize:1024);
            }catch (NotSupportedException e){

                _computeShadersSupported = false;
                Logger.LogError(e.Message+"\n"+e.StackTrace);
                NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.unsupportedFeature", 6f), LORREDOR.UI.Interface.NotificationSkin.Basic, true);
                yield break;
            }catch (Exception e){
                Logger.LogError(e.Message+"\n"+e.StackTrace);
                yield break;
            }

            _processors.Add(processor);

            //Because 6 view for triangle idx would result in too many cams
            processor.RenderCameras(processor.NbCameras/2);
            if (!allInOneFrame){
                yield return new WaitForEndOfFrame();
            }
            processor.RenderCameras();
            if (!allInOneFrame){
                yield return new WaitForEndOfFrame();
            }
        }

        if (!allInOneFrame){
            // Three end-of-frame waits per processor before results are read.
            for (int i = 0; i < _processors.Count; i++){
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                //Each ensure a cam will be disposed if not used (clothe removed)
            }
        }   

        // Processor i was built from the i-th key in enumeration order, so ElementAt(i) finds its
        // renderer; a destroyed renderer compares equal to null and only has its processor
        // disposed.
        for (int i = 0; i < _processors.Count; i++){
            //We ensure clothes weren't removed while computing triangles processingm which would make processor.TotalTriangles=0
            if (clothesRenderers.Keys.ElementAt(i) == null){
                _processors[i].Dispose();
            }
            else{
                List<int[]> processorResult = _processors[i].ComputeVisibleTriangles();
                // The result's list count becomes the new submesh count and each array replaces
                // one submesh's triangles.
                clothesRenderers.Keys.ElementAt(i).sharedMesh.subMeshCount = processorResult.Count;
                for(int j = 0; j < processorResult.Count; j++){
                    clothesRenderers.Keys.ElementAt(i).sharedMesh.SetTriangles(processorResult[j], j);
                }
            }
        }

        _processors.Clear();
    }

    private Dictionary<SkinnedMeshRenderer, MeshFilter> GetClothesRenderers(){
        Dictionary<SkinnedMeshRenderer, MeshFilter> clothesRenderers = new Dictionary<SkinnedMeshRenderer, MeshFilter>();
        // Only direct children are scanned; each MultiShapeItem contributes the first
        // SkinnedMeshRenderer under it together with that object's MeshFilter, which may be null.
        foreach(Node child in this.Children){

            MultiShapeItem m = child as MultiShapeItem;
            if(m != null){
                SkinnedMeshRenderer smr = m.GetComponentInChildren<SkinnedMeshRenderer>();
                if(smr != null){
                    MeshFilter mf = smr.GetComponent<MeshFilter>();
                    clothesRenderers.Add(smr, mf);
                }
            }
        }
        return clothesRenderers;
    }

    #endregion

}
