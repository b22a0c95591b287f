/*
 * Models the host page as a browser sees it by scanning its HTML with regular expressions. Open
 * fetches Default.aspx for an item id (0 for a new item). Load keeps the final URL and HTML and
 * lists each input's name, type, decoded value and checked flag. PostBack rebuilds the form from
 * those inputs, applies the overrides, marks the click and posts to the same URL; it returns the
 * next page, so calls can chain. Lookups match the part of a control's name after its last "$",
 * because ASP.NET puts the container ids in front of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

// The example host page as a browser sees it: its inputs, and post backs of them.
public class SurfacePage
{
    /// <summary>
    /// Paths are appended directly, so the value must end with "/".
    /// </summary>
    static readonly string BaseUrl = Environment.GetEnvironmentVariable("BILLING_URL") ?? "http://127.0.0.1:8080/";
    static readonly HttpClient Client = new HttpClient();

    public Uri Url;
    public string Html;
    List<(string Name, string Type, string Value, bool Checked)> inputs;

    public static async Task<SurfacePage> Open(int item = 0)
    {
        return await Load(await Client.GetAsync(BaseUrl + "Default.aspx?item=" + item));
    }

    static async Task<SurfacePage> Load(HttpResponseMessage response)
    {
        // After a redirect, RequestMessage is the final request, so Url is the page actually
        // shown.
        var page = new SurfacePage { Url = response.RequestMessage.RequestUri, Html = await response.Content.ReadAsStringAsync() };
        page.inputs = Regex.Matches(page.Html, "<input[^>]*>").Select(m => m.Value).Select(tag => (
            Attribute(tag, "name"), Attribute(tag, "type"), WebUtility.HtmlDecode(Attribute(tag, "value") ?? ""), tag.Contains("checked=\""))).ToList();
        return page;
    }

    static string Attribute(string tag, string name)
    {
        // The leading whitespace keeps "name" from matching inside a longer attribute such as
        // data-name. Only double-quoted values are read; anything else gives null.
        Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
        return m.Success ? m.Groups[1].Value : null;
    }

    // Posts the form back with the fields named by the end of their names set, as a click on clickName would.
    public async Task<SurfacePage> PostBack(string clickName, Dictionary<string, string> set = null, bool eventTarget = false)
    {
        // This copies what a browser sends: it skips unnamed inputs, all submit buttons (only the
        // clicked one is added later) and unchecked checkboxes. Two inputs with the same name
        // would make ToDictionary throw.
        var fields = inputs.Where(i => i.Name != null && i.Type != "submit" && (i.Type != "checkbox" || i.Checked))
            .ToDictionary(i => i.Name, i => i.Value);
        // Each override key is a name ending and is resolved to the full name. A key that matches
        // nothing throws from First.
        foreach (var field in set ?? new Dictionary<string, string>())
            fields[FullName(field.Key)] = field.Value;
        // For a button, its full name is posted with the value "Save". For a link, __EVENTTARGET
        // is overwritten with the link's full name, as in PostBack("lnkDelete_8", eventTarget:
        // true).
        fields[eventTarget ? "__EVENTTARGET" : FullName(clickName)] = eventTarget ? FullName(clickName) : "Save";
        return await Load(await Client.PostAsync(Url, new FormUrlEncodedContent(fields)));
    }

    string FullName(string nameEnd)
    {
        // Links appear only as __doPostBack('…') calls, with their quotes HTML-encoded as &#39;,
        // so their names are taken from there. The first name ending in "$" plus nameEnd wins.
        return inputs.Select(i => i.Name).Concat(Regex.Matches(Html, "__doPostBack\\(&#39;([^&]*)&#39;").Select(m => m.Groups[1].Value))
            .First(n => n != null && n.EndsWith("$" + nameEnd));
    }

    /// <summary>
    /// If no input matches, SingleOrDefault gives a default tuple, so this returns null. If more
    /// than one matches, it throws.
    /// </summary>
    public string Value(string nameEnd) => inputs.SingleOrDefault(i => i.Name != null && i.Name.EndsWith("$" + nameEnd)).Value;
    /// <summary>
    /// Throws unless exactly one input name ends with "$" plus nameEnd.
    /// </summary>
    public bool IsChecked(string nameEnd) => inputs.Single(i => i.Name != null && i.Name.EndsWith("$" + nameEnd)).Checked;
    /// <summary>
    /// Ids use "_" separators, and an optional trailing _digits is allowed: Has("lnkDelete_8")
    /// matches both x_lnkDelete_8 and x_lnkDelete_8_2.
    /// </summary>
    public bool Has(string idEnd) => Regex.IsMatch(Html, "id=\"[^\"]*_" + idEnd + "(_\\d+)?\"");
    /// <summary>
    /// Parsing an empty match throws, so this fails on a page without the item label, such as the
    /// error page.
    /// </summary>
    public int ItemId => int.Parse(Regex.Match(Html, "id=\"propertyForm_lblItem\">(\\d+)<").Groups[1].Value);
    /// <summary>
    /// Returns the text of each AccountName label, one per row, in page order.
    /// </summary>
    public string[] AccountLabels => Regex.Matches(Html, "lblRow_AccountName_\\d+\">([^<]*)<").Select(m => m.Groups[1].Value).ToArray();
}
