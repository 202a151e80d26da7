/*
 * Axis-aligned box kept as a min and a max corner, written to XML as two string attributes through
 * VectorUtils while the raw vectors are skipped by the serializer. The parameterless constructor
 * and Reset make an empty box with min at +infinity and max at -infinity. The first Encapsulate
 * collapses that box onto its argument, and later calls widen it. Center, size, extents, area,
 * volume and MaxExtent are all computed from max - min with no check, so on an empty box they give
 * infinite or NaN values, which is why IsValid exists.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace LORREDOR.Collision
{
	[Serializable]
    public class AABB
    {
		/////////////////////////// ATTRIBUTES ///////////////////////////////

		[XmlIgnore]
        public Vector3 min;
		[XmlIgnore]
        public Vector3 max;

		//////////////////////////////////////////////////////////////////

		#region Xml properties

		[XmlAttribute("min")]
		public string sMin {
			get { return VectorUtils.VectorToString(min); }
			// Null or empty text is ignored and the corner is left as it is, so a missing
			// attribute keeps the constructor's +infinity or -infinity and the box stays invalid.
			set {
				if (!string.IsNullOrEmpty(value))
					min = VectorUtils.ParseVector3(value);
			}
		}

		[XmlAttribute("max")]
		public string sMax {
			get { return VectorUtils.VectorToString(max); }
			set {
				if (!string.IsNullOrEmpty(value))
					max = VectorUtils.ParseVector3(value);
			}
		}
		#endregion

		/// <summary>
		/// These are the empty-box sentinels: Vector3.Min and Vector3.Max against any finite point
		/// always pick the point over them.
		/// </summary>
		public static Vector3 Infinity3 = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
		public static Vector3 NegativeInfinity3 = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);

		//////////////////////////////////////////////////////////////////

		#region Accessors

		[XmlIgnore]
		public Vector3 Center {
			get {
				return 0.5f * (min + max);
			}
			// Moves the box and keeps its half-size. For example, min (0,0,0), max (2,4,6) and a
			// new center (10,10,10) give extents (1,2,3), so min becomes (9,8,7) and max becomes
			// (11,12,13).
			set {
				Vector3 extents = 0.5f * (max - min);
				max = value + extents;
				min = value - extents;
			}
		}

		[XmlIgnore]
		public Vector3 Size {
			get {
				return (max - min);
			}
		}

		[XmlIgnore]
		public Vector3 Extents {
			get {
				return 0.5f * (max - min);
			}
		}

		/// <summary>
		/// Returns 0, 1 or 2 for the x, y or z axis. Comparisons are strict, so a tie goes to the
		/// later axis: size (2,2,1) gives 1 and size (3,3,3) gives 2.
		/// </summary>
		public int MaxExtent {
			get {
				Vector3 vDelta = max - min;
				//Return major axis
				if (vDelta.x > vDelta.y) { // x > y
					if (vDelta.x > vDelta.z)
						return 0; // max is x
					else {
						return 2; // z > x > y
					}
				} else { // x < y
					if (vDelta.y > vDelta.z) {
						return 1; // y is max
					} else {
						return 2; // z is max
					}
				}
			}
		}

		/// <summary>
		/// Total surface area. For a size of (1,2,3) it is 2*(2+3+6) = 22.
		/// </summary>
		public float Area {
			get {
				Vector3 vDelta = max - min;
				return 2f * (vDelta.x * vDelta.y + vDelta.x * vDelta.z + vDelta.y * vDelta.z);
			}
		}

		public float Volume {
			get {
				Vector3 vDelta = max - min;
				return vDelta.x * vDelta.y * vDelta.z;
			}
		}
		#endregion

		#region Constructors

		public AABB()
		{
			min = Infinity3;
			max = NegativeInfinity3;
		}

		public AABB(AABB b)
		{
			min = b.min;
			max = b.max;
		}

		public AABB(Vector3 min, Vector3 max)
		{
			this.min = min;
			this.max = max;
		}

		public AABB(Bounds b)
		{
			min = b.min;
			max = b.max;
		}
		#endregion

		#region Public methods

		/// <summary>
		/// On an empty box, Min(+inf, v) and Max(-inf, v) both yield v, so the box becomes the
		/// single point v.
		/// </summary>
		public void Encapsulate(Vector3 v)
		{
			min = Vector3.Min(min, v);
			max = Vector3.Max(max, v);
		}

		public void Encapsulate(AABB aabb)
		{
			min = Vector3.Min(min, aabb.min);
			max = Vector3.Max(max, aabb.max);
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			this.min = min;
			this.max = max;
		}

		public void Set(AABB aabb)
		{
			min = aabb.min;
			max = aabb.max;
		}

		public void Reset()
		{
			min = Infinity3;
			max = NegativeInfinity3;
		}

		public void Swap(AABB aabb)
		{
			Vector3 tmp = min;
			min = aabb.min;
			aabb.min = tmp;

			tmp = max;
			max = aabb.max;
			aabb.max = tmp;
		}

		/// <summary>
		/// Bounds are inclusive, so a box contains itself and any box sharing a face.
		/// </summary>
		public bool Contains(AABB aabb)
		{
			return aabb.min.x >= this.min.x
			       && aabb.min.y >= this.min.y && aabb.min.z >= this.min.z
			       && aabb.max.x <= this.max.x
			       && aabb.max.y <= this.max.y && aabb.max.z <= this.max.z;
		}

		public bool Contains(Vector3 point)
		{
			return point.x >= this.min.x
			       && point.y >= this.min.y && point.z >= this.min.z
			       && point.x <= this.max.x
			       && point.y <= this.max.y && point.z <= this.max.z;
		}

		/// <summary>
		/// Any NaN or infinite coordinate fails, which includes an empty or Reset box. A negative
		/// size fails only below -Mathf.Epsilon, so flat boxes and point boxes pass.
		/// </summary>
		public bool IsValid()
		{
			if (float.IsNaN(min.x) || float.IsInfinity(min.x)
			       || float.IsNaN(min.y) || float.IsInfinity(min.y)
			       || float.IsNaN(min.z) || float.IsInfinity(min.z)
			       || float.IsNaN(max.x) || float.IsInfinity(max.x)
			       || float.IsNaN(max.y) || float.IsInfinity(max.y)
			       || float.IsNaN(max.z) || float.IsInfinity(max.z)
				   || ( max.x - min.x ) <= -Mathf.Epsilon ||
				       ( max.y - min.y ) <= -Mathf.Epsilon ||
				       ( max.z - min.z ) <= -Mathf.Epsilon)
			{
				return false;
			}
			return true;
		}

		public override string ToString()
		{
			return "[ min( " + this.min.x + ", " + this.min.y + ", " + this.min.z + " ) max( " + this.max.x + ", "
				+ this.max.y + ", " + this.max.z + " ) ]";
		}
      #endregion
    }
}
