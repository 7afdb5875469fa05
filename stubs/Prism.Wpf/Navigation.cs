// Replacement for Prism.Wpf's region navigation types (Prism.Regions), written from the app's
// editors and the lists that open them.
using System;
using System.Collections.Generic;

namespace Prism.Regions
{
    public class NavigationParameters
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Add(string key, object value) => _values.Add(key, value);

        /// <summary>Null for a key that was not added.</summary>
        public object this[string key] => _values.TryGetValue(key, out var value) ? value : null;
    }

    public interface IRegionNavigationService
    {
        IRegion Region { get; }
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters parameters)
        {
            NavigationService = navigationService;
            Uri = uri;
            Parameters = parameters ?? new NavigationParameters();
        }

        public IRegionNavigationService NavigationService { get; }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationContext Context { get; }

        public bool? Result { get; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionMemberLifetime
    {
        /// <summary>False removes the view from its region once another view replaces it.</summary>
        bool KeepAlive { get; }
    }
}
