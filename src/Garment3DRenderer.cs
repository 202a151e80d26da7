/*
 * Turns a 2D outline into a closed extruded solid, stored as parallel vertex, normal and uv lists
 * plus a triangle index list. GenerateGarment derives an outer polygon and an inset inner polygon
 * from the outline. It then draws a top face, the side walls above and below z 0, and a bottom
 * face. Drawing uses a small immediate-mode layer: glNormal3d and glTexCoord2d set the current
 * normal and uv, each glVertex3d appends a vertex carrying them, and glBegin chooses how later
 * vertices are grouped into triangles. The lists only grow, so a second GenerateGarment call on
 * one instance appends a second shape.
 */
using System;
using System.Collections.Generic;

// Garment 3D Renderer
internal class Garment3DRenderer
{
    /// <summary>
    /// GenerateGarment clamps edgeRoundingLevel into this range. 0 gives square edges, and 1 to 5
    /// give that many segments in each quarter-ellipse edge profile.
    /// </summary>
    private const int MIN_EDGE_ROUNDING_LEVEL = 0;
    private const int MAX_EDGE_ROUNDING_LEVEL = 5;

    // attribute texture scalings
    private CVec2d texture_scale = new CVec2d(1.0, 1.0);

    // vertices for mesh
    public List<Point3D> vertices = new List<Point3D>();

    // normals
    public List<Point3D> normals = new List<Point3D>();

    // uv
    public List<CVec2d> uv = new List<CVec2d>();

    // triangle vertex indexes for mesh
    public List<int> triangles = new List<int>();

    /// <summary>
    /// Stored for glVertex3d, which subtracts it from every y it appends. It only takes effect if
    /// set before GenerateGarment.
    /// </summary>
    public void SetYOffsetFromPivot(float yofp)
    {
        y_offset_from_pivot = yofp;
    }

    /// <summary>
    /// Multiplies each uv in glTexCoord2d after the half-unit shift. Call it before
    /// GenerateGarment.
    /// </summary>
    public void SetTextureScale(float x, float y)
    {
        texture_scale.m_x = x;
        texture_scale.m_y = y;
    }

    //////////////////////////////////////////////////////////////////////////////////
    // this is a simple wrapper that calculates the vertex indexes for our mesh
    private enum PrimitiveTypes
    {
        /// <summary>
        /// Vertices appended in this mode form no triangles.
        /// </summary>
        GL_NONE,
        /// <summary>
        /// Each new vertex forms a triangle with the two before it, and the index order alternates.
        /// </summary>
        GL_TRIANGLE_STRIP,
        /// <summary>
        /// Builds a fan around the first vertex of the group.
        /// </summary>
        GL_POLYGON,
        /// <summary>
        /// Handled exactly like GL_POLYGON, so four vertices give two triangles that share the
        /// first one.
        /// </summary>
        GL_QUADS
    }

    private bool glBeginFlag = false;
    private PrimitiveTypes primitiveType = PrimitiveTypes.GL_NONE;
    /// <summary>
    /// Indices of vertices still waiting to complete a triangle. glBegin clears this list, so a
    /// triangle never joins vertices from two groups.
    /// </summary>
    private List<int> gl_triangle = new List<int>();

    /// <summary>
    /// Starts a new group by resetting the pending indices and the strip parity counter. The
    /// current normal and uv are left as they are.
    /// </summary>
    private void glBegin(PrimitiveTypes type)
    {
        glBeginFlag = true;
        primitiveType = type;
        gl_triangle.Clear();
        gl_triangle_i = 0;
    }

    private void glEnd()
    {
        glBeginFlag = false;
    }

    /// <summary>
    /// The current normal and uv, copied into every vertex appended until the next glNormal3d or
    /// glTexCoord2d. Every drawing method here sets both before each glVertex3d.
    /// </summary>
    private Point3D gl_normal;
    private CVec2d gl_uv;
    /// <summary>
    /// Counts the triangles emitted in the current strip; its parity chooses the index order.
    /// </summary>
    private int gl_triangle_i;
    private double y_offset_from_pivot;

