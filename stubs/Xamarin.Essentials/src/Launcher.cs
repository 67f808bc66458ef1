// Stands in for Xamarin.Essentials on the phone: handing an address to the app that opens it (browser, PDF viewer).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>The addresses handed over, oldest first.</summary>
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task OpenAsync(Uri uri)
        {
            lock (Opened)
            {
                Opened.Add(uri);
            }
            Console.WriteLine("Open " + uri);
            return Task.CompletedTask;
        }
    }
}
