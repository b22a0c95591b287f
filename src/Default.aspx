<%-- Example host: a page with one surface form, standing in for the maker's surface framework. --%>
<%@ Page Language="C#" %>
<%@ Register TagPrefix="surface" TagName="property" Src="~/surface/property_form.ascx" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        // Every load, post backs included: the control renames its rows while binding, so they are bound before the events.
        int itemId = IsPostBack ? propertyForm.ItemId : framework_library.utils.ToInt(Request.QueryString["item"], 0);
        propertyForm.ReloadControl(new framework_business.oSurfaceItem { recId = itemId }, false, false, false);
    }

    // Works around Mono: it keeps a renamed control under its old ID, so the renamed delete links
    // are only found by their UniqueID.
    public override Control FindControl(string id)
    {
        return base.FindControl(id) ?? FindByUniqueId(this, id);
    }

    private static Control FindByUniqueId(Control parent, string uniqueId)
    {
        foreach (Control child in parent.Controls)
        {
            Control found = child.UniqueID == uniqueId ? child : FindByUniqueId(child, uniqueId);
            if (found != null)
                return found;
        }
        return null;
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Billing instructions</title>
    <link rel="stylesheet" href="node_modules/bootstrap/dist/css/bootstrap.min.css" />
    <script src="node_modules/jquery/dist/jquery.min.js"></script>
    <script src="node_modules/bootstrap/dist/js/bootstrap.min.js"></script>
</head>
<body>
    <form id="form1" runat="server" class="container">
        <asp:ScriptManager ID="scriptManager" runat="server" />
        <surface:property ID="propertyForm" runat="server" />
    </form>
</body>
</html>
