/*
 * Covers the SMS credit page and the database logic behind it. NewCustomer adds an active
 * pal_Customer with a unique code, and Log writes pal_SMSCreditLog entries directly. The tests
 * then read the customer's pal_SMSCredit row to see how its balances follow the log and the page's
 * actions. The page tests cover creating credit rows, loading credits, rejecting non-numeric
 * input, cancelling, setting a threshold and listing history. The last two tests check the balance
 * arithmetic and the history view without using the page.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

public class SmsCreditTests
{
    // A new active customer; returns its code.
    static string NewCustomer()
    {
        // The code is prefixed and given 10 hex digits of a GUID, so searching the page for it
        // finds only this customer.
        var code = "SMS-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        Db.Exec("INSERT INTO pal_Customer (code, customer, isActive) VALUES (@p0, @p1, 1)", code, "Cust " + code);
        return code;
    }

    static Site OpenCredits()
    {
        var site = new Site();
        site.SignIn();
        Assert.Contains("Admin_SMSCredit.aspx", site.Html); // in the Setup menu
        site.Get("/Admin_SMSCredit.aspx");
        return site;
    }

    /// <summary>
    /// Convert.ToInt32 turns a null Scalar into 0, so 0 can mean either no credit row or an empty
    /// balance.
    /// </summary>
    static int Balance(string code) => Convert.ToInt32(Db.Scalar("SELECT currentBalance FROM pal_SMSCredit WHERE customerCode=@p0", code));

    /// <summary>
    /// transactionType is stored as given. TriggerAddsTopUpsAndTakesOffOtherTypes shows that type 3
    /// entries add to currentBalance and type 1 entries subtract from it.
    /// </summary>
    static void Log(string code, int qty, int type, string reference) =>
        Db.Exec("INSERT INTO pal_SMSCreditLog (customerCode, qty, reference, transactionDate, transactionType, userId) VALUES (@p0, @p1, @p2, NOW(), @p3, 1)", code, qty, reference, type);

    [Fact]
    public void ListCreatesRowsForActiveCustomersAndShowsGlobalTotal()
    {
        var code = NewCustomer();
        var html = OpenCredits().Html;
        Assert.Contains(code, html);
        // Loading the page creates exactly one credit row for the new customer.
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SMSCredit WHERE customerCode=@p0", code)));
        // The expected total sums, over active customers, the balance of each customer's
        // lowest-recId credit row, with 0 when none exist. It is read from the database, so
        // customers created by other tests are counted too.
        var total = Convert.ToInt64(Db.Scalar(
            "SELECT COALESCE(SUM((SELECT s.currentBalance FROM pal_SMSCredit s WHERE s.customerCode=c.code ORDER BY s.recId LIMIT 1)),0) FROM pal_Customer c WHERE c.isActive=1"));
        Assert.Contains("Global Credit Balance: " + total, html);
    }

    [Fact]
    public void LoadCreditsGrowsTheBalance()
    {
        var code = NewCustomer();
        var site = OpenCredits();
        // The entry is logged after the page has loaded, so the balance of 35 below is these 10
        // plus the 25 loaded through the form.
        Log(code, 10, 3, "start");
        site.PostBack(Rows.Target(site.Html, code, "lnkLoad"));
        Assert.Contains("Load Credits for Cust " + code, site.Html);
        var html = site.Click("btnSave", new Dictionary<string, string> { ["txtNumberOfCredits"] = "25", ["txtReference"] = "inv-1" });
        Assert.Equal(35, Balance(code));
        // The page returned by the save shows the new balance in the cell after the customer's
        // code.
        Assert.Matches("<td>" + code + "</td>\\s*<td>35</td>", html);
    }

    [Fact]
    public void NonNumericQuantityGoesToErrorPageAndSavesNothing()
    {
        var code = NewCustomer();
        var site = OpenCredits();
        site.PostBack(Rows.Target(site.Html, code, "lnkLoad"));
        site.Click("btnSave", new Dictionary<string, string> { ["txtNumberOfCredits"] = "many" });
        Assert.Equal("/error", site.Address.AbsolutePath);
        Assert.Null(Db.Scalar("SELECT recId FROM pal_SMSCreditLog WHERE customerCode=@p0", code));
        // The balance stays 0 and no log row exists, so the failed save wrote nothing.
        Assert.Equal(0, Balance(code));
    }

    [Fact]
    public void CancelForgetsTheChosenCustomer()
    {
        var code = NewCustomer();
        var site = OpenCredits();
        site.PostBack(Rows.Target(site.Html, code, "lnkLoad"));
        site.Click("btnCancel");
        // After cancel, no customer is chosen, so this save must not write a log row for this
        // customer.
        site.Click("btnSave", new Dictionary<string, string> { ["txtNumberOfCredits"] = "5" });
        Assert.Null(Db.Scalar("SELECT recId FROM pal_SMSCreditLog WHERE customerCode=@p0", code));
    }

    [Fact]
    public void ThresholdIsStoredOnTheCustomersRows()
    {
        var code = NewCustomer();
        var site = OpenCredits();
        site.PostBack(Rows.Target(site.Html, code, "lnkLoad"));
        // lnkUpdate is posted as the event target with the threshold value, on the page opened for
        // this customer.
        site.PostBack("lnkUpdate", new Dictionary<string, string> { ["txtThreshold"] = "7" });
        Assert.Equal(7, Convert.ToInt32(Db.Scalar("SELECT threshold FROM pal_SMSCredit WHERE customerCode=@p0", code)));
    }

    [Fact]
    public void HistoryListsTheLogInOrder()
    {
        var code = NewCustomer();
        var site = OpenCredits();
        Log(code, 5, 3, "first-" + code);
        Log(code, 2, 1, "second-" + code);
        var html = site.PostBack(Rows.Target(site.Html, code, "lnkHistory"));
        Assert.Contains("SMS Credit Log for Cust " + code, html);
        // The first entry must appear, and appear before the second, so the list follows logging
        // order.
        Assert.True(html.IndexOf("first-" + code) > 0 && html.IndexOf("first-" + code) < html.IndexOf("second-" + code));
    }

    [Fact]
    public void TriggerAddsTopUpsAndTakesOffOtherTypes()
    {
        var code = NewCustomer();
        Log(code, 10, 3, "a");
        Log(code, 15, 3, "b");
        // Two type-3 entries give 10 + 15 = 25.
        Assert.Equal(25, Balance(code));
        Log(code, 4, 1, "sent");
        // A type-1 entry of 4 takes the balance to 25 − 4 = 21.
        Assert.Equal(21, Balance(code));
        Db.Exec("UPDATE pal_SMSCredit SET allocatedBalance=6 WHERE customerCode=@p0", code);
        // availableBalance reads 21 − 6 = 15 once allocatedBalance is set.
        Assert.Equal(15, Convert.ToInt32(Db.Scalar("SELECT availableBalance FROM pal_SMSCredit WHERE customerCode=@p0", code)));
    }

    [Fact]
    public void HistoryViewNamesTypeAndUser()
    {
        var code = NewCustomer();
        Log(code, 10, 3, "a");
        Log(code, 4, 1, "b");
        Assert.Equal("manual top up", Db.Scalar("SELECT type FROM pal_vSMSCreditHistory WHERE customerCode=@p0 AND reference='a'", code));
        Assert.Equal("credits used", Db.Scalar("SELECT type FROM pal_vSMSCreditHistory WHERE customerCode=@p0 AND reference='b'", code));
        // The view's user column is user 1's name and surname joined by a space and trimmed,
        // matching the userId that Log writes.
        Assert.Equal(Db.Scalar("SELECT TRIM(CONCAT(name,' ',surname)) FROM pal_User WHERE recId=1"),
            Db.Scalar("SELECT user FROM pal_vSMSCreditHistory WHERE customerCode=@p0 AND reference='a'", code));
    }
}
