/*
 * Backs the profile, password-change and delete-account screens for the signed-in user. It copies
 * the user's email, names and phone from App.CurrentUser, checks edits, and sends requests through
 * ServiceCaller. On a success response it updates App.CurrentUser or returns to the login page.
 * Commands are built on first read and move between pages; ChangePasswordPage and
 * DeleteAccountPage get this same instance as binding context, so they share its fields and
 * commands. IsBusy blocks a second request until the response callback or a failed check clears
 * it, and the Is...Required flags are only ever set to true here.
 */
using System;
using System.Windows.Input;
using Mint.Common;
using Mint.Model;
using System.Threading.Tasks;
using Xamarin.Forms;
using Mint.View;

namespace Mint.ViewModel
{
    public class ProfileViewModel : BaseViewModel
    {
        ProductClass _activePackge;
        string _userName;
        string _password;
        string _currentPassword;
        string _confirmPassword;
        string _firstName;
        /// <summary>
        /// Backs IsFirstNameRequired, not FirstName; _isLastName and _isPhoneNumber follow the same
        /// pattern.
        /// </summary>
        bool _isFirstName;
        string _lastName;
        bool _isLastName;
        string _email;
        bool _isEmailRequired;
        string _phoneNumber;
        bool _isPhoneNumber;
        bool _isPasswordRequired;
        bool _isCurrentPasswordRequired;
        bool _isConfirmPasswordRequired;

        ICommand _homeCommand;
        ICommand _updateCommand;
        ICommand _updateProfileCommand;
        ICommand _changePasswordPageCOmmand;
        ICommand _viewAppoinmentCommand;
        ICommand _logOutCommand;
        ICommand _carManagmentCommand;
        ICommand _deleteCommand;
        ICommand _deleteAccountCommand;
        ICommand _backCommand;



        /// <summary>
        /// Reads App.CurrentUser with no null check, so it must only be built while a user is
        /// logged in. UserName is not filled here; it is set only after a successful profile
        /// update.
        /// </summary>
        public ProfileViewModel()
        {
            Email = App.CurrentUser.Email;
            FirstName = App.CurrentUser.FirstName;
            LastName = App.CurrentUser.LastName;
            PhoneNumber = App.CurrentUser.Phone;
        }

        public ProductClass ActivePackge
        {
            get { return _activePackge; }
            set
            {
                SetProperty(ref _activePackge, value);
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                SetProperty(ref _userName, value);
            }
        }

