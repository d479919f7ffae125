/*
 * Manages email and SMS campaigns: creating, editing, cloning, deleting and sending them, and
 * choosing their recipients from surface data. The list view binds the campaigns, the send log and
 * the SMS credit totals. In the edit view, PopulatePageFormValues fills the form and
 * SavePageFormValues reads it back, and saveDraft or btnSave_Click then writes the campaign
 * through xData. State is split between ViewState flags (IncludeAll, MessageType,
 * ReadonlyRecipients, IsOnceOffMessage) and session entries: the current campaign, its id, and a
 * recipients DataTable that the recipient modal edits before btnRecipientSave_Click persists it.
 * ASP.NET session keys are case-insensitive, so "campaign" and "Campaign" address one entry.
 * Errors are logged and redirected with endResponse false, so the code after a failed call still
 * runs unless it checks Response.RedirectLocation.
 */
using Telerik.Web.UI;
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using framework_library;
using framework_business;
using System.Reflection;
using System.Collections.Generic;

/// <summary>
/// Most methods wrap their work in a try/catch that logs through exception.HandleException and
/// redirects to an error page. The small handlers and helpers without a catch let their exceptions
/// reach the page. Several branches depend on the setup codes PROP-1 and STUD-1, read each time
/// from handler.ReturnSetup(false).code.
/// </summary>
public class controls_admin_campaigns : System.Web.UI.UserControl
{

    #region Page Controls

    /// <summary>
    /// These fields are bound by ID to the controls declared in this user control's markup, so a
    /// renamed markup ID leaves its field null.
    /// </summary>
    protected Label lbl_fTemplates;
    protected HtmlGenericControl li_fTemplates;
    protected Label lbl_fCommunicationsLog;
    protected HtmlGenericControl li_fCommunicationsLog;
    protected Label lblControlSubTitle;
    protected LinkButton btnNewCampaign;
    protected LinkButton btnSendMessage;
    protected LinkButton btnAddTemplate;
    protected Label lblTotalCredits;
    protected Label lblTotalAllocated;
    protected Label lblTotalAvailable;
    protected Repeater rptCampaigns;
    protected Panel pnlCampaignList;
    protected ValidationSummary ValidationSummary6;
    protected Label lblResult;
    protected Panel pnlResult;
    protected HtmlInputText txtTitle;
    protected RequiredFieldValidator RequiredFieldValidator2;
    protected DropDownList ddCampaignType;
    protected DropDownList ddMessageType;
    protected Label lblCurrentState;
    protected HtmlGenericControl divCurrentState;
    protected DropDownList ddInterval;
    protected TextBox txbStartDate;
    protected RegularExpressionValidator regStartDate;
    protected TextBox txbTime;
    protected HtmlGenericControl divDateTime;
    protected CheckBox chkActive;
    protected LinkButton lnkRecipients;
    protected Label lblRecipientCount;
    protected HtmlGenericControl divRecipients;
    protected DropDownList ddEmailTemplate;
    protected RadEditor edEmailMessage;
    protected HtmlInputText txtTestEmails;
    protected LinkButton lnkSendEmailTest;
    protected Label lblResultEmailTest;
    protected Panel pnlEmailMessage;
    protected HtmlTextArea txbMessageSMS;
    protected HtmlInputText txtMobileNumbers;
    protected LinkButton lnkSendTextSMS;
    protected Label lblResultSMSTest;
    protected Panel pnlSMSMessage;
    protected Button btnSave;
    protected Button btnDraft;
    protected Button btnCancel;
    protected Panel pnlCampaignPage;
    protected UpdatePanel upCampaigns;
    protected Repeater rptLog;
    protected Panel pnlLogList;
    protected UpdatePanel upLog;
    protected Label lblRecipientTitle;
    protected Label lblRecipientSource;
    protected DropDownList ddRecipientSurface;
    protected Label lblRecipientNumber;
    protected DropDownList ddRecipientNumber;
    protected Label lblRecipientName;
    protected DropDownList ddRecipientName;
    protected DropDownList ddRecipientFilter;
    protected ListBox lstRecipientFilterValue;
    protected HtmlGenericControl divFilterStandard;
    protected ListBox lstRecipientFilterSchool;
    protected ListBox lstRecipientFilterIntakeYear;
    protected HtmlGenericControl divFilterPRINORA;
    protected Label lblRecipientIncludedCount;
    protected Button btnGenerate;
    protected Button btnRecipientSave;
    protected HtmlGenericControl divRecipientsFilter;
    protected GridView grdRecipients;
    protected UpdatePanel upRecipient;
    protected Label lblLogTitle;
    protected Label lblMessageSent;
    protected UpdatePanel upLogMessage;

    #endregion

    #region Page Properties

    /// <summary>
    /// Tracks whether the last include/exclude-all toggle included every row. It is kept in
    /// ViewState so it survives postbacks, and it is false until set. It drives the header link
    /// text and the next toggle direction, not the rows themselves.
    /// </summary>
    public bool IncludeAll
    {
        get
        {
            if (this.ViewState["includeAll"] == null)
                return false;
            else
                return (bool)this.ViewState["includeAll"];
        }
        set { this.ViewState["includeAll"] = value; }
    }

    /// <summary>
    /// Counts the rows of the session recipient table whose isIncluded column prints as "True",
    /// which is how a boolean true renders through ToString. Session["dtRecipient"] must hold a
    /// DataTable before this is read, and the count is recomputed on every read. Example: rows with
    /// isIncluded true, false, true give 2.
    /// </summary>
    public int RecipientCount
    {
        get
        {
            int includedCount = 0;

            DataTable dtRecipient = (DataTable)Session["dtRecipient"];
            foreach (DataRow r in dtRecipient.Rows)
                if (r["isIncluded"].ToString() == "True")
                    includedCount++;

            return includedCount;
        }
    }

    public oSMSCredit SMSCredit
    {
        get
        {
            // Each read of the property runs a new query for the oSMSCredit rows whose
            // customerCode equals the current setup code. An empty result makes the [0] index
            // throw, and the callers' catch blocks turn that into an /error redirect.
            ArrayList col_SMSCredit = xData.GetTypedByCriteriaSpecific("recId", typeof(oSMSCredit), "customerCode", handler.ReturnSetup(false).code, "", "pal_", true);
            return (oSMSCredit)col_SMSCredit[0];
        }
    }

    /// <summary>
    /// Returns the value ToggleMessageTypes stored in ViewState. Until one is stored, it falls back
    /// to the session campaign's messageType: 1 maps to "email", 2 maps to "sms", and any other
    /// value, or no campaign at all, gives an empty string.
    /// </summary>
    public string MessageType
    {
        get
        {
            string foundType = "";
            if (this.ViewState["messageType"] == null)
            {
                if (framework_library.utils.verifySession("campaign"))
                    switch (((oCampaign)Session["campaign"]).messageType)
                    {
                        case 1: foundType = "email";
                            break;
                        case 2: foundType = "sms";
                            break;
                    }

                return foundType;
            }
            else
                return this.ViewState["messageType"].ToString();
        }
        set { this.ViewState["messageType"] = value; }
    }

    /// <summary>
    /// When true, the recipient modal is view-only: grdRecipients_RowCreated disables the include
    /// checkboxes and grdRecipients_PreRender hides the include-all link. It is false until set.
    /// </summary>
    public bool ReadonlyRecipients
    {
        get
        {
            if (this.ViewState["readonlyRecipients"] == null)
                return false;
            else
                return (bool)this.ViewState["readonlyRecipients"];
        }

        set { this.ViewState["readonlyRecipients"] = value; }
    }

    /// <summary>
    /// Puts the edit form in single-send mode. PopulatePageFormValues then forces the Ad Hoc type
    /// and hides the schedule, and BindCampaignIntervals locks the Once Off interval.
    /// ValidateCampaign skips its time-slot check, and btnSave_Click accepts a repeated title and
    /// saves the session recipients. The flag stays in ViewState until btnCancel_Click clears it.
    /// </summary>
    public bool IsOnceOffMessage
    {
        get
        {
            if (this.ViewState["onceOffMessage"] == null)
                return false;
            else
                return (bool)this.ViewState["onceOffMessage"];
        }

        set { this.ViewState["onceOffMessage"] = value; }
    }

    #endregion

    #region Page Utilities

    /// <summary>
    /// Typed access to the profile of the current request.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }

