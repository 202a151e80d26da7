/*
 * Reads a crop rectangle's center and size into private floats and exposes them divided by 1000;
 * for example centerX 500 and width 200 give Center.x 0.5 and Size.x 0.2.
 */
using Newtonsoft.Json;
using UnityEngine;

public class CropArea
{
    [JsonProperty(PropertyName = "centerX")]
    private float _centerX;
    [JsonProperty(PropertyName = "centerY")]
    private float _centerY;
    [JsonProperty(PropertyName = "width")]
    private float _width;
    [JsonProperty(PropertyName = "height")]
    private float _height;

    public Vector2 Center 
    { 
        get 
        {
            return new Vector2(_centerX, _centerY) / 1000f;
        } 
    }

    public Vector2 Size 
    { 
        get 
        {
            return new Vector2(_width, _height) / 1000f;
        } 
    }
}
