// Stand-in for the Unity engine: CommandBuffer (commands are accepted and never run) and RenderTargetIdentifier.
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        private Texture _texture;
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier { _texture = tex };
    }

    public class CommandBuffer
    {
        public CommandBuffer() { }

        /// <summary>
        /// Each command here has an empty body and records nothing, unlike Unity, where the buffer
        /// holds its commands until it is executed.
        /// </summary>
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) { }
        public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }
}
