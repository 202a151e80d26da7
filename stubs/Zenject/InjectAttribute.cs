// Stand-in for Zenject: the [Inject] attribute (methods and constructors).
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public class InjectAttribute : Attribute { }
}
