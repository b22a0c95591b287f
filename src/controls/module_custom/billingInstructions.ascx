<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_module_custom_billingInstructions" %>
<script type="text/javascript">
    // Records a cell's change as value|controlName|rowIdentifier, changes joined by ";".
    function AppendChangeValue(element, controlName) {
        var input = element.tagName == 'INPUT' ? element : element.getElementsByTagName('input')[0];
        var value = input.type == 'checkbox' ? String(input.checked) : input.value;
        var row = input.name.substring(input.name.lastIndexOf('_') + 1);
        var hf = document.getElementById('<%= hfBillingInstructions.ClientID %>');
        hf.value = (hf.value ? hf.value + ';' : '') + value + '|' + controlName + '|' + row;
    }
</script>
<asp:UpdatePanel ID="sfGallery" runat="server">
    <ContentTemplate>
        <asp:LinkButton ID="btnAddBillingInstruction" runat="server" Text="Add billing instruction" OnClick="btnAddBillingInstruction_Click" />
        <a href="#" data-toggle="modal" data-target=".modSurfaceBillingInstructions">Add billing instruction</a>
        <asp:HiddenField ID="hfBillingInstructions" runat="server" />
        <asp:HiddenField ID="hfDeleteConfirmation" runat="server" />
        <asp:Panel ID="pnlGrid" runat="server">
            <table class="table table-condensed">
                <tr><th>Account</th><th>Supplier name</th><th>Account no</th><th>Charge to tenant</th><th>Agent to pay supplier</th><th>Agent to pay to landlord</th><th></th></tr>
                <asp:Repeater ID="rptBillingInstructions" runat="server" OnItemDataBound="rptBillingInstructions_ItemDataBound" OnItemCommand="rptBillingInstructions_ItemCommand">
                    <ItemTemplate>
                        <tr>
                            <td><asp:Label ID="lblRow_AccountName" runat="server" /><asp:TextBox ID="txtRow_AccountName" runat="server" OnTextChanged="txtRow_BillingInstruction_TextChanged" /></td>
                            <td><asp:TextBox ID="txtRow_SupplierName" runat="server" OnTextChanged="txtRow_BillingInstruction_TextChanged" /></td>
                            <td><asp:TextBox ID="txtRow_AccountNo" runat="server" OnTextChanged="txtRow_BillingInstruction_TextChanged" /></td>
                            <td><asp:Label ID="lblRow_ChargeToTenant" runat="server" /><asp:CheckBox ID="ckRow_ChargeToTenant" runat="server" OnCheckedChanged="ckRow_BillingInstruction_CheckedChanged" /></td>
                            <td><asp:CheckBox ID="ckRow_AgentToPaySupplier" runat="server" OnCheckedChanged="ckRow_BillingInstruction_CheckedChanged" /></td>
                            <td><asp:CheckBox ID="ckRow_AgentToPayToLandlord" runat="server" OnCheckedChanged="ckRow_BillingInstruction_CheckedChanged" /></td>
                            <td><asp:LinkButton ID="lnkDelete" runat="server" /></td>
                        </tr>
                    </ItemTemplate>
                </asp:Repeater>
            </table>
        </asp:Panel>
        <asp:Panel ID="pnlModal" runat="server">
            <div class="modal fade modSurfaceBillingInstructions" tabindex="-1" role="dialog" data-backdrop="false">
                <div class="modal-dialog" role="document">
                    <div class="modal-content">
                        <div class="modal-header"><h4 class="modal-title">New billing instruction</h4></div>
                        <div class="modal-body">
                            <asp:Panel ID="pnlBillingInstruction" runat="server">
                                <asp:Label ID="lblRowNew_AccountName" runat="server" Text="Account" AssociatedControlID="txtRowNew_Account" />
                                <asp:TextBox ID="txtRowNew_Account" runat="server" CssClass="form-control" />
                                <asp:Label ID="lblRowNew_SupplierName" runat="server" Text="Supplier name" AssociatedControlID="txtRowNew_SupplierName" />
                                <asp:TextBox ID="txtRowNew_SupplierName" runat="server" CssClass="form-control" />
                                <asp:Label ID="lblRowNew_AccountNo" runat="server" Text="Account no" AssociatedControlID="txtRowNew_AccountNo" />
                                <asp:TextBox ID="txtRowNew_AccountNo" runat="server" CssClass="form-control" />
                                <asp:CheckBox ID="ckRowNew_ChargeToTenant" runat="server" Text="Charge to tenant" />
                                <asp:CheckBox ID="ckRowNew_AgentToPaySupplier" runat="server" Text="Agent to pay supplier" />
                                <asp:CheckBox ID="ckRowNew_AgentToPayToLandlord" runat="server" Text="Agent to pay to landlord" />
                            </asp:Panel>
                        </div>
                        <div class="modal-footer">
                            <asp:Button ID="btnSaveBillingInstruction" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSaveBillingInstruction_Click" />
                        </div>
                    </div>
                </div>
            </div>
        </asp:Panel>
    </ContentTemplate>
</asp:UpdatePanel>
