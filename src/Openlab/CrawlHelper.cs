using System;

namespace Openlab.Utils
{
    public static class CrawlHelper
    {
        public static bool TrySubString(string source, string start, string end, ref string result) { throw new NotImplementedException(); }
        public static bool ContainsString(this string source, string value) { throw new NotImplementedException(); }
        public static bool EqualsString(this string source, string value) { throw new NotImplementedException(); }
        public static string Filter1(string text) { throw new NotImplementedException(); }
        public static string SubString(string text, int length) { throw new NotImplementedException(); }
        public static string ConvertUnionToGB2312(string text) { throw new NotImplementedException(); }
        public static string CovertIntToToUpper(int num) { throw new NotImplementedException(); }
    }
}
