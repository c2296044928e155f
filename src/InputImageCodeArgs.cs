/*
 * Event data for a captcha request: the poster asking, the image to show and a prompt message;
 * Program answers through the sender's callbacks.
 */
using System;
using System.Drawing;

namespace HouseClient
{
    public class InputImageCodeArgs : EventArgs
    {
        public InputImageCodeArgs(HousePostBase sender, Image image, string message)
        {
            Sender = sender;
            Image = image;
            Message = message;
        }

        public HousePostBase Sender { get; private set; }
        public Image Image { get; private set; }
        public string Message { get; private set; }
    }
}
