/*
 * Models an HTML form as an ordered list of named fields that are filled in and then serialized as
 * a urlencoded request body. The constructor reads every named input, select and textarea of the
 * form except button-like and file inputs, turning each into a TextField tied to its element.
 * Callers then set values by name or by element, choose select options, radios and checkboxes by
 * caption or value, and finally call GetPostData. Radio and checkbox choices live in each field's
 * Checked flag, which GetPostData consults, so they must be made before serializing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Openlab.Utils;
using Openlab.Utils.Html;

namespace HouseClient
{
    public class HousePostWebPage
    {
        /// <summary>
        /// Lowercased input types the constructor leaves out; an input with no type attribute reads
        /// as an empty string and so is kept.
        /// </summary>
        private static readonly string[] skippedTypes = { "button", "submit", "image", "file", "reset" };

        /// <summary>
        /// Fields in document order; names may repeat, as in radio groups and checkbox lists, so
        /// single-name lookups return the first match.
        /// </summary>
        private readonly List<TextField> fields = new List<TextField>();

        /// <summary>
        /// An empty model whose Form stays null; fields can still be added by hand.
        /// </summary>
        public HousePostWebPage()
        {
        }

        public HousePostWebPage(HtmlElement form)
        {
            Form = form;
            // Elements come back in document order, so the fields, and the pairs GetPostData
            // writes, keep the form's order.
            foreach (HtmlElement ele in form.GetElementsByTagNames("input", "select", "textarea"))
            {
                string type = ele.GetAttributeString("type", string.Empty).ToLowerInvariant();
                // An element with a missing or empty name is dropped, since it has no key to post
                // under.
                if (!string.IsNullOrEmpty(ele.GetAttributeString("name", null)) && Array.IndexOf(skippedTypes, type) < 0)
                {
                    fields.Add(TextField.Create(ele));
                }
            }
        }

        // The fields of the first form; a page without a form gives an empty model with no Form.
        public static HousePostWebPage Create(string html)
        {
            List<HtmlElement> forms = HtmlDocument.Create(html).GetElementsByTagName("form");
            return forms.Count > 0 ? new HousePostWebPage(forms[0]) : new HousePostWebPage();
        }

        // The whole form element at index (from 0), or an empty string when the page has fewer forms.
        public static string GetFormHtmlByIndex(string html, int index)
        {
            List<HtmlElement> forms = HtmlDocument.Create(html).GetElementsByTagName("form");
            return index >= 0 && index < forms.Count ? forms[index].HTML : string.Empty;
        }

        public HtmlElement Form { get; private set; }

        public List<TextField> Fields
        {
            get { return fields; }
        }

        public TextField PlainTextField
        {
            // The raw-body field, if any; TextField.Create never produces this type, so only
            // hand-built fields qualify.
            get { return fields.Find(f => f.FieldType == TextFieldType.PlainText); }
        }

        // application/x-www-form-urlencoded: every field once per occurrence, unchecked radios and
        // checkboxes and the raw-body field left out.
        public string GetPostData(Encoding encoding)
        {
            StringBuilder data = new StringBuilder();
            foreach (TextField field in fields)
            {
                if (field.FieldType == TextFieldType.PlainText || (IsCheckable(field) && !field.Checked))
                {
                    continue;
                }
                // The separator goes before every pair but the first, so a form with nothing to
                // post gives an empty string.
                if (data.Length > 0)
                {
                    data.Append('&');
                }
                // A null value posts as empty; for example name "a b" with value "x&y" becomes
                // a+b=x%26y.
                data.Append(HttpUtility.UrlEncode(field.FieldName, encoding)).Append('=').Append(HttpUtility.UrlEncode(field.FieldValue ?? string.Empty, encoding));
            }
            return data.ToString();
        }

        /// <summary>
        /// Updates the first field with this name, or appends a new Text field when none exists, so
        /// an unknown name is added to the posted data; for a radio group the first radio takes the
        /// value and becomes the only checked one.
        /// </summary>
        public void SetValue(string name, string value)
        {
            TextField field = GetFieldByName(name);
            if (field == null)
            {
                AddField(new TextField(name, value));
            }
            else
            {
                Set(field, value);
            }
        }

        /// <summary>
        /// Does nothing when the element never became a field, such as a nameless or skipped input.
        /// </summary>
        public void SetFieldValue(HtmlElement ele, string value)
        {
            TextField field = GetFieldByHtmlElement(ele);
            if (field != null)
            {
                Set(field, value);
            }
        }

        public TextField GetFieldByName(string name)
        {
            // Names compare exactly, case-sensitive and ordinal.
            return fields.Find(f => f.FieldName == name);
        }

        public List<TextField> GetFieldsByName(string name)
        {
            return fields.FindAll(f => f.FieldName == name);
        }

        public TextField GetFieldByHtmlElement(HtmlElement ele)
        {
            // Comparing elements by reference works because HtmlElement keeps one wrapper per
            // node.
            return fields.Find(f => f.Ele == ele);
        }

        public void AddField(TextField field)
        {
            fields.Add(field);
        }

        public void Remove(string name)
        {
            // Removes every field with that name, so a whole radio group or checkbox list goes at
            // once.
            fields.RemoveAll(f => f.FieldName == name);
        }

        public void SetSelectByText(HtmlElement select, string text, int defaultIndex)
        {
            SetSelect(select, o => EqualsString(o.Text, text), defaultIndex);
        }

        public void SetSelectByValue(HtmlElement select, string value, int defaultIndex)
        {
            // Matches the option's value attribute, or its trimmed text when it has none, the same
            // value the select would post.
            SetSelect(select, o => EqualsString(TextField.OptionValue(o), value), defaultIndex);
        }

        public void SelectRadioByNextText(HtmlElement firstRadio, string text, int defaultIndex)
        {
            // A radio's caption here is the text right after it, as NextText finds it.
            SelectRadio(firstRadio, f => EqualsString(f.Ele.NextText, text), defaultIndex);
        }

        public void SelectedRadioByParentText(HtmlElement firstRadio, string text, int defaultIndex = -1)
        {
            // The caption here is all the text of the radio's parent, such as a wrapping label.
            SelectRadio(firstRadio, f => EqualsString(f.Ele.Parent.Text, text), defaultIndex);
        }

        public void SelectedRadioByValue(HtmlElement firstRadio, string value)
        {
            // No fallback index: a value matching no radio leaves the group as it was.
            SelectRadio(firstRadio, f => EqualsString(f.FieldValue, value), -1);
        }

        // No caller passes flag = true, so it has no meaning here.
        public void SelectedCheckboxByNextText(HtmlElement firstCheckbox, List<string> texts, bool flag = false)
        {
            SelectCheckboxes(firstCheckbox, f => f.Ele.NextText, texts);
        }

        public void SelectedCheckboxByParentText(HtmlElement firstCheckbox, List<string> texts)
        {
            SelectCheckboxes(firstCheckbox, f => f.Ele.Parent.Text, texts);
        }

        public bool EqualsString(string a, string b)
        {
            return CrawlHelper.EqualsString(a, b);
        }

        private static bool IsCheckable(TextField field)
        {
            return field.FieldType == TextFieldType.Radio || field.FieldType == TextFieldType.Checkbox;
        }

        // Setting a value also makes a radio or checkbox post it (a radio alone in its group).
        private void Set(TextField field, string value)
        {
            if (field.FieldType == TextFieldType.Radio)
            {
                Check(GetFieldsByName(field.FieldName), field);
            }
            field.FieldValue = value;
            field.Checked = true;
        }

        // The matching option, else option number defaultIndex; an index out of range (-1) changes nothing.
        private void SetSelect(HtmlElement select, Predicate<HtmlElement> match, int defaultIndex)
        {
            // Only FieldValue changes; a select's field is of type Text, so GetPostData posts it
            // regardless of Checked.
            TextField field = GetFieldByHtmlElement(select);
            List<HtmlElement> options = select.GetElementsByTagName("option");
            int index = options.FindIndex(match);
            if (index < 0)
            {
                // For options A, B, C with no match, defaultIndex 2 picks C, while defaultIndex 3
                // leaves the value unchanged.
                index = defaultIndex;
            }
            if (field != null && index >= 0 && index < options.Count)
            {
                field.FieldValue = TextField.OptionValue(options[index]);
            }
        }

        // Among the radios named like firstRadio: the first that matches, else radio number defaultIndex;
        // an index out of range (-1) changes nothing.
        private void SelectRadio(HtmlElement firstRadio, Predicate<TextField> match, int defaultIndex)
        {
            // The group is every Radio field sharing firstRadio's name; an element with no field
            // gives an empty group, so nothing changes.
            List<TextField> radios = GetGroup(firstRadio, TextFieldType.Radio);
            TextField chosen = radios.Find(match);
            if (chosen == null && defaultIndex >= 0 && defaultIndex < radios.Count)
            {
                chosen = radios[defaultIndex];
            }
            if (chosen != null)
            {
                Check(radios, chosen);
            }
        }

        private void SelectCheckboxes(HtmlElement firstCheckbox, Func<TextField, string> caption, List<string> texts)
        {
            // Every box in the group is set: those whose caption equals one of the texts get
            // checked, all others unchecked, and a null list unchecks them all.
            foreach (TextField box in GetGroup(firstCheckbox, TextFieldType.Checkbox))
            {
                box.Checked = texts != null && texts.Exists(t => EqualsString(caption(box), t));
            }
        }

        private List<TextField> GetGroup(HtmlElement first, TextFieldType type)
        {
            TextField field = GetFieldByHtmlElement(first);
            return field == null ? new List<TextField>() : fields.FindAll(f => f.FieldName == field.FieldName && f.FieldType == type);
        }

        private static void Check(List<TextField> group, TextField chosen)
        {
            foreach (TextField field in group)
            {
                // Reference comparison, so exactly the chosen field ends up checked and the rest
                // of the group is left out of the post.
                field.Checked = field == chosen;
            }
        }
    }
}
