/*
 * Runs a multi-step flow for booking a vehicle service appointment, or for editing one when an
 * existing appointment is passed in. The steps go from picking or adding a car, to personal
 * details and address, to a date and time slot at a service centre, then optional extras, a
 * preview, and finally accepting conditions before the booking or update is sent. A set of boolean
 * panel flags, the Progress text and four box colours describe the current step. The forward
 * commands and PerosnalMethodSaveAsync set them, and BackCommand reverses them. Server work goes
 * through ServiceCaller with callbacks, and IsBusy keeps overlapping requests out. The personal
 * step sets selectedServiceCentre, which LoadAppointmentslot needs, and the SelectedDate setter
 * triggers that slot load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Mint.Common;
using Mint.Model;
using Mint.View;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

using Location = Xamarin.Essentials.Location;

namespace Mint.ViewModel
{
    /// <summary>
    /// One instance drives one flow. A non-null selectedappointmentView puts the whole flow in edit
    /// mode: it controls how the constructor prefills the fields, which car LoadCarList ticks, and
    /// whether BookCommand saves a new appointment or updates that one.
    /// </summary>
    public class AppointmentViewModel : BaseViewModel
    {
        #region private variable

        /// <summary>
        /// Records whether the car step was left with an existing car ticked. BackCommand reads it
        /// from the personal panel to choose between the car list and the add-car form.
        /// </summary>
        bool isCarSlected;
        /// <summary>
        /// True when PackageList holds at least one extra. It decides whether the extras step
        /// follows the time slot, and which step and Progress value BackCommand returns to around
        /// it.
        /// </summary>
        private bool isAdditonalProduct;
        /// <summary>
        /// Holds the last GPS fix from GetCurrentLocation and is cleared when the location switch
        /// is turned off. Its coordinates go into the save and edit requests, and empty strings are
        /// sent when it is null. PerosnalMethodSaveAsync declares its own local of the same name
        /// for the geocoded postal code, and that local does not touch this field.
        /// </summary>
        Location location;
        /// <summary>
        /// The appointment being edited, or null for a new booking. BookCommand reads it to choose
        /// between EditBookAppointment and BookAppointment.
        /// </summary>
        private AppointmentViewList selectedappointmentView;
        /// <summary>
        /// The numeric total of the package plus ticked extras. BookPreviewCommand and
        /// SelectedAdditionalProductCommand compute it, the requests send it, and the TotalAmount
        /// string property shows the same value with a dollar sign.
        /// </summary>
        private decimal totalAmount;
        #endregion

        /// <summary>
        /// Both parameters are optional. productClass is the service package for a new booking. In
        /// edit mode it is replaced by a package built from the appointment's ServiceItem product,
        /// so the passed value is ignored.
        /// </summary>
        public AppointmentViewModel(ProductClass productClass=null,AppointmentViewList appointmentViewList=null)
        {
            // The first three step boxes start white. BoxViewFourthColor stays null until
            // BackCommand sets it.
            _boxViewFirstColor = "#FFFFFF";
            _boxViewSeconndColor = "#FFFFFF";
            _boxViewThirdColor = "#FFFFFF";

            // The flow opens at the car step, so Progress is 25%. AcceptOpacity 0.6 marks the
            // conditions as not yet all accepted, and BookCommand acts only when it is exactly 1.
            _progress = "25%";
            _acceptOpacity = 0.6;
            // Created up front so the booking methods can search it even if no slot response has
            // arrived yet.
            AllTimeslotList = new List<TimeSlotClass>();
            try
            {
                // Both calls only start server requests and return at once. The car list and debug
                // flags are filled in later, inside their callbacks.
                LoadCarList();
                LoadDebugMode();

                // For a new booking, the name, email and phone come from the signed-in user, and
                // the address fields start empty. In edit mode the appointment's values overwrite
                // these just below.
                FirstName = App.CurrentUser.FirstName;
                LastName = App.CurrentUser.LastName;
                Email = App.CurrentUser.Email;
                PhoneNumber = App.CurrentUser.Phone;

                this.selectedappointmentView = appointmentViewList;
                if(appointmentViewList != null)
                {
                    // The appointment's ServiceItem product is its main package, and its Item
                    // products are the extras. If there is no ServiceItem product, building
                    // getProduct below throws, and the catch shows the exception message instead.
                    var getServicingProduct = this.selectedappointmentView.AppointmentProducts
                    .FirstOrDefault(x => x.ProductType == HostServices.ProductType.ServiceItem);
                    this.FirstName = appointmentViewList.FirstName;
                    this.LastName = appointmentViewList.LastName;
                    this.Email = appointmentViewList.EmailAddress;
                    this.Address = appointmentViewList.Address1;
                    this.City = appointmentViewList.City;
                    this.State = appointmentViewList.State;
                    this.ZipCode = appointmentViewList.PostalCode;
                    this.PhoneNumber = appointmentViewList.PhoneNumber;
                    this.SelectedPackageList = new ObservableCollection<ProductClass>();
                    List<ProductClass> addtionalProduct = new List<ProductClass>();
                    // Each extra is copied into a ProductClass whose Id is the product's
                    // ProductId. That lets it match catalogue entries by Id when PackageList ticks
                    // are set further down.
                    foreach (var d in appointmentViewList.AppointmentProducts
           .Where(x => x.ProductType == HostServices.ProductType.Item))
                    {
                        addtionalProduct.Add(new ProductClass
                        {
                            DiscountAmount = d.DiscountAmount,
                            Description = d.Description,
                            Amount = d.Amount,
                            CreateDate = d.CreateDate,
                            DiscountPercentage = d.DiscountPercentage,
                            DisplayAMount = d.DisplayAMount,
                            Id = d.ProductId,
                            IsActive = d.IsActive,
                            IsSelected = d.IsSelected,
                            IsVisibalDescp=d.IsVisibalDescp,
                            ModifiedDate = d.ModifiedDate,
                            Name = d.Name,
                            ProductFeatures = d.ProductFeatures,
                            ProductType = d.ProductType,
                            TotalAmount = d.TotalAmount
                        });

                    }
                    // Replaces the empty list made just above with the copied extras.
                    this.SelectedPackageList = addtionalProduct?.ToObservableCollection();

                    // This centre carries only the postal code, which is the one field
                    // LoadAppointmentslot reads. It is assigned before SelectedDate because the
                    // date setter starts a slot request that needs a centre.
                    selectedServiceCentre = new ServiceCentreLocation { ServiceLocationPostalCode = appointmentViewList.PostalCode };
                    // Setting the date runs the setter, which clears the slot list and selection
                    // and asks the server for the slots on the appointment's date at that postal
                    // code.
                    this.SelectedDate = appointmentViewList.AppointmentDate;
                    this.CalendarViewModel = new CalendarPageViewModel(appointmentViewList.AppointmentDate, true, this);
                   
                    // Rebuilds the main package from the appointment's ServiceItem product, with
                    // Id taken from ProductId, so it can be priced and sent like a catalogue
                    // package.
                    var getProduct = new ProductClass
                    {
                        Id = getServicingProduct.ProductId,
                        TotalAmount = getServicingProduct.TotalAmount,
                        ProductType = getServicingProduct.ProductType,
                        Amount = getServicingProduct.Amount,
                        CreateDate = getServicingProduct.CreateDate,
                        Description = getServicingProduct.Description,
                        DiscountAmount = getServicingProduct.DiscountAmount,
                        DiscountPercentage = getServicingProduct.DiscountPercentage,
                        DisplayAMount = getServicingProduct.DisplayAMount,
                        ImageUrl = getServicingProduct.ImageUrl,
                        Name = getServicingProduct.Name
                    };
                    // Reassigning the parameter makes the later SelectedPackage = productClass
                    // keep this package and not the caller's null.
                    productClass = getProduct;
                    this.SelectedPackage = getProduct;
                }
                else
                {
                    this.CalendarViewModel = new CalendarPageViewModel(DateTime.Today, true, this);
                }
                // Both new and edit flows open on the car step.
                FirstStep = true;
                this.SelectedPackage = productClass;
                // Only Item products from the app-wide catalogue are offered as extras. If
                // App.PackageList is null this stores null, and the getter then hands back a fresh
                // empty collection.
                this.PackageList = App.PackageList?.Where(x => x.ProductType == HostServices.ProductType.Item)?.ToObservableCollection();
                // The extras start ticked as they are in the appointment being edited, and unticked
                // for a new booking.
                PackageList?.ToList().ForEach(x => x.IsSelected = SelectedPackageList?.Any(s => s.Id == x.Id) == true);

                // For example, three extras give true and the extras step is shown. An empty or
                // null catalogue gives false, and the flow goes from the time slot straight to the
                // preview.
                isAdditonalProduct = PackageList != null && PackageList?.Count > 0 ? true : false;

                // All three conditions start unticked. BookCommand stays inactive until
                // CondtionListUpdateCommand has ticked each one and AcceptOpacity has reached 1.
                this.ConditionList = new ObservableCollection<AppointmentCondition>();
                List<AppointmentCondition> conditions = new List<AppointmentCondition>();
                // Ids 1 to 3 only tell the rows apart. Text and SubText hold the two parts of each
                // condition's wording.
                conditions.Add(new AppointmentCondition
                {
                    Id = 1,
                    IsSelected = false,
                    Text =
                    " I will remove any breakables, valuables or child restraint systems from my vehicle prior to the crews' arrival. ",
                    SubText =
                    " I know that any compartments filled with personal items or child restraint systemes left in the vehicle will be worked around, as Brightway Teams can not remove these items and place them back in for liability reasons."

                });
                conditions.Add(new AppointmentCondition
                {
                    Id = 2,
                    IsSelected = false,
                    Text = "I will make sure any heavy caked on dirt, dust or mud will be removed prior to the crews' arrival. ",
                    SubText = "I understand that Brightway Auto Care does a hand wash, hand wax, and hand polish of my exterior. Due to them providing services at residential homes and business parking lots I understand that, to refrain from overspray on other vehicles or leaving dirt residue behind, that I need to do a quick rinse off of heavy caked on dirt, dust or mud prior to the arrival. "
                });

                conditions.Add(new AppointmentCondition
                {
                    Id = 3,
                    IsSelected = false,
                    Text = "The vehicle I have scheduled is not excessive. ",
                    SubText = "I understand that Brightway Auto Care's two flat-rate all-inclusive packages are reserved for everyday vehicles that are not excessive. 'Excessive' is any vehicle that may require additional team members or added appointment times to provide a Brightway Quality finished result i.e. a ranch truck, oil field truck, offroading vehicle, excessively dirty SUV, etc. If you know or are unsure if your vehicle is considered excessive please feel free to send our customer support team pictures for more details or an accurate quote: customerservice@brightwayautocare.example"
                });



                // Replaces the empty collection created above with the three conditions.
                ConditionList = conditions.ToObservableCollection();
            }
            catch (Exception ex)
            {

                // Any exception while prefilling is shown with its message, and the alert is not
                // awaited. Properties set before the failure keep their values.
                Application.Current.MainPage.DisplayAlert("alert", ex.Message, "Ok");
            }



        }

        #region Properties
      
        #region New

        /// <summary>
        /// The main service package. Its Amount is the base of every total, and it is sent as the
        /// first AppointmentProduct in both requests.
        /// </summary>
        private ProductClass _selectedPackage;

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


        /// <summary>
        /// Display text of the total, such as "$75" when totalAmount is 75.
        /// </summary>
        private string _totalAmount;

        public string TotalAmount
        {
            get
            {
                return _totalAmount;
            }
            set
            {
                SetProperty(ref _totalAmount, value);
            }
        }
        /// <summary>
        /// FirstStep, IsAddVehicalePanel, IsPersonalInfromationPanel, IsServicesDatePicker,
        /// IsAdditioanlProdcut and IsPreviewPage are the step flags. The commands set them
        /// together, and BackCommand tests them in that order, so the first true flag decides where
        /// Back goes.
        /// </summary>
        private bool _firstStep;
        public bool FirstStep
        {
            get
            {
                return _firstStep;
            }
            set
            {
                SetProperty(ref _firstStep, value);
            }
        }
        private bool _secondStep;
        public bool SecondStep
        {
            get
            {
                return _secondStep;
            }
            set
            {
                SetProperty(ref _secondStep, value);
            }
        }
        private bool _isPersonalInfromationPanel;

        public bool IsPersonalInfromationPanel
        {
            get
            {
                return _isPersonalInfromationPanel;
            }
            set
            {
                SetProperty(ref _isPersonalInfromationPanel, value);
            }
        }
        private bool _iSAddVehicalePanel;

        public bool IsAddVehicalePanel
        {
            get
            {
                return _iSAddVehicalePanel;
            }
            set
            {
                SetProperty(ref _iSAddVehicalePanel, value);
            }
        }
        private bool _isServicesDatePicker;

        public bool IsServicesDatePicker
        {
            get
            {
                return _isServicesDatePicker;
            }
            set
            {
                SetProperty(ref _isServicesDatePicker, value);
            }
        }
        private bool _isAdditioanlProdcut;

        public bool IsAdditioanlProdcut
        {
            get
            {
                return _isAdditioanlProdcut;
            }
            set
            {
                SetProperty(ref _isAdditioanlProdcut, value);
            }
        }
        private bool _isPreviewPage;

        public bool IsPreviewPage
        {
            get
            {
                return _isPreviewPage;
            }
            set
            {
                SetProperty(ref _isPreviewPage, value);
            }
        }



        private ObservableCollection<CarClass> _carList;

        public ObservableCollection<CarClass> CarList
        {
            get
            {
                // This getter and the other lazy collection getters never return null. A null that
                // was set is replaced by a new empty collection on the next read.
                return _carList ?? (_carList = new ObservableCollection<CarClass>());
            }
            set
            {
                SetProperty(ref _carList, value);
            }
        }
        

        private ObservableCollection<AppointmentCondition> _conditionList;

        public ObservableCollection<AppointmentCondition> ConditionList
        {
            get
            {
                return _conditionList ?? (_conditionList = new ObservableCollection<AppointmentCondition>());
            }
            set
            {
                SetProperty(ref _conditionList, value);
            }
        }

        /// <summary>
        /// The calendar page's view model, created with this view model passed in.
        /// PerosnalMethodSaveAsync recreates it, starting from today, each time a new booking
        /// passes validation.
        /// </summary>
        private CalendarPageViewModel _calendarPageViewModel;

        public CalendarPageViewModel CalendarViewModel
        {
            get
            {
                return _calendarPageViewModel;
            }
            set
            {
                SetProperty(ref _calendarPageViewModel, value);
            }
        }

        private ObservableCollection<ProductClass> _perfumeList;

        public ObservableCollection<ProductClass> PerfumeList
        {
            get
            {
                return _perfumeList ?? (_perfumeList = new ObservableCollection<ProductClass>());
            }
            set
            {
                SetProperty(ref _perfumeList, value);
            }
        }
        private ObservableCollection<ProductClass> _trimRestoreList;

        public ObservableCollection<ProductClass> TrimRestoreList
        {
            get
            {
                return _trimRestoreList ?? (_trimRestoreList = new ObservableCollection<ProductClass>());
            }
            set
            {
                SetProperty(ref _trimRestoreList, value);
            }
        }
        private ObservableCollection<ProductClass> _flowerist;

        public ObservableCollection<ProductClass> Flowerist
        {
            get
            {
                return _flowerist ?? (_flowerist = new ObservableCollection<ProductClass>());
            }
            set
            {
                SetProperty(ref _flowerist, value);
            }
        }
        /// <summary>
        /// The four box colours hold colour strings. The step commands switch them between
        /// "#FFFFFF" and "#3c4442" along with Progress.
        /// </summary>
        private string _boxViewFirstColor;

        public string BoxViewFirstColor
        {
            get
            {
                return _boxViewFirstColor;
            }
            set
            {
                SetProperty(ref _boxViewFirstColor, value);
            }
        }
        private string _boxViewSeconndColor;

        public string BoxViewSeconndColor
        {
            get
            {
                return _boxViewSeconndColor;
            }
            set
            {
                SetProperty(ref _boxViewSeconndColor, value);
            }
        }
        private string _boxViewThirdColor;

        public string BoxViewThirdColor
        {
            get
            {
                return _boxViewThirdColor;
            }
            set
            {
                SetProperty(ref _boxViewThirdColor, value);
            }
        }
        private string _boxViewFourthColor;

        public string BoxViewFourthColor
        {
            get
            {
                return _boxViewFourthColor;
            }
            set
            {
                SetProperty(ref _boxViewFourthColor, value);
            }
        }
        /// <summary>
        /// Progress text for the current step. The code here uses 25%, 50%, 70%, 75% and 100%.
        /// </summary>
        private string _progress;

        public string Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                SetProperty(ref _progress, value);
            }
        }
        /// <summary>
        /// LoadCarList sets this to true when the user has exactly one car, and sets
        /// IsVisibaleCarList when there are more.
        /// </summary>
        private bool _isVisibaleCar;

        public bool IsVisibaleCar
        {
            get
            {
                return _isVisibaleCar;
            }
            set
            {
                SetProperty(ref _isVisibaleCar, value);
            }
        }
        private bool _isVisibaleCarList;

        public bool IsVisibaleCarList
        {
            get
            {
                return _isVisibaleCarList;
            }
            set
            {
                SetProperty(ref _isVisibaleCarList, value);
            }
        }
        private string _carModel;

        public string CarModel
        {
            get
            {
                return _carModel;
            }
            set
            {
                SetProperty(ref _carModel, value);
            }
        }
        private string _carYear;

        public string CarYear
        {
            get
            {
                return _carYear;
            }
            set
            {
                SetProperty(ref _carYear, value);
            }
        }
        private string _carMaker;

        public string CarMaker
        {
            get
            {
                return _carMaker;
            }
            set
            {
                SetProperty(ref _carMaker, value);
            }
        }
        private string _carColor;

        public string CarColor
        {
            get
            {
                return _carColor;
            }
            set
            {
                SetProperty(ref _carColor, value);
            }
        }
        private string _carRegNumber;

        public string CarRegNumber
        {
            get
            {
                return _carRegNumber;
            }
            set
            {
                SetProperty(ref _carRegNumber, value);
            }
        }

        private bool _isCarRegNumber;

        public bool IsCarRegNumber
        {
            get
            {
                return _isCarRegNumber;
            }
            set
            {
                SetProperty(ref _isCarRegNumber, value);
            }
        }

        /// <summary>
        /// The car whose Id becomes CarInfoId in the save request. The edit request also sends its
        /// details.
        /// </summary>
        private CarClass _selectedCar;

        public CarClass SelectedCar
        {
            get
            {
                return _selectedCar;
            }
            set
            {
                SetProperty(ref _selectedCar, value);
            }
        }
        private string _firstName;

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
        /// <summary>
        /// PerosnalMethodSaveAsync sets this and the other Is...Required flags to true for each
        /// missing or invalid field. This class only ever sets them to true.
        /// </summary>
        private bool _isFirstName;

        public bool IsFirstNameRequired
        {
            get
            {
                return _isFirstName;
            }
            set
            {
                SetProperty(ref _isFirstName, value);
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

        private bool _isLastName;

        public bool IsLastNameRequired
        {
            get
            {
                return _isLastName;
            }
            set
            {
                SetProperty(ref _isLastName, value);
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
        private bool _isEmailRequired;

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

        private string _phoneNumber;

        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }
            set
            {
                SetProperty(ref _phoneNumber, value);
            }
        }
        private bool _isPhoneNumber;

        public bool IsPhoneNumberRequired
        {
            get
            {
                return _isPhoneNumber;
            }
            set
            {
                SetProperty(ref _isPhoneNumber, value);
            }
        }
        private string _address;

        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                SetProperty(ref _address, value);
            }
        }

        private bool _isAddress;

        public bool IsAddressRequired
        {
            get
            {
                return _isAddress;
            }
            set
            {
                SetProperty(ref _isAddress, value);
            }
        }
        private string _city;

        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                SetProperty(ref _city, value);
            }
        }
        private bool _isCityRequired;

        public bool IsCityRequired
        {
            get
            {
                return _isCityRequired;
            }
            set
            {
                SetProperty(ref _isCityRequired, value);
            }
        }
        private string _zipCode;

        public string ZipCode
        {
            get
            {
                return _zipCode;
            }
            set
            {
                SetProperty(ref _zipCode, value);
            }
        }
        private bool _isZipCodeRequired;

        public bool IsZipCodeRequired
        {
            get
            {
                return _isZipCodeRequired;
            }
            set
            {
                SetProperty(ref _isZipCodeRequired, value);
            }
        }
        /// <summary>
        /// A multi-line list of placemark fields with labels, built by GetCurrentLocation.
        /// </summary>
        private string _fullAddress;

        public string FullAddress
        {
            get
            {
                return _fullAddress;
            }
            set
            {
                SetProperty(ref _fullAddress, value);
            }
        }
        private string _state;

        public string State
        {
            get
            {
                return _state;
            }
            set
            {
                SetProperty(ref _state, value);
            }
        }

        private bool _isStateRequired;

        public bool IsStateRequired
        {
            get
            {
                return _isStateRequired;
            }
            set
            {
                SetProperty(ref _isStateRequired, value);
            }
        }
        /// <summary>
        /// State of the use-current-location switch, flipped by GetCurrentLocationCommand.
        /// </summary>
        private bool _isCurrentLocation;

        public bool IsCurrentLocation
        {
            get
            {
                return _isCurrentLocation;
            }
            set
            {
                SetProperty(ref _isCurrentLocation, value);
            }
        }

        /// <summary>
        /// One entry per distinct slot time from the last slot response, filled by
        /// LoadAppointmentslot.
        /// </summary>
        private ObservableCollection<TimeSlotClass> _timeslotList;

        public ObservableCollection<TimeSlotClass> TimeslotList
        {
            get
            {
                return _timeslotList ?? (_timeslotList = new ObservableCollection<TimeSlotClass>());
            }
            set
            {
                SetProperty(ref _timeslotList, value);
            }
        }

        /// <summary>
        /// The tapped slot. The date setter clears it, and AdditionalProductCommand requires it
        /// before the flow can move on.
        /// </summary>
        private TimeSlotClass _selectedTimeSlot;

        public TimeSlotClass SelectedTimeSlot
        {
            get
            {
                return _selectedTimeSlot;
            }
            set
            {
                SetProperty(ref _selectedTimeSlot, value);
            }
        }
        /// <summary>
        /// The chosen date at midnight plus the slot's hours and minutes, built by
        /// BookPreviewCommand.
        /// </summary>
        private DateTime _finalDateTime;

        public DateTime FinalDateTime
        {
            get
            {
                return _finalDateTime;
            }
            set
            {
                SetProperty(ref _finalDateTime, value);
            }
        }
        /// <summary>
        /// Date and slot text shown on the preview. Both booking methods parse this string back
        /// with Convert.ToDateTime for the request's appointment date.
        /// </summary>
        private string _finalDateTimeDispaly;

        public string FinalDateTimeDispaly
        {
            get
            {
                return _finalDateTimeDispaly;
            }
            set
            {
                SetProperty(ref _finalDateTimeDispaly, value);
            }
        }
        /// <summary>
        /// Visibility of the conditions sheet. CancelBookCommand flips it, and BookCommand hides it
        /// before sending.
        /// </summary>
        private bool _isVisibleBookCondition;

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

        private ObservableCollection<CountryClass> _countryList;

        public ObservableCollection<CountryClass> CountryList
        {
            get
            {
                return _countryList ?? (_countryList = new ObservableCollection<CountryClass>());


            }
            set
            {
                SetProperty(ref _countryList, value);
            }
        }
        private ObservableCollection<ProductClass> _packageList;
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
        private ObservableCollection<ProductClass> _selectedPackageList;
        public ObservableCollection<ProductClass> SelectedPackageList
        {
            get
            {
                return _selectedPackageList ?? (_selectedPackageList = new ObservableCollection<ProductClass>());
            }
            set
            {
                SetProperty(ref _selectedPackageList, value);
            }
        }
        /// <summary>
        /// The chosen appointment day, which the calendar or the edit prefill sets.
        /// </summary>
        private DateTime? _selectedDate;

        public DateTime? SelectedDate
        {
            get
            {
                return _selectedDate;
            }
            set
            {
                // The value is stored first so LoadAppointmentslot reads the new date. A non-null
                // date discards the old slots and selection, so a slot from another day cannot
                // carry over. Exceptions from the reload are swallowed.
                SetProperty(ref _selectedDate, value);
                try
                {
                    if (value != null)
                    {
                        TimeslotList = new ObservableCollection<TimeSlotClass>();
                        SelectedTimeSlot = null;
                        LoadAppointmentslot();
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }
        /// <summary>
        /// When true, LoadAppointmentslot empties the slot list without asking the server. This
        /// class only reads it.
        /// </summary>
        private bool _isHolidayDate;

        public bool IsHolidayDate
        {
            get
            {
                return _isHolidayDate;
            }
            set
            {
                SetProperty(ref _isHolidayDate, value);
            }
        }
        /// <summary>
        /// Acts as both the accept button's look and the booking gate: it is 1 only when every
        /// condition is ticked, and 0.6 otherwise.
        /// </summary>
        private double _acceptOpacity;

        public double AcceptOpacity
        {
            get
            {
                return _acceptOpacity;
            }
            set
            {
                SetProperty(ref _acceptOpacity, value);
            }
        }
        /// <summary>
        /// Every slot from the last response, including several entries with the same time.
        /// TimeslotList shows one per time, and the booking methods search this full list to swap
        /// in an enabled entry with the same time.
        /// </summary>
        List<TimeSlotClass> AllTimeslotList;
        /// <summary>
        /// Debug settings from the server, stored by LoadDebugMode.
        /// </summary>
        private DebugData _debugData;

        public DebugData DebugData
        {
            get
            {
                return _debugData;
            }
            set
            {
                SetProperty(ref _debugData, value);
            }
        }
        /// <summary>
        /// Set by LoadDebugMode when debug printing applies to the current platform.
        /// </summary>
        private bool _isVisibleDebug;

        public bool IsVisibleDebug
        {
            get
            {
                return _isVisibleDebug;
            }
            set
            {
                SetProperty(ref _isVisibleDebug, value);
            }
        }

        #endregion

        #endregion

        #region Command
        
        #region New

        /// <summary>
        /// Leaves the car step. If any car in the list is ticked it moves to personal details, and
        /// otherwise it opens the add-car form.
        /// </summary>
        private ICommand _addVehicaleCommand;
        public ICommand AddVehicaleCommand
        {
            get
            {
                return _addVehicaleCommand ??
                       (_addVehicaleCommand = new Command(() =>
                       {
                           // Where is lazy and never yields null, so the Count above zero test is
                           // what decides whether at least one car is ticked.
                           var selectedCar = CarList.Where(x => x.IsSelected);
                           if (selectedCar != null && selectedCar != null && selectedCar.Count()>0)
                           {
                               // Remembered so that Back from personal details returns to the car
                               // list and not the form.
                               isCarSlected = true;
                               FirstStep = false;
                               IsAddVehicalePanel = false;
                               IsPersonalInfromationPanel = true;

                               Progress = "50%";
                               BoxViewFirstColor = "#3c4442";


                           }
                           else
                           {
                               // With no car ticked, the add-car form opens and Progress stays at
                               // 25%.
                               isCarSlected = false;
                               FirstStep = false;
                               IsAddVehicalePanel = true;
                               IsPersonalInfromationPanel = false;

                               Progress = "25%";
                           }

                       }));
            }
            set
            {
                _addVehicaleCommand = value;
            }
        }


        /// <summary>
        /// Starts adding a car. Every car is unticked first, so Back from the personal step later
        /// goes to the form, because isCarSlected is also false.
        /// </summary>
        private ICommand _addNewVehicaleCommand;
        public ICommand AddNewVehicaleCommand
        {
            get
            {
                return _addNewVehicaleCommand ??
                       (_addNewVehicaleCommand = new Command(() =>
                       {
                           // ToList copies the collection so that List.ForEach can untick each
                           // car.
                           CarList.ToList().ForEach(x =>
                           {
                               x.IsSelected = false;
                           });
                           {
                               isCarSlected = false;
                               FirstStep = false;
                               IsAddVehicalePanel = true;
                               IsPersonalInfromationPanel = false;

                               Progress = "25%";
                           }

                       }));
            }
            set
            {
                _addNewVehicaleCommand = value;
            }
        }

        /// <summary>
        /// Reverses one step. The flags are tested in flow order, and the first true one decides
        /// the move. On the car step it pops the whole page.
        /// </summary>
        private ICommand _backCommand;
        public ICommand BackCommand
        {
            get
            {
                return _backCommand ??
                       (_backCommand = new Command(() =>
                       {
                           // Car step: the page is popped without awaiting. Progress is reset to
                           // 25% on this view model too.
                           if (FirstStep == true)
                           {
                               Application.Current.MainPage.Navigation.PopAsync();
                               Progress = "25%";
                             
                           }
                           else if (IsAddVehicalePanel == true)
                           {
                               IsAddVehicalePanel = false;
                               FirstStep = true;
                               Progress = "25%";

                           }
                           else if (IsPersonalInfromationPanel == true)
                           {
                               // From personal details, Back returns to the car list if a car was
                               // ticked when leaving it, and to the add-car form otherwise. All
                               // four boxes go back to white.
                               if (isCarSlected == true)
                               {
                                   IsAddVehicalePanel = false;
                                   FirstStep = true;
                                   Progress = "25%";
                                   IsPersonalInfromationPanel = false;
                               }
                               else
                               {
                                   IsAddVehicalePanel = true;
                                   FirstStep = false;
                                   IsPersonalInfromationPanel = false;
                                   Progress = "25%";
                               }

                               BoxViewFirstColor = "#FFFFFF";

                               BoxViewFourthColor = "#FFFFFF";
                               BoxViewSeconndColor = "#FFFFFF";
                               BoxViewThirdColor = "#FFFFFF";
                           }
                           else if (IsServicesDatePicker == true)
                           {

                               // From the slot step, Back returns to personal details at 50%, with
                               // the first box set to #3c4442 and the second box white.
                               IsAddVehicalePanel = false;
                               FirstStep = false;
                               IsPersonalInfromationPanel = true;

                               Progress = "50%";
                               IsServicesDatePicker = false;
                               IsPreviewPage = false;
                               IsAdditioanlProdcut = false;
                               BoxViewFirstColor = "#3c4442";

                               BoxViewSeconndColor = "#FFFFFF";
                           }
                           else if (IsAdditioanlProdcut == true)
                           {

                               // From extras, Back returns to the slot step, with Progress and
                               // colours chosen by whether extras exist.
                               IsAddVehicalePanel = false;
                               FirstStep = false;
                               IsPersonalInfromationPanel = false;
                               IsPreviewPage = false;
                               IsAdditioanlProdcut = false;
                               IsServicesDatePicker = true;
                               if (isAdditonalProduct)
                               {
                                   Progress = "70%";
                                   BoxViewSeconndColor = "#FFFFFF";
                                   BoxViewThirdColor = "#FFFFFF";
                               }
                               else
                               {
                                   Progress = "75%";
                                   BoxViewFirstColor = "#3c4442";
                                   BoxViewSeconndColor = "#3c4442";
                                   BoxViewThirdColor = "#FFFFFF";
                               }

                           }
                           else if (IsPreviewPage == true)
                           {

                               // From the preview, Back goes to the extras step when extras exist.
                               // Otherwise it goes to the slot step, matching the route
                               // AdditionalProductCommand took forward.
                               IsAddVehicalePanel = false;
                               FirstStep = false;
                               IsPersonalInfromationPanel = false;
                               IsServicesDatePicker = false;
                               IsPreviewPage = false;
                               if (isAdditonalProduct)
                               {
                                   IsAdditioanlProdcut = true;
                                   Progress = "75%";
                               }
                               else
                               {
                                   Progress = "70%";
                                   IsServicesDatePicker = true;
                                   IsAdditioanlProdcut = false;
                               }
                               BoxViewFirstColor = "#3c4442";
                               BoxViewSeconndColor = "#3c4442";
                               BoxViewThirdColor = "#FFFFFF";

                           }

                       }));
            }
            set
            {
                _backCommand = value;
            }
        }
        /// <summary>
        /// Submits the add-car form through AddCarInfoMethod.
        /// </summary>
        private ICommand _addCarInformationCommand;
        public ICommand AddCarInformationCommand
        {
            get
            {
                return _addCarInformationCommand ??
                           (_addCarInformationCommand = new Command(() =>
                           {
                               AddCarInfoMethod();
                           }));
            }
            set
            {
                _addCarInformationCommand = value;
            }
        }
        /// <summary>
        /// Makes car selection work like a radio group. Every other car is unticked, then the
        /// tapped car is toggled. SelectedCar is set to the tapped car even when the toggle just
        /// unticked it. Exceptions are ignored.
        /// </summary>
        private ICommand _vehicalSelectCommand;
        public ICommand VehicalSelectCommand
        {
            get
            {
                return _vehicalSelectCommand ??
                           (_vehicalSelectCommand = new Command<CarClass>((CarClass obj) =>
                           {
                               try
                               {
                                   // Cars are compared by Id, so the tapped car is left alone here
                                   // and only toggled below.
                                   if (CarList != null)
                                   {
                                       foreach (var item in CarList)
                                       {
                                           if (obj.Id != item.Id)
                                               item.IsSelected = false;
                                       }
                                   }

                                   obj.IsSelected = !obj.IsSelected;
                                   this.SelectedCar = obj;
                               }
                               catch (Exception)
                               {

                               }

                           }));
            }
            set
            {
                _vehicalSelectCommand = value;
            }
        }
        /// <summary>
        /// Validates personal details and looks for a service centre.
        /// </summary>
        private ICommand _personalInformationNextCommand;
        public ICommand PersonalInformationNextCommand
        {
            get
            {
                return _personalInformationNextCommand ??
                       (_personalInformationNextCommand = new Command(() =>
                       {
                           // The task is started and not awaited. PerosnalMethodSaveAsync handles
                           // its own errors and IsBusy.
                           PerosnalMethodSaveAsync();
                       }));
            }
            set
            {
                _personalInformationNextCommand = value;
            }
        }
        /// <summary>
        /// Shows the preview: it builds FinalDateTime and its display text from the date and slot,
        /// and sums the price. Any exception, such as one from parsing the slot text, is swallowed
        /// and leaves the preview flags already set.
        /// </summary>
        private ICommand _bookPreviewCommand;
        public ICommand BookPreviewCommand
        {
            get
            {
                return _bookPreviewCommand ??
                           (_bookPreviewCommand = new Command(() =>
                           {


                               try
                               {
                                   Progress = "100%";
                                   BoxViewFirstColor = "#3c4442";

                                   BoxViewThirdColor = "#3c4442";
                                   FirstStep = false;
                                   IsAddVehicalePanel = false;
                                   IsPersonalInfromationPanel = false;
                                   IsServicesDatePicker = false;
                                   IsAdditioanlProdcut = false;
                                   IsPreviewPage = true;
                                   // The slot text is split on ':'. For "10:30 AM" the parts are
                                   // "10" and "30 AM".
                                   string[] timeParts = SelectedTimeSlot.TimeSlot.Split(':');
                                   // Hours come from the first part. Minutes come from the second
                                   // part with AM or PM and spaces removed, so "10:30 AM" gives a
                                   // TimeSpan of 10 hours 30 minutes.
                                   TimeSpan time = new TimeSpan(Convert.ToInt32(timeParts[0]), Convert.ToInt32(timeParts[1].ToUpper().Replace("AM", string.Empty).Replace("PM", string.Empty).Trim()), 0);
                                   // Starts at midnight of the selected day, then adds the slot
                                   // time. If SelectedDate is null, the zeros make the constructor
                                   // throw.
                                   this.FinalDateTime = new DateTime(this.SelectedDate?.Year ?? 0, this.SelectedDate?.Month ?? 0, this.SelectedDate?.Day ?? 0, 0, 0, 0);
                                   this.FinalDateTime = this.FinalDateTime.Add(time);
                                   // The date in dd,MMM,yyyy form, then a space and the slot text.
                                   // The booking methods later parse this string with
                                   // Convert.ToDateTime.
                                   this.FinalDateTimeDispaly = $"{this.SelectedDate?.ToString("dd,MMM,yyyy") + " " + this.SelectedTimeSlot.TimeSlot}";
                                   // The extras are summed as doubles, and the package amount is
                                   // added. For example, extras of 10 and 15 give 25; with a
                                   // package of 50, totalAmount is 75 and TotalAmount shows "$75".
                                   double totla = 0;
                                   if (this.SelectedPackageList != null)
                                   {
                                       foreach (var item in this.SelectedPackageList)
                                       {

                                           totla += Convert.ToDouble(item.Amount);
                                       }
                                   }

                                   totalAmount = Convert.ToDecimal(totla + Convert.ToDouble(this.SelectedPackage.Amount));
                                   this.TotalAmount = $"${totalAmount.ToString()}";


                               }
                               catch (Exception ex)
                               {

                               }

                           }));
            }
            set
            {
                _bookPreviewCommand = value;
            }
        }

        /// <summary>
        /// Moves on from the slot step. With a slot and extras it goes to the extras step; with a
        /// slot and no extras it goes straight to the preview; with no slot it shows an alert.
        /// </summary>
        private ICommand _additionalProductCommand;
        public ICommand AdditionalProductCommand
        {
            get
            {
                return _additionalProductCommand ??
                           (_additionalProductCommand = new Command(() =>
                           {
                               // Both conditions matter: a slot must be picked, and the catalogue
                               // must offer extras.
                               if (SelectedTimeSlot != null && isAdditonalProduct)
                               {
                                   FirstStep = false;
                                   IsAddVehicalePanel = false;
                                   IsPersonalInfromationPanel = false;
                                   IsServicesDatePicker = false;
                                   IsAdditioanlProdcut = true;
                                   Progress = "75%";
                                   BoxViewFirstColor = "#3c4442";
                                   BoxViewSeconndColor = "#3c4442";
                                   BoxViewThirdColor = "#FFFFFF";
                               }
                               else if (SelectedTimeSlot != null)
                               {
                                   // BookPreviewCommand computes the date, time and total. The
                                   // lines after it repeat the preview flags and also set the
                                   // second box to #3c4442, which BookPreviewCommand does not set.
                                   BookPreviewCommand.Execute(null);
                                   Progress = "100%";
                                   BoxViewFirstColor = "#3c4442";
                                   BoxViewSeconndColor = "#3c4442";
                                   BoxViewThirdColor = "#3c4442";
                                   FirstStep = false;
                                   IsAddVehicalePanel = false;
                                   IsPersonalInfromationPanel = false;
                                   IsServicesDatePicker = false;
                                   IsAdditioanlProdcut = false;
                                   IsPreviewPage = true;
                               }
                               else
                               {
                                   // Reached when no slot is selected, for example when the chosen
                                   // date returned no slots.
                                   Application.Current.MainPage.DisplayAlert("alert", "time slot not avaible,please check another date or address/zipcode ", "Ok");
                               }

                           }));
            }
            set
            {
                _additionalProductCommand = value;
            }
        }

        /// <summary>
        /// Sends the booking only when every condition is accepted, meaning AcceptOpacity is
        /// exactly 1. Otherwise the tap does nothing.
        /// </summary>
        private ICommand _bookCommand;
        public ICommand BookCommand
        {
            get
            {
                return _bookCommand ?? (_bookCommand = new Command(() =>
                {
                    // The opacity also serves as the flag for all conditions being ticked.
                    // CondtionListUpdateCommand only ever sets it to 1 or 0.6.
                    if (this.AcceptOpacity == 1)
                    {
                        this.IsVisibleBookCondition = false;
                        // Edit mode, meaning an appointment was passed to the constructor, updates
                        // that appointment. Otherwise a new one is saved.
                        if (selectedappointmentView == null)
                            this.BookAppointment();
                        else
                            this.EditBookAppointment();
                    }
                }));
            }
            set
            {
                _bookCommand = value;
            }
        }
        /// <summary>
        /// The same command opens and closes the conditions sheet by flipping its visibility.
        /// </summary>
        private ICommand _cancelBookCommand;
        public ICommand CancelBookCommand
        {
            get
            {
                return _cancelBookCommand ?? (_cancelBookCommand = new Command(() =>
                {
                    this.IsVisibleBookCondition = !this.IsVisibleBookCondition;
                }));
            }
            set
            {
                _cancelBookCommand = value;
            }
        }

        /// <summary>
        /// Toggles one condition, then sets AcceptOpacity from the whole list.
        /// </summary>
        private ICommand _condtionListUpdateCommand;
        public ICommand CondtionListUpdateCommand
        {
            get
            {
                return _condtionListUpdateCommand ??
                           (_condtionListUpdateCommand = new Command<AppointmentCondition>((obj) =>
                           {
                               try
                               {
                                   obj.IsSelected = !obj.IsSelected;
                                   var check = this.ConditionList.FirstOrDefault(x => x.IsSelected == false);

                                   // For example, with all three ticked no unticked item is found
                                   // and the opacity becomes 1. Unticking any one brings it back
                                   // to 0.6.
                                   this.AcceptOpacity = check == null ? 1 : 0.6;
                               }
                               catch (Exception ex)
                               {

                               }

                           }));
            }
            set
            {
                _condtionListUpdateCommand = value;
            }
        }
        /// <summary>
        /// Expands or collapses one condition and sets its link text to match.
        /// </summary>
        private ICommand _CondtionEXPANDUpdateCommand;
        public ICommand CondtionEXPANDUpdateCommand
        {
            get
            {
                return _CondtionEXPANDUpdateCommand ??
                           (_CondtionEXPANDUpdateCommand = new Command<AppointmentCondition>((obj) =>
                           {
                               try
                               {
                                   obj.IsExpand = !obj.IsExpand;
                                   // An expanded condition shows "Read Less...", and a collapsed
                                   // one shows "Read More...".
                                   obj.ReadMore = obj.IsExpand?"Read Less...":"Read More...";
                               }
                               catch (Exception ex)
                               {

                               }

                           }));
            }
            set
            {
                _CondtionEXPANDUpdateCommand = value;
            }
        }

        /// <summary>
        /// Selects a time slot. Taps on allocated slots are ignored.
        /// </summary>
        private ICommand _selectdSlotCommand;
        public ICommand SelectdSlotCommand
        {
            get
            {
                return _selectdSlotCommand ??
                           (_selectdSlotCommand = new Command<TimeSlotClass>((obj) =>
                           {
                               // Allocated slots cannot be picked. Disabled but unallocated ones,
                               // such as past times today, are not blocked here.
                               if (!obj.IsAlllocated)
                               {
                                   // Every slot is unticked first. If the tapped slot is in the
                                   // list it is now false, so the toggle below always leaves it
                                   // ticked.
                                   this.TimeslotList.ToList().ForEach(x => { x.IsSelected = false; });
                                   obj.IsSelected = !obj.IsSelected;
                                   this.SelectedTimeSlot = obj;
                               }


                           }));
            }
            set
            {
                _selectdSlotCommand = value;
            }
        }


        /// <summary>
        /// Toggles an extra, rebuilds SelectedPackageList from the ticks in PackageList, and
        /// recomputes the total the same way BookPreviewCommand does.
        /// </summary>
        private ICommand _selectedAdditionalProductCommand;
        public ICommand SelectedAdditionalProductCommand
        {
            get
            {
                return _selectedAdditionalProductCommand ??
                           (_selectedAdditionalProductCommand = new Command<ProductClass>((obj) =>
                           {
                               obj.IsSelected = !obj.IsSelected;
                               // The selected list is rebuilt from the catalogue ticks on every
                               // tap, so it never gains duplicates.
                               this.SelectedPackageList = PackageList?.Where(x => x.IsSelected == true)?.ToObservableCollection();
                               double totla = 0;
                               if (this.SelectedPackageList != null)
                               {
                                   if (this.SelectedPackageList != null)
                                   {
                                       foreach (var item in this.SelectedPackageList)
                                       {

                                           totla += Convert.ToDouble(item.Amount);
                                       }
                                   }

                                   // Same sum as the preview. For example, a package of 50 and one
                                   // ticked extra of 20 give "$70".
                                   totalAmount = Convert.ToDecimal(totla + Convert.ToDouble(this.SelectedPackage.Amount));
                                   this.TotalAmount = $"${totalAmount.ToString()}";
                               }

                           }));
            }
            set
            {
                _selectedAdditionalProductCommand = value;
            }
        }

        /// <summary>
        /// Fills the address from the device's position when the switch turns on. It clears the
        /// address when the switch turns off.
        /// </summary>
        private ICommand _getCurrentLocationCommand;
        public ICommand GetCurrentLocationCommand
        {
            get
            {
                return _getCurrentLocationCommand ?? (_getCurrentLocationCommand = new Command(async (obj) =>
                {
                    try
                    {
                        // The switch toggles. Turning it off clears the address fields and the
                        // last GPS fix in location.
                        this.IsCurrentLocation = !this.IsCurrentLocation;
                        if (this.IsCurrentLocation)
                        {
                            Console.WriteLine("tes");
                            // On Android, if GPS is off, the app and GPS settings are opened. The
                            // code does not wait for the user and goes on to the permission check.
                            if (Device.RuntimePlatform == "Android")
                            {
                                if (!DependencyService.Get<IGpsDependencyService>().IsGpsEnable())
                                {
                                    AppInfo.ShowSettingsUI();
                                    DependencyService.Get<IGpsDependencyService>().OpenSettings();
                                }
                                Console.WriteLine("tes");
                            }
                            // The when-in-use location permission is checked, and requested only
                            // if it is not already granted.
                            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                            if (status != PermissionStatus.Granted)
                            {
                                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                            }

                            // Only a granted permission leads to the GPS fix and reverse
                            // geocoding.
                            if (status == PermissionStatus.Granted)
                            {
                                await GetCurrentLocation();
                            }
                            else
                            {
                                // If permission is refused, the switch is turned back off and the
                                // user is told to allow it in settings.
                                IsCurrentLocation = false;
                                Application.Current.MainPage.DisplayAlert("Alert", "Please approve location permssion from settings", "Ok");
                                IsBusy = false;
                            }
                        }
                        else
                        {
                            this.Address = string.Empty;
                            this.City = string.Empty;
                            this.State = string.Empty;
                            this.ZipCode = string.Empty;
                            location = null;
                        }

                    }
                    catch (Exception ex)
                    {

                    }
                }));
            }
            set
            {
                _getCurrentLocationCommand = value;
            }
        }


        #endregion



        #endregion
        #region New Task

        /// <summary>
        /// Fetches the first page of up to ten cars for the current user. carClass, when given,
        /// names a car to select after the reload.
        /// </summary>
        private void LoadCarList(CarClass carClass = null)
        {
            // The load is skipped entirely while another request is running. This includes the
            // reload after adding a car, so the add clears IsBusy before calling it.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // Page 0 with size 10, so only those first ten cars are listed.
                var request = new CarListRequest
                {
                    PagerParams = new PagerParams
                    {
                        CurrentPage = 0,
                        PageSize = 10
                    },
                    UserId = App.CurrentUser.UserId
                };
                // The result arrives in this callback. IsBusy is cleared in its finally block and
                // not when this method returns.
                ServiceCaller.CallHostService<CarListRequest, CarListReposne>(request, HostServices.CARLIST, async response =>
                {
                    try
                    {
                        // A successful response with null data shows the message. An unsuccessful
                        // one shows the message too, and a null response is ignored.
                        if (response != null && response.success == true)
                        {
                            if (response.data != null)
                            {
                                this.CarList = response.data.ToObservableCollection();
                                if (this.CarList != null && this.CarList.Count > 0)
                                {
                                    // A single car is selected and ticked automatically. With
                                    // several cars the list is shown and nothing is ticked yet.
                                    if (this.CarList?.Count == 1)
                                    {
                                        this.SelectedCar = CarList[0];
                                        this.SelectedCar.IsSelected = true;
                                        this.IsVisibaleCar = this.CarList?.Count() == 1 ? true : false;
                                    }
                                    else
                                    {
                                        this.IsVisibaleCarList = this.CarList?.Count() > 0 ? true : false;
                                    }

                                    // In edit mode, the appointment's car is selected and ticked
                                    // if it is in the first page. Otherwise SelectedCar becomes
                                    // null.
                                    if (selectedappointmentView != null)
                                    {
                                        SelectedCar = this.CarList.FirstOrDefault(x => x.Id == selectedappointmentView.CarInfo.Id);
                                        if (SelectedCar != null)
                                        {
                                            SelectedCar.IsSelected = true;
                                        }
                                    }
                                    // After an add, the new car is chosen by Id. This overrides
                                    // the earlier choices but does not change its IsSelected.
                                    if (carClass != null)
                                    {
                                        SelectedCar = this.CarList.FirstOrDefault(x => x.Id == carClass.Id);

                                    }
                                }

                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                            }
                        }
                        else if (response != null)
                        {

                            await Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                        }
                    }
                    catch (Exception ex)
                    {
                        await Application.Current.MainPage.DisplayAlert("alert", ex.Message, "Ok");
                    }


                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("alert", ex.Message, "Ok");

            }
        }

        /// <summary>
        /// Validates the add-car form and saves the car. The registration number must be present
        /// and unique among the loaded cars.
        /// </summary>
        private void AddCarInfoMethod()
        {
            try
            {
                if (IsBusy)
                    return;
                IsBusy = true;
                bool validation = false;

                // An empty registration number flags the field, and no request is sent.
                if (string.IsNullOrEmpty(CarRegNumber))
                {
                    validation = true;
                    IsCarRegNumber = true;
                }
                else
                {

                    if (this.CarList?.Count > 0)
                    {
                        // The duplicate check ignores case, so "abc123" matches a loaded "ABC123"
                        // and an alert is shown.
                        var checkalready = this.CarList.FirstOrDefault(x => x.CarRegNumber.ToLower() == this.CarRegNumber.ToLower());
                        if (checkalready != null)
                        {
                            Application.Current.MainPage.DisplayAlert("alert", "car already registered with " + CarRegNumber + " number.", "Ok");
                            validation = true;
                        }
                    }

                }

                // On any validation failure IsBusy is cleared in the else branch, and nothing is
                // sent.
                if (!validation)
                {
                    var request = new CarAddRequest
                    {
                        CarColor = CarColor,
                        CarModel = CarModel,
                        CarRegNumber = CarRegNumber,
                        CarYear = CarYear,
                        CarMake = CarMaker,
                        IsActive = true,
                        UserId = App.CurrentUser.UserId
                    };
                    // On success the flow moves to personal details, the form is cleared, and a
                    // new SelectedCar is filled from the response before the list reloads.
                    ServiceCaller.CallHostService<CarAddRequest, CarAddResposne>(request, HostServices.ADDCARINFO, response =>
                    {
                        try
                        {
                            if (response != null && response.success == true)
                            {
                                FirstStep = false;
                                IsAddVehicalePanel = false;
                                IsPersonalInfromationPanel = true;

                                Progress = "50%";
                                BoxViewFirstColor = "#3c4442";
                                BoxViewSeconndColor = "#3c4442";

                                CarMaker = string.Empty;
                                CarModel = string.Empty;
                                CarColor = string.Empty;
                                CarRegNumber = string.Empty;
                                CarYear = string.Empty;
                                // A new CarClass is built from the returned fields and not looked
                                // up in CarList. LoadCarList then receives it to match by Id.
                                SelectedCar = new CarClass();
                                if (response.data != null)
                                {
                                    SelectedCar.Id = response.data.Id;
                                    SelectedCar.CarColor = response.data.CarColor;
                                    SelectedCar.CarMake = response.data.CarMake;
                                    SelectedCar.CarModel = response.data.CarModel;
                                    SelectedCar.CarRegNumber = response.data.CarRegNumber;
                                    SelectedCar.IsSelected = true;

                                }


                                Application.Current.MainPage.DisplayAlert("success", response.message, "Ok");
                                IsBusy = false;
                                LoadCarList(SelectedCar);
                            }
                            else if (response != null)
                            {
                                Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");

                            }
                        }
                        catch (Exception ex)
                        {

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
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Checks every personal field and flags each one that fails, not just the first. It then
        /// finds a service centre for the postal code and moves to the slot step.
        /// </summary>
        private async Task PerosnalMethodSaveAsync()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            // Collects all failures, so the user sees every missing field marked at once.
            bool validation = false;
            if (string.IsNullOrEmpty(FirstName))
            {
                validation = true;
                IsFirstNameRequired = true;
            }

            if (string.IsNullOrEmpty(LastName))
            {
                validation = true;
                IsLastNameRequired = true;
            }
            if (string.IsNullOrEmpty(Email))
            {
                validation = true;
                IsEmailRequired = true;
            }

            // A non-empty email that fails ValidateEmail is flagged like a missing one.
            if (!string.IsNullOrEmpty(Email))
            {
                if (!ValidateEmail(Email))
                {
                    validation = true;
                    IsEmailRequired = true;
                }
            }

            // The phone must have at least ten characters. For example, a 9-digit number is
            // flagged.
            if (string.IsNullOrEmpty(PhoneNumber) || (!string.IsNullOrEmpty(PhoneNumber) && PhoneNumber.Length < 10))
            {
                validation = true;
                IsPhoneNumberRequired = true;
            }

            if (string.IsNullOrEmpty(Address))
            {
                validation = true;
                IsAddressRequired = true;
            }

            if (string.IsNullOrEmpty(City))
            {
                validation = true;
                IsCityRequired = true;
            }

            if (string.IsNullOrEmpty(State))
            {
                validation = true;
                IsStateRequired = true;
            }

            if (string.IsNullOrEmpty(ZipCode))
            {
                validation = true;
                IsZipCodeRequired = true;
            }

            // Only valid input goes on to geocoding and centre lookup.
            if (!validation)
            {
                IsBusy = true;

                try
                {

                    // A new booking gets a fresh calendar from today. Edit mode keeps the calendar
                    // opened on the appointment's date.
                    if (this.selectedappointmentView == null)
                    {
                        this.CalendarViewModel = new CalendarPageViewModel(DateTime.Today, true, this);
                    }

                    // The customer's postal code is geocoded with a "US," prefix, and the first
                    // result is taken.
                    var locations = await Geocoding.GetLocationsAsync("US,"+ZipCode);

                    var location = locations?.FirstOrDefault();
                    // A centre with exactly this postal code takes the else branch, with a single
                    // coverage check. Otherwise every centre is measured.
                    var serviceCentre = App.ServiceLocation.FirstOrDefault(x => x.ServiceLocationPostalCode == ZipCode);
                    if (serviceCentre == null)
                    {
                        List<ServiceCentreLocation> centresNear = new List<ServiceCentreLocation>();
                        foreach (var item in App.ServiceLocation)
                        {
                            // Each centre is geocoded from its city and postal code. That result
                            // only decides whether the centre is measured: the distance below uses
                            // the centre's stored Latitude and Longitude.
                            var centreLocation = await Geocoding.GetLocationsAsync(item.ServiceLocationCity + " - " + item.ServiceLocationPostalCode);

                            Location centerLcationData = centreLocation?.FirstOrDefault();

                            if (location != null && centerLcationData != null)
                            {

                                // Distance in miles from the customer's geocoded point to the
                                // centre's stored coordinates.
                                var distance = LocationExtensions.CalculateDistance(location, Convert.ToDouble(item.Latitude), Convert.ToDouble(item.Longitude), DistanceUnits.Miles);

                                // A centre is approved when the distance is under its coverage.
                                // For example, with a coverage of 25, a distance of 12.3 approves
                                // it and 30 does not. Approval also switches the view to the slot
                                // step.
                                if (distance < item.DistanceCoverage)
                                {
                                    item.IsApproved = true;
                                    
                                    serviceCentre = item;
                                    this.Progress = "70%";
                                    this.BoxViewFirstColor = "#3c4442";

                                    this.BoxViewThirdColor = "#FFFFFF";
                                    this.BoxViewSeconndColor = "#3c4442";
                                    FirstStep = false;
                                    IsAddVehicalePanel = false;
                                    IsPersonalInfromationPanel = false;
                                    IsServicesDatePicker = true;
                                    selectedServiceCentre = serviceCentre;
                                }

                                // Every measured centre is recorded with its distance, whether
                                // approved or not, so the nearest one can be named if none covers
                                // the customer.
                                item.Distance = distance;
                                centresNear.Add(item);
                            }
                        }
                        await Task.Delay(20);
                        if (centresNear != null)
                        {
                            // The nearest centre overall, used only in the alert when no centre
                            // covers the customer.
                            double lowestDistance = centresNear.Min(y => y.Distance);
                            var nearestCentre = centresNear.FirstOrDefault(x => x.Distance == lowestDistance);

                            bool approvedLoaded = false;
                            if (centresNear != null && centresNear.Count > 0)
                            {
                                // The nearest of the centres that cover the customer is taken,
                                // even when a nearer one does not cover them.
                                var nearestApprovedCentre = centresNear.Where(x => x.IsApproved).OrderBy(x => x.Distance).FirstOrDefault();
                                if (nearestApprovedCentre != null)
                                {
                                    serviceCentre = selectedServiceCentre = nearestApprovedCentre;
                                    this.LoadAppointmentslot();
                                    approvedLoaded = true;
                                }
                            }

                            if (!approvedLoaded)
                            {
                                // For example, a distance of 12.3456 is shown as 12.35. The method
                                // then stops and the flow stays on the personal step.
                                await Application.Current.MainPage.DisplayAlert("Alert", $"Service is not available in above address. Nearest Service Location {nearestCentre.ServiceLocationCity}, is {Math.Round(nearestCentre.Distance, 2)} MILES away.", "ok");

                                return;
                            }

                        }

                        // selectedServiceCentre may already be set from an edited appointment's
                        // postal code. In that case this fallback does not run.
                        if (selectedServiceCentre == null)
                        {
                            this.Progress = "70%";
                            this.BoxViewFirstColor = "#3c4442";

                            this.BoxViewThirdColor = "#FFFFFF";
                            this.BoxViewSeconndColor = "#3c4442";
                            FirstStep = false;
                            IsAddVehicalePanel = false;
                            IsPersonalInfromationPanel = false;
                            IsServicesDatePicker = true;
                            selectedServiceCentre = serviceCentre;
                            await Application.Current.MainPage.DisplayAlert("Alert", $"Service Centre pickup option not supported in you area,Please check Address", "ok");
                        }
                    }
                    else
                    {
                        // The exact postal-code match path clears the old slots, then checks
                        // coverage. Here the distance uses the centre's geocoded coordinates.
                        this.TimeslotList = new ObservableCollection<TimeSlotClass>();

                        var centreLocation = await Geocoding.GetLocationsAsync(serviceCentre.ServiceLocationCity + " - " + serviceCentre.ServiceLocationPostalCode);

                        Location centerLcationData = centreLocation?.FirstOrDefault();
                        if (location != null && centerLcationData != null)
                        {
                            // Coordinates from geocoding the centre, unlike the stored ones used
                            // in the loop above.
                            var distance = LocationExtensions.CalculateDistance(location, centerLcationData.Latitude, centerLcationData.Longitude, DistanceUnits.Miles);

                            if (distance < serviceCentre.DistanceCoverage)
                            {
                                this.Progress = "70%";
                                this.BoxViewFirstColor = "#3c4442";

                                this.BoxViewThirdColor = "#FFFFFF";
                                this.BoxViewSeconndColor = "#3c4442";
                                FirstStep = false;
                                IsAddVehicalePanel = false;
                                IsPersonalInfromationPanel = false;
                                IsServicesDatePicker = true;
                                selectedServiceCentre = serviceCentre;
                                this.LoadAppointmentslot();
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Alert", "Service Centre not available,Please check Address", "ok");
                            }
                        }
                    }


                }
                catch (Exception e)
                {
                    // Any failure, such as a geocoding error, is shown as an alert. IsBusy is
                    // cleared here and again in the finally block.
                    await Application.Current.MainPage.DisplayAlert("Alert", e.Message, "ok");
                    IsBusy = false;
                }
                finally
                {
                    IsBusy = false;
                }
            }
            else
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Geocodes the entered address and postal code and shows the first result's coordinates.
        /// Errors are swallowed.
        /// </summary>
        private async Task CalculateDistanceAsync()
        {
            try
            {
                var locations = await Geocoding.GetLocationsAsync(this.Address + " - " + ZipCode);

                var location = locations?.FirstOrDefault();
                if (location != null)
                {
                    await Application.Current.MainPage.DisplayAlert("Success",
                        $"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}", "Ok");
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature not supported on device
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Asks the server for the selected centre's slots on SelectedDate and rebuilds both slot
        /// lists in the callback. Nothing is requested without a centre, and a holiday only empties
        /// the list.
        /// </summary>
        private void LoadAppointmentslot()
        {
            // On a holiday no request is made and the list is emptied.
            if (!this.IsHolidayDate)
            {
                if (this.selectedServiceCentre != null)
                {
                    IsBusy = true;
                    // The request carries the centre's postal code and the date in yyyy-MM-dd
                    // form, with coverage 0 and page 0 of size 20.
                    var searchRequest = new AppointmentSlotRequest
                    {
                        PagerParams = new PagerParams
                        {
                            CurrentPage = 0,
                            PageSize = 20,
                        },
                        PostalCode = this.selectedServiceCentre?.ServiceLocationPostalCode,
                        DistanceCoverage = 0,
                        AppointmentDate = this.SelectedDate.Value.ToString("yyyy-MM-dd")
                    };
                    ServiceCaller.CallHostService<AppointmentSlotRequest, AppointmentSlotClassResposne>(searchRequest,
                        HostServices.APPOINTMENTSLOT, async response =>
                        {
                            try
                            {
                                if (response != null && response.success == true)
                                {
                                    // Both lists are rebuilt only on success. A failed response
                                    // keeps whatever the date setter or earlier load left.
                                    this.AllTimeslotList = new List<TimeSlotClass>();
                                    this.TimeslotList = new ObservableCollection<TimeSlotClass>();
                                    foreach (var item in response.data)
                                    {
                                        // For today, a slot is enabled only if its time is still
                                        // ahead and it is not allocated. For example, at 11:00 a
                                        // free 10:30 slot is disabled and a free 14:00 slot is
                                        // enabled. Other days only check allocation.
                                        if (this.SelectedDate.Value.Date == DateTime.Now.Date)
                                        {
                                            var check = TimeSpan.Compare(Convert.ToDateTime(item.TimeSlot).TimeOfDay,
                                                DateTime.Now.TimeOfDay);
                                            item.IsEnabled = check > 0 && !item.IsAlllocated;
                                        }
                                        else
                                        {
                                            item.IsEnabled = !item.IsAlllocated;
                                        }

                                        this.AllTimeslotList.Add(item);
                                    }

                                    // Slots are grouped by time text, and one entry per time is
                                    // shown. For example, two "09:00" entries, one allocated and
                                    // one free, show the free one. If neither is enabled, the
                                    // first disabled one is shown.
                                    var groups = this.AllTimeslotList.GroupBy(x => x.TimeSlot);
                                    foreach (var item in groups)
                                    {
                                        var checkItem =
                                            item.Where(x => x.IsEnabled);
                                        if (checkItem.Any())
                                        {
                                            var slot = checkItem.FirstOrDefault();
                                            slot.TimeSlotDispalyName = slot.TimeSlot;
                                            this.TimeslotList.Add(slot);

                                        }
                                        else
                                        {
                                            // The group has no enabled entry, so its first entry
                                            // is shown, and SelectdSlotCommand ignores it if
                                            // allocated.
                                            var slot = item.FirstOrDefault(x => x.IsEnabled == false);
                                            slot.TimeSlotDispalyName = slot.TimeSlot;
                                            this.TimeslotList.Add(slot);
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {

                            }

                            finally
                            {
                                IsBusy = false;
                            }
                        });
                }
            }
            else
            {
                this.TimeslotList = new ObservableCollection<TimeSlotClass>();
            }

        }

        /// <summary>
        /// Builds a new-appointment request from the flow's state and sends it. On success it
        /// leaves for the appointments page and resets the selection.
        /// </summary>
        private void BookAppointment()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            if (ConditionList != null)
            {
                // Every condition must be ticked. If any is not, the method returns without
                // sending.
                var allConditionSelected =
                    ConditionList.FirstOrDefault(x => x.IsSelected == false);
                if (allConditionSelected != null)
                    return;
            }

            // The request's Amount is the package's TotalAmount, while the product line below uses
            // the package's Amount.
            var searchRequest = new AppointmentSaveRequest
            {
                Address1 = this.Address,
                Amount = SelectedPackage.TotalAmount,
                City = this.City,
                State = this.State,
                TotalAmount= totalAmount,
                CarInfoId = this.SelectedCar.Id,
                FirstName = this.FirstName,
                LastName = this.LastName,
                PhoneNumber = this.PhoneNumber,
                PostalCode = this.ZipCode,
                UserId = App.CurrentUser.UserId,

            };

            // Coordinates come only from the GPS fix. An address typed by hand sends empty
            // strings.
            searchRequest.Latitude = location == null ?
                 string.Empty : location?.Latitude.ToString();
            searchRequest.Longitude = location == null ?
                string.Empty : location?.Longitude.ToString();

            searchRequest.AppointmentStatus = (int)HostServices.AppointmentStatus.Booked;
            // The main package is the first product, and the extras are appended later.
            searchRequest.AppointmentProducts = new List<AppointmentProduct>
            {
                new AppointmentProduct
                {
                    Amount = SelectedPackage.Amount,
                    Description = SelectedPackage.Description,
                    DiscountAmount = SelectedPackage.DiscountAmount,
                    Id = SelectedPackage.Id,
                    ProductId = Convert.ToInt32(SelectedPackage.Id),
                    Name = SelectedPackage.Name,
                    ProductType = SelectedPackage.ProductType
                }
            };


            searchRequest.EmailAddress = this.Email;
            // The appointment date is parsed back from the preview's display text.
            searchRequest.AppointmentDate = Convert.ToDateTime(this.FinalDateTimeDispaly);
            // The one address field is sent in all three address slots.
            searchRequest.Address2 = this.Address;
            searchRequest.Address3 = this.Address;
            // This starts as the tapped slot's id and may be replaced just below.
            searchRequest.ServiceLocationTimeSlotId = this.SelectedTimeSlot.ServiceLocationTimeSlotId;

            searchRequest.DiscountAmount = this.SelectedPackage.DiscountAmount;

            searchRequest.CountryCode = "US";
            searchRequest.CountryName = "US";
            searchRequest.CountryShortCode = "+1";

            // If the tapped entry is not enabled but another entry with the same time is, the
            // enabled one is booked. For example, a shown "09:00" that was allocated is swapped
            // for a free "09:00" entry at another location slot.
            if (this.AllTimeslotList != null && this.SelectedTimeSlot!=null)
            {
                var enabledSlot = this.AllTimeslotList.FirstOrDefault(x => x.TimeSlot == this.SelectedTimeSlot.TimeSlot && x.IsEnabled);
                if (enabledSlot != null)
                {
                    this.SelectedTimeSlot = enabledSlot;
                    searchRequest.ServiceLocationTimeSlotId = enabledSlot.ServiceLocationTimeSlotId;
                }
            }
            // Each ticked extra is added after the main package, with ProductId converted from its
            // Id.
            if (this.SelectedPackageList != null && this.SelectedPackageList.Count > 0)
            {
                foreach (var item in this.SelectedPackageList)
                {
                    searchRequest.AppointmentProducts.Add(new AppointmentProduct
                    {
                        Amount = item.Amount,
                        Description = item.Description,
                        DiscountPercentage = item.DiscountPercentage,
                        IsActive = item.IsActive,
                        ProductFeatures = item.ProductFeatures,
                        DiscountAmount = item.DiscountAmount,
                        Id = item.Id,
                        ProductId = Convert.ToInt32(item.Id),
                        Name = item.Name,
                        ProductType = item.ProductType
                    });
                }
            }

            // The result arrives in this callback, and IsBusy is cleared in its finally block.
            ServiceCaller.CallHostService<AppointmentSaveRequest, AppointmentSaveResponse>(searchRequest,
                HostServices.BOOKAPPOINTMENT, response =>
                {
                    try
                    {
                        // Success hides every step, pops this page without awaiting, and pushes
                        // the appointments page with a new view model.
                        if (response != null && response.success)
                        {

                            this.FirstStep = false;
                            this.IsAddVehicalePanel = false;
                            this.IsPersonalInfromationPanel = false;
                            this.IsServicesDatePicker = false;
                            this.IsAdditioanlProdcut = false;
                            Application.Current.MainPage.Navigation.PopAsync();
                            Application.Current.MainPage.Navigation.PushAsync(new ViewAppointmentPage()
                            {
                                BindingContext = new ViewAppointmentViewModel()
                            });

                            // Clears the package, extras, car and address on this view model after
                            // leaving the page.
                            this.SelectedPackage = new ProductClass();
                            this.SelectedPackageList = new ObservableCollection<ProductClass>();
                            this.SelectedCar = new CarClass();
                            this.Address = string.Empty;
                        }
                        else if (response != null)
                        {
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");

                        }
                    }
                    catch (Exception ex)
                    {
                        // ignored
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });


        }
        
        /// <summary>
        /// Builds an update request for the appointment being edited. It mirrors BookAppointment
        /// and adds the appointment Id, the car's details and the product lines.
        /// </summary>
        private void EditBookAppointment()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            if (ConditionList != null)
            {
                var allConditionSelected =
                    ConditionList.FirstOrDefault(x => x.IsSelected == false);
                if (allConditionSelected != null)
                    return;
            }
            // The existing ServiceItem product supplies the id of the main product line, even if
            // SelectedPackage changed.
            var servicingProduct = selectedappointmentView.AppointmentProducts
                    .FirstOrDefault(x => x.ProductType == HostServices.ProductType.ServiceItem);

            // Carries the same fields as BookAppointment, in this request type's own lower-case
            // property names.
            var searchRequest = new EditApointmentRequest
            {
                Id= selectedappointmentView.Id,
                address1 = this.Address,
                amount = SelectedPackage.TotalAmount,
                city = this.City,
                state = this.State,
                totalAmount = totalAmount,
                carInfoId = this.SelectedCar.Id,
                firstName = this.FirstName,
                lastName = this.LastName,
                phoneNumber = this.PhoneNumber,
                postalCode = this.ZipCode,
                userId = App.CurrentUser.UserId,
                appointmentStatus = (int)HostServices.AppointmentStatus.Booked,
                emailAddress = this.Email,

                appointmentDate = Convert.ToDateTime(this.FinalDateTimeDispaly),
                address2 = this.Address,
                address3 = this.Address,
                serviceLocationTimeSlotId = this.SelectedTimeSlot.ServiceLocationTimeSlotId,
                discountAmount = this.SelectedPackage.DiscountAmount,
                countryCode = "US",
                countryName = "US",
                countryShortCode = "+1"

            };
            searchRequest.Latitude = location == null ?
                string.Empty : location?.Latitude.ToString();
            searchRequest.Longitude = location == null ?
                string.Empty : location?.Longitude.ToString();
            // The car details are sent with the request as well as its Id.
            searchRequest.carInfo = new CarInfoEditAppointmentRequest
            {
                carColor = this.SelectedCar.CarColor,
                carMake = this.SelectedCar.CarMake,
                carModel = this.SelectedCar.CarModel,
                carRegNumber = this.SelectedCar.CarRegNumber,
                carYear = this.SelectedCar.CarYear,
            };
            // The main package line takes its id and productId from the appointment's original
            // ServiceItem product, and its price and name from SelectedPackage. Every line carries
            // the overall totalAmount.
            searchRequest.appointmentProducts = new List<AppointmentProductEditRequest> 
            {
                new AppointmentProductEditRequest
                {
                    amount = SelectedPackage.Amount,
                    totalAmount =totalAmount,
                    appointmentId =selectedappointmentView.Id,
                    discount = SelectedPackage.DiscountAmount,
                    id = servicingProduct.ProductId,
                    productId = servicingProduct.ProductId,
                    name = SelectedPackage.Name,
                    productType = (byte)SelectedPackage.ProductType
                }
            };

            // Same swap to an enabled entry with the same time as in BookAppointment.
            if (this.AllTimeslotList != null && this.SelectedTimeSlot != null)
            {
                var enabledSlot = this.AllTimeslotList.FirstOrDefault(x => x.TimeSlot == this.SelectedTimeSlot.TimeSlot && x.IsEnabled);
                if (enabledSlot != null)
                {
                    this.SelectedTimeSlot = enabledSlot;
                    searchRequest.serviceLocationTimeSlotId = enabledSlot.ServiceLocationTimeSlotId;
                }
            }
            // Each ticked extra is added with the appointment Id and the overall total.
            if (this.SelectedPackageList != null && this.SelectedPackageList.Count > 0) 
            {
                foreach (var item in this.SelectedPackageList)
                {
                    searchRequest.appointmentProducts.Add(new AppointmentProductEditRequest
                    {
                        amount = item.Amount,
                        appointmentId = selectedappointmentView.Id,
                        discountPercentage = item.DiscountPercentage,
                        totalAmount = totalAmount,
                        discount = item.DiscountAmount,
                        id = item.Id,
                        productId = Convert.ToInt32(item.Id),
                        name = item.Name,
                        productType = (byte)item.ProductType
                    });
                }
            }

            ServiceCaller.CallHostService<EditApointmentRequest, AppointmentSaveResponse>(searchRequest,
                HostServices.APPOINTMENT_UPDATE, response =>
                {
                    try
                    {
                        // Success leaves for the appointments page, as a new booking does, but
                        // does not reset the selection.
                        if (response != null && response.success)
                        {
                            this.FirstStep = false;
                            this.IsAddVehicalePanel = false;
                            this.IsPersonalInfromationPanel = false;
                            this.IsServicesDatePicker = false;
                            this.IsAdditioanlProdcut = false;
                            Application.Current.MainPage.Navigation.PopAsync();
                            Application.Current.MainPage.Navigation.PushAsync(new ViewAppointmentPage()
                            {
                                BindingContext = new ViewAppointmentViewModel()
                            });
                        }
                        else if (response != null)
                        {
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");

                        }
                    }
                    catch (Exception ex)
                    {
                        // ignored
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });


        }

        /// <summary>
        /// Gets a high-accuracy GPS fix with a 20-second timeout, stores it in location, and
        /// reverse-geocodes it. The first placemark then fills the address fields.
        /// </summary>
        async Task GetCurrentLocation()
        {
            try
            {
                IsBusy = true;
                // High accuracy, with up to 20 seconds allowed for the fix.
                var request = new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(20));

                location = await Geolocation.GetLocationAsync(request);

                if (location != null)
                {
                    Console.WriteLine(
                        $"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");

                    if (location != null)
                    {
                        // Only the first placemark is used. Without one, the fix is kept and the
                        // fields are left unchanged.
                        var placemarks = await Geocoding.GetPlacemarksAsync(location.Latitude, location.Longitude);
                        var placemark = placemarks?.FirstOrDefault();
                        if (placemark != null)
                        {
                            this.State = placemark.AdminArea;
                            this.City = placemark.Locality;
                            // House number and street are joined with a space. A missing part
                            // leaves a leading or trailing space.
                            this.Address = placemark.SubThoroughfare + " " + placemark.Thoroughfare;
                            this.ZipCode = placemark.PostalCode;
                            // Builds the labelled, multi-line dump of placemark fields and
                            // coordinates.
                            this.FullAddress =
                              "AdminArea:" + placemark.AdminArea + "; " + Environment.NewLine + "FeatureName: " + placemark.FeatureName + "; " +
                              Environment.NewLine + "SubAdminArea: " + placemark.SubAdminArea + "; " + Environment.NewLine +
                              " SubLocality: " + placemark.SubLocality + Environment.NewLine +
                              " Locality: " + placemark.Locality + Environment.NewLine +
                              " Location: " + placemark.Location + Environment.NewLine +
                              " Location: " + placemark.PostalCode + Environment.NewLine +
                              " SubThoroughfare: " + placemark.SubThoroughfare + Environment.NewLine +
                              " Thoroughfare: " + placemark.Thoroughfare + Environment.NewLine +
                              " Latitude: " + location.Latitude.ToString() + Environment.NewLine +
                              " Longitude: " + location.Longitude.ToString();
                         
                        }

                    }

                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Each location error type, and any other exception, is shown with its message.
                // The alert is not awaited.
                Application.Current.MainPage.DisplayAlert("alert", fnsEx.Message, "Ok");

            }
            catch (FeatureNotEnabledException fneEx)
            {
                Application.Current.MainPage.DisplayAlert("alert", fneEx.Message, "Ok");
            }
            catch (PermissionException pEx)
            {
                Application.Current.MainPage.DisplayAlert("alert", pEx.Message, "Ok");
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("alert", ex.Message, "Ok");
            }
            finally
            {
                // IsBusy is cleared however the lookup ends.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches the server's debug settings and decides whether the debug view shows on this
        /// device. Errors are ignored.
        /// </summary>
        private void LoadDebugMode()
        {
            try
            {

                ServiceCaller.CallHostGetService<DebugSettings>(HostServices.DEBUG_PAGE,
                    response =>
                    {
                        try
                        {
                            // Only a successful response replaces DebugData. Otherwise
                            // IsVisibleDebug keeps its value.
                            if (response != null && response.success)
                            {
                                DebugData = response.data;

                                // Debug shows only when debug mode is on, the device type is this
                                // platform or Both, and the type is Print or All. For example, an
                                // Android-only setting leaves iOS devices unchanged.
                                if (DebugData.DebugMode)
                                {
                                    if (DebugData.DeviceType == HostServices.DeviceType.iOS &&
                                        Device.RuntimePlatform == Device.iOS)
                                    {
                                        IsVisibleDebug = DebugData.DebugType == HostServices.DebugType.Print ||
                                               DebugData.DebugType == HostServices.DebugType.All;
                                    }
                                    else if (DebugData.DeviceType == HostServices.DeviceType.Android &&
                                        Device.RuntimePlatform == Device.Android)
                                    {
                                        IsVisibleDebug = DebugData.DebugType == HostServices.DebugType.Print ||
                                                         DebugData.DebugType == HostServices.DebugType.All;
                                    }
                                    else if(DebugData.DeviceType == HostServices.DeviceType.Both)
                                    {
                                        IsVisibleDebug = DebugData.DebugType == HostServices.DebugType.Print ||
                                                         DebugData.DebugType == HostServices.DebugType.All;
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {


                        }


                    });
            }
            catch (Exception ex)
            {


            }
        }

        public static DateTime? AppointmentCalednerDate { get; set; }

        /// <summary>
        /// The chosen service centre, whose postal code is used for slot requests.
        /// </summary>
        private ServiceCentreLocation selectedServiceCentre;

        #endregion
    }
}
