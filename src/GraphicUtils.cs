using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Utility functions/helpers creating/converting graphic objects
/// </summary>
public class GraphicUtils : IGraphicUtils
{
	/// <summary>
	/// Allows to convert a color in float format (0.0f-1.0f) as a 32bits color (0-255)
	/// </summary>
	/// <param name="color">Color to convert</param>
	/// <returns>Return a color32</returns>
	public static Color32 ConvertTo32Bits(Color color)
	{
		// Clamp01 keeps each product within 0..255, so Convert.ToByte cannot overflow. It rounds
		// rather than truncates, so 0.5 becomes 128.
		var rgba8 = new List<byte>();

		for (int i = 0; i < 4; ++i)
			rgba8.Add(System.Convert.ToByte(Mathf.Clamp01(color[i]) * 255f));

		return new Color32(rgba8[0], rgba8[1], rgba8[2], rgba8[3]);
	}

	/// <summary>
	/// Converts a 32bits RGBA hexadecimal number (0xRRGGBBAA) to a unity color.
	/// Will return ugly rainbow colors for non RGBA integers.
	/// </summary>
	/// <param name="iColor">Integer representing a color in the format 0xRRGGBBAA</param>
	/// <returns>Unity color</returns>
	public static Color ParseRGBAColorInteger(uint iColor)
	{
		var c = Color.white;
		// Rounding the value to uint should lead to quite accurate results
		// As long as we use values from 0-255 for each channel.
		uint buffer32 = iColor / 16777216U;
		iColor -= buffer32 * 16777216U;
		c.r = (float) buffer32 / 255.0f;
		buffer32 = iColor / 65536U;
		iColor -= buffer32 * 65536U;
		c.g = (float) buffer32 / 255.0f;
		buffer32 = iColor / 256U;
		iColor -= buffer32 * 256U;
		c.b = (float) buffer32 / 255.0f;
		c.a = (float) iColor / 255.0f;
		return c;
	}
	
	/// <summary>
	/// Converts a 32bits ARGB hexadecimal number (0xAARRGGBB) to a unity color.
	/// Will return ugly rainbow colors for non ARGB integers.
	/// </summary>
	/// <param name="iColor">Integer representing a color in the format 0xAARRGGBB</param>
	/// <returns>Unity color</returns>
	public static Color ParseARGBColorInteger(uint iColor)
	{
		var c = Color.white;
		// Rounding the value to uint should lead to quite accurate results
		// As long as we use values from 0-255 for each channel.
		uint buffer32 = iColor / 16777216U;
		iColor -= buffer32 * 16777216U;
		c.a = (float) buffer32 / 255.0f;
		buffer32 = iColor / 65536U;
		iColor -= buffer32 * 65536U;
		c.r = (float) buffer32 / 255.0f;
		buffer32 = iColor / 256U;
		iColor -= buffer32 * 256U;
		c.g = (float) buffer32 / 255.0f;
		c.b = (float) iColor / 255.0f;
		return c;
	}
	
	/// <summary>
	/// Converts a string to a unity Color.
	/// If the string is a decimal number, we will try to parse it as an ARGB hexadecimal value.
	/// If the string starts with a #, we will try to parse it as a standard hexadecimal value.
	/// Returns null if the string could not be parsed.
	/// </summary>
	/// <param name="sColor">String to convert. Can be an hexadecimal number, or a 6 xl decimal number in the format #RRGGBB or #RRGGBBAA</param>
	/// <returns>A Nullable color, containing the result of the string to Color parsing.</returns>
	public static Color? ParseColorStringToColor(string sColor)
	{
		// Directly returning if the input string is null or empty
		if (string.IsNullOrEmpty(sColor))
		{
			Logger.LogError("Could not parse a null/empty color string. Returning null.");
			return null;
		}

		// Testing if the string is a decimal number
		if (uint.TryParse(sColor, out uint result))
		{
			// A decimal string is read as 0xAARRGGBB, not RRGGBBAA. A string starting with #
			// always fails uint.TryParse and falls through to the HTML parser.
			return ParseARGBColorInteger(result);
		}

		// Testing if the string is in the hexadecimal format #RRGGBB or #RRGGBBAA
		if (ColorUtility.TryParseHtmlString(sColor, out Color c))
		{
			return c;
		}

		// Unconsistent string, returning null
		Logger.LogError("Could not parse the color string : " + sColor + ". Returning null.");
		return null;
	}
	
