using System;

namespace Openlab.Utils
{
    public class JSON
    {
        public object JsonDecode(string json) { throw new NotImplementedException(); }
    }
}
