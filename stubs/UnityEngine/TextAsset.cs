// Stand-in for the Unity engine: TextAsset (a text or binary file loaded by Resources).
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public byte[] bytes => (byte[])m_bytes.Clone();
        public string text
        {
            get { using var r = new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8, true); return r.ReadToEnd(); }
        }
        public override string ToString() => text;
    }
}
