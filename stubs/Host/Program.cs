// Stands in for the Android head's start: the phone platform's part (PhonePlatform) and no more, then the app.
// Prints each screen and alert; runs until Ctrl+C.
using System;
using System.Threading;

namespace SafetyTraining.Host
{
    public static class Program
    {
        public static void Main()
        {
            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            PhonePlatform.Init();
            PhonePlatform.StartApp();
            stopped.Wait();
        }
    }
}
