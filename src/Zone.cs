using System;
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Utils.Meshes;

#pragma warning disable 618

public class Zone
{

    //The color of the zone
    private Color _color;
    public List<Node> Nodes
    {
        get { return _nodes; }
        set { _nodes = value; }
    }
        
    private List<Node> _nodes = new List<Node>();
        
    //The id of the zone
    public int id;
    //The name of the zone
    public string name;
    //The percent of shelf to adjust the layout for
    public float percent;
        
    //The points that form the footprint of the zone
    private List<Vector3> _shapePoints;
    private MeshRenderer _renderer;
    private MeshFilter _meshFilter;
        
    /// <summary>
    /// Static and never reset, so it counts every Zone created and palette selection continues
    /// across all zones.
    /// </summary>
    private static int LAST_COLOR_INDEX;

    private static readonly Color[] AVAILABLE_ZONE_COLORS = new Color[]
    {
        new Color(0.0f, 0.007843138f, 1.0f, 1.000f),
        new Color(0.99215686f, 0.011764706f, 0.0f, 1.000f),
        new Color(0.0f, 1.0f, 0.0f, 1.000f),
        new Color(0.019607844f, 0.0f, 0.1882353f, 1.000f),
        new Color(0.9882353f, 0.11372549f, 0.7058824f, 1.000f),
        new Color(0.9882353f, 0.83137256f, 0.007843138f, 1.000f),
        new Color(0.0f, 0.3372549f, 0.019607844f, 1.000f),
        new Color(0.50980395f, 0.5137255f, 1.0f, 1.000f),
        new Color(0.6431373f, 0.29803923f, 0.29411766f, 1.000f),
        new Color(0.0f, 0.99215686f, 0.7647059f, 1.000f),
        new Color(0.0f, 0.50980395f, 0.6039216f, 1.000f),
        new Color(0.015686275f, 0.0f, 0.49411765f, 1.000f),
        new Color(0.58431375f, 0.83137256f, 0.28627452f, 1.000f),
        new Color(0.93333334f, 0.62352943f, 0.87058824f, 1.000f),
        new Color(0.8235294f, 0.07058824f, 1.0f, 1.000f),
        new Color(0.49411765f, 0.09411765f, 0.41960785f, 1.000f),
        new Color(0.972549f, 0.05882353f, 0.38431373f, 1.000f),
        new Color(0.99215686f, 0.7529412f, 0.54509807f, 1.000f),
        new Color(0.13333334f, 0.13725491f, 0.043137256f, 1.000f),
        new Color(0.5647059f, 0.64705884f, 0.4862745f, 1.000f),
        new Color(0.98039216f, 0.50980395f, 0.0f, 1.000f),
        new Color(0.50980395f, 0.44705883f, 0.0f, 1.000f),
        new Color(0.4509804f, 0.96862745f, 1.0f, 1.000f),
        new Color(0.60784316f, 0.7647059f, 1.0f, 1.000f),
        new Color(0.44705883f, 0.3764706f, 0.47843137f, 1.000f),
    };
    
    public Color Color
    {
        get { return _color; }
        set
        {
            _color = value;
            // Before the first SetShape there is no renderer; the color is kept and applied when
            // the material is created.
            if (_renderer != null)
                _renderer.material.color = value;
        }
    }

    public List<Vector3> ShapePoints
    {
        get { return _shapePoints; }
    }
        
    public bool Show
    {
        get
        {
            // Reads false, and setting it does nothing, until SetShape has created the renderer.
            return _renderer != null && _renderer.enabled;
        }
        set
        {
            if (_renderer != null)
                _renderer.enabled = value;
        }
    }
        
    public Zone(int id, string name)
    {
        this.id = id;
        this.name = name;
        // With 25 palette colors, zones 0–24 get plain colors, zones 25–49 get tinted ones, 50–74
        // plain again, and so on.
        var index = LAST_COLOR_INDEX % AVAILABLE_ZONE_COLORS.Length;
        var randomTint = LAST_COLOR_INDEX / AVAILABLE_ZONE_COLORS.Length % 2;
        var tintColor = new Color(
            randomTint * UnityEngine.Random.value,
            randomTint * UnityEngine.Random.value,
            randomTint * UnityEngine.Random.value);
        
        // randomTint 0 gives factor 1 and the palette color alone; randomTint 1 averages the
        // palette color with a random color, halving the sum.
        _color = 1.0f / (randomTint + 1) * (tintColor + AVAILABLE_ZONE_COLORS[index]);
        _shapePoints = null;
        _renderer = null;
        _meshFilter = null;
        ++LAST_COLOR_INDEX;
    }
        
