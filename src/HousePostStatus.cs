using System;

namespace HouseClient
{
    public class HousePostStatus
    {
        public HousePostStatus(bool success, string message) { }
        public static HousePostStatus Create(bool success, string url, string refId) { throw new NotImplementedException(); }
    }
}
