/*
 * Shows the list of training events returned by DataProvider, with an optional filter for
 * scheduled and in-progress events. The list reloads when the page appears and whenever the filter
 * changes. Selecting a meeting opens it for editing through Routing, and the selection is then
 * cleared. The permission flags are worked out once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using SafetyTraining.Models;
using SafetyTraining.Services;

using Xamarin.CommunityToolkit.ObjectModel;

namespace SafetyTraining.ViewModels
{
	public class MeetingsListViewModel : BaseViewModel
	{
		private TrainingEvent? _SelectedMeeting;
		private bool _OnlyShowScheduledAndInProgress;
		private bool _CanShowOnlyScheduledAndInProgress;
		private bool _CanStartNewMeetings;

		public ObservableCollection<TrainingEvent> Meetings { get; }

		public TrainingEvent? SelectedMeeting
		{
			get => _SelectedMeeting;
			set => SetProperty(ref _SelectedMeeting, value);
		}

		public bool OnlyShowScheduledAndInProgress
		{
			get => _OnlyShowScheduledAndInProgress;
			set => SetProperty(ref _OnlyShowScheduledAndInProgress, value);
		}

		public bool CanShowOnlyScheduledAndInProgress
		{
			get => _CanShowOnlyScheduledAndInProgress;
			set => SetProperty(ref _CanShowOnlyScheduledAndInProgress, value);
		}

		public bool CanStartNewMeetings
		{
			get => _CanStartNewMeetings;
			set => SetProperty(ref _CanStartNewMeetings, value);
		}

		public IAsyncCommand NewMeetingCommand { get; }

		public MeetingsListViewModel(IRoutingService? routing, IVariables? variables) : base(routing, variables)
		{
			Meetings = new ObservableCollection<TrainingEvent>();

			NewMeetingCommand = new AsyncCommand(NewMeeting);

			// The filter is offered only to accounts below the free-account starting id, and only
			// while online at construction time.
			CanShowOnlyScheduledAndInProgress = Variables.AccountID < Constants.FreeAccountsStartingAccountId && IsOnline;

			// Any value other than "N" permits new meetings.
			if (Variables.CanStartNewTrainings == "N")
			{
				CanStartNewMeetings = false;
				return;
			}

			CanStartNewMeetings = true;
		}

		public MeetingsListViewModel() : this(null, null)
		{ }

		protected override async Task OnPageAppearing()
		{
			using (ShowBusyWhileExecuting())
			{
				await LoadMeetings();
			}
		}

		[SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
		protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			base.OnPropertyChanged(propertyName);

			// Selecting a meeting opens it for editing. EditSelectedMeeting ignores the null that
			// it sets afterwards itself.
			if (propertyName == nameof(SelectedMeeting))
			{
				await EditSelectedMeeting();
			}

			if (propertyName == nameof(OnlyShowScheduledAndInProgress))
			{
				using (ShowBusyWhileExecuting())
				{
					await LoadMeetings();
				}
			}
		}

		private async Task LoadMeetings()
		{
			Meetings.Clear();

			var meetings = await TryToGetMeetingsFromDataProvider();

			if (meetings is null || meetings.Count == 0)
			{
				return;
			}

			meetings.ForEach(x => Meetings.Add(x));
		}

		private async Task NewMeeting()
		{
			await Routing.NavigateTo("createnew");
		}

		private async Task EditSelectedMeeting()
		{
			if (SelectedMeeting is null)
			{
				return;
			}

			using (ShowBusyWhileExecuting())
			{
				await Routing.Edit(SelectedMeeting);
				// Clearing the selection means tapping the same meeting again counts as a new
				// selection.
				SelectedMeeting = null;
			}
		}

		/// <summary>
		/// Any exception becomes null, which leaves the meeting list empty.
		/// </summary>
		private async Task<List<TrainingEvent>?> TryToGetMeetingsFromDataProvider()
		{
			try
			{
				return await DataProvider.GetTrainingEvents(OnlyShowScheduledAndInProgress);
			}
			catch
			{
				return null;
			}
		}
	}
}
