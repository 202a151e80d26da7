// Stand-in for Zenject: one binding and the one fluent binder that serves every Bind / Rebind / BindFactory chain.
using System;
using UnityEngine;

namespace Zenject
{
    internal enum BindKind { New, Instance, NewGameObject, Root, ScriptableObjectResource, Factory }

    internal class Binding
    {
        public Type Contract, Concrete, CustomFactory;
        public BindKind Kind = BindKind.New;
        public bool Single;
        public object Instance, FactoryInstance, CustomFactoryInstance;
        public Transform Parent;
        public string ResourcePath;
    }

    public class Binder<TContract>
    {
        readonly DiContainer _container;
        readonly Binding _binding;

        internal Binder(DiContainer container, Binding binding) { _container = container; _binding = binding; }

        public Binder<TContract> To<TConcrete>() where TConcrete : TContract { _binding.Concrete = typeof(TConcrete); return this; }
        public Binder<TContract> FromInstance(TContract instance) { _binding.Kind = BindKind.Instance; _binding.Instance = instance; return this; }
        public Binder<TContract> FromNewComponentOnNewGameObject() { _binding.Kind = BindKind.NewGameObject; return this; }
        public Binder<TContract> UnderTransform(Transform parent) { _binding.Parent = parent; return this; }
        public Binder<TContract> FromNewComponentOnRoot() { _binding.Kind = BindKind.Root; return this; }
        public Binder<TContract> FromScriptableObjectResource(string resourcePath)
        {
            _binding.Kind = BindKind.ScriptableObjectResource; _binding.ResourcePath = resourcePath; return this;
        }
        /// <summary>
        /// Zenject constrains the custom factory to IFactory&lt;TContract&gt;; this stub accepts
        /// any type argument and only records it.
        /// </summary>
        public Binder<TContract> FromFactory<TCustomFactory>() { _binding.CustomFactory = typeof(TCustomFactory); return this; }
        public Binder<TContract> AsSingle() { _binding.Single = true; return this; }
        public Binder<TContract> AsTransient() { _binding.Single = false; return this; }
        public Binder<TContract> NonLazy() { _container.AddNonLazy(_binding); return this; }
    }
}
