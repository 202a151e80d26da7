using System.Collections.Generic;

namespace LORREDOR.Utils
{
	/// <summary>
	/// Packs rectangles into a bigger one (port of Ville Koskela's rectangle packer).
	/// Rectangles are inserted with InsertRectangle, then placed by PackRectangles in the free areas,
	/// largest first when sorting, from the top left corner.
	/// </summary>
	public class RectanglePacker
	{
		private float m_width;
		private float m_height;
		private float m_padding;

		private float m_packedWidth;
		private float m_packedHeight;

		private List<SortableSize> m_insertList = new List<SortableSize>();
		private List<Rectangle> m_insertedRectangles = new List<Rectangle>();
		private List<Rectangle> m_freeAreas = new List<Rectangle>();
		private List<Rectangle> m_newFreeAreas = new List<Rectangle>();

		private Rectangle m_outsideRectangle;

		public float Width { get { return m_width; } }
		public float Height { get { return m_height; } }
		public float PackedWidth { get { return m_packedWidth; } }
		public float PackedHeight { get { return m_packedHeight; } }

		/// <summary>Number of rectangles waiting to be packed</summary>
		public int InsertedRectangleCount { get { return m_insertList.Count; } }
		/// <summary>Number of rectangles packed</summary>
		public int PackedRectangleCount { get { return m_insertedRectangles.Count; } }

		public RectanglePacker(float width, float height, float padding = 0.0f)
		{
			// The x and y lie beyond every free area, so the first free area that fits always
			// passes the x comparison in GetFreeAreaIndex.
			m_outsideRectangle = new Rectangle(width + 1, height + 1, 0, 0);
			Reset(width, height, padding);
		}

		/// <summary>
		/// Resets the packer to an empty area of the given size.
		/// </summary>
		public void Reset(float width, float height, float padding = 0.0f)
		{
			m_insertedRectangles.Clear();
			m_freeAreas.Clear();
			m_newFreeAreas.Clear();
			m_insertList.Clear();

			m_width = width;
			m_height = height;
			m_padding = padding;
			m_packedWidth = 0;
			m_packedHeight = 0;

			// Packing starts from one free area that covers the whole surface.
			m_freeAreas.Add(new Rectangle(0, 0, m_width, m_height));
			m_outsideRectangle = new Rectangle(m_width + 1, m_height + 1, 0, 0);
		}

		/// <summary>
		/// Gets the packed rectangle at the given index (with its id).
		/// </summary>
		public Rectangle GetRectangle(int index)
		{
			// The index follows packing order, not the id given to InsertRectangle.
			return m_insertedRectangles[index];
		}

		/// <summary>
		/// Adds a rectangle to be packed.
		/// </summary>
		public void InsertRectangle(float width, float height, int id)
		{
			m_insertList.Add(new SortableSize(width, height, id));
		}

		/// <summary>
		/// Packs the inserted rectangles. Returns the number of packed rectangles.
		/// </summary>
		public int PackRectangles(bool sort = true)
		{
			if (sort)
			{
				// Sorted ascending by width, then height, so taking from the end packs the widest
				// first. Without sorting, rectangles are packed in reverse insertion order.
				m_insertList.Sort(SortOnSize);
			}

			while (m_insertList.Count > 0)
			{
				SortableSize sortableSize = m_insertList[m_insertList.Count - 1];
				m_insertList.RemoveAt(m_insertList.Count - 1);
				float width = sortableSize.width;
				float height = sortableSize.height;

				int index = GetFreeAreaIndex(width, height);
				// A rectangle that fits no free area is dropped: it has already left the insert
				// list and is not counted.
				if (index >= 0)
				{
					Rectangle freeArea = m_freeAreas[index];
					// Placed at the top-left corner of the chosen area. The stored rectangle
					// excludes padding, so PackedWidth and PackedHeight do too.
					Rectangle target = new Rectangle(freeArea.x, freeArea.y, width, height);
					target.id = sortableSize.id;

					// Generate the new free areas, these are parts of the old ones intersected or touched by the target
					GenerateFreeAreas(target, m_freeAreas, m_newFreeAreas);

					while (m_newFreeAreas.Count > 0)
					{
						m_freeAreas.Add(m_newFreeAreas[m_newFreeAreas.Count - 1]);
						m_newFreeAreas.RemoveAt(m_newFreeAreas.Count - 1);
					}

					m_insertedRectangles.Add(target);

					if (target.right > m_packedWidth)
					{
						m_packedWidth = target.right;
					}
					if (target.bottom > m_packedHeight)
					{
						m_packedHeight = target.bottom;
					}
				}
			}

			// Counts every rectangle packed since the last Reset, not just those packed by this
			// call.
			return PackedRectangleCount;
		}

