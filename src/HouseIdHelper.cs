using System;
using System.Text.RegularExpressions;

namespace HouseClient
{
    public static class HouseIdHelper
    {
        private static readonly Regex _lastNumber = new Regex(@"(\d+)\D*$");

        // The listing id in a listing URL: the digits of its last path segment, e.g.
        // http://sh.anjuke.com/prop/view/123 gives 123; null when there are none.
        public static string GetHouseIdFromSourceUrl(string siteKeyName, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            string path = url.Split('?', '#')[0].TrimEnd('/');
            Match match = _lastNumber.Match(path.Substring(path.LastIndexOf('/') + 1));
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
