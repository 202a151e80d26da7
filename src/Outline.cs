/*
 * Holds an integer pixel outline together with the insertion point and working sizes that the
 * renderer and InnerAndOuterPolys use to place it. Extents reports its bounding box.
 */
using System.Collections.Generic;
using UnityEngine;

// vertex point
struct VERTEX
{
    public int x, y;

    public VERTEX(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

// Outline
class Outline : List<VERTEX>
{
    /// <summary>
    /// The pixel the outline is measured from, which Extrude sets from the pivot. width, height and
    /// thickness are in working units.
    /// </summary>
    public VERTEX m_insertion_point;
    public double width, height, thickness;

    /// <summary>
    /// Each overload clears the list first. This one reads column 0 of every row as x and column 1
    /// as y.
    /// </summary>
    public void ConvertArrayToOutline(int[,] array)
    {
        this.Clear();

        for (int i = 0; i < array.GetLength(0); i++)
        {
            this.Add(new VERTEX(array[i, 0], array[i, 1]));
        }
    }

    public void ConvertArrayToOutline(List<Vector2> list)
    {
        this.Clear();

        foreach (var vec in list)
        {
            // The int cast truncates toward zero, so 3.9 becomes 3 and -1.5 becomes -1.
            this.Add(new VERTEX((int) vec.x, (int) vec.y));
        }
    }

    public void ConvertArrayToOutline(Vector2[] array)
    {
        this.Clear();

        for (int i = 0; i < array.Length; i++)
        {
            this.Add(new VERTEX((int) array[i].x, (int) array[i].y));
        }
    }

    public Outline(List<Vector2> list,
        int insertion_point_x, int insertion_point_y,
        double width, double height, double thickness)
    {
        this.m_insertion_point.x = insertion_point_x;
        this.m_insertion_point.y = insertion_point_y;
        this.width = width;
        this.height = height;
        this.thickness = thickness;

        this.ConvertArrayToOutline(list);
    }

    public Outline(int[,] outline_arr,
        int insertion_point_x, int insertion_point_y,
        double width, double height, double thickness)
    {
        this.m_insertion_point.x = insertion_point_x;
        this.m_insertion_point.y = insertion_point_y;
        this.width = width;
        this.height = height;
        this.thickness = thickness;

        this.ConvertArrayToOutline(outline_arr);
    }

    public Outline(Vector2[] outline_arr,
        int insertion_point_x, int insertion_point_y,
        double width, double height, double thickness)
    {
        this.m_insertion_point.x = insertion_point_x;
        this.m_insertion_point.y = insertion_point_y;
        this.width = width;
        this.height = height;
        this.thickness = thickness;

        this.ConvertArrayToOutline(outline_arr);
    }

    public int GetSize()
    {
        return this.Count;
    }

    /// <summary>
    /// Returns the vertex count, and sets tlc to the minimum and brc to the maximum x and y. With
    /// no vertices both refs stay untouched. For (5, 2), (1, 7), (3, 4) the result is tlc (1, 2)
    /// and brc (5, 7).
    /// </summary>
    public int Extents(ref VERTEX tlc, ref VERTEX brc)
    {
        int numVertices = GetSize();

        if (numVertices > 0)
        {
            tlc = brc = this[0];

            for (int i = 1; i < GetSize(); i++)
            {
                VERTEX vertex = this[i];

                // The else is enough, because a value below the current minimum cannot also exceed
                // the maximum.
                if (vertex.x < tlc.x)
                {
                    tlc.x = vertex.x;
                }
                else
                {
                    if (vertex.x > brc.x)
                    {
                        brc.x = vertex.x;
                    }
                }

                if (vertex.y < tlc.y)
                {
                    tlc.y = vertex.y;
                }
                else
                {
                    if (vertex.y > brc.y)
                    {
                        brc.y = vertex.y;
                    }
                }
            }
        }

        return numVertices;
    }
}
