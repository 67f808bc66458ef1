using System;

namespace SafetyTraining.Services
{
    /// <summary>
    /// Holds the current data provider and tells its observers when it is replaced.
    /// </summary>
    public interface IDataProviderObservable : IObservable<IDataProvider>
    {
        IDataProvider CurrentDataProvider { get; }
        void SetNewProvider(IDataProvider dataProvider);
    }
}
