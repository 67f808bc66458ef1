/*
 * Lets a user edit one training meeting: when the page appears, it fills a checkbox list of
 * employee groups and copies the meeting's fields into editable bindable properties. Update copies
 * those values back onto the same meeting object and saves it with the checked group ids. Delete
 * removes the meeting after a yes/no prompt. Every data-provider call goes through a Try wrapper
 * that turns an exception into null or false, so the commands show an alert instead of throwing.
 */
using SafetyTraining.Models;
using SafetyTraining.Services;
using Quararel.Xamarin.Models;
using Quararel.Xamarin.Models.Enums;
using Quararel.Xamarin.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;

namespace SafetyTraining.ViewModels.Edit
{
	public class SettingsViewModel : BaseViewModel
	{
		#region Fields

		/// <summary>
		/// Update writes the edited values into this object itself before the save is attempted, so
		/// the object keeps them even when saving fails.
		/// </summary>
		private readonly TrainingEvent _Meeting;

		private readonly IDialogService _DialogService;

		private string _NewTitle;

		private string _NewDescription;

		private DateTime _NewDate;

		private string _NewLocation;

		private string _NewProject;

		private string _NewNotes;

		#endregion

		#region Props

		public string NewTitle
		{
			get
			{ 
                return this._NewTitle;
			}
			set
			{ 
                this.SetProperty(ref this._NewTitle, value);
			}
		}

		public string NewDescription
		{
			get
			{ 
                return this._NewDescription;
            }
			set
			{ 
                this.SetProperty(ref this._NewDescription, value);
            }
		}

		public DateTime NewDate
		{
			get
			{ 
                return this._NewDate;
            }
			set
			{ 
                this.SetProperty(ref this._NewDate, value);
            }
		}

		public string NewLocation
		{
			get
			{ 
                return this._NewLocation;
            }
			set
			{ 
                this.SetProperty(ref this._NewLocation, value);
            }
		}

		public string NewProject
		{
			get
			{ 
                return this._NewProject;
            }
			set
			{ 
                this.SetProperty(ref this._NewProject, value);
            }
		}

		public string NewNotes
		{
			get
			{ 
                return this._NewNotes;
            }
			set
			{ 
                this.SetProperty(ref this._NewNotes, value);
            }
		}

		public ObservableCollection<CheckboxListItem> EmployeeGroups { get; }

		public IAsyncCommand UpdateCommand { get; }

		public IAsyncCommand DeleteCommand { get; }

		#endregion

		#region Constructors

		public SettingsViewModel(TrainingEvent meeting, IRoutingService routing, IVariables variables, IDialogService dialogService) : base(routing, variables)
		{
			_Meeting = meeting;
			_DialogService = dialogService;
			EmployeeGroups = new ObservableCollection<CheckboxListItem>();
			DeleteCommand = new AsyncCommand(Delete, CanDelete);
			// Update has no can-execute check, so it can also run while offline; any failure shows
			// up through the save alert.
			UpdateCommand = new AsyncCommand(Update);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Groups are loaded before the fields are copied, all under one busy indicator. Because
		/// this runs on every appearance, values typed but not yet saved are replaced by the
		/// meeting's current ones.
		/// </summary>
		protected override async Task OnPageAppearing()
		{
			using (var busy = ShowBusyWhileExecuting())
			{
				await LoadEmployeeGroups();

				LoadPropertiesFromMeeting();
			}
		}

		private void LoadPropertiesFromMeeting()
		{
			NewTitle = _Meeting.Title;
			NewDescription = _Meeting.Description;
			// Read in the "MM-dd-yyyy" form it is saved in, whatever the device culture. If it does
			// not parse, TryParseExact leaves DateTime.MinValue, and that value is shown.
			DateTime.TryParseExact(_Meeting.MeetingDate, "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime meetingDate);
			NewDate = meetingDate;
            NewLocation = _Meeting.Location;
            NewProject = _Meeting.Project;
            NewNotes = _Meeting.Notes;
		}

		private async Task LoadEmployeeGroups()
		{
			EmployeeGroups.Clear();

			var groups = await TryToGetUserGroupsFromDataProvider();
			// A failed lookup (null) and an empty result both leave the list empty, and no alert
			// is shown.
			if(groups == null || groups.Count == 0)
			{
				return;
			}

			groups.ForEach(x =>
			{
				// A group is checked only when its Selected value equals Constants.One. Its id is
				// kept as a string in Value, which Update later sends back as the selected ids.
				EmployeeGroups.Add(new CheckboxListItem { IsChecked = x.Selected == Constants.One, Label = x.Name, Value = x.GroupId.ToString(), Color = CheckboxColor.White });
			});
		}

		/// <summary>
		/// Delete is offered only for an existing meeting and only while the device is online.
		/// </summary>
		private bool CanDelete() => _Meeting != null && IsOnline;

		private async Task Delete()
		{
			using (var busy = ShowBusyWhileExecuting())
			{
				bool answer = await _DialogService.DisplayYesNoAlert("Delete Meeting?", "Are you sure you want to delete this meeting?", "Delete", "Cancel");

				if(answer)
				{
					await TryToDeleteFromDataProvider();
				}
			}
		}

		private async Task Update()
		{
			using (var busy = ShowBusyWhileExecuting())
			{
				LoadMeetingFromProperties();

				// Only the checked groups' ids go to the save; for example, groups 3 and 7 checked
				// gives ["3", "7"].
				var selectedEmployeeGroupIds = EmployeeGroups.Where(x => x.IsChecked).Select(x => x.Value).ToList();

				// The meeting is flagged as modified before saving. A false result and an
				// exception both end in the same error alert.
				_Meeting.Modified = 1;
				bool success = await TryToSaveEventInDataProvider(selectedEmployeeGroupIds);

				if(!success)
				{
					await _DialogService.DisplayAlert("Error Saving", "The meeting cannot be saved right now. Please try again later.", "OK");
				}
			}
		}

		private void LoadMeetingFromProperties()
		{
			_Meeting.Title = NewTitle;
			_Meeting.Description = NewDescription;
			// Saved in the fixed "MM-dd-yyyy" form that LoadPropertiesFromMeeting reads back.
			_Meeting.MeetingDate = NewDate.ToString("MM-dd-yyyy");
			_Meeting.Location = NewLocation;
			_Meeting.Project = NewProject;
            _Meeting.Notes = NewNotes;
		}

		private async Task<List<UserGroup>> TryToGetUserGroupsFromDataProvider()
		{
			try
			{
				return await DataProvider.GetUserGroups(_Meeting.TrainingEventId);
			}
			catch
			{
				return null;
			}
		}

		private async Task<bool> TryToSaveEventInDataProvider(List<string> selectedEmployeeGroupIds)
		{
			try
			{
				return await DataProvider.SaveEvent(_Meeting, selectedEmployeeGroupIds);
			}
			catch
			{
				return false;
			}
		}

		private async Task TryToDeleteFromDataProvider()
		{
			try
			{
				// A true result returns quietly; false or an exception falls through to the error
				// alert below.
				if (await DataProvider.DeleteEvent(_Meeting.TrainingEventId)) return;
			}
			catch
			{
			}
			await _DialogService.DisplayAlert("Error Deleting", "The meeting cannot be deleted right now. Please try again later.", "OK");
		}

		#endregion
	}
}
