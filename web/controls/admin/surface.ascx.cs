/*
 * Runs the admin screen for surfaces: a repeater of surface records, an edit panel that maps an
 * oSurface onto form controls, a field list filtered by tab and group dropdowns, and client-side
 * modals for lookups, grid options, link filters and a preview. The surface being edited lives in
 * Session["surface"]. lnkEdit_Click and btnSave_Click put it there, btnNewSurface_Click and
 * btnCancel_Click remove it, and most other handlers act only when utils.verifySession("surface")
 * finds it. Saving writes the record through xData, brings its oSurfaceLink rows in line with the
 * linked-surface list and regenerates the surface's control through BuildControl. Publishing,
 * preview, Excel import and export all work from that same session record, and most handlers send
 * exceptions to exception.HandleException and a non-ending redirect to /error.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;
using pNums = framework_business.pNums;
using Telerik.Web.UI;

public partial class controls_admin_surface : System.Web.UI.UserControl
{
    /// <summary>
    /// BuildControl joins this prefix with each module record's control value to form the template
    /// path it hands to surfaceHandler.BuildSurfaceAppTemplate.
    /// </summary>
    private const string controlPath = "~/controls/";
    /// <summary>
    /// Folder for generated surface controls. BuildControl passes it as the output location, and
    /// lnkPreview_Click looks there for surface.name + ".ascx.cs" and loads surface.name + ".ascx",
    /// so surface.name doubles as the generated file name.
    /// </summary>
    private const string surfacePath = "~/controls/surface/";
    /// <summary>
    /// The export handlers write the workbook here under the stripped surface title, then stream
    /// that same file back to the browser.
    /// </summary>
    private const string tempPath = "~/upload/temp/";

    #region "user defined methods"
    /// <summary>
    /// Fills rptSurfaceList with the oSurface records that xData.GetTypedCollection returns. The
    /// first page load, cancel, save and deactivation all call it, so the list reflects the latest
    /// writes.
    /// </summary>
    private void BindSurfaceData()
    {
        try
        {
            ArrayList arrData = xData.GetTypedCollection("recId", typeof(oSurface), "surface", "pal_", false);

            //Bind the data to the repeater
            rptSurfaceList.DataSource = arrData;
            rptSurfaceList.DataBind();
        }
        catch (Exception ex)
        {
            // Redirect with false sets the redirect but lets the request run on, so the caller
            // keeps executing after this method returns. Every catch in this control uses the same
            // pattern, and for that reason btnSave_Click tests Response.RedirectLocation after
            // reading the form.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies an oSurface onto the edit form. This covers the two dependent sections (column count
    /// and linked surfaces), the "Surface Save" custom-action box, and which publish controls are
    /// offered. btnNewSurface_Click calls it with a blank record and lnkEdit_Click with a loaded
    /// one; the record is only read here and is not put in session.
    /// </summary>
    private void PopulatePageFormValues(ref oSurface _Surface)
    {
        try
        {
            txtSurface.Value = _Surface.surface;
            chkActive.Checked = _Surface.isActive;
            chkModal.Checked = _Surface.isModal;
            chkPublished.Checked = _Surface.isPublished;
            chkDefaultToForm.Checked = _Surface.isDefaultToForm;
            chkIsWizzard.Checked = _Surface.isWizzard;
            chkIsComparable.Checked = _Surface.isComparable;
            // divColumnCount is shown only for a comparable surface, so no earlier edit's count is
            // saved into another surface.
            if (chkIsComparable.Checked)
            {
                txtColumnCount.Text = _Surface.columnCount.ToString();
                divColumnCount.Visible = true;
            }
            else
                divColumnCount.Visible = false;

            chkIsLinkedSurface.Checked = _Surface.isLinkedSurface;
            chkIsDisableRequired.Checked = _Surface.isDisableRequired;
            // Rebinds the linked-surface list for this record before the div's visibility is set,
            // so switching from one surface to another does not carry over the previous
            // selections.
            BindLinkedSurfaces(_Surface.recId);
            divLinkedSurfaces.Visible = chkIsLinkedSurface.Checked;

            chkLinkUser.Checked = _Surface.linkUser;
            chkCapitalize.Checked = _Surface.isCapitalizeInput;
            // The box is cleared first. It is ticked only if the action record that
            // surfaceActionId points to has an action of exactly "Surface Save", which is a
            // case-sensitive string compare; an id matching no record leaves it unticked.
            chkCustomActionOnSave.Checked = false;
            foreach (oSurfaceAction action in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction),
                                                                               "recId",
                                                                               _Surface.surfaceActionId.ToString(), "",
                                                                               "pal_", false))
            {
                if (action.action == "Surface Save")
                    chkCustomActionOnSave.Checked = true;
            }

            //if it has been published
            if (_Surface.isPublished)
            {
                // Within this branch a published surface always gets the button, relabelled for
                // re-publishing. The recreate-code box appears only under an attached debugger,
                // and its value is what btnPublish_Click passes to PublishSurfaceApp.
                btnPublish.Visible = true;
                btnPublish.Text = "Re-Publish Layout";
                if(System.Diagnostics.Debugger.IsAttached)
                    chkRecreateCode.Visible = true;
            }
            //it has not been published
            else
            {
                //if we are debugging, allow for recreation of the code
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    // An unpublished surface can only be published from here while a debugger is
                    // attached; otherwise the button is hidden.
                    btnPublish.Visible = true;
                    chkRecreateCode.Visible = true;
                }else
                    btnPublish.Visible = false;
            }   
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Reverse of PopulatePageFormValues: reads the form into the record passed in, and nothing is
    /// persisted here, so the caller still has to write it with xData. A column count such as "" or
    /// "3a" makes Convert.ToInt32 throw FormatException. That lands in this catch and starts the
    /// /error redirect while the caller carries on, which is why btnSave_Click checks
    /// RedirectLocation.
    /// </summary>
    private void SavePageFormValues(ref oSurface _Surface)
    {
        try
        {
            _Surface.surface = txtSurface.Value;
            _Surface.isActive = chkActive.Checked;
            // name is the title passed through utils.stripCharacters with spaces removed.
            // btnSave_Click derives the same string for its uniqueness check, and the name becomes
            // the generated control's file name under surfacePath, so both derivations have to
            // stay identical.
            _Surface.name = utils.stripCharacters(txtSurface.Value).Replace(" ", "");
            _Surface.isModal = chkModal.Checked;
            _Surface.isPublished = chkPublished.Checked;
            _Surface.isDefaultToForm = chkDefaultToForm.Checked;
            _Surface.isWizzard = chkIsWizzard.Checked;
            _Surface.isComparable = chkIsComparable.Checked;
            // Reads the div's visibility rather than the checkbox; chkIsComparable_CheckedChanged
            // and PopulatePageFormValues keep the two in step. While the section is hidden,
            // columnCount keeps whatever the record already held.
            if (divColumnCount.Visible)
                _Surface.columnCount = Convert.ToInt32(txtColumnCount.Text);

            _Surface.isLinkedSurface = chkIsLinkedSurface.Checked;
            _Surface.isDisableRequired = chkIsDisableRequired.Checked;
            _Surface.linkUser = chkLinkUser.Checked;
            _Surface.isCapitalizeInput = chkCapitalize.Checked;

            // Reset to 0 so that unticking the box removes the action. When ticked, the first
            // "Surface Save" action found supplies the id and break stops the search. If no such
            // action exists, the id stays 0 even with the box ticked.
            _Surface.surfaceActionId = 0;
            if (chkCustomActionOnSave.Checked)
            {
                foreach (oSurfaceAction action in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "action",
                                                                               "Surface Save", "",
                                                                               "pal_", false))
                {
                    _Surface.surfaceActionId = action.recId;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows either the edit panel or the list panel by name; an unrecognised name changes neither.
    /// pnlResult is hidden in every case, so any message meant to be seen must be set after this
    /// call.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        //switch the panel visibility

        switch (panelName)
        {
            case "pnlSurfaceApp":
                pnlSurfaceApp.Visible = true;
                pnlSurfaceList.Visible = false;
                break;
             case "pnlSurfaceList":
                pnlSurfaceApp.Visible = false;
                pnlSurfaceList.Visible = true;
                break;
        }

        //hide the results
        pnlResult.Visible = false;
    }

    /// <summary>
    /// Looks up module records whose recId equals the Surface module number, and for each one
    /// generates the surface's app template from controlPath + module.control into surfacePath.
    /// With no matching module nothing is generated. There is no try block, so exceptions reach the
    /// calling handler's catch.
    /// </summary>
    private static void BuildControl(oSurface surface)
    {
        foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", ((int)pNums.Module.Surface).ToString(), "", "pal_",false))
        {
            surfaceHandler.BuildSurfaceAppTemplate(surface, controlPath + module.control, surfacePath, true);
        }
    }

    /// <summary>
    /// Field-area counterpart of TogglePanels. It also calls upSurfaceFields.Update() so the
    /// partial postback re-renders the swapped panels, even for an unrecognised name.
    /// </summary>
    private void TogglePanelsSurfaceFields(string panelName)
    {
        //switch the panel visibility

        switch (panelName)
        {
            case "pnlSurfaceField":
                pnlSurfaceField.Visible = true;
                pnlSurfaceFields.Visible = false;
                break;
            case "pnlSurfaceFields":
                pnlSurfaceField.Visible = false;
                pnlSurfaceFields.Visible = true;
                break;


        }
        upSurfaceFields.Update();
    }

    /// <summary>
    /// Refills ddTabs with the Tab-type fields of the surface in session, ordered by sequence.
    /// Criteria go in as comma-joined parallel lists: for surface 12 the names are
    /// "surfaceId,surfaceFieldTypeId" and the values are "12," plus the Tab type number. With no
    /// surface in session the dropdown is left as it was.
    /// </summary>
    private void BindFilterTabs()
    {
        oSurface surface = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                surface = (oSurface)Session["surface"];
                // Tab fields feed the tabs filter dropdown.
                int fieldTypeId = pNums.FieldType.Tab.GetHashCode();

                //Populate the page form fields w/ the selectedRecord Field Data
                DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId" + "," + "surfaceFieldTypeId", surface.recId + "," + fieldTypeId, "sequence", "pal_", false);
                ddTabs.DataSource = dt;
                ddTabs.DataTextField = "surfaceFieldDisplay";
                ddTabs.DataValueField = "recId";

                //Set Source and Bind
                ddTabs.DataBind();
                // The "tabs.." entry with value "0" is inserted after DataBind so the bound rows
                // cannot replace it. "0" is what BindFilterGroups and BindSurfaceFields treat as
                // no tab chosen.
                ddTabs.Items.Insert(0, new ListItem("tabs..", "0"));
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Refills ddGroups with the surface's fields whose type is in fieldTypeIds, narrowed to
    /// children of the chosen tab when ddTabs has one. For surface 12 and tab 40 the names are
    /// "surfaceId,surfaceFieldTypeId,parentId" and the values "12,~()2|16,40". Without a tab, the
    /// parentId pair is dropped.
    /// </summary>
    private void BindFilterGroups()
    {
        oSurface surface = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                surface = (oSurface)Session["surface"];
                // Commas separate the criteria values, so the type ids inside this single value
                // are joined with "|" instead.
                string fieldTypeIds = "2|16";
                int parentId = 0;
                // An empty or "0" selection, or text that fails to parse, leaves parentId at 0,
                // which selects the query without a parent filter.
                if (ddTabs.SelectedValue != null && ddTabs.SelectedValue != "0")
                    Int32.TryParse(ddTabs.SelectedValue, out parentId);
                DataTable dt = new DataTable();
                if(parentId>0)
                    dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId" + "," + "surfaceFieldTypeId" + ",parentId", surface.recId + ",~()" + fieldTypeIds + "," + parentId, "sequence", "pal_",false);
                else
                    dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId" + "," + "surfaceFieldTypeId", surface.recId + ",~()" + fieldTypeIds, "sequence", "pal_", false);

                //Populate the page form fields w/ the selectedRecord Field Data
                
                ddGroups.DataSource = dt;
                ddGroups.DataTextField = "surfaceFieldDisplay";
                ddGroups.DataValueField = "recId";

                //Set Source and Bind
                ddGroups.DataBind();
                // Placeholder added after binding; its "0" means no group to BindSurfaceFields.
                ddGroups.Items.Insert(0, new ListItem("groups..", "0"));
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds rptSurfaceFields with the session surface's fields. A chosen group takes priority over
    /// a chosen tab, and the chosen id is matched against parentId, so only direct children are
    /// listed; for example, group "0" with tab "40" gives filterId 40. With neither chosen, every
    /// field of the surface is listed, ordered by sequence then parentId. With no surface in
    /// session, the repeater is emptied.
    /// </summary>
    private void BindSurfaceFields()
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                oSurface surface = (oSurface)Session["surface"];

                ArrayList arrData = new ArrayList();
                int filterId = 0;
                if (ddGroups.SelectedValue != null && ddGroups.SelectedValue != "0")
                    Int32.TryParse(ddGroups.SelectedValue, out filterId);
                else if (ddTabs.SelectedValue != null && ddTabs.SelectedValue != "0")
                    Int32.TryParse(ddTabs.SelectedValue, out filterId);   
                if (filterId > 0)
                   arrData = xData.GetTypedByCriteriaSpecific("recId", typeof (oSurfaceField), "surfaceId, parentId", surface.recId + "," + filterId, "sequence,parentId", "pal_",false);
                else 
                    arrData = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surface.recId.ToString(), "sequence,parentId", "pal_", false);

                //Bind the data to the repeater
                rptSurfaceFields.DataSource = arrData;
                rptSurfaceFields.DataBind();
            }
            else
            {
                rptSurfaceFields.DataSource = null;
                rptSurfaceFields.DataBind();
            }
            // The grid-options button and its separator appear only when the repeater produced at
            // least one item.
            lblPipe.Visible = rptSurfaceFields.Items.Count > 0;
            btnGrid.Visible = rptSurfaceFields.Items.Count > 0;

            upSurfaceFields.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    } 

    #endregion

    #region "events"
    /// <summary>
    /// The field editor is reset with an empty oSurfaceField only when a surface is in session, but
    /// the editor panel is shown either way.
    /// </summary>
    protected void btnNewField_Click(object sender, EventArgs e)
    {
        try
        {
            //Prepare the selected recordid for edit
            if (utils.verifySession("surface"))
                surfaceField.ReloadControl(true, new oSurfaceField(),false);
            TogglePanelsSurfaceFields("pnlSurfaceField");
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens the lookups modal on the client after this postback; btnClosePicklist_Click and
    /// btnCloseCategory_Click later toggle the same element.
    /// </summary>
    protected void btnManagePicklists_Click(object sender, EventArgs e)
    {
        try
        {
            // Show The PopUp
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myPicklistModal", "$('#modLoookups').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens the lookup-categories modal on the client; no server data is reloaded first.
    /// </summary>
    protected void btnLookCat_Click(object sender, EventArgs e)
    {
        try
        {
            //show the popup
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myCatModal", "$('#modLookupCategories').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// The grid-options control is reloaded before its modal opens, so it shows current data.
    /// </summary>
    protected void btnGrid_Click(object sender, EventArgs e)
    {
        try
        {
            surfaceGrids1.ReloadControl();
            // Show The PopUp
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myGridOptionsModal", "$('#modGridOptions').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only a successful save in the child editor refreshes anything. Tabs are rebound so a newly
    /// saved tab field shows up in the filter, then the field list is rebound.
    /// </summary>
    protected void btnSaveSurfaceField_Click(object sender, EventArgs e)
    {
        try
        {
            //save provided field
            if (surfaceField.SaveControlData())
            {
                //after save, refresh the data
                BindFilterTabs();
                BindSurfaceFields();
                upSurfaceFields.Update();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Clears the field id and the "surfaceField" session entry so the next edit starts from
    /// nothing, then returns to the field list.
    /// </summary>
    protected void btnCancelSurfaceField_Click(object sender, EventArgs e)
    {
        try
        {
            //dispose
            Session["surfaceFieldId"] = 0;
            utils.disposeSession("surfaceField");

            //hide the edit panel, show list
            TogglePanelsSurfaceFields("pnlSurfaceFields");
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// The label arrives holding the numeric field type and is replaced with a readable name: two
    /// types get custom wording and the rest use the enum name. Header and footer rows have
    /// ItemIndex -1 and are skipped. Enum.ToObject accepts undefined numbers, so a type of 99 with
    /// no enum member displays as "99". Non-numeric label text makes int.Parse throw, ending in the
    /// /error redirect.
    /// </summary>
    protected void rptSurfaceFields_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            //set the fieldType to misc controls
            if (e.Item.ItemIndex != -1)
            {
                Label lblFieldType = (Label)e.Item.FindControl("lblFieldType");
                pNums.FieldType fieldType = (pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), int.Parse(lblFieldType.Text));
                switch (fieldType)
                {
                    case pNums.FieldType.SurfaceLink:
                        lblFieldType.Text = "Relational Field";
                        break;
                    case pNums.FieldType.MediSwitchMsv:
                        lblFieldType.Text = "Mediswitch MSV";
                        break;
                    default:
                        lblFieldType.Text = fieldType.ToString();
                        break;
                }
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// CommandArgument carries the field's recId. The loop keeps the last match, so an id with no
    /// record leaves currSurfaceField as a blank oSurfaceField. The editor opens only when a
    /// surface is in session. The sender must be exactly a LinkButton, because GetType() is
    /// compared for equality.
    /// </summary>
    protected void lnkEditField_Click(object sender, EventArgs e)
    {
        try
        {
            //populate the form assign
            oSurfaceField currSurfaceField = new oSurfaceField();

            //Edit Linked Content Fields
            if (sender.GetType() == typeof(LinkButton))
            {
                int recId = Int32.Parse(((LinkButton)sender).CommandArgument);
                if (recId > 0)
                {
                    foreach (oSurfaceField rec in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", recId.ToString(), "", "pal_", false))
                    {
                        currSurfaceField = rec;
                    }

                    //Prepare the selected field for edit
                    if (utils.verifySession("surface"))
                    {
                        surfaceField.ReloadControl(false, currSurfaceField,false);
                        TogglePanelsSurfaceFields("pnlSurfaceField");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Remove field from surface when an admin presses the corresponding link button
    /// </summary>
    protected void lnkRemoveField_Click(object sender, EventArgs e)
    {
        // Deletion is refused while the session surface is published, unless a debugger is
        // attached. Otherwise the field row is removed by recId and the list is rebound. If
        // DeleteTyped returns false, nothing is rebound and no message appears. With no surface in
        // session, a blank oSurface is used for the published test.
        try
        {
            // check if this surface is published or we are debugging and it can be removed
            oSurface surface = new oSurface();
            if (utils.verifySession("surface"))
                surface = (oSurface) Session["surface"];
        
            //if it has been published and we are not in debugging mode, the client cannot delete the details of this surface
            if (surface.isPublished == true && !System.Diagnostics.Debugger.IsAttached)
            {
                pnlResultSurfaceField.Visible = true;
                lblResultSurfaceField.Text = "the field cannot be deleted as the App has been published.";
            }
            else 
            {
                if (sender.GetType() == typeof (LinkButton))
                {
                    //grab the field id and delete it fromt he database.
                    int recId = Int32.Parse(((LinkButton) sender).CommandArgument);
                    if (xData.DeleteTyped("recId", recId.ToString(), typeof (oSurfaceField), "pal_", false))
                    {
                        BindSurfaceFields();
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "the selected field was deleted successfully.";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// After the picklist modal closes, the field editor is reloaded with its third argument set
    /// true so it picks up lookup changes. The field update panel is then refreshed and the modal
    /// is toggled shut.
    /// </summary>
    protected void btnClosePicklist_Click(object sender, EventArgs e)
    {
        try
        {
            surfaceField.ReloadControl(false, new oSurfaceField(),true);
            upSurfaceFields.Update();

            //hide the popup
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myPicklistModalHide", "$('#modLoookups').modal('toggle');", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Same editor reload and panel refresh as btnClosePicklist_Click, without any client script.
    /// </summary>
    protected void btnClose_Click(object sender, EventArgs e)
    {
        try
        {
            surfaceField.ReloadControl(false, new oSurfaceField(), true);
            upSurfaceFields.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Reloads both the field editor and the lookups control, then toggles #modLoookups, the modal
    /// that btnManagePicklists_Click opens. Errors here are logged under "surfaceLookups" rather
    /// than "surface:".
    /// </summary>
    protected void btnCloseCategory_Click(object sender, EventArgs e)
    {
        try
        {
            surfaceField.ReloadControl(false, new oSurfaceField(), true);
            surfaceLookups1.ReloadControl();
            upSurfaceFields.Update();

            //hide the popup
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myPicklistModal", "$('#modLoookups').modal('toggle');", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only refreshes the field update panel, so changes made in the grid-options modal appear in
    /// the list.
    /// </summary>
    protected void btnCloseGridOptions_Click(object sender, EventArgs e)
    {
        try
        {
            upSurfaceFields.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
          
        }
    }
    #endregion

    #region "event handlers"
    /// <summary>
    /// Binds the surface list on the first request only; on postbacks it is rebound just by the
    /// handlers that call BindSurfaceData.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
            {
                //populate the panel fields
                BindSurfaceData();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    /// <summary>
    /// Fills lstLinkedSurfaces with active surfaces other than surfaceId, ordered by title, then
    /// selects each one that an oSurfaceLink row for surfaceId points to. A stored link to a
    /// surface missing from the list, such as a deactivated one, finds no item and stays
    /// unselected. SaveLinkedSurfaces then deletes that link on the next save, because it is not
    /// among the selected items.
    /// </summary>
    private void BindLinkedSurfaces(int surfaceId)
    {
        try
        {
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof (oSurface),
                                                                 "isActive" + "," + "recId",
                                                                 "1" + "," + "~<>" + surfaceId.ToString(), "surface",
                                                                 "pal_", false);
            lstLinkedSurfaces.DataSource = dt;
            lstLinkedSurfaces.DataTextField = "surface";
            lstLinkedSurfaces.DataValueField = "recId";
            lstLinkedSurfaces.DataBind();

            //get selections
            foreach (oSurfaceLink link in xData.GetTypedByCriteriaSpecific("recId", typeof (oSurfaceLink), "surfaceId",
                                                                 surfaceId.ToString(), "",
                                                                 "pal_",false))
            {
                ListItem linkedItem = lstLinkedSurfaces.Items.FindByValue(link.linkedSurfaceId.ToString());
                if (linkedItem != null)
                    linkedItem.Selected = true;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);

        }

        
    }

    /// <summary>
    /// Renders the session surface inside the master page's preview modal, with
    /// Session["surfaceApp"] set to the same record first. The generated control is built if its
    /// .ascx.cs file is absent; only that one file is checked. The master page must contain
    /// plcPreview and upPreview, and the loaded control must implement ISurfaceBase, or the null
    /// result or the cast throws into the catch.
    /// </summary>
    protected void lnkPreview_Click(object sender, EventArgs e)
    {
        oSurface surface = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                surface = (oSurface)Session["surface"];
                Session["surfaceApp"] = surface;
                var plcPreview = (PlaceHolder)Page.Master.FindControl("plcPreview");
                var upSurfacePreview = (UpdatePanel) Page.Master.FindControl("upPreview");

                //check whether this has been designed
                if (!File.Exists(Server.MapPath(surfacePath + surface.name + ".ascx.cs")))
                    BuildControl(surface);

                // now let's reload the ascx
                plcPreview.Controls.Clear();
                // SurfaceApp is assigned before Controls.Add, because adding a control to a live
                // page runs its Init and Load at once, and those then already see the surface.
                var ctl = (ISurfaceBase) LoadControl(surfacePath + surface.name + ".ascx");
                ctl.SurfaceApp = surface;
                plcPreview.Controls.Add((Control) ctl);

                //now let's update the panel from the master page
                upSurfacePreview.Update();
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myModalPreview", "$('#modPreview').modal();", true);

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
      
    /// <summary>
    /// Prepares the form for a new surface. Clearing the "surface" session entry is what sends the
    /// next btnSave_Click down the create branch. With no surface in session, BindSurfaceFields
    /// empties the field repeater, while BindFilterTabs and BindFilterGroups leave their dropdowns
    /// untouched.
    /// </summary>
    protected void btnNewSurface_Click(object sender, EventArgs e)
    {
        try
        {
            //hide the panels
            TogglePanels("pnlSurfaceApp");

            Session["surfaceId"] = 0;
            utils.disposeSession("surface");

            var surface = new oSurface();
            PopulatePageFormValues(ref surface);

            Session["surfaceFieldId"] = 0;
            utils.disposeSession("surfaceField");
            BindSurfaceFields();
            BindFilterTabs();
            BindFilterGroups();
            TogglePanelsSurfaceFields("pnlSurfaceFields");

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the surface named by the link's CommandArgument into the form and the session.
    /// Session["surface"] is set before the field bindings because each of them reads it. If no
    /// record matches, the form and Session["surface"] keep their previous contents, while
    /// Session["surfaceId"] already holds the new id.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oSurface currSurface = new oSurface();

        try
        {
            //Edit Linked Content Types
            if (sender.GetType() == typeof (LinkButton))
            {
                int recId = Int32.Parse(((LinkButton) sender).CommandArgument);
                if (recId > 0)
                {
                    Session["surfaceId"] = recId;
                    foreach (oSurface rec in xData.GetTypedByCriteriaSpecific("recId", typeof (oSurface), "recId",
                                                                              recId.ToString(), "","pal_",false))
                    {
                        currSurface = rec;
                        PopulatePageFormValues(ref currSurface);
                        Session["surface"] = currSurface;
                        break;
                    }

                    //hide the panels
                    TogglePanels("pnlSurfaceApp");
                    BindSurfaceFields();
                    BindFilterTabs();
                    BindFilterGroups();
                    TogglePanelsSurfaceFields("pnlSurfaceFields");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// A soft delete: the record is kept but marked inactive, which takes it out of
    /// BindLinkedSurfaces and btnRecreateApps_Click. An id with no record produces no message and
    /// no rebind.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            //Remove the selected item
            if (sender.GetType() == typeof (LinkButton))
            {
                //get the data and remove it
                int recId = Int32.Parse(((LinkButton) sender).CommandArgument);
                foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof (oSurface), "recId",
                                                                              recId.ToString(), "", "pal_",false))
                {
                    surface.isActive = false;
                    xData.UpdateTyped("recId", surface.recId.ToString(), typeof (oSurface), surface, "pal_", false);

                    //rebind it
                    BindSurfaceData();

                    //output success message
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected Surface was deactivated successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Ends editing. The session surface is dropped so a later save creates rather than updates,
    /// the list is rebound, and the list panel is shown, which also hides pnlResult.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["surfaceId"] = 0;
            //trash the session variable..
            utils.disposeSession("surface");

            //before we hide the panel, we need to rebind the repeater
            BindSurfaceData();

            //after save, hide the edit panel, show list and refresh the data
            TogglePanels("pnlSurfaceList");
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Updates the session surface when there is one; otherwise it creates a new surface after
    /// checking that none has the same derived name. Both branches then sync linked surfaces,
    /// regenerate the control and store the record in session, so a second click on the same form
    /// updates instead of creating again. The name check runs only on create.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oSurface currSurface = new oSurface();
        try
        {
            //save provided surface
            if (utils.verifySession("surface"))
            {
                //update
                currSurface = (oSurface) Session["surface"];
                SavePageFormValues(ref currSurface);
                if (Response.RedirectLocation != null) return; // the form could not be read: on the way to /error

                // UpdateTyped's result gates the follow-up work; on false, nothing more happens
                // and no message is shown. SaveLinkedSurfaces handles its own errors, so a failure
                // there does not stop BuildControl.
                if (xData.UpdateTyped("recId", currSurface.recId.ToString(), typeof (oSurface), currSurface, "pal_",false))
                {
                    //save the links
                    SaveLinkedSurfaces(currSurface.recId);

                    //Now that we have created the app we need to create the ascx controls to display it
                    BuildControl(currSurface);

                    //after save, hide the edit panel, show list and refresh the data
                    Session["surfaceId"] = currSurface.recId;
                    Session["surface"] = currSurface;
                    BindSurfaceData();
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                //is it unique?
                if (!xData.VerifyExists("recId", typeof (oSurface), "name", utils.stripCharacters(txtSurface.Value).Replace(" ",""), "", "pal_", false))
                {
                    //save
                    currSurface.isActive = true;
                    // isActive is preset here, but SavePageFormValues then copies chkActive over
                    // it, so the checkbox decides. dateCreated is not touched by
                    // SavePageFormValues and survives.
                    currSurface.dateCreated = DateTime.Now;
                    SavePageFormValues(ref currSurface);
                    if (Response.RedirectLocation != null) return; // the form could not be read: on the way to /error

                    // SaveTyped returns the new recId. A value of 0 or less is treated as failure
                    // and skips linking, building and the message.
                    currSurface.recId = xData.SaveTyped("recId", typeof (oSurface), currSurface, "pal_", false);
                    if (currSurface.recId > 0)
                    {
                        //save the links
                        SaveLinkedSurfaces(currSurface.recId);

                        //Now that we have created the app we need to create the ascx controls to display it
                        BuildControl(currSurface);

                        //after save, hide the edit panel, show list and refresh the data
                        Session["surfaceId"] = currSurface.recId;
                        Session["surface"] = currSurface;
                        BindSurfaceData();
                        pnlResult.Visible = true;
                        lblResult.Text = "your surface app was created successfully.";
                    }
                }
                else
                {
                    pnlResult.Visible = true;
                    lblResult.Text = "A surface app with this name already exists on the system";
                    
                }

            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Makes the stored oSurfaceLink rows for recId match the selected items of lstLinkedSurfaces.
    /// Pass one deletes links whose target is not selected, and pass two inserts a row for each
    /// selected target that lacks one. Stored {5,7} with selection {7,9} deletes 5, keeps 7 and
    /// adds 9. Kept rows are not rewritten, so the filterField and filterValue set in the
    /// link-filter dialog survive.
    /// </summary>
    private void SaveLinkedSurfaces(int recId)
    {
        try
        {
            //first pass, delete the ones that are not selected
            foreach (oSurfaceLink link in xData.GetTypedByCriteriaSpecific("recId", typeof (oSurfaceLink),
                                                                          "surfaceId", recId.ToString(), "",
                                                                          "pal_",false))
            {
                bool found = false;
                foreach (ListItem item in lstLinkedSurfaces.Items.GetSelectedItems())
                {
                    if (item.Value == link.linkedSurfaceId.ToString())
                        found = true;
                }
                //not found, delete it
                if(!found)
                    xData.DeleteTyped("recId", link.recId.ToString(), typeof(oSurfaceLink), "pal_",false);
            }

            //secon pass; add new ones
            foreach (ListItem item in lstLinkedSurfaces.Items.GetSelectedItems())
            {
                bool found = false;
                foreach(oSurfaceLink link in xData.GetTypedByCriteriaSpecific("recId", typeof (oSurfaceLink), "surfaceId,linkedSurfaceId", recId.ToString() + "," + item.Value, "","pal_",false))
                {
                    found = true;
                }

                //did we find it?
                if (!found)
                {
                    oSurfaceLink surfaceLinked = new oSurfaceLink();
                    surfaceLinked.surfaceId = recId;
                    surfaceLinked.linkedSurfaceId = Convert.ToInt32(item.Value);
                    xData.SaveTyped("recId", typeof (oSurfaceLink), surfaceLinked, "pal_", false);

                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Groups are rebound for the new tab before the field list, because BindSurfaceFields reads
    /// the group selection first.
    /// </summary>
    protected void ddTabs_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindFilterGroups();
            BindSurfaceFields();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }
    }

    /// <summary>
    /// A group choice changes only the field list; both dropdowns keep their items.
    /// </summary>
    protected void ddGroups_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindSurfaceFields();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Stores an uploaded workbook as upload/data/data.xlsx, resolved by Server.MapPath relative to
    /// the current request's path. The name is fixed, so each upload replaces the last one whatever
    /// surface it was for, and lnkUpload_Click reads whatever file is there. Nothing is saved when
    /// no surface is in session.
    /// </summary>
    protected void radDataUpload_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                //remove the file if its already there
                if (File.Exists(Server.MapPath("upload/data/data.xlsx")))
                    File.Delete(Server.MapPath("upload/data/data.xlsx"));

                //set the path for uploads
                utils.validateFolder(Server.MapPath("upload/data/"));
                radDataUpload.TargetFolder = Server.MapPath("upload/data/");

                //set the file name
                string fileName = "data.xlsx";

                //save the file
                e.File.SaveAs(radDataUpload.TargetFolder + fileName, true);
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Imports the stored workbook into the session surface and, on success, regenerates its
    /// control. A missing file, a sheet with no rows or a false result from ImportDataToSurface
    /// shows no message. The file stays on disk afterwards.
    /// </summary>
    protected void lnkUpload_Click(object sender, EventArgs e)
    {
        DataTable dtData = new DataTable();

        try
        {
            if (utils.verifySession("surface"))
            {
                //get the session variable
                oSurface surface = (oSurface)Session["surface"];

                if (File.Exists(Server.MapPath("upload/data/data.xlsx")))
                {
                    dtData = utils.getDataTableFromExcel(Server.MapPath("upload/data/data.xlsx"));
                    if (dtData.Rows.Count > 0)
                    {
                        if (surfaceHandler.ImportDataToSurface(dtData, surface.recId, 0))
                        {
                           BuildControl(surface);

                            pnlResultExport.Visible = true;
                            lblResultExport.Text = "Data imported sucessfully.";
                        }
                    }

                }
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Sends an Excel template for the session surface. The surface data table is fetched only for
    /// its columns and three bookkeeping columns are dropped. Underscores in the remaining names
    /// become "-:-", so "first_name" is written as "first-:-name". DataColumnCollection.Remove
    /// throws if any of the three columns is absent.
    /// </summary>
    protected void lnkExportTemplate_Click(object sender, EventArgs e)
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                //get the session variable
                oSurface surface = (oSurface)Session["surface"];

                //get the table
                DataTable dtData = xData.GetSurfaceDataAll(surface.recId, false, false);
                // Clear removes the rows but keeps the columns, which is all the template needs.
                dtData.Clear();

                //remove if it exists
                if (File.Exists(Server.MapPath(tempPath + utils.stripCharacters(surface.surface).Replace(" ", "") + ".xlsx")))
                    File.Delete(Server.MapPath(tempPath + utils.stripCharacters(surface.surface).Replace(" ", "") + ".xlsx"));

                dtData.Columns.Remove("itemID");
                dtData.Columns.Remove("surfaceId");
                dtData.Columns.Remove("isActive");

                foreach (DataColumn col in dtData.Columns)
                    col.ColumnName = col.ColumnName.Replace("_", "-:-");

                //create the file
                utils.ExportDataTabletoExcel(dtData, Server.MapPath(tempPath + utils.stripCharacters(surface.surface).Replace(" ", "") + ".xlsx"));

                //put it on the output stream
                Response.Clear();
                // The buffered page output was cleared just before this. Flush, SuppressContent
                // and CompleteRequest then keep the page's own markup from being appended to the
                // download.
                Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                // The attachment name uses the same stripped title as the temp file written above.
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + utils.stripCharacters(surface.surface).Replace(" ", "") + ".xlsx");
                Response.TransmitFile(Server.MapPath(tempPath + utils.stripCharacters(surface.surface).Replace(" ", "") + ".xlsx"));
                Response.Flush();
                Response.SuppressContent = true;
                ApplicationInstance.CompleteRequest();

                pnlResultExport.Visible = true;
                lblResultExport.Text = "Template exported sucessfully.";
            }
              

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Same steps as lnkExportTemplate_Click, except the rows are kept, so the workbook carries the
    /// surface's data under the renamed column headers.
    /// </summary>
    protected void lnkExport_Click(object sender, EventArgs e)
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                //get the session variable
                oSurface surface = (oSurface)Session["surface"];

                //get the table
                DataTable dtData = xData.GetSurfaceDataAll(surface.recId, false, false);

                //remove if it exists
                if (File.Exists(Server.MapPath(tempPath + utils.stripCharacters(surface.surface).Replace(" ", "") + ".xlsx")))
                    File.Delete(Server.MapPath(tempPath + utils.stripCharacters(surface.surface).Replace(" ", "") + ".xlsx"));

                dtData.Columns.Remove("itemID");
                dtData.Columns.Remove("surfaceId");
                dtData.Columns.Remove("isActive");

                foreach (DataColumn col in dtData.Columns)
                    col.ColumnName = col.ColumnName.Replace("_", "-:-");

                //create the file
                utils.ExportDataTabletoExcel(dtData, Server.MapPath(tempPath + utils.stripCharacters(surface.surface).Replace(" ", "") + ".xlsx"));

                //put it on the output stream
                Response.Clear();
                Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + utils.stripCharacters(surface.surface).Replace(" ", "") + ".xlsx");
                Response.TransmitFile(Server.MapPath(tempPath + utils.stripCharacters(surface.surface).Replace(" ", "") + ".xlsx"));
                Response.Flush();
                Response.SuppressContent = true;
                ApplicationInstance.CompleteRequest();

                pnlResultExport.Visible = true;
                lblResultExport.Text = "Data exported sucessfully.";

            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Shows the column-count section only for a comparable surface; SavePageFormValues reads that
    /// visibility to decide whether to read the count.
    /// </summary>
    protected void chkIsComparable_CheckedChanged(object sender, EventArgs e)
    {
        divColumnCount.Visible = chkIsComparable.Checked;
        upSurface.Update();
    }
    /// <summary>
    /// Has no try block of its own; BindLinkedSurfaces catches its own errors.
    /// </summary>
    protected void chkIsLinkedSurface_CheckedChanged(object sender, EventArgs e)
    {
        // This binds with the surface being edited, so its saved links stay selected and it is not
        // offered as a link to itself.
        BindLinkedSurfaces(utils.verifySession("surface") ? ((oSurface)Session["surface"]).recId : 0);
        divLinkedSurfaces.Visible = chkIsLinkedSurface.Checked;
    }
    /// <summary>
    /// Binds the link-filter grid, then opens its modal on the client.
    /// </summary>
    protected void lnkLinkFilter_Click(object sender, EventArgs e)
    {
        try
        {
            BindLinkedSurfaceFilters();
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modLinkFilters", "$('#modLinkFilters').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Gives the grid one row per oSurfaceLink of the session surface. Without a surface in
    /// session, the grid is left as it was.
    /// </summary>
    private void BindLinkedSurfaceFilters()
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                int surfaceId = ((oSurface)Session["surface"]).recId;
                DataTable dtData = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLink), "surfaceId", surfaceId.ToString(), "", "pal_", false);
                grdLinkFilters.DataSource = dtData;
                grdLinkFilters.DataBind();
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error",false);
        }
    }

    /// <summary>
    /// Fills one link row. lblId keeps the link's recId for btnSaveLinkFilters_Click. The linked
    /// surface is taken with [0], so a link to a missing surface throws. ddlLinkedFilterField lists
    /// the linked surface's fields of type 6 under a "select..." entry, and the stored filterField
    /// is preselected if it is listed.
    /// </summary>
    protected void grdLinkFilters_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataRowView row = (DataRowView)e.Row.DataItem;

                ((Label)e.Row.FindControl("lblId")).Text = row["recId"].ToString();
                oSurface linkedSurface =
                            (oSurface)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", row["linkedSurfaceId"].ToString(),"", "pal_", false)[0];
                ((Label)e.Row.FindControl("lblLinkedSurface")).Text = linkedSurface.surface;
                DropDownList ddlFilterField = (DropDownList)e.Row.FindControl("ddlLinkedFilterField");
                ListBox lstLinkesFilterValue = (ListBox)e.Row.FindControl("lstLinkedFilterValue");
                DataTable dtFieldName = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId" + "," + "surfaceFieldTypeId", row["linkedSurfaceId"].ToString()+ ",6", "", "pal_", false);
                ddlFilterField.DataSource = dtFieldName;
                ddlFilterField.DataTextField = "surfaceFieldName";
                ddlFilterField.DataValueField = "recId";
                ddlFilterField.DataBind();
                ddlFilterField.Items.Insert(0, new ListItem("select...", "0"));

                foreach (oSurfaceLink link in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLink), "recId", row["recId"].ToString(), "", "pal_", false))
                {
                    if (ddlFilterField.Items.FindByValue(link.filterField.ToString()) != null)
                        ddlFilterField.SelectedValue = link.filterField.ToString();
                    // The stored field's lookupCategory decides which active lookup values are
                    // offered. A filterField with no record leaves categoryId at 0.
                    int categoryId = 0;
                    foreach (oSurfaceField details in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", link.filterField.ToString(), "", "pal_", false))
                        categoryId = details.lookupCategory;
                    DataTable dtFieldValue = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookup), "categoryId" + "," + "isActive", categoryId.ToString() + "," + "1", "sequence", "pal_", false);
                    lstLinkesFilterValue.DataSource = dtFieldValue;
                    lstLinkesFilterValue.DataTextField = "display";
                    lstLinkesFilterValue.DataValueField = "display";
                    lstLinkesFilterValue.DataBind();
                    // filterValue holds quoted, comma-separated values. "'A','B'" splits into
                    // "'A'" and "'B'", and removing the quotes gives "A" and "B", each selected if
                    // the list has it.
                    string[] values = link.filterValue.Split(',');
                    for (int i = 0; i < values.Length; i++)
                    {
                        string value = values[i];
                        if (lstLinkesFilterValue.Items.FindByValue(value.Replace("'", "")) != null)
                            lstLinkesFilterValue.Items.FindByValue(value.Replace("'", "")).Selected = true;
                    }

                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex,0, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Re-fills the value list of the row whose field dropdown changed. Parent.Parent walks from
    /// the dropdown to its cell and then to the GridViewRow. Choosing "select..." (value "0") finds
    /// no field, leaving categoryId at 0.
    /// </summary>
    protected void ddlLinkedFilterField_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            DropDownList ddlFilterField = sender as DropDownList;
            GridViewRow row = (GridViewRow)ddlFilterField.Parent.Parent;
            string selectedValue = ddlFilterField.SelectedValue;
            ListBox lstLinkesFilterValue = (ListBox)row.FindControl("lstLinkedFilterValue");
            int categoryId = 0;
            foreach (oSurfaceField details in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", selectedValue, "", "pal_", false))
                categoryId = details.lookupCategory;
            DataTable dtFieldValue = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookup), "categoryId" + "," + "isActive", categoryId.ToString() + "," + "1", "sequence", "pal_", false);
            lstLinkesFilterValue.DataSource = dtFieldValue;
            lstLinkesFilterValue.DataTextField = "display";
            lstLinkesFilterValue.DataValueField = "display";
            lstLinkesFilterValue.Items.Insert(0, new ListItem("select..."));
            lstLinkesFilterValue.DataBind();
            
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex,0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Writes each grid row's filter choices back to its oSurfaceLink, found by the recId in lblId.
    /// Rows whose field dropdown is on "0" are skipped and keep their stored filter. Selected
    /// values become a quoted list: "A" and "B" give "'A','B'" once the trailing comma is cut. The
    /// modal script is registered again so the dialog reopens after this postback.
    /// </summary>
    protected void btnSaveLinkFilters_Click(object sender, EventArgs e)
    {
        try
        {
            foreach (GridViewRow _row in grdLinkFilters.Rows)
            {
                if (_row.RowType == DataControlRowType.DataRow)
                {
                    Label lblId = (Label)_row.FindControl("lblId");
                    DropDownList ddlLinkedFilterField = (DropDownList)_row.FindControl("ddlLinkedFilterField");
                    ListBox lstLinkesFilterValue = (ListBox)_row.FindControl("lstLinkedFilterValue");
                    foreach (oSurfaceLink link in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLink), "recId", lblId.Text, "", "pal_", false))
                    {
                        if (ddlLinkedFilterField.SelectedValue != "0")
                        {
                            link.filterField = Convert.ToInt32(ddlLinkedFilterField.SelectedValue);
                            link.filterValue = "";
                            foreach (ListItem item in lstLinkesFilterValue.Items.GetSelectedItems())
                                if (item.Selected)
                                    link.filterValue += "'" + item.Value + "'" + ",";
                            // Guards the empty selection, where filterValue stays "" and Substring
                            // would otherwise get a length of -1.
                            if (link.filterValue.Length > 0)
                                link.filterValue = link.filterValue.Substring(0, link.filterValue.Length - 1);
                            xData.UpdateTyped("recId", link.recId.ToString(), typeof(oSurfaceLink), link, "pal_", false);
                        }
                    }
                }
            }
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modLinkFilters", "$('#modLinkFilters').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Publishes the session surface with the recreate-code choice; only on success is isPublished
    /// set, the checkbox ticked and the record written. UpdateTyped writes the session copy, so
    /// form edits not yet saved through btnSave_Click are not part of it. The session is updated so
    /// later handlers, such as lnkRemoveField_Click, see the surface as published.
    /// </summary>
    protected void btnPublish_Click(object sender, EventArgs e)
    {
        try
        {
            oSurface surface = new oSurface();
            if (utils.verifySession("surface"))
            {
                surface = (oSurface) Session["surface"];
                if (surfaceHandler.PublishSurfaceApp(surface,chkRecreateCode.Checked))
                {
                    // save it in the database that it has been published
                    surface.isPublished = true;
                    chkPublished.Checked = true;
                    xData.UpdateTyped("recId", surface.recId.ToString(), typeof(oSurface), surface, "pal_",false);

                    // trigger success
                    pnlResult.Visible = true;
                    lblResult.Text = "Your App was published successfully.";
                    Session["surface"] = surface;
                }
            }
  
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

   
    /// <summary>
    /// Regenerates the control of each active surface. An exception from any BuildControl call
    /// stops the loop, and the surfaces after it are not rebuilt.
    /// </summary>
    protected void btnRecreateApps_Click(object sender, EventArgs e)
    {
        //Rebuild the controls of all active surfaces
        try
        {
            foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "isActive", "1", "", "pal_", false))
            {
                BuildControl(surface);
            }

            // trigger success
            pnlResult.Visible = true;
            lblResult.Text = "All Apps have been re-created";
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    

    /// <summary>
    /// Republishes each active, published surface without recreating code. An exception from any
    /// call stops the loop and goes to the catch; otherwise the message is set once the loop
    /// completes.
    /// </summary>
    protected void btnRepublishApps_Click(object sender, EventArgs e)
    {
        //Publish all surfaces, which will in turn call the control building so that it is fresh
        try
        {
            foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "isActive,isPublished", "1,1", "", "pal_", false))
            {
                surfaceHandler.PublishSurfaceApp(surface,false);
            }

            // trigger success
            pnlResult.Visible = true;
            lblResult.Text = "All Apps have been re-published";
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }

    }
    #endregion


}
