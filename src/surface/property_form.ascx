<%-- Example host: a surface form standing in for the maker's surface framework. --%>
<%@ Control Language="C#" ClassName="property_form" %>
<%@ Implements Interface="framework_business.ISurfaceBase" %>
<%@ Import Namespace="framework_business" %>
<%@ Import Namespace="framework_library" %>
<%@ Register TagPrefix="custom" TagName="billingInstructions" Src="~/controls/module_custom/billingInstructions.ascx" %>
<script runat="server">
    public int ItemId
    {
        get { return ViewState["itemId"] == null ? 0 : (int)ViewState["itemId"]; }
        set { ViewState["itemId"] = value; }
    }

    public void ReloadControl(oSurfaceItem surfaceItem, bool alternateView, bool readOnly, bool isNew)
    {
        ItemId = surfaceItem.recId;
        lblItem.Text = ItemId == 0 ? "new" : ItemId.ToString();
        billingInstructions.ReloadControl(FieldData());
    }

    public void SaveControl(bool alternateView, bool readOnly, bool isNew)
    {
        if (ItemId == 0)
            ItemId = Convert.ToInt32(xData.RunCustomQuery("INSERT INTO pal_SurfaceItem () VALUES (); SELECT LAST_INSERT_ID()", false));
        oSurfaceFieldData fieldData = FieldData();
        billingInstructions.SaveControlData(ref fieldData);
    }

    // The item's billing-instructions field.
    private oSurfaceFieldData FieldData()
    {
        oSurfaceFieldData fieldData = new oSurfaceFieldData { surfaceItemId = ItemId };
        foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "fieldName", "billingInstructions", "", "pal_", false))
            fieldData.surfaceFieldID = field.recId;
        return fieldData;
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        SaveControl(false, false, false);
    }
</script>
<h3>Property item <asp:UpdatePanel ID="upItem" runat="server" RenderMode="Inline"><ContentTemplate><asp:Label ID="lblItem" runat="server" /></ContentTemplate></asp:UpdatePanel></h3>
<asp:PlaceHolder runat="server"><asp:PlaceHolder runat="server"><asp:PlaceHolder runat="server"><asp:PlaceHolder runat="server"><asp:PlaceHolder runat="server"><asp:PlaceHolder runat="server"><asp:PlaceHolder runat="server">
    <custom:billingInstructions ID="billingInstructions" runat="server" />
</asp:PlaceHolder></asp:PlaceHolder></asp:PlaceHolder></asp:PlaceHolder></asp:PlaceHolder></asp:PlaceHolder></asp:PlaceHolder>
<asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
