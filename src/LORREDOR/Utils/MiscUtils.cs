/*
 * Static helpers for a Unity scene, grouped loosely: camera and projection math, bounds over
 * Transform hierarchies, color conversions between strings, packed integers and Color, and small
 * parsing, formatting, XML, time and hashing routines. Most methods stand alone. The only shared
 * state is the type-name cache that GetSerializableTypeByName fills on its first call. Hierarchy
 * bounds run GetHierarchicalBounds → GetHierarchicalBoundsRecursively → GetBounds →
 * TransformExtents, building the result in the root's space and then moving its center back to
 * world space. Color parsing from strings goes through ParseARGBColorInteger, which
 * ParseRGBColorInteger also reuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using System.Globalization;
using System.Xml;
using System.Security.Cryptography;
using System.Reflection.Emit;
using LORREDOR.Collision;

namespace LORREDOR.Utils
{
	public class MiscUtils
	{
		/// <summary>
		/// Holds a Type found by the namespace scan in GetSerializableTypeByName, so lookups return
		/// a shared wrapper instance.
		/// </summary>
		public class SerializableTypeInfo
		{
			public Type type;

			public SerializableTypeInfo(Type type)
			{
				this.type = type;
			}
		}

		public static string frenchCulture = "fr-FR";
		public static string americanCulture = "en-US";

		/// <summary>
		/// Returns the world distance at point's depth that matches pixelSnapThreshold pixels on
		/// screen, measured along the screen-space direction of snapDirection. It measures that
		/// pixel offset on the near plane, then scales it by distanceFromCamera / nearClipPlane
		/// using similar triangles. Example: a near-plane length of 0.001, nearClipPlane 0.3 and a
		/// point 30 units away give 30 * 0.001 / 0.3 = 0.1. The distance used is the straight-line
		/// distance from the camera position, not the depth along its forward axis.
		/// </summary>
		public static float WorldSnapThresholdAtPoint(Vector3 point, Vector3 snapDirection, float pixelSnapThreshold, Camera camera)
		{
			float cameraNearPlane = camera.nearClipPlane;

			// Let's compute the direction in which to step along the screen to snap vertices close to each other.
			Vector3 snapStep = (camera.WorldToScreenPoint(point) - camera.WorldToScreenPoint(point + snapDirection)).normalized;
			// Then compute the corresponding distance in world space between the vertex to snap and the step above. If it is below
			// our threshold then we snap.
			float xNearPlaneWorldDist = (camera.ScreenToWorldPoint(new Vector3(pixelSnapThreshold * snapStep.x, pixelSnapThreshold * snapStep.y, cameraNearPlane))
				- camera.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, cameraNearPlane))).magnitude;

			return (point - camera.transform.position).magnitude * xNearPlaneWorldDist / cameraNearPlane;
		}

		public static void PrintVector(string name, Vector3 v)
		{
			Logger.Log(name + " : ( " + v.x + ", " + v.y + ", " + v.z + " )\n");
		}

		/// <summary>
		/// Projects the point onto the camera's forward axis to get its depth. It then converts two
		/// screen points pixelSize apart vertically, at that depth, back to world space; their
		/// separation is the world size of pixelSize pixels there.
		/// </summary>
		public static float GetWorldSizeFromPixelSizeAtPoint(Vector3 worldPoint, float pixelSize, Camera camera)
		{
			Transform camera_transform = camera.transform;
			var worldPointOnCameraZAxis = Vector3.Dot(worldPoint - camera_transform.position, camera_transform.forward);
			float ret = (camera.ScreenToWorldPoint(new Vector3(0.0f, pixelSize, worldPointOnCameraZAxis))
				- camera.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, worldPointOnCameraZAxis))).magnitude;

			return Mathf.Abs(ret);
		}

		/// <summary>
		/// Starts from min = +infinity and max = -infinity, so the first Encapsulate takes that
		/// renderer's world-space bounds as they are. With no renderers under the root
		/// (GetComponentsInChildren skips inactive children by default), the returned Bounds keeps
		/// those non-finite values.
		/// </summary>
		public static Bounds GetMeshRenderersHierarchyAABB(Transform hierarchyRoot)
		{
			Bounds ret = new Bounds();
			ret.SetMinMax(
				new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity),
				new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity));

			Renderer[] renderers = hierarchyRoot.GetComponentsInChildren<Renderer>();
			if (renderers != null && renderers.Length > 0)
			{
				for (int i = 0; i < renderers.Length; ++i)
				{
					ret.Encapsulate(renderers[i].bounds);
				}
			}

			return ret;
		}

		/// <summary>
		/// Merges the AABB of every CustomCollider on the root and its children into one box. The
		/// starting value is the AABB type's default instance.
		/// </summary>
		public static LORREDOR.Collision.AABB GetCustomCollidersHierarchyAABB(Transform hierarchyRoot)
		{
			LORREDOR.Collision.AABB ret = new LORREDOR.Collision.AABB();

			CustomCollider[] colliders = hierarchyRoot.GetComponentsInChildren<CustomCollider>();
			if (colliders != null && colliders.Length > 0)
			{
				for (int i = 0; i < colliders.Length; ++i)
				{
					ret.Encapsulate(colliders[i].AABB);
				}
			}

			return ret;
		}

		// This function maximizes the scene coverage in the camera viewport based on the
		// specified field of view. It doesn't mean the whole scene is always visible, only
		// the visible parts are sized to match the viewport.
		public static void FocusOnBoundingBox(Bounds sceneAABB, Camera cam, float freeSpaceAllowance = 1.0f, float viewportWidthShrinkFactor = 1.0f)
		{
			const float DegToRad = (float)(Math.PI / 180.0f);
			Quaternion cameraRotation = cam.transform.rotation;

			Vector3 boundingSpaceCenter = sceneAABB.center;
			Vector3 boundingSpaceExtents = sceneAABB.extents;

			// We despair a bit but let's take the 8 different points.
			Vector3[] boundingSpaceMinMax = {
				boundingSpaceExtents.x * Vector3.right + boundingSpaceExtents.y * Vector3.up + boundingSpaceExtents.z * Vector3.forward,
				boundingSpaceExtents.x * Vector3.right + boundingSpaceExtents.y * Vector3.up - boundingSpaceExtents.z * Vector3.forward,
				boundingSpaceExtents.x * Vector3.right - boundingSpaceExtents.y * Vector3.up + boundingSpaceExtents.z * Vector3.forward,
				boundingSpaceExtents.x * Vector3.right - boundingSpaceExtents.y * Vector3.up - boundingSpaceExtents.z * Vector3.forward,
				-boundingSpaceExtents.x * Vector3.right + boundingSpaceExtents.y * Vector3.up + boundingSpaceExtents.z * Vector3.forward,
				-boundingSpaceExtents.x * Vector3.right + boundingSpaceExtents.y * Vector3.up - boundingSpaceExtents.z * Vector3.forward,
				-boundingSpaceExtents.x * Vector3.right - boundingSpaceExtents.y * Vector3.up + boundingSpaceExtents.z * Vector3.forward,
				-boundingSpaceExtents.x * Vector3.right - boundingSpaceExtents.y * Vector3.up - boundingSpaceExtents.z * Vector3.forward,
			};

			// angle stays 0, so the Quaternion.Euler factor below is the identity and the three
			// axes are exactly the camera's own right, up and forward.
			float angle = 0.0f;
			// Despite the name, this holds tan(fov/2), the half-height of the view per unit of
			// depth. cameraHalfHFOV is the matching half-width: aspect × that value.
			float cameraHalfFOV = Mathf.Tan(cam.fieldOfView * DegToRad * 0.5f);
			float cameraHalfHFOV = viewportWidthShrinkFactor * cam.aspect * cameraHalfFOV;
			float distanceToCenter = 0.0f;

			Vector3 rightAfterRotation = Quaternion.Euler(-Vector3.up * angle) * cameraRotation * Vector3.right;
			Vector3 upAfterRotation = Quaternion.Euler(-Vector3.up * angle) * cameraRotation * Vector3.up;
			Vector3 forwardAfterRotation = Quaternion.Euler(-Vector3.up * angle) * cameraRotation * Vector3.forward;

			for (int i = 0; i < 8; i++)
			{
				// For each corner offset from the center, the camera-to-center distance that just
				// fits the corner is its lateral offset divided by the half-tangent, minus its
				// forward component (corners nearer the camera need more room). Example: unit
				// extents, 90° FOV (tan = 1), axis-aligned camera, corner (1,1,-1): 1/1 − (−1) =
				// 2, so the camera sits 2 units before the center. The corner is then at depth 1,
				// where the half-height is 1. The largest value over all corners and both axes
				// wins.
				float distUp = Mathf.Abs(Vector3.Dot(boundingSpaceMinMax[i], upAfterRotation)) / cameraHalfFOV;
				distUp -= Vector3.Dot(boundingSpaceMinMax[i], forwardAfterRotation);
				if (distUp > distanceToCenter)
				{
					distanceToCenter = distUp;
				}

				float distRight = Mathf.Abs(Vector3.Dot(boundingSpaceMinMax[i], rightAfterRotation)) / cameraHalfHFOV;
				distRight -= Vector3.Dot(boundingSpaceMinMax[i], forwardAfterRotation);
				if (distRight > distanceToCenter)
				{
					distanceToCenter = distRight;
				}
			}

			cam.transform.position = boundingSpaceCenter - freeSpaceAllowance * distanceToCenter * forwardAfterRotation;
		}

		/// <summary>
		/// Calls SetActive(false) on the root and then every descendant depth-first, so each
		/// child's own active flag ends up false. It is not enough for the root alone to be
		/// inactive.
		/// </summary>
		public static void DeactivateRecursively(Transform t)
		{
			t.gameObject.SetActive(false);
			for (int i = 0; i < t.childCount; ++i)
			{
				DeactivateRecursively(t.GetChild(i));
			}
		}

		/// <summary>
		/// Sets every object in the hierarchy active, not just the root, so children left
		/// individually inactive are switched on as well.
		/// </summary>
		public static void ActivateRecursively(Transform t)
		{
			t.gameObject.SetActive(true);
			for (int i = 0; i < t.childCount; ++i)
			{
				ActivateRecursively(t.GetChild(i));
			}
		}

		/// <summary>
		/// Filled once, on the first lookup, and reused afterwards; null means not yet built.
		/// </summary>
		private static Dictionary<string, SerializableTypeInfo> m_serializableTypesByName = null;
		/// <summary>
		/// Scans the executing assembly for types whose namespace begins with the given prefix,
		/// which also matches deeper namespaces, and keys them by simple type name. Two matching
		/// types with the same Name make Dictionary.Add throw. An unknown name logs an error and
		/// returns null.
		/// </summary>
		public static SerializableTypeInfo GetSerializableTypeByName(string serializableTypeName)
		{
			if (m_serializableTypesByName == null)
			{
				m_serializableTypesByName = new Dictionary<string, SerializableTypeInfo>();

				Type[] types = Assembly.GetExecutingAssembly().GetTypes();
				string pack = "LORREDOR.Displayer.VO";
				for (var i = 0; i < types.Length; i++)
				{
					var it = types[i];
					string ns = it.Namespace;
					if (ns != null && ns.StartsWith(pack))
					{
						m_serializableTypesByName.Add(it.Name, new SerializableTypeInfo(it));
					}
				}
			}

			SerializableTypeInfo ret = null;
			if (!m_serializableTypesByName.TryGetValue(serializableTypeName, out ret))
			{
				Logger.LogError("Unable to found serializable type : " + serializableTypeName + "\n");
			}

			return ret;
		}


		/// <summary>
		/// Builds the same layout as translate × rotate × scale. Each of the first three columns is
		/// a local axis scaled by its scale component and then rotated, and the fourth column is
		/// the translation with w = 1. Example: no rotation and scale (2,1,1) give column 0 =
		/// (2,0,0,0). Every column is set, so the zero-initialised matrix ends up fully defined.
		/// </summary>
		public static Matrix4x4 CreateTransformMatrix(Vector3 localPosition, Quaternion localRotation, Vector3 localScale)
		{
			Matrix4x4 ret = new Matrix4x4();

			Vector3 scaledRight = localRotation * (localScale.x * Vector3.right);
			Vector3 scaledUp = localRotation * (localScale.y * Vector3.up);
			Vector3 scaledForward = localRotation * (localScale.z * Vector3.forward);

			ret.SetColumn(0, new Vector4(scaledRight.x,	scaledRight.y, scaledRight.z, 0));
			ret.SetColumn(1, new Vector4(scaledUp.x, scaledUp.y, scaledUp.z, 0));
			ret.SetColumn(2, new Vector4(scaledForward.x, scaledForward.y, scaledForward.z, 0));
			ret.SetColumn(3, new Vector4(localPosition.x, localPosition.y, localPosition.z, 1));

			return ret;
		}

		public static Matrix4x4 LocalTransformToMatrix(Transform t)
		{
			return CreateTransformMatrix(t.localPosition, t.localRotation, t.localScale);
		}

		/// <summary>
		/// Writes the matrix column by column as four bracketed groups with no separator between
		/// them; the identity gives "[1,0,0,0][0,1,0,0][0,0,1,0][0,0,0,1]".
		/// </summary>
		public static string Matrix4x4ToString(Matrix4x4 mat)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < 4; ++i)
			{
				Vector4 col = mat.GetColumn(i);
				result.AppendFormat("[{0},{1},{2},{3}]", col.x, col.y, col.z, col.w);
			}
			return result.ToString();
		}

		/// <summary>
		/// Reorders the components as the schema name reads, e.g. ZXY turns (1,2,3) into (3,1,2).
		/// Any schema value not listed, including the plain order, returns the vector unchanged.
		/// </summary>
		public static Vector3 SwapVector(Vector3 v, SwapVectorSchema schema)
		{
			switch (schema)
			{
			case SwapVectorSchema.XZY:
				return new Vector3(v.x, v.z, v.y);

			case SwapVectorSchema.YXZ:
				return new Vector3(v.y, v.x, v.z);

			case SwapVectorSchema.ZYX:
				return new Vector3(v.z, v.y, v.x);

			case SwapVectorSchema.YZX:
				return new Vector3(v.y, v.z, v.x);

			case SwapVectorSchema.ZXY:
				return new Vector3(v.z, v.x, v.y);

			default:
				return v;
			}
		}

		/// <summary>
		/// Uses UTC and omits the hour, so the text repeats every hour. Fields are not zero-padded:
		/// 5 min, 7 s and 42 ms give "5:7:42".
		/// </summary>
		public static string FormatTimeMinSecMil()
		{
			DateTime d = DateTime.UtcNow;
			StringBuilder result = new StringBuilder();
			result.AppendFormat("{0}:{1}:{2}", d.Minute, d.Second, d.Millisecond);

			return result.ToString();
		}

		/// <summary>
		/// Same layout as OpenGL's glFrustum, with indexers written as [row, column]. The eye looks
		/// down −Z, depth maps to clip z in [−1, 1], and row 3 = (0,0,−1,0) makes w = −z_eye for
		/// the perspective divide. Equal left/right, bottom/top or near/far divide by zero and give
		/// infinite or NaN entries rather than throwing.
		/// </summary>
		public static Matrix4x4 BuildPerspectiveProjectionMatrix(float left, float right, float bottom, float top, float near, float far)
		{
			Matrix4x4 projectionMatrix = Matrix4x4.identity;
			projectionMatrix[0, 0] = 2.0f * near / (right - left);
			projectionMatrix[0, 1] = 0.0f;
			projectionMatrix[0, 2] = (right + left) / (right - left);
			projectionMatrix[0, 3] = 0.0f;

			projectionMatrix[1, 0] = 0.0f;
			projectionMatrix[1, 1] = 2.0f * near / (top - bottom);
			projectionMatrix[1, 2] = (top + bottom) / (top - bottom);
			projectionMatrix[1, 3] = 0.0f;

			projectionMatrix[2, 0] = 0.0f;
			projectionMatrix[2, 1] = 0.0f;
			projectionMatrix[2, 2] = -(far + near) / (far - near);
			projectionMatrix[2, 3] = (-2.0f * far * near) / (far - near);

			projectionMatrix[3, 0] = 0.0f;
			projectionMatrix[3, 1] = 0.0f;
			projectionMatrix[3, 2] = -1.0f;
			projectionMatrix[3, 3] = 0.0f;

			return projectionMatrix;
		}

		/// <summary>
		/// Same layout as OpenGL's glOrtho: x, y and z are each mapped linearly to [−1, 1], with
		/// the translation in column 3 and w left at 1.
		/// </summary>
		public static Matrix4x4 BuildOrthographicProjectionMatrix(float left, float right, float bottom, float top, float near, float far)
		{
			Matrix4x4 projectionMatrix = Matrix4x4.identity;
			projectionMatrix[0, 0] = 2.0f / (right - left);
			projectionMatrix[0, 1] = 0.0f;
			projectionMatrix[0, 2] = 0.0f;
			projectionMatrix[0, 3] = -(right + left) / (right - left);

			projectionMatrix[1, 0] = 0.0f;
			projectionMatrix[1, 1] = 2.0f / (top - bottom);
			projectionMatrix[1, 2] = 0.0f;
			projectionMatrix[1, 3] = -(top + bottom) / (top - bottom);

			projectionMatrix[2, 0] = 0.0f;
			projectionMatrix[2, 1] = 0.0f;
			projectionMatrix[2, 2] = -2.0f / (far - near);
			projectionMatrix[2, 3] = -(far + near) / (far - near);

			projectionMatrix[3, 0] = 0.0f;
			projectionMatrix[3, 1] = 0.0f;
			projectionMatrix[3, 2] = 0.0f;
			projectionMatrix[3, 3] = 1.0f;

			return projectionMatrix;
		}

		/// <summary>
		/// Uses the object as its own root and skips disabled renderers.
		/// </summary>
		public static Bounds GetHierarchicalBounds(Transform iObj)
		{
			return GetHierarchicalBounds(iObj, iObj, true);
		}

		/// <summary>
		/// The result starts as a zero-size box at the origin. The recursion fills it in root-local
		/// axes, then only the center is moved to world space: root position plus the root's
		/// rotation applied to it, without root scale. Extents stay aligned to the root's axes. If
		/// nothing in the hierarchy has a usable renderer, the result is a zero-size box at the
		/// root's position.
		/// </summary>
		public static Bounds GetHierarchicalBounds(Transform iObj, Transform iRoot, bool ignoreHiddenMeshRenderers = true)
		{
			Bounds ret = new Bounds();
			ret.center = Vector3.zero;
			ret.extents = Vector3.zero;

			if (iObj != null)
			{
				GetHierarchicalBoundsRecursively(iObj, iRoot, out ret, ignoreHiddenMeshRenderers);
			}

			if (iRoot != null)
			{
				ret.center = iRoot.position + iRoot.TransformDirection(ret.center);
			}

			return ret;
		}

		/// <summary>
		/// Visits children through childCount, which includes inactive objects, so only each
		/// renderer's enabled flag decides whether it counts. An object without bounds still has
		/// its children visited. The first bounded result seeds oBounds and later ones are
		/// encapsulated into it. The return value says whether anything in the subtree was bounded.
		/// </summary>
		private static bool GetHierarchicalBoundsRecursively(Transform iObj, Transform iRoot, out Bounds oBounds, bool ignoreHiddenMeshRenderers = true)
		{
			// Bounds for the input object, we use the input transform relative to the root
			bool isBounded = GetBounds(iObj, iRoot, out oBounds, ignoreHiddenMeshRenderers);

			// We could use geometric bounds for the whole hierarchy rather than plain sum, but that necessitate to compute geometric bounds recursively.
			Bounds tmp = new Bounds();
			for (int i = 0; i < iObj.childCount; ++i)
			{
				if (GetHierarchicalBoundsRecursively(iObj.GetChild(i), iRoot, out tmp, ignoreHiddenMeshRenderers))
				{
					if (isBounded)
					{
						oBounds.Encapsulate(tmp);
					}
					else
					{
						oBounds = tmp;
						isBounded = true;
					}
				}
			}

			return isBounded;
		}

		/// <summary>
		/// Returns false when the object has neither a MeshRenderer nor a SkinnedMeshRenderer, or
		/// when its renderer is disabled and ignoreHiddenMeshRenderers is set. A MeshRenderer is
		/// checked first. An enabled MeshRenderer with no MeshFilter or mesh still returns true,
		/// with zero extents at the object's origin.
		/// </summary>
		public static bool GetBounds(Transform iObj, Transform iRoot, out Bounds oBounds, bool ignoreHiddenMeshRenderers = true)
		{
			oBounds = new Bounds();
			oBounds.center = Vector3.zero;
			oBounds.extents = Vector3.zero;

			MeshRenderer meshRenderer = iObj.gameObject.GetComponent<MeshRenderer>();
			Bounds localGeometricBounds = new Bounds();
			localGeometricBounds.center = Vector3.zero;
			localGeometricBounds.extents = Vector3.zero;
			SkinnedMeshRenderer skinnedMeshRenderer = null;

			bool skinnedBounds = false;

			// The skinned branch only runs when no MeshRenderer exists. Either it takes the
			// skinned bounds or it returns false, so the MeshRenderer block below is skipped for
			// skinned objects.
			if (meshRenderer == null)
			{
				skinnedMeshRenderer = iObj.gameObject.GetComponent<SkinnedMeshRenderer>();
				if (skinnedMeshRenderer != null
					&& (skinnedMeshRenderer.enabled || !ignoreHiddenMeshRenderers))
				{
					var bakedMesh = new Mesh();
					// Baking gives bounds for the current deformed pose. The temporary mesh is
					// destroyed immediately after its bounds are read.
					skinnedMeshRenderer.BakeMesh(bakedMesh);
					localGeometricBounds = bakedMesh.bounds;
					skinnedBounds = true;
					UnityEngine.Object.DestroyImmediate(bakedMesh);
				}
				else
				{
					return false;
				}
			}

			if (meshRenderer != null)
			{
				if (meshRenderer.enabled || !ignoreHiddenMeshRenderers)
				{
					MeshFilter meshFilter = iObj.gameObject.GetComponent<MeshFilter>();
					if (meshFilter != null && meshFilter.sharedMesh != null)
					{
						Mesh mesh = meshFilter.sharedMesh;
						if (mesh != null)
						{
							localGeometricBounds = mesh.bounds;
						}
					}
				}
				else
				{
					return false;
				}
			}

			if (skinnedBounds)
			{
				// For skinned bounds the center is moved into root space without applying the
				// root's scale, and the baked extents are used without lossyScale. The regular
				// mesh branch below does both.
				Vector3 worldExtentsCenter = iObj.TransformPoint(localGeometricBounds.center);
				Vector3 boundsCenterInRootSpace = iRoot.InverseTransformPoint(worldExtentsCenter);
				oBounds.center = boundsCenterInRootSpace;

				var localScaledExtents = localGeometricBounds.extents;
				oBounds.extents = localScaledExtents;

				if (iObj != iRoot)
				{
					Vector3 transformedExtents = Vector3.zero;
					TransformExtents(localScaledExtents, iObj, out transformedExtents, iRoot);
					oBounds.extents = transformedExtents;
				}
			}
			else
			{
				// Compute the obb axis-aligned extents
				Vector3 worldExtentsCenter = iObj.TransformPoint(localGeometricBounds.center);
				Vector3 inverseTransformPointResult = iRoot.InverseTransformPoint(worldExtentsCenter);
				// Multiplying by the root's localScale after InverseTransformPoint puts the center
				// back in scaled units, matching the lossyScale-scaled extents.
				inverseTransformPointResult.Scale(iRoot.localScale);
				oBounds.center = inverseTransformPointResult;

				var localScaledExtents = localGeometricBounds.extents;
				localScaledExtents.Scale(iObj.transform.lossyScale);
				oBounds.extents = localScaledExtents;

				// When the object is the root, its extents are already in root axes. Otherwise the
				// box, oriented along the object's axes, is re-fitted to the root's axes, which
				// can enlarge it.
				if (iObj != iRoot)
				{
					Vector3 transformedExtents = Vector3.zero;
					TransformExtents(localScaledExtents, iObj, out transformedExtents, iRoot);
					oBounds.extents = transformedExtents;
				}
			}

			return true;
		}

		/// <summary>
		/// Rotates the point's offset from the pivot, then adds the pivot back; a 90° turn about Y
		/// moves (1,0,0) around origin to (0,0,−1).
		/// </summary>
		public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion rotation)
		{
			return rotation * (point - pivot) + pivot;
		}

		/// <summary>
		/// Treats bounds as a box rotated by boundsRotation about its center. Rotating the point by
		/// the inverse rotation about that center lets the axis-aligned Contains test do the rest.
		/// </summary>
		public static bool BoundsContainPoint(Vector3 point, Bounds bounds, Quaternion boundsRotation)
		{
			point = RotatePointAroundPivot(point, bounds.center, Quaternion.Inverse(boundsRotation));
			return bounds.Contains(point);
		}

		/// <summary>
		/// Builds the eight corner offsets of a box aligned to srcTransform's world axes. Those
		/// axes are unit vectors, so srcExtents must already include scale. Each corner is
		/// expressed in dstTransform's axes, or world axes when dstTransform is null, and the
		/// result is half the min-max span. Example: extents (1,0,0) on a transform turned 45°
		/// about Y, null destination: corners ±(0.707,0,−0.707), giving extents (0.707,0,0.707).
		/// </summary>
		public static void TransformExtents(Vector3 srcExtents, Transform srcTransform, out Vector3 dstExtents, Transform dstTransform = null)
		{
			var right = srcTransform.right;
			var up = srcTransform.up;
			var forward = srcTransform.forward;

			var srcScaledCorners = new[]{
				srcExtents.x * right + srcExtents.y * up + srcExtents.z * forward,
				srcExtents.x * right + srcExtents.y * up - srcExtents.z * forward,
				srcExtents.x * right - srcExtents.y * up + srcExtents.z * forward,
				srcExtents.x * right - srcExtents.y * up - srcExtents.z * forward,
				-srcExtents.x * right + srcExtents.y * up + srcExtents.z * forward,
				-srcExtents.x * right + srcExtents.y * up - srcExtents.z * forward,
				-srcExtents.x * right - srcExtents.y * up + srcExtents.z * forward,
				-srcExtents.x * right - srcExtents.y * up - srcExtents.z * forward
			};

			Vector3 minTest = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
			Vector3 maxTest = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);

			for (int i = 0; i < 8; ++i)
			{
				Vector3 transformedDir = srcScaledCorners[i];
				if (dstTransform != null)
				{
					transformedDir = dstTransform.InverseTransformDirection(srcScaledCorners[i]);
				}

				minTest = Vector3.Min(minTest, transformedDir);
				maxTest = Vector3.Max(maxTest, transformedDir);
			}

			dstExtents = 0.5f * (maxTest - minTest);
		}

		/// <summary>
		/// List.Sort is not stable, so nodes with equal extent on the axis may change order. A
		/// multiplier of −1 flips each comparison to sort descending.
		/// </summary>
		public static void SortBySize(ref List<Node> nodes, int axis, bool ascending = true)
		{
			int multiplier = ascending ? 1 : -1;
			nodes.Sort((n1, n2) =>
			{
				return multiplier * n1.GetExtents()[axis].CompareTo(n2.GetExtents()[axis]);
			}
			);
		}

		/// <summary>
		/// OrderBy keeps the order of equal elements. The ref parameter receives a new list, so
		/// other references to the old list still see the old order.
		/// </summary>
		public static void StableSortBySize(ref List<Node> nodes, int axis, bool ascending = true)
		{
			if (ascending)
			{
				nodes = nodes.OrderBy(node => { return node.GetExtents()[axis]; }).ToList<Node>();
			}
			else
			{
				nodes = nodes.OrderByDescending(node => { return node.GetExtents()[axis]; }).ToList<Node>();
			}
		}

		/// <summary>
		/// Joins vectors as "x,y,z" separated by ';', e.g. "1,2,3;4,5,6". An empty list gives an
		/// empty string.
		/// </summary>
		public static string ListToString(List<Vector3> list)
		{
			StringBuilder sb = new StringBuilder();
			int n = list.Count;
			for (int i = 0; i < n; ++i)
			{
				Vector3 v = list[i];
				sb.Append(v.x + "," + v.y + "," + v.z);
				if (i < (n - 1))
				{
					sb.Append(";");
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Takes the first cookie containing cookieKey anywhere, so a key "id" also matches
		/// "sid=…". It skips the key plus one character (the '=') and cuts at the next ';':
		/// "session=abc; Path=/" with key "session" gives "abc". cookieValue is left unchanged when
		/// no cookie matches, and Substring throws when the key ends the string.
		/// </summary>
		public static void ExtractCookie(List<string> cookies, string cookieKey, ref string cookieValue)
		{
			for (int i = 0; i < cookies.Count; ++i)
			{
				string cookie = cookies[i];
				int idx = cookie.IndexOf(cookieKey);
				if (idx >= 0)
				{
					cookieValue = cookie.Substring(idx + cookieKey.Length + 1);
					int endIdx = cookieValue.IndexOf(';');
					if (endIdx >= 0)
					{
						cookieValue = cookieValue.Substring(0, endIdx);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Unlike the Vector3 overload, this returns null rather than an empty string for a null or
		/// empty list; [1,2,3] gives "1;2;3".
		/// </summary>
		public static string ListToString(List<int> list)
		{
			if (list == null || list.Count == 0)
			{
				return null;
			}

			StringBuilder sb = new StringBuilder();
			int n = list.Count;
			for (int i = 0; i < n; ++i)
			{
				sb.Append(list[i]);
				if (i < (n - 1))
				{
					sb.Append(";");
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Entries that fail int.TryParse, including empty ones from "1;;2", are logged and
		/// skipped, so "1;x;3" yields [1,3]. Null or empty input returns null rather than an empty
		/// list.
		/// </summary>
		public static List<int> ParseIntegerList(string sList, char separator = ';')
		{
			if (!string.IsNullOrEmpty(sList))
			{
				string[] listValues = sList.Split(separator);
				if (listValues != null && listValues.Length > 0)
				{
					List<int> results = new List<int>();
					for (int i = 0; i < listValues.Length; ++i)
					{
						int v = 0;
						if (int.TryParse(listValues[i], out v))
						{
							results.Add(v);
						}
						else
						{
							Logger.LogError("Unable to parse integer from string : " + listValues[i] + "\n");
						}
					}
					return results;
				}
			}

			return null;
		}

		/// <summary>
		/// Expects "r,g,b[,a]" with components on a 0–255 scale, parsed with the invariant culture.
		/// Missing green or blue stays 0, alpha defaults to 255, and parts beyond the fourth are
		/// ignored. Everything is divided by 255, so "255,128" gives (1, 0.502, 0, 1). A
		/// non-numeric component makes float.Parse throw.
		/// </summary>
		public static Color ParseColor(string iString)
		{
			string[] args = iString.Split(',');

			Color newColor = new Color(0.0f, 0.0f, 0.0f, 255.0f);
			newColor.r = float.Parse(args[0], NumberStyles.Number | NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture);

			if (args.Length >= 2)
			{
				newColor.g = float.Parse(args[1], NumberStyles.Number | NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture);

				if (args.Length >= 3)
				{
					newColor.b = float.Parse(args[2], NumberStyles.Number | NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture);

					if (args.Length > 3)
					{
						newColor.a = float.Parse(args[3], NumberStyles.Number | NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture);
					}
				}
			}

			newColor /= 255.0f;

			return newColor;
		}

		/// <summary>
		/// Floors each channel × 255, so 0.5 becomes "127"; (1,0.5,0,1) gives "255,127,0,255".
		/// </summary>
		public static string ColorToString(Color color)
		{
			string r = Mathf.Floor(color.r * 255.0f).ToString();
			string g = Mathf.Floor(color.g * 255.0f).ToString();
			string b = Mathf.Floor(color.b * 255.0f).ToString();
			string a = Mathf.Floor(color.a * 255.0f).ToString();

			return r + "," + g + "," + b + "," + a;
		}

		/// <summary>
		/// Peels bytes off from the top: alpha is the highest byte, then red, then green, and blue
		/// is the remainder. Example: 0x80FF0000 gives a = 128/255, r = 1, g = 0, b = 0.
		/// </summary>
		public static Color ParseARGBColorInteger(uint iColor)
		{
			Color color = Color.white;

			uint tmp = (uint)(iColor / Math.Pow(256, 3));
			iColor -= (uint)(tmp * (uint)Math.Pow(256, 3));
			color.a = (float)tmp / 0xff;

			tmp = (uint)(iColor / Math.Pow(256, 2));
			iColor -= (uint)(tmp * (uint)Math.Pow(256, 2));
			color.r = (float)tmp / 0xff;

			tmp = (uint)(iColor / 256);
			iColor -= (uint)(tmp * 256);
			color.g = (float)tmp / 0xff;

			color.b = (float)iColor / 0xff;

			return color;
		}

		[Obsolete("This method is obsolete. Use GraphicUtils.ParseColorStringToColor() instead.")]
		public static Color ParseColorStringToColor(string sColor)
		{
			if (String.IsNullOrEmpty(sColor))
			{
				Logger.LogError("Could not parse a null/empty color string. Returning white color.");
				return Color.white;
			}

			uint colorInteger = 0;
			if (uint.TryParse(sColor, out colorInteger))
			{
				return MiscUtils.ParseARGBColorInteger(colorInteger);
			}

			Color color = Color.white;
			if (ColorUtility.TryParseHtmlString(sColor, out color))
			{
				return color;
			}

			Logger.LogError("Could not parse the color string. Returning white color.");
			return Color.white;
		}

		/// <summary>
		/// Packs as 0xAARRGGBB. The sum is computed as int, so an alpha of 128 or more wraps
		/// negative, and in the default unchecked context the uint cast restores the intended bits.
		/// Channels outside [0,1] spill into neighbouring bytes.
		/// </summary>
		public static uint ARGBColorToInteger(Color color)
		{
			uint result = (uint)(
				Mathf.FloorToInt(color.b * 255) +
				Mathf.FloorToInt(color.g * 255) * 256 +
				Mathf.FloorToInt(color.r * 255) * 256 * 256 +
				Mathf.FloorToInt(color.a * 255) * 256 * 256 * 256);

			return result;
		}

		/// <summary>
		/// Packs as 0xRRGGBBAA, with alpha in the lowest byte. A red of 128 or more wraps the int
		/// sum the same way as in ARGBColorToInteger.
		/// </summary>
		public static uint RGBAColorToInteger(Color color)
		{
			uint result = (uint)(
				Mathf.FloorToInt(color.a * 255) +
				Mathf.FloorToInt(color.b * 255) * 256 +
				Mathf.FloorToInt(color.g * 255) * 256 * 256 +
				Mathf.FloorToInt(color.r * 255) * 256 * 256 * 256);

			return result;
		}

		/// <summary>
		/// Packs as 0x00RRGGBB; the maximum, 0xFFFFFF, fits in an int without wrapping.
		/// </summary>
		public static uint RGBColorToInteger(Color color)
		{
			uint result = (uint)(
				Mathf.FloorToInt(color.b * 255) +
				Mathf.FloorToInt(color.g * 255) * 256 +
				Mathf.FloorToInt(color.r * 255) * 256 * 256);

			return result;
		}

		/// <summary>
		/// Any high byte is decoded as alpha by ParseARGBColorInteger and then overwritten, so
		/// 0xFF0000 and 0x12FF0000 both give opaque red.
		/// </summary>
		public static Color ParseRGBColorInteger(uint iColor)
		{
			Color color = ParseARGBColorInteger(iColor);
			color.a = 1.0f;
			return color;
		}

		/// <summary>
		/// Absolute values of a random unit vector give non-negative channels of length 1, so none
		/// exceeds 1. Blending toward white by offset/(1+offset) lightens it: offset 0 keeps the
		/// raw channels, and offset 1 maps a 0 channel to 0.5.
		/// </summary>
		public static Color RandColor(float offset)
		{
			Vector3 randomRGB = UnityEngine.Random.onUnitSphere;

			randomRGB = new Vector3(Mathf.Abs(randomRGB.x), Mathf.Abs(randomRGB.y), Mathf.Abs(randomRGB.z));
			randomRGB = (randomRGB + offset * Vector3.one) / (1 + offset);

			return new Color(randomRGB.x, randomRGB.y, randomRGB.z, 1);
		}

		/// <summary>
		/// Each '/' segment is "name[,attr=value...]" and matches only direct children of the
		/// current node. At each level the first child whose name and every attribute filter match
		/// is chosen; a filter without exactly one '=' rejects the child. Any level with no match
		/// returns null, e.g. "scene/item,id=3/mesh".
		/// </summary>
		public static XmlNode GetXmlNode(XmlNode iNode, string iQuery)
		{
			XmlNode node = iNode;

			string[] nodes = iQuery.Split('/');

			bool found = false;
			string attribute = "";
			for (int i = 0; i < nodes.Length; i++)
			{
				string[] criterias = nodes[i].Split(',');
				found = false;
				foreach (XmlNode child in node.ChildNodes)
				{
					if (child.Name == criterias[0])
					{
						found = true;

						for (int j = 1; j < criterias.Length; j++)
						{
							string[] keyval = criterias[j].Split('=');
							if (keyval.Length != 2 || (!XmlUtils.HasAttribute(child, keyval[0], out attribute) || keyval[1] != attribute))
							{
								found = false;
							}
							if (!found) break;
						}
						if (found)
						{
							node = child;
							break;
						}
					}
				}
				if (!found) return null;
			}
			if (found) return node;
			else return null;
		}

		/// <summary>
		/// Seconds since 1970-01-01 UTC, floored to a whole number but returned as a double.
		/// </summary>
		public static double CurrentTimeToUnixTimestamp()
		{
			// Math.Floor to make sure we do not insert a decimal-based prec.
			var diffTime = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds;
			var unixTimestamp = Math.Floor(diffTime);
			return unixTimestamp;
		}

		/// <summary>
		/// DateTime subtraction ignores Kind, so a local-time date is measured as if it were UTC.
		/// Floor rounds dates before 1970 downward: −0.5 s gives −1.
		/// </summary>
		public static double DateTimeToTimestamp(DateTime date)
		{
			// Math.Floor to make sure we do not insert a decimal-based prec.
			var diffTime = (date - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds;
			var unixTimestamp = Math.Floor(diffTime);
			return unixTimestamp;
		}

		/// <summary>
		/// Two lowercase hex digits per byte, so {0x0A, 0xFF} gives "0aff".
		/// </summary>
		public static String ByteToHexString(byte[] byteArray)
		{
			StringBuilder hex = new StringBuilder(byteArray.Length * 2);
			foreach (byte b in byteArray)
			{
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}


		// Hash the string with MD5, and return the hash string
		public static string GetStringMD5Hash(string s)
		{
			var md5 = new MD5CryptoServiceProvider();
			var hashBytes = Encoding.UTF8.GetBytes(s);
			hashBytes = md5.ComputeHash(hashBytes);
			return ByteToHexString(hashBytes);
		}


		public static string TicksToSeconds(long ticks)
		{
			// A tick is 100 ns, so integer division by 10,000 gives whole milliseconds and drops
			// the rest before dividing by 1000. Example: 15,678,900 ticks → 1567 ms → "1.567".
			float seconds = ticks / 10000L / 1000f;
			return seconds.ToString();
		}

		public static bool IsBoxModel(Mesh mesh)
		{
			// True when the mesh name, lower-cased, is "box" or starts with "box" followed by a
			// space or underscore: "Box_01" matches, "boxes" does not.
			return StartsWithWord(mesh.name, "box");
		}

		/**
		 * Checks if the string 's' starts with the given word
		 */
		public static bool StartsWithWord(string s, string word)
		{
			string sLower = s.ToLower().Trim();

			if (String.IsNullOrEmpty(sLower))
			{
				return false;
			}

			if (sLower.Equals(word))
			{
				return true;
			}

			string[] words = sLower.Split(new char[] { ' ', '_' });
			if (words != null && words[0].Equals(word))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns 0, 1 or 2 for x, y or z. Ties go to the later axis: (1,1,0) gives 1 and (2,0,2)
		/// gives 2.
		/// </summary>
		public static int MaxExtentIndex(Vector3 v)
		{
			if (v.x > v.y)
			{
				if (v.x > v.z)
				{
					return 0;
				}
				else
				{
					return 2;
				}
			}
			else
			{
				if (v.y > v.z)
				{
					return 1;
				}
				else
				{
					return 2;
				}
			}
		}

		/**
		 * Finds a transform in the hierarchy rooted in 'rootTransform' with the given name
		 * @param	rootTransform the root of the hierarchy
		 * @param	name the name of the transform we want to find
		 * @return	the transform, null if it was not found
		 */
		public static Transform FindByName(Transform rootTransform, string name)
		{
			if (rootTransform.name.Equals(name))
			{
				return rootTransform;
			}
			for (int i = 0; i < rootTransform.childCount; ++i)
			{
				Transform v = FindByName(rootTransform.GetChild(i), name);
				if (v != null)
				{
					return v;
				}
			}

			return null;
		}

		/// <summary>
		/// True if any component is NaN; infinities are not NaN and return false.
		/// </summary>
		public static bool IsNaN(Vector3 v)
		{
			return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
		}

		/// <summary>
		/// Without duplicates, each item is checked against the growing list using default
		/// equality. Repeats inside listToAdd are therefore dropped too, and items already in list
		/// are kept. This costs one Contains scan per item added.
		/// </summary>
		public static void AddRangeToList<T>(ref List<T> list, List<T> listToAdd, bool allowDuplicates)
		{
			if (allowDuplicates)
			{
				list.AddRange(listToAdd);
			}
			else
			{
				foreach (var it in listToAdd)
				{
					if (!list.Contains(it))
					{
						list.Add(it);
					}
				}
			}
		}
	}
}
