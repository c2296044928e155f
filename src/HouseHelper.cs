using System;
using System.Collections.Generic;

namespace HouseClient
{
    public class HouseHelper
    {
        public static HouseHelper Instance { get; set; }
        public static string SubString(string text, int length) { throw new NotImplementedException(); }

        public string GetUrlParamByName(string url, string name) { throw new NotImplementedException(); }
        public Queue<T> ListToQueue<T>(List<T> list) { throw new NotImplementedException(); }
        public string[] ParseJsParam(string js, char quote) { throw new NotImplementedException(); }
        public string GetValueByParamName(string body, string name, string defaultValue) { throw new NotImplementedException(); }
    }
}
