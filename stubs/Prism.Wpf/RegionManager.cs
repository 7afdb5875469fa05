// Replacement for Prism.Wpf's Prism.Regions.RegionManager: the RegionName and RegionManager
// attached properties and navigation by region name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionCollection : IEnumerable<IRegion>, INotifyCollectionChanged
    {
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);

        void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    class RegionCollection : IRegionCollection
    {
        readonly ObservableCollection<IRegion> _regions = new ObservableCollection<IRegion>();

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { _regions.CollectionChanged += value; }
            remove { _regions.CollectionChanged -= value; }
        }

        /// <summary>
        /// A region already registered under the same name by another host is replaced.
        /// </summary>
        public void Add(IRegion region)
        {
            if (_regions.Contains(region))
            {
                return;
            }
            // Prism's region collection throws when a region with the same name is already
            // present, where this stub drops the earlier one.
            var existing = _regions.FirstOrDefault(r => r.Name == region.Name);
            if (existing != null)
            {
                _regions.Remove(existing);
            }
            _regions.Add(region);
        }

        public IEnumerator<IRegion> GetEnumerator() => _regions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RegionManager : IRegionManager
    {
        readonly IContainerExtension _container;
        readonly RegionCollection _regions = new RegionCollection();

        public RegionManager(IContainerExtension container)
        {
            _container = container;
        }

        /// <summary>
        /// Inherited down the element tree from the shell, so a region host finds its manager.
        /// </summary>
        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static IRegionManager GetRegionManager(DependencyObject target) => (IRegionManager)target.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);

        /// <summary>
        /// Makes a ContentControl a region; it joins its manager's Regions when it is loaded.
        /// </summary>
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a ContentControl can host a region in this stub, and any other element throws
            // on this cast; Prism also adapts ItemsControl and Selector hosts.
            var host = (ContentControl)d;
            var region = new Region((string)e.NewValue, host);
            host.Loaded += (sender, args) => (GetRegionManager(host) as RegionManager)?._regions.Add(region);
        }

        public IRegionCollection Regions => _regions;

        public void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            RequestNavigate(regionName, new Uri(target, UriKind.RelativeOrAbsolute), navigationCallback, navigationParameters);
        }

        /// <summary>
        /// With no region of that name yet, the callback gets a failed result.
        /// </summary>
        public void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var region = _regions.OfType<Region>().FirstOrDefault(r => r.Name == regionName);
            if (region == null)
            {
                navigationCallback(new NavigationResult(new NavigationContext(null, target, navigationParameters), false));
                return;
            }
            region.RequestNavigate(target, navigationCallback, navigationParameters, _container);
        }
    }
}