    //Stop the user from editing the zone
    public void Edit()
    {
        //Destroy the mesh
        if(_renderer != null)
            GameObject.Destroy(_renderer.gameObject);
    }

    public void Destroy() {
        if( _renderer != null ){
            GameObject.Destroy( _renderer.gameObject );
        }
    }

    //Set the shape that this zone uses to draw the zone tint
    public void SetShape(List<Vector3> shapePoints, bool visible)
    {
        // Copies the list, so later changes to the caller's list do not alter the stored shape.
        _shapePoints = new List<Vector3>(shapePoints);
        UpdateMesh(visible);
    }
        
    /// <summary>
    /// The GameObject, filter and material are created on the first call only; later calls clear
    /// and refill the same mesh.
    /// </summary>
    private void UpdateMesh(bool visible)
    {
        if (_renderer == null)
        {
            GameObject gameObject = new GameObject( name );
            _renderer = gameObject.AddComponent<MeshRenderer>();
            _meshFilter = gameObject.AddComponent<MeshFilter>();
            _meshFilter.mesh = new Mesh();

            Material material =
                new Material( GraphicsManager.GetInstance().m_selfIllumDoubleSidedShader );
            material.color = _color;
            _renderer.material = material;
        }

        int numShapePoints = _shapePoints.Count;
            
            
        //Find the average of all the vertices
        Vector3 averagePos = Vector3.zero;
        for( int i = 0; i < numShapePoints; ++i )
        {
            averagePos += _shapePoints[i];
        }
        // Vertices are stored relative to this centroid and the object is moved to it below, so
        // the mesh is centred on its own transform.
        averagePos /= numShapePoints;
            
        Mesh mesh = _meshFilter.sharedMesh;
        mesh.Clear();
            
        Vector2[] points2D = new Vector2[numShapePoints];
        Vector3[] points3D = new Vector3[numShapePoints];
        for( int i = 0; i < numShapePoints; ++i )
        { 
            Vector3 shapePointPos = _shapePoints[i];
            shapePointPos -= averagePos;
            points3D[i] = shapePointPos;
            // Triangulation uses the XZ plane; y is kept only in the 3D vertices.
            points2D[i] = new Vector2( shapePointPos.x, shapePointPos.z );
        }
        mesh.vertices = points3D;
        
        //NOTE: If the shape is malformed the meshes can come out weird if we just allow the meshes to be triangulated either way
        //So, given the other 2 ways they triangulate, we can sort of detect which way the triangulated right and 'flip' (for lack of a better term) the polygon
        //so that it triangulates properly.
        
        //This basically ensures we always triangulate the same way, because PolyTriangulate will return different results for the same polygon if it thinks it's clockwise, or counter-clockwise
        var list = Polygon.Triangulate( points2D, true );
        if (list.Count == 0)
        {
            //First triangulation type failed, try the reverse points array
            var points2DReverse = new Vector2[numShapePoints];
            var points3DReverse = new Vector3[numShapePoints];
            for (int i = 0; i < numShapePoints; ++i) {
                // The 3D vertices are reversed together with the 2D points, so indices from the
                // reversed triangulation still address matching vertices.
                points2DReverse[i] = points2D[numShapePoints-1-i];
                points3DReverse[i] = points3D[numShapePoints-1-i];
            }
            mesh.vertices = points3DReverse;
            list = Polygon.Triangulate(points2DReverse, true);
        }
        // When neither winding yields triangles the zone is hidden whatever "visible" asks, and
        // the mesh keeps vertices but no triangles.
        if(list.Count == 0) {
            Logger.LogError("Invalid shape! No triangles generated.\n");
            _renderer.enabled = false;
            return;
        }
        mesh.triangles = list.ToArray();
        mesh.RecalculateBounds();

        _renderer.transform.position = averagePos;
        _renderer.enabled = visible;
    }
        
    public void RemoveNode(Node node)
    {
        Nodes.Remove(node);
    }

    public void AddNode(Node node)
    {
        // Duplicates can only come from assigning Nodes directly.
        if (!Nodes.Contains(node))
        {
            Nodes.Add(node);
        }
    }

    public void CleanNodes()
    {
        Nodes.Clear();
    }
}
#pragma warning restore 618