    private void glVertex3d(double x, double y, double z)
    {
        // The vertex, normal and uv lists grow together, so one index addresses a matching entry
        // in each. The new vertex's index is then queued for triangle building.
        vertices.Add(new Point3D(x, y - y_offset_from_pivot, z));

        normals.Add(gl_normal);
        uv.Add(gl_uv);

        gl_triangle.Add(vertices.Count - 1);

        switch (primitiveType)
        {
            // For strip vertices 0, 1, 2, 3: the first triangle is (0, 1, 2). Index 0 is then
            // dropped and the counter becomes odd, so vertex 3 gives (2, 1, 3), which keeps the
            // winding of the first triangle.
            case PrimitiveTypes.GL_TRIANGLE_STRIP:
                {
                    if (gl_triangle.Count == 3)
                    {
                        if (gl_triangle_i % 2 == 0)
                        {
                            this.triangles.Add(this.gl_triangle[0]);
                            this.triangles.Add(this.gl_triangle[1]);
                            this.triangles.Add(this.gl_triangle[2]);
                        }
                        else
                        {
                            this.triangles.Add(this.gl_triangle[1]);
                            this.triangles.Add(this.gl_triangle[0]);
                            this.triangles.Add(this.gl_triangle[2]);
                        }

                        this.gl_triangle.RemoveAt(0);
                        gl_triangle_i++;
                    }
                }
                break;

            // For vertices 0, 1, 2, 3: the first triangle is (0, 1, 2). The middle index is
            // dropped, leaving (0, 2), so vertex 3 gives (0, 2, 3).
            case PrimitiveTypes.GL_POLYGON:
                {
                    if (gl_triangle.Count == 3)
                    {
                        this.triangles.Add(this.gl_triangle[0]);
                        this.triangles.Add(this.gl_triangle[1]);
                        this.triangles.Add(this.gl_triangle[2]);
                        this.gl_triangle.RemoveAt(1);
                    }
                }
                break;

            case PrimitiveTypes.GL_QUADS:
                {
                    if (gl_triangle.Count == 3)
                    {
                        this.triangles.Add(this.gl_triangle[0]);
                        this.triangles.Add(this.gl_triangle[1]);
                        this.triangles.Add(this.gl_triangle[2]);
                        this.gl_triangle.RemoveAt(1);
                    }
                }
                break;

            case PrimitiveTypes.GL_NONE:
                break;
            default: break;
        }
    }

    /// <summary>
    /// Normalising here lets callers pass raw vectors such as the ellipse gradients from
    /// Get3DCoords. A zero vector is stored as it is.
    /// </summary>
    private void glNormal3d(double x, double y, double z)
    {
        Point3D _p = new Point3D(x, y, z);
        this.gl_normal = _p.Normalise();
    }

    private void glTexCoord2d(double x, double y)
    {
        // With texture_scale (2, 1), input (0.25, 0.1) stores (1.5, 0.6).
        this.gl_uv = new CVec2d(this.texture_scale.m_x * (x + 0.5), this.texture_scale.m_y * (y + 0.5));
    }