	public Texture2D BlitToTexture2D (Texture2D src, TextureFormat targetFormat, bool blitToLinear = true, int targetW = -1, int targetH = -1, RenderTextureFormat renderFormat = RenderTextureFormat.Default)
	{
		if (src == null)
			return null;

		RenderTextureReadWrite rw = blitToLinear ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.sRGB;
		
		// Blit the pixels on texture to the RenderTexture
		var tmpRT = RenderTexture.GetTemporary(targetW == -1 ? src.width : targetW, targetH == -1 ? src.height : targetH, 0, renderFormat, rw);
		// ReadPixels reads from RenderTexture.active, so the current target is saved here and
		// restored before the temporary is released.
		var current = RenderTexture.active;
		RenderTexture.active = tmpRT;
		Graphics.Blit(src, tmpRT);

		// Copy the pixels from the RenderTexture to the new Texture
		if (targetW == -1)
			targetW = src.width;
		if (targetH == -1)
			targetH = src.height;
		Texture2D myTexture2D = new Texture2D(targetW, targetH, targetFormat, false, blitToLinear);
		myTexture2D.ReadPixels(new Rect(0, 0, targetW, targetH), 0, 0);
		myTexture2D.Apply();

		// Restoring previous state
		RenderTexture.active = current;
		// Temporary render textures must be handed back, or the pool keeps them allocated.
		RenderTexture.ReleaseTemporary(tmpRT);
		return myTexture2D;
	}

	public static bool AreColorsRoughlyEqual(Color c1, Color c2, float precision = 1f/255f)
	{
		for (int i = 0; i < 4; ++i)
		{
			// All four channels, alpha included, are compared. A difference exactly equal to
			// precision still counts as equal.
			if(Mathf.Abs(c1[i] - c2[i]) > precision)
				return false;
		}

		return true;
	}

	public static int GetNbMipMapsForSmallestDimension(int width, int height)
	{
		// 256x64 gives min(9, 7) = 7 levels. Sizes that are not a power of two are floored, so 100
		// gives 7.
		return Mathf.FloorToInt(Mathf.Min(Mathf.Log(width, 2) + 1, Mathf.Log(height, 2) + 1));
	}

	public static Vector2Int GetSizeFromLOD(Texture2D tex, int lod, int minTextureSize = 128)
	{
		if (minTextureSize < 1)
			minTextureSize = 1;
		
		var size = new Vector2Int(tex.width, tex.height);
		int i = 0;
		// Halving stops after lod steps, or once either side is no longer above minTextureSize.
		// 1024x512 with lod 3 and a minimum of 128 stops at 256x128. Odd sizes round down.
		while (i < lod && size.x > minTextureSize && size.y > minTextureSize)
		{
			++i;
			size.x /= 2;
			size.y /= 2;
		}

		return size;
	}

	public static Texture2D BinaryAlpha(Texture2D tex)
	{
		RenderTexture result = ApplyFilter(tex, Shader.Find("TextureUtils/BinaryAlpha"));
		Texture2D texture2d = new Texture2D(result.width, result.height, TextureFormat.ARGB32, false);
		// ReadPixels reads from the active render texture. The previous one is restored
		// afterwards.
		var previous = RenderTexture.active;
		RenderTexture.active = result;
		texture2d.ReadPixels(new Rect(0, 0, result.width, result.height), 0, 0);
		texture2d.Apply();
		RenderTexture.active = previous;
		// The filtered RenderTexture belongs to this method once ApplyFilter returns.
		Object.DestroyImmediate(result);
		return texture2d;
	}
	
