namespace Syncfusion.XForms.Core { }
