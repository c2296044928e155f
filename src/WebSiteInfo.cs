/*
 * Display name and command-line key of the chosen site.
 */
namespace HouseClient
{
    public class WebSiteInfo
    {
        public string SiteName { get; set; }
        public string SiteKeyName { get; set; }
    }
}
