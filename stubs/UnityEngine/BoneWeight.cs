// Stand-in for the Unity engine: BoneWeight, the skinning weights of one vertex (up to four bones).
using System;

namespace UnityEngine
{
    public struct BoneWeight : IEquatable<BoneWeight>
    {
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
        public float weight3 { get; set; }
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }

        public static bool operator ==(BoneWeight lhs, BoneWeight rhs) => lhs.Equals(rhs);
        public static bool operator !=(BoneWeight lhs, BoneWeight rhs) => !lhs.Equals(rhs);
        public bool Equals(BoneWeight other)
            => boneIndex0 == other.boneIndex0 && boneIndex1 == other.boneIndex1 && boneIndex2 == other.boneIndex2 && boneIndex3 == other.boneIndex3
               && new Vector4(weight0, weight1, weight2, weight3) == new Vector4(other.weight0, other.weight1, other.weight2, other.weight3);
        public override bool Equals(object other) => other is BoneWeight b && Equals(b);
        public override int GetHashCode() => boneIndex0.GetHashCode() ^ (boneIndex1.GetHashCode() << 2) ^ (boneIndex2.GetHashCode() >> 2) ^ (boneIndex3.GetHashCode() >> 1) ^ weight0.GetHashCode();
    }
}
