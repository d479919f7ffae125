/*
 * Lets an administrator list, create, edit, delete, run and preview reports, and define each
 * report's fields from a parent surface plus optional secondary surfaces. The report being edited
 * is kept in Session["Report"] and the field being edited in Session["ReportField"]; whether
 * either key is present decides if a save creates a new record or updates the existing one. The
 * surface dropdown and the secondary-source listbox narrow the surface-field dropdown, and
 * BindReportFieldList re-syncs and locks those pickers once a report has fields. Running or
 * previewing stores the report in ViewState and loads a separate report control into a
 * placeholder, which Page_Load rebuilds on every postback while it is shown. Every method catches
 * its own exceptions, logs them and redirects to /error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Linq;
using System.Reflection;

using Telerik.Web.UI;

using framework_business;
using framework_library;

public partial class controls_admin_report : UserControl
{
    #region declarations

    #region constants

    const string controlPath = "~/controls/";

    #endregion

    #region properties

    /// <summary>
    /// Pipe-joined integer values of fourteen field types, for example "a|b|c" in shape. Calling
    /// GetHashCode on an int-backed enum yields its underlying value. BindSurfaceFieldList passes
    /// this string as the criteria value for surfaceFieldTypeId, so only fields of these types
    /// reach ddSurfaceField.
    /// </summary>
    public string SurfaceFieldTypeIds {
        get {
            return  pNums.FieldType.Text.GetHashCode().ToString() + "|" + 
                    pNums.FieldType.Html.GetHashCode().ToString() + "|" +
                    pNums.FieldType.Decimal.GetHashCode().ToString() + "|" +
                    pNums.FieldType.CheckBox.GetHashCode().ToString() + "|" +
                    pNums.FieldType.DropDown.GetHashCode().ToString() + "|" +
                    pNums.FieldType.Date.GetHashCode().ToString() + "|" +
                    pNums.FieldType.RadioButtonList.GetHashCode().ToString() + "|" +
                    pNums.FieldType.YesNo.GetHashCode().ToString() + "|" +
                    pNums.FieldType.EmailAddress.GetHashCode().ToString() + "|" +
                    pNums.FieldType.Label.GetHashCode().ToString() + "|" +
                    pNums.FieldType.Range.GetHashCode().ToString() + "|" +
                    pNums.FieldType.Time.GetHashCode().ToString() + "|" +
                    pNums.FieldType.Integer.GetHashCode().ToString() + "|" +
                    pNums.FieldType.Money.GetHashCode().ToString();
        }
    }

    /// <summary>
    /// Report shown in the run/preview container. It is held in ViewState, so it lasts only across
    /// postbacks of this page, unlike Session["Report"], and oReport must be serializable. It is
    /// set by lnkRunReport_Click and btnPreview_Click, cleared by btnBackToBuilder_Click, and read
    /// by Page_Load to rebuild the container.
    /// </summary>
    public oReport Report {
        get { return (ViewState["Report"] == null) ? null : (oReport)ViewState["Report"]; }
        set { ViewState["Report"] = value; }
    }

    #endregion
    #endregion

    #region methods

    #region report methods

    #region Bind methods

    /// <summary>
    /// Binds every report to rptReportList in "display" order. Empty strings are passed for the
    /// criteria column and value, and the result comes back as a DataTable for the repeater.
    /// </summary>
    private void BindReportList() {
        try {
            System.Data.DataTable dt = xData.GetTypedByCriteriaSpecificTable(
                "recId", 
                typeof(oReport),
                "",
                "", 
                "display",
                "pal_",
                false
            );
            rptReportList.DataSource = dt;
            rptReportList.DataBind();
        }
        catch (Exception ex) {
            // This handling pattern appears in every method: the exception is logged with the
            // method name and the session user, then a redirect to /error is issued with
            // endResponse false, so the request is not aborted and the rest of the method after
            // the catch still runs.
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region populate methods

    /// <summary>
    /// Copies a report onto the report form. The name box is locked once the report has a recId
    /// above 0 and is editable for an unsaved report, so the name is only typed while creating.
    /// </summary>
    private void PopulatePageFormValues(oReport _Report) {
        try {
            txtReportName.Value = _Report.name;
            if (_Report.recId > 0) {
                txtReportName.Disabled = true;
            }
            else {
                txtReportName.Disabled = false;
            }
            txtReportDisplay.Value = _Report.display;
            chkActive.Checked = _Report.isActive;
            chkPublic.Checked = _Report.isPublic;
            if (_Report.enableAggregation) {
                chkAllowAggregates.Checked = true;                
            }
            else {
                chkAllowAggregates.Checked = false;
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies the report form back onto the passed report. It leaves recId, the dates and the user
    /// ids alone; btnSave_Click and btnNewField_Click set those around this call.
    /// </summary>
    private void SavePageFormValues(ref oReport _Report) {
        try {
            _Report.display = txtReportDisplay.Value;
            _Report.isActive = chkActive.Checked;
            _Report.isPublic = chkPublic.Checked;
            _Report.name = txtReportName.Value;
            if (chkAllowAggregates.Checked) {
                _Report.enableAggregation = true;
            }
            else {
                _Report.enableAggregation = false;
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region toggle methods

    /// <summary>
    /// Shows either the report form or the report list. A name other than the two cases leaves both
    /// panels as they were but still hides the result message.
    /// </summary>
    private void TogglePanels(string panelName) {
        switch (panelName) {
            case "pnlReportForm":
                pnlReportForm.Visible = true;
                pnlReportList.Visible = false;
                break;
            case "pnlReportList":
                pnlReportForm.Visible = false;
                pnlReportList.Visible = true;
                break;
        }

        // Hides the result panel on every switch, so a message from an earlier action does not
        // carry over into the next view.
        pnlResult.Visible = false;
    }

    #endregion

    #region report field methods

    /// <summary>
    /// Builds the run/preview view. It clears the placeholder first, so only one report control is
    /// ever in it. It then loads the module report control, hands it the report, calls
    /// ReloadControl and adds it. Page_Load calls this on each postback while the container is
    /// visible, because a control added at runtime has to be re-created on every request for its
    /// state and events to work.
    /// </summary>
    private void LoadReportContainer(oReport report) {
        try {
            plcReportContainer.Controls.Clear();

            // The cast fails with InvalidCastException if the loaded control does not implement
            // IControlBase, and the catch below handles it. Holding the result as dynamic lets
            // Report and ReloadControl be resolved at run time.
            dynamic container = (IControlBase)LoadControl("~/controls/module/report.ascx");
            container.Report = report;
            container.ReloadControl();
            plcReportContainer.Controls.Add(container);
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #region report field methods

    #region Bind methods

    /// <summary>
    /// Binds the fields of one report in "sequence" order and then makes the surface pickers match
    /// them. While a report has fields, ddSurface is disabled so every field keeps one parent
    /// surface. When no fields come back, both pickers are unlocked and cleared for a fresh choice.
    /// </summary>
    private void BindReportFieldList(int reportId) {
        try {
            ArrayList fields = xData.GetTypedByCriteriaSpecific(
                "recId", 
                typeof(oReportField),
                "reportId", 
                reportId.ToString(), 
                "sequence", 
                "pal_",
                false
            );
            rptReportFields.DataSource = fields;
            rptReportFields.DataBind();

            if (fields.Count > 0) {
                ddSurface.Enabled = false;

                #region parent surface
                // Only the first field is read (the loop breaks at once) to pick the parent
                // surface. If its parentSurfaceId is not among the dropdown items, the current
                // selection stays.
                foreach(oReportField field in fields)
                {
                    if (ddSurface.Items.FindByValue(field.parentSurfaceId.ToString()) != null) {
                        ddSurface.SelectedValue = field.parentSurfaceId.ToString();
                    }
                    // The secondary list is rebound from the parent just selected. This has to
                    // happen before the loop below, because rebinding replaces the items and would
                    // drop any selection made earlier.
                    BindSurfaceSecondayList();
                    break;
                }
                #endregion

                #region secondary sources
                // Selects each secondary source that a field draws from, meaning a surfaceId above
                // 0 that differs from the parent. For example, with parent 3 and fields on
                // surfaces 3, 5 and 5, only item "5" ends up selected; the repeated 5 just selects
                // it again.
                foreach (oReportField field in fields) {
                    if (field.surfaceId > 0 && field.surfaceId != field.parentSurfaceId) {
                        foreach (ListItem item in lstSecondarySources.Items) {
                            if (item.Value == field.surfaceId.ToString()) {
                                item.Selected = true;
                                break;
                            }
                        }
                    }
                }
                #endregion
            }
            else {
                // A report with no fields may choose any parent and secondary surfaces, so both
                // pickers are unlocked and their selections cleared.
                ddSurface.Enabled = true;
                ddSurface.ClearSelection();

                lstSecondarySources.Enabled = true;
                lstSecondarySources.ClearSelection();
            }

            // Refreshes upReport so the picker changes made above are sent back to the browser.
            upReport.Update();
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region populate methods

    /// <summary>
    /// Fills the field form from a field. ddSurfaceField is rebound only when the field has a
    /// parent surface above 0. The rebind uses the current ddSurface and secondary-list selections,
    /// not the field's own ids, so the stored surfaceFieldId is selected only if it appears in that
    /// freshly bound list.
    /// </summary>
    private void PopulateFieldFormValues(oReportField _Field) {
        try {
            txtFieldName.Value = _Field.reportFieldName;
            txtFieldDisplay.Text = _Field.reportFieldDisplay;

            // control values & sequencing
            ddSurfaceField.ClearSelection();
            // For a field whose parentSurfaceId is 0 or less, the dropdown keeps whatever items it
            // already had and only its selection was cleared above.
            if (_Field.parentSurfaceId > 0) 
                BindSurfaceFieldList();

            // ClearSelection above must come first. A DropDownList throws if more than one item is
            // marked Selected when it renders.
            if (ddSurfaceField.Items.FindByValue(_Field.surfaceFieldId.ToString()) != null) {
                ddSurfaceField.Items.FindByValue(_Field.surfaceFieldId.ToString()).Selected = true;
            }
            
            // If no item matches aggregationType, the first item is selected instead, which is the
            // "select..." entry with value 0 inserted by BindFieldAggregation.
            ddFieldAggregation.ClearSelection();
            if (ddFieldAggregation.Items.FindByValue(_Field.aggregationType.ToString()) != null) {
                ddFieldAggregation.Items.FindByValue(_Field.aggregationType.ToString()).Selected = true;
            }
            else {
                ddFieldAggregation.SelectedIndex = 0;
            }
            
            txtSequence.Value = _Field.sequence.ToString();

            chkFieldActive.Checked = _Field.isActive;
            chkFieldFilter.Checked = _Field.isFilter;
            chkFieldGrouped.Checked = _Field.isGrouped;
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies the field form onto a field. The sequence is parsed with TryParse and negatives are
    /// clamped, so "12" gives 12 while "-4" or "x" both give 0.
    /// </summary>
    private void SaveFieldFormValues(ref oReportField _Field) {
        try {
            _Field.isActive = chkFieldActive.Checked;
            _Field.isFilter = chkFieldFilter.Checked;
            _Field.isGrouped = chkFieldGrouped.Checked;

            _Field.reportFieldDisplay = txtFieldDisplay.Text;
            _Field.reportFieldName = txtFieldName.Value;
            // Every field is saved with type SM, so the branch below reads the source pickers.
            _Field.reportFieldTypeId = pNums.ReportFieldType.SM.GetHashCode();

            int sequence = 0;
            int.TryParse(txtSequence.Value, out sequence);
            _Field.sequence = (sequence < 0 ? 0 : sequence);

            // surface(s) state
            int surfaceId = 0;
            int surfaceFieldId = 0;

            if (_Field.reportFieldTypeId == pNums.ReportFieldType.SM.GetHashCode()) {
                // SelectedItem is null when a dropdown has no items, for example after
                // BindSurfaceFieldList cleared ddSurfaceField. In that case, or when parsing
                // fails, the id stays 0.
                if (ddSurface.SelectedItem != null)
                    int.TryParse(ddSurface.SelectedItem.Value, out surfaceId);
                if (ddSurfaceField.SelectedItem != null)
                    int.TryParse(ddSurfaceField.SelectedItem.Value, out surfaceFieldId);
            }


            // Negative ids are clamped to 0. The "select..." placeholder already yields 0.
            _Field.parentSurfaceId = (surfaceId < 0 ? 0 : surfaceId);
            _Field.surfaceFieldId = (surfaceFieldId < 0 ? 0 : surfaceFieldId);

            #region lookup surfaceId 
            // surfaceId is taken from the surface field that was picked, so a field drawn from a
            // secondary source records that source while parentSurfaceId keeps the dropdown's
            // surface. For example, with parent 3 and a chosen field that belongs to surface 5,
            // the result is parentSurfaceId 3 and surfaceId 5. When no row matches, such as
            // surfaceFieldId 0, surfaceId keeps its previous value.
            foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific(
                                            "recId",
                                            typeof(oSurfaceField),
                                            "recId",
                                            surfaceFieldId.ToString(),
                                            "",
                                            "pal_",
                                            false
                                        ))
            {
                _Field.surfaceId = field.surfaceId;
                break;
            }
            #endregion

            // aggregationType resets to 0 and is then set from the selection. int.Parse throws on
            // non-numeric text; the bound values are recIds or the placeholder "0".
            _Field.aggregationType = 0;
            if (ddFieldAggregation.SelectedItem != null) {
                _Field.aggregationType = int.Parse(ddFieldAggregation.SelectedItem.Value);
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, this.Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region toggle methods

    /// <summary>
    /// Same switch as TogglePanels, applied to the field form and field list, and it hides the
    /// field result message on every call.
    /// </summary>
    private void ToggleFieldPanels(string panelName) {
        switch (panelName) {
            case "pnlReportFieldForm":
                pnlReportFieldForm.Visible = true;
                pnlReportFieldList.Visible = false;
                break;
            case "pnlReportFieldList":
                pnlReportFieldForm.Visible = false;
                pnlReportFieldList.Visible = true;
                break;
        }

        pnlResultReportField.Visible = false;
    }

    #endregion

    #endregion

    #region supplementary methods

    /// <summary>
    /// Fills ddSurface with the active surfaces, sorted by name. The "select..." item with value
    /// "0" is inserted after DataBind, because binding replaces the items. That "0" is the value
    /// BindSurfaceFieldList tests to empty the field dropdown.
    /// </summary>
    private void BindSurfaceList() {
        try {
            System.Data.DataTable surfaces = xData.GetTypedByCriteriaSpecificTable(
                                            "recId", 
                                            typeof(oSurface),
                                            "isActive", 
                                            "1", 
                                            "surface", 
                                            "pal_",
                                            false
                                        );
            ddSurface.DataSource = surfaces;
            ddSurface.DataTextField = "surface";
            ddSurface.DataValueField = "recId";
            ddSurface.DataBind();
            ddSurface.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists the surfaces related to the chosen parent. A query collects the recIds of surfaces
    /// whose name appears as relationalSurface on the parent's fields with surfaceFieldTypeId 11.
    /// Those ids are pipe-joined, for example [4, 7] becomes "4|7", and the active matches are
    /// loaded. With no parent or no related surfaces, an empty table is bound.
    /// </summary>
    private void BindSurfaceSecondayList() {
        try {
            System.Data.DataTable surfaces = new System.Data.DataTable();
            int parentSurfaceId = 0; 
            
            // An empty or non-numeric SelectedValue leaves parentSurfaceId at 0, so no related
            // surfaces are looked up.
            int.TryParse(ddSurface.SelectedValue, out parentSurfaceId);

            if (parentSurfaceId > 0) {
                // determine secondary sources
                List<int> surfacesIds = xData.GetCustomTypedTable("Select recId FROM pal_Surface WHERE [name] in (" +
                                               "Select relationalSurface FROM pal_SurfaceField Where surfaceId = " + parentSurfaceId.ToString() + 
                                               " AND surfaceFieldTypeId = 11 and relationalSurface <> '')", false).Rows.OfType<System.Data.DataRow>()
                                   .Select(dr => dr.Field<int>("recId")).ToList();
                string filter = string.Join("|", surfacesIds.ToArray());

                // populate secondary sources with associated surface(s)
                if (filter != string.Empty) {
                    // The criteria columns are "recId,isActive", and the value string carries one
                    // comma-separated part for each, here the id list and "1".
                    surfaces = xData.GetTypedByCriteriaSpecificTable(
                                           "recId",
                                           typeof(oSurface),
                                           "recId,isActive",
                                           "~()" + filter + ",1",
                                           "surface",
                                           "pal_",
                                           false
                                       );
                    lstSecondarySources.DataTextField = "surface";
                    lstSecondarySources.DataValueField = "recId";
                }
            }

            // Binding even an empty table replaces the old items, so secondary sources from a
            // previously chosen parent do not remain. Any selection is lost, which is why
            // BindReportFieldList reselects after calling this.
            lstSecondarySources.DataSource = surfaces;
            lstSecondarySources.DataBind();
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills ddSurfaceField from the parent surface plus any selected secondary sources, limited by
    /// surfaceFieldTypeId to SurfaceFieldTypeIds and with a third criterion on surfaceFieldName.
    /// Concatenating the enum ParentSurfaceItemId into the string inserts the member's name, not
    /// its number.
    /// </summary>
    private void BindSurfaceFieldList() {
        try {
            // The placeholder "0" empties the field dropdown, leaving no "select..." item. Any
            // other value goes on, and one that does not parse gives parentSurfaceId 0.
            if (ddSurface.SelectedValue != "0") {
                System.Data.DataTable surfaceFields = new System.Data.DataTable();
                string filter = string.Empty;
                int parentSurfaceId = 0;
                int.TryParse(ddSurface.SelectedValue, out parentSurfaceId);

                IEnumerable<ListItem> selectedItems = lstSecondarySources.Items.GetSelectedItems();
                // Selected secondary values are pipe-joined. For example, parent 3 with 5 and 8
                // selected gives "~()3|5|8" for the surfaceId criterion; with nothing selected,
                // the plain "3" is used instead.
                filter = string.Join("|", selectedItems.Select(x => x.Value).ToArray());
                if (filter != string.Empty)
                    surfaceFields = xData.GetTypedByCriteriaSpecificTable(
                                    "recId",
                                    typeof(oSurfaceField),
                                    "surfaceId,surfaceFieldTypeId,surfaceFieldName", 
                                    "~()" + parentSurfaceId + "|" + filter + ",~()" + SurfaceFieldTypeIds + ",~<>" + pNums.FieldType.ParentSurfaceItemId,
                                    "surfaceFieldName",
                                    "pal_",
                                    false
                                );
                else
                    surfaceFields = xData.GetTypedByCriteriaSpecificTable(
                                        "recId", 
                                        typeof(oSurfaceField),
                                        "surfaceId,surfaceFieldTypeId,surfaceFieldName", 
                                        parentSurfaceId + ",~()" + SurfaceFieldTypeIds + ",~<>" + pNums.FieldType.ParentSurfaceItemId,
                                        "surfaceFieldName",
                                        "pal_",
                                        false
                                    );

                ddSurfaceField.DataSource = surfaceFields;
                ddSurfaceField.DataTextField = "surfaceFieldName";
                ddSurfaceField.DataValueField = "recId";
                ddSurfaceField.DataBind();
                // The placeholder value 0 becomes surfaceFieldId 0 in SaveFieldFormValues, for
                // which the surfaceId lookup finds no row.
                ddSurfaceField.Items.Insert(0, new ListItem("select...", "0"));
            } 
            else
                ddSurfaceField.Items.Clear();
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills ddFieldAggregation with the active aggregate types and a leading value-0 placeholder.
    /// The placeholder is what PopulateFieldFormValues falls back to and what SaveFieldFormValues
    /// saves as aggregationType 0.
    /// </summary>
    private void BindFieldAggregation() {
        try {
            ArrayList aggregations = xData.GetTypedByCriteriaSpecific(
                                    "recId", 
                                    typeof(oSurfaceGridAggregateType),
                                    "isActive", 
                                    "1", 
                                    "",
                                    "pal_",
                                    false
                                 );
            ddFieldAggregation.DataSource = aggregations;
            ddFieldAggregation.DataTextField = "aggregateType";
            ddFieldAggregation.DataValueField = "recId";
            ddFieldAggregation.DataBind();
            ddFieldAggregation.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #endregion
    #endregion

    #region eventhandlers

    /// <summary>
    /// The lists are bound only on the first request and are then carried across postbacks by the
    /// controls themselves. On a postback, the report container is rebuilt while it is visible and
    /// a report is held in ViewState, so the loaded report control exists again before its own
    /// events run.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e) {

        try {
            if (!this.Page.IsPostBack) {
                BindReportList();
                BindSurfaceList();
                BindFieldAggregation();
            }
            else {
                if (pnlReportContainer.Visible && Report != null) {
                    LoadReportContainer(this.Report);
                }
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #region report event handlers

    /// <summary>
    /// Opens a saved report for editing. CommandArgument carries the recId, and int.Parse throws on
    /// anything non-numeric. Only the first matching row is used; if there is none, a blank report
    /// fills the form. Storing it in Session["Report"] sends later saves down the update path.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e) {
        try {
            oReport report = new oReport();
            // The check compares the exact type, so only a LinkButton itself passes, not a
            // subclass.
            if (sender.GetType() == typeof(LinkButton)) {
                int recId = int.Parse(((LinkButton)sender).CommandArgument);
                if (recId > 0) {
                    // retrieve a single report
                    foreach (object rpt in xData.GetTypedByCriteriaSpecific(
                                                "recId",
                                                typeof(oReport),
                                                "recId",
                                                recId.ToString(),
                                                "",
                                                "pal_",
                                                false
                                            ))
                    {
                        report = (oReport)rpt;
                        break;
                    }

                    PopulatePageFormValues(report);
                    Session["Report"] = report;
                    TogglePanels(pnlReportForm.ID);
                    // Re-syncing the surface pickers to the loaded report's fields, then showing
                    // the field list rather than a stale field form.
                    BindReportFieldList(report.recId);
                    ToggleFieldPanels(pnlReportFieldList.ID);
                }
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deletes a report that still exists: first all its fields by reportId, then the report row,
    /// but only if the field delete reports success. The list is rebound and a message is shown
    /// only when both deletes succeed.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e) {
        try {
            if (sender.GetType() == typeof(LinkButton)) {
                int recId = int.Parse(((LinkButton)sender).CommandArgument);

                // retrieve report record
                foreach (object obj in xData.GetTypedByCriteriaSpecific(
                                                "recId",
                                                typeof(oReport),
                                                "recId",
                                                recId.ToString(),
                                                "",
                                                "pal_",
                                                false
                                            ))
                {
                    if (xData.DeleteTyped(
                                                "reportId", 
                                                recId.ToString(), 
                                                typeof(oReportField),
                                                "pal_",
                                                false
                                        )) 
                    {
                        if (xData.DeleteTyped(
                                                "recId", 
                                                recId.ToString(), 
                                                typeof(oReport),
                                                "pal_",
                                                false
                                            )) 
                        {
                            BindReportList();
                            pnlResult.Visible = true;
                            lblResult.Text = "the selected Report was deleted successfully.";
                        }
                    }
                }
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Dropping Session["Report"] makes the next save create a new report instead of updating the
    /// one that was open.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e) {
        try {
            utils.disposeSession("Report");
            BindReportList();
            TogglePanels(pnlReportList.ID);
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the report form. With Session["Report"] present, the stored report is updated by recId
    /// and stamped with the update date and user. Otherwise a new report is created, but only if
    /// VerifyExists finds no report whose name equals the typed name after utils.stripCharacters
    /// with spaces removed.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e) {
        try {
            oReport report = new oReport();

            // retrieve report from session state if present
            if (utils.verifySession("Report")) {
                report = (oReport)Session["Report"];
                SavePageFormValues(ref report);
                report.dateUpdated = DateTime.Now;
                report.updatedBy = handler.ReturnUser().recId;
                if (xData.UpdateTyped(
                                        "recId", 
                                        report.recId.ToString(), 
                                        typeof(oReport), 
                                        report,
                                        "pal_",
                                        false
                                    )) 
                {
                    // The updated object is written back so the session copy matches what was just
                    // stored.
                    Session["Report"] = report;
                    BindReportList();
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else {
                if (!(xData.VerifyExists(
                                            "recId", 
                                            typeof(oReport), 
                                            "name",
                                            utils.stripCharacters(txtReportName.Value).Replace(" ", ""),
                                            "",
                                            "pal_",
                                            false
                                    ))) 
                {
                    SavePageFormValues(ref report);
                    report.dateSaved = DateTime.Now;
                    report.createdBy = handler.ReturnUser().recId;
                    // SaveTyped returns the new recId; a value of 0 or less is treated as failure
                    // and leaves the session unset.
                    report.recId = xData.SaveTyped("recId", typeof(oReport), report, "pal_", false);
                    if (report.recId > 0) {
                        Session["Report"] = report;
                        // The name is locked, and the session now holds the report, so later
                        // clicks take the update path.
                        txtReportName.Disabled = true;
                        BindReportList();
                        pnlResult.Visible = true;
                        lblResult.Text = "your report was created successfully.";
                    }
                }
                else {
                    pnlResult.Visible = true;
                    lblResult.Text = "A report with this name already exists on the system";
                }
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Starts a new report. Both session keys are cleared, so saves create rather than update. A
    /// blank form is shown, and BindReportFieldList(0) empties the field list and unlocks the
    /// surface pickers. upReportFields is then refreshed.
    /// </summary>
    protected void btnNewReport_Click(object sender, EventArgs e) {
        try {
            utils.disposeSession("Report");

            // populate report form
            oReport report = new oReport();
            PopulatePageFormValues(report);
            TogglePanels(pnlReportForm.ID);

            // default report fields view
            utils.disposeSession("ReportField");
            BindReportFieldList(0);
            ToggleFieldPanels(pnlReportFieldList.ID);
            upReportFields.Update();
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region report field event handlers

    /// <summary>
    /// Opens a blank field form. A field needs a report id, so a report that is not yet in session
    /// is saved first, under the same duplicate-name check as btnSave_Click. The form opens only
    /// once that save returns a recId above 0.
    /// </summary>
    protected void btnNewField_Click(object sender, EventArgs e) {
        try {
            // check session, if report not previously saved, save it now, otherwise retrieve
            oReport report = new oReport();
            if (utils.verifySession("Report")) {
                ToggleFieldPanels(pnlReportFieldForm.ID);

                // populate report field form
                utils.disposeSession("ReportField");
                oReportField field = new oReportField();
                PopulateFieldFormValues(field);
            }
            else {
                if (!(xData.VerifyExists("recId", typeof(oReport), "name", utils.stripCharacters(txtReportName.Value).Replace(" ", ""), "", "pal_", false))) {
                    SavePageFormValues(ref report);
                    report.recId = xData.SaveTyped("recId", typeof(oReport), report, "pal_", false);

                    if (report.recId > 0) {
                        Session["Report"] = report;
                        BindReportList();
                        ToggleFieldPanels(pnlReportFieldForm.ID);

                        // populate report field form
                        utils.disposeSession("ReportField");
                        oReportField field = new oReportField();
                        PopulateFieldFormValues(field);
                    }
                }
                else {
                    pnlResult.Visible = true;
                    lblResult.Text = "A report with this name already exists on the system";
                }
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the field form, and does nothing unless a report is in session. If a field is in
    /// session it is updated by recId; otherwise a new field is created, provided the report has no
    /// field with the same name. The field list is rebound afterwards in both cases.
    /// </summary>
    protected void btnSaveReportField_Click(object sender, EventArgs e) {
        try {
            // retrieve report from session state if present
            oReport report = new oReport();
            oReportField field = new oReportField();

            if (utils.verifySession("Report")) {
                report = (oReport)Session["Report"];

                if (utils.verifySession("ReportField")) {
                    field = (oReportField)Session["ReportField"];
                    SaveFieldFormValues(ref field);
                    if (xData.UpdateTyped(
                                        "recId",
                                        field.recId.ToString(),
                                        typeof(oReportField),
                                        field,
                                        "pal_",
                                        false
                                        )) 
                    {
                        Session["ReportField"] = field;
                        pnlResultReportField.Visible = true;
                        lblResultReportField.Text = "your changes were updated successfully.";
                    }
                }
                else {
                    // The form is read before the duplicate check because the check uses
                    // field.reportFieldName. The value pair is comma-joined to match
                    // "reportId,reportFieldName", for example "12,Total".
                    SaveFieldFormValues(ref field); 
                    if (!(xData.VerifyExists(
                                        "recId", 
                                        typeof(oReportField), 
                                        "reportId,reportFieldName", 
                                        report.recId + "," + field.reportFieldName, 
                                        "",
                                        "pal_",
                                        false
                                    ))) 
                    {
                        // reportId is set only on create; an updated field keeps the reportId it
                        // was loaded with.
                        field.reportId = report.recId;
                        field.recId = xData.SaveTyped(
                                                "recId",
                                                typeof(oReportField),
                                                field,
                                                "pal_", 
                                                false
                                            );
                        if (field.recId > 0) {
                            Session["ReportField"] = field;
                            pnlResultReportField.Visible = true;
                            lblResultReportField.Text = "your report field was created successfully.";
                        }
                    }
                    else {
                        pnlResultReportField.Visible = true;
                        lblResultReportField.Text = "A report field with this name already exists on this report.";
                    }
                }

                // Rebinding also re-syncs the surface pickers and locks ddSurface now that the
                // report has at least one field.
                BindReportFieldList(report.recId);
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Returns to the field list. Without a report in session, the blank report's recId is used to
    /// rebind.
    /// </summary>
    protected void btnCancelReportField_Click(object sender, EventArgs e) {
        try {
            // retrieve report from session state if present
            oReport report = new oReport();
            if (utils.verifySession("Report"))
                report = (oReport)Session["Report"];

            utils.disposeSession("ReportField");
            BindReportFieldList(report.recId);
            ToggleFieldPanels("pnlReportFieldList");
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads one field by the recId in CommandArgument. Storing it in Session["ReportField"] makes
    /// btnSaveReportField_Click update it instead of creating a new one.
    /// </summary>
    protected void lnkEditField_Click(object sender, EventArgs e) {
        try {
            if (sender.GetType() == typeof(LinkButton)) {
                int recId = int.Parse(((LinkButton)sender).CommandArgument);

                if (recId > 0) {
                    oReportField field = new oReportField();

                    // retrieve a single field
                    foreach (object row in xData.GetTypedByCriteriaSpecific(
                                                "recId", 
                                                typeof(oReportField),
                                                "recId",
                                                recId.ToString(),
                                                "",
                                                "pal_",
                                                false
                                            ))
                    {
                        field = (oReportField)row;
                        break;
                    }

                    PopulateFieldFormValues(field);
                    Session["ReportField"] = field;
                    ToggleFieldPanels(pnlReportFieldForm.ID);
                }
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deletes one field by recId, then rebinds the list for the report in session. Removing the
    /// last field lets BindReportFieldList unlock the surface pickers.
    /// </summary>
    protected void lnkRemoveField_Click(object sender, EventArgs e) {
        try {
            if (sender.GetType() == typeof(LinkButton)) {
                int recId = int.Parse(((LinkButton)sender).CommandArgument);

                if (xData.DeleteTyped("recId", recId.ToString(), typeof(oReportField),
                                        "pal_",
                                        false
                                    )) 
                {
                    oReport report = new oReport();
                    if (utils.verifySession("Report"))
                        report = (oReport)Session["Report"];

                    BindReportFieldList(report.recId);
                    pnlResultReportField.Visible = true;
                    lblResultReportField.Text = "the selected field was deleted successfully.";                    
                }
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Secondary sources must be rebound before the field list, because BindSurfaceFieldList reads
    /// their selection. After the rebind none are selected, so the field list starts from the
    /// parent alone.
    /// </summary>
    protected void ddSurface_SelectedIndexChanged(object sender, EventArgs e) {
        try {
            // bind secondary sources listbox for selected surface (scope display to appropriate fields)
            BindSurfaceSecondayList();
            BindSurfaceFieldList();
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lstSecondarySources_SelectedIndexChanged(object sender, EventArgs e) {
        try {
            // retrieve collection of fields from supplied surfaces
            BindSurfaceFieldList();
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Replaces each row's numeric field-type text with the enum member name. Header and footer
    /// items have ItemIndex -1 and are skipped. Enum.ToObject accepts numbers not defined in the
    /// enum, and those print as the number itself, so "3" shows a name only if 3 is a member.
    /// int.Parse throws on non-numeric text.
    /// </summary>
    protected void rptReportFields_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e) {
        try {
            if (e.Item.ItemIndex != -1) {
                Label lblFieldType = (Label)e.Item.FindControl("lblFieldType");
                pNums.ReportFieldType reportFieldType = (pNums.ReportFieldType)Enum.ToObject(typeof(pNums.ReportFieldType), int.Parse(lblFieldType.Text));
                lblFieldType.Text = reportFieldType.ToString();
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region container event handlers

    /// <summary>
    /// Clearing Report stops Page_Load from rebuilding the container, and clearing the placeholder
    /// removes the control already added on this request.
    /// </summary>
    protected void btnBackToBuilder_Click(object sender, EventArgs e) {
        try {
            this.Report = null;
            pnlReportBuilder.Visible = true;
            pnlReportContainer.Visible = false;
            plcReportContainer.Controls.Clear();
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Runs a saved report picked from the list by the recId in CommandArgument, using only the
    /// first matching row. It goes through ViewState and the container and does not touch
    /// Session["Report"], so the report being edited stays as it was.
    /// </summary>
    protected void lnkRunReport_Click(object sender, EventArgs e) {
        try {
            oReport report = new oReport();
            if (sender.GetType() == typeof(LinkButton)) {
                int recId = int.Parse(((LinkButton)sender).CommandArgument);
                if (recId > 0) {
                    // retrieve record
                    foreach (object rpt in xData.GetTypedByCriteriaSpecific(
                                                "recId",
                                                typeof(oReport),
                                                "recId",
                                                recId.ToString(),
                                                "",
                                                "pal_",
                                                false
                                            )) 
                    {
                        report = (oReport)rpt;
                        break;
                    }

                    this.Report = report;
                    LoadReportContainer(report);
                    pnlReportContainer.Visible = true;
                    pnlReportBuilder.Visible = false;
                    upReport.Update();
                }
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Previews the report held in Session["Report"], in the state of its last save or load rather
    /// than any unsaved form edits. With no report in session, nothing changes.
    /// </summary>
    protected void btnPreview_Click(object sender, EventArgs e) {
        try {
            oReport report = new oReport();
            if (utils.verifySession("Report")) {
                report = (oReport)Session["Report"];

                this.Report = report;
                LoadReportContainer(report);
                pnlReportContainer.Visible = true;
                pnlReportBuilder.Visible = false;
            }
        }
        catch (Exception ex) {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #endregion
    #endregion
}
