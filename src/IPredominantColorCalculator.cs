/*
 * Contract for finding a texture's dominant color by clustering.
 */
using UnityEngine;
public interface IPredominantColorCalculator
{
    Color GetPredominantColor(Texture2D texture, int clusterNumber = 3, int iteration = 1);
}
