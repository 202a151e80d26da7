using UnityEngine;

/// <summary>
/// Object creating replacement textures, to avoid using whitetextures, blacktexture, etc.
/// </summary>
public class UniformTextureCreator
{
	/// <summary>
	/// Detect the texture format to use for createUniformTexture based on the texture format of the origin texture.
	/// For a RGB24 or DXT1 texture, we will return a RGB24 format.
	/// In all other cases, we will return an ARGB32 format.
	/// </summary>
	/// <param name="originFormat">The format of the texture to replace by an uniform texture.</param>
	/// <returns>A TextureFormat.</returns>
	public TextureFormat DetectFormat(TextureFormat originFormat)
	{
		// RGB24 and DXT1 are treated as having no alpha, so their replacement drops alpha. Every
		// other format gets ARGB32.
		if(originFormat == TextureFormat.RGB24 || originFormat == TextureFormat.DXT1)
			return TextureFormat.RGB24; // Formats without alpha
		else
			return TextureFormat.ARGB32; // All other formats

	}
	
	/// <summary>
	/// Create a uniform texture of the requested size with the specified color.
	/// </summary>
	/// <param name="format">The format of the replacement texture</param>
	/// <param name="color32">The color filling the texture</param>
	/// <param name="linear">Is the texture in linear colorspace</param>
	/// <param name="w">The width of the texture</param>
	/// <param name="h">The height of the texture</param>
	/// <returns>An uniform texture replacement</returns>
	public Texture2D CreateUniformTexture(TextureFormat format, Color32 color32, bool linear, int w = 2, int h = 2)
	{
		var retTexture = new Texture2D(w, h, format, false, linear);
		// Holds one colour per pixel, e.g. the default 2x2 gives 4 entries.
		var colors32 = new Color32[w * h];
		for (var i = 0; i < w * h; ++i)
			colors32[i] = color32;
		retTexture.SetPixels32(colors32);
		// Uploads the pixels to the GPU. Without it, rendering would not show the filled colour.
		retTexture.Apply();
		return retTexture;
	}
}
