/*
 * One named value of a form, built directly or read by Create from an input, select or textarea
 * element, together with a Checked flag that only radios and checkboxes use when posting. Fields
 * read from the page keep their element so the form model can find them again by element.
 */
using System.Collections.Generic;

namespace Openlab.Utils.Html
{
    public enum TextFieldType
    {
        Text,
        /// <summary>
        /// Never produced by Create; only fields constructed with this type have it.
        /// </summary>
        PlainText,
        Radio,
        Checkbox,
    }

    public class TextField
    {
        public TextField(string fieldName, string fieldValue)
            : this(fieldName, fieldValue, TextFieldType.Text)
        {
        }

        public TextField(string fieldName, string fieldValue, TextFieldType fieldType)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
            FieldType = fieldType;
        }

        public static TextField Create(HtmlElement ele)
        {
            string name = ele.GetAttributeString("name", string.Empty);
            TextField field;
            if (ele.TagName == "select")
            {
                List<HtmlElement> options = ele.GetElementsByTagName("option");
                // A select takes the first option marked selected, else the first option, else an
                // empty string; for options 1, 2, 3 with 2 selected the value is 2.
                HtmlElement selected = options.Find(o => o.GetAttributeString("selected", null) != null);
                if (selected == null && options.Count > 0)
                {
                    selected = options[0];
                }
                field = new TextField(name, selected == null ? string.Empty : OptionValue(selected));
            }
            else if (ele.TagName == "textarea")
            {
                field = new TextField(name, ele.Text);
            }
            else
            {
                // An input without a type reads as text; radios and checkboxes without a value
                // default to "on", other inputs to an empty string.
                string type = ele.GetAttributeString("type", "text").ToLowerInvariant();
                TextFieldType kind = type == "radio" ? TextFieldType.Radio : type == "checkbox" ? TextFieldType.Checkbox : TextFieldType.Text;
                field = new TextField(name, ele.GetAttributeString("value", kind == TextFieldType.Text ? string.Empty : "on"), kind);
                // Checked follows the presence of the checked attribute, whatever its value.
                field.Checked = ele.GetAttributeString("checked", null) != null;
            }
            field.Ele = ele;
            return field;
        }

        internal static string OptionValue(HtmlElement option)
        {
            // A present but empty value attribute stays empty; only a missing one falls back to
            // the trimmed text.
            return option.GetAttributeString("value", option.Text.Trim());
        }

        public string FieldName { get; private set; }

        public string FieldValue { get; set; }

        public bool Checked { get; set; }

        public TextFieldType FieldType { get; private set; }

        public HtmlElement Ele { get; private set; }
    }
}
