/*
 * Counts references to a resource and calls the subclass's Destroy when the count reaches zero.
 * The count starts at 1, so the creator holds the first reference. Each AddReference needs a
 * matching RemoveReference.
 */
namespace LORREDOR.Displayer.Resources
{
    public abstract class ReferencedResource
    {
        private int m_referencesCount;

        public ReferencedResource()
        {
            m_referencesCount = 1;
        }

        protected abstract void Destroy();

        public void AddReference()
        {
            m_referencesCount += 1;
        }

        public void RemoveReference()
        {
            // For example, a new resource (1) plus AddReference (2) needs two removals to reach 0,
            // and Destroy runs once. A third removal only logs an error.
            if (m_referencesCount > 0)
            {
                m_referencesCount -= 1;
                if (m_referencesCount == 0)
                    Destroy();
            }
            else
            {
                Logger.LogError("Trying to remove reference to an already destroyed resource!\n");
            }
        }

        public int GetReferencesCount()
        {
            return m_referencesCount;
        }
    }
}
