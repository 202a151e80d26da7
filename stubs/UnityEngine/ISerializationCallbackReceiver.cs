// Stand-in for the Unity engine: ISerializationCallbackReceiver (called by JsonUtility, Resources and Instantiate).
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
