// Replacement for Prism.Unity's container adapter: the Prism container calls over a Unity
// container. Unity builds unregistered concrete types through their longest constructor.
using System;
using System.Linq;
using Prism.Ioc;
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// Only these registration and resolution calls exist in this stub; the Prism adapter also
    /// offers IsRegistered, FinalizeExtension and scoped resolution.
    /// </summary>
    public class UnityContainerExtension : IContainerExtension
    {
        readonly IUnityContainer _container = new UnityContainer();

        public object Resolve(Type type) => _container.Resolve(type);

        public object Resolve(Type type, string name) => _container.Resolve(type, name);

        public T Resolve<T>() => _container.Resolve<T>();

        public IContainerRegistry RegisterSingleton<T>()
        {
            _container.RegisterSingleton<T>();
            return this;
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            _container.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            _container.RegisterSingleton(from, to);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            _container.RegisterType(from, to, name);
            return this;
        }

        public Type GetRegistrationType(string name)
        {
            return _container.Registrations.LastOrDefault(r => r.RegisteredType == typeof(object) && r.Name == name)?.MappedToType;
        }
    }
}
