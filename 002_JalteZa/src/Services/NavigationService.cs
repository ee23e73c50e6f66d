/*
 * Holds the view model currently shown and switches it on request. NavigateTo asks the injected
 * factory for an instance of the requested type and assigns it to CurrentView. That setter raises
 * change notification every time, even for the same instance.
 */
using JalteZa.Core;
using System;

namespace JalteZa.Services
{
    public class NavigationService : ObservableObject
    {
        private ViewModel? _currentViewModel;
        public ViewModel? CurrentView
        {
            get => _currentViewModel;
            set
            {
                _currentViewModel = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        private Func<Type, ViewModel> _viewModelFactory;
        public NavigationService(Func<Type, ViewModel> viewModelFactory)
        {
            this._viewModelFactory = viewModelFactory;
        }

        public void NavigateTo<TViewModel>() where TViewModel : ViewModel
        {
            this.CurrentView = this._viewModelFactory.Invoke(typeof(TViewModel));
        }
    }
}