		private static int SortOnSize(SortableSize a, SortableSize b)
		{
			if (a.width < b.width)
			{
				return -1;
			}
			if (a.width > b.width)
			{
				return 1;
			}
			if (a.height < b.height)
			{
				return -1;
			}
			if (a.height > b.height)
			{
				return 1;
			}
			return 0;
		}

		private void FilterSelfSubAreas(List<Rectangle> areas)
		{
			for (int i = areas.Count - 1; i >= 0; i--)
			{
				Rectangle filtered = areas[i];
				for (int j = areas.Count - 1; j >= 0; j--)
				{
					if (i != j)
					{
						Rectangle area = areas[j];
						// When two areas are equal, each contains the other. The one met first is
						// removed and the other stays, so duplicates collapse to one.
						if (filtered.x >= area.x && filtered.y >= area.y && filtered.right <= area.right && filtered.bottom <= area.bottom)
						{
							// The swapped-in element comes from a higher index that was already
							// checked, so the descending loop misses nothing.
							RemoveAtSwap(areas, i);
							break;
						}
					}
				}
			}
		}

		private void GenerateFreeAreas(Rectangle target, List<Rectangle> areas, List<Rectangle> results)
		{
			// Break the free areas intersected or touched by the target into new ones
			float x = target.x;
			float y = target.y;
			float right = target.right + m_padding;
			float bottom = target.bottom + m_padding;
			// Padding only extends the right and bottom edges. The padded copy is built once, on
			// the first overlap.
			Rectangle targetWithPadding = m_padding == 0 ? target : null;

			for (int i = areas.Count - 1; i >= 0; i--)
			{
				Rectangle area = areas[i];
				// Strict comparisons on the right and bottom make areas touching the padded edge
				// count, so they get split too.
				if (!(x >= area.right || right < area.x || y >= area.bottom || bottom < area.y))
				{
					if (targetWithPadding == null)
					{
						targetWithPadding = new Rectangle(target.x, target.y, target.width + m_padding, target.height + m_padding);
					}
					GenerateDividedAreas(targetWithPadding, area, results);
					RemoveAtSwap(areas, i);
				}
			}

			// Strips cut from different areas can be nested; only the outer ones are kept.
			FilterSelfSubAreas(results);
		}

		private void GenerateDividedAreas(Rectangle divider, Rectangle area, List<Rectangle> results)
		{
			int count = 0;

			// The strips overlap each other. For example, area (0,0,10,10) cut by (0,0,4,3) gives
			// (4,0,6,10) and (0,3,10,7).
			float rightDelta = area.right - divider.right;
			if (rightDelta > 0)
			{
				results.Add(new Rectangle(divider.right, area.y, rightDelta, area.height));
				count++;
			}

			float leftDelta = divider.x - area.x;
			if (leftDelta > 0)
			{
				results.Add(new Rectangle(area.x, area.y, leftDelta, area.height));
				count++;
			}

			float bottomDelta = area.bottom - divider.bottom;
			if (bottomDelta > 0)
			{
				results.Add(new Rectangle(area.x, divider.bottom, area.width, bottomDelta));
				count++;
			}

			float topDelta = divider.y - area.y;
			if (topDelta > 0)
			{
				results.Add(new Rectangle(area.x, area.y, area.width, topDelta));
				count++;
			}

			if (count == 0 && (divider.width < area.width || divider.height < area.height))
			{
				// Only touching the area, keep the area itself
				results.Add(area);
			}
		}

		private int GetFreeAreaIndex(float width, float height)
		{
			Rectangle best = m_outsideRectangle;
			int index = -1;

			float paddedWidth = width + m_padding;
			float paddedHeight = height + m_padding;

			for (int i = m_freeAreas.Count - 1; i >= 0; i--)
			{
				Rectangle free = m_freeAreas[i];
				// Only areas starting at or beyond both packed extents skip padding, since nothing
				// packed lies to their right or below.
				if (free.x < m_packedWidth || free.y < m_packedHeight)
				{
					// Within the packed area, padding required
					if (free.x < best.x && paddedWidth <= free.width && paddedHeight <= free.height)
					{
						index = i;
						// An exact fit on the short side stops the search at once.
						if ((paddedWidth == free.width && free.width <= free.height && free.right < m_width) || (paddedHeight == free.height && free.height <= free.width))
						{
							break;
						}
						best = free;
					}
				}
				else
				{
					// Outside the current packed area, no padding required
					if (free.x < best.x && width <= free.width && height <= free.height)
					{
						index = i;
						if ((width == free.width && free.width <= free.height && free.right < m_width) || (height == free.height && free.height <= free.width))
						{
							break;
						}
						best = free;
					}
				}
			}

			return index;
		}

		private static void RemoveAtSwap(List<Rectangle> list, int index)
		{
			int last = list.Count - 1;
			if (index < last)
			{
				list[index] = list[last];
			}
			list.RemoveAt(last);
		}
	}
}
