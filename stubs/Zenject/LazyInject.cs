// Stand-in for Zenject: LazyInject<T>, resolved from the container on first use of Value.
namespace Zenject
{
    public class LazyInject<T>
    {
        readonly DiContainer _container;
        bool _resolved;
        T _value;

        internal LazyInject(DiContainer container) { _container = container; }

        public T Value
        {
            get
            {
                if (!_resolved) { _value = (T)_container.Resolve(typeof(T)); _resolved = true; }
                return _value;
            }
        }
    }
}
