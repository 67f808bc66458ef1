/*
 * Keeps the current data provider and passes each new one to the subscribed observers. Subscribe
 * keeps at most one observer per concrete type, replacing any earlier one of that type, and sends
 * the new observer the current provider at once. The Unsubscriber it returns shares the same list,
 * so disposing it removes that observer from the live set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SafetyTraining.Services
{
    public class DataProviderObservable : IDataProviderObservable
    {
        private List<IObserver<IDataProvider>> _Observers = new List<IObserver<IDataProvider>>();
        public IDataProvider CurrentDataProvider { get; private set; }

        public void SetNewProvider(IDataProvider dataProvider)
        {
            this.CurrentDataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));

            // Loops over a copy, so an observer that subscribes or unsubscribes inside OnNext does
            // not change the list being enumerated.
            foreach (var observer in this._Observers.ToList())
            {
                observer.OnNext(dataProvider);
            }
        }

        public IDisposable Subscribe(IObserver<IDataProvider> observer)
        {
            if (this._Observers.Any(x => x.GetType() == observer.GetType()))
            {
                this._Observers.RemoveAll(x => x.GetType() == observer.GetType());
            }
            if (!this._Observers.Contains(observer))
            {
                this._Observers.Add(observer);
                // CurrentDataProvider is null until SetNewProvider has run, so an observer that
                // subscribes earlier receives null here.
                observer.OnNext(this.CurrentDataProvider);
            }
            return new Unsubscriber<IDataProvider>(this._Observers, observer);
        }
    }

    internal class Unsubscriber<T> : IDisposable
    {
        private List<IObserver<T>> _Observers;
        private IObserver<T> _Observer;

        internal Unsubscriber(List<IObserver<T>> observers, IObserver<T> observer)
        {
            this._Observers = observers;
            this._Observer = observer;
        }

        public void Dispose()
        {
            if (this._Observers.Contains(this._Observer))
            {
                this._Observers.Remove(this._Observer);
            }
        }
    }
}
