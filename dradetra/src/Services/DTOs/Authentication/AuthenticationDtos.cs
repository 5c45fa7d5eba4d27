/*
 * Data classes for the guest, login and logout replies; Newtonsoft.Json fills their lower-case
 * properties from JSON fields of the same names.
 */
namespace dradetra.Services.DTOs.Authentication
{
    public class GuestUser
    {
        public string user_id { get; set; }
        public string email { get; set; }
        public string password { get; set; }
    }

    public class LoginDto
    {
        public string token { get; set; }
        public string user_id { get; set; }
        public string email { get; set; }
    }

    public class LogoutDto
    {
        public string message { get; set; }
    }
}