	public static Texture2D Dilate(Texture2D tex, int count = 1)
	{
		RenderTexture result = ApplyFilter(tex, Shader.Find("TextureUtils/Dilate"), count);
		Texture2D texture2d = new Texture2D(result.width, result.height, TextureFormat.ARGB32, false);
		// Need to force the active render texture else pixels are not applied.
		var previous = RenderTexture.active;
		RenderTexture.active = result;
		texture2d.ReadPixels(new Rect(0, 0, result.width, result.height), 0, 0);
		texture2d.Apply();
		RenderTexture.active = previous;
		Object.DestroyImmediate(result);
		return texture2d;
	}
	
	static RenderTexture ApplyFilter(Texture2D tex, Shader filter, int count = 1)
	{
		Material material = new Material(filter);
		
		RenderTexture renderTexture = new RenderTexture (tex.width, tex.height, 0);
		RenderTexture renderTexture2 = new RenderTexture (tex.width, tex.height, 0);
		renderTexture.wrapMode = TextureWrapMode.Clamp;
		renderTexture2.wrapMode = TextureWrapMode.Clamp;
		tex.wrapMode = TextureWrapMode.Clamp;
		renderTexture.filterMode = FilterMode.Point;
		renderTexture2.filterMode = FilterMode.Point;
		
		RenderTexture current = renderTexture;
		Graphics.Blit(tex, current, material);
		
		for (var i = 1; i < count; i++)
		{
			// Ping-pong between the two targets: each pass reads the previous result and writes
			// into the other one, so after the loop current holds the final pass. A count of 1 or
			// less gives exactly one pass.
			current = current == renderTexture ? renderTexture2 : renderTexture;
			Graphics.Blit(current == renderTexture ? renderTexture2 : renderTexture, current, material);
		}
		// Only the target not holding the result is destroyed. The caller owns the returned
		// RenderTexture and must destroy it.
		Object.DestroyImmediate(current == renderTexture ? renderTexture2 : renderTexture);
		Object.DestroyImmediate(material);
		return current;
	}

	public static void Crop(Texture2D tex)
	{
		Color[] texPixels = tex.GetPixels();
		
		int min_X = tex.width - 1;
		int max_X = 0;
		int min_Y = tex.height - 1;
		int max_Y = 0;
		
		for (int i = 0; i < tex.height; i++)
		{
			for (int j = 0; j < tex.width; j++)
			{
				// Bounding box of pixels with positive alpha, row by row as GetPixels orders them.
				if (texPixels[j + i * tex.width].a > 0)
				{
					min_X = Mathf.Min(min_X, j);
					max_X = Mathf.Max(max_X, j);
					min_Y = Mathf.Min(min_Y, i);
					max_Y = Mathf.Max(max_Y, i);
				}
			}
		}

		int newWidth = max_X - min_X + 1;
		int newHeight = max_Y - min_Y + 1;

		
		// When no pixel has alpha, max stays below min and the size is not positive, so the
		// texture is left unchanged. It is also unchanged when the box already covers the whole
		// texture.
		if (newWidth > 0 && newHeight > 0 && (newWidth < tex.width || newHeight < tex.height))
		{
			Color[] newTexPixels = new Color[newWidth * newHeight];
			
			for (int y = 0; y < newHeight; y++)
			{
				for (int x = 0; x < newWidth; x++)
				{
					newTexPixels[x + y * newWidth] = texPixels[x + min_X + (y + min_Y) * tex.width];
				}
			}

			// The cropped texture is always ARGB32 with no mipmaps, whatever the input format was.
			tex.Resize(newWidth, newHeight, TextureFormat.ARGB32, false);
			tex.SetPixels(newTexPixels);
			tex.Apply();
		}

	}

