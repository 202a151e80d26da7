/*
 * Bakes a texture atlas for a control outline. It measures each wall and the floor polygon, then
 * packs one rectangle per wall plus two floor-sized rectangles into a square region with
 * RectanglePacker. It sizes a texture from the packed bounds and gives each wall its UV offset and
 * scale. Each wall's region is filled with a random color, and the result is shown on a preview
 * quad parented to the outline and passed to the outline through SetTexture. The constructor
 * creates the preview object once, so Bake can be called again, and each successful bake destroys
 * the previous texture first.
 */
using System.Collections.Generic;
using LORREDOR.Collision;
using LORREDOR.Utils;
using UnityEngine;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale
{
    public class ControlOutlineOcclusionTexture
    {
        private ControlOutline m_controlOutline;
        private RectanglePacker m_rectanglePacker;
        /// <summary>
        /// Pixels-per-inch factor used when converting packed size to texture pixels; it stays at
        /// 1.
        /// </summary>
        private float m_texturePpi;
        private Texture2D m_texture;
        private HUDQuadRenderer m_hudQuadRenderer;

        /// <summary>
        /// World positions of the outline's control points, refilled on each bake; their order
        /// defines the floor polygon's edges.
        /// </summary>
        private List<Vector3> m_points;

        public ControlOutlineOcclusionTexture(ControlOutline controlOutline)
        {
            m_controlOutline = controlOutline;
            m_rectanglePacker = new RectanglePacker(0.0f, 0.0f);
            m_texturePpi = 1.0f;
            m_texture = null;
            m_points = new List<Vector3>();

            CreatePreviewObject();
        }

        public void Bake()
        {
            // With no walls, Bake does nothing and any earlier texture stays in place.
            if (m_controlOutline.ControlWalls.Count > 0)
            {
                Logger.Log("################## Start bake control outline : " + m_controlOutline.Transform.name + "  occlusion texture ###############\n", m_controlOutline.Transform);

                // Get walls info
                List<ControlWall> controlWalls = m_controlOutline.ControlWalls;
                int wallCount = controlWalls.Count;
                float totalArea = 0.0f;
                Vector2 maxSize = Vector2.zero;

                for (int i = 0; i < wallCount; i++)
                {
                    Vector2 extents = controlWalls[i].Extents;
                    // Adds 2·x·y, which is half of the 2x-by-2y wall rectangle: extents (2, 1.5)
                    // describe a 4 × 3 wall and add 6.
                    totalArea += 2.0f * extents.x * extents.y;

                    Vector2 wallSize = new Vector3(2.0f * extents.x, 2.0f * extents.y);
                    // The maximum is taken per axis, so maxSize can combine the width of one wall
                    // with the height of another; it is only logged.
                    maxSize = Vector2.Max(maxSize, wallSize);
                }

                // Get points info
                List<ControlPoint> controlPoints = m_controlOutline.ControlPoints;
                int pointCount = controlPoints.Count;

                m_points.Clear();

                Vector3 center = Vector3.zero;
                for (int i = 0; i < pointCount; i++)
                {
                    Vector3 point = controlPoints[i].WorldPosition;

                    m_points.Add(point);

                    center += point;
                }
                center /= pointCount;

                float areaFloor = 0.0f;
                AABB floorAabb = new AABB();
                Transform transform = m_controlOutline.Transform;

                for (int i = 0; i < controlPoints.Count; i++)
                {
                    Vector3 point = m_points[i];
                    // The last point wraps to index 0, which closes the polygon.
                    Vector3 nextPoint = m_points[i < pointCount - 1 ? i + 1 : 0];

                    // The cross product magnitude is twice the triangle's area. areaFloor adds
                    // half of it, while totalArea adds the full value, which equals two floor
                    // areas and matches the two floor rectangles packed later. For a 2 × 2 square
                    // centred on the origin, each of the 4 fan triangles gives 2, so areaFloor is
                    // 4 and totalArea grows by 8.
                    float triangleArea = Vector3.Cross(point - center, nextPoint - center).magnitude;

                    totalArea += triangleArea;
                    areaFloor += 0.5f * triangleArea;

                    // The box is built in the outline's local space, so Size.x and Size.z are the
                    // floor's extents along local X and Z.
                    floorAabb.Encapsulate(transform.InverseTransformPoint(point));
                }

                maxSize = Vector2.Max(maxSize, new Vector2(floorAabb.Size.x, floorAabb.Size.z));
                Logger.Log("Floor size : " + floorAabb.Size.ToString() + "\n");
                Logger.Log("Max rectangle size : " + maxSize.ToString() + "\n");

                // Compute square package size
                float size = Mathf.Sqrt(totalArea);
                Logger.Log("Control outline : " + m_controlOutline.Transform.name + "  area : " + totalArea.ToString() + "  floor area : " + areaFloor.ToString() + "  side : " + size.ToString() + "\n");
                size = Mathf.Floor(size);

                // The packing region is twice the floored square side on each axis, which gives
                // four times the estimated area. For example, totalArea 50 gives a side of 7.07,
                // floored to 7, so the region is 14 × 14.
                m_rectanglePacker.Reset(2.0f * size, 2.0f * size);

                for (int i = 0; i < controlWalls.Count; i++)
                {
                    Vector2 extents = controlWalls[i].Extents;
                    // Wall rectangles are 3·x wide, one and a half times the 2·x wall width, and
                    // 2·y high. The rectangle id is the wall index, which later maps packed
                    // rectangles back to walls.
                    m_rectanglePacker.InsertRectangle(3.0f * extents.x, 2.0f * extents.y, i);
                }
                
                // Using the current count as the id gives the two floor rectangles ids wallCount
                // and wallCount + 1, so they never match a wall index.
                m_rectanglePacker.InsertRectangle(floorAabb.Size.x, floorAabb.Size.z, m_rectanglePacker.InsertedRectangleCount);
                m_rectanglePacker.InsertRectangle(floorAabb.Size.x, floorAabb.Size.z, m_rectanglePacker.InsertedRectangleCount);

                Logger.Log("Rectangle to pack count : " + m_rectanglePacker.InsertedRectangleCount.ToString() + "\n");

                m_rectanglePacker.PackRectangles(true);

                // If nothing packs, the error below is logged and the earlier texture stays
                // assigned.
                if (m_rectanglePacker.PackedRectangleCount > 0)
                {
                    Logger.Log("Packed rectangle count : " + m_rectanglePacker.PackedRectangleCount.ToString() + "  Pack size : ( " + m_rectanglePacker.PackedWidth.ToString() + ", " + m_rectanglePacker.PackedHeight.ToString() + " )   Full size : ( " + m_rectanglePacker.Width.ToString() + ", " + m_rectanglePacker.Height.ToString() + " )\n");

                    float packedWidth = m_rectanglePacker.PackedWidth;
                    float packedHeight = m_rectanglePacker.PackedHeight;
                    float packedRatio = packedWidth / packedHeight;
                    int texWidth = 0;
                    int texHeight = 0;

                    // The longer packed side sets the pixel count, and the other side is derived
                    // from the ratio. 100/2.54 is the inches-per-metre factor. A 10 × 5 pack gives
                    // ratio 2, a width of floor(393.7) = 393 and a height of floor(196.5) = 196.
                    if (packedRatio > 1.0f)
                    {
                        texWidth = Mathf.FloorToInt((packedWidth * 100.0f / 2.54f) * m_texturePpi);
                        texHeight = Mathf.FloorToInt(texWidth / packedRatio);
                    }
                    else
                    {
                        texHeight = Mathf.FloorToInt((packedHeight * 100.0f / 2.54f) * m_texturePpi);
                        texWidth = Mathf.FloorToInt(texHeight * packedRatio);
                    }

                    Logger.Log("Texture size : ( " + texWidth.ToString() + ", " + texHeight.ToString() + " )\n");

                    if (m_texture != null)
                    {
                        // The previous bake's texture is destroyed before it is replaced, so
                        // repeated bakes do not keep old textures alive.
                        GameObject.Destroy(m_texture);
                    }

                    m_texture = new Texture2D(texWidth, texHeight, TextureFormat.ARGB32, false);

                    for (int i = 0; i < m_rectanglePacker.PackedRectangleCount; i++)
                    {
                        Rectangle rectangle = m_rectanglePacker.GetRectangle(i);
                        // Offset and scale are divided by the packed bounds, not by the full
                        // packer size, so the UVs span 0 to 1 over the used area, which has the
                        // texture's proportions.
                        Vector2 uvOffset = new Vector2((float)rectangle.x / packedWidth, (float)rectangle.y / packedHeight);
                        Vector3 scale = new Vector2((float)rectangle.width / packedWidth, (float)rectangle.height / packedHeight);

                        // Only wall rectangles get UVs and a color; the two floor rectangles are
                        // left unpainted.
                        if (rectangle.id < wallCount)
                        {
                            controlWalls[rectangle.id].SetUv(uvOffset, scale);

                            // The log shows the loop index i, which can differ from the wall index
                            // rectangle.id.
                            Logger.Log("Set wall : " + i.ToString() + "  uv offset : " + uvOffset.ToString() + "  scale : " + scale.ToString());

                            // Set pixel color
                            int uvOffsetPixel_x = Mathf.FloorToInt(uvOffset.x * texWidth);
                            int uvOffsetPixel_y = Mathf.FloorToInt(uvOffset.y * texHeight);
                            int widthPixel = Mathf.FloorToInt(scale.x * texWidth);
                            int heightPixel = Mathf.FloorToInt(scale.y * texHeight);

                            // Each wall gets a new random color on every bake.
                            Color color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                            for (int x = 0; x < widthPixel; x++)
                            {
                                int pixelX = uvOffsetPixel_x + x;

                                for (int y = 0; y < heightPixel; y++)
                                {
                                    int pixelY = uvOffsetPixel_y + y;
                                    m_texture.SetPixel(pixelX, pixelY, color);
                                }
                            }
                        }
                    }

                    // Apply uploads without mipmaps and makes the texture unreadable on the CPU,
                    // so SetPixel cannot be used on it afterwards; the next bake creates a fresh
                    // texture.
                    m_texture.Apply(false, true);

                    // The preview quad is given the packed aspect ratio with a height of 1, so the
                    // texture displays undistorted.
                    m_hudQuadRenderer.UpdateMeshCentered(packedRatio, 1.0f);
                    m_hudQuadRenderer.Material.mainTexture = m_texture;

                    m_controlOutline.SetTexture(m_texture);
                    return;
                }

                Logger.LogError("Unable to pack any rectangle\n");
            }
        }

        /// <summary>
        /// The preview object is parented to the outline at local origin with identity rotation, so
        /// it follows the outline's transform.
        /// </summary>
        private void CreatePreviewObject()
        {
            GameObject previewObject = new GameObject("occlusionPreview");
            m_hudQuadRenderer = previewObject.AddComponent<HUDQuadRenderer>();

            Transform previewTransform = previewObject.transform;
            previewTransform.parent = m_controlOutline.Transform;
            previewTransform.localPosition = Vector3.zero;
            previewTransform.localRotation = Quaternion.identity;
        }
    }
}
