/*
 * Decides whether a texture is one solid color by running a compute shader over it and reading
 * back six floats. CheckUniform calls Process, which seeds a GPU buffer, binds the texture and its
 * size, dispatches the kernel, copies the buffer back and releases it. TryGetUniformColor then
 * reads the result. The kernel handle and thread group sizes are looked up once in the constructor
 * and reused by every check.
 */
using System;
using UnityEngine;


public class UniformTextureDetector
{
    /// <summary>
    /// Slots 0 and 5 are the flags tested in TryGetUniformColor, and slots 1 to 4 become red,
    /// green, blue and alpha.
    /// </summary>
    const int BUFF_LENGTH = 6;

    /// <summary>
    /// Passed back through the out color whenever a check fails.
    /// </summary>
    public readonly Color DEFAULT_COLOR = Color.white;

    ComputeShader _computeShader;
    readonly int _kernelHandle;
    readonly Vector3Int _threadGroups;
    
    public UniformTextureDetector(ComputeShader computeShader)
    {
        // Fails at construction, before any shader work, so callers must handle this exception
        // when creating the detector.
        if (!SystemInfo.supportsComputeShaders)
        {
            throw new System.NotSupportedException("Compute shaders not supported on this system!");
        }

        if (computeShader == null)
        {
            throw new ArgumentNullException("computeShader");
        }

        _computeShader = computeShader;

        GraphicUtils.InitComputeShaderKernel(_computeShader, "CSMain", out _kernelHandle, out _threadGroups);
    }

    public bool CheckUniform(Texture2D tex, out Color linearColor)
    {
        // An exception from the GPU work is logged with the texture name and reported as not
        // uniform rather than rethrown.
        linearColor = DEFAULT_COLOR;

        float[] processResult;

        try
        {
            Process(tex, out processResult);
        }
        catch (Exception e)
        {
            Debug.LogError("Could not process texture " + tex.name + ":\n" + e);
            return false;
        }

        return TryGetUniformColor(processResult, out linearColor);
    }

    void Process(Texture2D textureToProcess, out float[] result)
    {
        ComputeBuffer resultBuffer = new ComputeBuffer(BUFF_LENGTH, sizeof(float));

        //Initialize buffer with uniform values
        float[] tempBuffer = new float[BUFF_LENGTH];
        for (int i = 0; i < tempBuffer.Length; i++)
        {
            // Every slot starts at 1.0, so a slot the kernel does not write reads back as 1.0.
            tempBuffer[i] = 1.0f;
        }
        resultBuffer.SetData(tempBuffer);

        _computeShader.SetBuffer(_kernelHandle, "OutputBuffer", resultBuffer);

        _computeShader.SetInt("width", textureToProcess.width);
        _computeShader.SetInt("height", textureToProcess.height);
        _computeShader.SetTexture(_kernelHandle, "Input", textureToProcess);
        _computeShader.Dispatch(
            _kernelHandle,
            GraphicUtils.GetComputeShaderDispatchCount(textureToProcess.width, _threadGroups.x),
            GraphicUtils.GetComputeShaderDispatchCount(textureToProcess.height, _threadGroups.y),
            _threadGroups.z);

        result = new float[BUFF_LENGTH];
        resultBuffer.GetData(result);

        resultBuffer.Release();
    }

    bool TryGetUniformColor(float[] processResult, out Color linearColor)
    {
        linearColor = DEFAULT_COLOR;

        if(processResult == null || processResult.Length != BUFF_LENGTH)
        {
            Debug.LogError("TryGetUniformColor: Compute shader result is null!");
            return false;
        }

        //Non-uniform result
        if (processResult[5] > 0)
        {
            return false;
        }

        //No non-zero pixels result
        if(processResult[0] < 1.0f)
        {
            return false;
        }

        // This color is linear; UniformTextureProcessor applies gamma itself when needed.
        linearColor = new Color(processResult[1], processResult[2], processResult[3], processResult[4]);
        
        return true;
    }

}
