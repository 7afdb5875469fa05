// Replacement for Prism.Wpf's RegisterForNavigation extension.
namespace Prism.Ioc
{
    public static class IContainerRegistryExtensions
    {
        /// <summary>
        /// Registers TView as object under name (the type's name by default); region navigation
        /// creates views from it. A later call with the same name replaces the earlier one.
        /// </summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null)
        {
            containerRegistry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        }
    }
}
