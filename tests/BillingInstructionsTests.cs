/*
 * These tests drive the billing instructions surface through SurfacePage, which fetches and posts
 * the host page over HTTP, so they need the site running at BILLING_URL or the local default. Most
 * tests open a new item (item 0), post back with chosen fields, then reopen the saved item by the
 * id shown on the page to check what was stored. The hidden field hfBillingInstructions carries a
 * change list: entries split by ";" and each written as value|field|row.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

public class BillingInstructionsTests
{
    [Fact]
    public async Task NewItemShowsTheEightDefaults()
    {
        SurfacePage page = await SurfacePage.Open();

        // A new item lists eight default rows, indices 0 to 7, with two "Other" rows at the end.
        Assert.Equal(new[] { "Body Corporate Levy", "Council Property Rates", "Electricity", "Water", "Refuse", "Sewerage", "Other", "Other" }, page.AccountLabels);
        // Rows 0 and 1 show ChargeToTenant as a label, while row 2 gets a checkbox.
        Assert.True(page.Has("lblRow_ChargeToTenant_0") && page.Has("lblRow_ChargeToTenant_1"));
        Assert.False(page.Has("ckRowNew_ChargeToTenant_1"));
        Assert.True(page.Has("ckRowNew_ChargeToTenant_2"));
        // None of the default rows can be deleted, so no delete link appears anywhere.
        Assert.DoesNotContain("lnkDelete_", page.Html);
        Assert.False(page.Has("txtRowNew_Account_7"));
    }

    [Fact]
    public async Task EditsAreSavedWithTheNewItem()
    {
        // One save applies three entries to row 2; for a checkbox the entry value is "true".
        SurfacePage saved = await (await SurfacePage.Open()).PostBack("btnSave",
            new() { ["hfBillingInstructions"] = "City Power|SupplierName|2;4455|AccountNo|2;true|ChargeToTenant|2" });

        // Reopening by id proves the values were stored rather than just echoed back on the post.
        SurfacePage reopened = await SurfacePage.Open(saved.ItemId);
        Assert.Equal("City Power", reopened.Value("txtRowNew_SupplierName_2"));
        Assert.Equal("4455", reopened.Value("txtRowNew_AccountNo_2"));
        Assert.True(reopened.IsChecked("ckRowNew_ChargeToTenant_2"));
        // Row 3 was not in the change list, so it stays unchecked.
        Assert.False(reopened.IsChecked("ckRowNew_ChargeToTenant_3"));
    }

    [Fact]
    public async Task SavingAnExistingItemAgainKeepsTheLatestEdit()
    {
        SurfacePage saved = await (await SurfacePage.Open()).PostBack("btnSave", new() { ["hfBillingInstructions"] = "First|SupplierName|3" });
        // The second save starts from the reopened item, so it updates that item instead of
        // creating another.
        await (await SurfacePage.Open(saved.ItemId)).PostBack("btnSave", new() { ["hfBillingInstructions"] = "Second|SupplierName|3" });

        Assert.Equal("Second", (await SurfacePage.Open(saved.ItemId)).Value("txtRowNew_SupplierName_3"));
    }

    [Fact]
    public async Task DialogAddsACustomRow()
    {
        // The dialog fields have no row suffix. "on" is what a browser posts for a checked
        // checkbox.
        SurfacePage page = await (await SurfacePage.Open()).PostBack("btnSaveBillingInstruction",
            new() { ["txtRowNew_Account"] = "Gas", ["txtRowNew_SupplierName"] = "Gas Co", ["ckRowNew_AgentToPaySupplier"] = "on" });

        Assert.Equal("Gas", page.Value("txtRowNew_Account_8"));
        Assert.Equal("Gas Co", page.Value("txtRowNew_SupplierName_8"));
        Assert.True(page.IsChecked("ckRowNew_AgentToPaySupplier_8"));
        // The new row gets index 8, the first after the eight defaults, and unlike the defaults it
        // has a delete link.
        Assert.True(page.Has("lnkDelete_8"));
        // The dialog row is stored at once, without pressing btnSave.
        Assert.Equal("Gas", (await SurfacePage.Open(page.ItemId)).Value("txtRowNew_Account_8"));

        // A row is still added when Account is left blank.
        SurfacePage noAccount = await (await SurfacePage.Open()).PostBack("btnSaveBillingInstruction", new() { ["txtRowNew_SupplierName"] = "Someone" });
        Assert.Equal("", noAccount.Value("txtRowNew_Account_8"));
        Assert.Equal("Someone", noAccount.Value("txtRowNew_SupplierName_8"));
    }

    [Fact]
    public async Task DeletingACustomRowRenumbersTheRowsAfterIt()
    {
        SurfacePage page = await (await SurfacePage.Open()).PostBack("btnSaveBillingInstruction", new() { ["txtRowNew_Account"] = "Gas" });
        page = await page.PostBack("btnSaveBillingInstruction", new() { ["txtRowNew_Account"] = "Internet" });
        Assert.Equal("Internet", page.Value("txtRowNew_Account_9"));

        // The delete control is a postback link, not a submit button, so its name is sent in
        // __EVENTTARGET.
        page = await page.PostBack("lnkDelete_8", eventTarget: true);

        // Deleting row 8 moves row 9 down to 8, leaving eight account labels.
        Assert.Equal("Internet", page.Value("txtRowNew_Account_8"));
        Assert.False(page.Has("txtRowNew_Account_9"));
        Assert.Equal(8, page.AccountLabels.Length);
        Assert.Equal("Internet", (await SurfacePage.Open(page.ItemId)).Value("txtRowNew_Account_8"));
    }

    [Fact]
    public async Task AMalformedChangeListLandsOnTheErrorPage()
    {
        // An entry with no |field|row parts is malformed. The response ends on /error, because Url
        // is the last request's address after redirects.
        SurfacePage page = await (await SurfacePage.Open()).PostBack("btnSave", new() { ["hfBillingInstructions"] = "City Power" });

        Assert.Equal("/error", page.Url.AbsolutePath);
        Assert.Contains("not saved", page.Html);
    }
}