    /// <summary>
    /// Casts the running HttpApplication to the site's global_asax type.
    /// </summary>
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)this.Context.ApplicationInstance;
        }
    }

    #endregion

    #region Page Functions

    /// <summary>
    /// Refreshes the list view: the three credit labels, the low-credit check, the campaign
    /// repeater sorted by campaignTitle, and the send log. It runs after each save, delete or
    /// cancel so the list shows the change. SMSCredit is read three times here and again inside
    /// CheckThreshold, and each read is a separate query.
    /// </summary>
    private void BindCampaignData()
    {
        try
        {
            lblTotalCredits.Text = SMSCredit.currentBalance.ToString();
            lblTotalAllocated.Text = SMSCredit.allocatedBalance.ToString();
            lblTotalAvailable.Text = SMSCredit.availableBalance.ToString();
            CheckThreshold();

            // No filter field or value is passed, only the campaignTitle sort, for the
            // ovCampaignDetail rows shown in the list.
            ArrayList col_campaigns = xData.GetTypedByCriteriaSpecific("recId", typeof(ovCampaignDetail), "", "", "campaignTitle", "pal_", false);

            rptCampaigns.DataSource = col_campaigns;
            rptCampaigns.DataBind();

            BindLog();
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds the send log repeater with ovCampaignLog rows, newest lastSent first. BindCampaignData
    /// also calls it, so every list refresh rebinds the log.
    /// </summary>
    private void BindLog()
    {
        try
        {
            ArrayList col_log = xData.GetTypedByCriteriaSpecific("recId", typeof(ovCampaignLog), "", "", "lastSent DESC", "pal_", false);
            rptLog.DataSource = col_log;
            rptLog.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Emails the configured admin address when the available credits fall below the stored
    /// threshold. Nothing records that a warning went out, so every call made while the balance
    /// stays low sends another email, and BindCampaignData calls this on each list refresh.
    /// Example: availableBalance 40 against threshold 50 sends the email; 50 against 50 does not,
    /// because the comparison is strict.
    /// </summary>
    private void CheckThreshold()
    {
        try
        {
            if (SMSCredit.availableBalance < SMSCredit.threshold)
            {
                // send email due to low credit
                oEmail m_thresholdHitEmail = new oEmail();
                m_thresholdHitEmail.Subject = "SMS Credit Threshold Reached";

                StringBuilder sbBody = new StringBuilder();
                sbBody.AppendLine("Your SMS Credit Threshold has been reached.");
                sbBody.AppendLine("Current Avaialble Credits: " + SMSCredit.availableBalance.ToString());

                // The sender, blind copy and recipient all come from the appSettings keys from,
                // bcc and admin.
                m_thresholdHitEmail.fromAddress = System.Configuration.ConfigurationManager.AppSettings["from"];
                m_thresholdHitEmail.bccAddress = System.Configuration.ConfigurationManager.AppSettings["bcc"];
                m_thresholdHitEmail.toAddress = System.Configuration.ConfigurationManager.AppSettings["admin"];
                m_thresholdHitEmail.Body = sbBody.ToString();

                communication.SendAnEmail(m_thresholdHitEmail, "");
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the email template dropdown with oTemplate records of the EmailTemplate type, showing
    /// templateName with recId as the value. "None Selected" with value 0 is then placed first so
    /// that ddEmailTemplate_SelectedIndexChanged can ignore it. Unlike the other methods, a failure
    /// here logs under "Admin:" and redirects to Error.aspx.
    /// </summary>
    private void BindTemplates()
    {
        ArrayList col = new ArrayList();

        try
        {
            col = xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", ((int)pNums.TemplateType.EmailTemplate).ToString(), "templateName", "pal_", false);

            ddEmailTemplate.DataSource = col;
            ddEmailTemplate.DataTextField = "templateName";
            ddEmailTemplate.DataValueField = "recId";

            ddEmailTemplate.DataBind();
            // Inserting after DataBind keeps the placeholder; inserting before would be cleared by
            // the bind.
            ddEmailTemplate.Items.Insert(0, new ListItem("None Selected", "0"));

        }
        catch (Exception ex)
        {
            exception.HandleException("Admin:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("Error.aspx", false);
        }
    }

    /// <summary>
    /// Writes an oCampaign into the edit form. The type and interval lists are rebound first so
    /// that the selections made below can find their items. The campaign is passed by ref because
    /// the once-off branch changes its nextSend. ddMessageType must be set before
    /// ToggleMessageTypes so the right body panel shows and MessageType is stored, and the
    /// recipients block is bound last, from the campaign's recId.
    /// </summary>
    private void PopulatePageFormValues(ref oCampaign _Campaign)
    {
        try
        {
            // init
            BindCampaignTypes();
            BindCampaignIntervals();

            // populate;
            txtTitle.Value = _Campaign.campaignTitle;
            // A once-off send is locked to the Ad Hoc type with no visible schedule. nextSend
            // becomes now, and the hidden date and time boxes are still filled from it below, so
            // SavePageFormValues reads that moment back.
            if (IsOnceOffMessage)
            {
                if (ddCampaignType.Items.FindByText("Ad Hoc") != null)
                    ddCampaignType.SelectedValue = ddCampaignType.Items.FindByText("Ad Hoc").Value;
                ddCampaignType.Enabled = false;

                divDateTime.Visible = false;
                _Campaign.nextSend = DateTime.Now;
                // The Save button reads Send Now in this mode; some callers relabel it afterwards.
                btnSave.Text = "Send Now";
            }
            else
            {
                // Scheduled campaigns may not use Ad Hoc, so that item is removed. The saved type
                // is selected only if it is still among the active types.
                divDateTime.Visible = true;
                if (ddCampaignType.Items.FindByText("Ad Hoc") != null)
                    ddCampaignType.Items.Remove(ddCampaignType.Items.FindByText("Ad Hoc"));
                if (ddCampaignType.Items.FindByValue(_Campaign.campaignType.ToString()) != null)
                    ddCampaignType.SelectedValue = _Campaign.campaignType.ToString();
            }

            ddMessageType.SelectedValue = _Campaign.messageType.ToString();
            ToggleMessageTypes();
            // The stored body goes to the HTML editor for email (1) and to the SMS text area for
            // SMS (2). Any other type leaves both as they were.
            if (_Campaign.messageType == 1)
                edEmailMessage.Content = _Campaign.campaignBody;
            else if (_Campaign.messageType == 2)
                txbMessageSMS.Value = _Campaign.campaignBody;

            if (ddInterval.Items.FindByValue(_Campaign.interval.ToString()) != null)
                ddInterval.SelectedValue = _Campaign.interval.ToString();

            // An unset nextSend is DateTime's default in year 1, so any year up to 1901 counts as
            // no date and leaves both boxes empty. A real value is shown as dd/MM/yyyy and 24-hour
            // HH:mm.
            if (_Campaign.nextSend.Year > 1901)
            {
                txbStartDate.Text = _Campaign.nextSend.ToString("dd/MM/yyyy");
                txbTime.Text = _Campaign.nextSend.ToString("HH:mm");
            }
            else
            {
                txbStartDate.Text = string.Empty;
                txbTime.Text = string.Empty;
            }

            chkActive.Checked = _Campaign.isActive;

            // The status shows only for saved campaigns. Draft takes priority, then Sent when
            // lastSent is later than the 1900 cutoff, otherwise Pending. Example: isDraft false
            // with a default lastSent shows Pending.
            string display = "";
            divCurrentState.Visible = (_Campaign.recId > 0);
            if (_Campaign.isDraft)
                display = "Draft";
            else if (_Campaign.lastSent > Convert.ToDateTime("1900-01-01"))
                display = "Sent";
            else
                display = "Pending";
            lblCurrentState.Text = display;

            // Recipients can only be attached to a saved campaign. Under PROP-1 the block is shown
            // anyway, because lnkRecipients_Click saves the campaign first.
            if (_Campaign.recId > 0 || handler.ReturnSetup(false).code == "PROP-1")
            {
                divRecipients.Visible = true;
                BindRecipients(_Campaign.recId);
            }
            else
                divRecipients.Visible = false;

        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the campaign's included recipients into Session["dtRecipient"], which RecipientCount
    /// and the recipient modal read, and decides whether Save is allowed. For SMS, saving is
    /// blocked and the count turns red when the recipients outnumber the available credits.
    /// Otherwise Save needs at least one recipient. Example: 120 included SMS recipients against
    /// 100 available credits disables Save; 80 enables it.
    /// </summary>
    private void BindRecipients(int campaignId)
    {
        try
        {
            DataTable dtRecipient = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCampaignRecipient), "campaignId,isIncluded", campaignId.ToString() + ",1", "recipientName", "pal_", false);
            Session["dtRecipient"] = dtRecipient;

            // The query already filters on isIncluded, so this row count matches RecipientCount.
            lblRecipientCount.Text = "Number of Recipients: " + dtRecipient.Rows.Count.ToString();

            if (ddMessageType.SelectedValue == "2")
                if (RecipientCount > SMSCredit.availableBalance)
                {
                    btnSave.Enabled = false;
                    lblRecipientCount.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    btnSave.Enabled = RecipientCount > 0;
                    lblRecipientCount.ForeColor = System.Drawing.Color.Empty;
                }
            else
            {
                btnSave.Enabled = RecipientCount > 0;
                lblRecipientCount.ForeColor = System.Drawing.Color.Empty;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds the active campaign types with recId as the value. The list is disabled when exactly
    /// one type exists, since there is nothing to choose, and zero or several types leave it
    /// enabled. PopulatePageFormValues may disable it again for once-off sends.
    /// </summary>
    private void BindCampaignTypes()
    {
        try
        {
            DataTable col_types = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCampaignType), "isActive", "1", "", "pal_", false);
            ddCampaignType.DataSource = col_types;
            ddCampaignType.DataTextField = "campaignType";
            ddCampaignType.DataValueField = "recId";
            ddCampaignType.DataBind();

            ddCampaignType.Enabled = col_types.Rows.Count != 1;
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds the active intervals the same way. For a once-off send, the item whose text is Once
    /// Off is selected and the list is locked, whatever the row count.
    /// </summary>
    private void BindCampaignIntervals()
    {
        try
        {
            DataTable col_intervals = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCampaignInterval), "isActive", "1", "", "pal_", false);
            ddInterval.DataSource = col_intervals;
            ddInterval.DataTextField = "interval";
            ddInterval.DataValueField = "recId";
            ddInterval.DataBind();

            ddInterval.Enabled = col_intervals.Rows.Count != 1;

            if (IsOnceOffMessage)
            {
                // After DataBind no item is selected, so marking this one Selected does not leave
                // two items selected.
                if (ddInterval.Items.FindByText("Once Off") != null)
                    ddInterval.Items.FindByText("Once Off").Selected = true;
                ddInterval.Enabled = false;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies the form into the campaign passed by ref, the reverse of PopulatePageFormValues. If a
    /// dropdown or date value fails to parse, the catch redirects to /error without ending the
    /// response, so callers test Response.RedirectLocation before writing anything.
    /// </summary>
    private void SavePageFormValues(ref oCampaign _Campaign)
    {
        try
        {
            _Campaign.campaignTitle = txtTitle.Value;
            _Campaign.campaignType = int.Parse(ddCampaignType.SelectedValue);
            _Campaign.messageType = int.Parse(ddMessageType.SelectedValue);

            // The body comes from the editor for email (1), from the SMS text area for SMS (2),
            // and is empty for any other type.
            if (_Campaign.messageType == 1)
                _Campaign.campaignBody = edEmailMessage.Content;
            else if (_Campaign.messageType == 2)
                    _Campaign.campaignBody = txbMessageSMS.Value;
                else
                    _Campaign.campaignBody = "";

            _Campaign.interval = int.Parse(ddInterval.SelectedValue);
            // Interval id 1 is treated as non-recurring and every other id as recurring;
            // SetCampaignFromEvent pairs interval 1 with isRecurring false in the same way.
            if (_Campaign.interval == 1)
                _Campaign.isRecurring = false;
            else
                _Campaign.isRecurring = true;

            // Blank boxes fall back to today and to midnight, because a new DateTime has a zero
            // TimeOfDay. Example: an empty date with time 14:30 gives today at 14:30, and both
            // boxes empty give today at 00:00. ValidateCampaign builds the send time the same way,
            // so the two must be changed together.
            DateTime startDate = DateTime.Now;
            DateTime startTime = new DateTime();

            if (txbStartDate.Text != string.Empty)
                startDate = utils.formatStringToDate(txbStartDate.Text);
            if (txbTime.Text != string.Empty)
                startTime = Convert.ToDateTime(txbTime.Text);

            _Campaign.nextSend = startDate.Date.Add(startTime.TimeOfDay);
            _Campaign.isActive = chkActive.Checked;
            _Campaign.dateUpdated = DateTime.Now;
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows either the edit page or the campaign list; any other name changes neither panel. The
    /// result banner is hidden in every case, so lblResult must be set after this call.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlCampaignPage":
                pnlCampaignPage.Visible = true;
                pnlCampaignList.Visible = false;
                break;
            case "pnlCampaignList":
                pnlCampaignPage.Visible = false;
                pnlCampaignList.Visible = true;
                break;
        }

        pnlResult.Visible = false;
    }

    /// <summary>
    /// Shows the body panel for the selected message type and records the type in MessageType,
    /// which the recipient modal uses to choose email or number fields. Value 0 hides both panels
    /// and leaves MessageType unchanged, and an unknown value changes nothing.
    /// </summary>
    private void ToggleMessageTypes()
    {
        switch (ddMessageType.SelectedValue)
        {
            case "0":
                pnlEmailMessage.Visible = false;
                pnlSMSMessage.Visible = false;
                break;
            case "1":
                pnlEmailMessage.Visible = true;
                pnlSMSMessage.Visible = false;
                MessageType = "email";
                break;
            case "2":
                pnlEmailMessage.Visible = false;
                pnlSMSMessage.Visible = true;
                MessageType = "sms";
                break;
        }
    }

    /// <summary>
    /// Builds the recipient candidates for the modal. A filter expression is composed according to
    /// the setup code, and the chosen surface, name field, number field and filter are saved onto
    /// the session campaign. Every matching source row is then added as an unticked candidate
    /// beside the campaign's already included recipients. When no surface is selected, only the
    /// saved recipients are shown.
    /// </summary>
    private void GenerateRecipients(bool clearExisting = true)
    {
        try
        {
            int surfaceId = Convert.ToInt32(ddRecipientSurface.SelectedValue);
            oSurface surface = new oSurface();

            // Only the first surface returned is kept. If none is returned, surface stays a new
            // oSurface and its isPublished value picks the query used below.
            ArrayList col_surfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_", false);
            foreach (oSurface item in col_surfaces)
            {
                surface = item;
                break;
            }

            string filterField = string.Empty;
            string filterValue = string.Empty;

            string filter = string.Empty;

            // STUD-1 combines two list boxes. filterValue keeps both lists, separated by a pipe,
            // so ddRecipientSurface_SelectedIndexChanged can restore them, and filter ANDs one IN
            // clause for each non-empty list. Example: schools A and B with no years give
            // filterValue "'A','B'|" and filter "ProfileHeader_School IN ('A','B')".
            if (handler.ReturnSetup(false).code == "STUD-1")
            {
                filterField = "School|IntakeYear";

                string schoolFilterValue = string.Empty;
                string intakeYearFilterValue = string.Empty;

                foreach (ListItem schoolItem in lstRecipientFilterSchool.Items.GetSelectedItems())
                    if (schoolItem.Selected)
                        if (schoolFilterValue != string.Empty)
                            schoolFilterValue = schoolFilterValue + "," + QuoteFilterValue(schoolItem.Value);
                        else
                            schoolFilterValue = schoolFilterValue + QuoteFilterValue(schoolItem.Value);

                foreach (ListItem intakeYearItem in lstRecipientFilterIntakeYear.Items.GetSelectedItems())
                    if (intakeYearItem.Selected)
                        if (intakeYearFilterValue != string.Empty)
                            intakeYearFilterValue = intakeYearFilterValue + "," + QuoteFilterValue(intakeYearItem.Value);
                        else
                            intakeYearFilterValue = intakeYearFilterValue + QuoteFilterValue(intakeYearItem.Value);

                // The pipe is written even when both lists are empty, so filterValue is never
                // empty for STUD-1.
                filterValue = schoolFilterValue + "|" + intakeYearFilterValue;

                if (schoolFilterValue != string.Empty)
                {
                    if (filter != string.Empty) filter += " AND ";
                    filter += "ProfileHeader_School IN (" + schoolFilterValue + ")";
                }

                if (intakeYearFilterValue != string.Empty)
                {
                    if (filter != string.Empty) filter += " AND ";
                    filter += "ProfileHeader_IntakeYear IN (" + intakeYearFilterValue + ")";
                }
            }
            else if (handler.ReturnSetup(false).code == "PROP-1")
            {
                filter = string.Empty;
            }
            else
            {
                // The values come from each item's text, not its value. A filter is built only
                // when a field other than the "0" placeholder is chosen and at least one value is
                // ticked. Example: field Region with North and South ticked gives "Region IN
                // ('North','South')".
                filterField = ddRecipientFilter.SelectedValue;

                foreach (ListItem item in lstRecipientFilterValue.Items.GetSelectedItems())
                    if (item.Selected)
                        if (filterValue != string.Empty)
                            filterValue = filterValue + "," + QuoteFilterValue(item.Text);
                        else
                            filterValue = filterValue + QuoteFilterValue(item.Text);

                // filter
                if (filterField != "0" && filterValue != string.Empty)
                    filter = filterField + " IN (" + filterValue + ")";
            }

            // set the dt
            if (surfaceId > 0 && ddRecipientName.SelectedValue != "0" && ddRecipientNumber.SelectedValue != "0")
            {
                // The count is fetched first and then used as the page size below, so one page
                // returns every matching row.
                int rowCount = 0;
                if (surface.isPublished)
                    rowCount = xData.GetPublishedSurfaceDataCount(surfaceId, 0, "", filter, false);
                else
                    rowCount = xData.GetSurfaceQueryDataCount(surfaceId, 0, "", filter, false);

                // The mapping is written to the campaign record before the candidates are built,
                // so reopening the modal restores these choices even if the recipients are never
                // saved. Without a campaign in session the next line throws and the catch
                // redirects to /error.
                oCampaign campaign = (oCampaign)Session["Campaign"];
                campaign.contactSourceSurface = surfaceId;
                campaign.contactNumberField = ddRecipientNumber.SelectedValue;
                campaign.contactNameField = ddRecipientName.SelectedValue;
                campaign.filterField = filterField;
                campaign.filterValue = filterValue;
                xData.UpdateTyped("recId", campaign.recId.ToString(), typeof(oCampaign), campaign, "pal_", false);

                DataTable dtRecipient = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCampaignRecipient), "campaignId,isIncluded", campaign.recId.ToString() + ",1", "recipientName", "pal_", false);
                DataTable dtSource = new DataTable();

                // Published and unpublished surfaces are read through different queries, and the
                // current user's recId is passed to both.
                if (surface.isPublished)
                    dtSource = xData.GetPublishedSurfaceDataPaged(surfaceId, 0, rowCount, "", "", handler.ReturnUser().recId, 0, filter, true, false);
                else
                    dtSource = xData.GetSurfaceQueryDataPaged(surfaceId, 0, rowCount, "", "", handler.ReturnUser().recId, 0, filter, true, false);
                if (dtSource.Rows.Count > 0)
                {
                    DataView view = new DataView(dtSource);
                    // DataView.ToTable with distinct false only projects the name, number and
                    // itemID columns and keeps duplicate rows; the check below removes the
                    // duplicates.
                    DataTable distinctValues = view.ToTable("Recipients", false, ddRecipientName.SelectedValue, ddRecipientNumber.SelectedValue, "itemID");

                    foreach (DataRow r in distinctValues.Rows)
                    {
                        DataRow newRecipientRow = dtRecipient.NewRow();
                        newRecipientRow["recipientName"] = r[ddRecipientName.SelectedValue].ToString();
                        newRecipientRow["recipientNumber"] = r[ddRecipientNumber.SelectedValue].ToString();
                        newRecipientRow["surfaceItemId"] = r["itemID"].ToString();
                        // New candidates start unticked with recId 0. The 0 keeps them apart from
                        // saved recipients in chkIncluded_CheckedChanged's lookup.
                        newRecipientRow["isIncluded"] = false;
                        newRecipientRow["recId"] = 0;

                        // A candidate is added only when no row with the same name and number
                        // exists yet, counting both saved recipients and rows added earlier in
                        // this loop. Example: two source rows for Ann with number 111 add one row,
                        // and Ann with number 222 adds a second.
                        if (dtRecipient.AsEnumerable()
                                .Where(row => row.Field<string>("recipientName") == newRecipientRow["recipientName"].ToString() &&
                                            row.Field<string>("recipientNumber") == newRecipientRow["recipientNumber"].ToString()).Count() == 0)
                            dtRecipient.Rows.Add(newRecipientRow);
                    }
                }

                // The table is put back in session so that the checkbox, include-all and save
                // handlers work on the same rows.
                Session["dtRecipient"] = dtRecipient;
                grdRecipients.DataSource = dtRecipient;
                grdRecipients.DataBind();

                lblRecipientIncludedCount.Text = "Recipient Count: " + RecipientCount.ToString();
                btnRecipientSave.Visible = RecipientCount > 0;

                upRecipient.Update();
            }
            else if (surfaceId == 0 && utils.verifySession("Campaign"))
            {
                oCampaign campaign = (oCampaign)Session["Campaign"];
                DataTable dtRecipient = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCampaignRecipient), "campaignId,isIncluded", campaign.recId.ToString() + ",1", "recipientName", "pal_", false);

                Session["dtRecipient"] = dtRecipient;
                grdRecipients.DataSource = dtRecipient;
                grdRecipients.DataBind();

                lblRecipientIncludedCount.Text = "Recipient Count: " + RecipientCount.ToString();
                btnRecipientSave.Visible = RecipientCount > 0;

                upRecipient.Update();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Wraps a value as a SQL-style string literal for the IN lists above, doubling any embedded
    /// single quote. Null becomes an empty literal. Example: O'Neil becomes 'O''Neil'.
    /// </summary>
    private static string QuoteFilterValue(string value)
    {
        return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
    }

    /// <summary>
    /// Returns false when another campaign is due within 15 minutes of this one's send time, and
    /// shows the clash in the result banner. The send time is rebuilt from the date and time boxes
    /// exactly as SavePageFormValues does. Campaigns without a session recId, once-off sends and
    /// PROP-1 skip the check, so for them it returns true unless parsing fails.
    /// </summary>
    private bool ValidateCampaign()
    {
        bool returnOut = true;

        try
        {
            DateTime startDate = DateTime.Now;
            DateTime startTime = new DateTime();

            if (txbStartDate.Text != string.Empty)
                startDate = utils.formatStringToDate(txbStartDate.Text);
            if (txbTime.Text != string.Empty)
                startTime = Convert.ToDateTime(txbTime.Text);

            DateTime sentTime = startDate.Date.Add(startTime.TimeOfDay);

            int campaignId = 0;
            if (utils.verifySession("Campaign"))
                campaignId = ((oCampaign)Session["Campaign"]).recId;

            // we cannot allow sending 2 campaigns within 15 min of each other (once off messages and PROP-1 excepted)
            if (campaignId > 0 && !this.IsOnceOffMessage && handler.ReturnSetup(false).code != "PROP-1")
                foreach (oCampaign c in xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaign), "recId,~DATEONLYnextSend", "~<>" + campaignId.ToString() + "," + startDate.ToString("MM/dd/yyyy"), "", "pal_", false))
                {
                    DateTime sendDateForC = c.nextSend;

                    TimeSpan t = sendDateForC.Subtract(sentTime);

                    // Both bounds are strict, so campaigns exactly 15 minutes apart are allowed.
                    // Example: this campaign at 10:00 and another at 10:14 are 14 minutes apart
                    // and fail, while 10:15 or 09:45 passes. With several clashes the banner names
                    // the last one found.
                    if (t.TotalMinutes < 15 && t.TotalMinutes > -15)
                    {
                        returnOut = false;

                        pnlResult.Visible = true;
                        lblResult.Text = "Campaign (" + c.campaignTitle + " - " + c.nextSend.ToString("dd/MM/yyyy hh:mm tt") + ") already exists for that time slot";
                    }

                }
        }
        catch (Exception ex)
        {
            returnOut = false;
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }

        return returnOut;
    }

    /// <summary>
    /// Fills the recipient source dropdown with the active surfaces, narrowed by name for STUD-1
    /// and PROP-1, and puts a "select..." item with value 0 first. If the session campaign already
    /// has a source surface, that surface is selected and ddRecipientSurface_SelectedIndexChanged
    /// runs directly so its field lists and filters are rebuilt.
    /// </summary>
    private void BindSurfaces()
    {
        try
        {
            DataTable dt_surfaces = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurface), "isActive", "1", "surface", "pal_", false);

            if (handler.ReturnSetup(false).code == "STUD-1")
            {
                ArrayList allowedSurfaces = new ArrayList();
                allowedSurfaces.Add("Profiles");

                // CopyToDataTable throws InvalidOperationException when no row matches, and the
                // catch turns that into an /error redirect.
                DataTable filtered = (from row in dt_surfaces.AsEnumerable() where allowedSurfaces.Contains(row.Field<string>("name")) select row).CopyToDataTable();

                ddRecipientSurface.DataSource = filtered;
            }
            else if (handler.ReturnSetup(false).code == "PROP-1")
            {
                ArrayList allowedSurfaces = new ArrayList();
                allowedSurfaces.Add("Agents");
                allowedSurfaces.Add("Tenants");
                allowedSurfaces.Add("Landlords");

                DataTable filtered = (from row in dt_surfaces.AsEnumerable() where allowedSurfaces.Contains(row.Field<string>("name")) select row).CopyToDataTable();

                ddRecipientSurface.DataSource = filtered;
            }
            else
                ddRecipientSurface.DataSource = dt_surfaces;

            ddRecipientSurface.DataTextField = "surface";
            ddRecipientSurface.DataValueField = "recId";
            ddRecipientSurface.DataBind();
            ddRecipientSurface.Items.Insert(0, new ListItem("select...", "0"));

            if (utils.verifySession("Campaign"))
            {
                oCampaign campaign = (oCampaign)Session["Campaign"];

                if (ddRecipientSurface.Items.FindByValue(campaign.contactSourceSurface.ToString()) != null)
                {
                    ddRecipientSurface.Items.FindByValue(campaign.contactSourceSurface.ToString()).Selected = true;
                    // The handler is called with null arguments; it reads only the controls and
                    // the session, not sender or e.
                    ddRecipientSurface_SelectedIndexChanged(null, null);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region Page Events

    /// <summary>
    /// Work happens only on the first request; postbacks rely on ViewState and session. After the
    /// list is bound, session hand-offs are consumed: a calendar event opens a new reminder
    /// campaign, and a campaign parcel opens a once-off send. Each hand-off removes its session
    /// key, so a reload does not repeat it.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
            {
                BindCampaignData();
                BindTemplates();

                if (utils.verifySession("campaign"))
                {
                    oCampaign campaign = (oCampaign)Session["campaign"];
                }

                if (utils.verifySession("eventToCampaigns"))
                {
                    SetCampaignFromEvent();
                }

                if (utils.verifySession("campaignParcel"))
                {
                    SetCampaignFromParcel();
                }

                // PROP-1 relabels the page and swaps the new-campaign button for the template and
                // send buttons.
                if (handler.ReturnSetup(false).code == "PROP-1")
                {
                    lblControlSubTitle.Text = "Communication Templates";
                    btnAddTemplate.Visible = btnSendMessage.Visible = true;
                    btnNewCampaign.Visible = false;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens a once-off send to one contact taken from Session["campaignParcel"]. IsOnceOffMessage
    /// is set before btnNewCampaign_Click so the form is built in once-off mode. The single
    /// recipient lives only in the session table until btnSave_Click saves the session recipients
    /// whose recId is 0 against the new campaign. The recipient link and the message type are then
    /// locked so the recipient and type stay as given.
    /// </summary>
    private void SetCampaignFromParcel()
    {
        try
        {
            oCampaignParcel parcel = (oCampaignParcel)Session["campaignParcel"];

            IsOnceOffMessage = true;
            btnNewCampaign_Click(null, null);

            if (ddMessageType.Items.FindByValue(parcel.messageType.ToString()) != null)
                ddMessageType.SelectedValue = parcel.messageType.ToString();
            ToggleMessageTypes();

            // set recipient
            ArrayList colRecipients = new ArrayList();

            oCampaignRecipient recipient = new oCampaignRecipient();
            recipient.recipientName = parcel.name;

            // recipientNumber holds the email address for email and the mobile number for SMS; any
            // other type leaves it unset.
            if (parcel.messageType == 1)
                recipient.recipientNumber = parcel.email;
            else if (parcel.messageType == 2)
                recipient.recipientNumber = parcel.mobile;

            recipient.surfaceItemId = parcel.itemId;
            recipient.isIncluded = true;

            colRecipients.Add(recipient);

            // The list is turned into a DataTable so RecipientCount and btnSave_Click can read it
            // like the table GenerateRecipients builds.
            DataTable dtRecipient = utils.ConvertListToDataTable(colRecipients);
            Session["dtRecipient"] = dtRecipient;

            lblRecipientCount.Text = "Number of Recipients: " + dtRecipient.Rows.Count.ToString();

            // This is the same credit rule as BindRecipients: an SMS to more recipients than there
            // are available credits cannot be sent.
            if (ddMessageType.SelectedValue == "2")
                if (RecipientCount > SMSCredit.availableBalance)
                {
                    btnSave.Enabled = false;
                    lblRecipientCount.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    btnSave.Enabled = RecipientCount > 0;
                    lblRecipientCount.ForeColor = System.Drawing.Color.Empty;
                }
            else
            {
                btnSave.Enabled = RecipientCount > 0;
                lblRecipientCount.ForeColor = System.Drawing.Color.Empty;
            }

            btnSave.Text = "Send Now";
            lnkRecipients.Enabled = false;
            ddMessageType.Enabled = false;

            utils.disposeSession("campaignParcel");
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Turns the calendar event in Session["eventToCampaigns"] into a saved draft SMS reminder due
    /// one day before the event starts, with type 1, interval 1, and the event's contact mapping
    /// and filter. The campaign is saved before the form is populated so that it has a recId. That
    /// recId makes PopulatePageFormValues show the recipients block and lets the event's included
    /// contacts be stored as its recipients.
    /// </summary>
    private void SetCampaignFromEvent()
    {
        try
        {
            oCalendarEvent calendarEvent = (oCalendarEvent)Session["eventToCampaigns"];

            oCampaign campaign = new oCampaign();
            campaign.campaignTitle = "Reminder for " + calendarEvent.subject + " (created " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + ")";
            campaign.campaignType = 1;
            ddCampaignType.Items.Add(new ListItem("Appointment Reminder", "1"));

            // get the contact mapping
            foreach (oCalendarEventModule calM in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventModule), "calendarId", calendarEvent.calendarId.ToString(), "", "pal_", false))
            {
                foreach (oSurfaceField sf in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", calM.entityNameField.ToString(), "", "pal_", false))
                    campaign.contactNameField = sf.surfaceFieldName;

                foreach (oSurfaceField sf in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", calM.entityMobileField.ToString(), "", "pal_", false))
                    campaign.contactNumberField = sf.surfaceFieldName;

                campaign.contactSourceSurface = calM.entityId;
                campaign.filterField = calendarEvent.filterField;
                campaign.filterValue = calendarEvent.filterValue;
            }

            campaign.isDraft = true;
            campaign.isActive = true;
            campaign.isRecurring = false;
            campaign.interval = 1;
            campaign.messageType = 2;
            // Example: an event starting at 09:00 makes the reminder due at 09:00 on the previous
            // day.
            campaign.nextSend = calendarEvent.start.AddDays(-1);

            campaign.recId = xData.SaveTyped("recId", typeof(oCampaign), campaign, "pal_", false);

            TogglePanels("pnlCampaignPage");

            Session["CampaignId"] = campaign.recId;
            Session["Campaign"] = campaign;

            IncludeAll = false;

            PopulatePageFormValues(ref campaign);

            pnlSMSMessage.Visible = true;

            // Recipients
            ArrayList col_campaignRecipient = new ArrayList();

            // Only contacts marked as included on the event are copied, and each gets the campaign
            // id from Session["CampaignId"], set just above.
            foreach (oCalendarEventContact calContact in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventContact), "calendarEventId,isIncluded", calendarEvent.recId.ToString() + ",1", "", "pal_", false))
            {
                oCampaignRecipient recipient = new oCampaignRecipient();
                recipient.campaignId = Convert.ToInt32(Session["CampaignId"].ToString());
                recipient.surfaceItemId = calContact.contactSurfaceItemId;
                recipient.recipientName = calContact.recipientName;
                recipient.recipientNumber = calContact.recipientNumber;
                recipient.isIncluded = calContact.isIncluded;

                col_campaignRecipient.Add(recipient);
            }
            // The recipients are written before the table is read back, so the count below
            // reflects what was stored.
            xData.UpdateTypedCollection("recId", typeof(oCampaignRecipient), col_campaignRecipient, "pal_", false);

            DataTable dtRecipient = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCampaignRecipient), "campaignId,isIncluded", campaign.recId.ToString() + ",1", "recipientName", "pal_", false);
            Session["dtRecipient"] = dtRecipient;
            lblRecipientCount.Text = "Recipient Count: " + RecipientCount.ToString();

            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showRecipientModal", "$('#modRecipient').modal('hide');", true);

            // Unlike BindRecipients, this enables Save even with zero recipients, as long as the
            // credits allow.
            if (ddMessageType.SelectedValue == "2")
                if (RecipientCount > SMSCredit.availableBalance)
                {
                    btnSave.Enabled = false;
                    lblRecipientCount.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    btnSave.Enabled = true;
                    lblRecipientCount.ForeColor = System.Drawing.Color.Empty;
                }
            else
            {
                btnSave.Enabled = true;
                lblRecipientCount.ForeColor = System.Drawing.Color.Empty;
            }

            upCampaigns.Update();

            utils.disposeSession("eventToCampaigns");
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Resets the edit view for a blank campaign: CampaignId is 0 and the session campaign is
    /// removed, so saves take the insert path. Both body panels are hidden after
    /// PopulatePageFormValues, overriding ToggleMessageTypes, until a message type is chosen.
    /// Callers that want once-off mode set IsOnceOffMessage first and relabel Save afterwards,
    /// since this method sets its text to Save.
    /// </summary>
    protected void btnNewCampaign_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlCampaignPage");

            Session["CampaignId"] = 0;
            utils.disposeSession("Campaign");
            oCampaign campaign = new oCampaign();
            campaign.isActive = true;

            IncludeAll = false;

            PopulatePageFormValues(ref campaign);

            pnlEmailMessage.Visible = false;
            pnlSMSMessage.Visible = false;

            btnSave.Text = "Save";
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens a saved campaign using the list button's CommandArgument. The interval lookup runs
    /// before PopulatePageFormValues because once-off mode changes how the form is built, and only
    /// the first matching campaign and interval are used. Once-off campaigns get a Send button with
    /// the type and message type locked.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oCampaign campaign = new oCampaign();
        ArrayList col_campaign = new ArrayList();

        try
        {
            // The comparison is an exact type match, so a sender that subclasses LinkButton is
            // ignored.
            if (sender.GetType() == typeof(LinkButton))
            {
                int campaignId = int.Parse(((LinkButton)sender).CommandArgument);

                if (campaignId > 0)
                {
                    Session["CampaignId"] = campaignId;

                    col_campaign = xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaign), "recId", campaignId.ToString(), "", "pal_", false);

                    foreach (oCampaign item in col_campaign)
                    {
                        campaign = item;

                        // check to see if this is a once off message
                        foreach (oCampaignInterval ci in xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaignInterval), "recId", item.interval.ToString(), "", "pal_", false))
                        {
                            if (ci.interval == "Once Off")
                                IsOnceOffMessage = true;
                            break;
                        }

                        PopulatePageFormValues(ref campaign);

                        Session["Campaign"] = campaign;

                        break;
                    }

                    IncludeAll = false;

                    TogglePanels("pnlCampaignPage");
                    if (!IsOnceOffMessage)
                        btnSave.Text = "Save";
                    else
                    {
                        btnSave.Text = "Send";
                        ddCampaignType.Enabled = false;
                        ddMessageType.Enabled = false;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies a campaign as a new draft. recId is cleared and " (Cloned)" is appended to the title,
    /// the form is filled, and saveDraft(true) inserts the session copy. The source campaign's
    /// included recipients are then copied to the new id. If the insert fails, for example on a
    /// second clone of the same campaign whose title now exists, CampaignId stays 0 and no
    /// recipients are copied.
    /// </summary>
    protected void lnkClone_Click(object sender, EventArgs e)
    {
        oCampaign campaign = new oCampaign();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int campaignId = int.Parse(((LinkButton)sender).CommandArgument);

                if (campaignId > 0)
                {
                    Session["CampaignId"] = 0;

                    foreach (oCampaign item in xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaign), "recId", campaignId.ToString(), "", "pal_", false))
                    {
                        // reset vars
                        campaign = item;
                        campaign.recId = 0;
                        campaign.campaignTitle += " (Cloned)";

                        PopulatePageFormValues(ref campaign);

                        Session["Campaign"] = campaign;

                        break;
                    }

                    IncludeAll = false;

                    TogglePanels("pnlCampaignPage");

                    btnSave.Text = "Save";

                    saveDraft(true);

                    // clone the recipients, when the clone was saved
                    int campaignIdNew = Convert.ToInt32(Session["CampaignId"].ToString());
                    // The source's included recipients are loaded and pointed at the new id; they
                    // are written only when the clone was inserted.
                    List<oCampaignRecipient> colRecipients = xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaignRecipient), "campaignId,isIncluded", campaignId.ToString() + ",1", "", "pal_", false).Cast<oCampaignRecipient>().ToList();
                    colRecipients.ForEach(x => x.campaignId = campaignIdNew);

                    ArrayList col = new System.Collections.ArrayList(colRecipients);
                    if (campaignIdNew > 0)
                        xData.SaveTypedCollection("recId", typeof(oCampaignRecipient), col, "pal_", false);

                    // With campaignIdNew 0 this binds an empty recipient set.
                    BindRecipients(campaignIdNew);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the form as a draft. A session campaign with a recId is updated in place. Otherwise a
    /// new record is inserted, starting from the session campaign for clones or from a blank
    /// oCampaign, and the insert is refused when another campaign already has the same title. A
    /// successful insert stores the new id in session and repopulates the form, which brings up the
    /// recipients block.
    /// </summary>
    private void saveDraft(bool isClone = false)
    {
        oCampaign campaign = new oCampaign();

        try
        {
            if (utils.verifySession("Campaign") && ((oCampaign)Session["Campaign"]).recId > 0)
            {
                campaign = (oCampaign)Session["Campaign"];

                campaign.isDraft = true;
                SavePageFormValues(ref campaign);
                if (Response.RedirectLocation != null) return; // the form could not be read: on the way to /error

                if (xData.UpdateTyped("recId", campaign.recId.ToString(), typeof(oCampaign), campaign, "pal_", false))
                {
                    Session["CampaignId"] = campaign.recId;
                    Session["Campaign"] = campaign;

                    BindCampaignData();

                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                if (utils.verifySession("Campaign") && isClone)
                    campaign = (oCampaign)Session["Campaign"];

                SavePageFormValues(ref campaign);
                if (Response.RedirectLocation != null) return; // the form could not be read: on the way to /error
                
                // Inserted drafts need a unique title. A duplicate leaves nothing saved and only
                // shows the banner.
                if (!xData.VerifyExists("recId", typeof(oCampaign), "campaignTitle", campaign.campaignTitle, "", "pal_", false))
                {
                    campaign.dateSaved = DateTime.Now;
                    campaign.isDraft = true;

                    oUser user = handler.ReturnUser();
                    campaign.createdBy = user.recId;

                    campaign.recId = xData.SaveTyped("recId", typeof(oCampaign), campaign, "pal_", false);

                    if (campaign.recId > 0)
                    {
                        Session["CampaignId"] = campaign.recId;
                        Session["Campaign"] = campaign;

                        BindCampaignData();

                        PopulatePageFormValues(ref campaign);

                        pnlResult.Visible = true;
                        lblResult.Text = "the Campaign was created successfully.";
                    }
                }
                else
                {
                    pnlResult.Visible = true;
                    lblResult.Text = "A campaign with this title already exists on the system";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deletes the campaign whose id is the button's CommandArgument and rebinds the list. When the
    /// delete reports false, nothing changes and no message is shown.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int campaignId = int.Parse(((LinkButton)sender).CommandArgument);

                if (xData.DeleteTyped("recId", campaignId.ToString(), typeof(oCampaign), "pal_", false))
                {
                    BindCampaignData();

                    pnlResult.Visible = true;
                    lblResult.Text = "the selected Campaign was deleted successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Leaves the edit view and clears the session campaign and once-off mode, so the next form
    /// opens as a normal campaign.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["CampaignId"] = 0;
            utils.disposeSession("Campaign");
            IsOnceOffMessage = false;
            BindCampaignData();
            TogglePanels("pnlCampaignList");
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the form as a live, non-draft campaign once ValidateCampaign passes. An existing
    /// session campaign is updated; otherwise a new one is inserted, and a once-off send may reuse
    /// an existing title. For a new once-off send, the session recipients are saved against the new
    /// campaign id, which is how parcel and send-message recipients reach the database.
    /// lnkRecipients_Click also calls this with null arguments under PROP-1.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oCampaign campaign = new oCampaign();

        try
        {
            if (ValidateCampaign())
            {
                if (utils.verifySession("Campaign") && ((oCampaign)Session["Campaign"]).recId > 0)
                {
                    campaign = (oCampaign)Session["Campaign"];

                    // established this is not a draft; either pending or sent
                    campaign.isDraft = false;

                    SavePageFormValues(ref campaign);
                    if (Response.RedirectLocation != null) return; // the form could not be read: on the way to /error

                    if (xData.UpdateTyped("recId", campaign.recId.ToString(), typeof(oCampaign), campaign, "pal_", false))
                    {
                        Session["CampaignId"] = campaign.recId;
                        Session["Campaign"] = campaign;

                        BindCampaignData();

                        pnlResult.Visible = true;

                        if (this.IsOnceOffMessage)
                            lblResult.Text = "your message has been queued";
                        else
                            lblResult.Text = "your changes were updated successfully.";
                    }
                }
                else
                {
                    SavePageFormValues(ref campaign);
                    if (Response.RedirectLocation != null) return; // the form could not be read: on the way to /error
                    // A once-off send skips the unique-title rule, so repeated messages with one
                    // title are allowed.
                    if (!xData.VerifyExists("recId", typeof(oCampaign), "campaignTitle", campaign.campaignTitle, "", "pal_", false) || this.IsOnceOffMessage)
                    {
                        campaign.dateSaved = DateTime.Now;

                        // established that it is not a draft either pending or sent
                        campaign.isDraft = false;

                        oUser user = handler.ReturnUser();
                        campaign.createdBy = user.recId;

                        campaign.recId = xData.SaveTyped("recId", typeof(oCampaign), campaign, "pal_", false);

                        if (campaign.recId > 0)
                        {
                            Session["CampaignId"] = campaign.recId;
                            Session["Campaign"] = campaign;

                            BindCampaignData();

                            if (this.IsOnceOffMessage)
                            {
                                if (utils.verifySession("dtRecipient"))
                                {
                                    // Rows already saved, with a non-zero recId, are skipped. The
                                    // others are inserted and receive their new recId on the
                                    // in-memory object.
                                    foreach (oCampaignRecipient r in utils.ConvertDataTableToList((DataTable)Session["dtRecipient"], typeof(oCampaignRecipient)))
                                    {
                                        r.campaignId = campaign.recId;

                                        if (r.recId == 0)
                                            r.recId = xData.SaveTyped("recId", typeof(oCampaignRecipient), r, "pal_", false);
                                    }
                                }

                                lblResult.Text = "your message has been queued";
                                lnkRecipients.Enabled = true;
                            }
                            else
                                lblResult.Text = "the Campaign was created successfully.";

                            pnlResult.Visible = true;

                            // The form is refilled from the saved campaign so that its status and
                            // recipients block reflect the new record.
                            PopulatePageFormValues(ref campaign);
                        }
                    }
                    else
                    {
                        pnlResult.Visible = true;
                        lblResult.Text = "A campaign with this title already exists on the system";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    private void SendOnceOff(oCampaign campaign)
    {
        try
        {
            if (txbMessageSMS.Value != string.Empty)
            {
                foreach (oCampaignRecipient r in xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaignRecipient), "campaignId", campaign.recId.ToString(), "", "pal_", false))
                    if (r.recipientNumber != string.Empty)
                    {
                        lblResultSMSTest.Visible = true;

                        if (txtMobileNumbers.Value.Contains(",")) // multiple
                        {
                            int returnValue = xSendEasy.SendSMSBatch(handler.ReturnConfigAppSetting("smsU"), handler.ReturnConfigAppSetting("smsP"), txtMobileNumbers.Value.Split(char.Parse(",")), txbMessageSMS.Value, "", "", "", "", "", "");

                            if (returnValue < 0)
                                lblResultSMSTest.Text = "SMS Failed: " + xSendEasy.ReturnErrorDetail(returnValue);
                            else
                                lblResultSMSTest.Text = "SMS Test message was sent successfully.";
                        }
                        else // single
                        {
                            long returnValue = xSendEasy.SendSMS(handler.ReturnConfigAppSetting("smsU"), handler.ReturnConfigAppSetting("smsP"), txtMobileNumbers.Value, txbMessageSMS.Value, "", "", "", "", "", "");

                            if (returnValue < 0)
                                lblResultSMSTest.Text = "SMS Failed: " + xSendEasy.ReturnErrorDetail(Convert.ToInt32(returnValue));
                            else
                                lblResultSMSTest.Text = "SMS Test message was sent successfully.";
                        }
                    }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnDraft_Click(object sender, EventArgs e)
    {
        saveDraft();
    }

    /// <summary>
    /// Choosing type value 1 replaces the SMS text with a reminder template whose braced
    /// placeholders are kept as written; other types keep the current text.
    /// </summary>
    protected void ddCampaignType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddCampaignType.SelectedValue == "1")
                txbMessageSMS.Value = "Dear {name}, this is just a reminder of your appointment with {customer} tomorrow, {startDate} at {startTime}.See you then.";
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void ddMessageType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            ToggleMessageTypes();
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the chosen template's content into the email editor. The None Selected item (0) leaves
    /// the editor as it is.
    /// </summary>
    protected void ddEmailTemplate_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddEmailTemplate.SelectedValue != "0")
            {
                ArrayList col_temp = new ArrayList();
                foreach (oTemplate item in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "recId", ddEmailTemplate.SelectedValue, "", "pal_", false))
                {
                    edEmailMessage.Content = item.templateContent;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Sends the current editor content to the addresses typed in the test box, with the title as
    /// the subject. Nothing is sent when either the body or the address box is empty.
    /// </summary>
    protected void lnkSendEmailTest_Click(object sender, EventArgs e)
    {
        try
        {
            if (edEmailMessage.Content != string.Empty && txtTestEmails.Value != string.Empty)
            {
                oEmail m_Message = new oEmail();
                m_Message.Subject = txtTitle.Value;
                m_Message.Body = edEmailMessage.Content;
                // Relative /images sources are made absolute with the WebAddy setting, and
                // {WebAddress} is replaced by the same setting, so images and links resolve
                // outside the site.
                m_Message.Body = m_Message.Body.Replace("src=\"/images", "src=\"" + handler.ReturnConfigAppSetting("WebAddy") + "/images");
                m_Message.Body = m_Message.Body.Replace("{WebAddress}", handler.ReturnConfigAppSetting("WebAddy"));

                m_Message.toAddress = txtTestEmails.Value;
                m_Message.fromAddress = handler.ReturnConfigAppSetting("from");

                bool blnMailSent = framework_library.communication.SendAnEmail(m_Message, "");

                lblResultEmailTest.Visible = true;
                if (blnMailSent)
                    lblResultEmailTest.Text = "Email Test message was sent successfully.";
                else
                    lblResultEmailTest.Text = "Email Test message failed to send.";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Sends the SMS text to the typed test numbers. A comma switches to the batch call with the
    /// numbers split on commas; otherwise a single number is sent. Example: "111,222" goes out as a
    /// batch of two.
    /// </summary>
    protected void lnkSendTextSMS_Click(object sender, EventArgs e)
    {
        try
        {
            if (txbMessageSMS.Value != string.Empty && txtMobileNumbers.Value != string.Empty)
            {
                lblResultSMSTest.Visible = true;

                if (txtMobileNumbers.Value.Contains(",")) // multiple
                {
                    int returnValue = xSendEasy.SendSMSBatch(handler.ReturnConfigAppSetting("smsU"), handler.ReturnConfigAppSetting("smsP"), txtMobileNumbers.Value.Split(char.Parse(",")), txbMessageSMS.Value, "", "", "", "", "", "");

                    // A negative result from either call means failure, and its text comes from
                    // ReturnErrorDetail. The single call's long result is narrowed to int for that
                    // lookup.
                    if (returnValue < 0)
                        lblResultSMSTest.Text = "SMS Failed: " + xSendEasy.ReturnErrorDetail(returnValue);
                    else
                        lblResultSMSTest.Text = "SMS Test message was sent successfully.";
                }
                else // single
                {
                    long returnValue = xSendEasy.SendSMS(handler.ReturnConfigAppSetting("smsU"), handler.ReturnConfigAppSetting("smsP"), txtMobileNumbers.Value, txbMessageSMS.Value, "", "", "", "", "", "");

                    if (returnValue < 0)
                        lblResultSMSTest.Text = "SMS Failed: " + xSendEasy.ReturnErrorDetail(Convert.ToInt32(returnValue));
                    else
                        lblResultSMSTest.Text = "SMS Test message was sent successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens the recipient modal for editing. Under PROP-1 the title, message type, date and time
    /// must be set, and btnSave_Click runs first so the campaign exists before its recipients are
    /// generated. MessageType then sets the number label, ReadonlyRecipients is cleared so the
    /// checkboxes work, and BindSurfaces and GenerateRecipients fill the modal before the startup
    /// script shows it.
    /// </summary>
    protected void lnkRecipients_Click(object sender, EventArgs e)
    {
        // PROP-1 specific - create the campaign first

        if (handler.ReturnSetup(false).code == "PROP-1")
        {
            if (txtTitle.Value == string.Empty)
            {
                pnlResult.Visible = true;
                lblResult.Text = "please set a valid title before selecting recipients";
                return;
            }

            // check that message Type is selected
            if (ddMessageType.SelectedValue == "0")
            {
                pnlResult.Visible = true;
                lblResult.Text = "please select a valid message type before selecting recipients";
                return;
            }

            // check that message time & date are selected
            if (txbStartDate.Text == string.Empty || txbTime.Text == string.Empty)
            {
                pnlResult.Visible = true;
                lblResult.Text = "please select a valid date and time before selecting recipients";
                return;
            }

            pnlResult.Visible = false;
            btnSave_Click(null, null);

            // PROP-1 has no standard filter, so that area is hidden.
            divFilterStandard.Visible = false;
        }

        if (MessageType == "email")
            lblRecipientNumber.Text = "Contact Email";
        else if (MessageType == "sms")
            lblRecipientNumber.Text = "Contact Number";

        ReadonlyRecipients = false;

        divRecipientsFilter.Visible = !ReadonlyRecipients;
        BindSurfaces();
        GenerateRecipients();

        upRecipient.Update();
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showRecipientModal", "$('#modRecipient').modal('show');", true);
    }

    /// <summary>
    /// Rebuilds the number, name and filter controls for the chosen surface, then restores the
    /// session campaign's saved choices. BindSurfaces also calls it directly with null arguments.
    /// Which number fields are offered depends on MessageType: numeric-validated fields for SMS and
    /// email-validated fields for email. When MessageType is neither, the number list keeps its
    /// previous items.
    /// </summary>
    protected void ddRecipientSurface_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddRecipientSurface.SelectedValue != null)
            {
                DataTable dt_fieldsN;
                DataTable dt_fields;

                if (MessageType == "sms")
                {
                    dt_fieldsN = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,validationType,surfaceId", "1," + ((int)enValidationTypes.NUMERIC).ToString() + "," + ddRecipientSurface.SelectedValue, "surfaceFieldName", "pal_", false);

                    // Outside PROP-1, type 29 fields on the surface are also offered. For each
                    // such field, its own row is merged in once for every related field that
                    // passes the numeric lookup.
                    if (handler.ReturnSetup(false).code != "PROP-1")
                    {
                        // get all related fields (we need to know type)
                        foreach (oSurfaceField sf in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "isActive,surfaceFieldTypeId,surfaceId", "1,29," + ddRecipientSurface.SelectedValue, "surfaceFieldName", "pal_", false))
                        {
                            // get the actual fields
                            ArrayList col_Rel_Fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId,validationType", sf.relationalFields + "," + ((int)enValidationTypes.NUMERIC).ToString(), "", "pal_", false);

                            foreach (oSurfaceField sfRF in col_Rel_Fields)
                            {
                                // get datatable
                                dt_fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "recId", sf.recId.ToString(), "", "pal_", false);

                                // merge values
                                dt_fieldsN.Merge(dt_fields);
                            }
                        }
                    }

                    ddRecipientNumber.DataSource = dt_fieldsN;
                    ddRecipientNumber.DataTextField = "surfaceFieldDisplay";
                    ddRecipientNumber.DataValueField = "surfaceFieldName";
                    ddRecipientNumber.DataBind();
                    ddRecipientNumber.Items.Insert(0, new ListItem("select...", "0"));
                }
                else if (MessageType == "email")
                {
                    dt_fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,validationType,surfaceId", "1," + ((int)enValidationTypes.EMAIL).ToString() + "," + ddRecipientSurface.SelectedValue, "surfaceFieldName", "pal_", false);

                    // This is the same merge for email, using the email validation type.
                    if (handler.ReturnSetup(false).code != "PROP-1")
                    {
                        // get all related fields (we need to know type)
                        foreach (oSurfaceField sf in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "isActive,surfaceFieldTypeId,surfaceId", "1,29," + ddRecipientSurface.SelectedValue, "surfaceFieldName", "pal_", false))
                        {
                            // get the actual fields
                            ArrayList col_Rel_Fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId,validationType", sf.relationalFields + "," + ((int)enValidationTypes.EMAIL).ToString(), "", "pal_", false);

                            foreach (oSurfaceField sfRF in col_Rel_Fields)
                            {
                                // get datatable
                                DataTable dt_rel_fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "recId", sf.recId.ToString(), "", "pal_", false);

                                // merge values
                                dt_fields.Merge(dt_rel_fields);
                            }
                        }
                    }

                    ddRecipientNumber.DataSource = dt_fields;
                    ddRecipientNumber.DataTextField = "surfaceFieldDisplay";
                    ddRecipientNumber.DataValueField = "surfaceFieldName";
                    ddRecipientNumber.DataBind();
                    ddRecipientNumber.Items.Insert(0, new ListItem("select...", "0"));
                }

                // get the fields
                DataTable dt_name_fields;
                // The name candidates use a field-type criterion that differs between PROP-1 and
                // the other setups; the name criterion is shared.
                if (handler.ReturnSetup(false).code == "PROP-1") // set for prop
                    dt_name_fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceFieldTypeId,surfaceId,surfaceFieldName", "1,3," + ddRecipientSurface.SelectedValue + ",~%name", "surfaceFieldName", "pal_", false);
                else // set for all others
                    dt_name_fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceFieldTypeId,surfaceId,surfaceFieldName", "1,~()3|29," + ddRecipientSurface.SelectedValue + ",~%name", "surfaceFieldName", "pal_", false);
                
                ddRecipientName.DataSource = dt_name_fields;
                ddRecipientName.DataTextField = "surfaceFieldDisplay";
                ddRecipientName.DataValueField = "surfaceFieldName";
                ddRecipientName.DataBind();
                ddRecipientName.Items.Insert(0, new ListItem("select...", "0"));

                // STUD-1 uses the school and intake-year lists instead of the standard filter. The
                // schools come from the active Schools lookup category, where the last matching
                // category wins, and the display text serves as both text and value.
                if (handler.ReturnSetup(false).code == "STUD-1")
                {
                    divFilterStandard.Visible = false;
                    divFilterPRINORA.Visible = true;

                    // bind the Schools
                    int categoryId = 0;
                    foreach (oSurfaceLookupCategory lookupCat in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "lookupCategory,isActive", "Schools,1", "", "pal_", false))
                        categoryId = lookupCat.recId;

                    DataTable dtSchools = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookup), "categoryId,isActive", categoryId.ToString() + ",1", "sequence", "pal_", false);
                    lstRecipientFilterSchool.DataSource = dtSchools;
                    lstRecipientFilterSchool.DataTextField = "display";
                    lstRecipientFilterSchool.DataValueField = "display";
                    lstRecipientFilterSchool.DataBind();

                    // bind the Intake Years
                    lstRecipientFilterIntakeYear.Items.Clear();
                    // Intake years run from 2010 to the current year, and the five most recent get
                    // the labels shown in the code. Example: in year Y, Y-4 shows (Grade 8) and Y
                    // itself shows (Grade 12), while each item's value stays the bare year.
                    for (int year = 2010; year <= DateTime.Now.Year; year++)
                    {
                        string display = year.ToString();
                        if (year == DateTime.Now.Year - 4)
                            display = year.ToString() + " (Grade 8)";
                        if (year == DateTime.Now.Year - 3)
                            display = year.ToString() + " (Grade 9)";
                        if (year == DateTime.Now.Year - 2)
                            display = year.ToString() + " (Grade 10)";
                        if (year == DateTime.Now.Year - 1)
                            display = year.ToString() + " (Grade 11)";
                        if (year == DateTime.Now.Year)
                            display = year.ToString() + " (Grade 12)";

                        lstRecipientFilterIntakeYear.Items.Add(new ListItem(display, year.ToString()));
                    }
                }
                else if (handler.ReturnSetup(false).code == "PROP-1")
                {
                    divFilterStandard.Visible = false;
                    divFilterPRINORA.Visible = false;
                }
                else
                {
                    // Other setups offer the surface's type 6 fields as filter fields, keyed by
                    // surfaceFieldName.
                    divFilterStandard.Visible = true;
                    divFilterPRINORA.Visible = false;
                    // set filters for standard
                    dt_fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceFieldTypeId,surfaceId", "1,6," + ddRecipientSurface.SelectedValue, "surfaceFieldName", "pal_", false);
                    ddRecipientFilter.DataSource = dt_fields;
                    ddRecipientFilter.DataTextField = "surfaceFieldName";
                    ddRecipientFilter.DataValueField = "surfaceFieldName";
                    ddRecipientFilter.DataBind();
                    ddRecipientFilter.Items.Insert(0, new ListItem("select...", "0"));
                }

                // Saved selections are restored only for items that still exist; FindByValue
                // returns null otherwise.
                if (utils.verifySession("Campaign"))
                {
                    oCampaign campaign = (oCampaign)Session["Campaign"];

                    if (ddRecipientNumber.Items.FindByValue(campaign.contactNumberField) != null)
                        ddRecipientNumber.Items.FindByValue(campaign.contactNumberField).Selected = true;

                    if (ddRecipientName.Items.FindByValue(campaign.contactNameField) != null)
                        ddRecipientName.Items.FindByValue(campaign.contactNameField).Selected = true;

                    if (handler.ReturnSetup(false).code == "STUD-1")
                    {
                        // filterValue is split on the pipe written by GenerateRecipients. Part 0
                        // holds schools and part 1 holds intake years, each comma separated with
                        // its quotes stripped. Example: "'A','B'|'Y1'" reselects schools A and B
                        // and year Y1, and GenerateRecipients then rebuilds the candidates from
                        // them.
                        int i = 0;
                        // explode filter value into variables
                        foreach (string param in campaign.filterValue.Split(char.Parse("|")))
                        {
                            foreach (string f in param.Split(char.Parse(",")))
                            {
                                switch (i)
                                {
                                    case 0:
                                        if (lstRecipientFilterSchool.Items.FindByValue(f.Replace("'", "")) != null)
                                            lstRecipientFilterSchool.Items.FindByValue(f.Replace("'", "")).Selected = true;
                                        break;
                                    case 1:
                                        if (lstRecipientFilterIntakeYear.Items.FindByValue(f.Replace("'", "")) != null)
                                            lstRecipientFilterIntakeYear.Items.FindByValue(f.Replace("'", "")).Selected = true;
                                        break;
                                }
                            }
                            i++;
                        }

                        GenerateRecipients();
                    }
                    else
                    {
                        // standard
                        if (ddRecipientFilter.Items.FindByValue(campaign.filterField) != null)
                        {
                            ddRecipientFilter.Items.FindByValue(campaign.filterField).Selected = true;
                            ddRecipientFilter_SelectedIndexChanged(null, null);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the possible values for the chosen filter field, using the first field found with that
    /// surfaceFieldName. Fields with a custom source are filled from a SELECT assembled from the
    /// field's relational settings; the others from the active lookup rows of the field's category.
    /// The session campaign's saved values are then reselected by value.
    /// </summary>
    protected void ddRecipientFilter_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            string surfaceFieldName = ddRecipientFilter.SelectedValue;
            if (surfaceFieldName != "0")
            {
                oSurfaceField surfaceField = (oSurfaceField)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", surfaceFieldName, "", "pal_", false)[0];

                if (surfaceField.isCustomSource)
                {
                    string fieldAdditonal = string.Empty;
                    // The relational field names are joined into one concatenated display
                    // expression. Example: firstName,lastName becomes firstName + ' ' + lastName,
                    // which is selected AS Display.
                    foreach (string f in surfaceField.relationalFields.Split(char.Parse(",")))
                        if (fieldAdditonal == string.Empty)
                            fieldAdditonal = f;
                        else
                            fieldAdditonal = fieldAdditonal + " + ' ' + " + f;

                    // The result has the shape Select relationalValues, display AS Display FROM
                    // relationalObject, with WHERE and ORDER By added only when those settings are
                    // non-empty.
                    string script = "Select " + surfaceField.relationalValues + ", " + fieldAdditonal + " AS Display FROM " + surfaceField.relationalObject + " ";

                    if (surfaceField.relationalWhere != string.Empty)
                        script = script + "WHERE " + surfaceField.relationalWhere + " ";
                    if (surfaceField.relationalOrderBy != string.Empty)
                        script = script + "ORDER By " + surfaceField.relationalOrderBy + " ";

                    DataTable dt_f = xData.GetCustomTypedTable(script, false);
                    lstRecipientFilterValue.DataSource = dt_f;
                    lstRecipientFilterValue.DataTextField = "Display";
                    lstRecipientFilterValue.DataValueField = surfaceField.relationalValues;
                    lstRecipientFilterValue.DataBind();
                    lstRecipientFilterValue.Items.Insert(0, new ListItem("select", "0"));
                }
                else
                {
                    // The field is looked up again here to read its lookupCategory.
                    int lookupCategory = ((oSurfaceField)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", surfaceFieldName, "", "pal_", false)[0]).lookupCategory;
                    DataTable dt_f = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookup), "categoryId,isActive", lookupCategory.ToString() + ",1", "sequence", "pal_", false);
                    lstRecipientFilterValue.DataSource = dt_f;
                    lstRecipientFilterValue.DataTextField = "display";
                    lstRecipientFilterValue.DataValueField = "display";
                    lstRecipientFilterValue.DataBind();
                    lstRecipientFilterValue.Items.Insert(0, new ListItem("select..."));
                }

                if (utils.verifySession("Campaign"))
                {
                    oCampaign campaign = (oCampaign)Session["Campaign"];

                    // Saved values are quoted and comma separated; the quotes are stripped before
                    // matching against item values.
                    foreach (string f in campaign.filterValue.Split(char.Parse(",")))
                        if (lstRecipientFilterValue.Items.FindByValue(f.Replace("'", "")) != null)
                            lstRecipientFilterValue.Items.FindByValue(f.Replace("'", "")).Selected = true;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
        
    protected void btnGenerate_Click(object sender, EventArgs e)
    {
        GenerateRecipients();
    }

    /// <summary>
    /// Persists the modal's choices. Every recipient currently included for the campaign is first
    /// marked as excluded, then each ticked row of the session table is written as a new
    /// oCampaignRecipient carrying the campaign id, so unticked rows drop out. The Save button then
    /// follows the same credit rule as SetCampaignFromEvent, and the modal is closed.
    /// </summary>
    protected void btnRecipientSave_Click(object sender, EventArgs e)
    {
        try
        {
            ArrayList col_campaignRecipient = new ArrayList();
            ArrayList col_campaignRecipients = new ArrayList();

            oCampaign campaign = new oCampaign();

            string nameValue = ddRecipientName.SelectedValue;
            string numberValue = ddRecipientNumber.SelectedValue;

            if (utils.verifySession("Campaign"))
            {
                campaign = (oCampaign)Session["Campaign"];
                col_campaignRecipient = xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaignRecipient), "campaignId,isIncluded", campaign.recId.ToString() + ",1", "", "pal_", false);

                if (col_campaignRecipient.Count > 0)
                {
                    foreach (oCampaignRecipient cr in col_campaignRecipient)
                        cr.isIncluded = false;

                    // Existing rows are only marked as excluded, not deleted, so earlier
                    // recipients remain as excluded records.
                    xData.UpdateTypedCollection("recId", typeof(oCampaignRecipient), col_campaignRecipient, "pal_", false);
                }
            }

            // Session["dtRecipient"] must hold the table built by GenerateRecipients or
            // BindRecipients.
            foreach (DataRow r in ((DataTable)Session["dtRecipient"]).Rows)
                if (r["isIncluded"].ToString() == "True")
                {
                    oCampaignRecipient recipient = new oCampaignRecipient();
                    recipient.campaignId = campaign.recId;
                    recipient.recipientName = r["recipientName"].ToString();
                    recipient.recipientNumber = r["recipientNumber"].ToString();
                    recipient.isIncluded = true;
                    recipient.surfaceItemId = Convert.ToInt32(r["surfaceItemId"].ToString());

                    col_campaignRecipients.Add(recipient);
                }

            xData.UpdateTypedCollection("recId", typeof(oCampaignRecipient), col_campaignRecipients, "pal_", false);

            lblRecipientCount.Text = "Recipient Count: " + RecipientCount.ToString();

            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showRecipientModal", "$('#modRecipient').modal('hide');", true);

            if (ddMessageType.SelectedValue == "2")
                if (RecipientCount > SMSCredit.availableBalance)
                {
                    btnSave.Enabled = false;
                    lblRecipientCount.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    btnSave.Enabled = true;
                    lblRecipientCount.ForeColor = System.Drawing.Color.Empty;
                }
            else
            {
                btnSave.Enabled = true;
                lblRecipientCount.ForeColor = System.Drawing.Color.Empty;
            }

            upCampaigns.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Flips IncludeAll and sets every row of the session table to match, so the header link
    /// alternates between include all and exclude all. The grid is then rebound, and the count and
    /// the Save button are refreshed.
    /// </summary>
    protected void lnkIncludeAll_Click(object sender, EventArgs e)
    {
        try
        {
            LinkButton lnk = (LinkButton)sender;
            DataTable dt = (DataTable)Session["dtRecipient"];

            if (IncludeAll)
            {
                IncludeAll = false;
                foreach (DataRow r in dt.Rows)
                    r["isIncluded"] = false;
            }
            else
            {
                IncludeAll = true;
                foreach (DataRow r in dt.Rows)
                    r["isIncluded"] = true;
            }

            Session["dtRecipient"] = dt;

            grdRecipients.DataSource = dt;
            grdRecipients.DataBind();
            
            lnk.Text = IncludeAll ? "exclude all" : "include all";

            lblRecipientIncludedCount.Text = "Recipient Count: " + RecipientCount.ToString();
            btnRecipientSave.Visible = RecipientCount > 0;
            upRecipient.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Controls[0] is the header item, so this expects the repeater to render a header that
    /// contains lnkIncludeAll.
    /// </summary>
    protected void rptRecipient_PreRender(object sender, EventArgs e)
    {
        Repeater rpt = (Repeater)sender;
        LinkButton lnk = (LinkButton)rpt.Controls[0].Controls[0].FindControl("lnkIncludeAll");

        lnk.Text = IncludeAll ? "exclude all" : "include all";
    }

    /// <summary>
    /// Sets the link text as the header item is created, matching the PreRender handler.
    /// </summary>
    protected void rptRecipient_ItemCreated(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Header)
        {
            LinkButton lnk = (LinkButton)e.Item.FindControl("lnkIncludeAll");
            lnk.Text = IncludeAll ? "exclude all" : "include all";
        }
    }

    /// <summary>
    /// Applies one checkbox to the session table. The checkbox's parent is its cell and its
    /// grandparent the GridViewRow, which gives the row index. The table row is then found by
    /// recId, name and number, because every unsaved candidate shares recId 0. Example: candidate
    /// Ann with number 111 matches "recId = 0 AND recipientName = 'Ann' AND recipientNumber =
    /// '111'".
    /// </summary>
    protected void chkIncluded_CheckedChanged(object sender, EventArgs e)
    {
        int rowIndex = ((GridViewRow)((CheckBox)sender).Parent.Parent).RowIndex;
        CheckBox chk = (CheckBox)grdRecipients.Rows[rowIndex].FindControl("chkIncluded");
        Label lblId = (Label)grdRecipients.Rows[rowIndex].FindControl("lblId");
        Label lblName = (Label)grdRecipients.Rows[rowIndex].FindControl("lblName");
        Label lblNumber = (Label)grdRecipients.Rows[rowIndex].FindControl("lblNumber");

        DataTable dt = (DataTable)Session["dtRecipient"];

        // Quotes are doubled so that names such as O'Neil stay valid inside the Select expression.
        dt.Select("recId = " + lblId.Text + " AND recipientName = '" + lblName.Text.Replace("'", "''") + "' AND recipientNumber = '" + lblNumber.Text.Replace("'", "''") + "'")[0]["isIncluded"] = chk.Checked;

        Session["dtRecipient"] = dt;

        grdRecipients.DataSource = dt;

        lblRecipientIncludedCount.Text = "Recipient Count: " + RecipientCount.ToString();
        btnRecipientSave.Visible = RecipientCount > 0;
        upRecipient.Update();
    }

    /// <summary>
    /// Shows a campaign's recipients read-only from the list. ReadonlyRecipients is set before the
    /// bind calls so that grdRecipients_RowCreated disables the checkboxes as the rows are built,
    /// and the filter area is hidden.
    /// </summary>
    protected void lnkRecipientList_Click(object sender, EventArgs e)
    {
        oCampaign campaign = new oCampaign();
        ArrayList col_campaign = new ArrayList();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int campaignId = int.Parse(((LinkButton)sender).CommandArgument);

                if (campaignId > 0)
                {
                    Session["CampaignId"] = campaignId;

                    col_campaign = xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaign), "recId", campaignId.ToString(), "", "pal_", false);

                    foreach (oCampaign item in col_campaign)
                    {
                        campaign = item;
                        Session["Campaign"] = campaign;
                        break;
                    }

                    ReadonlyRecipients = true;
                    BindSurfaces();
                    GenerateRecipients();

                    divRecipientsFilter.Visible = !ReadonlyRecipients;

                    upRecipient.Update();

                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showRecipientModal", "$('#modRecipient').modal('show');", true);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// A GridView's first child control is its table, and that table's first row is the header
    /// holding lnkIncludeAll. The link is hidden in read-only mode, and nothing runs when the grid
    /// has no data rows.
    /// </summary>
    protected void grdRecipients_PreRender(object sender, EventArgs e)
    {
        if (grdRecipients.Rows.Count > 0)
        {
            LinkButton lnk = (LinkButton)grdRecipients.Controls[0].Controls[0].FindControl("lnkIncludeAll");
            lnk.Text = IncludeAll ? "exclude all" : "include all";
            lnk.Visible = !ReadonlyRecipients;
        }
    }

    /// <summary>
    /// Setting TableSection makes the grid render thead, tbody and tfoot elements, and the data-row
    /// checkboxes follow ReadonlyRecipients.
    /// </summary>
    protected void grdRecipients_RowCreated(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.Header)
            e.Row.TableSection = TableRowSection.TableHeader;

        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            e.Row.TableSection = TableRowSection.TableBody;
            CheckBox chk = (CheckBox)e.Row.FindControl("chkIncluded");
            chk.Enabled = !ReadonlyRecipients;
        }
        if (e.Row.RowType == DataControlRowType.Footer)
            e.Row.TableSection = TableRowSection.TableFooter;
    }

    /// <summary>
    /// Starts a once-off send. The session recipient table is dropped first so that no earlier
    /// candidates are saved with it. The blank form is then built in once-off mode, and Save is
    /// relabelled Send Now after btnNewCampaign_Click set it to Save.
    /// </summary>
    protected void btnSendMessage_Click(object sender, EventArgs e)
    {
        // set recipients clear
        utils.disposeSession("dtRecipient");
        IsOnceOffMessage = true;
        btnNewCampaign_Click(null, null);
        btnSave.Text = "Send Now";
    }

    /// <summary>
    /// Shows the stored body and title of the campaign behind a log row in the message modal. If no
    /// campaign matches, the modal opens with the previous text.
    /// </summary>
    protected void lnkLogTitle_Click(object sender, EventArgs e)
    {
        oCampaign campaign = new oCampaign();
        new System.Collections.ArrayList();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int campaignId = int.Parse(((LinkButton)sender).CommandArgument);

                foreach (oCampaign item in xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaign), "recId", campaignId.ToString(), "", "pal_", false))
                {
                    lblMessageSent.Text = item.campaignBody;
                    lblLogTitle.Text = string.Format("{0} message", item.campaignTitle);
                }
                
                upLogMessage.Update();

                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showMessageModal", "$('#modMessage').modal('show');", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion
}
