// Stand-in for Zenject: PlaceholderFactory<..., TValue> (0 to 6 arguments, 5 unused) and IFactory<..., TValue>.
using System;

namespace Zenject
{
    public interface IFactory<TValue> { TValue Create(); }
    public interface IFactory<P1, TValue> { TValue Create(P1 p1); }
    public interface IFactory<P1, P2, TValue> { TValue Create(P1 p1, P2 p2); }
    public interface IFactory<P1, P2, P3, TValue> { TValue Create(P1 p1, P2 p2, P3 p3); }
    public interface IFactory<P1, P2, P3, P4, TValue> { TValue Create(P1 p1, P2 p2, P3 p3, P4 p4); }
    public interface IFactory<P1, P2, P3, P4, P5, P6, TValue> { TValue Create(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6); }

    // The container sets the binding (To<TImpl> or FromFactory<TCustom>) when it creates the factory;
    // with no binding, a factory of a Component built from a prefab argument instantiates that prefab.
    public abstract class PlaceholderFactoryBase
    {
        internal DiContainer Container;
        internal Binding Binding;
        internal abstract Type ValueType { get; }
        protected object CreateInternal(object[] args, Type[] argTypes) => Container.CreateFromFactory(this, args, argTypes);
    }

    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase, IFactory<TValue>
    {
        internal override Type ValueType => typeof(TValue);
        public virtual TValue Create() => (TValue)CreateInternal(new object[0], Type.EmptyTypes);
    }

    public class PlaceholderFactory<P1, TValue> : PlaceholderFactoryBase, IFactory<P1, TValue>
    {
        internal override Type ValueType => typeof(TValue);
        public virtual TValue Create(P1 p1) => (TValue)CreateInternal(new object[] { p1 }, new[] { typeof(P1) });
    }

    public class PlaceholderFactory<P1, P2, TValue> : PlaceholderFactoryBase, IFactory<P1, P2, TValue>
    {
        internal override Type ValueType => typeof(TValue);
        public virtual TValue Create(P1 p1, P2 p2)
            => (TValue)CreateInternal(new object[] { p1, p2 }, new[] { typeof(P1), typeof(P2) });
    }

    public class PlaceholderFactory<P1, P2, P3, TValue> : PlaceholderFactoryBase, IFactory<P1, P2, P3, TValue>
    {
        internal override Type ValueType => typeof(TValue);
        public virtual TValue Create(P1 p1, P2 p2, P3 p3)
            => (TValue)CreateInternal(new object[] { p1, p2, p3 }, new[] { typeof(P1), typeof(P2), typeof(P3) });
    }

    public class PlaceholderFactory<P1, P2, P3, P4, TValue> : PlaceholderFactoryBase, IFactory<P1, P2, P3, P4, TValue>
    {
        internal override Type ValueType => typeof(TValue);
        public virtual TValue Create(P1 p1, P2 p2, P3 p3, P4 p4)
            => (TValue)CreateInternal(new object[] { p1, p2, p3, p4 }, new[] { typeof(P1), typeof(P2), typeof(P3), typeof(P4) });
    }

    public class PlaceholderFactory<P1, P2, P3, P4, P5, P6, TValue> : PlaceholderFactoryBase, IFactory<P1, P2, P3, P4, P5, P6, TValue>
    {
        internal override Type ValueType => typeof(TValue);
        public virtual TValue Create(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6)
            => (TValue)CreateInternal(new object[] { p1, p2, p3, p4, p5, p6 },
                new[] { typeof(P1), typeof(P2), typeof(P3), typeof(P4), typeof(P5), typeof(P6) });
    }
}
