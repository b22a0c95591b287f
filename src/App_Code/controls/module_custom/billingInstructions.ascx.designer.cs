public partial class controls_module_custom_billingInstructions {
    protected global::System.Web.UI.WebControls.LinkButton btnAddBillingInstruction;
    protected global::System.Web.UI.WebControls.HiddenField hfBillingInstructions;
    protected global::System.Web.UI.WebControls.HiddenField hfDeleteConfirmation;
    protected global::System.Web.UI.WebControls.Repeater rptBillingInstructions;
    protected global::System.Web.UI.WebControls.Panel pnlGrid;
    protected global::System.Web.UI.WebControls.Label lblRowNew_AccountName;
    protected global::System.Web.UI.WebControls.TextBox txtRowNew_Account;
    protected global::System.Web.UI.WebControls.Label lblRowNew_SupplierName;
    protected global::System.Web.UI.WebControls.TextBox txtRowNew_SupplierName;
    protected global::System.Web.UI.WebControls.Label lblRowNew_AccountNo;
    protected global::System.Web.UI.WebControls.TextBox txtRowNew_AccountNo;
    protected global::System.Web.UI.WebControls.CheckBox ckRowNew_ChargeToTenant;
    protected global::System.Web.UI.WebControls.CheckBox ckRowNew_AgentToPaySupplier;
    protected global::System.Web.UI.WebControls.CheckBox ckRowNew_AgentToPayToLandlord;
    protected global::System.Web.UI.WebControls.Panel pnlBillingInstruction;
    protected global::System.Web.UI.WebControls.Button btnSaveBillingInstruction;
    protected global::System.Web.UI.WebControls.Panel pnlModal;
    protected global::System.Web.UI.UpdatePanel sfGallery;
    protected new global::System.Web.Profile.DefaultProfile Profile {
        get {
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    protected global::ASP.global_asax ApplicationInstance {
        get {
            return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
}
