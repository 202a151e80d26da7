// Stand-in for Zenject: MonoInstaller and the Installer<args..., TDerived> family with static Install.
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        protected DiContainer Container { get; private set; }
        internal void InstallInto(DiContainer container) { Container = container; InstallBindings(); }
        public virtual void InstallBindings() { }
    }

    public abstract class InstallerBase
    {
        protected DiContainer Container { get; private set; }
        public abstract void InstallBindings();

        internal static void Install(DiContainer container, System.Type derived, object[] args, System.Type[] argTypes)
        {
            var installer = (InstallerBase)container.Instantiate(derived, args, argTypes);
            installer.Container = container;
            installer.InstallBindings();
            // Non-lazy bindings are resolved right after this installer's bindings, unlike
            // Zenject, which resolves them once the whole context has installed.
            container.ResolveNonLazy();
        }
    }

    public abstract class Installer<TParam1, TDerived> : InstallerBase where TDerived : Installer<TParam1, TDerived>
    {
        public static void Install(DiContainer container, TParam1 p1)
            => Install(container, typeof(TDerived), new object[] { p1 }, new[] { typeof(TParam1) });
    }

    public abstract class Installer<TParam1, TParam2, TDerived> : InstallerBase where TDerived : Installer<TParam1, TParam2, TDerived>
    {
        public static void Install(DiContainer container, TParam1 p1, TParam2 p2)
            => Install(container, typeof(TDerived), new object[] { p1, p2 }, new[] { typeof(TParam1), typeof(TParam2) });
    }
}
