/*
 * Admin user control for the page hierarchy ("canvases"). It lists the active canvases under the
 * current parent, lets the admin drill down or back up, and edits one canvas in a form. On save it
 * writes the canvas record and one meta-data row that links the canvas to a module entity, then
 * rebuilds composite templates where needed. A modal edits per-canvas file explorer settings.
 * State across postbacks lives in Session: "parentId" holds the level being browsed (0 is the top
 * level), "canvas" holds the record being edited, and "canvasId" holds its id. Save takes the
 * update path when "canvas" is present and the create path when it is not.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using framework_library;
using framework_business;

public partial class controls_admin_canvas : System.Web.UI.UserControl
{
    /// <summary>
    /// Base folder for user controls. CreateComposite joins it with "composite/composite.ascx" to
    /// name the control it passes to the composite builder.
    /// </summary>
    const string controlPath = "~/controls/";
    /// <summary>
    /// Folder passed to the composite builder alongside the template control path. It is the same
    /// folder controlPath + "composite/" points at.
    /// </summary>
    const string compositePath = "~/controls/composite/";

    #region "load data
    /// <summary>
    /// Fills the repeater with the active canvases whose parentId matches the level stored in
    /// Session, ordered by sequence. It is called again after every change to the list or to the
    /// level, so the repeater always shows the current level.
    /// </summary>
    private void BindCanvasData()
    {
        int parentId = 0;
        try
        {
            // A missing "parentId" session value leaves the level at 0, so the top level is shown.
            if (utils.verifySession("parentId")) parentId = int.Parse(Session["parentId"].ToString());

            // Field names and their values are passed as matching comma-separated lists. For
            // example, parentId 3 produces the value string "3,1" for "parentId,isActive".
            ArrayList colObjects = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "parentId,isActive", parentId + ",1", "sequence", "pal_", false);
            rptCanvasPages.DataSource = colObjects;
            rptCanvasPages.DataBind();
        }
        catch (Exception ex)
        {
            // Every handler here logs through the shared exception handler and then redirects with
            // endResponse false. Because the response is not ended, the rest of the page lifecycle
            // still runs after the redirect is queued.
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    private void BindContentPages()
    {
        try
        {
            ArrayList colObjects = xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "isActive", "1", "sequence", "pal_", false);
            ddContentPages.DataSource = colObjects;
            ddContentPages.DataTextField = "title";
            ddContentPages.DataValueField = "recId";
            ddContentPages.DataBind();
            // The placeholder is inserted after DataBind because DataBind replaces the item list.
            // Its value "0" is what the save code stores when nothing is picked.
            ddContentPages.Items.Insert(0, new ListItem("Select Content", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    private void BindTemplatePages()
    {
        try
        {
            ArrayList colObjects = xData.GetTypedByCriteriaSpecific("recId", typeof(oPageTemplate), "isActive", "1", "name", "pal_", false);
            ddPageTemplates.DataSource = colObjects;
            ddPageTemplates.DataTextField = "name";
            ddPageTemplates.DataValueField = "recId";
            ddPageTemplates.DataBind();
            // Templates are the one list whose 0 entry reads "Admin Setup" instead of a "Select"
            // prompt.
            ddPageTemplates.Items.Insert(0, new ListItem("Admin Setup", "0"));

        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private void BindSurfaceApps()
    {
        try
        {
            ArrayList colObjects = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "isActive", "1", "surface", "pal_", false);
            ddSurfaceApps.DataSource = colObjects;
            ddSurfaceApps.DataTextField = "surface";
            ddSurfaceApps.DataValueField = "recId";
            ddSurfaceApps.DataBind();
            ddSurfaceApps.Items.Insert(0, new ListItem("Select Surface", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private void BindPromotions()
    {
        try
        {
            ArrayList colObjects = xData.GetTypedByCriteriaSpecific("recId", typeof(oPromotion), "isActive", "1", "title", "pal_", false);
            ddPromotions.DataSource = colObjects;
            ddPromotions.DataTextField = "title";
            ddPromotions.DataValueField = "recId";
            ddPromotions.DataBind();
            ddPromotions.Items.Insert(0, new ListItem("Select Promotion", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private void BindReports()
    {
        try
        {
            ArrayList colObjects = xData.GetTypedByCriteriaSpecific("recId", typeof(oReport), "isActive", "1", "display", "pal_", false);
            ddReports.DataSource = colObjects;
            ddReports.DataTextField = "display";
            ddReports.DataValueField = "recId";
            ddReports.DataBind();
            ddReports.Items.Insert(0, new ListItem("Select Report", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }


    /// <summary>
    /// Fills the parent dropdown according to the level being browsed. At the top level it lists
    /// the active root canvases plus a "Main Parent Page" entry (0). Inside a level it lists only
    /// the current parent canvas, so a page created or edited there can only be placed under that
    /// parent.
    /// </summary>
    private void BindParentCanvasPages()
    {
        try
        {
            // Clears any selection left from an earlier binding, so PopulatePageFormValues and
            // btnNewCanvas_Click start from an unselected list.
            this.ddParent.ClearSelection();
            int parentId = 0;
            if (utils.verifySession("parentId")) parentId = int.Parse(Session["parentId"].ToString());
            ArrayList colObjects = new ArrayList();
            // At level 0 the query asks for active canvases whose parentId is 0. Otherwise it
            // fetches the single canvas whose id is the current level, without an isActive filter.
            if (parentId == 0)
                colObjects = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "isActive,parentId", "1,0", "sequence", "pal_", false);
            else
                colObjects = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", parentId.ToString(), "", "pal_", false);

            ddParent.DataSource = colObjects;
            ddParent.DataTextField = "display";
            ddParent.DataValueField = "recId";
            ddParent.DataBind();
            // The 0 option only makes sense at the root. Inside a level the single parent row is
            // the only choice.
            if (parentId == 0)
                ddParent.Items.Insert(0, new ListItem("Main Parent Page", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    private void BindCanvasTypes()
    {
        try
        {
            ArrayList colObjects = xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "isCanvas", "1", "sequence", "pal_", false);
            ddCanvasType.DataSource = colObjects;
            ddCanvasType.DataTextField = "module";
            ddCanvasType.DataValueField = "recId";
            ddCanvasType.DataBind();
            ddCanvasType.Items.Insert(0, new ListItem("Choose a module", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds one list of user types to four controls: the page access list and the three file
    /// explorer role dropdowns. All four therefore share the same values, including the synthetic 0
    /// entry.
    /// </summary>
    private void BindUserTypes()
    {
        try
        {
            ArrayList colObjects = xData.GetTypedByCriteriaSpecific("recId", typeof(oUserType), "isActive", "1", "sequence", "pal_", false);
            // A "Public User" entry with id 0 is built in memory and inserted at index 0 of the
            // fetched list. This makes "0" a selectable value in every control bound below, and it
            // can be stored in a canvas's userTypes.
            oUserType userType = new oUserType();
            userType.recId = 0;
            userType.userType = "Public User";
            colObjects.Insert(0, userType);

            lstUserTypes.DataSource = colObjects;
            lstUserTypes.DataTextField = "userType";
            lstUserTypes.DataValueField = "recId";
            lstUserTypes.DataBind();

            this.ddExConfigAddRole.DataSource = colObjects;
            ddExConfigAddRole.DataTextField = "userType";
            ddExConfigAddRole.DataValueField = "recId";
            ddExConfigAddRole.DataBind();

            ddExConfigDeleteRole.DataSource = colObjects;
            ddExConfigDeleteRole.DataTextField = "userType";
            ddExConfigDeleteRole.DataValueField = "recId";
            ddExConfigDeleteRole.DataBind();

            ddExConfigViewRole.DataSource = colObjects;
            ddExConfigViewRole.DataTextField = "userType";
            ddExConfigViewRole.DataValueField = "recId";
            ddExConfigViewRole.DataBind();

        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Lists active affiliate-customer users whose customerCode equals the code of the current site
    /// setup. The list is ordered by email and shows email as its text.
    /// </summary>
    private void BindCustomUsers()
    {
        try
        {
            // The three criteria values are joined into one string. For example, with an affiliate
            // type value of 5 and a setup code "X", the string becomes "1,5,X".
            ArrayList colObjects = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive,userType,customerCode", "1," + (int)pNums.UserType.AffiliateCustomer + "," + framework_business.handler.ReturnSetup(false).code, "email", "pal_", true);
            lstCustomUsers.DataSource = colObjects;
            lstCustomUsers.DataTextField = "email";
            lstCustomUsers.DataValueField = "recId";
            lstCustomUsers.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Adds sequence choices 0 to 19, 20 items in all. It appends rather than binds, so it must run
    /// only once per page instance, which is why it is called only on the first load.
    /// </summary>
    private void BindSequence()
    {
        try
        {
            for (int i = 0; i < 20; i++)
            {
                ddSequence.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region "canvas page methods
    /// <summary>
    /// Copies a canvas into the edit form. The parent, sequence, module and entity dropdowns are
    /// selected only when a matching item exists. The access lists are rebuilt from the canvas's
    /// comma-separated id strings, and the module panels are shown to match the chosen module. It
    /// relies on the Bind methods having filled every list first.
    /// </summary>
    private void PopulatePageFormValues(ref oCanvas _canvas)
    {
        try
        {
            this.txtAnalyticsCode.Value = _canvas.seoAnalyticsCode;
            this.txtDescription.Value = _canvas.description;
            this.txtExternal.Value = _canvas.externalPath;
            this.txtName.Value = _canvas.display;
            this.txtSeoDescription.Value = _canvas.seoDescription;
            this.txtSeoKeywords.Value = _canvas.seoKeywords;
            this.txtSeoTitle.Value = _canvas.seoTitle;
            this.txtSummary.Value = _canvas.summary;
            this.chkSummary.Checked = _canvas.isSummary;
            this.chkIsExternal.Checked = _canvas.isExternal;
            this.chkVisible.Checked = _canvas.isVisible;
            this.chkVisibleFooter.Checked = _canvas.isVisibleFooter;
            this.chkIsComposite.Checked = _canvas.isComposite;
            this.chkIsDefaultToForm.Checked = _canvas.isDefaultToForm;
            this.chkIsRightAligned.Checked = _canvas.isRightAligned;
            this.chkIsAccessible.Checked = _canvas.isAccessible;
            this.chklPanelShown.Checked = _canvas.isPanelShown;
            this.chkSecure.Checked = _canvas.isSecureLandingPage;
            this.chkHideNav.Checked = _canvas.hideNavigation;

            //get available options
            if (this.ddParent.Items.FindByValue(_canvas.parentId.ToString()) != null)
                this.ddParent.SelectedValue = _canvas.parentId.ToString();

            // A sequence of 0 leaves the dropdown's current selection as it is. Only values 1 to
            // 19 have an item to match.
            if (_canvas.sequence > 0)
                this.ddSequence.SelectedValue = _canvas.sequence.ToString();

            //find selected content option
            ArrayList colCanvasMetaData = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvasMetaData), "canvasId,isActive", _canvas.recId + ",1", "sequence", "pal_", false);
            // Each active meta-data row of the canvas selects its module and then its entity. With
            // several rows, the last one processed decides the final selection.
            foreach (oCanvasMetaData canvasMetaData in colCanvasMetaData)
            {
                if (this.ddCanvasType.Items.FindByValue(canvasMetaData.moduleId.ToString()) != null)
                    this.ddCanvasType.SelectedValue = canvasMetaData.moduleId.ToString();

                // The switch reads the dropdown's selected value rather than the row's moduleId.
                // If the row's module had no item, the previously selected module decides which
                // entity list is set. internalFileExplorer has no case here, because it links to
                // no entity list.
                switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), int.Parse(this.ddCanvasType.SelectedValue)))
                {
                    case pNums.Module.content:
                        if (this.ddContentPages.Items.FindByValue(canvasMetaData.entityId.ToString()) != null)
                            this.ddContentPages.SelectedValue = canvasMetaData.entityId.ToString();
                        break;
                    case pNums.Module.surface:
                        if (this.ddSurfaceApps.Items.FindByValue(canvasMetaData.entityId.ToString()) != null)
                            this.ddSurfaceApps.SelectedValue = canvasMetaData.entityId.ToString();
                        break;
                    case pNums.Module.report:
                        if (this.ddReports.Items.FindByValue(canvasMetaData.entityId.ToString()) != null)
                            this.ddReports.SelectedValue = canvasMetaData.entityId.ToString();
                        break;
                    case pNums.Module.promotion:
                        if (this.ddPromotions.Items.FindByValue(canvasMetaData.entityId.ToString()) != null)
                            this.ddPromotions.SelectedValue = canvasMetaData.entityId.ToString();
                        break;
                    case pNums.Module.pageTemplate:
                        if (this.ddPageTemplates.Items.FindByValue(canvasMetaData.entityId.ToString()) != null)
                            this.ddPageTemplates.SelectedValue = canvasMetaData.entityId.ToString();
                        break;
                }
            }

            //populate form
            lstUserTypes.ClearSelection();
            // userTypes holds user type ids separated by commas. For example, "0,3" selects
            // "Public User" and the type whose recId is 3. Ids with no matching item are ignored.
            if (_canvas.userTypes != string.Empty)
            {
                string[] items = _canvas.userTypes.Split(char.Parse(","));
                for (int i = 0; i < items.Length; i++)
                {
                    string item = items[i];
                    foreach (ListItem userType in lstUserTypes.Items)
                        if (userType.Value == item)
                        {
                            userType.Selected = true;
                            break;
                        }
                }
            }

            // Same id-list matching for the custom users list, using user recIds.
            lstCustomUsers.ClearSelection();
            if (_canvas.customUsers != string.Empty)
            {
                string[] items = _canvas.customUsers.Split(char.Parse(","));
                for (int i = 0; i < items.Length; i++)
                {
                    string item = items[i];
                    foreach (ListItem customUser in lstCustomUsers.Items)
                        if (customUser.Value == item)
                        {
                            customUser.Selected = true;
                            break;
                        }
                }
            }

            // Shows the entity panel that belongs to the module just selected, so the form matches
            // the loaded canvas.
            ToggleCanvasType();
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Writes the form back onto the given canvas object without saving it. The caller decides
    /// whether to update or insert. Fields that have no control on the form keep the values the
    /// object already had.
    /// </summary>
    private void SavePageFormValues(ref oCanvas _canvas)
    {
        try
        {
            _canvas.seoAnalyticsCode = this.txtAnalyticsCode.Value;
            _canvas.description = this.txtDescription.Value;
            _canvas.externalPath = this.txtExternal.Value;
            _canvas.display = this.txtName.Value;
            // The URL-style name is derived from the display name. Whatever utils.stripCharacters
            // returns has each space turned into "~", so "About Us" would become "About~Us" if it
            // passes through unchanged.
            _canvas.name = utils.stripCharacters(this.txtName.Value).Replace(" ", "~");
            _canvas.seoDescription = this.txtSeoDescription.Value;
            _canvas.seoKeywords = this.txtSeoKeywords.Value;
            _canvas.seoTitle = this.txtSeoTitle.Value;
            _canvas.isExternal = chkIsExternal.Checked;
            _canvas.isDefaultToForm = chkIsDefaultToForm.Checked;
            _canvas.isRightAligned = chkIsRightAligned.Checked;
            _canvas.isVisible = chkVisible.Checked;
            _canvas.isVisibleFooter = chkVisibleFooter.Checked;
            _canvas.isComposite = chkIsComposite.Checked;
            _canvas.isAccessible = chkIsAccessible.Checked;
            _canvas.isPanelShown = chklPanelShown.Checked;
            _canvas.isSecureLandingPage = chkSecure.Checked;
            _canvas.hideNavigation = chkHideNav.Checked;


            // The parent and sequence dropdowns always hold numeric values ("0" through "19", or
            // record ids), so int.Parse succeeds for any bound item.
            _canvas.parentId = int.Parse(this.ddParent.SelectedValue);
            _canvas.sequence = int.Parse(this.ddSequence.SelectedValue);
            _canvas.summary = this.txtSummary.Value;
            _canvas.isSummary = this.chkSummary.Checked;

            // Rebuilds the list with no leading comma. Selecting ids 0 and 3 gives "0,3", and
            // selecting nothing gives an empty string.
            _canvas.userTypes = string.Empty;
            foreach (ListItem userType in lstUserTypes.Items)
                if (userType.Selected)
                    if (_canvas.userTypes == string.Empty) _canvas.userTypes = userType.Value;
                    else _canvas.userTypes += "," + userType.Value;

            _canvas.customUsers = string.Empty;
            foreach (ListItem customUser in lstCustomUsers.Items)
                if (customUser.Selected)
                    if (_canvas.customUsers == string.Empty) _canvas.customUsers = customUser.Value;
                    else _canvas.customUsers += "," + customUser.Value;


            // A canvas is marked restricted whenever any user type is selected, "Public User"
            // included. Custom users alone do not set the flag.
            if (_canvas.userTypes != string.Empty) _canvas.isRestricted = true;
            else _canvas.isRestricted = false;

        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }

    }
    /// <summary>
    /// Switches between the list view and the edit view. Any other name leaves both panels as they
    /// are. In every case the result message is hidden, so a message from an earlier action does
    /// not carry over.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlCanvasPage":
                this.pnlCanvasPage.Visible = true;
                this.pnlCanvasList.Visible = false;
                break;
            case "pnlCanvasList":
                this.pnlCanvasPage.Visible = false;
                this.pnlCanvasList.Visible = true;
                break;
        }

        this.pnlResult.Visible = false;
    }

    /// <summary>
    /// Shows at most one module-specific panel for the selected module. Promotion and any value
    /// without a case, such as the "0" placeholder, hide all five panels. It throws if the selected
    /// value is not numeric.
    /// </summary>
    private void ToggleCanvasType()
    {
        switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), int.Parse(this.ddCanvasType.SelectedValue)))
        {
            case pNums.Module.content:
                this.pnlSelectContentPage.Visible = true;
                this.pnlSelectSurface.Visible = false;
                this.pnlSelectReport.Visible = false;
                this.pnlManageExplorerConfig.Visible = false;
                this.pnlSelectPageTemplate.Visible = false;
                break;
            case pNums.Module.surface:
                this.pnlSelectSurface.Visible = true;
                this.pnlSelectContentPage.Visible = false;
                this.pnlSelectReport.Visible = false;
                this.pnlManageExplorerConfig.Visible = false;
                this.pnlSelectPageTemplate.Visible = false;
                break;
            case pNums.Module.report:
                this.pnlSelectSurface.Visible = false;
                this.pnlSelectReport.Visible = true;
                this.pnlSelectContentPage.Visible = false;
                this.pnlManageExplorerConfig.Visible = false;
                this.pnlSelectPageTemplate.Visible = false;
                break;
            // Promotion is handled here but has no panel of its own, so it hides all five panels
            // just like the default case.
            case pNums.Module.promotion:
                this.pnlSelectSurface.Visible = false;
                this.pnlSelectContentPage.Visible = false;
                this.pnlSelectReport.Visible = false;
                this.pnlManageExplorerConfig.Visible = false;
                this.pnlSelectPageTemplate.Visible = false;
                break;
            case pNums.Module.internalFileExplorer:
                this.pnlSelectContentPage.Visible = false;
                this.pnlSelectSurface.Visible = false;
                this.pnlSelectReport.Visible = false;
                this.pnlManageExplorerConfig.Visible = true;
                this.pnlSelectPageTemplate.Visible = false;
                break;
            case pNums.Module.pageTemplate:
                this.pnlSelectContentPage.Visible = false;
                this.pnlSelectSurface.Visible = false;
                this.pnlSelectReport.Visible = false;
                this.pnlManageExplorerConfig.Visible = false;
                this.pnlSelectPageTemplate.Visible = true;
                break;
            default:
                this.pnlSelectContentPage.Visible = false;
                this.pnlSelectSurface.Visible = false;
                this.pnlSelectReport.Visible = false;
                this.pnlManageExplorerConfig.Visible = false;
                this.pnlSelectPageTemplate.Visible = false;
                break;
        }
    }
    #endregion

    #region "events"

    /// <summary>
    /// Everything is bound only on the first request. On postbacks the controls keep their items
    /// through view state, and Session carries the browsing level.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!(Page.IsPostBack))
            {
                // Resetting the level to 0 before binding means a fresh visit always opens at the
                // top of the hierarchy. BindCanvasData and BindParentCanvasPages both read this
                // value.
                Session["parentId"] = 0;
                BindCanvasData();
                BindParentCanvasPages();
                BindContentPages();
                BindSurfaceApps();
                BindPromotions();
                BindReports();
                BindCanvasTypes();
                BindTemplatePages();
                BindUserTypes();
                BindCustomUsers();
                BindSequence();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Runs for each repeater item. It hides the "back" link at the top level and shows the number
    /// of children as a badge on the drill-down link.
    /// </summary>
    protected void rptCanvasPages_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            LinkButton lnkBack = (LinkButton)e.Item.FindControl("lnkParent");
            LinkButton lnkChildren = (LinkButton)e.Item.FindControl("lnkChildren");
            // Header, footer and separator items do not contain these links, so the null check
            // skips them.
            if (lnkChildren != null && lnkBack != null)
            {
                if (Session["parentId"].ToString() == "0") { lnkBack.Visible = false; }
                int id = int.Parse(lnkChildren.CommandArgument);
                // Counts every canvas whose parentId is this row's id, without the isActive filter
                // that BindCanvasData uses. This costs one query per listed row.
                ArrayList colChildren = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "parentId", id.ToString(), "", "pal_", false);
                lnkChildren.Text = "<span class=\"badge\">" + colChildren.Count + "</span>";
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens an empty edit form. Clearing Session "canvas" makes btnSave_Click take the create path
    /// instead of updating a previously edited record.
    /// </summary>
    protected void btnNewCanvas_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlCanvasPage");
            Session["canvasId"] = 0;
            utils.disposeSession("canvas");
            oCanvas canvas = new oCanvas();
            // New canvases default to accessible. This flag goes through PopulatePageFormValues
            // into the checkbox like every other field.
            canvas.isAccessible = true;


            BindParentCanvasPages();
            PopulatePageFormValues(ref canvas);

            // Both values are set after PopulatePageFormValues so they override what the blank
            // canvas put in the form. New pages default to visible and are placed under the level
            // currently being browsed when that parent is in the list.
            chkVisible.Checked = true;
            if (utils.verifySession("parentId") && (this.ddParent.Items.FindByValue(Session["parentId"].ToString()) != null))
                this.ddParent.SelectedValue = Session["parentId"].ToString();


        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Loads the canvas whose id is in the link's CommandArgument into the form. It stores the
    /// canvas in Session so that save updates it. An id of 0 or less changes nothing.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oCanvas canvas = new oCanvas();
        ArrayList cols = new ArrayList();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int id = int.Parse(((LinkButton)sender).CommandArgument);

                if (id > 0)
                {
                    Session["canvasId"] = id;
                    // Only the first matching row is used. If no row matches, Session keeps its
                    // previous "canvas" value, but the edit panel is still shown.
                    foreach (object row in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", id.ToString(), "", "pal_", false))
                    {
                        canvas = (oCanvas)row;
                        BindParentCanvasPages();
                        PopulatePageFormValues(ref canvas);

                        // The stored object is the one btnSave_Click later updates. Keeping it
                        // means fields that are not on the form survive the update.
                        Session["canvas"] = canvas;
                        break;
                    }

                    TogglePanels("pnlCanvasPage");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Deletes the canvas named by the link's CommandArgument, then its meta-data rows, and then
    /// refreshes the list and the parent dropdown.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int id = int.Parse(((LinkButton)sender).CommandArgument);

                // The meta-data rows are removed only when the canvas delete reports success.
                if (xData.DeleteTyped("recId", id.ToString(), typeof(oCanvas), "pal_", false))
                {
                    xData.DeleteTyped("canvasId", id.ToString(), typeof(oCanvasMetaData), "pal_", false);
                    // When the last child of the current level is deleted, browsing falls back to
                    // the top level instead of showing an empty level.
                    if (Session["parentId"].ToString() != "0")
                        if (xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "parentId", Session["parentId"].ToString(), "", "pal_", false).Count == 0) Session["parentId"] = 0;

                    BindCanvasData();
                    BindParentCanvasPages();
                    this.pnlResult.Visible = true;
                    this.lblResult.Text = "the selected canvas was deleted successfully.";
                }
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Leaves the edit view without saving. It clears the edit state so the next save cannot update
    /// the abandoned record.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["canvasId"] = 0;
            utils.disposeSession("canvas");
            BindCanvasData();
            TogglePanels("pnlCanvasList");
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Saves the form in one of three ways. If a canvas is in Session, it updates that canvas.
    /// Otherwise it creates a new one, but only if no canvas already has the same display name. If
    /// the name is taken, it shows a message and saves nothing. Once the canvas has an id, it
    /// writes a single meta-data row and rebuilds the affected composite.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oCanvas _canvas = new oCanvas();
        try
        {
            // The update path does not check the name for duplicates. The check below applies only
            // to new canvases.
            if (utils.verifySession("canvas"))
            {
                _canvas = (oCanvas)Session["canvas"];
                _canvas.dateUpdated = DateTime.Now;
                SavePageFormValues(ref _canvas);
                if (xData.UpdateTyped("recId", _canvas.recId.ToString(), typeof(oCanvas), _canvas, "pal_", false))
                {
                    Session["canvasId"] = _canvas.recId;
                    Session["canvas"] = _canvas;
                    // All meta-data rows of the canvas are deleted after a successful update, so
                    // the block below leaves exactly one current row.
                    xData.DeleteTyped("canvasId", _canvas.recId.ToString(), typeof(oCanvasMetaData), "pal_", false);
                    BindCanvasData();

                    this.pnlResult.Visible = true;
                    this.lblResult.Text = "your changes were updated successfully.";

                }
            }
            else if (!xData.VerifyExists("recId", typeof(oCanvas), "display", txtName.Value, "", "pal_", false))
            {
                // A new canvas starts active, with both dates set. A new canvas has no meta-data
                // yet, so no delete is needed on this path.
                _canvas.isActive = true;
                _canvas.dateCreated = DateTime.Now;
                _canvas.dateUpdated = DateTime.Now;
                SavePageFormValues(ref _canvas);
                _canvas.recId = xData.SaveTyped("recId", typeof(oCanvas), _canvas, "pal_", false);
                if (_canvas.recId > 0)
                {
                    Session["canvasId"] = _canvas.recId;
                    Session["canvas"] = _canvas;
                    BindCanvasData();

                    this.pnlResult.Visible = true;
                    this.lblResult.Text = "your canvas was created successfully.";
                }
            }

            else
            {
                // In this branch _canvas is the freshly constructed object that was never saved,
                // so the block below is skipped unless that object carries an id.
                this.pnlResult.Visible = true;
                this.lblResult.Text = "A Page Canvas with this name already exists on the system";
            }


            // This block runs for both the update and the create path, because each leaves the
            // canvas id on _canvas.
            if (_canvas.recId > 0)
            {
                //create meta data
                oCanvasMetaData canvasMetaData = new oCanvasMetaData();
                canvasMetaData.canvasId = _canvas.recId;
                canvasMetaData.isActive = true;
                // The moduleId comes from the type dropdown. The entityId comes from whichever
                // entity list matches that module. For internalFileExplorer and any other module
                // without a case, entityId is left unset.
                if (this.ddCanvasType.SelectedValue != string.Empty)
                    canvasMetaData.moduleId = int.Parse(this.ddCanvasType.SelectedValue);
                switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), int.Parse(this.ddCanvasType.SelectedValue)))
                {
                    case pNums.Module.content:
                        if (this.ddContentPages.SelectedValue != string.Empty)
                            canvasMetaData.entityId = int.Parse(this.ddContentPages.SelectedValue);
                        break;
                    case pNums.Module.surface:
                        if (this.ddSurfaceApps.SelectedValue != string.Empty)
                            canvasMetaData.entityId = int.Parse(this.ddSurfaceApps.SelectedValue);
                        break;
                    case pNums.Module.report:
                        if (this.ddReports.SelectedValue != string.Empty)
                            canvasMetaData.entityId = int.Parse(this.ddReports.SelectedValue);
                        break;
                    case pNums.Module.promotion:
                        if (this.ddPromotions.SelectedValue != string.Empty)
                            canvasMetaData.entityId = int.Parse(this.ddPromotions.SelectedValue);
                        break;
                    case pNums.Module.pageTemplate:
                        if (this.ddPageTemplates.SelectedValue != string.Empty)
                            canvasMetaData.entityId = int.Parse(this.ddPageTemplates.SelectedValue);
                        break;
                }
                // Each save writes one meta-data row with sequence 1. That is the row
                // PopulatePageFormValues reads back.
                canvasMetaData.sequence = 1;
                canvasMetaData.recId = xData.SaveTyped("recId", typeof(oCanvasMetaData), canvasMetaData, "pal_", false);

                /* ***********************
                 * Handling composites
                 * ********************* */

                if (_canvas.isComposite)
                    CreateComposite(_canvas);
                else
                {
                    // When a non-composite child is saved under a composite parent, the parent's
                    // composite record and template are rebuilt. When the saved canvas is itself
                    // composite, its own are rebuilt.
                    if (_canvas.parentId > 0)
                    {
                        foreach (oCanvas row in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", _canvas.parentId.ToString(), "", "pal_", false))
                        {
                            if (row.isComposite)
                                CreateComposite(row);
                        }
                    }
                }
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Inserts or updates the composite record for a canvas, copying its name and display text. It
    /// then asks the composite handler to build the template from
    /// ~/controls/composite/composite.ascx into compositePath.
    /// </summary>
    static void CreateComposite(oCanvas canvas)
    {
        oComposite composite = new oComposite();
        // If several composite rows exist for the canvas, the loop keeps the last one. If none
        // exist, the new object with no id is used, which sends it to the insert branch.
        foreach (object row in xData.GetTypedByCriteriaSpecific("recId", typeof(oComposite), "canvasId", canvas.recId.ToString(), "", "pal_", false))
            composite = (oComposite)row;

        composite.canvasId = canvas.recId;
        composite.name = canvas.name;
        composite.composite = canvas.display;
        // A stored composite has a positive id and is updated in place. A new one gets a creation
        // date and is inserted.
        if (composite.recId > 0)
            xData.UpdateTyped("recId", composite.recId.ToString(), typeof(oComposite), composite, "pal_", false);
        else
        {
            composite.dateCreated = DateTime.Now;
            xData.SaveTyped("recId", typeof(oComposite), composite, "pal_", false);
        }

        // The builder runs whether the record was updated or inserted, so the template always
        // reflects the current name and display.
        framework_business.compositeHandler.BuildCompositeTemplate(composite, controlPath + "composite/composite.ascx", compositePath, true);
    }

    /// <summary>
    /// Drills down: the clicked canvas becomes the current level, and the list is rebound to its
    /// children. The parent dropdown is not rebound here. It is refreshed when the edit form is
    /// opened.
    /// </summary>
    protected void lnkChildren_Click(object sender, EventArgs e)
    {
        try
        {

            if (sender.GetType() == typeof(LinkButton))
            {
                int id = int.Parse(((LinkButton)sender).CommandArgument);
                // Every later bind, new-page default and delete check reads this level.
                Session["parentId"] = id;
                BindCanvasData();
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Goes up one level. It finds the canvas whose id is in CommandArgument and makes that
    /// canvas's parent the current level. An id of 0, or no matching row, leaves the level
    /// unchanged before the list is rebound.
    /// </summary>
    protected void lnkParent_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int id = int.Parse(((LinkButton)sender).CommandArgument);
                if (id > 0)
                {
                    // Only the first matching row is used. Its parentId becomes the level, so from
                    // a canvas under parent 7 this returns to the level showing 7's siblings.
                    foreach (oCanvas canvas in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recID", id.ToString(), "", "pal_", false))
                    {
                        Session["parentId"] = canvas.parentId;
                        break;
                    }
                }
                BindCanvasData();
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Shows the panel for the newly chosen module on the postback the dropdown raises.
    /// </summary>
    protected void ddCanvasType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            ToggleCanvasType();
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Saves the file explorer settings for the canvas being edited. With no canvas in Session, it
    /// first creates the canvas from the form, using the same duplicate-name check as
    /// btnSave_Click. The settings row is inserted or updated, and the modal is closed only if that
    /// write succeeded.
    /// </summary>
    protected void btnSaveExplorerConfig_Click(object sender, EventArgs e)
    {
        oCanvas _canvas = new oCanvas();
        bool isChildSaved = false;

        try
        {
            // An existing canvas in Session is used as it is. Its form fields are not written back
            // here; that happens only through btnSave_Click.
            if (utils.verifySession("canvas"))
                _canvas = (oCanvas)Session["canvas"];
            else if (!xData.VerifyExists("recId", typeof(oCanvas), "display", txtName.Value, "", "pal_", false))
            {
                _canvas.isActive = true;
                _canvas.dateCreated = DateTime.Now;
                _canvas.dateUpdated = DateTime.Now;
                SavePageFormValues(ref _canvas);
                _canvas.recId = xData.SaveTyped("recId", typeof(oCanvas), _canvas, "pal_", false);
                if (_canvas.recId > 0)
                {
                    Session["canvasId"] = _canvas.recId;
                    Session["canvas"] = _canvas;
                    BindCanvasData();
                }
            }
            else
            {
                this.pnlResult.Visible = true;
                this.lblResult.Text = "A Page Canvas with this name already exists on the system";
            }

            // With no canvas id, such as when the name was a duplicate, no settings are written
            // and the modal stays open.
            if (_canvas.recId > 0)
            {
                oFileExplorerConfig fileExplorerConfig = new oFileExplorerConfig();
                // Settings are kept one per canvas. The first existing row is reused, so the
                // update branch below replaces it instead of adding another.
                foreach (object row in xData.GetTypedByCriteriaSpecific("recId", typeof(oFileExplorerConfig), "canvasId", _canvas.recId.ToString(), "", "pal_", false))
                {
                    fileExplorerConfig = (oFileExplorerConfig)row;
                    break;
                }

                fileExplorerConfig.canvasId = _canvas.recId;
                fileExplorerConfig.roleView = int.Parse(ddExConfigViewRole.SelectedValue);
                fileExplorerConfig.roleAdd = int.Parse(ddExConfigAddRole.SelectedValue);
                fileExplorerConfig.roleDelete = int.Parse(ddExConfigDeleteRole.SelectedValue);
                // Both text boxes must hold integers. Any other input throws, and the catch block
                // redirects to the error page.
                fileExplorerConfig.maxFileSize = int.Parse(txtExConfigMaxFileSize.Text);
                fileExplorerConfig.allowPaging = chkExConfigAllowPaging.Checked;
                fileExplorerConfig.pageSize = int.Parse(txtExConfigPageSize.Text);

                if (fileExplorerConfig.recId > 0)
                    isChildSaved = xData.UpdateTyped("recId", fileExplorerConfig.recId.ToString(), typeof(oFileExplorerConfig), fileExplorerConfig, "pal_", false);
                else
                {
                    fileExplorerConfig.recId = xData.SaveTyped("recId", typeof(oFileExplorerConfig), fileExplorerConfig, "pal_", false);
                    isChildSaved = fileExplorerConfig.recId > 0;
                }

                // The startup script runs in the browser after the postback completes, toggling
                // the Bootstrap modal to close it.
                if (isChildSaved)
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "CloseExplorerConfigModal", "$('#modExplorerConfig').modal('toggle');", true);

            }

        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Prepares and opens the file explorer settings modal. It first fills the fields with
    /// defaults, then overwrites them with any stored settings for the canvas in Session.
    /// </summary>
    protected void btnManageExplorerConfig_Click(object sender, EventArgs e)
    {
        oCanvas _canvas = new oCanvas();
        try
        {
            // GetHashCode on an int-backed enum returns its numeric value, so this selects the
            // SiteAdministrator entry in the role dropdowns that BindUserTypes filled.
            ddExConfigAddRole.SelectedValue = pNums.UserType.SiteAdministrator.GetHashCode().ToString();
            ddExConfigViewRole.SelectedValue = pNums.UserType.SiteAdministrator.GetHashCode().ToString();
            ddExConfigDeleteRole.SelectedValue = pNums.UserType.SiteAdministrator.GetHashCode().ToString();
            txtExConfigMaxFileSize.Text = "104857600";
            chkExConfigAllowPaging.Checked = true;
            txtExConfigPageSize.Text = "20";

            // A canvas that has not been saved, or has no Session entry, keeps the defaults. The
            // settings are then created when the modal is saved.
            if (utils.verifySession("canvas"))
            {
                _canvas = (oCanvas)Session["canvas"];
                if (_canvas.recId > 0)
                {
                    // Setting SelectedValue to a role id that is not in the dropdown throws and
                    // ends up in the catch block.
                    foreach (oFileExplorerConfig fileExplorerConfig in xData.GetTypedByCriteriaSpecific("recId", typeof(oFileExplorerConfig), "canvasId", _canvas.recId.ToString(), "", "pal_", false))
                    {
                        ddExConfigAddRole.SelectedValue = fileExplorerConfig.roleAdd.ToString();
                        ddExConfigViewRole.SelectedValue = fileExplorerConfig.roleView.ToString();
                        ddExConfigDeleteRole.SelectedValue = fileExplorerConfig.roleDelete.ToString();
                        txtExConfigMaxFileSize.Text = fileExplorerConfig.maxFileSize.ToString();
                        chkExConfigAllowPaging.Checked = fileExplorerConfig.allowPaging;
                        txtExConfigPageSize.Text = fileExplorerConfig.pageSize.ToString();
                    }
                }
            }
            // Refreshes the update panel that holds the modal, so the values just set reach the
            // browser during a partial postback.
            upExplorerConfig.Update();
            // Opens the Bootstrap modal once the refreshed markup is in place. The key matches no
            // other script, so it does not replace the close script.
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "OpenExplorerConfigModal", "$('#modExplorerConfig').modal();", true);

        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #endregion
}
