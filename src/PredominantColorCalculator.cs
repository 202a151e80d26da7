/*
 * Finds the dominant color of a texture by k-means clustering on the GPU. If compute shaders, the
 * shader asset or its kernels are unavailable, it falls back to a CPU average. The texture is
 * copied into a writable render texture, and InitMeans seeds the means buffer. Each iteration then
 * dispatches UpdateClusters, reads per-cluster counts and channel sums back, recomputes the means
 * and uploads them for the next pass. The result is the mean of the most populated cluster in the
 * final pass.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
public class PredominantColorCalculator : IPredominantColorCalculator
{
    /// <summary>
    /// Cached after the first successful load; a failed load leaves it null, so the next access
    /// tries again.
    /// </summary>
    private ComputeShader _predominantColorComputeShader;

    private readonly ISystemInfo _systemInfo;

    private ComputeShader PredominantColorComputeShader
    {
        get
        {
            if (_predominantColorComputeShader == null)
            {
                _predominantColorComputeShader = Resources.Load<ComputeShader>("PredominantColor");
            }

            if (_predominantColorComputeShader == null)
            {
                Logger.LogError("Predominant color compute shader not found");
            }

            return _predominantColorComputeShader;
        }
    }

    private PredominantColorCalculator(ISystemInfo systemInfo)
    {
        _systemInfo = systemInfo;
    }

    /// <summary>
    /// Builds a new array of the given length with every slot set to value, used here to zero data
    /// before upload.
    /// </summary>
    private T[] GetArrayOfValue<T>(int lenght, T value)
    {
        var array = new T[lenght];
        for(int i = 0; i < array.Length; ++i)
        {
            array[i] = value;
        }
        return array;
    }

    public Color GetPredominantColor(Texture2D texture, int clusterNumber = 3, int iteration = 1)
    {
        //Check support
        if (!_systemInfo.SupportsComputeShader)
        {
            Logger.LogError("Compute shaders not supported on this system! \n Return the average color instead.");
            return GetAverageColor(texture);
        }

        var shader = PredominantColorComputeShader;
        if (shader == null)
        {
            Logger.LogError("Compute shaders is null, return the average color instead.");
            return GetAverageColor(texture);
        }

        int kernelInitMeans;
        int kernelUpdateClusters;
        Vector3Int initMeansThreadGroupsVector;
        Vector3Int updateClustersThreadGroupsVector;

        try
        {
            GraphicUtils.InitComputeShaderKernel(shader, "InitMeans", out kernelInitMeans, out initMeansThreadGroupsVector);
            GraphicUtils.InitComputeShaderKernel(shader, "UpdateClusters", out kernelUpdateClusters, out updateClustersThreadGroupsVector);
        }
        catch (Exception)
        {
            Logger.LogError(shader.name + ": Cannot find kernel! Get the average color instead.");
            return GetAverageColor(texture);
        }


        // Each cluster mean is four floats (RGBA), hence 16 bytes per element, starting from
        // zeros.
        ComputeBuffer bufferMeans = new ComputeBuffer(clusterNumber, 16);
        float[] means = GetArrayOfValue<float>(clusterNumber * 4, 0f);
        bufferMeans.SetData(means);

        // Copies the source into a random-write ARGB32 render texture so both kernels can bind it
        // as Texture.
        RenderTexture processedTexture = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
        processedTexture.enableRandomWrite = true;
        Graphics.Blit(texture, processedTexture);


        shader.SetBuffer(kernelInitMeans, "bufferMeans", bufferMeans);
        shader.SetInt("clusterNumber", clusterNumber);
        // Integer division: a 256-pixel-high texture with 3 clusters gives an interval of 85.
        shader.SetInt("interval", texture.height / clusterNumber);
        shader.SetTexture(kernelInitMeans, "Texture", processedTexture);


        // Group counts come from the texture size and each kernel's thread group size, while Z is
        // taken as the kernel reports it.
        int initMeansGroupsX = GraphicUtils.GetComputeShaderDispatchCount(texture.width, initMeansThreadGroupsVector.x);
        int initMeansGroupsY = GraphicUtils.GetComputeShaderDispatchCount(texture.height, initMeansThreadGroupsVector.y);
        int initMeansGroupsZ = initMeansThreadGroupsVector.z;

        shader.Dispatch(kernelInitMeans, initMeansGroupsX, initMeansGroupsY, initMeansGroupsZ);


        int updateClustersGroupsX = GraphicUtils.GetComputeShaderDispatchCount(texture.width, updateClustersThreadGroupsVector.x);
        int updateClustersGroupsY = GraphicUtils.GetComputeShaderDispatchCount(texture.height, updateClustersThreadGroupsVector.y);
        int updateClustersGroupsZ = updateClustersThreadGroupsVector.z;

        // Per cluster: one 4-byte uint pixel count and four uint channel sums.
        ComputeBuffer bufferClustersCount = new ComputeBuffer(clusterNumber, 4);
        ComputeBuffer bufferClustersSum = new ComputeBuffer(clusterNumber, 16);
        Color resultColor = Color.black;

        // With iteration set to 0 no update pass runs and black is returned.
        for (int i = 0; i < iteration; ++i)
        {
            //Reset count and sum
            uint[] counts = GetArrayOfValue<uint>(clusterNumber, 0);
            // Zeroed before every dispatch so values from the previous pass are not carried over.
            bufferClustersCount.SetData(counts);
            uint[] sums = GetArrayOfValue<uint>(clusterNumber * 4, 0);
            bufferClustersSum.SetData(sums);


            shader.SetBuffer(kernelUpdateClusters, "bufferMeans", bufferMeans);
            shader.SetBuffer(kernelUpdateClusters, "bufferClustersCount", bufferClustersCount);
            shader.SetBuffer(kernelUpdateClusters, "bufferClustersSum", bufferClustersSum);
            shader.SetTexture(kernelUpdateClusters, "Texture", processedTexture);

            shader.Dispatch(kernelUpdateClusters, updateClustersGroupsX, updateClustersGroupsY, updateClustersGroupsZ);




            //Update mean color

            bufferClustersCount.GetData(counts);
            // GetData copies the GPU results back into the same arrays, waiting for the dispatch
            // to complete.
            bufferClustersSum.GetData(sums);

            uint maxCount = 0;
            for (int j = 0; j < clusterNumber; ++j)
            {
                // Dividing by 255 times the count maps byte-scale sums to 0-1, e.g. a red sum of
                // 510 over 2 pixels gives 510/(255*2) = 1.0.
                float rcp = 1.0f / (((float)byte.MaxValue) * counts[j]);

                int bufferIndex = j * 4;

                means[bufferIndex] = sums[bufferIndex] * rcp;
                means[bufferIndex + 1] = sums[bufferIndex + 1] * rcp;
                means[bufferIndex + 2] = sums[bufferIndex + 2] * rcp;
                means[bufferIndex + 3] = 1f;

                // The strict comparison keeps the earlier cluster on ties. Because maxCount
                // restarts at 0 each pass, the returned color comes from the last pass's largest
                // cluster.
                if (maxCount < counts[j])
                {
                    maxCount = counts[j];

                    resultColor.r = means[bufferIndex];
                    resultColor.g = means[bufferIndex + 1];
                    resultColor.b = means[bufferIndex + 2];
                    resultColor.a = means[bufferIndex + 3];
                }
            }

            // The final pass's means are never read by the GPU again, so that upload is skipped.
            if (i != iteration - 1)
            {
                bufferMeans.SetData(means);
            }
        }


        // Buffers and the render texture are released explicitly; the fallback returns above
        // happen before any of them exist.
        bufferClustersCount.Release();
        bufferClustersSum.Release();
        bufferMeans.Release();
        processedTexture.Release();


        return resultColor;
    }

    /// <summary>
    /// CPU fallback that averages only pixels whose alpha is not effectively zero and returns the
    /// average fully opaque.
    /// </summary>
    private Color GetAverageColor(Texture2D texture)
    {
        var colors = texture.GetPixels();
        Color result = Color.clear;
        int fullyTransparentSamples = 0;
        foreach (Color c in colors)
        {
            if (c.a < Mathf.Epsilon)
            {
                ++fullyTransparentSamples;
                continue;
            }
            result += c;
        }
        // Divides by the number of non-transparent pixels, so with 4 pixels of which 1 is
        // transparent, the sum of the other 3 is divided by 3.
        result /= colors.Length - fullyTransparentSamples;
        result.a = 1;
        return result;
    }
}