    public void GenerateGarment(Outline frontOutline, int edgeRoundingLevel, UnityEngine.Vector2 uvOffset)
    {
        // bottom and top panel code
        C2DPointsList polyFrontOuter = new C2DPointsList();
        C2DPointsList polyFrontInner = new C2DPointsList();

        double width = frontOutline.width;
        double height = frontOutline.height;
        double thickness = frontOutline.thickness;
        
        // The outer polygon is the outline in floor coordinates. The inner polygon is inset by
        // half the thickness and is used only when edges are rounded.
        InnerAndOuterPolys.SetInnerAndOuterPolys(frontOutline, ref polyFrontOuter, ref polyFrontInner, width, height, thickness);

        // Out-of-range levels are clamped rather than rejected: -2 becomes 0 and 9 becomes 5.
        if (edgeRoundingLevel < MIN_EDGE_ROUNDING_LEVEL) edgeRoundingLevel = MIN_EDGE_ROUNDING_LEVEL;
        if (edgeRoundingLevel > MAX_EDGE_ROUNDING_LEVEL) edgeRoundingLevel = MAX_EDGE_ROUNDING_LEVEL;

        // Level 0 also keeps Get3DCoords from running, since its step halfThickness /
        // edgeRoundingLevel needs a nonzero level.
        bool bNoEdgeRounding = (edgeRoundingLevel == 0) ? true : false;

        // calculate coordinate texture clip - this offsets the T-shirts front and back
        CVec2d texClip = new CVec2d(uvOffset.x, uvOffset.y);

        // calculate coordinates for top and bottom panel texture mapping
        CVec2d insertion_point = new CVec2d(frontOutline.m_insertion_point.x, frontOutline.m_insertion_point.y);
        VERTEX tlc = default(VERTEX), brc = default(VERTEX);

        CVec2d scale = new CVec2d(1.0, 1.0);
        
        // tlc and brc receive the outline's pixel bounding box, and scale maps its size in pixels
        // to the working width and height. For example, a 200-pixel-wide outline with width 400
        // gives an x scale of 2. An empty outline leaves scale at (1, 1). If every vertex shares
        // one x, the int difference is 0 and the double division gives infinity.
        if (frontOutline.Extents(ref tlc, ref brc) > 0)
        {
            scale = new CVec2d(width / (brc.x - tlc.x), height / (brc.y - tlc.y));
        }

        // With rounding, the faces use the inner polygon, because the rounded walls carry the
        // surface from the inner outline at ±halfThickness out to the outer outline at z 0. The
        // drawing order is top face, upper walls, lower walls, bottom face. Every call passes
        // bMirror true, which negates x.
        C2DPointsList poly = (bNoEdgeRounding) ? polyFrontOuter : polyFrontInner;

        // TOP PANEL
        DrawFace(texClip, scale, insertion_point, thickness / 2, poly, true, true);

        if (bNoEdgeRounding)
        {
            // draw the unrounded edges
            DrawSidesSquare(polyFrontOuter, true, true, texClip, thickness / 2, scale, insertion_point);
            DrawSidesSquare(polyFrontOuter, false, true, texClip, thickness / 2, scale, insertion_point);
        }
        else
        {
            // draw the rounded edges
            DrawSidesElliptical(polyFrontOuter, polyFrontInner, true, true, texClip, edgeRoundingLevel, thickness / 2, scale, insertion_point);
            DrawSidesElliptical(polyFrontOuter, polyFrontInner, false, true, texClip, edgeRoundingLevel, thickness / 2, scale, insertion_point);
        }

        // BOTTOM PANEL
        DrawFace(texClip, scale, insertion_point, thickness / 2, poly, false, true);
    }

    /// <summary>
    /// Draws a flat cap at z = +halfThickness for the top or -halfThickness for the bottom, with a
    /// matching ±z normal. A copy of the polygon goes to Decompose. If that returns false nothing
    /// is drawn; otherwise each resulting piece becomes one fan. Fewer than three points draw
    /// nothing.
    /// </summary>
    public void DrawFace(CVec2d texClip, CVec2d scale, CVec2d insertion_point, double halfThickness, C2DPointsList poly, bool bAboveFloor, bool bMirror)
    {
        if (poly.GetCount() < 3)
        {
            return;
        }

        int nFlip = bAboveFloor ? 1 : -1;
        int nMirror = bMirror ? -1 : 1;

        // Negating x reverses orientation, and the bottom must face the opposite way. Their
        // product therefore sets the traversal direction: with bMirror true, the top walks tail to
        // head and the bottom walks head to tail.
        bool bReverse = ((nFlip * nMirror) == 1);

        Point3D normal = new Point3D(0, 0, bAboveFloor ? 1 : -1);

        C2DPolyList convexPolys = new C2DPolyList();

        C2DPointsList points = new C2DPointsList();
        points.AddRange(poly);

        convexPolys.AddTail(points);

        if (!convexPolys.Decompose())
        {
            convexPolys.RemoveAll();
            return;
        }

        POSITION pos = convexPolys.GetHeadPosition();

        while (!pos.IsNULL())
        {
            C2DPointsList tmpPoly = convexPolys.GetNext(ref pos, false);

            glBegin(PrimitiveTypes.GL_POLYGON);

            POSITION pos2 = bReverse ? tmpPoly.GetHeadPosition() : tmpPoly.GetTailPosition();

            while (!pos2.IsNULL())
            {
                CVec2d pt = bReverse ? tmpPoly.GetNext(ref pos2, false) : tmpPoly.GetPrev(ref pos2, false);

                glNormal3d(normal.x, normal.y, normal.z);

                // The uv is taken from the unmirrored point plus texClip, so texture placement
                // does not depend on bMirror.
                CVec2d tc = Conversion.FloorToBitmap(pt, scale, insertion_point) + texClip;
                glTexCoord2d(tc.m_x, tc.m_y);

                Point3D xyz = new Point3D(pt.m_x * nMirror, pt.m_y, halfThickness * nFlip);

                glVertex3d(xyz.x, xyz.y, xyz.z);
            }

            glEnd();
        }
    }

