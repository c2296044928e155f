using System;
using System.Collections.Generic;
using Openlab.Utils.Html;

namespace HouseClient
{
    public class HousePostWebPage
    {
        public HousePostWebPage() { }
        public HousePostWebPage(HtmlElement form) { }
        public static HousePostWebPage Create(string html) { throw new NotImplementedException(); }
        public static string GetFormHtmlByIndex(string html, int index) { throw new NotImplementedException(); }

        public HtmlElement Form { get; set; }

        public void SetValue(string name, string value) { }
        public void SetFieldValue(HtmlElement ele, string value) { }
        public TextField GetFieldByName(string name) { throw new NotImplementedException(); }
        public List<TextField> GetFieldsByName(string name) { throw new NotImplementedException(); }
        public TextField GetFieldByHtmlElement(HtmlElement ele) { throw new NotImplementedException(); }
        public void AddField(TextField field) { }
        public void Remove(string name) { }

        public void SetSelectByText(HtmlElement select, string text, int defaultIndex) { }
        public void SetSelectByValue(HtmlElement select, string value, int defaultIndex) { }
        public void SelectRadioByNextText(HtmlElement firstRadio, string text, int defaultIndex) { }
        public void SelectedRadioByParentText(HtmlElement firstRadio, string text, int defaultIndex = -1) { }
        public void SelectedRadioByValue(HtmlElement firstRadio, string value) { }
        public void SelectedCheckboxByNextText(HtmlElement firstCheckbox, List<string> texts, bool flag = false) { }
        public void SelectedCheckboxByParentText(HtmlElement firstCheckbox, List<string> texts) { }

        public bool EqualsString(string a, string b) { throw new NotImplementedException(); }
    }
}
