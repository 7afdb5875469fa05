// Replacement for Prism.Wpf's PrismApplicationBase: the start-up sequence of a Prism application.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        IContainerExtension _containerExtension;

        public IContainerProvider Container => _containerExtension;

        /// <summary>
        /// Runs the bootstrap: view model locator, container with the shared services, the app's
        /// registrations, then the shell, wired to its view model and shown as the main window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ConfigureViewModelLocator();
            _containerExtension = CreateContainerExtension();
            _containerExtension.RegisterInstance(typeof(IContainerExtension), _containerExtension);
            _containerExtension.RegisterInstance(typeof(IContainerProvider), _containerExtension);
            _containerExtension.RegisterInstance(typeof(IContainerRegistry), _containerExtension);
            _containerExtension.RegisterInstance(typeof(IEventAggregator), new EventAggregator());
            _containerExtension.RegisterSingleton(typeof(IRegionManager), typeof(RegionManager));
            RegisterTypes(_containerExtension);

            var shell = CreateShell();
            if (shell != null)
            {
                ViewModelLocator.AutoWireIfUnset(shell);
                RegionManager.SetRegionManager(shell, Container.Resolve<IRegionManager>());
                MainWindow = shell;
                shell.Show();
            }
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual void ConfigureViewModelLocator()
        {
            ViewModelLocationProvider.SetDefaultViewModelFactory((view, type) => Container.Resolve(type));
        }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
