/*
 * Manages admin users with two panels: a list shown by a repeater and an edit form, switched by
 * TogglePanels. The first request binds the user list and the user-type, customer and module
 * lookups. Edit and New set Session["uid"] and Session["usr"]. Save checks Session["usr"] to
 * decide between updating that object and inserting a new user, which is first checked for a
 * duplicate email within the customer. A successful save with the reset flag set sends a welcome
 * email containing an encrypted, URL-encoded reset code. Form sections are shown or hidden from
 * the selected user type on every load and when the type changes.
 */
using framework_library;
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using framework_business;
using System.Web.UI.WebControls;



public class controls_admin_users : System.Web.UI.UserControl
    {
        protected LinkButton btnNewUser;
        protected Repeater rptUsers;
        protected Panel pnlUserList;
        protected ValidationSummary ValidationSummary6;
        protected Label lblResult;
        protected Panel pnlResult;
        protected DropDownList ddCustomer;
        protected DropDownList ddUserType;
        protected DropDownList ddMimicUser;
        protected HtmlGenericControl divMimic;
        protected HtmlInputText txtName;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected HtmlInputText txtSurname;
        protected RequiredFieldValidator RequiredFieldValidator4;
        protected HtmlInputText txtEmail;
        protected RequiredFieldValidator RequiredFieldValidator3;
        protected RegularExpressionValidator RegularExpressionValidator1;
        protected HtmlInputText txtTel;
        protected HtmlInputText txtIDNumber;
        protected TextBox txbBirthDate;
        protected RegularExpressionValidator regEndDate;
        protected CheckBox chkTerms;
        protected CheckBox chkActive;
        protected CheckBox chkReset;
        protected CheckBox chkIsSetup;
        /// <summary>
        /// Holds the setup checkbox and is refreshed as part of the partial postbacks driven by the
        /// user-type drop-down.
        /// </summary>
        protected UpdatePanel upSetup;
        protected HtmlTextArea txtPhysical;
        protected HtmlTextArea txtPostal;
        protected HtmlInputText txtCompanyName;
        protected HtmlTextArea txtCompanyAddress;
        protected HtmlInputText txtVATNumber;
        /// <summary>
        /// Multi-select list of module ids. Its selected values are joined into the user's
        /// comma-separated modules string when an installation-type user is saved.
        /// </summary>
        protected ListBox lstModules;
        protected HtmlGenericControl divModules;
        protected UpdatePanel upModules;
        protected Button btnSave;
        protected Button btnCancel;
        protected Panel pnlUserPage;
        protected UpdatePanel upUsers;

        #region "Method"
        #region Databinding methods
        /// <summary>
        /// When the setup code is not the specific code tested here, only users with that customer
        /// code are listed; when it matches, all users are listed. Both lists are sorted by name.
        /// </summary>
        private void BindUserData()
        {
            try
            {
                oSetup setup = handler.ReturnSetup(false);
                ArrayList allRecords = new ArrayList();
                if(setup.code != "FENLENIA-1")
                    allRecords = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "customerCode", setup.code, "name", "pal_", true);
                else
                    allRecords = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "", "", "name", "pal_", true);

                rptUsers.DataSource = allRecords;
                rptUsers.DataBind();
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }

        }
        /// <summary>
        /// Fills the user-type drop-down with active types in sequence order. The mimic drop-down
        /// is filled by a second query that adds a recId criterion built from the Installation enum
        /// value, with the field names and values given as matching comma-separated lists.
        /// </summary>
        private void BindUserTypes()
        {
            ArrayList allRecords = new ArrayList();
            try
            {
                allRecords = xData.GetTypedByCriteriaSpecific("recId", typeof(oUserType), "isActive", "1", "sequence", "pal_", false);

                ddUserType.DataSource = allRecords;
                ddUserType.DataTextField = "userType";
                ddUserType.DataValueField = "recId";
                ddUserType.DataBind();

                //get the mimic usertypes in here
                ArrayList mimicRecords = xData.GetTypedByCriteriaSpecific("recId", typeof(oUserType), "isActive,recId", "1,~<" + (int)pNums.UserType.Installation, "sequence", "pal_", false);

                ddMimicUser.DataSource = mimicRecords;
                ddMimicUser.DataTextField = "userType";
                ddMimicUser.DataValueField = "recId";
                ddMimicUser.DataBind();
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["profileId"], true);
                Response.Redirect("/error", false);
            }
        }
        /// <summary>
        /// Values are customer codes, the same form stored in a user's customerCode. Setting
        /// SelectedValue to a code missing from the active list throws, which sends the page to the
        /// error route.
        /// </summary>
        private void BindCustomers()
        {
            ArrayList allRecords = new ArrayList();
            try
            {
                oSetup setup = handler.ReturnSetup(false);
                allRecords = xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "isActive", "1", "customer", "pal_", true);

                ddCustomer.DataSource = allRecords;
                ddCustomer.DataTextField = "customer";
                ddCustomer.DataValueField = "code";
                ddCustomer.DataBind();

                ddCustomer.SelectedValue = setup.code;

                if (setup.code != "FENLENIA-1")
                {//If this is not the main installation then disable this dropdown ... this happens only on installations
                    ddCustomer.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["profileId"], true);
                Response.Redirect("/error", false);
            }
        }
        /// <summary>
        /// Lists every module, active or not, with the module id as value, so saved module strings
        /// can match any module record.
        /// </summary>
        private void BindModules()
        {
            ArrayList allRecords = new ArrayList();
            try
            {
                allRecords = xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "", "", "sequence", "pal_", false);
                lstModules.DataSource = allRecords;
                lstModules.DataTextField = "module";
                lstModules.DataValueField = "recId";
                lstModules.DataBind();
            }
            catch (Exception ex)
            {
                exception.HandleException("Administrators:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["profileId"], true);
                Response.Redirect("/error", false);
            }
        }
        #endregion

        #region Manage Page methods
        /// <summary>
        /// Copies a user into the form. Drop-downs are only changed for positive ids or a non-empty
        /// customer code, so a blank new user keeps the current selections.
        /// </summary>
        private void PopulatePageFormValues(ref oUser _User)
        {
            try
            {
                txtName.Value = _User.name;
                txtSurname.Value = _User.surname;
                txtEmail.Value = _User.email;
                txtCompanyAddress.Value = _User.addressCompany;
                txtPhysical.Value = _User.addressPhysical;
                txtPostal.Value = _User.addressPostal;
                txtCompanyName.Value = _User.company;
                txtIDNumber.Value = _User.idNumber;
                txtVATNumber.Value = _User.vatNum;

                if (_User.userType > 0) ddUserType.SelectedValue = _User.userType.ToString();
                if (_User.mimicUserType > 0) ddMimicUser.SelectedValue = _User.mimicUserType.ToString();
                if (_User.customerCode != string.Empty) ddCustomer.SelectedValue = _User.customerCode;

                txtTel.Value = _User.tel;
                chkActive.Checked = _User.isActive;
                chkTerms.Checked = _User.isTermsAccepted;
                chkActive.Checked = _User.isActive;

                // A default DateTime has year 1, so unset birth dates leave the text box as it was
                // instead of showing a placeholder date.
                if (_User.birthDate.Year > 1901) txbBirthDate.Text = _User.birthDate.ToString("dd/MM/yyyy");

                chkIsSetup.Checked = _User.isSetup;
                if (_User.userType == (int)pNums.UserType.Installation)
                {//Show this section
                    divModules.Visible = true;
                    chkIsSetup.Visible = true;

                    // Clearing first stops a previously edited user's modules from staying
                    // selected. Ids in the user's list with no matching item are ignored.
                    lstModules.ClearSelection();
                    //Check the modules
                    string[] arrModules = _User.modules.Split(char.Parse(","));

                    foreach (String sModule in arrModules)
                    {
                        foreach (ListItem li in lstModules.Items)
                        {
                            if (li.Value == sModule)
                            {
                                li.Selected = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    divModules.Visible = false;
                    chkIsSetup.Visible = false;
                }
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
                Response.Redirect("/error", false);
            }
        }
        /// <summary>
        /// Copies the form back into the user. Int32.Parse throws if a type drop-down has no
        /// selection; the catch then starts a redirect, which the save handler detects through
        /// Response.RedirectLocation.
        /// </summary>
        private void SavePageFormValues(ref oUser _User)
        {
            try
            {
                _User.name = txtName.Value;
                _User.surname = txtSurname.Value;
                _User.email = txtEmail.Value;
                _User.addressCompany = txtCompanyAddress.Value;
                _User.addressPhysical = txtPhysical.Value;
                _User.addressPostal = txtPostal.Value;
                _User.company = txtCompanyName.Value;
                _User.idNumber = txtIDNumber.Value;
                _User.vatNum = txtVATNumber.Value;

                _User.userType = Int32.Parse(ddUserType.SelectedValue);
                _User.mimicUserType = Int32.Parse(ddMimicUser.SelectedValue);
                _User.customerCode = ddCustomer.SelectedValue;

                _User.tel = txtTel.Value;
                _User.isTermsAccepted = chkTerms.Checked;

                // A recId of 0 means an unsaved user. It starts active and flagged for reset, with
                // a 6-character reset code and an encrypted random 8-character password, so the
                // welcome email is always sent after the first save.
                if (_User.recId == 0)
                {
                    _User.isActive = true;
                    _User.isReset = true;
                    _User.resetCode = utils.RandomString(6, true);
                    encryption enc = new encryption("PASSWORD_KEY_PLACEHOLDER");
                    _User.password = enc.encryptValue(utils.RandomString(8, true));
                }
                else
                {
                    // For an existing user, ticking reset reactivates the account and issues a new
                    // reset code. Otherwise the reset state is cleared and the active flag comes
                    // from its checkbox.
                    if (chkReset.Checked)
                    {
                        _User.isActive = true;
                        _User.isReset = true;
                        _User.resetCode = utils.RandomString(6, true);
                    }
                    else
                    {
                        _User.isReset = false;
                        _User.resetCode = "";

                        _User.isActive = chkActive.Checked;
                    }
                }

                _User.birthDate = utils.formatStringToDate(txbBirthDate.Text);

                _User.isSetup = chkIsSetup.Checked;
                // The modules string is rebuilt only for installation-type users. For example,
                // selecting items with values 3 and 7 gives "3,7". Other types keep whatever
                // modules the object already had.
                if (_User.userType == (int)pNums.UserType.Installation)
                {
                    _User.modules = string.Empty;
                    foreach (ListItem li in lstModules.Items)
                    {
                        if (li.Selected)
                        {
                            if (_User.modules == string.Empty)
                                _User.modules = li.Value;
                            else
                                _User.modules += "," + li.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// Shows one of the two panels. An unrecognised name leaves both as they are, but the
        /// result message is still hidden.
        /// </summary>
        private void TogglePanels(string panelName)
        {
            switch (panelName)
            {
                case "pnlUserPage":
                    pnlUserPage.Visible = true;
                    pnlUserList.Visible = false;
                    break;
                case "pnlUserList":
                    pnlUserPage.Visible = false;
                    pnlUserList.Visible = true;
                    break;
            }

            pnlResult.Visible = false;
        }
        #endregion
        #endregion

        #region Control events
        /// <summary>
        /// The binding calls run only on the first request. The section visibility below runs on
        /// every request, so it follows the posted user-type selection before any button or change
        /// handler on the same postback.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    BindUserData();

                    txtEmail.Disabled = false;
                    BindUserTypes();
                    BindCustomers();
                    BindModules();

                    divModules.Visible = false;
                    chkIsSetup.Visible = false;
                }

                //Only show the specific items based on the different user types
                divMimic.Visible = false;
                if (ddUserType.SelectedValue != null && ddUserType.SelectedValue == ((int)pNums.UserType.Installation).ToString())
                { //Show the modules that the user has access to
                    divModules.Visible = true;
                    chkIsSetup.Visible = true;
                }
                else
                {
                    if (ddUserType.SelectedValue == ((int)pNums.UserType.Basic).ToString())
                    {
                        divMimic.Visible = true;
                    }

                    divModules.Visible = false;
                    chkIsSetup.Visible = false;
                }

                upUsers.Update();
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }
        }
        /// <summary>
        /// Setting uid to 0 and removing "usr" from session makes the next save take the insert
        /// branch of btnSave_Click.
        /// </summary>
        protected void btnNewUser_Click(object sender, EventArgs e)
        {
            try
            {
                TogglePanels("pnlUserPage");

                Session["uid"] = 0;
                utils.disposeSession("usr");
                // A fresh user has recId 0 and default values; isActive is set so the form opens
                // with the active box ticked.
                oUser usrZero = new oUser();
                usrZero.isActive = true;
                PopulatePageFormValues(ref usrZero);

                txtEmail.Disabled = false;
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }
        }
        /// <summary>
        /// The link's CommandArgument holds the user's recId. A non-numeric value throws and goes
        /// to the error route, and ids of 0 or below do nothing.
        /// </summary>
        protected void lnkEdit_Click(object sender, EventArgs e)
        {
            oUser _User = new oUser();
            ArrayList alUsers = new ArrayList();

            try
            {
                if (sender.GetType() == typeof(LinkButton))
                {
                    int refId = int.Parse(((LinkButton)sender).CommandArgument);
                    if (refId > 0)
                    {
                        Session["uid"] = refId;

                        // Only the first matching record is used. Keeping it in Session["usr"]
                        // makes the later save update this object, so fields not on the form keep
                        // their stored values.
                        foreach (object obj in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "recId", refId.ToString(), "", "pal_", true))
                        {
                            _User = (oUser)obj;
                            PopulatePageFormValues(ref _User);

                            // The email box is locked while editing, so the email that keys
                            // duplicate checks is not changed through this form.
                            txtEmail.Disabled = true;

                            Session["usr"] = _User;
                            break;
                        }

                        TogglePanels("pnlUserPage");
                    }
                }
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }
        }
        /// <summary>
        /// Deletes by the recId in the link's CommandArgument. The list is rebound and a message
        /// shown only when the delete reports success; otherwise the page is left unchanged.
        /// </summary>
        protected void lnkRemove_Click(object sender, EventArgs e)
        {
            try
            {
                if (sender.GetType() == typeof(LinkButton))
                {
                    int refId = int.Parse(((LinkButton)sender).CommandArgument);
                    if (xData.DeleteTyped("recId", refId.ToString(), typeof(oUser), "pal_", true))
                    {
                        BindUserData();
                        pnlResult.Visible = true;
                        lblResult.Text = "the selected user was deleted successfully.";
                    }
                }
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }
        }
        /// <summary>
        /// Clears the edit state so a later save cannot update the user that was being edited, then
        /// rebinds the list in case it changed.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                Session["uid"] = 0;
                utils.disposeSession("usr");

                BindUserData();
                TogglePanels("pnlUserList");
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }
        }
        /// <summary>
        /// With a user in Session["usr"] the form updates that record; without one it inserts a new
        /// user, but only if no user has the same email and customer code. isSaved stays false
        /// unless the database call succeeds, and the email step depends on it.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            oUser user = new oUser();
            bool isSaved = false;
            try
            {
                // Used only to encrypt the reset code placed in the welcome email.
                encryption enc = new encryption("RESET_KEY_PLACEHOLDER");

                if (utils.verifySession("usr"))
                {
                    user = (oUser)Session["usr"];
                    SavePageFormValues(ref user);
                    if (Response.RedirectLocation != null) return; // the form could not be read: on the way to /error

                    user.dateUpdated = System.DateTime.Now;
                    // The update is keyed on the stored recId. On success the session keeps the
                    // updated object, so a second save updates it again.
                    if (xData.UpdateTyped("recId", user.recId.ToString(), typeof(oUser), user, "pal_", true))
                    {
                        Session["uid"] = user.recId;
                        Session["usr"] = user;
                        BindUserData();
                        pnlResult.Visible = true;
                        lblResult.Text = "your changes were updated successfully.";
                        isSaved = true;
                    }
                }
                else
                {
                    // Email and customer code are sent as one comma-joined value matching the two
                    // comma-separated field names.
                    if (!xData.VerifyExists("recId", typeof(oUser), "email,customerCode", txtEmail.Value + "," + ddCustomer.SelectedValue, "", "pal_", true))
                    { //Save new user
                        user.dateCreated = DateTime.Now;
                        SavePageFormValues(ref user);
                        if (Response.RedirectLocation != null) return; // the form could not be read: on the way to /error

                        // SaveTyped returns the new recId; a value of 0 or less means nothing was
                        // stored, and no success message or email follows.
                        user.recId = xData.SaveTyped("recId", typeof(oUser), user, "pal_", true);
                        if (user.recId > 0)
                        {
                            Session["uid"] = user.recId;
                            Session["usr"] = user;
                            BindUserData();
                            pnlResult.Visible = true;
                            lblResult.Text = "your user was created successfully.";
                            isSaved = true;
                        }
                    }
                    else
                    {
                        pnlResult.Visible = true;
                        lblResult.Text = "An user with this email already exists on the system";
                    }
                }

                // New users always reach this point with isReset set. Existing users reach it only
                // when reset was ticked.
                if (user.isReset && isSaved)
                {
                    //The encrypted reset code is URL encoded before it goes into the link
                    string encCode = HttpUtility.UrlEncode(enc.encryptValue(user.resetCode));
                    //Send this email...
                    oEmail email = new oEmail();
                    string strTemplate = string.Empty, strTemplateName = string.Empty;
                    ArrayList alEmails = xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", ((int)pNums.TemplateType.EmailTemplate).ToString(), "", "pal_", false);
                    // Takes the first email template whose name contains "welcome email", ignoring
                    // case. If none matches, the body and name stay empty and the email is still
                    // sent.
                    foreach(oTemplate tem in alEmails)
                    {
                        if(tem.templateName.ToLower().Contains("welcome email"))
                        {
                            strTemplate = tem.templateContent;
                            strTemplateName = tem.templateName;
                            break;
                        }
                    }

                    // Fills the template's field codes from the user's values before the fixed
                    // placeholders below are replaced.
                    utils.MergeHTMData(ref strTemplate, utils.BuildFieldCodeList(user, false));
                    //To ensure the correct image is being sent across we must rebuild the URL image string tag in here "and replace with this web_address path"
                    strTemplate = strTemplate.Replace("src=\"/images", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/images");
                    strTemplate = strTemplate.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);
                    strTemplate = strTemplate.Replace("{encCode}", encCode);

                    oSetup setup = handler.ReturnSetup(false);
                    email.fromAddress = setup.communicationEmail;
                    email.toAddress = user.email;
                    email.Body = strTemplate;
                    email.Subject = "RENLERO - " + strTemplateName;
                    // The send result is only added to the message; a failed send does not undo
                    // the save.
                    if(communication.SendAnEmail(email, setup.sendingEmailName))
                        lblResult.Text += "<br/>Welcome email was sent";
                }
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// The user-type label is bound to the numeric type. It is replaced by the enum member name
        /// passed through SplitWords, and a non-numeric or zero value shows as empty.
        /// </summary>
        protected void rptUsers_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                Label lblUserType = e.Item.FindControl("lblUserType") as Label;
                if (lblUserType != null)
                {
                    string strResult = string.Empty;
                    int iResult = 0;

                    Int32.TryParse(lblUserType.Text, out iResult);
                    if (iResult > 0)
                        strResult = utils.SplitWords(Enum.GetName(typeof(pNums.UserType), iResult));

                    lblUserType.Text = strResult;
                }
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// Runs after Page_Load on the same postback, so the mimic section has already been hidden
        /// and is shown again here only for the Basic type. The module list and setup checkbox
        /// appear only for installation users.
        /// </summary>
        protected void ddUserType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                //Only show the specific items based on the different user types
                if (ddUserType.SelectedValue == ((int)pNums.UserType.Installation).ToString())
                { //Show the modules that the user has access to
                    divModules.Visible = true;
                    chkIsSetup.Visible = true;
                }
                else
                {
                    if (ddUserType.SelectedValue == ((int)pNums.UserType.Basic).ToString())
                    {
                        divMimic.Visible = true;
                    }

                    divModules.Visible = false;
                    chkIsSetup.Visible = false;
                }

                // Refreshes the users update panel so the changed section visibility reaches the
                // browser on a partial postback.
                upUsers.Update();
            }
            catch (Exception ex)
            {
                exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }
        }
        #endregion
}
