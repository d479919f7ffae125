/*
 * Shows SMS credit balances per customer and lets an administrator add credits, change a
 * customer's threshold and view a customer's credit history. BindSMSCreditData first makes sure
 * each active customer has a credit row, then totals the balances and binds the list. The customer
 * picked from a row is kept in Session["customerCode"] from the link click that opens a modal
 * until the save or update that follows; btnSave_Click and btnCancel_Click dispose it. Modals are
 * opened and closed by registering jQuery startup scripts, and UpdatePanels are refreshed with
 * Update().
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
public partial class controls_admin_smscredit : System.Web.UI.UserControl
{
    /// <summary>
    /// For each active customer, the first credit row with that customer's code adds its
    /// currentBalance to the total. A customer with no row gets a new row saved with only
    /// customerCode set. For example, one customer whose row holds 50 and one with no row give a
    /// total of 50 and one new row. The repeater then shows every credit row ordered by
    /// customerCode, including rows of inactive customers.
    /// </summary>
    private void BindSMSCreditData()
    {
        try
        {
            int totalGlobalCredits = 0;
            Boolean creditFound = false;

            //firstly check if any credits exist for us active customers
            foreach (oCustomer _cust in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "isActive", "1", "", "pal_", true))
            {
                //assume not found credit entry
                creditFound = false;

                foreach (oSMSCredit _cred in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSMSCredit), "customerCode", _cust.code, "", "pal_", true))
                {
                    creditFound = true;

                    //add to global total
                    totalGlobalCredits += _cred.currentBalance;
                    // Breaking after the first row means only one balance per customer is counted,
                    // even if several rows share the code.
                    break;
                }

                // creditFound is reset for each customer above, so this reflects only the current
                // customer's rows.
                if (!creditFound)
                {
                    //create new credit entry
                    oSMSCredit _new = new oSMSCredit();
                    _new.customerCode = _cust.code;
                    framework_business.xData.SaveTyped("recId", typeof(oSMSCredit), _new, "pal_", true);
                }
            }

            //set global total
            lblGlobal.Text = "Global Credit Balance: " + totalGlobalCredits.ToString();

            //get all credit entries
            ArrayList _smses = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSMSCredit), "", "", "customerCode", "pal_", true);

            rptSMSCredits.DataSource = _smses;
            rptSMSCredits.DataBind();
            // Update() sends the rebound repeater to the browser during a partial postback.
            upSMSCredits.Update();

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("SMSCredits:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["smsCredit"], true);
            Response.Redirect("/error", false);

        }
    }
    /// <summary>
    /// Prepares the load modal for the customer code in the clicked link's CommandArgument; an
    /// empty code does nothing. The title, balance and threshold come from the matching customer
    /// and credit rows, and if several matched, the last one's values remain.
    /// </summary>
    protected void lnkLoad_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                string _customerCode = ((LinkButton)sender).CommandArgument;

                if (_customerCode != "")
                {
                    //save customer code to session
                    Session["customerCode"] = _customerCode;

                    //load modal
                    foreach (oCustomer _cust in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "code", _customerCode, "", "pal_", true))
                        lblLoadTitle.Text = "Load Credits for " + _cust.customer;


                    foreach (oSMSCredit _credit in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSMSCredit), "customerCode", _customerCode, "", "pal_", true))
                    {
                        lblCurrentBalance.Text = _credit.currentBalance.ToString();
                        txtThreshold.Text = _credit.threshold.ToString();
                    }

                    upLoad.Update();
                    // The script runs once the partial postback completes, showing the modal with
                    // the labels filled above.
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showLoadModal", "$('#modLoad').modal('show');", true);
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("SMSCredits:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);

        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            //if this is a postback, don't reload the grid
            if (Page.IsPostBack == false)
            {
                BindSMSCreditData();

                if (framework_library.utils.verifySession("smsCredit"))
                {
                    oSMSCredit _smsc = (oSMSCredit)Session["smsCredit"];
                }
            }



        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("SMSCredits:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["smsCredit"], true);
            Response.Redirect("/error", false);

        }
    }
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {

            //clear inward selected customer
            framework_library.utils.disposeSession("customerCode");

            //refresh page
            BindSMSCreditData();


        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("SMSCredits:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["smsCredit"], true);
            Response.Redirect("/error", false);

        }
    }
    /// <summary>
    /// Records a manual top-up as a credit log entry for the customer stored by lnkLoad_Click. With
    /// no customer in session, no log is written, but the modal is still closed and the list
    /// rebound. A non-numeric quantity makes Convert.ToInt32 throw before SaveTyped, so nothing is
    /// saved and the catch redirects.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {

            if (framework_library.utils.verifySession("customerCode"))
            {
                //create credit log
                oSMSCreditLog _newLog = new oSMSCreditLog();
                _newLog.customerCode = Session["customerCode"].ToString();
                _newLog.qty = Convert.ToInt32(txtNumberOfCredits.Text);
                _newLog.reference = txtReference.Text;
                _newLog.transactionDate = DateTime.Now;
                _newLog.transactionType = 3; //manual top up
                _newLog.userId = framework_business.handler.ReturnUser().recId;

                //save log
                framework_business.xData.SaveTyped("recId", typeof(oSMSCreditLog), _newLog, "pal_", true);
            }

            //close modal
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showLoadModal", "$('#modLoad').modal('hide');", true);

            //clear inward selected customer
            framework_library.utils.disposeSession("customerCode");

            //refresh page
            BindSMSCreditData();


        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("SMSCredits:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["smsCredit"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens the history modal for the clicked customer, binding that code's ovSMSCreditHistory
    /// rows in recId order. The code is also stored in Session["customerCode"].
    /// </summary>
    protected void lnkHistory_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                string _customerCode = ((LinkButton)sender).CommandArgument;

                if (_customerCode != "")
                {
                    //save to session
                    Session["customerCode"] = _customerCode;

                    //load modal
                    foreach (oCustomer _cust in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "code", _customerCode, "", "pal_", true))
                        lblLogTitle.Text = "SMS Credit Log for " + _cust.customer;


                    ArrayList _log = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(ovSMSCreditHistory), "customerCode", _customerCode, "recId", "pal_", true);

                    rptLog.DataSource = _log;
                    rptLog.DataBind();
                    upLog.Update();

                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showLogModal", "$('#modLog').modal('show');", true);
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("SMSCredits:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);

        }
    }
    /// <summary>
    /// Sets the threshold on every credit row for the customer in session, then rebinds the list.
    /// Session["customerCode"] is not disposed here, so a later Save in the same modal still
    /// applies to that customer. A non-numeric threshold throws on the first row and the catch
    /// redirects.
    /// </summary>
    protected void lnkUpdate_Click(object sender, EventArgs e)
    {
        try
        {
            if (framework_library.utils.verifySession("customerCode"))
            {
                foreach (oSMSCredit _credit in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSMSCredit), "customerCode", Session["customerCode"].ToString(), "", "pal_", true))
                {
                    _credit.threshold = Convert.ToInt32(txtThreshold.Text);

                    framework_business.xData.UpdateTyped("recId", _credit.recId.ToString(), typeof(oSMSCredit), _credit, "pal_", true);
                }

                upLoad.Update();

                //refresh page
                BindSMSCreditData();
                upSMSCredits.Update();
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("SMSCredits:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);

        }
    }
}
