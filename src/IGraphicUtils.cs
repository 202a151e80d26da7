using UnityEngine;

/// <summary>
/// The default target width and height of -1 are not valid texture sizes. A call that leaves them
/// out is the unresized case, where the result matches the source dimensions.
/// </summary>
public interface IGraphicUtils
{
	/// <summary>
	/// Blit the texture to a new texture (and a new format).
	/// The new texture will be the same size as the original one.
	/// </summary>
	/// <param name="src">The source texture to blit.</param>
	/// <param name="targetFormat">The target format of the target texture.</param>
	/// <param name="blitToLinear">If we want to blit the provided texture in linear color space (usefull for normal maps).</param>
	/// <param name="targetW">Custom target width if we want to resize the texture.</param>
	/// <param name="targetH">Custom target height if we want to resize the texture.</param>
	/// <param name="renderFormat">The render target format.</param>
	/// <returns>The blit result.</returns>
	Texture2D BlitToTexture2D(Texture2D src, TextureFormat targetFormat, bool blitToLinear = true, int targetW = -1, int targetH = -1, RenderTextureFormat renderFormat = RenderTextureFormat.Default);
}