    /// <summary>
    /// Draws one quad per outline edge, spanning z 0 to halfThickness * nFlip, so the above and
    /// below calls together cover the full thickness. One point is read before the loop and
    /// GetCount() more inside it, one past the list's length, with true passed to every GetNext.
    /// </summary>
    private void DrawSidesSquare(C2DPointsList poly, bool bAboveFloor, bool bMirror, CVec2d texClip, double halfThickness, CVec2d scale, CVec2d insertion_point)
    {
        int nFlip = bAboveFloor ? 1 : -1;
        int nMirror = bMirror ? -1 : 1;

        CVec2d prevPt = default(CVec2d);
        CVec2d nextPt = default(CVec2d);

        POSITION pos = poly.GetHeadPosition();
        
        if (pos.IsNULL())
        {
            return;
        }
        
        nextPt = poly.GetNext(ref pos, true);
        
        CVec2d next_tc = Conversion.FloorToBitmap(nextPt, scale, insertion_point) + texClip;

        for (int i = 0; i < poly.GetCount(); i++)
        {
            prevPt = nextPt;
            CVec2d prev_tc = next_tc;

            nextPt = poly.GetNext(ref pos, true);
            
            next_tc = Conversion.FloorToBitmap(nextPt, scale, insertion_point) + texClip;

            // perform cross product of |NextPt-PrevPt| with |0,0,1|
            Point3D normal = new Point3D(nextPt.m_x - prevPt.m_x, nextPt.m_y - prevPt.m_y, 0.0)
                ^ new Point3D(0.0, 0.0, 1.0);

            // The edge normal is (dx, dy, 0) ^ (0, 0, 1) = (dy, -dx, 0), so an edge along +x gives
            // (0, -1, 0). Its x is then negated to match the mirrored vertices.
            normal.x *= nMirror;

            glBegin(PrimitiveTypes.GL_QUADS);

            glNormal3d(normal.x, normal.y, normal.z);

            // The corner order reverses when nFlip * nMirror is not 1. This keeps each quad's
            // facing consistent across both halves and both mirror settings.
            if ((nFlip * nMirror) == 1)
            {
                glTexCoord2d(prev_tc.m_x, prev_tc.m_y);
                glVertex3d(prevPt.m_x*nMirror, prevPt.m_y, 0);

                glTexCoord2d(next_tc.m_x, next_tc.m_y);
                glVertex3d(nextPt.m_x * nMirror, nextPt.m_y, 0);

                glTexCoord2d(next_tc.m_x, next_tc.m_y);
                glVertex3d(nextPt.m_x * nMirror, nextPt.m_y, halfThickness * nFlip);

                glTexCoord2d(prev_tc.m_x, prev_tc.m_y);
                glVertex3d(prevPt.m_x*nMirror, prevPt.m_y, halfThickness * nFlip);
            }
            else
            {
                glTexCoord2d(prev_tc.m_x, prev_tc.m_y);
                glVertex3d(prevPt.m_x*nMirror, prevPt.m_y, 0);

                glTexCoord2d(prev_tc.m_x, prev_tc.m_y);
                glVertex3d(prevPt.m_x * nMirror, prevPt.m_y, halfThickness * nFlip);

                glTexCoord2d(next_tc.m_x, next_tc.m_y);
                glVertex3d(nextPt.m_x * nMirror, nextPt.m_y, halfThickness * nFlip);

                glTexCoord2d(next_tc.m_x, next_tc.m_y);
                glVertex3d(nextPt.m_x * nMirror, nextPt.m_y, 0);
            }

            glEnd();
        }
    }

