/*
 * Two request bodies for resetting a password. The first carries only the email. The second adds
 * the recovery code, user id and password.
 */
namespace Mint.Model
{
    public class ResetPasswordFirstRequest
    {
        public string Email { get; set; }
    }

    public class ResetPasswordRequest
    {
        public string Email { get; set; }
        public string Recoverycode { get; set; }
        public int UserId { get; set; }
        public string Password { get; set; }
    }
}
