/*
 * Loads and presents the current user's appointments. On construction it requests the user's cars,
 * and when that call ends, whether it succeeds or not, it requests the appointments and links each
 * one to its car by CarInfoId. Only booked and completed appointments are kept, each given a
 * status label and a joined address string. Selecting an appointment rebuilds PackageList from the
 * item-type products cached in productClassList. Cancelling takes two steps: a cancel command
 * stores the appointment and shows a confirmation, then the confirm command sends a cancel request
 * built from that appointment and reloads the list on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using Mint.Common;
using Mint.Model;
using Mint.View;

using Xamarin.Forms;

namespace Mint.ViewModel
{
    public class ViewAppointmentViewModel : BaseViewModel
    {


        #region Property

        #region List
        /// <summary>
        /// Filled by LoadCarList and read by LoadAppointment to attach cars. If the car call fails
        /// it is never filled, and every appointment's CarInfo is then null.
        /// </summary>
        ObservableCollection<CarClass> carList;
        private ObservableCollection<AppointmentViewList> _appointmentList;
        /// <summary>
        /// The getter never returns null: a null field is replaced by a new empty collection when
        /// read.
        /// </summary>
        public ObservableCollection<AppointmentViewList> AppointmentList
        {
            get
            {
                return _appointmentList ?? (_appointmentList = new ObservableCollection<AppointmentViewList>());
            }
            set
            {
                SetProperty(ref _appointmentList, value);
            }
        }

        private ObservableCollection<ProductClass> _packageList;
        /// <summary>
        /// Holds the item products of SelectedAppointment and is rebuilt each time the selection
        /// changes.
        /// </summary>
        public ObservableCollection<ProductClass> PackageList
        {
            get
            {
                return _packageList ?? (_packageList = new ObservableCollection<ProductClass>());
            }
            set
            {
                SetProperty(ref _packageList, value);
            }
        }
        #endregion

        #region Class
        private AppointmentViewList _selectedAppointment;
        public AppointmentViewList SelectedAppointment
        {
            get
            {
                return _selectedAppointment;
            }
            set
            {
                // Change notification is raised before PackageList is rebuilt, so the new
                // selection is visible to bindings even if the rebuild fails.
                SetProperty(ref _selectedAppointment, value);
                try
                {

                    // An appointment with no products, or a missing productClassList, leaves
                    // PackageList empty rather than showing the previous appointment's.
                    if (_selectedAppointment?.AppointmentProducts != null)
                    {
                        // PackageList is emptied first and replaced after the loop, so bindings
                        // see two changes; an exception inside the loop leaves it empty.
                        PackageList = new ObservableCollection<ProductClass>();
                        var packageList = new ObservableCollection<ProductClass>();
                        foreach (var item in _selectedAppointment.AppointmentProducts)
                        {


                            // Only a product with a matching Id and item type is taken; for
                            // example, if an appointment has product ids 4 and 9 and only 4 is an
                            // item in productClassList, one package is shown.
                            var packageListResponse = productClassList?.FirstOrDefault(x => x.Id == item.ProductId && x.ProductType == Common.HostServices.ProductType.Item);

                            if (packageListResponse != null)
                            {
                                packageListResponse.IsSelected = true;
                                packageList.Add(packageListResponse);
                            }

                        }
                        PackageList = packageList;

                    }
                }
                catch (Exception)
                {
                }


            }
        }

        private ProductClass _selectedPackage;
        /// <summary>
        /// Set by AppointmentDetailCommand to the package matching the opened appointment's first
        /// product.
        /// </summary>
        public ProductClass SelectedPackage
        {
            get
            {
                return _selectedPackage;
            }
            set
            {
                SetProperty(ref _selectedPackage, value);
            }
        }

        #endregion

        #region
        /// <summary>
        /// Starts empty, then the constructor replaces it with the item-type products of
        /// App.PackageList; it becomes null if App.PackageList is null, which the ?. in the
        /// SelectedAppointment setter allows for.
        /// </summary>
        private List<ProductClass> productClassList = new List<ProductClass>();

        private string _firstName;
        /// <summary>
        /// CancelAppointment sends FirstName, LastName and Email from these properties, not from
        /// the selected appointment.
        /// </summary>
        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                SetProperty(ref _firstName, value);

            }
        }
        private bool _isVisibleBookCondition;
        /// <summary>
        /// True while the cancel confirmation is shown: the two cancel commands set it, and the
        /// confirm and dismiss commands clear it.
        /// </summary>
        public bool IsVisibleBookCondition
        {
            get
            {
                return _isVisibleBookCondition;
            }
            set
            {
                SetProperty(ref _isVisibleBookCondition, value);

            }
        }




        private string _lastName;
        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                SetProperty(ref _lastName, value);
            }
        }


        private string _email;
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

        private bool _isCancelVisible;

        /// <summary>
        /// Flipped by CancelCommand on each execution.
        /// </summary>
        public bool IsCancelVisible
        {
            get
            {
                return _isCancelVisible;
            }
            set
            {
                SetProperty(ref _isCancelVisible, value);
            }
        }
        #endregion

        #endregion
        #region Command
        /// <summary>
        /// Each command is created on first read and cached in its field; assigning through a
        /// setter replaces the cached command.
        /// </summary>
        private ICommand _profileCommand;
        public ICommand ProfileCommand
        {
            get
            {
                // Opens the profile page with a fresh ProfileViewModel; the push is not awaited.
                return _profileCommand ?? (_profileCommand = new Command(() => Application.Current.MainPage.Navigation.PushAsync(new ProfilePage() { BindingContext = new ProfileViewModel() })));
            }
            set { _profileCommand = value; }
        }
        private ICommand _homeCommand;
        public ICommand HomeCommand
        {
            get
            {
                // Pops back to the first page on the navigation stack.
                return _homeCommand ?? (_homeCommand = new Command(() => Application.Current.MainPage.Navigation.PopToRootAsync()));
            }
            set { _homeCommand = value; }
        }

        private ICommand _appointmentDetailCommand;

        public ICommand AppointmentDetailCommand
        {
            get
            {
                // The command parameter is the tapped appointment.
                return _appointmentDetailCommand ?? (_appointmentDetailCommand = new Command<AppointmentViewList>((obj) =>
                {
                    try
                    {
                        // Assigning through the property rebuilds PackageList before the detail
                        // page opens.
                        SelectedAppointment = obj;
                        // The first product of the appointment sets SelectedPackage; with no
                        // products or no package list it stays empty and the page still opens.
                        SelectedPackage = App.PackageList?.FirstOrDefault(x => x.Id == SelectedAppointment.AppointmentProducts.FirstOrDefault()?.ProductId);
                        // The detail page binds to this same view model, so it shares the
                        // selection, the lists and the cancel commands with the list page.
                        Application.Current.MainPage.Navigation.PushAsync(new AppointmentDetailPage() { BindingContext = this });
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
            set
            {
                _appointmentDetailCommand = value;
            }
        }

        private ICommand _editAppointmentCommand;

        public ICommand EditAppointmentCommand
        {
            get
            {
                return _editAppointmentCommand ?? (_editAppointmentCommand = new Command(() =>
                {
                    try
                    {
                        // The booking page is given a new AppointmentViewModel built from null and
                        // the current selection, so every edit starts from a fresh page and model.
                        Application.Current.MainPage.Navigation.PushAsync(new AppointmentBookPage() { BindingContext = new AppointmentViewModel(null, SelectedAppointment) });
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
            set
            {
                _editAppointmentCommand = value;
            }
        }

        private ICommand _backCommand;
        public ICommand BackCommand
        {
            get
            {
                // Pops only the top page.
                return _backCommand ?? (_backCommand = new Command(() => Application.Current.MainPage.Navigation.PopAsync()));
            }
            set { _backCommand = value; }
        }

        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new Command(async () => IsCancelVisible = !IsCancelVisible));
            }
            set
            {
                _cancelCommand = value;
            }
        }

        private ICommand _cancelAppointmentCommand;

        public ICommand CancelAppointmentCommand
        {
            get
            {
                // Stores the appointment and shows the confirmation; nothing is sent until
                // CancelConfirmAppointmentCommand runs.
                return _cancelAppointmentCommand ?? (_cancelAppointmentCommand = new Command<AppointmentViewList>(async (obj) => { IsVisibleBookCondition = true; SelectedAppointment = obj; }));
            }
            set
            {
                _cancelAppointmentCommand = value;
            }
        }

        private ICommand _cancelAcceptedAppointmentCommand;

        public ICommand CancelAcceptedAppointmentCommand
        {
            get
            {
                // Behaves the same as CancelAppointmentCommand under a separate binding name.
                return _cancelAcceptedAppointmentCommand ?? (_cancelAcceptedAppointmentCommand = new Command<AppointmentViewList>(async (obj) => { IsVisibleBookCondition = true; SelectedAppointment = obj; }));
            }
            set
            {
                _cancelAcceptedAppointmentCommand = value;
            }
        }

        private ICommand _cancelConfirmAppointmentCommand;

        public ICommand CancelConfirmAppointmentCommand
        {
            get
            {
                // Hides the confirmation first, then sends the cancel for whatever
                // SelectedAppointment holds at that moment.
                return _cancelConfirmAppointmentCommand ?? (_cancelConfirmAppointmentCommand = new Command(() => { IsVisibleBookCondition = false; CancelAppointment(); }));
            }
            set
            {
                _cancelConfirmAppointmentCommand = value;
            }
        }
        private ICommand _cancelBookCommand;

        public ICommand CancelBookCommand
        {
            get
            {
                // Hides the confirmation but leaves SelectedAppointment set.
                return _cancelBookCommand ?? (_cancelBookCommand = new Command(() => { IsVisibleBookCondition = false; }));
            }
            set { _cancelBookCommand = value; }
        }

        #endregion





        #region Constructor

        /// <summary>
        /// App.CurrentUser must already be set, because both requests read its UserId.
        /// </summary>
        public ViewAppointmentViewModel()
        {
            // Starts the chain that also loads appointments, so the constructor triggers both
            // service calls.
            LoadCarList();
            // Keeps only item-type products; a null App.PackageList leaves productClassList null.
            productClassList = App.PackageList?.Where(x => x.ProductType == Common.HostServices.ProductType.Item).ToList();
        }

        #endregion
        #region Methods

        /// <summary>
        /// IsBusy is the guard: a call made while a load is pending returns without doing anything,
        /// and the callback's finally clears the flag.
        /// </summary>
        void LoadAppointment()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            // Asks for page 0 with a page size of 100.
            var request = new AppointmentListRequest()
            {
                PagerParams = new PagerParams()
                {
                    CurrentPage = 0,
                    PageSize = 100
                },
                UserId = App.CurrentUser.UserId,
            };

            // The list is cleared before the call, so the page shows empty until the response
            // arrives. On failure it stays empty.
            AppointmentList = new ObservableCollection<AppointmentViewList>();
            ServiceCaller.CallHostService<AppointmentListRequest, AppointmentListResposne>(request, HostServices.APPOINTMENT_LIST, (response) =>
            {
                try
                {
                    if (response != null && response.success)
                    {
                        // Built separately and assigned once, so the bound list changes in a
                        // single step.
                        ObservableCollection<AppointmentViewList> appoimentList = new ObservableCollection<AppointmentViewList>();
                        if (response.data != null)
                        {
                            foreach (var item in response.data)
                            {
                                // Only booked items get IsVisibalButton; for example, a booked
                                // item shows "Booked" with its buttons, and a completed one shows
                                // "Completed" without them.
                                if (item.AppointmentStatus == (int)HostServices.AppointmentStatus.Booked)
                                {
                                    item.Status = "Booked";
                                    item.IsVisibalButton = true;
                                }
                                else if (item.AppointmentStatus == (int)HostServices.AppointmentStatus.Cancelled)
                                {
                                    item.Status = "Cancle";
                                }
                                else if (item.AppointmentStatus == (int)HostServices.AppointmentStatus.Completed)
                                {
                                    item.Status = "Completed";
                                }
                                // The parts are joined with commas and no spaces, and a null part
                                // becomes empty; for example, Address1 "A", a null City and State
                                // "C" give "A,,C".
                                item.FullAddress = item.Address1 + "," + item.City + "," + item.State;
                                // Null when carList is missing or holds no car with this id.
                                item.CarInfo = carList?.FirstOrDefault(x => x.Id == item.CarInfoId);
                                // Only booked and completed appointments are kept; cancelled ones
                                // and any other status are dropped after being labelled.
                                if (item.AppointmentStatus == (int)HostServices.AppointmentStatus.Booked || item.AppointmentStatus == (int)HostServices.AppointmentStatus.Completed)
                                {
                                    appoimentList.Add(item);
                                }
                            }

                            // Assigned only when data is non-null; a successful response with null
                            // data leaves the empty list set before the call.
                            AppointmentList = appoimentList;
                        }
                    }
                    else if (response != null)
                    {

                        // A null response has been shown by the service caller already.
                        Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                    }
                }
                finally
                {


                    IsBusy = false;

                }
            });
        }

        void LoadCarList()
        {

            try
            {
                IsBusy = true;
                // Asks for page 0 with up to 10 cars, so an appointment whose car is not among
                // them gets no CarInfo.
                var request = new CarListRequest()
                {
                    PagerParams = new PagerParams()
                    {
                        CurrentPage = 0,
                        PageSize = 10
                    },
                    UserId = App.CurrentUser.UserId,
                };


                ServiceCaller.CallHostService<CarListRequest, CarListReposne>(request, HostServices.CARLIST, (response) =>
                {

                    try
                    {
                        if (response != null && response.success)
                        {
                            // Replaces carList with the returned cars.
                            carList = response.data.ToObservableCollection();
                        }
                        else if (response != null)
                        {

                            // A null response has been shown by the service caller already; the
                            // finally still loads the appointments.
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                        }
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {

                        // IsBusy must be cleared before LoadAppointment runs, because that method
                        // returns at once while IsBusy is true.
                        IsBusy = false;
                        // Calling this in finally means appointments load even when the car call
                        // fails; they then show without their cars.
                        LoadAppointment();
                    }
                });
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Sends the whole appointment back to the cancel endpoint as a save request. Most fields
        /// come from SelectedAppointment, while the names and email come from this view model's
        /// properties and the user id from App.CurrentUser.
        /// </summary>
        void CancelAppointment()
        {
            try
            {


                // A null SelectedAppointment throws here, and the outer catch ends the call with
                // no request sent.
                var appointmentSaveRes = new AppointmentSaveRequest()
                {
                    Address1 = SelectedAppointment.Address1,
                    Amount = SelectedAppointment.TotalAmount,
                    City = SelectedAppointment.City,
                    State = SelectedAppointment.State,
                    Id = SelectedAppointment.Id,

                    TotalAmount = SelectedAppointment.TotalAmount,
                    CarInfoId = SelectedAppointment.CarInfoId,
                    FirstName = FirstName,
                    LastName = LastName,
                    PhoneNumber = SelectedAppointment.PhoneNumber,
                    PostalCode = SelectedAppointment.PostalCode,
                    UserId = App.CurrentUser.UserId,
                    AppointmentProducts = SelectedAppointment.AppointmentProducts,
                    EmailAddress = Email,
                    AppointmentDate = SelectedAppointment.AppointmentDate,
                    Address2 = SelectedAppointment.Address2,
                    Address3 = SelectedAppointment.Address3,
                    ServiceLocationTimeSlotId = SelectedAppointment.ServiceLocationTimeSlotId,
                    DiscountAmount = SelectedAppointment.DiscountAmount,
                    CountryCode = "US",
                    CountryName = "US",
                    CountryShortCode = "+1",
                };

                ServiceCaller.CallHostService<AppointmentSaveRequest, AppointmentSaveResponse>(appointmentSaveRes, HostServices.APPOINTMENT_CANCEL, (response) =>
                {
                    try
                    {
                        if (response != null && response.success)
                        {
                            // The item is removed locally first; the reload below would drop it
                            // anyway, since only booked and completed appointments are kept.
                            AppointmentList.Remove(SelectedAppointment);
                            Application.Current.MainPage.DisplayAlert("success", response.message, "Ok");
                            // Status and button flag are changed on the selection itself, which
                            // stays set after it is removed from the list.
                            SelectedAppointment.Status = "Cancle";
                            SelectedAppointment.IsVisibalButton = false;
                            LoadAppointment();

                        }
                        else if (response != null)
                        {
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                        }
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        // IsBusy is cleared whatever the response was.
                        IsBusy = false;
                    }
                });
            }
            catch (Exception)
            {


            }

        }


        #endregion
    }
}
