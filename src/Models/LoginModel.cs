/*
 * Holds login form input, the request and response shapes of a login call, and the user details
 * the response carries. Every string starts empty and a newly constructed LoginResponse creates
 * its own UserInfo, so these values are not null unless something assigns null later.
 */
namespace Sayim.Models
{
    public class LoginModel
    {
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public bool RememberMe { get; set; }
    }

    // API ile iletişim için kullanılan modeller
    public class LoginRequest
    {
        public string UserName { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public string FirmaKodu { get; set; } = string.Empty;

        public string CalismaYili { get; set; } = string.Empty;
    }

    public class LoginResponse
    {
        public bool IsSuccess { get; set; }

        public string Token { get; set; } = string.Empty;

        public string Message { get; set; } = string.Empty;

        public UserInfo UserInfo { get; set; } = new UserInfo();
    }

    public class UserInfo
    {
        public string UserName { get; set; } = string.Empty;

        public string FullName { get; set; } = string.Empty;

        public string Email { get; set; } = string.Empty;

        public string Role { get; set; } = string.Empty;
    }
}
