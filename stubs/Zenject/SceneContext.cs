// Stand-in for Zenject: SceneContext, which installs the MonoInstallers, injects the scene, then resolves NonLazy bindings.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();
        public DiContainer Container { get; } = new DiContainer();

        /// <summary>
        /// This runs only when called, unlike Zenject's SceneContext, which runs itself during
        /// Awake by default.
        /// </summary>
        public void Run()
        {
            Container.Root = gameObject;
            foreach (var installer in GetComponents<MonoInstaller>().Concat(Installers).Where(i => i != null).Distinct())
                installer.InstallInto(Container);
            var behaviours = Host.SceneObjects().Append(gameObject).Distinct()
                .SelectMany(root => root.GetComponentsInChildren<MonoBehaviour>(true)).ToList();
            foreach (var behaviour in behaviours)
                if (!Container.IsInjected(behaviour)) Container.Inject(behaviour);
            Container.ResolveNonLazy();
        }
    }
}
