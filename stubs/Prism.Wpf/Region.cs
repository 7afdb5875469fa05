// Replacement for Prism.Wpf's regions (Prism.Regions): a ContentControl named by the RegionName
// attached property hosts one active view at a time, and navigation reuses a view that accepts it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions
{
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
    }

    public interface IRegion
    {
        string Name { get; }

        IViewsCollection Views { get; }

        void RemoveAll();
    }

    class ViewsCollection : ObservableCollection<object>, IViewsCollection
    {
    }

    class Region : IRegion, IRegionNavigationService
    {
        readonly ContentControl _host;
        readonly ViewsCollection _views = new ViewsCollection();
        object _activeView;

        public Region(string name, ContentControl host)
        {
            Name = name;
            _host = host;
        }

        public string Name { get; }

        public IViewsCollection Views => _views;

        IRegion IRegionNavigationService.Region => this;

        /// <summary>
        /// Removes the views one at a time, so each removal raises its own change.
        /// </summary>
        public void RemoveAll()
        {
            _host.Content = null;
            _activeView = null;
            foreach (var view in _views.ToList())
            {
                _views.Remove(view);
            }
        }

        /// <summary>
        /// Shows the view named by target: a view already in the region whose type has that name
        /// (or is registered under it) and accepts the navigation, else a new one from the
        /// container. The views that leave and the one that arrives are told in that order.
        /// </summary>
        public void RequestNavigate(Uri target, Action<NavigationResult> callback, NavigationParameters parameters, IContainerExtension container)
        {
            var name = target.OriginalString.Split('?')[0];
            var context = new NavigationContext(this, target, parameters);
            var candidates = _views.Where(v => v.GetType().Name == name || v.GetType().FullName == name).ToList();
            if (!candidates.Any())
            {
                var registered = container.GetRegistrationType(name);
                candidates = _views.Where(v => v.GetType() == registered).ToList();
            }
            var view = candidates.FirstOrDefault(v => Members(v).OfType<INavigationAware>().All(n => n.IsNavigationTarget(context)));

            var previous = _activeView;
            if (previous != null)
            {
                Notify(previous, n => n.OnNavigatedFrom(context));
            }
            if (view == null)
            {
                view = container.Resolve(typeof(object), name);
                ViewModelLocator.AutoWireIfUnset(view);
                _views.Add(view);
            }
            _host.Content = view;
            _activeView = view;
            if (previous != null && previous != view && !Members(previous).OfType<IRegionMemberLifetime>().All(l => l.KeepAlive))
            {
                _views.Remove(previous);
            }
            Notify(view, n => n.OnNavigatedTo(context));
            callback(new NavigationResult(context, true));
        }

        /// <summary>The view and its DataContext.</summary>
        static IEnumerable<object> Members(object view)
        {
            yield return view;
            if (view is FrameworkElement element && element.DataContext != null)
            {
                yield return element.DataContext;
            }
        }

        static void Notify(object view, Action<INavigationAware> action)
        {
            foreach (var navigationAware in Members(view).OfType<INavigationAware>().ToList())
            {
                action(navigationAware);
            }
        }
    }
}
