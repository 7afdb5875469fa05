// Replacement for Prism.Core's Prism.Mvvm.ViewModelLocationProvider: finds a view's view model by
// the Views.X -> ViewModels.XViewModel convention and builds it through the factory the app sets.
using System;
using System.Reflection;

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        static Func<object, Type, object> _defaultViewModelFactory = (view, type) => Activator.CreateInstance(type);

        public static void SetDefaultViewModelFactory(Func<object, Type, object> viewModelFactory)
        {
            _defaultViewModelFactory = viewModelFactory;
        }

        /// <summary>
        /// Builds the view model the convention names for the view and hands it to setDataContext;
        /// a view with no such type gets nothing.
        /// </summary>
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            var viewModelType = GetViewModelType(view.GetType());
            if (viewModelType == null)
            {
                return;
            }
            setDataContext(view, _defaultViewModelFactory(view, viewModelType));
        }

        /// <summary>
        /// "A.Views.FooView" gives "A.ViewModels.FooViewModel" and "A.Views.Foo" gives
        /// "A.ViewModels.FooViewModel", looked up in the view's own assembly.
        /// </summary>
        static Type GetViewModelType(Type viewType)
        {
            var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = viewName.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.GetTypeInfo().Assembly.GetType(viewName + suffix);
        }
    }
}
