/*
 * Pins down rules of HousePostWebPage, TextField, JSON, HouseHelper and CrawlHelper on a fixed
 * two-form HTML string. Each test builds its own page from Page, so changes made in one test never
 * reach another. The tests cover which form is picked, which fields reach the post data, the
 * fallbacks for choosing by visible text, and the results on input that does not match.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Openlab.Utils;
using Openlab.Utils.Html;
using Xunit;

namespace HouseClient.Tests
{
    // Rules of the helpers that the site classes rely on in branches the job tests do not reach.
    public class HelperRulesTests
    {
        /// <summary>
        /// The first form f0 holds a text field, a submit button, a select with its second option
        /// selected, a radio pair and a checkbox pair each followed by text. The second form f1
        /// holds one field.
        /// </summary>
        private const string Page =
            "<form id='f0'><input name='u' value='a'><input type='submit' name='go' value='Go'>" +
            "<select name='s'><option value='1'>One</option><option value='2' selected>Two</option><option value='3'>Three</option></select>" +
            "<input type='radio' name='r' value='1' checked>甲 <input type='radio' name='r' value='2'>乙 " +
            "<input type='checkbox' name='c' value='x'>空调 <input type='checkbox' name='c' value='y' checked>冰箱</form>" +
            "<form id='f1'><input name='second'></form>";

        [Fact]
        public void CreateTakesFirstFormAndIndexCountsFromZero()
        {
            // Create uses only the first form, so f1's field is not found, and the submit button
            // go is not kept as a field.
            HousePostWebPage page = HousePostWebPage.Create(Page);
            Assert.Equal("f0", page.Form.Id);
            Assert.Null(page.GetFieldByName("second"));
            Assert.Null(page.GetFieldByName("go"));

            // GetFormHtmlByIndex counts from zero, so index 1 is f1. Index 2 is past the last form
            // and gives a page whose Form is null and whose lookups return null.
            string second = HousePostWebPage.GetFormHtmlByIndex(Page, 1);
            Assert.StartsWith("<form id='f1'>", second);
            Assert.NotNull(HousePostWebPage.Create(second).GetFieldByName("second"));

            HousePostWebPage none = HousePostWebPage.Create(HousePostWebPage.GetFormHtmlByIndex(Page, 2));
            Assert.Null(none.Form);
            Assert.Null(none.GetFieldByName("rproid[]"));
            Assert.Null(HtmlDocument.Create(Page).GetElementById("missing"));
        }

        [Fact]
        public void PostDataLeavesOutUncheckedAndRepeatsNames()
        {
            HousePostWebPage page = HousePostWebPage.Create(Page);
            page.AddField(new TextField("pic[]", "1"));
            page.AddField(new TextField("pic[]", "2"));
            page.SetValue("new", "v");
            page.AddField(new TextField("raw", "body", TextFieldType.PlainText));
            // The unchecked radio r=2, the unchecked checkbox c=x and the submit button go are
            // left out. The select sends its selected value 2, both pic[] fields are kept in order
            // as pic%5b%5d, and SetValue added the absent field new. The PlainText field raw is
            // not in the data.
            Assert.Equal("u=a&s=2&r=1&c=y&pic%5b%5d=1&pic%5b%5d=2&new=v", page.GetPostData(Encoding.UTF8));
            Assert.Equal("body", page.PlainTextField.FieldValue);

            page.Remove("pic[]");
            Assert.Empty(page.GetFieldsByName("pic[]"));
        }

        [Fact]
        public void SelectAndRadioFallBackToIndexAndMinusOneLeavesThem()
        {
            HousePostWebPage page = HousePostWebPage.Create(Page);
            TextField select = page.GetFieldByName("s");
            // The text " Three " is trimmed to match option 3. An unmatched text with -1 leaves
            // the value as it is, while 0 falls back to the option at index 0, value 1.
            page.SetSelectByText(select.Ele, " Three ", 0);
            Assert.Equal("3", select.FieldValue);
            page.SetSelectByText(select.Ele, "none", -1);
            Assert.Equal("3", select.FieldValue);
            page.SetSelectByText(select.Ele, "none", 0);
            Assert.Equal("1", select.FieldValue);

            List<TextField> radios = page.GetFieldsByName("r");
            // Radios are chosen by the text that follows them. For the missing 丙, -1 leaves 乙
            // checked, while 0 checks the first radio and unchecks the other.
            page.SelectRadioByNextText(radios[0].Ele, "乙", 0);
            Assert.True(radios[1].Checked && !radios[0].Checked);
            page.SelectRadioByNextText(radios[0].Ele, "丙", -1);
            Assert.True(radios[1].Checked);
            page.SelectRadioByNextText(radios[0].Ele, "丙", 0);
            Assert.True(radios[0].Checked && !radios[1].Checked);

            List<TextField> boxes = page.GetFieldsByName("c");
            // Only the boxes whose text is listed end up checked, so 冰箱, which started checked, is
            // unchecked.
            page.SelectedCheckboxByNextText(boxes[0].Ele, new List<string> { "空调" });
            Assert.True(boxes[0].Checked && !boxes[1].Checked);
        }

        [Fact]
        public void TextAndJsonHelpers()
        {
            JSON json = new JSON();
            // Text that is not JSON and null both decode to null. Numbers come back as objects
            // whose ToString is "3".
            Assert.Null(json.JsonDecode("<html>not json</html>"));
            Assert.Null(json.JsonDecode(null));
            Hashtable table = (Hashtable)json.JsonDecode("{\"data\":[{\"id\":\"7\"}],\"n\":3}");
            Assert.Equal("7", ((Hashtable)((ArrayList)table["data"])[0])["id"]);
            Assert.Equal("3", table["n"].ToString());

            // A call without arguments gives an empty array, and quoted arguments are split in
            // order.
            Assert.Empty(HouseHelper.Instance.ParseJsParam("go()", '\''));
            Assert.Equal(new[] { "美丽花园", "1001" }, HouseHelper.Instance.ParseJsParam("sel('美丽花园','1001')", '\''));
            Assert.Equal("美丽花园", CrawlHelper.ConvertUnionToGB2312("\\u7f8e\\u4e3d花园"));
            Assert.Equal("一", CrawlHelper.ConvertIntToUpper(1));

            string result = "keep";
            // With no end marker TrySubString returns false and leaves the ref value as it was.
            Assert.False(CrawlHelper.TrySubString("<h1>x", "<h1>", "</h1>", ref result));
            Assert.Equal("keep", result);
            Assert.True(CrawlHelper.TrySubString("a<h1>x</h1>", "<h1>", "</h1>", ref result));
            Assert.Equal("x", result);
        }
    }
}
