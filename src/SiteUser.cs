/*
 * Login name and password a site poster signs in with.
 */
namespace HouseClient
{
    public class SiteUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
