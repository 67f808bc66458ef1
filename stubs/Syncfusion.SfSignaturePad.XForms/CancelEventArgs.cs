// Stands in for Syncfusion's signature pad for Xamarin.Forms: the cancelable event arguments of its StrokeStarted event.
using System;

namespace Syncfusion.XForms.Core
{
    public class CancelEventArgs : EventArgs
    {
        /// <summary>Set by a handler to refuse the stroke.</summary>
        public bool Cancel { get; set; }
    }
}
