/*
 * Drives the login, registration, email-verification, password-reset and code-resend screens from
 * one shared view model. Each screen change swaps Application.Current.MainPage for a new page
 * whose BindingContext is this same instance, so values typed on one page (Email above all) are
 * still there on the next. Each action follows the same path: skip if IsBusy, set IsBusy, validate
 * fields and raise the matching Is…Required flags, then pass a request to
 * ServiceCaller.CallHostService and handle the response in its callback. IsBusy is cleared in that
 * callback's finally, or straight away when validation fails, so a new action can start only after
 * the last one has finished. Only a successful login leaves this view model, opening the dashboard
 * with its own DashBoaredViewModel.
 */
using Mint.Common;
using Mint.Model;
using Mint.View;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Mint.ViewModel
{
    public class LoginPageViewModel: BaseViewModel
    {
        #region Constructor
        /// <summary>
        /// With isLogin true, the given credentials are copied in and LoginMethod runs at once, so
        /// stored credentials can sign the user in without the page being used; username is also
        /// copied into Email because LoginMethod validates and sends Email, not UserName.
        /// </summary>
        public LoginPageViewModel(bool isLogin = false, string username = null, string password = null)
        {
            // App.PathData is a path markup string parsed into a Geometry with the invariant
            // culture, so number formats in it don't depend on the device locale.
            PathData = (Geometry)new PathGeometryConverter().ConvertFromInvariantString(App.PathData);
            if (isLogin)
            {
                UserName = username;
                Email = UserName;
                Password = password;
                LoginMethod();
            }
            
        }
        #endregion

        #region Propertie

        private Geometry _pathData;
        public Geometry PathData
        {
            get
            {
                return _pathData;
            }
            set
            {
                SetProperty(ref _pathData, value);
            }
        }
        private string _userName;
        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }
        private string _recoveryCode;
        public string RecoveryCode
        {
            get => _recoveryCode;
            set => SetProperty(ref _recoveryCode, value);
        }
        private bool _isRecoveryCodeRequired;
        public bool IsRecoveryCodeRequired
        {
            get { return _isRecoveryCodeRequired; }
            set { SetProperty(ref _isRecoveryCodeRequired, value); }
        }
        private string _email;
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }
        private string _password;
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        private string _emailCode;

        public string EmailCode
        {
            get { return _emailCode; }
            set { SetProperty(ref _emailCode, value); }
        }

        private string _firstName;

        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }

        private string _lastName;

        public string LastName
        {
            get { return _lastName; }
            set { SetProperty(ref _lastName, value); }
        }

        private bool _isPasswordRequired;

        public bool IsPasswordRequired
        {
            get { return _isPasswordRequired; }
            set { SetProperty(ref _isPasswordRequired, value); }
        }

        private bool _isEmailRequired;

        public bool IsEmailRequired
        {
            get { return _isEmailRequired; }
            set { SetProperty(ref _isEmailRequired, value); }
        }

        private bool _isFirstNameRequired;

        public bool IsFirstNameRequired
        {
            get { return _isFirstNameRequired; }
            set { SetProperty(ref _isFirstNameRequired, value); }
        }

        private bool _isLastNameRequired;

        public bool IsLastNameRequired
        {
            get { return _isLastNameRequired; }
            set { SetProperty(ref _isLastNameRequired, value); }
        }

        private bool _isEmailVisible;

        public bool IsEmailVisible
        {
            get { return _isEmailVisible; }
            set { SetProperty(ref _isEmailVisible, value); }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each command below is built lazily on first get and then cached, so bindings that read
        /// the property more than once get the same Command instance; a setter replaces it
        /// outright.
        /// </summary>
        private ICommand _loginCommand;
        public ICommand LoginCommand
        {
            get
            {
                return _loginCommand ?? (_loginCommand = new Command(() =>
                {
                    LoginMethod();
                }));
            }
            set { _loginCommand = value; }
        }
        private Command _registerCommand;
        public Command RegisterCommand
        {
            get
            {
                return _registerCommand ?? (_registerCommand = new Command(() =>
                {
                    RegisterUser();
                }));
            }
            set { _registerCommand = value; }
        }
        private Command _registerPageCommand;
        public Command RegisterPageCommand
        {
            get
            {
                return _registerPageCommand ?? (_registerPageCommand = new Command(() =>
                {
                    // The new page is bound to this instance rather than a fresh view model, so
                    // the Email, names and password already typed stay filled in.
                    Application.Current.MainPage = new RegisterPage()
                    {
                        BindingContext = this
                    };
                }));
            }
            set { _registerPageCommand = value; }
        }
        private Command _forgotPasswordCommand;
        public Command ForgotPasswordCommand
        {
            get
            {
                return _forgotPasswordCommand ?? (_forgotPasswordCommand = new Command(() =>
                {
                    Application.Current.MainPage = new ForgotPasswordPage()
                    {
                        BindingContext = this
                    };
                }));
            }
            set { _forgotPasswordCommand = value; }
        }
        private Command _loginPageCommand;
        public Command LoginPageCommand
        {
            get
            {
                return _loginPageCommand ?? (_loginPageCommand = new Command(() =>
                {
                    Application.Current.MainPage = new LoginPage()
                    {
                        BindingContext = this
                    };
                }));
            }
            set { _loginPageCommand = value; }
        }

        private Command _emailVerfiedCommand;
        public Command EmailVerfiedCommand
        {
            get
            {
                return _emailVerfiedCommand ?? (_emailVerfiedCommand = new Command(() =>
                {
                    VerfiedEmail();
                }));
            }
            set { _emailVerfiedCommand = value; }
        }
        private Command _resetPasswordCommand;
        /// <summary>
        /// The property name differs from its backing field: ResetCommand runs ChangePassword,
        /// which starts the reset by asking for a recovery code, while ResetCoveryCommand completes
        /// it.
        /// </summary>
        public Command ResetCommand
        {
            get
            {
                return _resetPasswordCommand ?? (_resetPasswordCommand = new Command(() =>
                {
                    ChangePassword();
                }));
            }
            set { _resetPasswordCommand = value; }
        }
        private Command _resetCoveryCommand;
        public Command ResetCoveryCommand
        {
            get 
            {
                return _resetCoveryCommand ?? (_resetCoveryCommand = new Command(() =>
                {
                    ResetRecovery();
                }));
            }
            set { _resetCoveryCommand= value; }
        }
        private Command _resentCommand;
        public Command ResentCommand
        {
            get
            {
                return _resentCommand ?? (_resentCommand = new Command(() =>
                {
                    ResendOTPMethod();
                }));
            }
            set { _resentCommand = value; }
        }

        #endregion

        #region Method
        /// <summary>
        /// Checks the fields in turn and raises the flag for each one that fails, so every invalid
        /// field is marked in one pass instead of stopping at the first; the request is only sent
        /// if all pass.
        /// </summary>
        private void RegisterUser()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            bool isError = false;
            if (string.IsNullOrEmpty(Email))
            {
                isError = true;
                IsEmailRequired = true;
            }
            // ValidateEmail is only reached for a non-empty value, so a blank email is flagged
            // once by the check above and never passed to it.
            if (!string.IsNullOrEmpty(Email) && !ValidateEmail(Email))
            {
                isError = true;
                IsEmailRequired = true;
            }
            if (string.IsNullOrEmpty(FirstName))
            {
                isError = true;
                IsFirstNameRequired = true;
            }
            if (string.IsNullOrEmpty(LastName))
            {
                isError = true;
                IsLastNameRequired = true;
            }
            // The minimum password length is 6: "abc12" (5 chars) sets IsPasswordRequired,
            // "abc123" passes.
            if (string.IsNullOrEmpty(Password) || (!string.IsNullOrEmpty(Password) && Password.Length < 6))
            {
                isError = true;
                IsPasswordRequired = true;
            }
            if (!isError)
            {
                try
                {
                    // Email doubles as the user name, and both confirmation flags start false; the
                    // account stays unconfirmed until the code is checked in VerfiedEmail.
                    var request = new UserRegisterRequest()
                    {
                        UserName = Email,
                        FirstName = FirstName,
                        LastName = LastName,
                        Email = Email,
                        EmailConfirmed = false,
                        Password = Password,
                        PhoneConfirmed = false
                    };
                    ServiceCaller.CallHostService(request, HostServices.REGISTER_USER, (ResponseBaseClass response) =>
                    {
                        try
                        {
                            if (response != null && response.success)
                            {
                                // IsEmailVisible is false on this path, while the unverified-login
                                // path in LoginMethod sets it true before opening the same
                                // MobileCodePage.
                                IsEmailVisible = false;
                                Application.Current.MainPage = new MobileCodePage()
                                {
                                    BindingContext = this
                                };
                                // The alert is raised after MainPage has been replaced, so it is
                                // shown on the new code page.
                                Application.Current.MainPage.DisplayAlert("Success", response.message, "Ok");

                            }
                            else if (response != null)
                            {
                                Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                            }
                        }
                        catch (Exception)
                        {
                            // The return only leaves the callback; the finally below still runs,
                            // so IsBusy is cleared even when showing the page or alert throws.
                            return;
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    });

                }
                catch (Exception)
                {
                    // Clears IsBusy if building or sending the request throws before any callback
                    // could run.
                    IsBusy = false;
                }
            }
            else
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Sends the code from the email along with Email kept from registration or login; this
        /// works because the code page shares this instance.
        /// </summary>
        private void VerfiedEmail()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            // An empty code sends nothing and sets no flag; only IsBusy is reset so the button can
            // be pressed again.
            if (!string.IsNullOrEmpty(EmailCode))
            {
               
                // EmailConfirmed is true here, unlike the registration request, which sends it as
                // false.
                var request = new UserRegisterEmailRequest()
                {
                    UserName = Email,
                    Email = Email,
                    EmailConfirmed = true,
                    PhoneConfirmed = false,
                    EmailConfirmCode = EmailCode
                   
                };
                ServiceCaller.CallHostService(request, HostServices.VERFIED_OTP, (ResponseBaseClass response) =>
                {
                    try
                    {
                        if (response != null && response.success)
                        {                            
                            // On success the user goes back to the login page, still bound to this
                            // instance, so Email and Password are already filled in for signing
                            // in.
                            Application.Current.MainPage = new LoginPage()
                            {
                                BindingContext = this
                            };
                            Application.Current.MainPage.DisplayAlert("Success", response.message, "Ok");
                        }
                        else if (response != null)
                        {
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        IsBusy = false;
                    }
                    finally
                    {
                        IsBusy = false;
                    }

                });

            }
            else
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Validates and sends Email and Password. A successful response stores the session and
        /// opens the dashboard; a failed one clears any stored credentials and may send the user to
        /// email verification.
        /// </summary>
        private void LoginMethod()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            bool isError = false;
            if (string.IsNullOrEmpty(Email))
            {
                isError = true;
                IsEmailRequired = true;
            }
            else
            {
                Email = Email.Trim();
            }
            if (!string.IsNullOrEmpty(Email) && !ValidateEmail(Email))
            {
                isError = true;
                IsEmailRequired = true;
            }
            if (string.IsNullOrEmpty(Password) || (!string.IsNullOrEmpty(Password) && Password.Length < 6))
            {
                isError = true;
                IsPasswordRequired = true;
            }
            if (!isError)
            {
                var request = new LoginRequest()
                {
                    UserName = Email,
                    Email = Email,
                    Password = Password
                };
                ServiceCaller.CallHostService(request, HostServices.LOGIN, (LoginResponse response) =>
                {
                    try
                    {
                        if (response != null && response.success)
                        {
                            //set properties for login user
                            Application.Current.Properties[App.UserName] = Email;
                            // The user name is kept in the app's Properties, while the password is
                            // removed from there and written to SecureStorage instead.
                            Application.Current.Properties.Remove(App.Password);
                            // SetAsync and SavePropertiesAsync return tasks that aren't awaited,
                            // so the code below runs without waiting for either write to finish.
                            SecureStorage.SetAsync(App.Password, Password);
                            Application.Current.SavePropertiesAsync();
                            // CurrentUser has to be set before DeviceRegister, which reads
                            // App.CurrentUser.UserId for its request.
                            App.CurrentUser = response;
                            DeviceRegister();
                            // The dashboard is wrapped in a NavigationPage and gets its own view
                            // model, so this instance isn't used once the user is signed in.
                            Application.Current.MainPage = new NavigationPage(new DashBoaredPage()
                            {
                                BindingContext = new DashBoaredViewModel()
                            });
                        }
                        else if (response != null)
                        {
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                            // On any failed login the stored user name is blanked and the secure
                            // password removed, so a later start doesn't reuse credentials that
                            // were just rejected.
                            Application.Current.Properties[App.UserName] = string.Empty;
                            SecureStorage.Remove(App.Password);
                            // Reaching the verification page depends on an exact match with the
                            // server's message text; any other wording, even a changed letter or
                            // space, leaves the user on the current page with only the alert.
                            if (response.message == "Your account is not verified, Please verify it to enjoy service")
                            {
                                IsEmailVisible = true;
                                Application.Current.MainPage = new MobileCodePage()
                                {
                                    BindingContext = this
                                };
                            }
                            

                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
            else
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// device register end point call
        /// </summary>
        private void DeviceRegister()
        {
            // Collects the device's details through Xamarin.Essentials, together with the token
            // and id held on App, and links them to the user who just signed in.
            var request = new RegisterUserDeviceInfo()
            {
                DeviceMake = DeviceInfo.Manufacturer,
                DeviceModel = DeviceInfo.Model + ":" + DeviceInfo.Name,
                DeviceOsversion = DeviceInfo.VersionString,
                DeviceToken = App.DeviceToken,
                DeviceId = App.DeviceId,
                DeviceType = DeviceInfo.DeviceType.ToString(),
                UserId = App.CurrentUser.UserId
            };
            // Nothing is shown on success; an alert appears only when the server returns a
            // response with success false.
            ServiceCaller.CallHostService(request, HostServices.DEVICEREGISTER, (ResponseBaseClass response) =>
            {
                try
                {
                    if (response != null && !response.success)
                    {
                        Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                    }
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    // Clears IsBusy a second time, since this callback can run after LoginMethod's
                    // own finally has already reset it.
                    IsBusy = false;
                }
            });
        }

        #region PasswordChange
        /// <summary>
        /// Sends only the email address to start a password reset; no recovery code or new password
        /// is asked for at this step.
        /// </summary>
        private void ChangePassword()
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                bool isError = false;
                // Because of short-circuiting, ValidateEmail runs only for a non-empty Email, and
                // either failure marks the same IsEmailRequired flag.
                if (string.IsNullOrEmpty(Email) || !ValidateEmail(Email))
                {
                    isError = true;
                    IsEmailRequired = true;
                }
                if (!isError)
                {
                    var request = new ResetPasswordFirstRequest()
                    {
                        Email = Email
                    };
                    ServiceCaller.CallHostService(request, HostServices.RESETPASSWORD, (ResponseBaseClass response) =>
                    {
                        try
                        {
                            if (response != null && response.success)
                            {
                                // The recovery-code page shares this instance, so ResetRecovery
                                // can send the same Email without asking for it again.
                                Application.Current.MainPage = new RecoveryCodePage()
                                {
                                    BindingContext = this
                                };
                            }
                            else if (response != null)
                            {
                                Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                            }
                        }
                        catch (Exception)
                        {
                            return;
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    });
                }
                else
                {
                    IsBusy = false;
                }
            }
            catch (Exception)
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Completes the reset with the recovery code and a new password of at least 6 characters;
        /// Email is not checked again here and is sent as it stood after ChangePassword.
        /// </summary>
        private void ResetRecovery()
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                bool isError = false;
                if (string.IsNullOrEmpty(RecoveryCode))
                {
                    isError = true;
                    IsRecoveryCodeRequired= true;
                }
                if (string.IsNullOrEmpty(Password) || (!string.IsNullOrEmpty(Password) && Password.Length < 6))
                {
                    isError = true;
                    IsPasswordRequired = true;
                }
                if (!isError)
                {
                    var request = new ResetPasswordRequest()
                    {
                        Email = Email,
                        Recoverycode = RecoveryCode,
                        Password = Password
                    };
                    ServiceCaller.CallHostService(request, HostServices.RESETPASSWORDWITHCODE, (ResponseBaseClass response) =>
                    {
                        try
                        {
                            if (response != null && response.success)
                            {
                                // The alert is raised before MainPage is replaced, so it belongs
                                // to the recovery-code page while the login page takes over.
                                Application.Current.MainPage.DisplayAlert("success", response.message, "Ok");
                                // Going back to login with this instance leaves the new password
                                // in Password, ready for signing in.
                                Application.Current.MainPage = new LoginPage()
                                {
                                    BindingContext = this
                                };
                            }
                            else if (response != null)
                            {
                                Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                            }
                        }
                        catch (Exception)
                        {
                            return;
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    });
                }
                else
                {
                    // Any exception outside the service callback is swallowed by the outer catch
                    // below, which, unlike ChangePassword's, leaves IsBusy as it is.
                    IsBusy = false;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// resent OTP
        /// </summary>
        private void ResendOTPMethod()
        {
            // Asks the server to send the email code again for the current Email.
            try
            {
                // This method returns early while busy but never sets IsBusy itself; the
                // callback's finally still sets it to false when the response arrives.
                if (IsBusy)
                {
                    return;
                }

                // A LoginRequest is reused with only Email and UserName filled in; no password
                // goes with a resend.
                var request = new LoginRequest()
                {
                    Email = Email,
                    UserName = Email
                };
                ServiceCaller.CallHostService(request, HostServices.SEND_EMAIL_OTP, (ResponseBaseClass response) =>
                {
                    try
                    {
                        if (response != null && response.success)
                        {
                            // Both outcomes only show the server's message and leave the current
                            // page in place, so the user can enter the new code on the same
                            // screen.
                            Application.Current.MainPage.DisplayAlert("success", response.message, "Ok");
                        }
                        else if (response != null)
                        {
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
            catch (Exception)
            {

            }
        }



        #endregion

        #endregion
    }
}
