namespace Xamarin.CommunityToolkit.ObjectModel { }
