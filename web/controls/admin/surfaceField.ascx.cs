/*
 * Backs an admin editor for one field of a surface app. It fills many lookup drop-downs from xData
 * and shows or hides form groups to suit the chosen field type, control module and action. On save
 * it copies the form into an oSurfaceField and inserts or updates it. State lives in Session:
 * "surface" is the surface being edited, and "surfaceField" and "surfaceFieldId" are the field
 * being edited, whose presence picks update over insert. A host calls ReloadControl to load or
 * start a field, and form events re-toggle the groups. SaveControlData writes the field and any
 * signature or drawing config, then rebuilds the surface template through BuildControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;
using Telerik.Web.UI;
using pNums = framework_business.pNums;

public partial class controls_admin_surfaceField : UserControl
{
    /// <summary>
    /// Root folder of module controls; BuildControl prefixes each Surface module's control name
    /// with it to form the template control path.
    /// </summary>
    private const string controlPath = "~/controls/";
    /// <summary>
    /// Output folder handed to surfaceHandler.BuildSurfaceAppTemplate whenever the surface app
    /// template is rebuilt after a successful save.
    /// </summary>
    private const string surfacePath = "~/controls/surface/";
    private const string tempPath = "~/upload/temp/";

    /// <summary>
    /// Host entry point: rebinds the lookups, then loads an existing field or starts a new one. A
    /// field with recId &gt; 0 always goes to EditField, whatever isNew says. A new field with a
    /// parentId is passed to NewField so its preset values seed the form; otherwise NewField starts
    /// from a blank oSurfaceField. With isNew false and recId 0 nothing is populated. isPersisting
    /// skips the one-time binds so current selections survive, and only the picklist lists are
    /// rebound.
    /// </summary>
    public void ReloadControl(bool isNew, oSurfaceField _field, bool isPersisting = false)
    {
        try
        {
            // Hides the result message of any earlier save before the form is reloaded, so a stale
            // success or error text is not shown against a different field.
            pnlResultSurfaceField.Visible = false;
            LoadControls(isPersisting);
            if (_field.recId > 0)
            {
                EditField(_field);
            }
            else if (isNew)
            {
                if (_field.parentId > 0)
                    NewField(_field);
                else
                    NewField(null);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface fields:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            // Redirect is called with endResponse false, so the thread is not aborted and the
            // response keeps running. SaveControlData depends on this: it checks
            // Response.RedirectLocation after reading the form to detect that a helper failed and
            // redirected.
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Validates and stores the form and returns true only when the field row itself was written. A
    /// "surfaceField" in Session means an update of that stored field; its absence means an insert
    /// under the session "surface". Failed checks show a message in pnlResultSurfaceField and write
    /// nothing for the field. On success the form is refilled from the saved field.
    /// </summary>
    public bool SaveControlData()
    {
        bool isSaved = false;
        oSurfaceField field = new oSurfaceField();
        oSurface surface = new oSurface();
        try
        {
            // Without a surface in Session there is nothing to attach a field to, so the whole
            // save is skipped and false is returned without any message.
            if (utils.verifySession("surface"))
            {
                surface = (oSurface)Session["surface"];
                if (utils.verifySession("surfaceField"))
                {
                    // Update path starts from the stored field, so properties the form does not
                    // cover, such as recId and surfaceId, are carried into the update unchanged.
                    field = (oSurfaceField)Session["surfaceField"];
                    SaveFieldFormValues(ref field);
                    if (Response.RedirectLocation != null) return false; // the form could not be read: on the way to /error
                    // A grid field may not embed its own surface app: relationalSurface holds the
                    // chosen app's name, compared here with the current surface's name.
                    if (field.surfaceFieldTypeId == pNums.FieldType.Grid.GetHashCode() && surface.name == field.relationalSurface)
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "The surface app " + surface.name + " cannot be added as a grid field to the surface app " + surface.name + ".";
                    }
                    else if (field.surfaceFieldTypeId == pNums.FieldType.SurfaceLookup.GetHashCode() && field.relationalFields == "0")
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "Please select a Surface Field.";
                    }
                    else if (field.surfaceFieldTypeId == pNums.FieldType.Control.GetHashCode() && field.controlledValue == pNums.Module.ImageMap.GetHashCode().ToString() && field.placeholder == string.Empty)
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "Please upload an image.";
                    }
                    else if (xData.UpdateTyped("recId", field.recId.ToString(), typeof(oSurfaceField), field, "pal_", false))
                    {
                        // The surface app template is regenerated after every successful write so
                        // the generated control includes the changed field list.
                        BuildControl(surface);
                        // Both session keys are refreshed so later postbacks, such as action
                        // toggles and drawing uploads, work on the saved copy of the field.
                        Session["surfaceFieldId"] = field.recId;
                        Session["surfaceField"] = field;
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "your changes were updated successfully.";
                        isSaved = true;
                    }
                }
                else
                {
                    // Insert path: a fresh oSurfaceField is filled only from the form controls,
                    // and surfaceId is assigned from the session surface further down.
                    SaveFieldFormValues(ref field);
                    if (Response.RedirectLocation != null) return false; // the form could not be read: on the way to /error
                    // The name is generated in SaveFieldFormValues from the grandparent, the
                    // parent and the display text, so this limit tests the combined result. For
                    // example, a 70-character parent part plus "_" plus a 60-character display
                    // part gives 131 characters and is refused.
                    if (field.surfaceFieldName.Length > 128)
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "The total surface field name cannot exceed 128 characters. Please choose a shorter Name, use Display Text to display a longer value.";
                    }
                    else if (field.parentId == 0 && field.surfaceFieldTypeId != pNums.FieldType.Tab.GetHashCode() && field.surfaceFieldTypeId != pNums.FieldType.Wizard.GetHashCode())
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "Parent cannot be \"None\".";
                    }
                    else if (!xData.VerifyExists("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldName", surface.recId + "," + field.surfaceFieldName, "", "pal_", false))
                    {
                        // These two checks repeat the update path's rules, so an inserted field
                        // must meet the same grid self-reference and lookup-field conditions.
                        if (field.surfaceFieldTypeId == pNums.FieldType.Grid.GetHashCode() && surface.name == field.relationalSurface)
                        {
                            pnlResultSurfaceField.Visible = true;
                            lblResultSurfaceField.Text = "The surface app " + surface.name + " cannot be added as a grid field to the surface app " + surface.name + ".";
                        }
                        else if (field.surfaceFieldTypeId == pNums.FieldType.SurfaceLookup.GetHashCode() && field.relationalFields == "0")
                        {
                            pnlResultSurfaceField.Visible = true;
                            lblResultSurfaceField.Text = "Please select a Surface Field.";
                        }
                        else
                        {
                            // The field joins the session surface. SaveTyped returns the new
                            // recId, and a result of 0 or less is treated as failure with no
                            // message shown.
                            field.surfaceId = surface.recId;
                            field.recId = xData.SaveTyped("recId", typeof(oSurfaceField), field, "pal_", false);
                            if (field.recId > 0)
                            {
                                BuildControl(surface);
                                Session["surfaceFieldId"] = field.recId;
                                Session["surfaceField"] = field;
                                pnlResultSurfaceField.Visible = true;
                                lblResultSurfaceField.Text = "your surface field was created successfully.";
                                isSaved = true;
                            }
                        }
                    }
                    else
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "A surface field with this name already exists on this surface app.";
                    }
                }

                // Runs after either path whenever field.recId > 0. That includes an update whose
                // field checks failed above, in which case the signature options are still
                // written.
                if (field.recId > 0 && field.surfaceFieldTypeId == pNums.FieldType.Control.GetHashCode() && field.controlledValue == pNums.Module.Signature.GetHashCode().ToString())
                {
                    oSurfaceSignatureConfig signatureConfig = new oSurfaceSignatureConfig();
                    // Takes the first config row linked to this field, if there is one. Otherwise
                    // the new object keeps recId 0 and is inserted below, so repeated saves update
                    // the same row instead of adding another.
                    foreach (object item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceSignatureConfig), "fieldId", field.recId.ToString(), "", "pal_", false))
                    {
                        signatureConfig = (oSurfaceSignatureConfig)item;
                        break;
                    }
                    signatureConfig.includePhoto = chkSigIncludePhoto.Checked;
                    signatureConfig.labelText = txtSigLabelText.Value;
                    signatureConfig.disclaimer = txtSigDisclaimerText.Value;
                    signatureConfig.fieldId = field.recId;
                    // editRoles is always written as "0"; the signature panel has no control that
                    // sets it.
                    signatureConfig.editRoles = "0";
                    signatureConfig.allowPhotoEdit = chkSigAllowPhotoEdit.Checked;
                    signatureConfig.allowSignatureEdit = chkSigAllowSignatureEdit.Checked;
                    if (signatureConfig.recId > 0)
                        xData.UpdateTyped("recId", signatureConfig.recId.ToString(), typeof(oSurfaceSignatureConfig), signatureConfig, "pal_", false);
                    else
                        xData.SaveTyped("recId", typeof(oSurfaceSignatureConfig), signatureConfig, "pal_", false);
                }

                // A Drawing control only needs its config row to exist and point at the field. The
                // placeholder image and its size are filled in by
                // fuDrawingPlaceholder_FileUploaded.
                if (field.recId > 0 && field.surfaceFieldTypeId == pNums.FieldType.Control.GetHashCode() && field.controlledValue == pNums.Module.Drawing.GetHashCode().ToString())
                {
                    oSurfaceDrawingConfig drawingConfig = new oSurfaceDrawingConfig();
                    foreach (object item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceDrawingConfig), "fieldId", field.recId.ToString(), "", "pal_", false))
                    {
                        drawingConfig = (oSurfaceDrawingConfig)item;
                        break;
                    }
                    drawingConfig.fieldId = field.recId;
                    if (drawingConfig.recId > 0)
                        xData.UpdateTyped("recId", drawingConfig.recId.ToString(), typeof(oSurfaceDrawingConfig), drawingConfig, "pal_", false);
                    else
                        xData.SaveTyped("recId", typeof(oSurfaceDrawingConfig), drawingConfig, "pal_", false);
                }

                // Refills the controls from the saved object, so the form shows the values
                // actually stored, such as relational properties cleared when no custom source is
                // used.
                if (isSaved)
                    PopulateFieldFormValues(ref field);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface fields:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
        return isSaved;
    }

    /// <summary>
    /// Binds every lookup on the first request only. On postbacks no rebind happens, so the
    /// selections posted back by the browser are kept.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
                LoadControls(false);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface fields", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only registers a startup script; the client-side modal call runs when the page rendered for
    /// this postback loads.
    /// </summary>
    protected void btnManagePicklists_Click(object sender, EventArgs e)
    {
        try
        {
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myPicklistModal", "$('#modLoookups').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// A type change re-runs ToggleFieldTypes. That also rebinds the parent list for the new type
    /// and resets the action controls.
    /// </summary>
    protected void ddFieldTypes_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            ToggleFieldTypes();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows the controlled-value box only while the checkbox is ticked; ToggleFieldTypes offers
    /// this checkbox only for Integer fields.
    /// </summary>
    protected void chkIsControlled_CheckedChanged(object sender, EventArgs e)
    {
        if (chkIsControlled.Checked)
        {
            controlledValue.Visible = true;
            return;
        }
        controlledValue.Visible = false;
    }

    /// <summary>
    /// Reloads the field list for the chosen surface app. The list's values are surface names, not
    /// recIds, as bound in BindSurfaceApps.
    /// </summary>
    protected void ddSurfaceApps_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            string surfaceName = ((DropDownList)sender).SelectedValue;
            BindSurfaceAppFields(surfaceName);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Rebinds the actions for the chosen type and hides every action sub-control. Because
    /// SaveFieldFormValues reads only visible groups, no source or value from the previous type is
    /// saved.
    /// </summary>
    protected void ddActionTypes_SelectedIndexChanged(object sender, EventArgs e)
    {
        string actionTypeId = ddActionTypes.SelectedValue;
        BindActions(actionTypeId);
        ClearActionControls();
    }

    /// <summary>
    /// Only the picklist module whose text is "Surface" needs a second level. Choosing it resets
    /// and refills the surface list, and the field list stays empty until a surface is picked.
    /// </summary>
    protected void ddModuleLookup_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddModuleLookup.SelectedItem != null && ddModuleLookup.SelectedItem.Text == "Surface")
            {
                moduleSurfaceGroup.Visible = true;
                ddModuleSurfaceField.ClearSelection();
                ddModuleSurfaceField.Items.Clear();
                ddModuleSurface.ClearSelection();
                ddModuleSurface.Items.Clear();
                BindModuleSurface();
            }
            else
            {
                moduleSurfaceGroup.Visible = false;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Empties the field list first so nothing stale stays selected. Picking the "select..." entry
    /// passes 0 to BindModuleSurfaceFields, which then queries fields with surfaceId 0.
    /// </summary>
    protected void ddModuleSurface_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            ddModuleSurfaceField.ClearSelection();
            ddModuleSurfaceField.Items.Clear();
            if (ddModuleSurface.SelectedItem != null)
                BindModuleSurfaceFields(int.Parse(ddModuleSurface.SelectedItem.Value));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only the "Lookup Field" action drills into a surface's fields. For plain "Lookup" the chosen
    /// surface alone becomes the stored value, so no field list is shown.
    /// </summary>
    protected void ddLookupCalcSurface_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddActions.SelectedItem != null && ddActions.SelectedItem.Text == "Lookup Field" && ddLookupCalcSurface.SelectedItem.Value != "")
            {
                BindLookupCalcSurfaceFields(ddLookupCalcSurface.SelectedItem.Value);
                lookupCalcSurfaceFieldGroup.Visible = true;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Rebuilds the action sub-controls for the newly chosen action and passes the edited field's
    /// stored source and value so they are reselected where they still fit. A new field has no
    /// session copy, so its surface id falls back to the "surfaceId" session key. The "0"
    /// placeholder maps to an empty action, which matches no case in ToggleAction.
    /// </summary>
    protected void ddActions_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            oSurfaceField field = new oSurfaceField();
            if (utils.verifySession("surfaceField"))
                field = (oSurfaceField)Session["surfaceField"];
            if (field.surfaceId == 0 && utils.verifySession("surfaceId"))
                field.surfaceId = int.Parse(Session["surfaceId"].ToString());

            int actionType = 0;
            if (ddActionTypes.SelectedItem != null)
                actionType = int.Parse(ddActionTypes.SelectedItem.Value);

            string action = "";
            if (ddActions.SelectedItem != null && ddActions.SelectedItem.Value != "0")
                action = ddActions.SelectedItem.Text;

            ToggleAction(field.surfaceId, actionType, action, field.actionSource, field.actionValue);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens the field mapping modal on the client through a startup script registered for this
    /// response.
    /// </summary>
    protected void btnMapFields_Click(object sender, EventArgs e)
    {
        try
        {
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "modMapFields", "$('#modMapFields').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Re-evaluates which module panel (image map, confidential notes, signature or drawing) goes
    /// with the newly picked control module.
    /// </summary>
    protected void ddControls_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            ToggleControlDisplay();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// The label source list mixes surface recIds with three fixed entries. "user" and "date" need
    /// no further input and change neither group, and "static" shows the text box. Any other value,
    /// including the "0" placeholder, loads that surface's fields.
    /// </summary>
    protected void ddLabelSurface_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (ddLabelSurface.SelectedValue != "user" && ddLabelSurface.SelectedValue != "date" && ddLabelSurface.SelectedValue != "static")
        {
            BindLabelSourceFields(ddLabelSurface.SelectedValue);
            labelSourceGroup.Visible = true;
            labelStaticGroup.Visible = false;
        }
        if (ddLabelSurface.SelectedValue == "static")
        {
            labelSourceGroup.Visible = false;
            labelStaticGroup.Visible = true;
        }
    }

    /// <summary>
    /// Used by the Sum action type: the source list is rebound with the Integer and Decimal fields
    /// of the surface whose recId was picked.
    /// </summary>
    protected void ddAggregationSurface_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            DropDownList surfaceList = sender as DropDownList;
            if (surfaceList != null && surfaceList.SelectedItem != null)
            {
                BindActionSource(pNums.FieldType.Integer.GetHashCode().ToString() + "|" + pNums.FieldType.Decimal.GetHashCode().ToString(), int.Parse(surfaceList.SelectedItem.Value), false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Switches between the standard picklist inputs and the custom table source inputs as the
    /// checkbox changes.
    /// </summary>
    protected void chkUseCustomSource_CheckedChanged(object sender, EventArgs e)
    {
        try
        {
            ToggleCustomSource();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the columns of the newly chosen table into the display and value lists.
    /// </summary>
    protected void ddCustomSource_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindCustomSourceFields();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Stores an uploaded placeholder image for a Drawing field and records its path and size in
    /// the field's drawing config. A field not yet in Session is first saved through
    /// SaveControlData, and the upload is dropped if that save fails. Images wider than 800 pixels
    /// are replaced by a resized "res_" copy, whose path and dimensions are stored instead.
    /// </summary>
    protected void fuDrawingPlaceholder_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        try
        {
            // Short-circuit order matters: SaveControlData runs only when no field is in Session,
            // and the handler returns when that save reports false.
            if (!utils.verifySession("surfaceField") && !SaveControlData())
                return;

            if (utils.verifySession("surfaceField"))
            {
                oSurfaceField field = (oSurfaceField)Session["surfaceField"];
                // Files go to a folder per field, ~/upload/surface/drawingConfig/<recId>/, and
                // placeholder stores the path relative to ~/upload/.
                string folder = "surface/drawingConfig/" + field.recId;
                // GetFileName strips any directory part the client sent; only the extension of the
                // uploaded name is kept in the stored name.
                string uploadedName = System.IO.Path.GetFileName(e.File.FileName);
                // The stored name is utils.RandomString(5, true) plus the original extension. For
                // example, "plan.PNG" keeps ".PNG", so a new upload does not reuse the earlier
                // name.
                string fileName = utils.RandomString(5, true) + System.IO.Path.GetExtension(uploadedName);
                string path = Server.MapPath("~/upload/" + folder + "/");
                utils.validateFolder(path);
                e.File.SaveAs(path + fileName);

                oSurfaceDrawingConfig drawingConfig = new oSurfaceDrawingConfig();
                foreach (object item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceDrawingConfig), "fieldId", field.recId.ToString(), "", "pal_", false))
                {
                    drawingConfig = (oSurfaceDrawingConfig)item;
                    break;
                }

                // The saved file is opened to read its size. Image.FromFile keeps the file locked
                // until disposal, so the image is disposed before ResizeImage reads the same file.
                System.Drawing.Image image = System.Drawing.Image.FromFile(path + fileName);
                drawingConfig.placeholder = folder + "/" + fileName;
                // Width limit of 800: a 1600x1200 upload is resized to a "res_" file, and the
                // height and width stored below come from that copy, not from the original.
                if (image.Width > 800)
                {
                    image.Dispose();
                    utils.ResizeImage(path + fileName, path, "res_" + fileName, 800, true, true);
                    image = System.Drawing.Image.FromFile(path + "res_" + fileName);
                    drawingConfig.placeholder = folder + "/res_" + fileName;
                }
                // Dimensions are stored as strings in placeHolderH and placeHolderW, taken from
                // whichever image object is current after the resize step.
                drawingConfig.placeHolderH = image.Height.ToString();
                drawingConfig.placeHolderW = image.Width.ToString();
                drawingConfig.fieldId = field.recId;
                image.Dispose();

                // Upsert on the config found above: the first linked row is updated; otherwise a
                // new row is inserted and its recId kept.
                if (drawingConfig.recId > 0)
                    xData.UpdateTyped("recId", drawingConfig.recId.ToString(), typeof(oSurfaceDrawingConfig), drawingConfig, "pal_", false);
                else
                    drawingConfig.recId = xData.SaveTyped("recId", typeof(oSurfaceDrawingConfig), drawingConfig, "pal_", false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceSignature:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Regenerates the surface app template using the control of the module row whose recId equals
    /// the Surface module's enum value. If no such row is found, nothing is rebuilt.
    /// </summary>
    private static void BuildControl(oSurface surface)
    {
        foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", pNums.Module.Surface.GetHashCode().ToString(), "", "pal_", false))
            surfaceHandler.BuildSurfaceAppTemplate(surface, controlPath + module.control, surfacePath, true);
    }

    /// <summary>
    /// Binds the form's lookup lists. ddFieldTypes must be filled before anything that reads it,
    /// since ToggleFieldTypes and BindParentFields parse its selected value. With isPersisting
    /// true, only the picklist categories and picklist modules are rebound, so the other selections
    /// are kept.
    /// </summary>
    private void LoadControls(bool isPersisting)
    {
        try
        {
            if (!isPersisting)
            {
                BindFieldTypes();
                BindSurfaceDateTypes();
                BindControls();
                BindSequence();
                BindSurfaceApps();
                BindContent();
                BindComposite();
                BindActionTypes();
                BindLabelSourceSurface();
                BindAggregationSurface();
                BindAccessLevel();
                BindValidationTypes();
                BindCustomSourceTables();
            }
            BindLookupCategories();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface fields", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads an existing field. It stores the field as the session copy that SaveControlData will
    /// update, locks identity controls on a published surface, fills the form and then toggles
    /// groups. Populate must come before ToggleFieldTypes, which reads the type that populate
    /// selected and the session copy's action settings.
    /// </summary>
    private void EditField(oSurfaceField _SurfaceField)
    {
        try
        {
            Session["surfaceFieldId"] = _SurfaceField.recId;
            Session["surfaceField"] = _SurfaceField;
            ToggleFieldStatePublished(false);
            PopulateFieldFormValues(ref _SurfaceField);
            ToggleFieldTypes();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Starts a new field. Zeroing surfaceFieldId and removing surfaceField sends the next
    /// SaveControlData down the insert path. ToggleFieldStatePublished(true) keeps every control
    /// editable, even on a published surface.
    /// </summary>
    private void NewField(oSurfaceField _field = null)
    {
        try
        {
            Session["surfaceFieldId"] = 0;
            utils.disposeSession("surfaceField");
            oSurfaceField field = new oSurfaceField();
            if (_field != null)
                field = _field;
            PopulateFieldFormValues(ref field);
            ToggleFieldTypes();
            ToggleFieldStatePublished(true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Offers every active surface except the one being edited as a picklist source. With no
    /// session surface, recId stays 0 and only a surface with recId 0 would be removed.
    /// </summary>
    private void BindModuleSurface()
    {
        oSurface surface = new oSurface();
        if (utils.verifySession("surface"))
            surface = (oSurface)Session["surface"];

        ArrayList surfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "isActive", "1", "surface", "pal_", false);
        // Walks backwards so RemoveAt cannot shift an item not yet visited, and stops at the first
        // match since recIds identify one surface.
        for (int i = surfaces.Count - 1; i >= 0; i--)
        {
            if (((oSurface)surfaces[i]).recId == surface.recId)
            {
                surfaces.RemoveAt(i);
                break;
            }
        }
        ddModuleSurface.DataSource = surfaces;
        ddModuleSurface.DataTextField = "surface";
        ddModuleSurface.DataValueField = "recId";
        ddModuleSurface.DataBind();
        ddModuleSurface.Items.Insert(0, new ListItem("select...", "0"));
    }

    /// <summary>
    /// Only active Text fields of the given surface are offered as the linked field; the chosen
    /// recId becomes relationalFields on save.
    /// </summary>
    private void BindModuleSurfaceFields(int surfaceId)
    {
        ArrayList fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId,isActive", surfaceId + "," + pNums.FieldType.Text.GetHashCode() + ",1", "", "pal_", false);
        ddModuleSurfaceField.DataSource = fields;
        ddModuleSurfaceField.DataTextField = "surfaceFieldDisplay";
        ddModuleSurfaceField.DataValueField = "recId";
        ddModuleSurfaceField.DataBind();
        ddModuleSurfaceField.Items.Insert(0, new ListItem("select...", "0"));
    }

    /// <summary>
    /// Field types come ordered by recId, and the groups are toggled at once for whichever type is
    /// selected first after binding.
    /// </summary>
    private void BindFieldTypes()
    {
        try
        {
            DataTable fieldTypes = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldType), "isActive", "1", "recId", "pal_", false);
            ddFieldTypes.DataSource = fieldTypes;
            ddFieldTypes.DataTextField = "surfaceFieldType";
            ddFieldTypes.DataValueField = "recId";
            ddFieldTypes.DataBind();
            ToggleFieldTypes();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Sets every optional group to its default visibility, then the switch adjusts groups for the
    /// selected type. Types without a case, such as Calculated or Time, keep the defaults. The
    /// parent list is rebound because allowed parents depend on the type, and SetActionProperties
    /// resets the action controls before the switch.
    /// </summary>
    private void ToggleFieldTypes()
    {
        try
        {
            lookupGroup.Visible = false;
            moduleLookupGroup.Visible = false;
            validationGroup.Visible = true;
            lengthGroup.Visible = true;
            controlSizeGroup.Visible = true;
            labelSizeGroup.Visible = true;
            surfaceApp.Visible = false;
            surfaceAppFields.Visible = false;
            content.Visible = false;
            defaultDataCurrent.Visible = false;
            isControlled.Visible = false;
            divConfidentialNotes.Visible = false;
            controlledValue.Visible = false;
            controlText.Visible = true;
            isAutoPostback.Visible = false;
            parentGroup.Visible = true;

            // Captures the parent before BindParentFields clears the list. Switching, say, from
            // Text to Integer keeps the chosen parent if it is listed for both types.
            string parentId = "0";
            if (ddParentFields.SelectedItem != null)
                parentId = ddParentFields.SelectedItem.Value;
            BindParentFields();
            if (ddParentFields.Items.FindByValue(parentId) != null)
                ddParentFields.Items.FindByValue(parentId).Selected = true;

            divGridActive.Visible = true;
            divIsGrouped.Visible = true;
            divFilter.Visible = true;
            divComparable.Visible = true;
            divHiddenField.Visible = true;
            divHiddenWizzard.Visible = false;
            divHiddenView.Visible = false;
            divHiddenForm.Visible = false;
            divReadOnlyField.Visible = true;
            divIsCloneable.Visible = true;
            customSourceOpt.Visible = false;
            customSourceLookup.Visible = false;
            customSourceFieldDisplay.Visible = false;
            customSourceFieldValue.Visible = false;
            customSourceWhere.Visible = false;
            customSourceOrderBy.Visible = false;
            pnlSurfaceSignatureConfig.Visible = false;
            pnlDrawingConfiguration.Visible = false;
            divAlternateView.Visible = false;
            divNewLine.Visible = true;
            divBottomBorder.Visible = true;
            divFullBorder.Visible = true;
            placeholderGroup.Visible = false;
            compositeGroup.Visible = false;
            divUnique.Visible = false;
            mapFieldsGroup.Visible = false;
            controlsGroup.Visible = false;
            controlsImageMapGroup.Visible = false;
            dateTypeGroup.Visible = false;
            labelSurfaceGroup.Visible = false;
            labelSourceGroup.Visible = false;
            rowLimitGroup.Visible = false;
            lblMaxLength.Text = "Max Length";
            divLabelHidden.Visible = true;
            divGroupDefaultCollapsed.Visible = false;
            validationTypeGroup.Visible = false;
            divBulkUpdate.Visible = false;
            divCurrency.Visible = false;
            divSummaryGrid.Visible = false;

            // int.Parse throws on an empty selection, such as when no field type rows were bound;
            // the catch then logs and redirects.
            pNums.FieldType fieldType = (pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), int.Parse(ddFieldTypes.SelectedValue));
            SetActionProperties(fieldType.GetHashCode());

            switch (fieldType)
            {
                case pNums.FieldType.Tab:
                    validationGroup.Visible = false;
                    lengthGroup.Visible = false;
                    controlSizeGroup.Visible = false;
                    labelSizeGroup.Visible = false;
                    divGridActive.Visible = false;
                    divIsGrouped.Visible = false;
                    divFilter.Visible = false;
                    divComparable.Visible = false;
                    divHiddenField.Visible = false;
                    divReadOnlyField.Visible = true;
                    divHiddenWizzard.Visible = true;
                    divHiddenView.Visible = true;
                    divHiddenForm.Visible = true;
                    divLabelHidden.Visible = false;
                    divNewLine.Visible = false;
                    divBottomBorder.Visible = false;
                    divFullBorder.Visible = false;
                    isAutoPostback.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Group:
                    validationGroup.Visible = false;
                    lengthGroup.Visible = false;
                    controlSizeGroup.Visible = false;
                    labelSizeGroup.Visible = false;
                    divGridActive.Visible = false;
                    divIsGrouped.Visible = false;
                    divLabelHidden.Visible = false;
                    divFilter.Visible = false;
                    divComparable.Visible = false;
                    divHiddenField.Visible = true;
                    divReadOnlyField.Visible = false;
                    divNewLine.Visible = false;
                    divBottomBorder.Visible = false;
                    divFullBorder.Visible = false;
                    divGroupDefaultCollapsed.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Wizard:
                    parentGroup.Visible = false;
                    validationGroup.Visible = false;
                    lengthGroup.Visible = false;
                    controlSizeGroup.Visible = false;
                    labelSizeGroup.Visible = false;
                    divGridActive.Visible = false;
                    divIsGrouped.Visible = false;
                    divFilter.Visible = false;
                    divLabelHidden.Visible = false;
                    divComparable.Visible = false;
                    divHiddenField.Visible = true;
                    divReadOnlyField.Visible = false;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Text:
                    isAutoPostback.Visible = true;
                    placeholderGroup.Visible = true;
                    divUnique.Visible = true;
                    validationTypeGroup.Visible = true;
                    break;
                case pNums.FieldType.Integer:
                    isAutoPostback.Visible = true;
                    isControlled.Visible = true;
                    // controlledValue otherwise follows chkIsControlled only through its
                    // CheckedChanged handler, so the current checkbox state is applied here after
                    // the reset above.
                    if (chkIsControlled.Checked)
                        controlledValue.Visible = true;
                    divUnique.Visible = true;
                    divCurrency.Visible = true;
                    divBulkUpdate.Visible = true;
                    break;
                case pNums.FieldType.Decimal:
                    isAutoPostback.Visible = true;
                    divCurrency.Visible = true;
                    divBulkUpdate.Visible = true;
                    break;
                case pNums.FieldType.DropDown:
                    lookupGroup.Visible = true;
                    moduleLookupGroup.Visible = true;
                    lblLookupCat.Text = "Picklist Category";
                    lengthGroup.Visible = false;
                    isAutoPostback.Visible = true;
                    divBulkUpdate.Visible = true;
                    customSourceOpt.Visible = true;
                    break;
                case pNums.FieldType.ListBox:
                    lookupGroup.Visible = true;
                    moduleLookupGroup.Visible = true;
                    divAlternateView.Visible = true;
                    lblLookupCat.Text = "Picklist Category";
                    lengthGroup.Visible = false;
                    isAutoPostback.Visible = true;
                    break;
                case pNums.FieldType.Date:
                    isAutoPostback.Visible = true;
                    lengthGroup.Visible = false;
                    lblDefaultCurrent.Text = "Default";
                    chkDefaultCurrent.Text = "Current";
                    defaultDataCurrent.Visible = true;
                    dateTypeGroup.Visible = true;
                    break;
                case pNums.FieldType.CheckBox:
                    lengthGroup.Visible = false;
                    controlText.Visible = true;
                    isAutoPostback.Visible = true;
                    break;
                case pNums.FieldType.RadioButtonList:
                    isAutoPostback.Visible = true;
                    lookupGroup.Visible = true;
                    lblLookupCat.Text = "RadioButtonList Category";
                    lengthGroup.Visible = false;
                    divAlternateView.Visible = true;
                    customSourceOpt.Visible = true;
                    break;
                case pNums.FieldType.Button:
                    lengthGroup.Visible = false;
                    controlText.Visible = true;
                    validationGroup.Visible = false;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Grid:
                    lengthGroup.Visible = false;
                    surfaceApp.Visible = true;
                    validationGroup.Visible = false;
                    // For Grid, the Default checkbox is relabelled "Copy from master" and the date
                    // box is hidden.
                    lblDefaultCurrent.Text = "Default Data";
                    chkDefaultCurrent.Text = "Copy from master";
                    dtDefaultDate.Visible = false;
                    defaultDataCurrent.Visible = true;
                    rowLimitGroup.Visible = true;
                    divSummaryGrid.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.FileUpload:
                    lengthGroup.Visible = false;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.SurfaceLookup:
                    lengthGroup.Visible = false;
                    surfaceApp.Visible = true;
                    surfaceAppFields.Visible = true;
                    validationGroup.Visible = false;
                    divAlternateView.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Content:
                    content.Visible = true;
                    lengthGroup.Visible = false;
                    validationGroup.Visible = false;
                    break;
                case pNums.FieldType.Html:
                    lengthGroup.Visible = false;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.TextArea:
                    isAutoPostback.Visible = false;
                    placeholderGroup.Visible = true;
                    divBulkUpdate.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Gallery:
                    lengthGroup.Visible = false;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Map:
                    lengthGroup.Visible = false;
                    mapFieldsGroup.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Link:
                    lengthGroup.Visible = false;
                    controlText.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Composite:
                    lengthGroup.Visible = false;
                    compositeGroup.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.CheckBoxList:
                    isAutoPostback.Visible = true;
                    lookupGroup.Visible = true;
                    lblLookupCat.Text = "CheckboxList Category";
                    lengthGroup.Visible = false;
                    divAlternateView.Visible = true;
                    break;
                case pNums.FieldType.Location:
                    lengthGroup.Visible = false;
                    mapFieldsGroup.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Control:
                    divAlternateView.Visible = true;
                    divIsCloneable.Visible = false;
                    controlsGroup.Visible = true;
                    // Control fields also get the module-specific panel, chosen from the current
                    // ddControls selection.
                    ToggleControlDisplay();
                    break;
                case pNums.FieldType.Label:
                    validationGroup.Visible = false;
                    labelSurfaceGroup.Visible = true;
                    labelSourceGroup.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Image:
                    lblMaxLength.Text = "Max Height";
                    break;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Resets the action controls and shows the action type list only for field types that can
    /// carry an action; all other types return with everything hidden. The passed type is written
    /// onto the field object first, so a type just chosen in the form decides the outcome. For a
    /// stored field, its actionType and action are reselected and ToggleAction rebuilds the source
    /// and value controls around them.
    /// </summary>
    private void SetActionProperties(int fieldType)
    {
        oSurfaceField field = new oSurfaceField();
        if (utils.verifySession("surfaceField"))
            field = (oSurfaceField)Session["surfaceField"];
        if (field.surfaceId == 0 && utils.verifySession("surfaceId"))
            field.surfaceId = int.Parse(Session["surfaceId"].ToString());
        field.surfaceFieldTypeId = fieldType;

        actionTypeGroup.Visible = false;
        ddActionTypes.ClearSelection();
        actionGroup.Visible = false;
        ddActions.ClearSelection();
        ddActions.Items.Clear();
        ClearActionControls();

        pNums.FieldType type = (pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId);
        switch (type)
        {
            case pNums.FieldType.Text:
            case pNums.FieldType.Integer:
            case pNums.FieldType.Decimal:
            case pNums.FieldType.DropDown:
            case pNums.FieldType.Date:
            case pNums.FieldType.CheckBox:
            case pNums.FieldType.RadioButtonList:
            case pNums.FieldType.Grid:
            case pNums.FieldType.FileUpload:
            case pNums.FieldType.Calculated:
            case pNums.FieldType.TextArea:
            case pNums.FieldType.Time:
            case pNums.FieldType.CheckBoxList:
            case pNums.FieldType.ListBox:
                break;
            default:
                return;
        }

        actionTypeGroup.Visible = true;
        // A new field has actionType 0, which matches the "select..." entry. BindActions("0") then
        // shows the action list only if some action row has actionType 0.
        if (ddActionTypes.Items.FindByValue(field.actionType.ToString()) != null)
        {
            ddActionTypes.SelectedValue = field.actionType.ToString();
            BindActions(field.actionType.ToString());
            string action = "";
            if (ddActions.Items.FindByValue(field.action.ToString()) != null)
            {
                ddActions.SelectedValue = field.action.ToString();
                // The "0" placeholder keeps action empty, so ToggleAction only resets the controls
                // and labels.
                if (ddActions.SelectedItem.Value != "0")
                    action = ddActions.SelectedItem.Text;
            }
            ToggleAction(field.surfaceId, field.actionType, action, field.actionSource, field.actionValue);
        }
    }

    /// <summary>
    /// Hides and empties every action sub-control. SaveFieldFormValues reads these controls only
    /// while their groups are visible, so leftover sources or values are not stored.
    /// </summary>
    private void ClearActionControls()
    {
        actionSourceGroup.Visible = false;
        ddActionSource.ClearSelection();
        ddActionSource.Items.Clear();
        actionSourceGroup2.Visible = false;
        ddActionSource2.ClearSelection();
        ddActionSource2.Items.Clear();
        actionValueGroup.Visible = false;
        txtActionValue.Text = "";
        fieldAggregationGroup.Visible = false;
        lstFieldAggregation.ClearSelection();
        lstFieldAggregation.Items.Clear();
        stylingTextColourGroup.Visible = false;
        txtStylingTextColourValue.Text = "";
        aggregationSurfaceGroup.Visible = false;
        ddAggregationSurface.ClearSelection();
        ddAggregationSurface.Items.Clear();
        lookupCalcSurfaceGroup.Visible = false;
        ddLookupCalcSurface.ClearSelection();
        ddLookupCalcSurface.Items.Clear();
        lookupCalcSurfaceFieldGroup.Visible = false;
        ddLookupCalcSurfaceField.ClearSelection();
        ddLookupCalcSurfaceField.Items.Clear();
    }

    /// <summary>
    /// Builds the controls for the chosen action, keyed by the action's display text, and reselects
    /// the stored actionSource and actionValue where the fresh lists contain them. Depending on the
    /// action, actionValue is free text, a field recId, a surface recId, a pipe-joined colour rule
    /// or a pipe-joined list of field ids. An unknown or empty action text only resets the controls
    /// and labels.
    /// </summary>
    private void ToggleAction(int surfaceId, int actionType, string action, int actionSource, string actionValue)
    {
        try
        {
            ClearActionControls();
            // The value label depends on the action type: Copy asks for button text, and every
            // other type asks for a value split by ";".
            if (actionType == pNums.ActionType.Copy.GetHashCode())
                lblActionValue.InnerText = "Copy Button Text";
            else
                lblActionValue.InnerHtml = "Value <span style=\"font-size: 0.8em; font-style: italic; color: gray\">use delimiter ;</span>";
            // Reset to the default caption each time, because Ranking below changes it to "Group
            // By".
            lblddActionSource2.Text = "Divide By";

            switch (action)
            {
                case "VAT":
                    BindActionSource(pNums.FieldType.Decimal.GetHashCode().ToString(), 0, false);
                    if (ddActionSource.Items.FindByValue(actionSource.ToString()) != null)
                        ddActionSource.SelectedValue = actionSource.ToString();
                    break;

                case "Age":
                    BindActionSource(pNums.FieldType.Date.GetHashCode().ToString() + "|" + pNums.FieldType.Text.GetHashCode().ToString(), 0, false);
                    if (ddActionSource.Items.FindByValue(actionSource.ToString()) != null)
                        ddActionSource.SelectedValue = actionSource.ToString();
                    break;

                case "Gender":
                    BindActionSource(pNums.FieldType.Text.GetHashCode().ToString(), 0, false);
                    if (ddActionSource.Items.FindByValue(actionSource.ToString()) != null)
                        ddActionSource.SelectedValue = actionSource.ToString();
                    break;

                // Copy sources must have the same type as the field being edited, so the selected
                // field type id is the filter. surfaceId 0 searches fields on every surface.
                case "Copy":
                    BindActionSource(ddFieldTypes.SelectedValue, 0, false);
                    if (ddActionSource.Items.FindByValue(actionSource.ToString()) != null)
                        ddActionSource.SelectedValue = actionSource.ToString();
                    txtActionValue.Text = actionValue;
                    actionValueGroup.Visible = true;
                    break;

                case "Visible":
                    // Visible takes its source from list-like or grid fields on this surface; the
                    // free-text box holds actionValue.
                    BindActionSource(pNums.FieldType.CheckBoxList.GetHashCode().ToString() + "|" + pNums.FieldType.RadioButtonList.GetHashCode().ToString() + "|" + pNums.FieldType.DropDown.GetHashCode().ToString() + "|" + pNums.FieldType.Grid.GetHashCode(), surfaceId, false);
                    if (ddActionSource.Items.FindByValue(actionSource.ToString()) != null)
                        ddActionSource.SelectedValue = actionSource.ToString();
                    txtActionValue.Text = actionValue;
                    actionValueGroup.Visible = true;
                    break;

                // Divide binds the same field list into both drop-downs. The second list picks the
                // divisor, and its recId is reselected from actionValue.
                case "Divide":
                    BindActionSource(pNums.FieldType.Text.GetHashCode().ToString() + "|" + pNums.FieldType.Integer.GetHashCode().ToString() + "|" + pNums.FieldType.Decimal.GetHashCode().ToString(), surfaceId, true);
                    if (ddActionSource.Items.FindByValue(actionSource.ToString()) != null)
                        ddActionSource.SelectedValue = actionSource.ToString();
                    actionSourceGroup2.Visible = true;
                    if (ddActionSource2.Items.FindByValue(actionValue) != null)
                        ddActionSource2.Items.FindByValue(actionValue).Selected = true;
                    break;

                // Lookup keeps only a surface recId in actionValue; no field list is shown beneath
                // it.
                case "Lookup":
                    BindActionSource(pNums.FieldType.Text.GetHashCode().ToString() + "|" + pNums.FieldType.Integer.GetHashCode().ToString() + "|" + pNums.FieldType.Decimal.GetHashCode().ToString() + "|" + pNums.FieldType.Calculated.GetHashCode().ToString(), surfaceId, false);
                    if (ddActionSource.Items.FindByValue(actionSource.ToString()) != null)
                        ddActionSource.SelectedValue = actionSource.ToString();
                    BindLookupCalcSurface();
                    lookupCalcSurfaceGroup.Visible = true;
                    if (ddLookupCalcSurface.Items.FindByValue(actionValue) != null)
                        ddLookupCalcSurface.Items.FindByValue(actionValue).Selected = true;
                    break;

                // Lookup Field stores a field recId. The field row is fetched to learn its
                // surface, and then both the surface and field lists are reselected from it.
                case "Lookup Field":
                    BindActionSource(pNums.FieldType.Text.GetHashCode().ToString() + "|" + pNums.FieldType.DropDown.GetHashCode().ToString() + "|" + pNums.FieldType.Integer.GetHashCode().ToString() + "|" + pNums.FieldType.Decimal.GetHashCode().ToString() + "|" + pNums.FieldType.Calculated.GetHashCode().ToString(), surfaceId, false);
                    if (ddActionSource.Items.FindByValue(actionSource.ToString()) != null)
                        ddActionSource.SelectedValue = actionSource.ToString();
                    BindLookupCalcSurface();
                    lookupCalcSurfaceGroup.Visible = true;
                    if (actionValue != "")
                    {
                        foreach (oSurfaceField lookupField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", actionValue, "", "pal_", false))
                        {
                            if (ddLookupCalcSurface.Items.FindByValue(lookupField.surfaceId.ToString()) != null)
                            {
                                ddLookupCalcSurface.Items.FindByValue(lookupField.surfaceId.ToString()).Selected = true;
                                BindLookupCalcSurfaceFields(lookupField.surfaceId.ToString());
                                lookupCalcSurfaceFieldGroup.Visible = true;
                                if (ddLookupCalcSurfaceField.Items.FindByValue(lookupField.recId.ToString()) != null)
                                    ddLookupCalcSurfaceField.Items.FindByValue(lookupField.recId.ToString()).Selected = true;
                            }
                        }
                    }
                    break;

                // The "Sum" action text is shared. Under any type other than Sum it goes to
                // SelectFieldAggregation, which acts only for the Aggregation type.
                case "Sum":
                    if (actionType != pNums.ActionType.Sum.GetHashCode())
                    {
                        SelectFieldAggregation(actionType, actionValue);
                        break;
                    }
                    // Under the Sum type the source comes from another surface whose recId is in
                    // actionValue. For example, "12" selects surface 12 and binds that surface's
                    // Integer and Decimal fields.
                    actionSourceGroup.Visible = false;
                    actionSourceGroup2.Visible = false;
                    BindAggregationSurface();
                    aggregationSurfaceGroup.Visible = true;
                    if (ddAggregationSurface.Items.FindByValue(actionValue) != null)
                    {
                        ddAggregationSurface.Items.FindByValue(actionValue).Selected = true;
                        // FindByValue succeeded, so actionValue equals one of the bound recIds or
                        // the "0" placeholder, and int.Parse accepts it.
                        BindActionSource(pNums.FieldType.Integer.GetHashCode().ToString() + "|" + pNums.FieldType.Decimal.GetHashCode().ToString(), int.Parse(actionValue), false);
                        if (ddActionSource.Items.FindByValue(actionSource.ToString()) != null)
                            ddActionSource.Items.FindByValue(actionSource.ToString()).Selected = true;
                    }
                    break;

                case "Text Colour":
                    stylingTextColourGroup.Visible = true;
                    ddStylingTextColourRule.ClearSelection();
                    txtStylingTextColourValue.Text = "";
                    ddStylingTextColourColour.ClearSelection();
                    // actionValue is stored as rule|value|colour by SaveFieldFormValues. For
                    // example, "<|10|red" selects Less Than, fills in 10 and selects red if
                    // listed. Only the "<" rule is recognised; any other first part leaves the
                    // rule unselected.
                    if (actionValue != string.Empty)
                    {
                        string[] parts = actionValue.Split('|');
                        for (int i = 0; i < parts.Length; i++)
                        {
                            string part = parts[i];
                            if (i == 0)
                            {
                                if (part == "<" && ddStylingTextColourRule.Items.FindByValue("Less Than") != null)
                                    ddStylingTextColourRule.Items.FindByValue("Less Than").Selected = true;
                            }
                            else if (i == 1)
                            {
                                txtStylingTextColourValue.Text = part;
                            }
                            else if (i == 2 && ddStylingTextColourColour.Items.FindByValue(part) != null)
                            {
                                ddStylingTextColourColour.Items.FindByValue(part).Selected = true;
                            }
                        }
                    }
                    break;

                // These aggregate actions share one multi-select of fields, shown only under the
                // Aggregation action type.
                case "Average":
                case "Difference":
                case "Distinction Count":
                case "Failed Count":
                case "Passed Count":
                    SelectFieldAggregation(actionType, actionValue);
                    break;

                // Ranking uses two lists: the first picks the calculated or numeric field to rank,
                // and the second the field to group by, reselected from actionValue. With
                // surfaceId 0, every active field on any surface is offered.
                case "Ranking":
                    BindActionSource(pNums.FieldType.Calculated.GetHashCode().ToString() + "|" + pNums.FieldType.Integer.GetHashCode().ToString() + "|" + pNums.FieldType.Decimal.GetHashCode().ToString(), surfaceId, false);
                    if (ddActionSource.Items.FindByValue(actionSource.ToString()) != null)
                        ddActionSource.SelectedValue = actionSource.ToString();

                    DataTable groupFields = new DataTable();
                    if (surfaceId == 0)
                        groupFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive", "1", "recId", "pal_", false);
                    else
                        groupFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceId", "1," + surfaceId.ToString(), "recId", "pal_", false);
                    ddActionSource2.DataSource = groupFields;
                    ddActionSource2.DataTextField = "surfaceFieldName";
                    ddActionSource2.DataValueField = "recId";
                    ddActionSource2.DataBind();
                    if (ddActionSource2.Items.FindByValue(actionValue) != null)
                        ddActionSource2.Items.FindByValue(actionValue).Selected = true;
                    lblddActionSource2.Text = "Group By";
                    actionSourceGroup2.Visible = true;
                    break;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows the aggregation multi-select and ticks each id found in the pipe-separated
    /// actionValue, acting only for the Aggregation type. The trailing "|" written by
    /// SaveFieldFormValues yields an empty last part, which matches no item.
    /// </summary>
    private void SelectFieldAggregation(int actionType, string actionValue)
    {
        if (actionType != pNums.ActionType.Aggregation.GetHashCode())
            return;

        fieldAggregationGroup.Visible = true;
        BindFieldAggregationList();
        foreach (string value in actionValue.Split('|'))
        {
            if (lstFieldAggregation.Items.FindByValue(value) != null)
                lstFieldAggregation.Items.FindByValue(value).Selected = true;
        }
    }

    /// <summary>
    /// Binds the session surface's fields whose type is in a fixed list of type ids in the criteria
    /// string, ordered by name. Without a session surface the list stays as it was.
    /// </summary>
    private void BindFieldAggregationList()
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                oSurface surface = (oSurface)Session["surface"];
                DataTable fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", surface.recId.ToString() + ",~()4|5|14", "surfaceFieldName", "pal_", false);
                lstFieldAggregation.DataSource = fields;
                lstFieldAggregation.DataTextField = "surfaceFieldName";
                lstFieldAggregation.DataValueField = "recId";
                lstFieldAggregation.DataBind();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies every stored property into the form and rebinds dependent lists so stored ids can be
    /// reselected. Several properties change meaning with the type: isControlled drives the Group
    /// collapse box, the Grid summary box and the confidential flag. relationalSurface,
    /// relationalFields and relationalValues serve the grid, lookup, label and custom source
    /// settings. Most selections are made only after FindByValue confirms the value is listed.
    /// </summary>
    private void PopulateFieldFormValues(ref oSurfaceField _SurfaceField)
    {
        try
        {
            chkActiveField.Checked = _SurfaceField.isActive;
            chkGridActive.Checked = _SurfaceField.isGrid;
            chkIsGrouped.Checked = _SurfaceField.isGrouped;
            chkFilter.Checked = _SurfaceField.isFilter;
            chkRequired.Checked = _SurfaceField.required;
            chkIsAutoPostback.Checked = _SurfaceField.isAutoPostback;
            chkDefaultCurrent.Checked = _SurfaceField.defaultToCurrent;
            dtDefaultDate.Text = _SurfaceField.defaultValue;
            chkHiddenField.Checked = _SurfaceField.isHidden;
            chkHiddenWizzard.Checked = _SurfaceField.isHiddenFromWizzard;
            chkHiddenView.Checked = _SurfaceField.isHiddenFromView;
            chkHiddenForm.Checked = _SurfaceField.isHiddenFromForm;
            chkReadOnlyField.Checked = _SurfaceField.isReadOnly;
            chkUnique.Checked = _SurfaceField.isUnique;
            chkComparable.Checked = _SurfaceField.isComparable;
            chkAlternateView.Checked = _SurfaceField.alternateView;
            chkLabelHidden.Checked = _SurfaceField.isLabelHidden;
            // Reset first, because isControlled means "collapsed by default" only for Group
            // fields.
            chkGroupDefaultCollapsed.Checked = false;
            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Group.GetHashCode())
                chkGroupDefaultCollapsed.Checked = _SurfaceField.isControlled;
            chkNewLine.Checked = _SurfaceField.isOnNewLine;
            chkBottomBorder.Checked = _SurfaceField.hasBottomBorder;
            chkFullBorder.Checked = _SurfaceField.hasFullBorder;
            txtLength.Value = _SurfaceField.length.ToString();
            txtDisplay.Value = _SurfaceField.surfaceFieldDisplay;
            txtPlaceholder.Value = _SurfaceField.placeholder;
            txtRowLimit.Value = _SurfaceField.relationalValues;

            // The type is selected before BindParentFields, which reads ddFieldTypes to decide
            // which parent types to list.
            if (ddFieldTypes.Items.FindByValue(_SurfaceField.surfaceFieldTypeId.ToString()) != null)
                ddFieldTypes.SelectedValue = _SurfaceField.surfaceFieldTypeId.ToString();

            BindParentFields();
            if (ddParentFields.Items.FindByValue(_SurfaceField.parentId.ToString()) != null)
                ddParentFields.Items.FindByValue(_SurfaceField.parentId.ToString()).Selected = true;

            // Values come from the 0 to 99 lists built by BindSequence. A stored 0 leaves the
            // current selection untouched.
            if (_SurfaceField.sequence > 0)
                ddSequence.SelectedValue = _SurfaceField.sequence.ToString();
            if (_SurfaceField.gridSequence > 0)
                ddGridSequence.SelectedValue = _SurfaceField.gridSequence.ToString();

            if (_SurfaceField.accessLevel > 0 && ddAccessLevel.Items.FindByValue(_SurfaceField.accessLevel.ToString()) != null)
                ddAccessLevel.SelectedValue = _SurfaceField.accessLevel.ToString();

            if (ddLookupCategory.Items.FindByValue(_SurfaceField.lookupCategory.ToString()) != null)
                ddLookupCategory.SelectedValue = _SurfaceField.lookupCategory.ToString();

            // For a picklist linked to a surface, relationalFields holds the linked field's recId.
            // That field row is read to find and select its surface, and then the surface's Text
            // fields are bound and the field is selected.
            ddModuleLookup.ClearSelection();
            moduleSurfaceGroup.Visible = false;
            if (_SurfaceField.relationalObject.Length > 0 && ddModuleLookup.Items.FindByValue(_SurfaceField.relationalObject) != null)
            {
                ddModuleLookup.SelectedValue = _SurfaceField.relationalObject;
                if (ddModuleLookup.SelectedItem.Text == "Surface")
                {
                    moduleSurfaceGroup.Visible = true;
                    ddModuleSurface.ClearSelection();
                    ddModuleSurface.Items.Clear();
                    BindModuleSurface();
                    if (_SurfaceField.relationalFields != string.Empty)
                    {
                        int linkedFieldId = 0;
                        // TryParse skips a non-numeric relationalFields, such as a comma-joined
                        // column list stored for a custom source.
                        if (int.TryParse(_SurfaceField.relationalFields, out linkedFieldId))
                        {
                            foreach (oSurfaceField linkedField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", linkedFieldId.ToString(), "", "pal_", false))
                            {
                                if (ddModuleSurface.Items.FindByValue(linkedField.surfaceId.ToString()) == null)
                                    break;
                                ddModuleSurface.Items.FindByValue(linkedField.surfaceId.ToString()).Selected = true;
                                ddModuleSurfaceField.ClearSelection();
                                ddModuleSurfaceField.Items.Clear();
                                BindModuleSurfaceFields(linkedField.surfaceId);
                                if (ddModuleSurfaceField.Items.FindByValue(linkedField.recId.ToString()) != null)
                                    ddModuleSurfaceField.Items.FindByValue(linkedField.recId.ToString()).Selected = true;
                                break;
                            }
                        }
                    }
                }
            }

            // For Label fields, relationalSurface holds a surface recId or one of "user", "date"
            // or "static". With "static", the label text comes from relationalValues.
            if (_SurfaceField.relationalSurface.Length > 0 && ddLabelSurface.Items.FindByValue(_SurfaceField.relationalSurface) != null)
            {
                ddLabelSurface.SelectedValue = _SurfaceField.relationalSurface;
                if (ddLabelSurface.SelectedValue != "user" && ddLabelSurface.SelectedValue != "date" && ddLabelSurface.SelectedValue != "static")
                {
                    BindLabelSourceFields(ddLabelSurface.SelectedValue);
                    labelSourceGroup.Visible = true;
                    labelStaticGroup.Visible = false;
                }
                if (ddLabelSurface.SelectedValue == "static")
                {
                    labelSourceGroup.Visible = false;
                    labelStaticGroup.Visible = true;
                    txtStaticLabel.Text = _SurfaceField.relationalValues;
                }
            }
            if (_SurfaceField.relationalSurface.Length > 0 && ddLabelSurface.Items.FindByValue(_SurfaceField.relationalSurface) != null
                && _SurfaceField.relationalFields.Length > 0 && ddLabelSource.Items.FindByValue(_SurfaceField.relationalFields) != null)
            {
                ddLabelSource.SelectedValue = _SurfaceField.relationalFields;
            }

            // Defaults of 6 and 4 apply whenever the stored size is 0 or missing from the list.
            ddFieldSize.SelectedValue = "6";
            if (_SurfaceField.surfaceFieldSize > 0 && ddFieldSize.Items.FindByValue(_SurfaceField.surfaceFieldSize.ToString()) != null)
                ddFieldSize.SelectedValue = _SurfaceField.surfaceFieldSize.ToString();

            ddLabelSize.SelectedValue = "4";
            if (_SurfaceField.labelSize > 0 && ddLabelSize.Items.FindByValue(_SurfaceField.labelSize.ToString()) != null)
                ddLabelSize.SelectedValue = _SurfaceField.labelSize.ToString();

            // For Grid and SurfaceLookup, relationalSurface is a surface name. On a match, that
            // surface's fields are bound before relationalFields is reselected just below.
            if (ddSurfaceApps.Items.FindByValue(_SurfaceField.relationalSurface) != null)
            {
                ddSurfaceApps.SelectedValue = _SurfaceField.relationalSurface;
                BindSurfaceAppFields(_SurfaceField.relationalSurface);
            }
            else
            {
                ddSurfaceApps.SelectedValue = "0";
            }

            if (ddSurfaceAppFields.Items.FindByValue(_SurfaceField.relationalFields) != null)
                ddSurfaceAppFields.SelectedValue = _SurfaceField.relationalFields;
            else
                ddSurfaceAppFields.SelectedValue = "0";

            // contentId is shared: it holds a content recId for Content fields and a composite
            // canvasId for Composite fields.
            if (_SurfaceField.contentId != 0)
            {
                if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Content.GetHashCode())
                    ddContent.SelectedValue = _SurfaceField.contentId.ToString();
                if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Composite.GetHashCode())
                    ddComposite.SelectedValue = _SurfaceField.contentId.ToString();
            }

            chkIsControlled.Checked = _SurfaceField.isControlled;
            if (chkIsControlled.Checked)
                controlledValue.Visible = true;
            else
                controlledValue.Visible = false;
            txtControlledValue.Value = _SurfaceField.controlledValue;
            txtControlText.Value = _SurfaceField.controlText;

            // All action groups start hidden here. EditField and NewField call ToggleFieldTypes
            // next, and that reopens whatever the stored action needs.
            actionTypeGroup.Visible = false;
            actionGroup.Visible = false;
            actionSourceGroup.Visible = false;
            actionValueGroup.Visible = false;
            actionSourceGroup2.Visible = false;
            lookupCalcSurfaceGroup.Visible = false;
            lookupCalcSurfaceFieldGroup.Visible = false;
            stylingTextColourGroup.Visible = false;
            mapFieldsGroup.Visible = false;

            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Location.GetHashCode() || _SurfaceField.surfaceFieldTypeId == pNums.FieldType.Map.GetHashCode())
                mapFieldsGroup.Visible = true;

            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Control.GetHashCode())
            {
                controlsGroup.Visible = true;
                if (ddControls.Items.FindByValue(_SurfaceField.controlledValue) != null)
                {
                    ddControls.SelectedValue = _SurfaceField.controlledValue;
                    ToggleControlDisplay();
                    // For ConfidentialNotes, isControlled means "confidential", so it moves to
                    // chkIsConfidential and the generic controlled option is unticked and hidden.
                    if (_SurfaceField.controlledValue == pNums.Module.ConfidentialNotes.GetHashCode().ToString())
                    {
                        chkIsConfidential.Checked = _SurfaceField.isControlled;
                        chkIsControlled.Checked = false;
                        isControlled.Visible = false;
                    }
                }
                else
                {
                    ddControls.SelectedValue = "0";
                }

                // Signature settings come from the first config row linked by fieldId. With no
                // row, the inputs keep whatever values they already had.
                if (int.Parse(ddControls.SelectedValue) == pNums.Module.Signature.GetHashCode())
                {
                    foreach (oSurfaceSignatureConfig signatureConfig in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceSignatureConfig), "fieldId", _SurfaceField.recId.ToString(), "", "pal_", false))
                    {
                        txtSigLabelText.Value = signatureConfig.labelText;
                        txtSigDisclaimerText.Value = signatureConfig.disclaimer;
                        chkSigIncludePhoto.Checked = signatureConfig.includePhoto;
                        chkSigAllowPhotoEdit.Checked = signatureConfig.allowPhotoEdit;
                        chkSigAllowSignatureEdit.Checked = signatureConfig.allowSignatureEdit;
                        break;
                    }
                }

                // The drawing preview points at the stored placeholder path under ~/upload/. With
                // no config row, the image URL is left as it was.
                if (int.Parse(ddControls.SelectedValue) == pNums.Module.Drawing.GetHashCode())
                {
                    foreach (oSurfaceDrawingConfig drawingConfig in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceDrawingConfig), "fieldId", _SurfaceField.recId.ToString(), "", "pal_", false))
                    {
                        imgDrawing.ImageUrl = "~/upload/" + drawingConfig.placeholder;
                        break;
                    }
                }
            }

            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Date.GetHashCode())
            {
                dateTypeGroup.Visible = true;
                if (ddSurfaceDateType.Items.FindByValue(_SurfaceField.surfaceDateTypeId.ToString()) != null)
                    ddSurfaceDateType.SelectedValue = _SurfaceField.surfaceDateTypeId.ToString();
                else
                    ddSurfaceDateType.SelectedIndex = 0;
            }

            // Validation types apply only to Text fields; every other type is reset to "0", the
            // none entry.
            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Text.GetHashCode())
            {
                if (ddlValidationType.Items.FindByValue(_SurfaceField.validationType.ToString()) != null)
                    ddlValidationType.SelectedValue = _SurfaceField.validationType.ToString();
            }
            else
            {
                ddlValidationType.SelectedValue = "0";
            }

            chkBulkUpdate.Checked = _SurfaceField.enableBulkUpdate;
            chkCurrency.Checked = _SurfaceField.isCurrency;
            chkVerticalHeader.Checked = _SurfaceField.isVerticalHeader;
            chkSummaryGrid.Checked = false;
            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Grid.GetHashCode())
                chkSummaryGrid.Checked = _SurfaceField.isControlled;
            chkIsCloneable.Checked = _SurfaceField.isCloneable;

            // ToggleCustomSource runs in both states, so the standard lookup groups are shown
            // again when the option is off. When it is on, the table's columns are bound before
            // the stored selections are restored.
            chkUseCustomSource.Checked = _SurfaceField.isCustomSource;
            ToggleCustomSource();
            if (_SurfaceField.isCustomSource)
            {
                ddCustomSource.SelectedValue = _SurfaceField.relationalObject;
                BindCustomSourceFields();
                // relationalFields is the comma-joined column list that SaveFieldFormValues
                // builds, so "name,code" ticks both of those columns.
                string[] displayFields = _SurfaceField.relationalFields.Split(',');
                foreach (string displayField in displayFields)
                {
                    foreach (ListItem item in lstRelationalFieldDisplay.Items)
                    {
                        if (item.Value == displayField)
                        {
                            item.Selected = true;
                            break;
                        }
                    }
                }
                if (ddRelationalFieldValue.Items.FindByValue(_SurfaceField.relationalValues) != null)
                    ddRelationalFieldValue.SelectedValue = _SurfaceField.relationalValues;
                txtRelationalOrderBy.Text = _SurfaceField.relationalOrderBy;
                txtRelationalWhere.Text = _SurfaceField.relationalWhere;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists the columns of the table chosen in ddCustomSource into the display multi-select and
    /// the value drop-down. An empty selection binds an empty list, leaving only the "select"
    /// placeholder. The SQL command opened for GetTableFields is always closed in finally, even
    /// when the lookup throws.
    /// </summary>
    private void BindCustomSourceFields()
    {
        SqlCommand command = new SqlCommand();
        try
        {
            ArrayList tableFields = new ArrayList();
            if (ddCustomSource.SelectedValue != "")
            {
                command = framework_library.dataTier.CommandMethods.BeginSQLCommand();
                tableFields = constructor.GetTableFields(ddCustomSource.SelectedValue, ref command, false);
                lstRelationalFieldDisplay.DataTextField = "fieldName";
                lstRelationalFieldDisplay.DataValueField = "fieldName";
                ddRelationalFieldValue.DataTextField = "fieldName";
                ddRelationalFieldValue.DataValueField = "fieldName";
            }
            lstRelationalFieldDisplay.DataSource = tableFields;
            lstRelationalFieldDisplay.DataBind();
            ddRelationalFieldValue.DataSource = tableFields;
            ddRelationalFieldValue.DataBind();
            ddRelationalFieldValue.Items.Insert(0, new ListItem("select", ""));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
        finally
        {
            framework_library.dataTier.CommandMethods.CompleteSQLCommand(ref command);
        }
    }

    /// <summary>
    /// Locks the controls that define a field's identity and data shape once its surface is
    /// published: existing fields become read-only there, and new fields stay editable. With a
    /// debugger attached, nothing is locked. A missing session surface counts as unpublished.
    /// </summary>
    private void ToggleFieldStatePublished(bool isNew)
    {
        oSurface surface = new oSurface();
        bool isEditable = true;
        if (utils.verifySession("surface"))
            surface = (oSurface)Session["surface"];
        if (surface.isPublished && !Debugger.IsAttached)
            isEditable = isNew;

        txtDisplay.Disabled = !isEditable;
        ddFieldTypes.Enabled = isEditable;
        ddParentFields.Enabled = isEditable;
        ddControls.Enabled = isEditable;
        ddSurfaceDateType.Enabled = isEditable;
        ddLabelSurface.Enabled = isEditable;
        ddLabelSource.Enabled = isEditable;
        txtStaticLabel.Enabled = isEditable;
        ddLookupCategory.Enabled = isEditable;
        btnManagePicklists.Enabled = isEditable;
        ddModuleLookup.Enabled = isEditable;
        ddModuleSurface.Enabled = isEditable;
        ddModuleSurfaceField.Enabled = isEditable;
        chkUseCustomSource.Enabled = isEditable;
        ddCustomSource.Enabled = isEditable;
        lstRelationalFieldDisplay.Enabled = isEditable;
        ddRelationalFieldValue.Enabled = isEditable;
        txtRelationalWhere.Enabled = isEditable;
        txtRelationalOrderBy.Enabled = isEditable;
        ddComposite.Enabled = isEditable;
        chkIsControlled.Enabled = isEditable;
        txtControlledValue.Disabled = !isEditable;
        txtLength.Disabled = !isEditable;
        chkActiveField.Enabled = isEditable;
        chkComparable.Enabled = isEditable;
        chkCurrency.Enabled = isEditable;
        chkSummaryGrid.Enabled = isEditable;
    }

    /// <summary>
    /// Saves each uploaded image-map file under ~/upload/image/ with its own file name and stores
    /// that name in placeholder. With several files, the last file's name is the one kept.
    /// </summary>
    private void UploadImageMapControlImage(ref oSurfaceField _field)
    {
        try
        {
            if (radImageMapUpload.UploadedFiles.Count > 0)
            {
                foreach (UploadedFile file in radImageMapUpload.UploadedFiles)
                {
                    _field.placeholder = System.IO.Path.GetFileName(file.FileName);
                    string fileName = _field.placeholder;
                    string path = Server.MapPath("~/upload/image/");
                    utils.validateFolder(path);
                    file.SaveAs(path + fileName);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Promotions:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies the form into the field object with rules that depend on the type. It builds
    /// surfaceFieldName, clears or fills the relational properties, and gives isControlled,
    /// controlledValue and actionValue type-dependent meanings. Values in hidden groups are ignored
    /// or reset, so the visibility set by ToggleFieldTypes and ToggleAction decides what is stored.
    /// For Grid fields it may create a link field on the grid surface as a side effect.
    /// </summary>
    private void SaveFieldFormValues(ref oSurfaceField _SurfaceField)
    {
        try
        {
            _SurfaceField.isActive = chkActiveField.Checked;
            _SurfaceField.isFilter = chkFilter.Checked;
            _SurfaceField.isGrid = chkGridActive.Checked;
            _SurfaceField.isGrouped = chkIsGrouped.Checked;
            _SurfaceField.required = chkRequired.Checked;
            _SurfaceField.isAutoPostback = chkIsAutoPostback.Checked;
            _SurfaceField.isHidden = chkHiddenField.Checked;
            _SurfaceField.isHiddenFromWizzard = chkHiddenWizzard.Checked;
            _SurfaceField.isHiddenFromView = chkHiddenView.Checked;
            _SurfaceField.isHiddenFromForm = chkHiddenForm.Checked;
            _SurfaceField.isReadOnly = chkReadOnlyField.Checked;
            _SurfaceField.isUnique = chkUnique.Checked;
            _SurfaceField.isComparable = chkComparable.Checked;
            _SurfaceField.alternateView = chkAlternateView.Checked;
            _SurfaceField.isLabelHidden = chkLabelHidden.Checked;
            _SurfaceField.isOnNewLine = chkNewLine.Checked;
            _SurfaceField.hasBottomBorder = chkBottomBorder.Checked;
            _SurfaceField.hasFullBorder = chkFullBorder.Checked;

            // TryParse leaves 0 for blank or non-numeric input, so an empty length box saves
            // length 0.
            int length = 0;
            int.TryParse(txtLength.Value, out length);
            _SurfaceField.length = length;

            int accessLevel = 0;
            int.TryParse(ddAccessLevel.SelectedValue, out accessLevel);
            _SurfaceField.accessLevel = accessLevel;

            int parentId = 0;
            int.TryParse(ddParentFields.SelectedValue, out parentId);
            _SurfaceField.parentId = parentId;

            // Sequences are read from the item text, which equals the value in the 0 to 99 lists.
            int sequence = 0;
            int.TryParse(ddSequence.SelectedItem.Text, out sequence);
            _SurfaceField.sequence = sequence;

            int gridSequence = 0;
            int.TryParse(ddGridSequence.SelectedItem.Text, out gridSequence);
            _SurfaceField.gridSequence = gridSequence;

            _SurfaceField.surfaceFieldDisplay = txtDisplay.Value;
            _SurfaceField.placeholder = txtPlaceholder.Value;

            int fieldTypeId = 0;
            int.TryParse(ddFieldTypes.SelectedValue, out fieldTypeId);
            _SurfaceField.surfaceFieldTypeId = fieldTypeId;

            // Relational properties are cleared first when no custom source is used; the
            // type-specific branches below refill the ones they own.
            if (!chkUseCustomSource.Checked)
            {
                _SurfaceField.relationalObject = string.Empty;
                _SurfaceField.relationalFields = string.Empty;
                _SurfaceField.relationalValues = string.Empty;
                _SurfaceField.relationalOrderBy = string.Empty;
                _SurfaceField.relationalWhere = string.Empty;
            }

            // Tab names come from the display text alone, with spaces removed after
            // utils.stripCharacters.
            if (ddFieldTypes.SelectedValue == pNums.FieldType.Tab.GetHashCode().ToString())
            {
                _SurfaceField.surfaceFieldName = utils.stripCharacters(txtDisplay.Value).Replace(" ", "");
            }
            else if (ddFieldTypes.SelectedValue == pNums.FieldType.Group.GetHashCode().ToString() || ddFieldTypes.SelectedValue == pNums.FieldType.Wizard.GetHashCode().ToString())
            {
                // Group and Wizard names are the parent's text, "_" and the display text. For
                // example, parent "Tab One" and display "Details" give "TabOne_Details" when
                // stripCharacters leaves those letters alone.
                _SurfaceField.surfaceFieldName = utils.stripCharacters(ddParentFields.SelectedItem.Text).Replace(" ", "") + "_" + utils.stripCharacters(txtDisplay.Value).Replace(" ", "");
            }
            else
            {
                // Other fields get up to three parts joined by "_": the grandparent's display
                // text, the parent's list text and the display text. The grandparent part is left
                // out when the parent is a Wizard.
                string namePrefix = string.Empty;
                if (ddParentFields.SelectedValue != null)
                {
                    // None has value "0", which finds no parent row, so the prefix stays empty and
                    // the name starts with the "None" item's text.
                    int selectedParentId = int.Parse(ddParentFields.SelectedValue);
                    foreach (oSurfaceField parentField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", selectedParentId.ToString(), "", "pal_", false))
                    {
                        if (parentField.surfaceFieldTypeId != pNums.FieldType.Wizard.GetHashCode())
                        {
                            foreach (object grandParent in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", parentField.parentId.ToString(), "", "pal_", false))
                                namePrefix = utils.stripCharacters(((oSurfaceField)grandParent).surfaceFieldDisplay).Replace(" ", "") + "_";
                        }
                    }
                }

                // On a published surface an existing field keeps its stored name. New fields,
                // fields on unpublished surfaces, and any field while a debugger is attached get a
                // rebuilt name.
                bool canRename = true;
                if (_SurfaceField.recId > 0)
                {
                    if (utils.verifySession("surface") && ((oSurface)Session["surface"]).isPublished && !Debugger.IsAttached)
                        canRename = false;
                }
                if (canRename)
                    _SurfaceField.surfaceFieldName = namePrefix + utils.stripCharacters(ddParentFields.SelectedItem.Text).Replace(" ", "") + "_" + utils.stripCharacters(txtDisplay.Value).Replace(" ", "");
            }

            // The category placeholder has value "0", so a field without a picklist category
            // stores 0.
            _SurfaceField.lookupCategory = int.Parse(ddLookupCategory.SelectedValue);
            // Index 0 is the "select..." entry, so a picklist module is stored only when one is
            // chosen. The linked Surface field is stored only while its group is shown.
            if (ddModuleLookup.SelectedIndex > 0)
            {
                _SurfaceField.relationalObject = ddModuleLookup.SelectedValue;
                if (ddModuleLookup.SelectedItem.Text == "Surface" && moduleSurfaceGroup.Visible && ddModuleSurfaceField.SelectedItem != null)
                    _SurfaceField.relationalFields = ddModuleSurfaceField.SelectedItem.Value;
            }

            // relationalSurface becomes empty for every type except Grid and SurfaceLookup, and
            // Label overwrites it below.
            string relationalSurface = "";
            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Grid.GetHashCode() || _SurfaceField.surfaceFieldTypeId == pNums.FieldType.SurfaceLookup.GetHashCode())
            {
                relationalSurface = ddSurfaceApps.SelectedValue;
                if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Grid.GetHashCode())
                {
                    // Runs before the field itself is saved and throws if the grid surface or its
                    // Group field cannot be found. The catch then redirects, and SaveControlData
                    // stops on RedirectLocation.
                    SaveGridFieldSurfaceLink(relationalSurface);
                    _SurfaceField.defaultToCurrent = chkDefaultCurrent.Checked;
                    // For Grid fields, relationalValues holds the row limit text from txtRowLimit.
                    _SurfaceField.relationalValues = txtRowLimit.Value;
                }
            }
            _SurfaceField.relationalSurface = relationalSurface;
            _SurfaceField.surfaceFieldSize = Convert.ToInt32(ddFieldSize.SelectedValue);
            _SurfaceField.labelSize = Convert.ToInt32(ddLabelSize.SelectedValue);

            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.SurfaceLookup.GetHashCode())
                _SurfaceField.relationalFields = ddSurfaceAppFields.SelectedValue;

            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Label.GetHashCode())
            {
                _SurfaceField.relationalSurface = ddLabelSurface.SelectedValue;
                _SurfaceField.relationalFields = ddLabelSource.SelectedValue;
                _SurfaceField.relationalValues = txtStaticLabel.Text;
            }

            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Content.GetHashCode())
            {
                int contentId = 0;
                int.TryParse(ddContent.SelectedValue, out contentId);
                _SurfaceField.contentId = contentId;
            }

            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Date.GetHashCode())
            {
                _SurfaceField.defaultToCurrent = chkDefaultCurrent.Checked;
                if (ddSurfaceDateType.SelectedItem != null)
                    _SurfaceField.surfaceDateTypeId = int.Parse(ddSurfaceDateType.SelectedValue);
                _SurfaceField.defaultValue = dtDefaultDate.Text;
            }

            // isControlled and controlledValue are cleared and then given a type-specific meaning:
            // Integer's controlled option, Group's collapsed box, Grid's summary box, or true for
            // a Secure action type. Control fields overwrite controlledValue with the module id
            // below.
            _SurfaceField.isControlled = false;
            _SurfaceField.controlledValue = "";
            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Integer.GetHashCode())
            {
                _SurfaceField.isControlled = chkIsControlled.Checked;
                _SurfaceField.controlledValue = txtControlledValue.Value;
            }
            else if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Group.GetHashCode())
            {
                _SurfaceField.isControlled = chkGroupDefaultCollapsed.Checked;
            }
            else if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Grid.GetHashCode())
            {
                // When the summary box is hidden, isControlled stays false for a Grid field.
                if (divSummaryGrid.Visible)
                    _SurfaceField.isControlled = chkSummaryGrid.Checked;
            }
            else if (actionTypeGroup.Visible && ddActionTypes.SelectedValue == pNums.ActionType.Secure.GetHashCode().ToString())
            {
                _SurfaceField.isControlled = true;
            }

            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Control.GetHashCode())
            {
                int moduleId = 0;
                int.TryParse(ddControls.SelectedValue, out moduleId);
                _SurfaceField.controlledValue = moduleId.ToString();
                // ImageMap uploads overwrite placeholder with the uploaded file name, and
                // ConfidentialNotes reuses isControlled as its confidential flag.
                if (moduleId == pNums.Module.ImageMap.GetHashCode())
                    UploadImageMapControlImage(ref _SurfaceField);
                else if (moduleId == pNums.Module.ConfidentialNotes.GetHashCode())
                    _SurfaceField.isControlled = chkIsConfidential.Checked;
            }

            _SurfaceField.controlText = txtControlText.Value;

            if (_SurfaceField.surfaceFieldTypeId == pNums.FieldType.Composite.GetHashCode())
            {
                int compositeId = 0;
                int.TryParse(ddComposite.SelectedValue, out compositeId);
                _SurfaceField.contentId = compositeId;
            }

            // Action settings are kept only while their group is visible and otherwise reset to 0,
            // so switching a field to a type without actions clears its stored action.
            if (actionSourceGroup.Visible && ddActionSource.SelectedValue != null && ddActionSource.SelectedValue != "")
                _SurfaceField.actionSource = Convert.ToInt32(ddActionSource.SelectedValue);
            else
                _SurfaceField.actionSource = 0;

            if (actionGroup.Visible && ddActions.SelectedValue != null && ddActions.SelectedValue != "")
                _SurfaceField.action = Convert.ToInt32(ddActions.SelectedValue);
            else
                _SurfaceField.action = 0;

            if (actionTypeGroup.Visible && ddActionTypes.SelectedValue != null && ddActionTypes.SelectedValue != "")
            {
                _SurfaceField.actionType = Convert.ToInt32(ddActionTypes.SelectedValue);
                // actionValue starts empty and is then filled by action type and visible group.
                // The second if-chain below runs after the first and can overwrite its result.
                _SurfaceField.actionValue = "";

                if (actionValueGroup.Visible && (_SurfaceField.actionType == pNums.ActionType.Condition.GetHashCode() || _SurfaceField.actionType == pNums.ActionType.Copy.GetHashCode()))
                {
                    _SurfaceField.actionValue = txtActionValue.Text;
                }
                else if (lookupCalcSurfaceGroup.Visible && ddLookupCalcSurface.SelectedItem != null && _SurfaceField.actionType == pNums.ActionType.Calculation.GetHashCode())
                {
                    // For a Calculation lookup, the field id wins when the field list is visible,
                    // and otherwise the surface id is used. For example, surface 7 with field 42
                    // selected stores "42".
                    if (lookupCalcSurfaceFieldGroup.Visible && ddLookupCalcSurfaceField.SelectedItem != null)
                        _SurfaceField.actionValue = ddLookupCalcSurfaceField.SelectedItem.Value;
                    else
                        _SurfaceField.actionValue = ddLookupCalcSurface.SelectedItem.Value;
                }
                else if (actionSourceGroup2.Visible && ddActionSource2.SelectedItem != null && _SurfaceField.actionType == pNums.ActionType.Calculation.GetHashCode())
                {
                    _SurfaceField.actionValue = ddActionSource2.SelectedItem.Value;
                }

                if (_SurfaceField.actionType == pNums.ActionType.Sum.GetHashCode() && ddAggregationSurface.SelectedItem != null)
                {
                    _SurfaceField.actionValue = ddAggregationSurface.SelectedItem.Value;
                }
                else if (_SurfaceField.actionType == pNums.ActionType.TextColour.GetHashCode() && stylingTextColourGroup.Visible)
                {
                    // Encodes rule|value|colour, which ToggleAction reads back. Less Than, 10 and
                    // red give "<|10|red", and no rule gives "|10|red".
                    string rule = "";
                    if (ddStylingTextColourRule.SelectedItem != null && ddStylingTextColourRule.SelectedItem.Value == "Less Than")
                        rule = "<";
                    string value = txtStylingTextColourValue.Text;
                    string colour = "";
                    if (ddStylingTextColourColour.SelectedItem != null)
                        colour = ddStylingTextColourColour.SelectedItem.Value;
                    _SurfaceField.actionValue = rule + "|" + value + "|" + colour;
                }
                else if (_SurfaceField.actionType == pNums.ActionType.Aggregation.GetHashCode() && lstFieldAggregation.SelectedItem != null)
                {
                    // Joins the selected field ids with a trailing pipe, so ids 3 and 8 give
                    // "3|8|".
                    string aggregationFields = "";
                    foreach (ListItem item in Extensions.GetSelectedItems(lstFieldAggregation.Items))
                    {
                        if (item.Selected)
                            aggregationFields = aggregationFields + item.Value + "|";
                    }
                    _SurfaceField.actionValue = aggregationFields;
                }
            }
            else
            {
                _SurfaceField.actionType = 0;
                _SurfaceField.actionValue = "";
            }

            // ddlValidationType always has its "none" entry with value "0", so a field without
            // validation stores 0.
            _SurfaceField.validationType = Convert.ToInt32(ddlValidationType.SelectedValue);

            _SurfaceField.enableBulkUpdate = false;
            if (divBulkUpdate.Visible)
                _SurfaceField.enableBulkUpdate = chkBulkUpdate.Checked;

            _SurfaceField.isCurrency = false;
            if (divCurrency.Visible)
                _SurfaceField.isCurrency = chkCurrency.Checked;

            _SurfaceField.isVerticalHeader = chkVerticalHeader.Checked;

            // Flags tied to optional groups are forced false while the group is hidden, so a box
            // left ticked from another type is not stored.
            _SurfaceField.isCloneable = false;
            if (divIsCloneable.Visible)
                _SurfaceField.isCloneable = chkIsCloneable.Checked;

            // Custom source settings are written last, so they override any module lookup values
            // set above in relationalObject and relationalFields.
            _SurfaceField.isCustomSource = chkUseCustomSource.Checked;
            if (_SurfaceField.isCustomSource)
            {
                _SurfaceField.relationalObject = ddCustomSource.SelectedValue;
                IEnumerable<ListItem> selectedFields = Extensions.GetSelectedItems(lstRelationalFieldDisplay.Items);
                // Display columns are stored comma-joined, such as "name,code", which matches the
                // split in PopulateFieldFormValues.
                _SurfaceField.relationalFields = string.Join(",", selectedFields.Select(x => x.Value).ToArray());
                _SurfaceField.relationalValues = ddRelationalFieldValue.SelectedValue;
                _SurfaceField.relationalOrderBy = txtRelationalOrderBy.Text;
                _SurfaceField.relationalWhere = txtRelationalWhere.Text;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Ensures the surface shown in a grid has a hidden, read-only Integer field named
    /// ParentSurfaceItemId. It goes under the grid surface's first active Group field by sequence,
    /// with relationalSurface set to the parent surface's name. Nothing is created when a field
    /// with that display text already exists there. It throws when the grid surface name matches no
    /// surface, when that surface has no active Group field, or when no parent surface is in
    /// Session.
    /// </summary>
    private void SaveGridFieldSurfaceLink(string gridSurfaceName)
    {
        ArrayList gridSurfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", gridSurfaceName, "", "pal_", false);
        if (gridSurfaces == null || gridSurfaces.Count <= 0)
            throw new Exception("Grid field linked surface could not be determined.");

        oSurface gridSurface = (oSurface)gridSurfaces[0];
        ArrayList linkFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldDisplay", gridSurface.recId + ",ParentSurfaceItemId", "", "pal_", false);
        if (linkFields != null && linkFields.Count > 0)
            return;

        if (utils.verifySession("surface"))
        {
            oSurface parentSurface = (oSurface)Session["surface"];
            ArrayList groups = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId", gridSurface.recId + ",1," + pNums.FieldType.Group.GetHashCode(), "sequence", "pal_", false);
            if (groups == null || groups.Count <= 0)
                throw new Exception("Group surface field for grid surface could not be determined.");

            // The first active Group by sequence becomes the parent, and the link field is placed
            // on that Group's surface.
            oSurfaceField groupField = (oSurfaceField)groups[0];
            oSurfaceField linkField = new oSurfaceField();
            linkField.defaultToCurrent = false;
            linkField.isActive = true;
            linkField.isAutoPostback = false;
            linkField.isControlled = false;
            linkField.isFilter = false;
            linkField.isGrid = false;
            linkField.isHidden = true;
            linkField.isReadOnly = true;
            linkField.length = 0;
            linkField.lookupCategory = 0;
            linkField.parentId = groupField.recId;
            linkField.relationalSurface = parentSurface.name;
            linkField.sequence = 0;
            linkField.surfaceFieldDisplay = "ParentSurfaceItemId";
            linkField.surfaceFieldName = "ParentSurfaceItemId";
            linkField.surfaceFieldTypeId = pNums.FieldType.Integer.GetHashCode();
            linkField.surfaceId = groupField.surfaceId;
            linkField.recId = xData.SaveTyped("recId", typeof(oSurfaceField), linkField, "pal_", false);
            return;
        }

        throw new Exception("Grid field parent surface could not be determined.");
    }

    /// <summary>
    /// List values are composite canvasId values, which is what contentId stores for Composite
    /// fields; "0" means no composite.
    /// </summary>
    private void BindComposite()
    {
        try
        {
            ArrayList composites = xData.GetTypedByCriteriaSpecific("recId", typeof(oComposite), "", "", "composite", "pal_", false);
            ddComposite.DataSource = composites;
            ddComposite.DataTextField = "composite";
            ddComposite.DataValueField = "canvasId";
            ddComposite.DataBind();
            ddComposite.Items.Insert(0, new ListItem("Select Composite", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Swaps the standard picklist groups for the custom table source inputs. customSourceOpt is
    /// forced visible when the option is on but left unchanged when off, where ToggleFieldTypes
    /// decides it per type.
    /// </summary>
    private void ToggleCustomSource()
    {
        try
        {
            if (chkUseCustomSource.Checked)
            {
                lookupGroup.Visible = false;
                moduleLookupGroup.Visible = false;
                customSourceOpt.Visible = true;
                customSourceLookup.Visible = true;
                customSourceFieldDisplay.Visible = true;
                customSourceFieldValue.Visible = true;
                customSourceWhere.Visible = true;
                customSourceOrderBy.Visible = true;
            }
            else
            {
                lookupGroup.Visible = true;
                moduleLookupGroup.Visible = true;
                customSourceLookup.Visible = false;
                customSourceFieldDisplay.Visible = false;
                customSourceFieldValue.Visible = false;
                customSourceWhere.Visible = false;
                customSourceOrderBy.Visible = false;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the custom source list with table names from constructor.GetTables. The placeholder
    /// has an empty value, which BindCustomSourceFields treats as no table.
    /// </summary>
    private void BindCustomSourceTables()
    {
        SqlCommand command = new SqlCommand();
        try
        {
            DataTable tables = constructor.GetTables().Tables[0];
            ddCustomSource.DataSource = tables;
            ddCustomSource.DataValueField = "tableName";
            ddCustomSource.DataTextField = "tableName";
            ddCustomSource.DataBind();
            ddCustomSource.Items.Insert(0, new ListItem("select source", ""));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
        finally
        {
            framework_library.dataTier.CommandMethods.CompleteSQLCommand(ref command);
        }
    }

    /// <summary>
    /// Binds the active fields of the surface with the given name, filtered by a field type
    /// criterion, and then adds the "0" placeholder. An unknown name or the "0" placeholder skips
    /// the bind.
    /// </summary>
    private void BindSurfaceAppFields(string surfaceName)
    {
        try
        {
            foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", surfaceName, "", "pal_", false))
            {
                ArrayList fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId", surface.recId + ",1,~>2", "", "pal_", false);
                ddSurfaceAppFields.DataSource = fields;
                ddSurfaceAppFields.DataTextField = "surfaceFieldDisplay";
                ddSurfaceAppFields.DataValueField = "recId";
                ddSurfaceAppFields.DataBind();
            }
            ddSurfaceAppFields.Items.Insert(0, new ListItem("Select Surface Field", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Values are surface names rather than recIds, which is what relationalSurface stores for Grid
    /// and SurfaceLookup. The field list gets its placeholder at the same time, so it can be set to
    /// "0" before any surface is chosen.
    /// </summary>
    private void BindSurfaceApps()
    {
        try
        {
            ArrayList surfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "isActive", "1", "surface", "pal_", false);
            ddSurfaceApps.DataSource = surfaces;
            ddSurfaceApps.DataTextField = "surface";
            ddSurfaceApps.DataValueField = "name";
            ddSurfaceApps.DataBind();
            ddSurfaceApps.Items.Insert(0, new ListItem("Select Surface", "0"));
            ddSurfaceAppFields.Items.Insert(0, new ListItem("Select Surface Field", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only active content items are listed, by title; "0" stands for no content and matches the
    /// contentId check in PopulateFieldFormValues.
    /// </summary>
    private void BindContent()
    {
        try
        {
            ArrayList contents = xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "isActive", "1", "title", "pal_", false);
            ddContent.DataSource = contents;
            ddContent.DataTextField = "title";
            ddContent.DataValueField = "recId";
            ddContent.DataBind();
            ddContent.Items.Insert(0, new ListItem("Select Content", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Hides all module panels and then shows the one for the selected module; any other module
    /// shows none. ToggleFieldTypes calls it for Control fields, and the ddControls change handler
    /// calls it too.
    /// </summary>
    private void ToggleControlDisplay()
    {
        try
        {
            controlsImageMapGroup.Visible = false;
            divConfidentialNotes.Visible = false;
            pnlSurfaceSignatureConfig.Visible = false;
            pnlDrawingConfiguration.Visible = false;
            if (ddControls.SelectedValue != null && ddControls.SelectedValue != string.Empty)
            {
                switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), int.Parse(ddControls.SelectedValue)))
                {
                    case pNums.Module.ImageMap:
                        controlsImageMapGroup.Visible = true;
                        break;
                    case pNums.Module.ConfidentialNotes:
                        divConfidentialNotes.Visible = true;
                        break;
                    case pNums.Module.Signature:
                        pnlSurfaceSignatureConfig.Visible = true;
                        break;
                    case pNums.Module.Drawing:
                        pnlDrawingConfiguration.Visible = true;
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

    private void BindSurfaceDateTypes()
    {
        try
        {
            // Date types come ordered by recId, and surfaceDateTypeId stores the chosen recId for
            // Date fields.
            DataTable dateTypes = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceDateType), "isActive", "1", "recId", "pal_", false);
            ddSurfaceDateType.DataSource = dateTypes;
            ddSurfaceDateType.DataTextField = "surfaceDateType";
            ddSurfaceDateType.DataValueField = "recId";
            ddSurfaceDateType.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private void BindControls()
    {
        try
        {
            // Only active modules flagged for surface-field use are offered; the chosen recId
            // becomes controlledValue on save.
            DataTable modules = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "isActive,isSurfaceField", "1,1", "recId", "pal_", false);
            ddControls.DataSource = modules;
            ddControls.DataTextField = "module";
            ddControls.DataValueField = "recId";
            ddControls.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists candidate parents from the session surface, ordered by sequence, with a "None" entry
    /// of value "0". Which types may be parents depends on the selected type: Group and Wizard,
    /// Tab, and all other types each pass their own hard-coded list of type ids. The selection is
    /// cleared, so callers restore the previous parent themselves.
    /// </summary>
    private void BindParentFields()
    {
        oSurface surface = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                surface = (oSurface)Session["surface"];
                string parentTypes = "2|16";
                if (int.Parse(ddFieldTypes.SelectedValue) == pNums.FieldType.Group.GetHashCode() || int.Parse(ddFieldTypes.SelectedValue) == pNums.FieldType.Wizard.GetHashCode())
                    parentTypes = "1";
                else if (int.Parse(ddFieldTypes.SelectedValue) == pNums.FieldType.Tab.GetHashCode())
                    parentTypes = "2";

                DataTable parentFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", surface.recId + ",~()" + parentTypes, "sequence", "pal_", false);
                ddParentFields.DataSource = parentFields;
                ddParentFields.DataTextField = "surfaceFieldDisplay";
                ddParentFields.DataValueField = "recId";
                ddParentFields.DataBind();
                ddParentFields.ClearSelection();
                ddParentFields.Items.Insert(0, new ListItem("None", "0"));
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds picklist categories and picklist modules. Module items use objectName as their value,
    /// which is what relationalObject stores. ddModuleLookup is emptied first because it is filled
    /// with Items.Add, which would otherwise append duplicates on every reload.
    /// </summary>
    private void BindLookupCategories()
    {
        try
        {
            DataTable categories = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookupCategory), "isActive", "1", "lookupCategory", "pal_", false);
            ddLookupCategory.DataSource = categories;
            ddLookupCategory.DataValueField = "recId";
            ddLookupCategory.DataTextField = "lookupCategory";
            ddLookupCategory.DataBind();
            ddLookupCategory.Items.Insert(0, new ListItem("select...", "0"));

            ddModuleLookup.Items.Clear();
            foreach (DataRow row in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "isActive,isPicklist", "1,1", "module", "pal_", false).Rows)
                ddModuleLookup.Items.Add(new ListItem(row["module"].ToString(), row["objectName"].ToString()));
            ddModuleLookup.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// List values are surface recIds, matching the surface id kept in actionValue for the Sum
    /// action type.
    /// </summary>
    private void BindAggregationSurface()
    {
        try
        {
            DataTable surfaces = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurface), "isActive", "1", "recId", "pal_", false);
            ddAggregationSurface.DataSource = surfaces;
            ddAggregationSurface.DataTextField = "surface";
            ddAggregationSurface.DataValueField = "recId";
            ddAggregationSurface.DataBind();
            ddAggregationSurface.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Surface recIds are followed by three fixed sources, "user", "date" and "static", which the
    /// label handlers test by value.
    /// </summary>
    private void BindLabelSourceSurface()
    {
        try
        {
            DataTable surfaces = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurface), "isActive", "1", "recId", "pal_", false);
            ddLabelSurface.DataSource = surfaces;
            ddLabelSurface.DataTextField = "surface";
            ddLabelSurface.DataValueField = "recId";
            ddLabelSurface.DataBind();
            ddLabelSurface.Items.Insert(0, new ListItem("select...", "0"));
            ddLabelSurface.Items.Add(new ListItem("Logged User", "user"));
            ddLabelSurface.Items.Add(new ListItem("Logged Date", "date"));
            ddLabelSurface.Items.Add(new ListItem("Static Label", "static"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists the fields of the given surface that a label may display, limited to the type ids
    /// joined below. The computed NameWithDisplay column shows the display text with the internal
    /// name in brackets, such as "Email (Main_Contact_Email)".
    /// </summary>
    private void BindLabelSourceFields(string surfaceId)
    {
        try
        {
            string fieldTypes = pNums.FieldType.Text.GetHashCode().ToString()
                + "|" + pNums.FieldType.Integer.GetHashCode().ToString()
                + "|" + pNums.FieldType.Decimal.GetHashCode().ToString()
                + "|" + pNums.FieldType.DropDown.GetHashCode().ToString()
                + "|" + pNums.FieldType.Date.GetHashCode().ToString()
                + "|" + pNums.FieldType.CheckBox.GetHashCode().ToString()
                + "|" + pNums.FieldType.RadioButtonList.GetHashCode().ToString()
                + "|" + pNums.FieldType.FileUpload.GetHashCode().ToString()
                + "|" + pNums.FieldType.Calculated.GetHashCode().ToString()
                + "|" + pNums.FieldType.Image.GetHashCode().ToString()
                + "|" + pNums.FieldType.TextArea.GetHashCode().ToString()
                + "|" + pNums.FieldType.Gallery.GetHashCode().ToString()
                + "|" + pNums.FieldType.Time.GetHashCode().ToString()
                + "|" + pNums.FieldType.CheckBoxList.GetHashCode().ToString()
                + "|" + pNums.FieldType.ListBox.GetHashCode().ToString();
            DataTable fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceId,surfaceFieldTypeId", "1," + surfaceId + ",~()" + fieldTypes, "recId", "pal_", false);
            fields.Columns.Add("NameWithDisplay", typeof(string), "surfaceFieldDisplay + ' (' + surfaceFieldName+')'");
            ddLabelSource.DataSource = fields;
            ddLabelSource.DataTextField = "NameWithDisplay";
            ddLabelSource.DataValueField = "recId";
            ddLabelSource.DataBind();
            ddLabelSource.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    private void BindValidationTypes()
    {
        try
        {
            DataTable validationTypes = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldValidationType), "isActive", "1", "recId", "pal_", false);
            ddlValidationType.DataSource = validationTypes;
            ddlValidationType.DataTextField = "validationType";
            ddlValidationType.DataValueField = "recId";
            ddlValidationType.DataBind();
            ddlValidationType.Items.Insert(0, new ListItem("none", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    private void BindActionTypes()
    {
        try
        {
            DataTable actionTypes = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceActionType), "isActive", "1", "recId", "pal_", false);
            ddActionTypes.DataSource = actionTypes;
            ddActionTypes.DataTextField = "actionType";
            ddActionTypes.DataValueField = "recId";
            ddActionTypes.DataBind();
            ddActionTypes.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Rebinds the actions of one action type. The list is shown only when at least one action
    /// exists besides the placeholder; with none, actionGroup's visibility is left unchanged.
    /// </summary>
    private void BindActions(string actionTypeId)
    {
        try
        {
            ddActions.ClearSelection();
            ddActions.Items.Clear();
            // Clearing SelectedValue before rebinding keeps DataBind from trying to restore an old
            // value that may be missing from the new items.
            ddActions.SelectedValue = null;
            DataTable actions = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceAction), "isActive,actionType", "1," + actionTypeId, "recId", "pal_", false);
            ddActions.DataSource = actions;
            ddActions.DataTextField = "action";
            ddActions.DataValueField = "recId";
            ddActions.DataBind();
            ddActions.Items.Insert(0, new ListItem("select...", "0"));
            if (ddActions.Items.Count > 1)
                actionGroup.Visible = true;
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds active fields whose type is in the pipe-separated fieldTypeIds, across all surfaces
    /// when surfaceId is 0 or within one surface otherwise, and always shows the source group. The
    /// second list gets the same fields only when asked, as for Divide.
    /// </summary>
    private void BindActionSource(string fieldTypeIds, int surfaceId = 0, bool bindActionSource2 = false)
    {
        try
        {
            DataTable fields = new DataTable();
            if (surfaceId == 0)
                fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceFieldTypeId", "1,~()" + fieldTypeIds, "recId", "pal_", false);
            else
                fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceId,surfaceFieldTypeId", "1," + surfaceId + ",~()" + fieldTypeIds, "recId", "pal_", false);

            ddActionSource.DataSource = fields;
            ddActionSource.DataTextField = "surfaceFieldName";
            ddActionSource.DataValueField = "recId";
            ddActionSource.DataBind();
            actionSourceGroup.Visible = true;

            if (bindActionSource2)
            {
                ddActionSource2.DataSource = fields;
                ddActionSource2.DataTextField = "surfaceFieldName";
                ddActionSource2.DataValueField = "recId";
                ddActionSource2.DataBind();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Offers every active surface by recId for Lookup and Lookup Field; the "0" placeholder is
    /// ignored by the change handler only when the action text does not match.
    /// </summary>
    private void BindLookupCalcSurface()
    {
        try
        {
            DataTable surfaces = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurface), "isActive", "1", "recId", "pal_", false);
            ddLookupCalcSurface.DataSource = surfaces;
            ddLookupCalcSurface.DataTextField = "surface";
            ddLookupCalcSurface.DataValueField = "recId";
            ddLookupCalcSurface.DataBind();
            ddLookupCalcSurface.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only active Text and Label fields of the chosen surface are offered. Criteria and values are
    /// matching comma lists, so the surface id comes first in the value string.
    /// </summary>
    private void BindLookupCalcSurfaceFields(string surfaceId)
    {
        try
        {
            string fieldTypes = pNums.FieldType.Text.GetHashCode().ToString() + "|" + pNums.FieldType.Label.GetHashCode().ToString();
            ArrayList fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId,isActive", surfaceId + ",~()" + fieldTypes + ",1", "", "pal_", false);
            ddLookupCalcSurfaceField.DataSource = fields;
            ddLookupCalcSurfaceField.DataTextField = "surfaceFieldDisplay";
            ddLookupCalcSurfaceField.DataValueField = "recId";
            ddLookupCalcSurfaceField.DataBind();
            ddLookupCalcSurfaceField.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills both sequence lists with 0 to 99, with value equal to text, which SaveFieldFormValues
    /// relies on when it parses the item text.
    /// </summary>
    private void BindSequence()
    {
        try
        {
            ddSequence.Items.Clear();
            ddGridSequence.Items.Clear();
            for (int i = 0; i < 100; i++)
            {
                ddSequence.Items.Add(new ListItem(i.ToString(), i.ToString()));
                ddGridSequence.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Active user types come ordered by sequence, with a criterion on userType. The chosen recId
    /// becomes accessLevel, and a stored 0 is not reselected when the form is refilled.
    /// </summary>
    private void BindAccessLevel()
    {
        try
        {
            DataTable userTypes = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oUserType), "isActive,userType", "1,~<>Custom User", "sequence", "pal_", false);
            ddAccessLevel.DataSource = userTypes;
            ddAccessLevel.DataTextField = "userType";
            ddAccessLevel.DataValueField = "recId";
            ddAccessLevel.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
}