    // get n points on the inner and outer vertices rounded off an ellipitical section
    private void Get3DCoords(CVec2d innerPt, CVec2d outerPt, C3DPointsList vertices, C3DPointsList normals, C2DPointsList texcoords, double halfThickness, int edgeRoundingLevel, CVec2d scale, CVec2d insertion_point)
    {
        // Refills the three lists with edgeRoundingLevel + 1 samples of a quarter ellipse. Its
        // semi-axes are the inner-to-outer length L along the floor and halfThickness h upward.
        // Sample i has b = i * h / level and a = L * sqrt(1 - b²/h²), running from outerPt at z 0
        // to innerPt at z h. With level 2, h 10 and L 4, (a, b) is (4, 0), (3.46, 5), (0, 10).
        vertices.RemoveAll();
        normals.RemoveAll();
        texcoords.RemoveAll();

        Point3D innerToOuter = new Point3D(outerPt.m_x - innerPt.m_x, outerPt.m_y - innerPt.m_y, 0.0);

        double innerToOuterLength = innerToOuter.Mod();

        Point3D innerToOuterDir = innerToOuter.Norm();
        Point3D upAxis = new Point3D(0, 0, 1);

        double maxB = halfThickness;
        double maxB2 = maxB * maxB;

        for (int i = 0; i <= edgeRoundingLevel; i++)
        {
            double b = i * halfThickness / edgeRoundingLevel;
            double b2 = b * b;

            double a;

            // At the last sample the ratio can round slightly past 1, so the square root is
            // skipped and a is pinned to 0.
            if ((1.0 - b2 / maxB2) > 0.0)
            {
                a = innerToOuterLength * System.Math.Sqrt(1.0 - b2 / maxB2);
            }
            else
            {
                a = 0.0;
            }

            Point3D xyz = new Point3D(innerPt.m_x, innerPt.m_y, 0.0) + innerToOuterDir * a + upAxis * b;
            // The ellipse gradient (a/L², b/h²) multiplied by L²h² gives a*h² along the floor and
            // b*L² upward. It points straight outward at b 0 and straight up at a 0, and stays
            // unnormalised until glNormal3d.
            Point3D norm = innerToOuterDir * maxB2 * a + upAxis * innerToOuterLength * innerToOuterLength * b;

            // Only the floor position is mapped, with the same FloorToBitmap mapping the faces
            // use. The caller adds texClip afterwards.
            CVec2d tc = Conversion.FloorToBitmap(new CVec2d(xyz.x, xyz.y), scale, insertion_point);

            vertices.AddTail(xyz);
            normals.AddTail(norm);
            texcoords.AddTail(tc);
        }
    }

