/*
 * Request bodies for account work: signing in, registering, confirming an email with a code,
 * recording the device for push messages, changing the password and updating the profile.
 * DeviceToken and DeviceId match the values App keeps in its static properties of the same names.
 */
namespace Mint.Model
{
    public class LoginRequest
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class UserRegisterRequest
    {
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Registration sends both confirmation flags together with the password.
        /// </summary>
        public bool EmailConfirmed { get; set; }
        public string Password { get; set; }
        public bool PhoneConfirmed { get; set; }
    }

    public class UserRegisterEmailRequest
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public bool PhoneConfirmed { get; set; }
        /// <summary>
        /// Unlike UserRegisterRequest, this carries the confirmation code and no password or names.
        /// </summary>
        public string EmailConfirmCode { get; set; }
    }

    public class RegisterUserDeviceInfo
    {
        public string DeviceMake { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceOsversion { get; set; }
        public string DeviceToken { get; set; }
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
        public int UserId { get; set; }
    }

    public class ChangePasswordRequest
    {
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
        /// <summary>
        /// The user is named by number here, not by name or email.
        /// </summary>
        public int UserId { get; set; }
    }

    public class UpdateProfile
    {
        public string CountryCode { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public int UserId { get; set; }
    }
}