	public static Texture2D FlipOnVerticalAxis(Texture2D original)
	{
		Texture2D flipped = new Texture2D(original.width, original.height);

		for(int i = 0; i < flipped.width; i++) {
			for(int j = 0; j < flipped.height; j++) {
				// Mirrors left-right: column i goes to width - 1 - i, and rows are kept.
				flipped.SetPixel(flipped.width - i - 1, j, original.GetPixel(i,j));
			}
		}

		flipped.Apply();

		return flipped;
	}
	
	public static void DrawLineOnTexture(Texture2D texture, int x1, int y1, int x2, int y2, Color color, bool bApply = true)
	{
		float x = x1, y = y1;
		float dx = x2 - x1, dy = y2 - y1, d;

		// Stepping along the longer axis moves at most one pixel per step on either axis. The loop
		// draws iD + 1 points, both ends included.
		if (Mathf.Abs(dx) > Mathf.Abs(dy))
			d = Mathf.Abs(dx);
		else
			d = Mathf.Abs(dy);

		var iD = (int)d;
		var fDx = dx / d;
		var fDy = dy / d;

		for (var i = 0; i <= iD; ++i)
		{
			texture.SetPixel((int)x, (int)y, color);
			x += fDx;
			y += fDy;
		}
		
		// Passing false lets callers draw several lines before a single GPU upload.
		if(bApply)
			texture.Apply();
	}
	
	/// <summary>
	/// Load a computeShader kernel and retrieve the ThreadGroups size.
	/// Raises a NullReferenceException if the kernel has not been found in the ComputeShader. 
	/// </summary>
	/// <param name="computeShader">The compute shader containing the kernel.</param>
	/// <param name="name">The kernel name (for instance "CSMain").</param>
	/// <param name="kernelHandle">Out parameter returning the actual kernel corresponding to the provided name.</param>
	/// <param name="threadGroups">Out parameter returning the thread groups of that kernel.</param>
	/// <exception cref="System.NullReferenceException">Raised when no kernel  is found for the provided name.</exception>
	/// <exception cref="System.InvalidProgramException">Raised when a kernel is found for the name but the compute shader cannot be compiled for this kernel.</exception>
	public static void InitComputeShaderKernel(ComputeShader computeShader, string name, out int kernelHandle, out Vector3Int threadGroups)
	{
		kernelHandle = -1;
		threadGroups = Vector3Int.zero;
		
		// Any failure is rethrown as a distinct exception type, so callers can tell a missing
		// kernel from a kernel that cannot compile.
		try
		{
			kernelHandle = computeShader.FindKernel(name);
		}
		catch(System.Exception)
		{
			throw new System.NullReferenceException("Cannot find " + name + " kernel in shader " + computeShader.name);
		}

		try
		{
			computeShader.GetKernelThreadGroupSizes(kernelHandle, out uint x, out uint y, out uint z);
			threadGroups.x = (int)x;
			threadGroups.y = (int)y;
			threadGroups.z = (int)z;
		}
		catch(System.Exception)
		{
			throw new System.InvalidProgramException("Cannot compile " + name + " kernel in shader " + computeShader.name);
		}
	}
	
	/// <summary>
	/// Returns the number of dispatch needed for a compute shader kernel.
	/// For exemple you can run a 64 * 64 compute shader on a 65x65 image by calling 
	/// myComputeSh.Dispatch(id, GetComputeShaderDispatchCount(65, 64), 1);
	/// </summary>
	/// <param name="pixelCount">The dimension of the targeted texture (x, y or z)</param>
	/// <param name="groupThreadSize">The corresponding value of the kenerl thread group size</param>
	/// <returns>The number of call keeding for the kernel.</returns>
	public static int GetComputeShaderDispatchCount(int pixelCount, int groupThreadSize)
	{
		// Ceiling division: 65 pixels with 64-thread groups gives 1 + 1 = 2 groups. A
		// groupThreadSize of 0 throws DivideByZeroException.
		return (pixelCount / groupThreadSize) + (pixelCount % groupThreadSize > 0 ? 1 : 0);
	}
}
