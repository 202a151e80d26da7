/*
 * Plain data holders for 2D layout: a size tagged with an id, and a rectangle storing position,
 * size and derived edges.
 */
namespace LORREDOR.Utils
{
	public class SortableSize
	{
		public float width;
		public float height;
		public int id;
		
		public SortableSize(float width, float height, int id)
		{
			this.width = width;
			this.height = height;
			this.id = id;
		}
	}

	public class Rectangle
	{
		public float x;
		public float y;
		public float width;
		public float height;
		public float right;
		public float bottom;
		public int id;

		public Rectangle(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;

			// right and bottom are computed once here and are not updated if x, y, width or height
			// change later.
			right = x + width;
			bottom = y + height;
		}

		public override string ToString()
		{
			return "( " + x + ", " + y + ", " + width + ", " + height + " )";
		}
	}
}
