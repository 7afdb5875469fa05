// Replacement for Prism.Core's Prism.Ioc container abstractions, written from the app's callers.
// Resolve<T> is an instance member here because three app files call it without using Prism.Ioc.
using System;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        /// <summary>Resolves the registration made under name.</summary>
        object Resolve(Type type, string name);

        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        /// <summary>One shared instance of T for the container's lifetime.</summary>
        IContainerRegistry RegisterSingleton<T>();

        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        /// <summary>A new instance of to per resolve of from under name; a later call replaces it.</summary>
        IContainerRegistry Register(Type from, Type to, string name);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
        /// <summary>The type registered for object under name, or null.</summary>
        Type GetRegistrationType(string name);
    }
}
