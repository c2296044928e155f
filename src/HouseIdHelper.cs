using System;

namespace HouseClient
{
    public static class HouseIdHelper
    {
        public static string GetHouseIdFromSourceUrl(string siteKeyName, string url) { throw new NotImplementedException(); }
    }
}
