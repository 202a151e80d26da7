// Stand-in for the Unity engine: ComputeShader (kernels never run) and ComputeBuffer (GetData gives back what SetData put in).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public partial class ComputeShader : Object
    {
        private readonly List<string> _kernels = new List<string>();

        public int FindKernel(string name)
        {
            int i = _kernels.IndexOf(name);
            if (i < 0) { _kernels.Add(name); i = _kernels.Count - 1; }
            return i;
        }

        /// <summary>
        /// Always gives 8, 8, 1 whatever the kernel; Unity returns the numthreads declared by that
        /// kernel.
        /// </summary>
        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z) { x = 8; y = 8; z = 1; }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
        public void SetInt(string name, int val) { }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { }
        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) { }
        public void SetTexture(int kernelIndex, string name, Texture texture) { }
        public void SetTexture(int kernelIndex, int nameID, Texture texture) { }
    }

    public sealed class ComputeBuffer : IDisposable
    {
        private byte[] _data;

        public ComputeBuffer(int count, int stride) { _data = new byte[count * stride]; }

        public void SetData(Array data) => CopyBytes(data, true);
        public void GetData(Array data) => CopyBytes(data, false);

        private void CopyBytes(Array data, bool toBuffer)
        {
            int size = Math.Min(_data.Length, data.Length * Marshal.SizeOf(data.GetType().GetElementType()));
            var h = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                if (toBuffer) Marshal.Copy(h.AddrOfPinnedObject(), _data, 0, size);
                else Marshal.Copy(_data, 0, h.AddrOfPinnedObject(), size);
            }
            finally { h.Free(); }
        }

        public void Release() { }
        public void Dispose() { }
    }
}
