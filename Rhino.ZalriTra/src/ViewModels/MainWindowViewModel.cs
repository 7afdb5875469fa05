/*
 * Empty view model for the main window; the injected region manager is not kept.
 */
using Prism.Mvvm;
using Prism.Regions;

namespace Rhino.ZalriTra.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        public MainWindowViewModel(IRegionManager regionManager) 
        {
            
        }

    }
}
