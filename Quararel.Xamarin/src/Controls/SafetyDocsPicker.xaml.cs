/*
 * A control for choosing a safety document: it pushes a SafetyDocsPage in picker mode and awaits
 * whatever that page holds as its SelectedItem when it disappears. The choice lives in the two-way
 * bindable SelectedDocument, whose change handler keeps IsDocumentSelected in step. ClearCommand
 * sets the selection back to null.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Quararel.Xamarin.Pages;
using Quararel.Xamarin.Models;

namespace Quararel.Xamarin.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SafetyDocsPicker : PrimaryControlBase
	{
		public static readonly BindableProperty SafetyDocProviderProperty = BindableProperty.Create("SafetyDocProvider", typeof(ISafetyDocItemProvider), typeof(SafetyDocsPicker), null, defaultBindingMode: BindingMode.TwoWay);
		public ISafetyDocItemProvider SafetyDocProvider { get { return (ISafetyDocItemProvider)GetValue(SafetyDocProviderProperty); } set { SetValue(SafetyDocProviderProperty, value); } }

		public static readonly BindableProperty SelectedDocumentProperty = BindableProperty.Create("SelectedDocument", typeof(SafetyDocItem), typeof(SafetyDocsPicker), null, defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: SelectedDocumentPropertyChanged);
		static void SelectedDocumentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// The flag is updated on the main thread, so it can trail the selection change
			// briefly.
			var docsPicker = (SafetyDocsPicker)bindable;
			Device.BeginInvokeOnMainThread(() =>
			{
				docsPicker.IsDocumentSelected = newValue != null;
			});
		}
		public SafetyDocItem SelectedDocument { get { return (SafetyDocItem)GetValue(SelectedDocumentProperty); } set { SetValue(SelectedDocumentProperty, value); } }

		public static readonly BindableProperty ClearCommandProperty = BindableProperty.Create("ClearCommand", typeof(Command), typeof(SafetyDocsPicker), null, defaultBindingMode: BindingMode.TwoWay);
		public Command ClearCommand { get { return (Command)GetValue(ClearCommandProperty); } set { SetValue(ClearCommandProperty, value); } }

		public static readonly BindableProperty IsDocumentSelectedProperty = BindableProperty.Create("IsDocumentSelected", typeof(bool), typeof(SafetyDocsPicker), null, defaultBindingMode: BindingMode.TwoWay);
		/// <summary>
		/// The setter is private, so only the selection-change handler and the constructor set this
		/// flag.
		/// </summary>
		public bool IsDocumentSelected { get { return (bool)GetValue(IsDocumentSelectedProperty); } private set { SetValue(IsDocumentSelectedProperty, value); } }

		public SafetyDocsPicker()
		{
			// The command is created before InitializeComponent, so it already exists when the
			// XAML content is built.
			ClearCommand = new Command(Clear);
			IsDocumentSelected = false;
			InitializeComponent();
		}

		async void AddButton_Clicked(object sender, EventArgs e)
		{
			// Backing out gives null, which keeps the bound selection.
			SelectedDocument = await SelectSafetyDoc() ?? SelectedDocument;
		}

		void Clear()
		{
			SelectedDocument = null;
		}

		private Task<SafetyDocItem> SelectSafetyDoc()
		{
			// The page shares this control's provider, so it lists the same documents.
			var docsPage = new SafetyDocsPage() { UseAsPicker = true, SafetyDocProvider = SafetyDocProvider };

			// The completion source turns the page's Disappearing event into an awaitable result.
			var tcs = new TaskCompletionSource<SafetyDocItem>();
			Dispatcher.BeginInvokeOnMainThread(async () =>
			{
				EventHandler disappearingHandler = null;
				disappearingHandler = (object sender, EventArgs e) =>
				{
					// The handler removes itself first, so SetResult runs only once even if the
					// page disappears again later.
					docsPage.Disappearing -= disappearingHandler;
					// Backing out without choosing yields the page's SelectedItem as it stands,
					// which may be null; the caller then keeps its current selection.
					tcs.SetResult(docsPage.SelectedItem);
				};
				// The handler is attached before the push, so no disappearance is missed.
				docsPage.Disappearing += disappearingHandler;
				await Navigation.PushAsync(docsPage);
			});

			// The task is returned at once and completes only when the page disappears.
			return tcs.Task;
		}
	}
}