        /// <summary>
        /// The new password in the change-password flow. Unlike the SetProperty-backed properties,
        /// this setter and the two below assign the field and always raise OnPropertyChanged
        /// themselves.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        public string CurrentPassword
        {
            get { return _currentPassword; }
            set
            {
                _currentPassword = value;
                OnPropertyChanged("CurrentPassword");
            }
        }

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                _confirmPassword = value;
                OnPropertyChanged("ConfirmPassword");
            }
        }

        public string FirstName
        {
            get

            { return _firstName; }
            set
            {
                SetProperty(ref _firstName, value);
            }
        }

        /// <summary>
        /// Set to true when a check fails, so the view can flag the field. No code here ever sets
        /// it back to false.
        /// </summary>
        public bool IsFirstNameRequired
        {
            get

            { return _isFirstName; }
            set
            {
                SetProperty(ref _isFirstName, value);
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                SetProperty(ref _lastName, value);
            }
        }

        public bool IsLastNameRequired
        {
            get

            { return _isLastName; }
            set
            {
                SetProperty(ref _isLastName, value);
            }
        }



        public string Email
        {
            get { return _email; }
            set
            {
                SetProperty(ref _email, value);
            }
        }

        public bool IsEmailRequired
        {
            get

            { return _isEmailRequired; }
            set
            {
                SetProperty(ref _isEmailRequired, value);
            }
        }

        public string PhoneNumber
        {
            get
            { return _phoneNumber; }
            set
            {
                SetProperty(ref _phoneNumber, value);
            }
        }

        public bool IsPhoneNumberRequired
        {
            get

            { return _isPhoneNumber; }
            set
            {
                SetProperty(ref _isPhoneNumber, value);
            }
        }

        public bool IsPasswordRequired
        {
            get

            { return _isPasswordRequired; }
            set
            {
                SetProperty(ref _isPasswordRequired, value);
            }
        }

        public bool IsCurrentPasswordRequired
        {
            get

            { return _isCurrentPasswordRequired; }
            set
            {
                SetProperty(ref _isCurrentPasswordRequired, value);
            }
        }

        public bool IsConfirmPasswordRequired
        {
            get

            { return _isConfirmPasswordRequired; }
            set
            {
                SetProperty(ref _isConfirmPasswordRequired, value);
            }
        }


        #region Commands

        /// <summary>
        /// Each command is created on its first read and cached in its field. A value assigned
        /// through the setter replaces it.
        /// </summary>
        public ICommand HomeCommand
        {
            get { return _homeCommand ?? (_homeCommand = new Command(() =>
            {
                
                // The navigation task is not awaited, so the command returns before the pop
                // finishes.
                Application.Current.MainPage.Navigation.PopToRootAsync();
            })); }
            set
            {
                _homeCommand = value;
            }
        }

        public ICommand UpdateCommand
        {
            get { return _updateCommand ?? (_updateCommand = new Command(() =>
            {
                 
                // Bound from ChangePasswordPage, which shares this instance; see
                // ChangePasswordPageCOmmand.
                ChangePassword();
                
            })); }
            set
            {
                _updateCommand = value;
            }
        }

        public ICommand UpdateProfileCommand
        {
            get { return _updateProfileCommand ?? (_updateProfileCommand = new Command(() =>
            {
                UpdateProfile();
              
            })); }
            set
            {
                _updateProfileCommand = value;
            }
        }

        public ICommand ChangePasswordPageCOmmand
        {
            get { return _changePasswordPageCOmmand ?? (_changePasswordPageCOmmand = new Command(() =>
            {
                // Passing this as the binding context lets the page's password fields and
                // UpdateCommand act on this object. ChangePassword's PopAsync then returns to the
                // page below it.
                Application.Current.MainPage.Navigation.PushAsync(new ChangePasswordPage
                {
                    BindingContext = this,
                });
            })); }
            set
            {
                _changePasswordPageCOmmand = value;
            }
        }

        public ICommand ViewAppoinmentCommand
        {
            get { return _viewAppoinmentCommand ?? (_viewAppoinmentCommand = new Command(() =>
            {
                // Each visit builds a fresh ViewAppointmentViewModel, so no appointment state is
                // kept between visits.
                Application.Current.MainPage.Navigation.PushAsync(new ViewAppointmentPage
                {
                    BindingContext = new ViewAppointmentViewModel(),
                });
            })); }
            set
            {
                _viewAppoinmentCommand = value;
            }
        }

        public ICommand LogOutCommand
        {
            get { return _logOutCommand ?? (_logOutCommand = new Command(() =>
            {
                // Clears the session before the login page is shown. Replacing MainPage, rather
                // than pushing, drops the whole navigation stack.
                App.CurrentUser = null;
                Application.Current.MainPage = new LoginPage(){
                    BindingContext = new LoginPageViewModel( false,null,null ),
                };
                // Removes the entry stored under the App.Password key, the same key that
                // ChangePassword writes after a successful change.
                Xamarin.Essentials.SecureStorage.Remove(App.Password);
            })); }
            set
            {
                _logOutCommand = value;
            }
        }

        public ICommand CarManagmentCommand
        {
            get { return _carManagmentCommand ?? (_carManagmentCommand = new Command(() =>
            {
                Application.Current.MainPage.Navigation.PushAsync(new CarManagmentPage
                {
                    BindingContext = new CarManagmentViewModel(),
                });
            })); }
            set
            {
                _carManagmentCommand = value;
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand ?? (_deleteCommand = new Command(() =>
            {
                // Opens a confirmation page bound to this instance; its DeleteAccountCommand then
                // runs DeleteMethod.
                Application.Current.MainPage.Navigation.PushAsync(new DeleteAccountPage
                {
                BindingContext = this,
                });
            })); }
            set
            {
                _deleteCommand = value;
            }
        }

        public ICommand DeleteAccountCommand
        {
            get { return _deleteAccountCommand ?? (_deleteAccountCommand = new Command(() =>
            {
                 // The returned Task is not awaited, so the command returns at the first await
                 // inside DeleteMethod, the confirmation dialog.
                 DeleteMethod();
            })); }
            set
            {
                _deleteAccountCommand = value;
            }
        }

        public ICommand BackCommand
        {
            get { return _backCommand ?? (_backCommand = new Command(() =>
            {
                Application.Current.MainPage.Navigation.PopAsync();
            })); }
            set
            {
                _backCommand = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Checks the three password fields and, if all pass, sends a change request. IsBusy stays
        /// true until the service callback clears it.
        /// </summary>
        void ChangePassword()
        {
            try
            {
                if (IsBusy )
                    return;
                IsBusy = true;
                // Flags a new password that is empty or shorter than 6 characters. For example,
                // "abc12" has 5 characters and is flagged, while "abc123" passes.
                if(string.IsNullOrEmpty(Password) || (!string.IsNullOrEmpty(Password) && Password.Length < 6))
                {
                    IsPasswordRequired = true;
                }
                if (string.IsNullOrEmpty(Password))
                {
                    IsPasswordRequired = true;
                }
                if (string.IsNullOrEmpty(CurrentPassword) )
                {
                    IsCurrentPasswordRequired = true;
                }
                if (string.IsNullOrEmpty(ConfirmPassword))
                {
                    IsConfirmPasswordRequired = true;
                }
                // A mismatch flags both fields, because either one may be the wrong one. For
                // example, Password "abc123" with ConfirmPassword "abc124" sets both flags.
                if (ConfirmPassword != Password)
                {
                    IsConfirmPasswordRequired = true;
                    IsPasswordRequired = true;
                }
                // Repeats the earlier conditions to decide whether to send. Any failure clears
                // IsBusy and returns, leaving the flags set above in place.
                if (string.IsNullOrEmpty(Password) || Password.Length < 6 || string.IsNullOrEmpty(CurrentPassword) || string.IsNullOrEmpty(ConfirmPassword) || ConfirmPassword != Password)
                {
                    IsBusy = false;
                    return;
                }
                
                // Only the user id and the two passwords are sent; ConfirmPassword is checked
                // locally only.
                ChangePasswordRequest req = new ChangePasswordRequest()
                {
                    CurrentPassword = CurrentPassword,
                    NewPassword = Password,
                    UserId = App.CurrentUser.UserId,

                };
                // The callback clears IsBusy in finally on every path. A null response shows no
                // alert.
                ServiceCaller.CallHostService<ChangePasswordRequest, ResponseBaseClass>(req, HostServices.CHANGEPASSWORD, response =>
                {
                    try
                    {
                        if (response != null && response.success)
                        {
                            Application.Current.MainPage.DisplayAlert("Success", response.message, "Ok");
                            // Saves the new password under the App.Password key so the stored
                            // credential matches the server's. The returned task is not awaited.
                            Xamarin.Essentials.SecureStorage.SetAsync(App.Password, Password);
                            // Leaves ChangePasswordPage once the change succeeds.
                            Application.Current.MainPage.Navigation.PopAsync();
                        }
                        else if (response != null)
                        {
                            Application.Current.MainPage.DisplayAlert("Alert", response.message, "Ok");
                        }
                    }
                    catch (Exception) { }
                    finally
                    {
                        IsBusy = false;
                    }
                });
                
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Checks the edited names and phone, then sends them to UPDATE_PROFILE. App.CurrentUser
        /// changes only after the server reports success.
        /// </summary>
        void UpdateProfile()
        {
            try
            {
                if (IsBusy )
                    return;
                IsBusy = true;
                // Despite its name, this becomes true when any check fails, and it stops the
                // request from being sent.
                var hasValue = false;
                
                if (string.IsNullOrEmpty(FirstName) )
                {
                    hasValue = true;
                    IsFirstNameRequired = true;
                }
                if (string.IsNullOrEmpty(LastName) )
                {
                    hasValue = true;
                    IsLastNameRequired = true;
                }
                // Flags an empty phone number or one under 10 characters. For example, "555123" (6
                // characters) is flagged and "5551234567" (10) passes. Only the length is checked,
                // not the characters.
                if (string.IsNullOrEmpty(PhoneNumber) || (!string.IsNullOrEmpty(PhoneNumber) && PhoneNumber.Length < 10 ))
                {
                    hasValue = true;
                    IsPhoneNumberRequired = true;
                }
                

                if (!hasValue)
                {
                    // The email comes from App.CurrentUser, not from the Email property, so edits
                    // to Email are not sent. The country code is fixed at "+1".
                    UpdateProfile req = new UpdateProfile()
                    {
                        CountryCode = "+1",
                        Email = App.CurrentUser.Email,
                        FirstName = FirstName,
                        LastName = LastName,
                        Phone = PhoneNumber,
                        UserId = App.CurrentUser.UserId,
                    };
                    ServiceCaller.CallHostService<UpdateProfile, ResponseBaseClass>(req, HostServices.UPDATE_PROFILE, response =>
                    {
                        try
                        {
                            if (response != null && response.success)
                            {
                                Application.Current.MainPage.DisplayAlert("Success", response.message, "Ok");
                                // Keeps the in-memory user in step with the server. UserName is
                                // then rebuilt; for example, "Ann" and "Lee" give "Ann Lee".
                                App.CurrentUser.FirstName = FirstName;
                                App.CurrentUser.LastName = LastName;
                                App.CurrentUser.Phone = PhoneNumber;
                                UserName = App.CurrentUser.FirstName + " " + App.CurrentUser.LastName;
                            }
                            else if (response != null)
                            {
                                Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                            }
                        }
                        catch (Exception) { }
                        finally
                        {
                            IsBusy = false;
                        }
                    });
                }
                else
                {
                    // When no request is sent, IsBusy is cleared here because no callback will
                    // run.
                    IsBusy = false;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Asks for confirmation, then sends the current profile to DELETE_PROFILE. On success it
        /// tears down the session the same way LogOutCommand does.
        /// </summary>
        async Task DeleteMethod()
        {
            try
            {
                // IsBusy is checked before the dialog but set only after the user confirms. A
                // second tap while the dialog is open can therefore open another dialog.
                if (IsBusy)
                    return;
                var CumfirmBox = await Application.Current.MainPage.DisplayAlert("Delete Account", "are you sure you want to delete account?", "Ok", "Cancel");
                if (CumfirmBox == true)
                {
                    IsBusy = true;
                    // Reuses the UpdateProfile payload; only the service endpoint sets this
                    // request apart from a profile update.
                    UpdateProfile req = new UpdateProfile()
                    {
                        CountryCode = "+1",
                        Email = App.CurrentUser.Email,
                        FirstName = FirstName,
                        LastName = LastName,
                        Phone = PhoneNumber,
                        UserId = App.CurrentUser.UserId,
                    };
                    // The callback's finally clears IsBusy whatever the response is.
                    await ServiceCaller.CallHostService<UpdateProfile, ResponseBaseClass>(req, HostServices.DELETE_PROFILE, response =>
                    {
                        try
                        {
                            if (response != null && response.success)
                            {
                                // Beyond the logout steps, also blanks the saved value under the
                                // App.UserName key in Application.Properties and persists it.
                                // Otherwise that value would survive the deleted account.
                                App.CurrentUser = null;
                                Application.Current.MainPage = new LoginPage()
                                {
                                    BindingContext = new LoginPageViewModel(false, null, null),
                                };
                                Xamarin.Essentials.SecureStorage.Remove(App.Password);
                                Application.Current.Properties[App.UserName] = string.Empty;
                                Application.Current.SavePropertiesAsync();

                            }
                            else if (response != null)
                            {
                                Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                            }
                        }
                        catch (Exception) { }
                        finally
                        {
                            IsBusy = false;
                        }
                    });
                }
                else
                {
                    // Cancel path; IsBusy was not set on it, so this only makes sure it stays
                    // false.
                    IsBusy = false;
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}
