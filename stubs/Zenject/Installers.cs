// Stand-in for Zenject's factories and installers (Zenject): PlaceholderFactory creating through the bound method, and ScriptableObjectInstaller with its Container. Plain stand-in, not the product.
using System;
using UnityEngine;

namespace Zenject
{
    public class PlaceholderFactory<TValue>
    {
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TValue>
    {
        internal Func<TParam1, TParam2, TParam3, TParam4, TValue> Method;

        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4)
        {
            if (Method == null)
            {
                throw new ZenjectException($"{GetType().Name} was not bound through BindFactory.");
            }
            return Method(param1, param2, param3, param4);
        }
    }

    public class ScriptableObjectInstaller : ScriptableObject
    {
        [Inject]
        DiContainer _container;

        protected DiContainer Container => _container;

        public virtual void InstallBindings()
        {
        }
    }
}
