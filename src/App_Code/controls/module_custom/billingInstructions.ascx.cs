/*
 * Loads, edits and saves a list of billing instructions for one surface item, displayed as a
 * repeater inside a surface form. All instructions for one entity are stored as a single JSON
 * document in prop1_BillingInstructions. ReloadControl records the surface ids in ViewState. It
 * loads the JSON, or eight default rows if there is none, into a List<BillingInstruction> kept in
 * ViewState, and ItemDataBound renders it. Repeater inputs call AppendChangeValue on change.
 * GetRepeaterData later reads edits from hfBillingInstructions as value|name|row entries joined by
 * ';' and applies them to that list, and CreateBillingInstructionJSON writes the list back through
 * a stored procedure. An entity with no id yet is keyed by a placeholder above one million and
 * later re-keyed to the real id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Newtonsoft.Json;
using framework_business;
using framework_library;

public partial class controls_module_custom_billingInstructions : UserControl, ISurfaceControlBase
{
    /// <summary>
    /// Called by the enclosing surface to bind this control to a surface item. Any failure is
    /// logged and the response is redirected to /error without ending the request.
    /// </summary>
    public void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false)
    {
        try
        {
            ISurfaceBase iSurface;
            string surface;
            int position;
            string surfaceName;
            try
            {
                // The hosting surface is expected exactly eight parents up. If the cast or lookup
                // fails, the empty catch skips only the button setup and loading continues.
                iSurface = (ISurfaceBase)this.Parent.Parent.Parent.Parent.Parent.Parent.Parent.Parent;
                surface = ((TemplateControl)iSurface).AppRelativeVirtualPath;
                // For "~/forms/tenant_form.ascx", position points just past the last '/', so the
                // substring is "tenant_form.ascx" and surfaceName is "tenant".
                position = surface.LastIndexOf("/") + 1;
                surfaceName = surface.Substring(position).Replace("_form.ascx", "");
                btnAddBillingInstruction.ValidationGroup = surfaceName;
                btnAddBillingInstruction.Visible = false;
            }
            catch
            {
            }

            SurfaceId = controlFieldData.surfaceId;
            SurfaceItemId = controlFieldData.surfaceItemId;

            // When several surface fields match, the loop keeps the recId of the last one.
            foreach (oSurfaceField x in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", controlFieldData.surfaceFieldID.ToString(), "", "pal_", false))
            {
                SurfaceFieldId = x.recId;
            }

            // Must run after SurfaceItemId is stored, because default rows created here copy
            // SurfaceItemId from ViewState.
            ReadBillingInstructionsForSurface(SurfaceItemId);
        }
        catch (Exception ex)
        {
            exception.HandleException("billingInstructions:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Persists the current list for the surface item given by the surface. Hidden-field edits are
    /// applied first, and a record saved under the placeholder is re-keyed before the final save.
    /// </summary>
    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData)
    {
        try
        {
            // Applies pending client edits to the ViewState list before it is serialised. Without
            // this, edits since the last bind would be lost.
            GetRepeaterData();
            // SurfaceItemId reads 0 only when 0 was stored explicitly; an unset value falls back
            // to the placeholder. In that case the stored record is moved from the placeholder to
            // the surface item's real id.
            if (SurfaceItemId == 0)
                UpdateBillingInstructionsObject(_surfaceFieldData.surfaceItemId,BillingInstructions_PlaceHolderValue);

            PropertyBillingInstructions pbi = new PropertyBillingInstructions();
            pbi.BillingInstructions = BillingInstructions;
            // Set before CreateBillingInstructionJSON so the record is written under the surface's
            // id rather than the placeholder.
            SurfaceItemId = _surfaceFieldData.surfaceItemId;
            pbi.SurfaceItemId = SurfaceItemId;

            CreateBillingInstructionJSON(pbi);
        }
        catch (Exception ex)
        {
            exception.HandleException("billingInstructions:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
        finally
        {
            // Runs even after an error redirect, asking the surface to reload for each matching
            // surface item so the repeater rebinds from the saved JSON.
            ISurfaceBase iSurface = (ISurfaceBase)this.Parent.Parent.Parent.Parent.Parent.Parent.Parent.Parent;
            foreach (oSurfaceItem x in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", SurfaceItemId.ToString(), "", "pal_", false))
            {
                iSurface.ReloadControl(x, false, false, false);
            }
        }
    }
    /// <summary>
    /// Applies client edits and saves them, using the placeholder as the entity id when no surface
    /// item id is stored.
    /// </summary>
    private void SaveOnNew()
    {
        GetRepeaterData();
        PropertyBillingInstructions pbi = new PropertyBillingInstructions();
        pbi.BillingInstructions = BillingInstructions;
        if (SurfaceItemId == 0)
            SurfaceItemId = BillingInstructions_PlaceHolderValue;
        pbi.SurfaceItemId = SurfaceItemId;
        CreateBillingInstructionJSON(pbi);
    }
    /// <summary>
    /// Parses hfBillingInstructions. For example, "ACME|SupplierName|3;true|ChargeToTenant|2" sets
    /// SupplierName on row 3 and ChargeToTenant on row 2; an empty field changes nothing.
    /// </summary>
    private void GetRepeaterData()
    {
        HiddenField hfInstructions = (HiddenField)this.FindControl("sfGallery").FindControl("hfBillingInstructions");
        if (!string.IsNullOrEmpty(hfInstructions.Value))
        {
            string changedValues = hfInstructions.Value.ToString();
            List<string> changes = changedValues.Split(';').ToList();
            foreach (string change in changes)
            {
                List<string> parts = change.Split('|').ToList();
                string controlValue = parts[0].ToString();
                string controlName = parts[1].ToString();
                // -1 is passed to utils.ToInt as its fallback. A row id not present in the list
                // makes UpdateBillingInstructionsObject add a new row.
                int rowIdentifier = utils.ToInt(parts[2], -1);
                UpdateBillingInstructionsObject(controlName, controlValue, rowIdentifier);
            }
        }
    }

    #region propertyData

    /// <summary>
    /// Id of the surface item whose instructions are shown. When nothing is stored, it falls back
    /// to the placeholder id, so new rows and saves are keyed by the placeholder.
    /// </summary>
    private int SurfaceItemId
    {
        get
        {
            if (ViewState["surfaceItemId"] != null)
                return (int)ViewState["surfaceItemId"];
            else
                return BillingInstructions_PlaceHolderValue;
        }
        set
        {
            ViewState["surfaceItemId"] = value;
        }
    }
    /// <summary>
    /// Record id of the surface field found in ReloadControl, or 0 when not set.
    /// </summary>
    private int SurfaceFieldId
    {
        get
        {
            if (ViewState["surfaceFieldId"] != null)
                return (Convert.ToInt32(ViewState["surfaceFieldId"]));
            else
                return 0;
        }
        set
        {
            ViewState["surfaceFieldId"] = value;
        }
    }
    /// <summary>
    /// Surface id copied from the field data in ReloadControl, or 0 when not set.
    /// </summary>
    private int SurfaceId
    {
        get
        {
            if (ViewState["surfaceId"] != null)
                return (Convert.ToInt32(ViewState["surfaceId"]));
            else
                return 0;
        }
        set
        {
            ViewState["surfaceId"] = value;
        }
    }

    private int RecordLimit
    {
        get
        {
            if (ViewState["recordLimit"] == null)
                return 0;
            else
                return ((int)ViewState["recordLimit"]);
        }
        set
        {
            ViewState["recordLimit"] = value;
        }
    }

    /// <summary>
    /// Highest RowIdentifier of the fixed default rows. ReadBillingInstructionsForSurface sets it
    /// to 7, so rows 0 to 7 are fixed and later rows are user-added.
    /// </summary>
    private int BillingInstructionCount
    {
        get
        {
            if (ViewState["billingInstructionCount"] != null)
                return ((int)ViewState["billingInstructionCount"]);
            else
                return 0;
        }
        set
        {
            ViewState["billingInstructionCount"] = value;
        }
    }

    /// <summary>
    /// Temporary entity id for records whose surface item has no id yet. It is computed once from
    /// the table and then cached in ViewState for later postbacks.
    /// </summary>
    private int BillingInstructions_PlaceHolderValue
    {
        get
        {
            if (ViewState["billingInstructionsPlaceHolderValue"] != null)
            {
                return ((int)ViewState["billingInstructionsPlaceHolderValue"]);
            }
            else
            {
                string sqlQuery = "SELECT MAX(entityId) AS 'entityId' FROM dbo.prop1_BillingInstructions";
                var billingInstructions = xData.GetCustomCollection("recId", typeof(oBillingInstructions), sqlQuery, "", "publ_", false);
                // Starting point when no stored entityId exceeds one million. If MAX(entityId) is
                // 42, the placeholder is 1000000.
                int placeHolderValue = 1000000;
                foreach (oBillingInstructions b in billingInstructions)
                {
                    int entityId = b.entityId;
                    if (entityId > 1000000)
                    {
                        // If MAX(entityId) is 1000005, the placeholder becomes 1000015.
                        placeHolderValue = entityId + 10;// in the event that we have to make multiple changes prior to the record ever being saved, we need to make sure that placeholder values aren't used more than once.
                    }
                }
                // Caching keeps every later read in this control's ViewState on the same number,
                // so records keyed by it can be found again.
                BillingInstructions_PlaceHolderValue = placeHolderValue;
                return placeHolderValue;
            }
        }
        set
        {
            ViewState["billingInstructionsPlaceHolderValue"] = value;
        }
    }

    /// <summary>
    /// The working list of instructions, held in ViewState and therefore serialisable. It is null
    /// until ReadBillingInstructionsForSurface stores a list. Callers modify the returned list in
    /// place, and those changes are what ViewState saves.
    /// </summary>
    private List<BillingInstruction> BillingInstructions
    {
        get
        {
            return (List<BillingInstruction>)ViewState["billingInstructions"];
        }
        set
        {
            ViewState["billingInstructions"] = value;
        }
    }
    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Loads the JSON for the given entity id, falls back to default rows when it is missing or
    /// empty, and binds the repeater.
    /// </summary>
    private void ReadBillingInstructionsForSurface(int SurfaceItemId)
    {
        PropertyBillingInstructions pbi = new PropertyBillingInstructions();
        // The parameter shadows the SurfaceItemId property inside this method, so the query uses
        // the value passed in.
        DataTable dt = xData.GetDynamicByCriteriaSpecific("recId", typeof(oBillingInstructions), "entityId", SurfaceItemId.ToString(), "recId", "prop1_", null, false);
        // Only the first returned row's billingInstructions column is used; an invalid table
        // leaves the string empty.
        string JSONstring = utils.TableIsValid(dt) ? dt.Rows[0]["billingInstructions"].ToString() : "";

        if (!string.IsNullOrWhiteSpace(JSONstring))
        {
            // Malformed JSON throws here, and the exception is handled by the caller's catch
            // block.
            pbi = CreateBillingInstructionsObject(JSONstring);
        }

        DataTable dtInstructions = new DataTable();
        // Set before binding, because ItemDataBound compares each row against it to decide which
        // rows are fixed.
        BillingInstructionCount = 7;

        // Covers both JSON without a list and a stored empty list; either gets the eight default
        // rows.
        if (pbi.BillingInstructions == null || pbi.BillingInstructions.Count() == 0)
        {
            pbi.BillingInstructions = GenerateDefaultBillingInstructionsObject(BillingInstructionCount);
            dtInstructions = utils.ConvertToDataTable<BillingInstruction>(pbi.BillingInstructions);
        }
        else
        {
            dtInstructions = utils.ConvertToDataTable<BillingInstruction>(pbi.BillingInstructions);
        }
        BillingInstructions = pbi.BillingInstructions;

        // DataBind raises rptBillingInstructions_ItemDataBound once for each row of
        // dtInstructions.
        rptBillingInstructions.DataSource = dtInstructions;
        rptBillingInstructions.DataBind();

    }
    /// <summary>
    /// Maps the stored JSON onto PropertyBillingInstructions by property name using Json.NET.
    /// </summary>
    private PropertyBillingInstructions CreateBillingInstructionsObject(string jsonstring)
    {
        PropertyBillingInstructions pbi = JsonConvert.DeserializeObject<PropertyBillingInstructions>(jsonstring);
        return pbi;
    }
    /// <summary>
    /// Serialises the list and upserts it through sproc_PROP1_BillingInstructions_AddUpdate, keyed
    /// by entityId.
    /// </summary>
    private void CreateBillingInstructionJSON(PropertyBillingInstructions pbi)
    {


        string JSONstring = JsonConvert.SerializeObject(pbi, Formatting.Indented);


        oBillingInstructions oBI = new oBillingInstructions();
        // A stored SurfaceItemId of 0 means the item has no id yet, so the record is keyed by the
        // placeholder instead.
        if (SurfaceItemId == 0)
        {
            oBI.entityId = BillingInstructions_PlaceHolderValue;
        }
        else
            oBI.entityId = SurfaceItemId;

        oBI.billingInstructions = JSONstring;

        // Builds stored-procedure parameters from every public property of oBI, with "recId"
        // passed to utils.ToDynamicParamList.
        List<oDynamicParam> dynamicParams = utils.ToDynamicParamList(oBI.GetType().GetProperties().ToList(), oBI, "recId");
        xData.SaveTypedByProc("recId", typeof(oBillingInstructions), oBI, "sproc_PROP1_BillingInstructions_AddUpdate", dynamicParams, "pal_", false);
    }

    /// <summary>
    /// The loop bound is inclusive, so a count of 7 yields eight rows with RowIdentifier 0 through
    /// 7.
    /// </summary>
    private List<BillingInstruction> GenerateDefaultBillingInstructionsObject(int BillingInstructionCount)
    {
        List<BillingInstruction> l = new List<BillingInstruction>();
        for (int x = 0; x <= BillingInstructionCount;x++)
        {
            BillingInstruction bi = new BillingInstruction();
            bi.SurfaceItemId = SurfaceItemId;
            bi.RowIdentifier = x;
            bi.Account = DetermineDefaultAccountName(x);
            bi.SupplierName = "";
            bi.AccountNo = "";
            // Flags are stored as strings; ItemDataBound turns them into checkbox states with
            // Convert.ToBoolean.
            bi.ChargeToTenant = "false";
            bi.AgentToPaySupplier = "false";
            bi.AgentToPayToLandlord = "false";
            l.Add(bi);
        }
        return l;
    }
    /// <summary>
    /// Fixed account names for rows 0 to 7; any other row gets "", which lets a typed account name
    /// be kept.
    /// </summary>
    private string DetermineDefaultAccountName(int rowIdentifier)
    {
        switch (rowIdentifier)
        {
            case 0:
                return "Body Corporate Levy";

            case 1:
                return "Council Property Rates";
            case 2:
                return "Electricity";
            case 3:
                return "Water";
            case 4:
                return "Refuse";
            case 5:
                return "Sewerage";
            case 6:
                return "Other";
            case 7:
                return "Other";
            default:
                return "";
        }
    }
    /// <summary>
    /// Renders one row. Controls are renamed per row, client change handlers are attached, and the
    /// row's values are copied into the controls.
    /// </summary>
    protected void rptBillingInstructions_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // Values are read by position, so the indexes below assume columns follow
        // BillingInstruction's declaration order: 1 RowIdentifier, 2 Account, 3 SupplierName, 4
        // AccountNo, then the three flags at 5 to 7.
        var valueSet = ((DataRowView)e.Item.DataItem).Row.ItemArray.Select(c => c.ToString()).ToList<string>();
        int rowIdentifier = Convert.ToInt32(valueSet[1]);

        //Account
        Label lblAccount = (Label)e.Item.FindControl("lblRow_AccountName");
        TextBox txtAccount = (TextBox)e.Item.FindControl("txtRow_AccountName");
        // Appending the row id gives each row distinct IDs, for example txtRowNew_Account_3.
        txtAccount.ID = string.Format("txtRowNew_Account_{0}", rowIdentifier);
        txtAccount.AutoPostBack = false;
        // The handler is added only when missing, so rebinding does not attach it twice. Its
        // second argument matches the names UpdateBillingInstructionsObject recognises.
        if (string.IsNullOrEmpty(txtAccount.Attributes["onchange"]))
            txtAccount.Attributes.Add("onchange", "AppendChangeValue(this,'Account')");


        //supplier name
        TextBox txtSupplierName = (TextBox)e.Item.FindControl("txtRow_SupplierName");
        txtSupplierName.ID = string.Format("txtRowNew_SupplierName_{0}", rowIdentifier);
        txtSupplierName.AutoPostBack = false;
        if (string.IsNullOrEmpty(txtSupplierName.Attributes["onchange"]))
            txtSupplierName.Attributes.Add("onchange", "AppendChangeValue(this,'SupplierName')");

        //account no
        TextBox txtAccountNo = (TextBox)e.Item.FindControl("txtRow_AccountNo");
        txtAccountNo.ID = string.Format("txtRowNew_AccountNo_{0}", rowIdentifier);
        txtAccountNo.AutoPostBack = false;
        if (string.IsNullOrEmpty(txtAccountNo.Attributes["onchange"]))
            txtAccountNo.Attributes.Add("onchange", "AppendChangeValue(this,'AccountNo')");

        //Charge to tenant
        Label lblChargeToTenant = (Label)e.Item.FindControl("lblRow_ChargeToTenant");
        CheckBox ckChargeToTenant = (CheckBox)e.Item.FindControl("ckRow_ChargeToTenant");
        ckChargeToTenant.ID = string.Format("ckRowNew_ChargeToTenant_{0}", rowIdentifier);
        ckChargeToTenant.AutoPostBack = false;
        if (string.IsNullOrEmpty(ckChargeToTenant.Attributes["onclick"]))
            ckChargeToTenant.Attributes.Add("onclick", "AppendChangeValue(this,'ChargeToTenant')");

        //Agent to pay supplier
        CheckBox ckAgentToPaySupplier = (CheckBox)e.Item.FindControl("ckRow_AgentToPaySupplier");
        ckAgentToPaySupplier.ID = string.Format("ckRowNew_AgentToPaySupplier_{0}", rowIdentifier);
        ckAgentToPaySupplier.AutoPostBack = false;
        if (string.IsNullOrEmpty(ckAgentToPaySupplier.Attributes["onclick"]))
            ckAgentToPaySupplier.Attributes.Add("onclick", "AppendChangeValue(this,'AgentToPaySupplier')");

        //Agent to pay landlord
        CheckBox ckAgentToPayLandlord = (CheckBox)e.Item.FindControl("ckRow_AgentToPayToLandlord");
        ckAgentToPayLandlord.ID = string.Format("ckRowNew_AgentToPayToLandlord_{0}", rowIdentifier);
        ckAgentToPayLandlord.AutoPostBack = false;
        if (string.IsNullOrEmpty(ckAgentToPayLandlord.Attributes["onclick"]))
            ckAgentToPayLandlord.Attributes.Add("onclick", "AppendChangeValue(this,'AgentToPayToLandlord')");


        // The delete link carries the row id as its command argument, which
        // rptBillingInstructions_ItemCommand reads back.
        LinkButton lnkDelete = (LinkButton)e.Item.FindControl("lnkDelete");
        lnkDelete.ID = string.Format("lnkDelete_{0}", rowIdentifier);
        lnkDelete.CommandName = "delete";
        lnkDelete.CommandArgument = rowIdentifier.ToString();
        lnkDelete.CssClass = "glyphicon glyphicon-remove palette-remove";
        lnkDelete.Attributes.Add("data-toggle", "tooltip");
        lnkDelete.Attributes.Add("title", "Delete this instruction");


        string account = valueSet[2];
        string supplierName = valueSet[3];
        string accountNo = valueSet[4];
        bool chargeToTenant = false;
        // A blank flag stays false; otherwise the text must be "true" or "false" in any case, or
        // Convert.ToBoolean throws.
        if (!string.IsNullOrWhiteSpace(valueSet[5]))
            chargeToTenant = Convert.ToBoolean(valueSet[5]);
        bool agentToPaySupplier = false;
        if (!string.IsNullOrWhiteSpace(valueSet[6]))
            agentToPaySupplier = Convert.ToBoolean(valueSet[6]);
        bool agentToPayToLandlord = false;
        if (!string.IsNullOrWhiteSpace(valueSet[7]))
            agentToPayToLandlord = Convert.ToBoolean(valueSet[7]);


        txtAccount.Text = account;
        lblAccount.Text = account;
        txtSupplierName.Text = supplierName;
        txtAccountNo.Text = accountNo;
        ckChargeToTenant.Checked = chargeToTenant;
        lblChargeToTenant.Text = "N/A";
        ckAgentToPaySupplier.Checked = agentToPaySupplier;
        ckAgentToPayLandlord.Checked = agentToPayToLandlord;

        // With BillingInstructionCount at 7, rows 0 to 7 show the account as a read-only label and
        // cannot be deleted. Rows 8 and above get an editable account box and a delete link.
        if (rowIdentifier <= BillingInstructionCount)
        {
            txtAccount.Visible = false;
            lblAccount.Visible = true;

            lnkDelete.Visible = false;
            lnkDelete.CommandName = "";
            lnkDelete.CommandArgument = "";
            lnkDelete.Attributes.Remove("OnClientClick");
        }
        else
        {

            txtAccount.Visible = true;
            lblAccount.Visible = false;

            lnkDelete.Visible = true;
            lnkDelete.CommandName = "delete";
            lnkDelete.CommandArgument = rowIdentifier.ToString();
        }

        // Rows 0 and 1 (the levy and rates rows in the default set) show "N/A" instead of the
        // charge-to-tenant checkbox.
        if (rowIdentifier <= 1)
        {
            ckChargeToTenant.Visible = false;
            lblChargeToTenant.Visible = true;
        }
        else
        {
            ckChargeToTenant.Visible = true;
            lblChargeToTenant.Visible = false;
        }

    }
    /// <summary>
    /// Handles repeater commands; only "delete" does anything. Afterwards the surface is reloaded
    /// regardless of success.
    /// </summary>
    protected void rptBillingInstructions_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        try
        {
            // Parsed before the switch, so an empty or non-numeric argument throws and goes to the
            // catch block.
            int rowIdentifier = Convert.ToInt32(e.CommandArgument);
            string commandArg = e.CommandName;
            switch (commandArg)
            {
                case "delete":
                    DeleteInstruction(rowIdentifier);
                    break;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }
        finally
        {
            ISurfaceBase iSurface = (ISurfaceBase)this.Parent.Parent.Parent.Parent.Parent.Parent.Parent.Parent;
            foreach (oSurfaceItem x in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", SurfaceItemId.ToString(), "", "pal_", false))
            {
                iSurface.ReloadControl(x, false, false, false);
            }
        }
    }
    /// <summary>
    /// Removes one row, shifts the ids of later rows down by one so they stay contiguous, and
    /// saves. For rows 0 to 10, deleting 9 renumbers row 10 to 9.
    /// </summary>
    private void DeleteInstruction(int rowID)
    {
        List<BillingInstruction> l = BillingInstructions;
        // Single throws if the id is absent or duplicated; that exception goes to the caller's
        // catch block.
        BillingInstruction bi = l.Single(r => r.RowIdentifier == rowID);
        if (bi != null)
        {
            l.Remove(bi);
            // Counts the rows after the removed one. The loop below renumbers them in ascending
            // order, so each lookup finds its row before that row's id changes.
            int itemsToAdj = l.Where(r => r.RowIdentifier > rowID).Count();
            if (itemsToAdj > 0)
            {
                int startPoint = rowID + 1;
                for (int i = 0; i <= itemsToAdj - 1; i++)
                {
                    int rowToUpdate = startPoint + i;
                    BillingInstruction bilToAdjust = l.Where(r => r.RowIdentifier == rowToUpdate).First();
                    bilToAdjust.RowIdentifier = bilToAdjust.RowIdentifier - 1;
                }
            }
        }

        // Saves the modified list under the current SurfaceItemId, which may be the placeholder.
        PropertyBillingInstructions pbi = new PropertyBillingInstructions();
        pbi.BillingInstructions = l;
        pbi.SurfaceItemId = SurfaceItemId;
        CreateBillingInstructionJSON(pbi);
    }


    protected void txtRow_BillingInstruction_TextChanged(object sender, EventArgs e)
    {

    }
    protected void ckRow_BillingInstruction_CheckedChanged(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Sets one named field on the row with the given id, creating that row if it does not exist.
    /// Names other than the six handled leave an existing row unchanged.
    /// </summary>
    private void UpdateBillingInstructionsObject(string controlName, string controlValue, int iRowIdentifier)
    {
        List<BillingInstruction> l = BillingInstructions;
        // Only the first row with a matching id is updated.
        int c = l.Where(r => r.RowIdentifier == iRowIdentifier).Count();
        if (c > 0)
        {
            BillingInstruction bi = l.Where(r => r.RowIdentifier == iRowIdentifier).First();

            if ("Account".Equals(controlName))
            {
                bi.Account = controlValue;
            }
            if ("SupplierName".Equals(controlName))
            {
                bi.SupplierName = controlValue;
            }
            if ("AccountNo".Equals(controlName))
            {
                bi.AccountNo = controlValue;
            }
            if ("ChargeToTenant".Equals(controlName))
            {
                bi.ChargeToTenant = controlValue;
            }
            if ("AgentToPaySupplier".Equals(controlName))
            {
                bi.AgentToPaySupplier = controlValue;
            }
            if ("AgentToPayToLandlord".Equals(controlName))
            {
                bi.AgentToPayToLandlord = controlValue;
            }
        }
        else
        {
            // A new row gets only the named field set; every other string field stays null until
            // later calls fill it.
            BillingInstruction bi = new BillingInstruction();
            string derivedAccountName = DetermineDefaultAccountName(iRowIdentifier);

            bi.SurfaceItemId = SurfaceItemId;
            bi.RowIdentifier = iRowIdentifier;
            if ("Account".Equals(controlName))
            {
                // For rows 0 to 7 the default account name replaces whatever was typed. For row 8,
                // where the default is "", the typed value is kept.
                bi.Account = derivedAccountName.Equals("") ? controlValue : derivedAccountName;
            }
            if ("SupplierName".Equals(controlName))
            {
                bi.SupplierName = controlValue;
            }
            if ("AccountNo".Equals(controlName))
            {
                bi.AccountNo = controlValue;
            }
            if ("ChargeToTenant".Equals(controlName))
            {
                bi.ChargeToTenant = controlValue;
            }
            if ("AgentToPaySupplier".Equals(controlName))
            {
                bi.AgentToPaySupplier = controlValue;
            }
            if ("AgentToPayToLandlord".Equals(controlName))
            {
                bi.AgentToPayToLandlord = controlValue;
            }
            // Adding to the list returned by BillingInstructions changes the ViewState copy
            // directly.
            l.Add(bi);
        }
    }

    /// <summary>
    /// Moves a record from a placeholder entity id to a real one. For example, with old 1000015 and
    /// new 532, rows tagged 1000015 are retagged 532. The JSON is saved under 1000015, and that
    /// row's entityId is then changed to 532.
    /// </summary>
    private void UpdateBillingInstructionsObject(int newEntityId, int oldEntityId)
    {
        List<BillingInstruction> l = BillingInstructions;
        int c = l.Where(r => r.SurfaceItemId == oldEntityId).Count();
        if (c > 0)
        {
            List<BillingInstruction> biList = l.Where(r => r.SurfaceItemId == oldEntityId).ToList();
            foreach (BillingInstruction bi in biList)
            {
                bi.SurfaceItemId = newEntityId;
            }
        }

        PropertyBillingInstructions pbi = new PropertyBillingInstructions();
        pbi.BillingInstructions = l;
        // pbi.SurfaceItemId is not set, so the JSON written here carries 0 for it.
        string JSONstring = JsonConvert.SerializeObject(pbi, Formatting.Indented);

        oBillingInstructions oBI = new oBillingInstructions();
        // Saved under the old id first so the upsert updates the existing placeholder record
        // before it is renamed.
        oBI.entityId = oldEntityId;
        oBI.billingInstructions = JSONstring;

        List<oDynamicParam> dynamicParams = utils.ToDynamicParamList(oBI.GetType().GetProperties().ToList(), oBI, "recId");
        xData.SaveTypedByProc("recId", typeof(oBillingInstructions), oBI, "sproc_PROP1_BillingInstructions_AddUpdate", dynamicParams, "pal_", false);

        // The ids are ints, so the formatted statement contains only digits.
        string sqlString = string.Format("UPDATE prop1_BillingInstructions SET entityId = {0} WHERE entityId = {1}", newEntityId, oldEntityId);
        xData.RunCustomQuery(sqlString, false);
    }

    /// <summary>
    /// Opens the add-instruction modal by registering a startup script that calls the jQuery modal
    /// plugin on the panel's enclosing container.
    /// </summary>
    protected void btnAddBillingInstruction_Click(object sender, EventArgs e)
    {
        try
        {
            ScriptManager.RegisterStartupScript(this.Page, Page.GetType(), "mySurfaceBillingInstructionModal", "$('#" + pnlModal.ClientID + "').closest('div').find('.modSurfaceBillingInstructions').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("billingInstructions:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Adds one user-defined row from the modal's inputs, asks the surface to save, closes the
    /// modal, and clears the inputs.
    /// </summary>
    protected void btnSaveBillingInstruction_Click(object sender, EventArgs e)
    {
        try
        {
            List<BillingInstruction> l = BillingInstructions;
            // The new row takes the next id after the highest one, so rows 0 to 7 give 8. An empty
            // list makes Max throw, and the catch block handles it.
            int maxRowIdentifier = l.Max(r => r.RowIdentifier) + 1;

            TextBox txtAccount = (TextBox)this.FindControl("sfGallery").FindControl("txtRowNew_Account");
            string Account = txtAccount.Text;
            // Blank text inputs are skipped; those fields stay null on the new row.
            if (Account.Length > 0)
            {
                UpdateBillingInstructionsObject("Account", Account, maxRowIdentifier);
            }

            TextBox txtSupplierName = (TextBox)this.FindControl("sfGallery").FindControl("txtRowNew_SupplierName");
            string SupplierName = txtSupplierName.Text;
            if (SupplierName.Length > 0)
            {
                UpdateBillingInstructionsObject("SupplierName", SupplierName, maxRowIdentifier);
            }

            TextBox txtAccountNo = (TextBox)this.FindControl("sfGallery").FindControl("txtRowNew_AccountNo");
            string AccountNo = txtAccountNo.Text;
            if (AccountNo.Length > 0)
            {
                UpdateBillingInstructionsObject("AccountNo", AccountNo, maxRowIdentifier);
            }

            CheckBox ckChargeToTenant = (CheckBox)this.FindControl("sfGallery").FindControl("ckRowNew_ChargeToTenant");
            bool ChargeToTenant = ckChargeToTenant.Checked;
            // Checkbox values are always written as "true" or "false". This call therefore creates
            // the row even when every text input was blank.
            UpdateBillingInstructionsObject("ChargeToTenant", ChargeToTenant.ToString().ToLower(), maxRowIdentifier);

            CheckBox ckAgentToPaySupplier = (CheckBox)this.FindControl("sfGallery").FindControl("ckRowNew_AgentToPaySupplier");
            bool AgentToPaySupplier = ckAgentToPaySupplier.Checked;
            UpdateBillingInstructionsObject("AgentToPaySupplier", AgentToPaySupplier.ToString().ToLower(), maxRowIdentifier);

            CheckBox ckAgentToPayToLandlord = (CheckBox)this.FindControl("sfGallery").FindControl("ckRowNew_AgentToPayToLandlord");
            bool AgentToPayToLandlord = ckAgentToPayToLandlord.Checked;
            UpdateBillingInstructionsObject("AgentToPayToLandlord", AgentToPayToLandlord.ToString().ToLower(), maxRowIdentifier);

            ISurfaceBase iSurface = (ISurfaceBase)this.Parent.Parent.Parent.Parent.Parent.Parent.Parent.Parent;
            // Asks the enclosing surface to save with all three flags false.
            iSurface.SaveControl(false,false,false);

            // Hides the modal and removes Bootstrap's modal-open class from the body so the page
            // can scroll again.
            ScriptManager.RegisterStartupScript(this.Page, Page.GetType(), "mySurfaceBillingInstructionModalClose", "$('#" + pnlModal.ClientID + "').closest('div').find('.modSurfaceBillingInstructions').modal('hide');$('body').removeClass('modal-open');", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("billingInstructions:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
        finally
        {
            // Clears the modal inputs whether or not the save succeeded.
            txtRowNew_Account.Text = "";
            txtRowNew_SupplierName.Text = "";
            txtRowNew_AccountNo.Text="";
            ckRowNew_ChargeToTenant.Checked = false;
            ckRowNew_AgentToPaySupplier.Checked = false;
            ckRowNew_AgentToPayToLandlord.Checked = false;
        }
    }
}
/// <summary>
/// Root shape of the stored JSON: the surface item id plus the array of rows.
/// </summary>
internal class PropertyBillingInstructions
{
    public int SurfaceItemId { get; set; }
    public List<BillingInstruction> BillingInstructions { get; set; }
}
/// <summary>
/// One repeater row. It is serialisable so the list can live in ViewState, and Json.NET uses its
/// public properties for the stored JSON.
/// </summary>
[Serializable]
internal class BillingInstruction : ISerializable
{
    public int SurfaceItemId { get; set; }
    public int RowIdentifier { get; set; }
    public string Account { get; set; }
    public string SupplierName { get; set; }
    public string AccountNo { get; set; }
    /// <summary>
    /// The three flags are strings holding "true" or "false", not bools, both in JSON and in
    /// ViewState.
    /// </summary>
    public string ChargeToTenant { get; set; }
    public string AgentToPaySupplier { get; set; }
    public string AgentToPayToLandlord { get; set; }

    public BillingInstruction()
    {
    }

    /// <summary>
    /// Writes every property under its own name; the protected constructor reads the same names
    /// back.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("SurfaceItemId", SurfaceItemId);
        info.AddValue("RowIdentifier", RowIdentifier);
        info.AddValue("Account", Account);
        info.AddValue("SupplierName", SupplierName);
        info.AddValue("AccountNo", AccountNo);
        info.AddValue("ChargeToTenant", ChargeToTenant);
        info.AddValue("AgentToPaySupplier", AgentToPaySupplier);
        info.AddValue("AgentToPayToLandlord", AgentToPayToLandlord);
    }
    /// <summary>
    /// Deserialisation constructor used for ViewState round trips; it must list the same names as
    /// GetObjectData.
    /// </summary>
    protected BillingInstruction(SerializationInfo info, StreamingContext context)
    {
        SurfaceItemId = info.GetInt32("SurfaceItemId");
        RowIdentifier = info.GetInt32("RowIdentifier");
        Account = info.GetString("Account");
        SupplierName = info.GetString("SupplierName");
        AccountNo = info.GetString("AccountNo");
        ChargeToTenant = info.GetString("ChargeToTenant");
        AgentToPaySupplier = info.GetString("AgentToPaySupplier");
        AgentToPayToLandlord = info.GetString("AgentToPayToLandlord");
    }
}
