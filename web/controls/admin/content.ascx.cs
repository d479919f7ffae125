/*
 * Lets an administrator list, create, edit and delete content pages, and fill the editor from a
 * content template. Page_Load binds the page repeater, the 0–19 sequence list and the template
 * list only on the first request; later postbacks rely on view state. Between postbacks, the page
 * being edited is held in Session["Content"], with its id in Session["ContentId"]. lnkEdit_Click
 * stores it, btnNewContent_Click and btnCancel_Click dispose it, and btnSave_Click updates when it
 * is present and inserts otherwise. Each handler catches its own exceptions, passes them to
 * HandleException and redirects with false, so the response is not ended at that point.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class controls_admin_content : System.Web.UI.UserControl
{
    /// <summary>
    /// Binds all content records sorted by sequence. No filter column or value is passed, so
    /// inactive pages are listed too. It is called again after each save, delete and cancel so the
    /// list matches the stored data.
    /// </summary>
    private void BindContentData()
    {
        try
        {
            ArrayList _content = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "", "", "sequence", "pal_", false);

            rptContentPages.DataSource = _content;
            rptContentPages.DataBind();
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }
    private void BindTemplates()
    {
        ArrayList _templates = new ArrayList();

        try
        {
            // Only templates whose templateTypeId equals the ContentTemplate enum value are
            // loaded, sorted by name.
            _templates = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", ((int)framework_business.pNums.TemplateType.ContentTemplate).ToString(), "templateName", "pal_", false);

            ddTemplates.DataSource = _templates;

            ddTemplates.DataTextField = "templateName";
            ddTemplates.DataValueField = "recId";
            ddTemplates.DataBind();

            // The placeholder is inserted after DataBind because binding replaces the items.
            // ddTemplates_SelectedIndexChanged treats its value "0" as "no template".
            ddTemplates.Items.Insert(0, new ListItem("None Selected", "0"));

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Admin:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("Error.aspx", false);
        }

    }
    /// <summary>
    /// Appends items "0" to "19". Calling it on every postback would repeat the list, so Page_Load
    /// calls it only on the first request.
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
            framework_library.exception.HandleException("Content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);

        }
    }
    private void PopulatePageFormValues(ref oContent _Content)
    {
        try
        {
            txtTitle.Value = _Content.title;
            chkActive.Checked = _Content.isActive;
            // A sequence of 0 leaves the dropdown's current selection as it is, while 7 selects
            // item "7". A value above 19 has no matching item, so the SelectedValue setter throws
            // and the catch redirects.
            if (_Content.sequence > 0)
                ddSequence.SelectedValue = _Content.sequence.ToString();

            edContent.Content = _Content.contentHTML;

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);

        }
    }
    /// <summary>
    /// Writes the editor back onto the object passed in. Because it changes that same object,
    /// btnSave_Click can pass the session copy and then save it.
    /// </summary>
    private void SavePageFormValues(ref oContent _Content)
    {
        try
        {
            _Content.title = txtTitle.Value;
            _Content.isActive = chkActive.Checked;
            _Content.sequence = int.Parse(ddSequence.SelectedValue);
            _Content.contentHTML = edContent.Content;

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);

        }
    }

    /// <summary>
    /// Shows exactly one of the editor and list panels. An unrecognised name changes neither panel
    /// and only hides the result panel.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        //common toggle function, handles all toggling, internal and external to the control
        switch (panelName)
        {
            case "pnlContentPage":
                pnlContentPage.Visible = true;
                pnlContentList.Visible = false;
                break;

            case "pnlContentList":
                pnlContentPage.Visible = false;
                pnlContentList.Visible = true;
                break;
        }

        //always hide the result panel
        pnlResult.Visible = false;
    }

    /// <summary>
    /// Binding only on the first request keeps view state intact on postbacks and stops the
    /// sequence items from being appended a second time.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            //if this is a postback, don't reload the grid
            if (Page.IsPostBack == false)
            {
                BindContentData();
                BindSequence();
                BindTemplates();
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    #region data grid events 
    protected void btnNewContent_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlContentPage");
            Session["ContentId"] = 0;
            // With the stored page cleared, the next save for this form takes the create branch.
            framework_library.utils.disposeSession("Content");

            // Filling the form from a blank record clears the title, active flag and body left
            // over from an earlier edit.
            oContent _Content = new oContent();
            PopulatePageFormValues(ref _Content);


        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oContent _Content = new oContent();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // A non-numeric CommandArgument makes int.Parse throw, which the catch handles. An
                // id of 0 or less does nothing.
                int contentId = int.Parse(((LinkButton)sender).CommandArgument);

                if (contentId > 0)
                {
                    Session["ContentId"] = contentId;

                    framework_library.utils.disposeSession("Content");
                    // Only the first match is used, because the loop breaks after storing it. If
                    // nothing matches, the form keeps its earlier values and Session["Content"]
                    // stays cleared, so a save would insert rather than update.
                    foreach (oContent _c in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "recId", contentId.ToString(), "", "pal_", false))
                    {
                        _Content = _c;
                        PopulatePageFormValues(ref _Content);

                        Session["Content"] = _Content;

                        break;
                    }

                    //toggle panels
                    TogglePanels("pnlContentPage");
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int contentId = int.Parse(((LinkButton)sender).CommandArgument);

                // The list is rebound and the message shown only when DeleteTyped reports success;
                // otherwise the page is left unchanged.
                if (framework_business.xData.DeleteTyped("recId", contentId.ToString(), typeof(oContent), "pal_", false))
                {
                    BindContentData();
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected Content was deleted successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }
    #endregion
    #region editor events
    /// <summary>
    /// The editor fields are not reset here; the next New or Edit refills them.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["ContentId"] = 0;
            framework_library.utils.disposeSession("Content");

            //refresh the control
            BindContentData();

            //toggle panels
            TogglePanels("pnlContentList");
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }
    /// <summary>
    /// Title uniqueness is checked only in the create branch. Edits are saved by recId without that
    /// check.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oContent _Content = new oContent();
        try
        {
            if (framework_library.utils.verifySession("Content"))
            {
                //form is in edit mode
                _Content = (oContent)Session["Content"];
                SavePageFormValues(ref _Content);

                if (framework_business.xData.UpdateTyped("recId", _Content.recId.ToString(), typeof(oContent), _Content, "pal_", false))
                {
                    // Storing the updated object again keeps the form in edit mode for further
                    // saves.
                    Session["ContentId"] = _Content.recId;
                    Session["Content"] = _Content;

                    //rebind
                    BindContentData();

                    //add result
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                //form is in create node

                if (framework_business.xData.VerifyExists("recId", typeof(oContent), "title", txtTitle.Value, "", "pal_", false) == false)
                {

                    _Content.isActive = true;
                    SavePageFormValues(ref _Content);

                    _Content.recId = framework_business.xData.SaveTyped("recId", typeof(oContent), _Content, "pal_", false);

                    // A recId above 0 marks a successful insert. Storing the record in session
                    // switches the form to edit mode, so a second Save updates, say, record 12
                    // instead of inserting a copy.
                    if (_Content.recId > 0)
                    {
                        Session["ContentId"] = _Content.recId;
                        Session["Content"] = _Content;

                        //rebind
                        BindContentData();

                        //add result
                        pnlResult.Visible = true;
                        lblResult.Text = "your Content Page was created successfully.";
                    }
                }
                else
                {
                    //display error message
                    pnlResult.Visible = true;
                    lblResult.Text = "A content page with this title already exists on the system";
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }

    }
    #endregion

    /// <summary>
    /// Replaces the whole editor body with the chosen template's content. Choosing "None Selected"
    /// ("0") leaves the body untouched. The loop does not break, so if several records matched, the
    /// last one would win.
    /// </summary>
    protected void ddTemplates_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddTemplates.SelectedValue != "0")
            {
                foreach (oTemplate _template in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "recId", ddTemplates.SelectedValue, "", "pal_", false))
                    edContent.Content = _template.templateContent;


            }

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("Error.aspx", false);
        }
    }
}
