/*
 * Counts references to a Texture2D and keeps its mean colour and contour points with it. On the
 * last release the texture is destroyed only when destroyable is true; otherwise it stays alive.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Resources
{
    public class Texture2DResource : ReferencedResource
    {
        public Texture2D texture;
        public Color meanColor;
        public bool destroyable;
        public List<Vector2> contour;

        public Texture2DResource(Texture2D texture,Color meanColor,bool destroyable,List<Vector2> contour) 
        {
            this.texture = texture;
            this.meanColor = meanColor;
            this.destroyable = destroyable;
            this.contour = contour;
        }

        protected override void Destroy()
        {
            // With no System import, Object resolves to UnityEngine.Object, whose Destroy frees
            // the engine texture.
            if (destroyable && texture != null)
                Object.Destroy(texture);
        }
    }
}
