using System;

namespace Openlab.Utils.Html
{
    public enum TextFieldType
    {
        Text,
        PlainText,
        Radio,
    }

    public class TextField
    {
        public TextField(string fieldName, string fieldValue) { }
        public TextField(string fieldName, string fieldValue, TextFieldType fieldType) { }
        public static TextField Create(HtmlElement ele) { throw new NotImplementedException(); }

        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public bool Checked { get; set; }
        public TextFieldType FieldType { get; set; }
        public HtmlElement Ele { get; set; }
    }
}
