/*
 * Unit tests of XHTMLAppStateParser.ToAppState on XHTML strings that share the Head prefix, with
 * its title, base href and status block. One test reads a state of links and nested resources, the
 * other a state holding a form with text, hidden, submit, select and checkbox fields. Relative
 * hrefs and form actions come out resolved against the base href.
 */
using System.Linq;
using DRAVEVIO.Robotics.RWS.Xhtml;
using DRAVEVIO.Robotics.RWS.Xhtml.Forms;
using DRAVEVIO.Robotics.RWS.Xhtml.Parser;
using Xunit;

namespace Tests.RWS
{
    public class XhtmlParserTests
    {
        /// <summary>
        /// Status spans are found by class: msg for the message, code for a number.
        /// </summary>
        private const string Head = "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>t1</title><base href=\"https://h:1/\"/></head><body>"
            + "<div class=\"status\"><span class=\"msg\">ok</span><span class=\"code\">7</span></div>";

        [Fact]
        public void ReadsStateWithLinksAndResources()
        {
            AppState app = XHTMLAppStateParser.ToAppState(Head + "<div class=\"state\"><a href=\"rw/x\" rel=\"self\"></a><a href=\"rw/x?start=2\" rel=\"next\"></a>"
                + "<ul><li class=\"elog\" title=\"e1\"><a href=\"rw/x/1\" rel=\"self\"></a><span class=\"code\">10</span>"
                + "<ul><li class=\"arg\" title=\"a1\"><span class=\"v\">9</span></li></ul></li></ul></div></body></html>");

            Assert.Equal("t1", app.Title);
            Assert.Equal("https://h:1/", app.BaseUrl.ToString());
            // The code span's text 7 comes back as a number.
            Assert.Equal(("ok", 7), (app.Status.Message, app.Status.Code));
            var state = Assert.IsType<ResourceState>(app.State);
            // rel=self becomes Self, resolved against the base href.
            Assert.Equal("https://h:1/rw/x", state.Self.Href);
            // rel=next is listed among navigationLinks.
            Assert.Equal("https://h:1/rw/x?start=2", state.navigationLinks.Single().Href);
            // Resources are keyed by their li title; the li class becomes TypeName, and each span
            // becomes a property keyed by its class.
            Resource resource = state.resources["e1"];
            Assert.Equal(("elog", "https://h:1/rw/x/1", "10"), (resource.TypeName, resource.Self.Href, resource.properties["code"].Value));
            // The nested ul gives the child resource with its own properties.
            Assert.Equal("9", resource.resources.Single().properties["v"].Value);
        }

        [Fact]
        public void ReadsStateWithForm()
        {
            AppState app = XHTMLAppStateParser.ToAppState(Head + "<div class=\"state\"><form id=\"f1\" action=\"rw/y?action=set\" method=\"post\">"
                + "<input type=\"text\" name=\"a\" value=\"1\" class=\"c\"/><input type=\"hidden\" name=\"h\" value=\"2\"/><input type=\"submit\" name=\"s\"/>"
                + "<select name=\"m\"><option value=\"x\"/><option value=\"y\" selected=\"\"/></select>"
                + "<fieldset name=\"g\"><input type=\"checkbox\" name=\"b\" value=\"3\" checked=\"\" class=\"c\"/><input type=\"checkbox\" name=\"b\" value=\"4\" class=\"c\"/><input type=\"checkbox\" name=\"b\" value=\"5\"/></fieldset>"
                + "</form></div></body></html>");

            Form form = Assert.IsType<FormResourceState>(app.State).GetFormCollection().GetForm("f1");
            // The action is resolved against the base href; its query string is kept.
            Assert.Equal(("https://h:1/rw/y?action=set", "post"), (form.Action, form.Method));
            // Distinct and OrderBy let the check hold whatever the order and even if a name is in
            // both lists; the fieldset's checkboxes are in neither list.
            Assert.Equal(new[] { "a", "h", "m" }, form.GetFormFields().Concat(form.GetHiddenFormFields()).Select(f => f.Name).Distinct().OrderBy(n => n));
            // The option with a selected attribute is returned, though it is not first.
            Assert.Equal("y", ((SelectFormField)form.GetNamedFormField("m")).GetSelectedOption());
            // The submit input is not a named field.
            Assert.Null(form.GetNamedFormField("s"));
            // each field with the class once, none without it
            Assert.Equal(new[] { "3", "4" }, form.GetFieldSet("g").GetFormFieldsWithClass("c").Select(f => ((CheckboxFormField)f).Value));
        }
    }
}
