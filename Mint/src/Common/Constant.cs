/*
 * Shared constants and small helpers for the app. HostServices groups byte-backed enums and
 * relative endpoint paths under prefixes such as AppUser, CarInfo, Product and Appointment.
 * IGpsDependencyService declares a GPS check and a way to open settings. LinqExtensions adds
 * conversion to ObservableCollection and a non-generic IndexOf.
 */
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Generic;

namespace Mint.Common
{
    public class Constant
    {
       
        public Constant()
        {
        }
    }

    public class HostServices
    {
        /// <summary>
        /// The model classes store this enum directly in ProductClass.ProductType.
        /// AppointmentProductEditRequest.productType holds a plain int instead.
        /// </summary>
        public enum ProductType : byte
        {
            ServiceItem = 1,
            Item = 2,
            GiftCard = 3
        }
        /// <summary>
        /// This is not a [Flags] enum, so All is a value of its own rather than a combination of
        /// the other bits.
        /// </summary>
        public enum DebugType : byte
        {
            Print = 1,
            File = 2,
            Email = 3,
            All = 4
        }
        public enum DeviceType : byte
        {
            iOS = 1,
            Android = 2,
            Both = 3
        }
        /// <summary>
        /// These paths have no host and no leading slash, so they are relative and need a base
        /// address before use.
        /// </summary>
        public const string REGISTER_USER = "AppUser/register";
        public const string VERFIED_OTP = "AppUser/verifyemailotp";
        public const string LOGIN = "AppUser/authenticate";
        public const string DEVICEREGISTER = "AppUser/registeruserdeviceinfo";
        public const string CHANGEPASSWORD = "AppUser/changepassword";
        public const string RESETPASSWORD = "AppUser/resetpassword";
        public const string RESETPASSWORDWITHCODE = "AppUser/resetpasswordwithrecoverycode";
        public const string UPDATE_PROFILE = "AppUser/updateprofile";
        public const string DELETE_PROFILE = "AppUser/deleteaccount";
        public const string SEND_EMAIL_OTP = "AppUser/sendemailotptouser";

        public const string ADDCARINFO = "CarInfo/addcarinfo";

        public const string CARLIST = "CarInfo/getcarlistbyuser";

        public const string DELETE_CAR = "CarInfo/deletecarinfo";

        public const string UPDATE_CAR = "CarInfo/updatecarinfo";

        public const string PRODUCTINFO = "Product/getproductlist";
        public const string APPOINTMENTSLOT = "Appointment/getservicelocationtimeslots";
        /// <summary>
        /// This entry is only the controller prefix, with no action segment after it.
        /// </summary>
        public const string BOOKAPPOINTMENT = "Appointment";

        public const string APPOINTMENT_LIST = "Appointment/getappoinementsbyuserid";

        public const string APPOINTMENT_LOCATION = "Appointment/getservicelocations";

        public const string APPOINTMENT_CANCEL = "Appointment/cancelappointment";

        public const string APPOINTMENT_CONFIGURATION = "Appointment/getserviceavailabilityconfigs";
        public const string APPOINTMENT_UPDATE = "Appointment/updateappointment";

        public const string DEBUG_PAGE = "Me/getdebuginfo";

        public const string GIFT_URL = "https://squareup.com/gift/YOUR_GIFT_CARD_ID/order";

        /// <summary>
        /// The numbering matches the booked/cancelled/completed comment on
        /// AppointmentViewList.AppointmentStatus, which stores the value as an int.
        /// </summary>
        public enum AppointmentStatus : byte
        {
            Booked = 1,
            Cancelled = 2,
            Completed = 3,
        }


    }

    public interface IGpsDependencyService
    {
        void OpenSettings();

        bool IsGpsEnable();
    }


    public static class LinqExtensions
    {
        /// <summary>
        /// Builds the collection from the source at once, so later changes to the source do not
        /// show up in the returned collection.
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> _LinqResult)
        {
            return new ObservableCollection<T>(_LinqResult);
        }

        /// <summary>
        /// Returns the zero-based position of the first match, or -1 when nothing matches or the
        /// sequence is empty. For example, a search for the second element of three gives 1.
        /// </summary>
        public static int IndexOf(this IEnumerable self, object obj)
        {
            int index = -1;
            var enumerator = self.GetEnumerator();
            int i = 0;
            while (enumerator.MoveNext())
            {
                // Uses object ==, which compares references, so an equal but separate instance, or
                // a value type boxed on its own, does not match.
                if (enumerator.Current == obj)
                {
                    index = i;
                    break;
                }
                i++;
            }

            return index;

        }



    }




}
