using System;
using System.Drawing;

namespace HouseClient
{
    public class InputImageCodeArgs : EventArgs
    {
        public InputImageCodeArgs(HousePostBase sender, Image image, string message) { }
    }
}
