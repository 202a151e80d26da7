// Stand-in for the Unity engine: Behaviour (the enabled flag; MonoBehaviours get OnEnable/OnDisable when it changes).
namespace UnityEngine
{
    public partial class Behaviour
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb) Host.RefreshComponent(mb);
            }
        }

        public bool isActiveAndEnabled => this is MonoBehaviour mb ? mb.m_enabledSent : m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
    }
}
