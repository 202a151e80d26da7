/*
 * Replaces a solid-color texture that is at least 16 pixels on one side with a 2x2 texture of that
 * color. The detector does the check and the creator builds the new texture.
 */
using UnityEngine;


public class UniformTextureProcessor
{
    UniformTextureDetector _detector;
    UniformTextureCreator _creator;

    public UniformTextureProcessor(ComputeShader computeShader)
    {
        _creator = new UniformTextureCreator();
        _detector = new UniformTextureDetector(computeShader);
    }

    public bool TryGetResizedUniform(Texture2D tex, ref Texture2D resizedUniformTexture, bool isLinear)
    {
        if(tex == null)
        {
            return false;
        }

        // Textures under the limit on both sides are left alone: 8x8 returns false, while 16x8
        // goes on to the check.
        if(!TextureNeedsResizing(tex))
        {
            return false;
        }

        Color colorToCheck;

        if(_detector.CheckUniform(tex, out colorToCheck))
        {
            TextureFormat format = _creator.DetectFormat(tex.format);

            // The detector's color is linear, so gamma is applied only when the target texture is
            // not linear.
            Color32 colorToUse = GraphicUtils.ConvertTo32Bits(isLinear ? colorToCheck : colorToCheck.gamma);

            //2x2 textures should be efficient as well, not using min requirements.
            resizedUniformTexture = _creator.CreateUniformTexture(format, colorToUse, isLinear, 2, 2);
            resizedUniformTexture.name = tex.name + "_Uniform";

            return true;
        }

        return false;
    }

    public bool TextureNeedsResizing(Texture2D tex, int sizeLimit = 16)
    {
        if (tex.width < sizeLimit && tex.height < sizeLimit)
        {
            return false;
        }

        return true;
    }
}
