/*
 * Drives a screen that lists training users, and lets the user add, edit and delete them through
 * the REST service. When the page appears, it leaves edit mode and loads the users that match the
 * search term. Setting SelectedUser, either from the list or through AddUser, enters edit mode:
 * the user groups load as checkboxes, and the names are copied into editable fields. Save writes
 * those fields and the checked group ids back to the user, stores it, reloads the list and leaves
 * edit mode. A TrainingUserId of "0" marks a user that has not been saved yet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

using SafetyTraining.Models;
using SafetyTraining.Services;

using Quararel.Xamarin.Models;
using Quararel.Xamarin.Models.Enums;
using Quararel.Xamarin.Services;

using Splat;

using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace SafetyTraining.ViewModels
{
	public class ManageUsersViewModel : BaseViewModel
	{
		/// <summary>
		/// When the constructor receives null for a service, it is resolved from the Splat locator
		/// instead, which lets the parameterless constructor work.
		/// </summary>
		private readonly IRestService _RestService;
		private readonly IDialogService _DialogService;

		private bool _IsEditing;
		private bool _IsGroupListShown;
		private string _SearchTerm;
		private TrainingUser _SelectedUser;
		private string _SelectedUserFirstName;
		private string _SelectedUserLastName;

		public bool IsEditing
		{
			get => _IsEditing;
			set => SetProperty(ref _IsEditing, value);
		}

		public bool IsGroupListShown
		{
			get => _IsGroupListShown;
			set => SetProperty(ref _IsGroupListShown, value);
		}

		public string SearchTerm
		{
			get => _SearchTerm;
			set => SetProperty(ref _SearchTerm, value);
		}

		public ObservableCollection<TrainingUser> Users { get; }

		public TrainingUser SelectedUser
		{
			get => _SelectedUser;
			set => SetProperty(ref _SelectedUser, value);
		}

		public IAsyncCommand SearchCommand { get; }
		public IAsyncCommand AddUserCommand { get; }

		/// <summary>
		/// Holds an editable copy of the user's first name. It is copied back to SelectedUser only
		/// in Save, so cancelling discards the edit.
		/// </summary>
		public string SelectedUserFirstName
		{
			get => _SelectedUserFirstName;
			set => SetProperty(ref _SelectedUserFirstName, value);
		}

		public string SelectedUserLastName
		{
			get => _SelectedUserLastName;
			set => SetProperty(ref _SelectedUserLastName, value);
		}

		public ObservableCollection<CheckboxListItem> UserGroups { get; }

		public IAsyncCommand SaveCommand { get; }
		public ICommand CancelEditCommand { get; }
		public IAsyncCommand DeleteCommand { get; }

		public ManageUsersViewModel(IRoutingService? routing, IVariables? variables,
			IRestService? restService, IDialogService? dialogService) : base(routing, variables)
		{
			_RestService = restService ?? Locator.Current.GetService<IRestService>();
			_DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

			Users = new ObservableCollection<TrainingUser>();

			UserGroups = new ObservableCollection<CheckboxListItem>();

			SearchCommand = new AsyncCommand(Search);

			AddUserCommand = new AsyncCommand(AddUser);

			CancelEditCommand = new Command(CancelEdit);
			SaveCommand = new AsyncCommand(Save);
			DeleteCommand = new AsyncCommand(Delete);
		}

		/// <summary>
		/// Passes null for every dependency, so both services fall back to the locator.
		/// </summary>
		public ManageUsersViewModel() : this(null, null, null, null)
		{ }

		protected override async Task OnPageAppearing()
		{
			using (var busy = ShowBusyWhileExecuting())
			{
				// Clears any selection left over from an earlier visit before the list is
				// reloaded.
				await SetState(false);
				await LoadUsers();
			}
		}

		[SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
		protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			base.OnPropertyChanged(propertyName);

			// The null check matters because SetState(false) sets SelectedUser to null, which
			// raises this handler again.
			if (propertyName == nameof(SelectedUser) && SelectedUser != null)
			{
				await SetState(true);
			}

			// Clearing the search box reloads the unfiltered list without pressing search, because
			// a null term is sent to the service as an empty string.
			if (propertyName == nameof(SearchTerm) && string.IsNullOrWhiteSpace(SearchTerm))
			{
				SearchCommand.Execute(null);
			}
		}

		private async Task Search()
		{
			using (var busy = ShowBusyWhileExecuting())
			{
				await LoadUsers();
			}
		}

		private async Task LoadUsers()
		{
			// The list is cleared before the fetch, so a failed or empty fetch leaves it empty
			// rather than stale.
			if (Users.Count > 0)
			{
				Users.Clear();
			}

			var users = await TryToGetUsersFromRestService();

			if (users is null || users.Count == 0)
			{
				return;
			}

			users.ForEach(x => Users.Add(x));
		}

		private async Task LoadUserGroups()
		{
			if (UserGroups.Count > 0)
			{
				UserGroups.Clear();
			}

			var userGroups = await TryToGetUserGroupsFromRestService();

			if (userGroups is null || userGroups.Count == 0)
			{
				return;
			}

			// Each group's value is its GroupId as a string, which lets it be matched against the
			// user's comma-separated group list.
			userGroups.ForEach(x =>
			{
				UserGroups.Add(new CheckboxListItem
				{
					Color = CheckboxColor.White,
					Label = x.Name,
					Value = x.GroupId.ToString()
				});
			});

			// A new user, or no selection, gets the first group checked by default. Otherwise a
			// group is checked when its value appears exactly in the user's list, so "3,7" checks
			// the groups with values "3" and "7".
			if (SelectedUser is null || SelectedUser.TrainingUserId == "0")
			{
				UserGroups.First().IsChecked = true;
			}
			else
			{
				UserGroups.ToList().ForEach(x => x.IsChecked = SelectedUser.UserGroups.Split(',').Contains(x.Value));
			}
		}

		private async void CancelEdit()
		{
			await SetState(false);
		}

		private Task AddUser()
		{
			using (ShowBusyWhileExecuting())
			{
				// Assigning a new user with id "0" raises OnPropertyChanged, which calls
				// SetState(true) and opens an empty editor.
				SelectedUser = new TrainingUser {TrainingUserId = "0"};
			}

			return Task.CompletedTask;
		}

		private async Task Save()
		{
			// IsValid shows its own alert listing every missing field.
			if (!await IsValid() || SelectedUser is null)
			{
				return;
			}

			using (ShowBusyWhileExecuting())
			{
				SelectedUser.FirstName = SelectedUserFirstName;
				SelectedUser.LastName = SelectedUserLastName;

				SelectedUser.UserGroups = CreateSelectedUserGroupsList();

				// On failure the editor stays open with the entered values, so the user can retry.
				if (!await TryToSaveUserInRestService())
				{
					await _DialogService.DisplayAlert("Error saving. Please try again later.");
					return;
				}

				await _DialogService.DisplayAlert("The user has been saved!");

				await LoadUsers();

				await SetState(false);
			}
		}

		private async Task Delete()
		{
			if (SelectedUser is null)
			{
				return;
			}

			using (ShowBusyWhileExecuting())
			{
				// Declining the confirmation leaves the editor open and deletes nothing.
				if (!await _DialogService.DisplayYesNoAlert("Delete Employee?", "Are you sure you want to delete this employee? Any training history for this employee will also be deleted.", "Delete"))
				{
					return;
				}

				if (!await TryToDeleteUserFromRestService())
				{
					await _DialogService.DisplayAlert("Error deleting. Please try again later.");
					return;
				}

				await _DialogService.DisplayAlert("The user has been deleted!");

				await LoadUsers();

				await SetState(false);
			}
		}

		private string CreateSelectedUserGroupsList()
		{
			// Checked values "3" and "7" give "3,7", and no checked group gives an empty string.
			var checkedGroupIds = UserGroups.Where(x => x.IsChecked).Select(x => x.Value).ToArray();

			return string.Join(",", checkedGroupIds);
		}

		private async Task<bool> IsValid()
		{
			var errors = new StringBuilder();

			if (string.IsNullOrWhiteSpace(SelectedUserFirstName))
			{
				errors.AppendLine("Please enter a first name.");
			}

			if (string.IsNullOrWhiteSpace(SelectedUserLastName))
			{
				errors.AppendLine("Please enter a last name.");
			}

			// Only new users must have at least one group.
			if (SelectedUser.TrainingUserId == "0")
			{
				if (!UserGroups.Any(x => x.IsChecked))
				{
					errors.AppendLine("Please select at least one group.");
				}
			}

			// The messages are collected first, so a single alert shows every problem, one per
			// line.
			if (errors.Length > 0)
			{
				await _DialogService.DisplayAlert("Missing Information", errors.ToString());
				return false;
			}

			return true;
		}

		private async Task SetState(bool enableEditing)
		{
			if (enableEditing && SelectedUser != null)
			{
				// Groups are loaded before the names are copied, so the checkboxes reflect the
				// selected user's current membership.
				await LoadUserGroups();

				SelectedUserFirstName = SelectedUser.FirstName;
				SelectedUserLastName = SelectedUser.LastName;

				IsGroupListShown = true;
			}

			if (!enableEditing)
			{
				// Leaving edit mode always drops the selection, whether it was reached by cancel,
				// save, delete or the page appearing.
				SelectedUser = null;
			}

			IsEditing = enableEditing;
		}

		/// <summary>
		/// Any exception becomes null, which LoadUsers treats the same as finding no users.
		/// </summary>
		private async Task<List<TrainingUser>?> TryToGetUsersFromRestService()
		{
			try
			{
				return await _RestService.GetUsers(SearchTerm ?? string.Empty);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// An exception is reported as false, so Save shows the same error alert as when the
		/// service rejects the save.
		/// </summary>
		private async Task<bool> TryToSaveUserInRestService()
		{
			try
			{
				return await _RestService.Save(SelectedUser);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// An exception is reported as false, so Delete shows its error alert and keeps the editor
		/// open.
		/// </summary>
		private async Task<bool> TryToDeleteUserFromRestService()
		{
			try
			{
				return await _RestService.Delete(SelectedUser);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Any exception becomes null, which leaves the group checkbox list empty.
		/// </summary>
		private async Task<List<UserGroup>?> TryToGetUserGroupsFromRestService()
		{
			try
			{
				return await _RestService.GetAllUserGroups();
			}
			catch
			{
				return null;
			}
		}
	}
}
