/*
 * Backs a password form. Entry fields and a title are bound properties, and ResetCommand runs
 * ChangePassword, which packs CurrentPassword, Password and the signed-in user's id into a request
 * and posts it through ServiceCaller to the reset-password host service. The reply comes back in a
 * callback that shows the server's message and clears IsBusy, the flag that ties the command tap
 * to the end of the round trip.
 */
using Mint.Common;
using Mint.Model;
using Mint.View;
using System.Windows.Input;
using Xamarin.Forms;

namespace Mint.ViewModel
{
    /// <summary>
    /// Backs both the change-password screen and the forgot-password entry from login; the
    /// constructor flag only picks the title.
    /// </summary>
    public class ChangePasswordViewModel : BaseViewModel
    {
        #region Member
        /// <summary>
        /// Backing fields for the bound properties; each setter goes through SetProperty so the
        /// page is notified of changes.
        /// </summary>
        string _email;
        string _password;
        string _currentPassword;
        string _emailCode;
        bool _isPasswordRequired;
        bool _isEmailRequired;
        string _title;
        bool _isFromLogin;
        /// <summary>
        /// Built on first read of ResetCommand and reused afterwards; assigning the property
        /// replaces it.
        /// </summary>
        ICommand _resetCommand;
        #endregion

        #region Constructor
        /// <summary>
        /// With isfromlogin true the title reads "Forgot Password", otherwise "Change Password".
        /// </summary>
        public ChangePasswordViewModel(bool isfromlogin = false)
        {
            IsFromLogin = isfromlogin;
            Title = isfromlogin ? "Forgot Password" : "Change Password";
        }
        #endregion

        #region Properties
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                SetProperty(ref _email, value);
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                SetProperty(ref _password, value);
            }
        }
        public string CurrentPassword
        {
            get
            {
                return _currentPassword;
            }
            set
            {
                SetProperty(ref _currentPassword, value);
            }
        }
        public string EmailCode
        {
            get
            {
                return _emailCode;
            }
            set
            {
                SetProperty(ref _emailCode, value);
            }
        }
        public bool IsPasswordRequired
        {
            get
            {
                return _isPasswordRequired;
            }
            set
            {
                SetProperty(ref _isPasswordRequired, value);
            }
        }
        public bool IsEmailRequired
        {
            get
            {
                return _isEmailRequired;
            }
            set
            {
                SetProperty(ref _isEmailRequired, value);
            }
        }
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }
        public bool IsFromLogin
        {
            get
            {
                return _isFromLogin;
            }
            set
            {
                SetProperty(ref _isFromLogin, value);
            }
        }
        #endregion

        #region ICommands
        public ICommand ResetCommand
        {
            get
            {
                // The lambda takes no parameter, so any CommandParameter the page binds is
                // ignored; all input comes from the view model's properties.
                return _resetCommand ?? (_resetCommand = new Xamarin.Forms.Command(() =>
                {
                    ChangePassword();
                }));
            }
            set { _resetCommand = value; }
        }
        #endregion

     

        #region Methods
               
        /// <summary>
        /// Sends the current and new password for the signed-in user; Email and EmailCode are not
        /// included in the request.
        /// </summary>
        private void ChangePassword()
        {
            try
            {
                // Blocks duplicate submissions until the reply callback clears IsBusy.
                if (IsBusy) return;
                IsBusy = true;
                // The request is built after IsBusy is set, so a throw here, such as from a null
                // App.CurrentUser, lands in the outer catch, which must then clear the flag.
                var model = new ChangePasswordRequest()
                {
                    CurrentPassword = CurrentPassword,
                    NewPassword = Password,
                    UserId = App.CurrentUser.UserId
                };

                // The call returns before the reply arrives, so the method ends with IsBusy still
                // true; the callback below is what releases it.
                ServiceCaller.CallHostService<ChangePasswordRequest, ResponseBaseClass>(model, HostServices.RESETPASSWORD, (response) =>
                {
                    try
                    {
                        // Both branches show the server's message the same way, so the text tells
                        // the user whether it worked.
                        if (response != null && response.success)
                        {
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                        }
                        else if (response != null)
                        {
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                        }
                    }
                    catch (System.Exception ex)
                    {
                    }
                    finally
                    {
                        // Runs for success, failure and a null response alike; a null response
                        // shows no alert but still frees the form for another try.
                        IsBusy = false;
                    }
                });
            }
            catch (System.Exception ex)
            {
                // Without this reset, a throw before the callback is registered would leave IsBusy
                // true, and the guard at the top would ignore every later tap.
                IsBusy = false;
                // The exception's own text is shown, since no server message exists on this path.
                Application.Current.MainPage.DisplayAlert("alert", ex.Message, "Ok");
            }
        }

        #endregion

    }
}