    /// <summary>
    /// Draws the rounded walls for one half of the thickness. The inner and outer polygons are
    /// walked in step, pairing point i of each, and the loop count comes from the inner polygon. At
    /// each step, the elliptical profile of the previous pair is joined to that of the current pair
    /// by one triangle strip. If IsProperInternalDiagonal rejects a diagonal of the quad between
    /// the pairs, two strips are used instead, through an extra profile along the other diagonal.
    /// </summary>
    public void DrawSidesElliptical(C2DPointsList polyFrontOuter, C2DPointsList polyFrontInner, bool bAboveFloor, bool bMirror, CVec2d texClip, int edgeRoundingLevel, double halfThickness, CVec2d scale, CVec2d insertion_point)
    {
        int nFlip = bAboveFloor ? 1 : -1;
        int nMirror = bMirror ? -1 : 1;

        C3DPointsList pointList1_1, normalList1_1, tileFrontVertices1_1, tileFrontNormals1_1, diagonalVertices, diagonalNormals;
        C2DPointsList textureList1_1, tileFrontTextures1_1, diagonalTextures;

        POSITION itFrontInner = polyFrontInner.GetHeadPosition();
        POSITION itFrontOuter = polyFrontOuter.GetHeadPosition();

        if (itFrontInner.IsNULL() || itFrontOuter.IsNULL())
        {
            return;
        }

        CVec2d pt1, pt2;
        pt1 = polyFrontInner.GetNext(ref itFrontInner, true);
        pt2 = polyFrontOuter.GetNext(ref itFrontOuter, true);

        pointList1_1 = new C3DPointsList();
        normalList1_1 = new C3DPointsList();
        textureList1_1 = new C2DPointsList();
        tileFrontTextures1_1 = new C2DPointsList();
        tileFrontNormals1_1 = new C3DPointsList();
        tileFrontVertices1_1 = new C3DPointsList();
        diagonalVertices = new C3DPointsList();
        diagonalNormals = new C3DPointsList();
        diagonalTextures = new C2DPointsList();

        // Samples the first pair's profile before the loop; each iteration then treats it as the
        // previous profile.
        Get3DCoords(pt1, pt2, pointList1_1, normalList1_1, textureList1_1, halfThickness, edgeRoundingLevel, scale, insertion_point);

        for (int i = 0; i < polyFrontInner.GetCount(); i++)
        {
            bool textureCoordsTwisted = false;
            CVec2d pt1_1, pt2_1;
            pt1_1 = pt1;
            pt2_1 = pt2;

            // The previous profile is copied into the tile lists because Get3DCoords below clears
            // and refills pointList1_1, normalList1_1 and textureList1_1 with the current one.
            tileFrontVertices1_1.RemoveAll();

            POSITION position = pointList1_1.GetHeadPosition();
            
            while (!position.IsNULL())
            {
                tileFrontVertices1_1.AddTail(pointList1_1.GetNext(ref position, false));
            }

            tileFrontNormals1_1.RemoveAll();
            
            position = normalList1_1.GetHeadPosition();
            
            while (!position.IsNULL())
            {
                tileFrontNormals1_1.AddTail(normalList1_1.GetNext(ref position, false));
            }

            tileFrontTextures1_1.Clear();
            tileFrontTextures1_1.AddRange(textureList1_1);

            pt1 = polyFrontInner.GetNext(ref itFrontInner, true);
            pt2 = polyFrontOuter.GetNext(ref itFrontOuter, true);

            Get3DCoords(pt1, pt2, pointList1_1, normalList1_1, textureList1_1, halfThickness, edgeRoundingLevel, scale, insertion_point);

            // The quad's points run previous inner, previous outer, current outer, current inner.
            C2DPointsList prism1_1 = new C2DPointsList();
            
            prism1_1.AddTail(pt1_1);
            POSITION p1 = prism1_1.GetTailPosition(); // TMP_PT1_1
            
            prism1_1.AddTail(pt2_1);
            POSITION p2 = prism1_1.GetTailPosition(); // TMP_PT2_1
            
            prism1_1.AddTail(pt2);
            POSITION p3 = prism1_1.GetTailPosition(); // TMP_PT2
            
            prism1_1.AddTail(pt1);
            POSITION p4 = prism1_1.GetTailPosition(); // TMP_PT1

            // If the diagonal from previous inner to current outer is rejected, the extra profile
            // runs from current inner to previous outer. The second diagonal is only tested when
            // the first one passes.
            if (!prism1_1.IsProperInternalDiagonal(p1, p3))
            {
                textureCoordsTwisted = true;

                // Generate coordinates for other diagonal
                Get3DCoords(pt1, pt2_1, diagonalVertices, diagonalNormals, diagonalTextures, halfThickness, edgeRoundingLevel, scale, insertion_point);
            }
            else
            {
                if (!prism1_1.IsProperInternalDiagonal(p2, p4))
                {
                    textureCoordsTwisted = true;

                    // Generate coordinates for other diagonal
                    Get3DCoords(pt1_1, pt2, diagonalVertices, diagonalNormals, diagonalTextures, halfThickness, edgeRoundingLevel, scale, insertion_point);
                }
            }

            // The first strip runs from the previous profile to the diagonal profile, and the
            // second from the diagonal profile to the current one. Every profile has level + 1
            // samples, so each strip pairs them one to one and yields 2 * level triangles.
            if (textureCoordsTwisted)
            {
                glBegin(PrimitiveTypes.GL_TRIANGLE_STRIP);

                POSITION itFrontVertex1_1 = tileFrontVertices1_1.GetHeadPosition();
                POSITION itFrontNormal1_1 = tileFrontNormals1_1.GetHeadPosition();
                POSITION itFrontTextureCoords1_1 = tileFrontTextures1_1.GetHeadPosition();

                POSITION itDiagonalVertex = diagonalVertices.GetHeadPosition();
                POSITION itDiagonalNormal = diagonalNormals.GetHeadPosition();
                POSITION itDiagonalTextureCoords = diagonalTextures.GetHeadPosition();

                while (!itFrontVertex1_1.IsNULL() && !itDiagonalVertex.IsNULL())
                {
                    Point3D portion1_vertex, portion1_normal;

                    portion1_vertex = tileFrontVertices1_1.GetNext(ref itFrontVertex1_1, false);

                    // z is flipped for the lower half and x is negated for the mirror, on vertices
                    // and normals alike.
                    portion1_vertex.z *= nFlip;
                    portion1_vertex.x *= nMirror;

                    portion1_normal = tileFrontNormals1_1.GetNext(ref itFrontNormal1_1, false);

                    portion1_normal.z *= nFlip;
                    portion1_normal.x *= nMirror;

                    CVec2d portion1_textureCoords = tileFrontTextures1_1.GetNext(ref itFrontTextureCoords1_1, false) + texClip;

                    Point3D portion2_vertex = diagonalVertices.GetNext(ref itDiagonalVertex, false);

                    portion2_vertex.z *= nFlip;
                    portion2_vertex.x *= nMirror;

                    Point3D portion2_normal = diagonalNormals.GetNext(ref itDiagonalNormal, false);

                    portion2_normal.z *= nFlip;
                    portion2_normal.x *= nMirror;

                    CVec2d portion2_textureCoords = diagonalTextures.GetNext(ref itDiagonalTextureCoords, false) + texClip;

                    // Swapping which profile comes first in each pair flips the strip's winding to
                    // match the flip and mirror.
                    if ((nFlip * nMirror) == 1)
                    {
                        glNormal3d(portion1_normal.x, portion1_normal.y, portion1_normal.z);
                        glTexCoord2d(portion1_textureCoords.m_x, portion1_textureCoords.m_y);
                        glVertex3d(portion1_vertex.x, portion1_vertex.y, portion1_vertex.z);

                        glNormal3d(portion2_normal.x, portion2_normal.y, portion2_normal.z);
                        glTexCoord2d(portion2_textureCoords.m_x, portion2_textureCoords.m_y);
                        glVertex3d(portion2_vertex.x, portion2_vertex.y, portion2_vertex.z);
                    }
                    else
                    {
                        glNormal3d(portion2_normal.x, portion2_normal.y, portion2_normal.z);
                        glTexCoord2d(portion2_textureCoords.m_x, portion2_textureCoords.m_y);
                        glVertex3d(portion2_vertex.x, portion2_vertex.y, portion2_vertex.z);

                        glNormal3d(portion1_normal.x, portion1_normal.y, portion1_normal.z);
                        glTexCoord2d(portion1_textureCoords.m_x, portion1_textureCoords.m_y);
                        glVertex3d(portion1_vertex.x, portion1_vertex.y, portion1_vertex.z);
                    }
                }

                glEnd();

                glBegin(PrimitiveTypes.GL_TRIANGLE_STRIP);

                itDiagonalVertex = diagonalVertices.GetHeadPosition();
                itDiagonalNormal = diagonalNormals.GetHeadPosition();
                itDiagonalTextureCoords = diagonalTextures.GetHeadPosition();

                POSITION itFrontVertex1_2 = pointList1_1.GetHeadPosition();
                POSITION itFrontNormal1_2 = normalList1_1.GetHeadPosition();
                POSITION itFrontTextureCoords1_2 = textureList1_1.GetHeadPosition();

                while ((!itDiagonalVertex.IsNULL()) && (!itFrontVertex1_2.IsNULL()))
                {
                    Point3D  portion1_vertex, portion1_normal, portion2_vertex, portion2_normal;
                    CVec2d portion1_textureCoords, portion2_textureCoords;

                    portion1_vertex = diagonalVertices.GetNext(ref itDiagonalVertex, false);

                    portion1_vertex.z *= nFlip;
                    portion1_vertex.x *= nMirror;
                    
                    portion1_normal = diagonalNormals.GetNext(ref itDiagonalNormal, false);

                    portion1_normal.z *= nFlip;
                    portion1_normal.x *= nMirror;

                    portion1_textureCoords = diagonalTextures.GetNext(ref itDiagonalTextureCoords, false) + texClip;

                    portion2_vertex = pointList1_1.GetNext(ref itFrontVertex1_2, false);

                    portion2_vertex.z *= nFlip;
                    portion2_vertex.x *= nMirror;

                    portion2_normal = normalList1_1.GetNext(ref itFrontNormal1_2, false);

                    portion2_normal.z *= nFlip;
                    portion2_normal.x *= nMirror;

                    portion2_textureCoords = textureList1_1.GetNext(ref itFrontTextureCoords1_2, false) + texClip;

                    if ((nFlip * nMirror) == 1)
                    {
                        glNormal3d(portion1_normal.x, portion1_normal.y, portion1_normal.z);
                        glTexCoord2d(portion1_textureCoords.m_x, portion1_textureCoords.m_y);
                        glVertex3d(portion1_vertex.x, portion1_vertex.y, portion1_vertex.z);

                        glNormal3d(portion2_normal.x, portion2_normal.y, portion2_normal.z);
                        glTexCoord2d(portion2_textureCoords.m_x, portion2_textureCoords.m_y);
                        glVertex3d(portion2_vertex.x, portion2_vertex.y, portion2_vertex.z);
                    }
                    else
                    {
                        glNormal3d(portion2_normal.x, portion2_normal.y, portion2_normal.z);
                        glTexCoord2d(portion2_textureCoords.m_x, portion2_textureCoords.m_y);
                        glVertex3d(portion2_vertex.x, portion2_vertex.y, portion2_vertex.z);

                        glNormal3d(portion1_normal.x, portion1_normal.y, portion1_normal.z);
                        glTexCoord2d(portion1_textureCoords.m_x, portion1_textureCoords.m_y);
                        glVertex3d(portion1_vertex.x, portion1_vertex.y, portion1_vertex.z);
                    }
                }

                glEnd();
            }
            else
            {
                // When neither diagonal is rejected, a single strip joins the previous and current
                // profiles.
                glBegin(PrimitiveTypes.GL_TRIANGLE_STRIP);

                POSITION itFrontVertex1_1 = tileFrontVertices1_1.GetHeadPosition();
                POSITION itFrontNormal1_1 = tileFrontNormals1_1.GetHeadPosition();
                POSITION itFrontTextureCoords1_1 = tileFrontTextures1_1.GetHeadPosition();

                POSITION itFrontVertex1_2 = pointList1_1.GetHeadPosition();
                POSITION itFrontNormal1_2 = normalList1_1.GetHeadPosition();
                POSITION itFrontTextureCoords1_2 = textureList1_1.GetHeadPosition();

                while (!itFrontVertex1_1.IsNULL() && !itFrontVertex1_2.IsNULL())
                {
                    Point3D  portion1_vertex, portion1_normal;

                    portion1_vertex = tileFrontVertices1_1.GetNext(ref itFrontVertex1_1, false);

                    portion1_vertex.z *= nFlip;
                    portion1_vertex.x *= nMirror;
                    
                    portion1_normal = tileFrontNormals1_1.GetNext(ref itFrontNormal1_1, false);

                    portion1_normal.z *= nFlip;
                    portion1_normal.x *= nMirror;

                    CVec2d portion1_textureCoords = tileFrontTextures1_1.GetNext(ref itFrontTextureCoords1_1, false) + texClip;

                    Point3D portion2_vertex = pointList1_1.GetNext(ref itFrontVertex1_2, false);

                    portion2_vertex.z *= nFlip;
                    portion2_vertex.x *= nMirror;

                    Point3D portion2_normal = normalList1_1.GetNext(ref itFrontNormal1_2, false);

                    portion2_normal.z *= nFlip;
                    portion2_normal.x *= nMirror;

                    CVec2d portion2_textureCoords = textureList1_1.GetNext(ref itFrontTextureCoords1_2, false) + texClip;

                    if ((nFlip * nMirror) == 1)
                    {
                        glNormal3d(portion1_normal.x, portion1_normal.y, portion1_normal.z);
                        glTexCoord2d(portion1_textureCoords.m_x, portion1_textureCoords.m_y);
                        glVertex3d(portion1_vertex.x, portion1_vertex.y, portion1_vertex.z);

                        glNormal3d(portion2_normal.x, portion2_normal.y, portion2_normal.z);
                        glTexCoord2d(portion2_textureCoords.m_x, portion2_textureCoords.m_y);
                        glVertex3d(portion2_vertex.x, portion2_vertex.y, portion2_vertex.z);
                    }
                    else
                    {
                        glNormal3d(portion2_normal.x, portion2_normal.y, portion2_normal.z);
                        glTexCoord2d(portion2_textureCoords.m_x, portion2_textureCoords.m_y);
                        glVertex3d(portion2_vertex.x, portion2_vertex.y, portion2_vertex.z);

                        glNormal3d(portion1_normal.x, portion1_normal.y, portion1_normal.z);
                        glTexCoord2d(portion1_textureCoords.m_x, portion1_textureCoords.m_y);
                        glVertex3d(portion1_vertex.x, portion1_vertex.y, portion1_vertex.z);
                    }
                }

                glEnd();
            }
        }
    }
}
