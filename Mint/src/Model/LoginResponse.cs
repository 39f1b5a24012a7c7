/*
 * Result of authentication, extending the shared response fields with user details. UserId,
 * FirstName, LastName and Phone raise change notifications through the inherited SetProperty, so
 * bound views follow edits. Email and Token do not raise notifications.
 */
using System;
using Xamarin.CommunityToolkit.ObjectModel;
namespace Mint.Model
{
    public class LoginResponse : ResponseBaseClass
    {
        private int _userId;
        public int UserId { get { return _userId; } set { SetProperty(ref _userId, value); } }

        private string _firstName;
        public string FirstName { get { return _firstName; } set { SetProperty(ref _firstName, value); } }

        private string _lastName;
        public string LastName { get { return _lastName; } set { SetProperty(ref _lastName, value); } }

        public string Email { get; set; }
        public string Token { get; set; }

        private string _phone;
        public string Phone { get { return _phone; } set { SetProperty(ref _phone, value); } }

       
        /// <summary>
        /// Typed as Object, so this class does not fix the shape of the payload.
        /// </summary>
        public  Object data { get; set; }


    }
}
