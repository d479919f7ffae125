/*
 * Maintains lookup items grouped into categories: a category dropdown filters the item list, and
 * an editor panel creates or edits one item. The filter and the editor's category dropdown are
 * bound from the same table of active categories, so a value chosen in one exists in the other.
 * The item being edited is held in Session["lookup"], with its id in Session["lookupId"];
 * btnSave_Click updates when it is present and inserts otherwise. ReloadControl, from
 * IControlBase, rebinds the categories and items and refreshes the UpdatePanel. Handlers log
 * failures through HandleException and redirect without ending the response.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class controls_admin_surfaceLookups : System.Web.UI.UserControl, framework_business.IControlBase
{
    #region IControlBase Members
    /// <summary>
    /// Categories are bound before items because BindPicklistData reads the filter's selection.
    /// upLookup.Update() then sends the new markup during a partial postback.
    /// </summary>
    public void ReloadControl()
    {
        try
        {
            BindCategorySelect();
            BindPicklistData();
            upLookup.Update();
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    public void SaveControlData()
    {
    }
    #endregion
    #region common control functions
    /// <summary>
    /// Binds active categories, sorted by name, to both dropdowns and inserts a "select.." item
    /// with value "0" after each bind. Using one DataTable keeps their values identical, which
    /// btnNewPicklist_Click relies on when it copies the filter's value into the editor.
    /// </summary>
    private void BindCategorySelect()
    {
        try
        {
            DataTable _categories = framework_business.xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookupCategory), "isActive", "1", "lookupCategory", "pal_", false);

            ddCategorySelect.DataSource = _categories;
            ddCategorySelect.DataTextField = "lookupCategory";
            ddCategorySelect.DataValueField = "recId";
            ddCategorySelect.DataBind();

            ddCategorySelect.Items.Insert(0, new ListItem("select..", "0"));

            ddCategory.DataSource = _categories;
            ddCategory.DataTextField = "lookupCategory";
            ddCategory.DataValueField = "recId";
            ddCategory.DataBind();

            ddCategory.Items.Insert(0, new ListItem("select..", "0"));
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    /// <summary>
    /// Lists the items of the category chosen in the filter, sorted by sequence. Choosing the
    /// category whose recId is 4 lists items with categoryId 4, and "select.." queries categoryId
    /// 0. If the parse throws, the catch redirects and the repeater is not rebound.
    /// </summary>
    private void BindPicklistData()
    {
        int categoryId = 0;

        try
        {
            ArrayList _list = new ArrayList();

            if (ddCategorySelect.SelectedValue != null)
            {

                categoryId = int.Parse(ddCategorySelect.SelectedValue);

                _list = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId", categoryId.ToString(), "sequence", "pal_", false);
            }

            rptPicklist.DataSource = _list;
            rptPicklist.DataBind();
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    /// <summary>
    /// Appends "0" to "19". A second call would duplicate them, so Page_Load calls it only on the
    /// first request.
    /// </summary>
    private void BindSequence()
    {
        try
        {
            for (int i = 0; i < 20; i++)
                ddSequence.Items.Add(new ListItem(i.ToString(), i.ToString()));
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);

        }
    }

    private void PopulatePageFormValues(ref oSurfaceLookup _lookup)
    {
        try
        {
            // Category and sequence are applied only when positive, so 0 leaves those dropdowns as
            // they are. A category that is not in the active list, or a sequence above 19, makes
            // the SelectedValue setter throw, and the catch redirects.
            if (_lookup.categoryId > 0)
                ddCategory.SelectedValue = _lookup.categoryId.ToString();

            txtDisplay.Value = _lookup.display;
            txtCustonCode.Value = _lookup.customCode;
            chkActive.Checked = _lookup.isActive;
            chkWantsReason.Checked = _lookup.wantsReason;
            if (_lookup.sequence > 0)
                ddSequence.SelectedValue = _lookup.sequence.ToString();

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);

        }
    }

    /// <summary>
    /// Both dropdowns hold numeric strings, so the parses succeed. A category left on "select.."
    /// stores categoryId 0.
    /// </summary>
    private void SavePageFormValues(ref oSurfaceLookup _lookup)
    {
        try
        {
            _lookup.categoryId = int.Parse(ddCategory.SelectedValue);
            _lookup.display = txtDisplay.Value;
            _lookup.customCode = txtCustonCode.Value;
            _lookup.isActive = chkActive.Checked;
            _lookup.wantsReason = chkWantsReason.Checked;
            _lookup.sequence = int.Parse(ddSequence.SelectedValue);
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);

        }
    }

    /// <summary>
    /// Shows pnlPicklist and hides pnlPicklistItems, or the reverse. Any other name only hides the
    /// result panel.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        //common toggle function, handles all toggling, internal and external to the control
        switch (panelName)
        {


            case "pnlPicklist":
                pnlPicklist.Visible = true;
                pnlPicklistItems.Visible = false;
                break;

            case "pnlPicklistItems":
                pnlPicklist.Visible = false;
                pnlPicklistItems.Visible = true;
                break;

        }

        //always hide the result panel
        pnlResult.Visible = false;
    }

    #endregion

    /// <summary>
    /// Runs only on the first request, so on postbacks the dropdowns keep their view state and the
    /// sequence items are not appended again.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            //if this is a postback, don't reload the grid
            if (Page.IsPostBack == false)
            {
                BindCategorySelect();

                BindPicklistData();

                BindSequence();
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    #region data grid events 
    /// <summary>
    /// Clearing Session["lookup"] sends the next save down the create branch. Filling the form from
    /// a blank object clears text and checkboxes left from an earlier edit.
    /// </summary>
    protected void btnNewPicklist_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlPicklist");
            Session["lookupId"] = 0;
            framework_library.utils.disposeSession("lookup");

            oSurfaceLookup _lookup = new oSurfaceLookup();
            PopulatePageFormValues(ref _lookup);

            // A new item defaults to the category shown in the list. With the filter on "select.."
            // the editor also shows "0".
            ddCategory.SelectedValue = ddCategorySelect.SelectedValue;
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }
    /// <summary>
    /// Fills the editor from the first item matching the link's CommandArgument and stores it for
    /// btnSave_Click. An id of 0 or less does nothing. If no row matches, the form keeps its
    /// earlier values and the session stays cleared, so a save would insert.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oSurfaceLookup _lookup = new oSurfaceLookup();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int lookupId = int.Parse(((LinkButton)sender).CommandArgument);

                if (lookupId > 0)
                {
                    Session["lookupId"] = lookupId;
                    framework_library.utils.disposeSession("lookup");

                    foreach (object _l in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", lookupId.ToString(), "", "pal_", false))
                    {
                        _lookup = (oSurfaceLookup)_l;
                        PopulatePageFormValues(ref _lookup);

                        Session["lookup"] = _lookup;

                        break;
                    }

                    //toggle panels
                    TogglePanels("pnlPicklist");
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int lookupId = int.Parse(((LinkButton)sender).CommandArgument);

                // Only when the delete succeeds is the list rebound and the message shown.
                if (framework_business.xData.DeleteTyped("recId", lookupId.ToString(), typeof(oSurfaceLookup), "pal_", false))
                {
                    BindPicklistData();
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected item was deleted successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }
    #endregion
    #region editor events
    /// <summary>
    /// Clears the stored item, rebinds the list for the current filter and shows the item list.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["lookupId"] = 0;
            framework_library.utils.disposeSession("lookup");

            //refresh the control
            BindPicklistData();

            //toggle panels
            TogglePanels("pnlPicklistItems");
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }
    /// <summary>
    /// In create mode, VerifyExists receives paired comma-separated field names and values, so
    /// display "Cracked" in category 3 is checked as "display,categoryId" against "Cracked,3". In
    /// edit mode, the session object is updated by its recId without this check.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oSurfaceLookup _lookup = new oSurfaceLookup();
        try
        {
            if (framework_library.utils.verifySession("lookup"))
            {
                //form is in edit mode
                _lookup = (oSurfaceLookup)Session["lookup"];
                SavePageFormValues(ref _lookup);

                if (framework_business.xData.UpdateTyped("recId", _lookup.recId.ToString(), typeof(oSurfaceLookup), _lookup, "pal_", false))
                {
                    Session["lookupId"] = _lookup.recId;
                    Session["lookup"] = _lookup;

                    //rebind
                    BindPicklistData();

                    //add result
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                //form is in create node

                if (framework_business.xData.VerifyExists("recId", typeof(oSurfaceLookup), "display,categoryId", txtDisplay.Value + "," + ddCategory.SelectedValue, "", "pal_", false) == false)
                {

                    SavePageFormValues(ref _lookup);

                    _lookup.recId = framework_business.xData.SaveTyped("recId", typeof(oSurfaceLookup), _lookup, "pal_", false);

                    // A recId above 0 marks a successful insert and switches the form to edit
                    // mode. The list is rebound for the filter's category, which may differ from
                    // the category chosen in the editor.
                    if (_lookup.recId > 0)
                    {
                        Session["lookupId"] = _lookup.recId;
                        Session["lookup"] = _lookup;

                        //rebind
                        BindPicklistData();

                        //add result
                        pnlResult.Visible = true;
                        lblResult.Text = "your item was created successfully.";
                    }
                }
                else
                {
                    //display error message
                    pnlResult.Visible = true;
                    lblResult.Text = "A item with this name already exists on the system";
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }

    }
    #endregion

    /// <summary>
    /// Re-lists items for the chosen filter category; the editor and its category are left
    /// unchanged.
    /// </summary>
    protected void ddCategorySelect_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindPicklistData();
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }
    protected void btnManageCategories_Click(object sender, EventArgs e)
    {
        try
        {
            // Only registers the script that opens the category modal; the item list is left as it
            // is.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myCategoryModal", "$('#modLookupCategories').modal();", true);
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }
}
