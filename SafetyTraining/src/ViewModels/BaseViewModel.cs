/*
 * Serves as a base view model that raises property change notifications, exposes commands for page
 * appearing, disappearing and back navigation, and observes a stream of data providers. The
 * constructor resolves routing and variables from the Splat locator when they are passed as null,
 * then subscribes itself to IDataProviderObservable. Each pushed provider is stored, triggers
 * OnDataProviderChanged once a provider was already held, and refreshes IsOnline. Advertisements
 * are kept in one static list, filled on page appearing.
 */
using Quararel.Xamarin;
using Quararel.Xamarin.Models;
using Xamarin.Forms;
using SafetyTraining.Services;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace SafetyTraining.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged, IObserver<IDataProvider>, IDisposable
    {
        bool _IsBusy;
        private IVariables _Variables;
        bool _IsOnline;

        /// <summary>
        /// Static, so every view model instance shares one advertisement list; the getter creates
        /// it lazily on first access.
        /// </summary>
        private static ObservableCollection<AdvertisementItem> _Advertisements;
        IDisposable _DataProviderSubscription;

        #region Properties
        public ObservableCollection<AdvertisementItem> Advertisements
        {
            get
            {
                if (null == _Advertisements)
                {
                    _Advertisements = new ObservableCollection<AdvertisementItem>();
                }

                return _Advertisements;
            }
        }

        public Command BackButtonCommand { get; }

        protected IDataProvider DataProvider { get; private set; }

        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }

            set
            {
                SetProperty(ref _IsBusy, value);
            }
        }

        public bool IsOnline
        {
            get { return _IsOnline; }
            private set { SetProperty(ref _IsOnline, value); }
        }

        public Command PageAppearingCommand { get; }

        public Command PageDisappearingCommand { get; }

        protected IRoutingService Routing { get; }

        string _Title = string.Empty;
        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        public IVariables Variables
        {
            get { return _Variables; }
            set { SetProperty(ref _Variables, value); }
        }
        #endregion

        public BaseViewModel(IRoutingService routing, IVariables variables)
        {
            PageAppearingCommand = new Command(async () => await OnPageAppearing());
            PageDisappearingCommand = new Command(async () => await OnPageDisappearing());
            // The command parameter must be a boxed BackNavigationSource, because OnBackButton
            // unboxes it; a null parameter makes that unboxing throw.
            BackButtonCommand = new Command(async (source) => await OnBackButton(source));
            Routing = routing ?? Locator.Current.GetService<IRoutingService>();
            Variables = variables ?? Locator.Current.GetService<IVariables>();
            _DataProviderSubscription = Locator.Current.GetService<IDataProviderObservable>().Subscribe(this);
        }

        /// <summary>
        /// Ends only the data provider subscription, so this instance stops receiving OnNext
        /// pushes.
        /// </summary>
        public void Dispose() => _DataProviderSubscription?.Dispose();

        private async Task LoadAdvertisements()
        {
            // Because the list is shared, a list already filled by any view model skips the fetch.
            if (Advertisements.Count > 0)
            {
                return;
            }

            var provider = Locator.Current.GetService<IAdvertisementProvider>();

            try
            {
                // Any failure from GetAll is swallowed and leaves the list empty, so the next page
                // appearing tries again.
                var items = await provider.GetAll();
                // Another screen's load may have filled the shared list meanwhile.
                if (Advertisements.Count == 0) items.ForEach(x => Advertisements.Add(x));
            }
            catch { }
        }

        protected virtual async Task OnBackButton(object source)
        {
            // Hardware presses are not routed here; every other source navigates back through the
            // routing service.
            if (BackNavigationSource.HardwareButton != (BackNavigationSource)source)
            {
                await Routing.GoBack();
            }
        }

        public void OnCompleted()
        {
        }

        protected virtual void OnDataProviderChanged()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(IDataProvider value)
        {
            // The first push only stores the provider: with DataProvider null, notify is false; on
            // the second push it is true and subclasses get OnDataProviderChanged.
            var notify = null != DataProvider;
            DataProvider = value;

            if (notify)
            {
                OnDataProviderChanged();
            }

            // Recomputed on every push; true only when OnlineStatus is exactly the lowercase
            // string "online".
            IsOnline = "online" == Variables.OnlineStatus;
        }

        protected virtual async Task OnPageAppearing()
        {
            await LoadAdvertisements();
        }

        /// <summary>
        /// The default does nothing beyond completing a task, so overrides need not call it.
        /// </summary>
        protected virtual Task OnPageDisappearing() => Task.Run(() => { });

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void SetIsBusy(bool newValue) => IsBusy = newValue;

        /// <summary>
        /// Returns false and raises nothing when the value is unchanged, e.g. setting IsBusy false
        /// while already false; otherwise onChanged runs before PropertyChanged fires.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Hands the private SetIsBusy setter to IsBusyDisposable, so any change it makes to IsBusy
        /// goes through the notifying property.
        /// </summary>
        protected IDisposable ShowBusyWhileExecuting() => new IsBusyDisposable(SetIsBusy);

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
