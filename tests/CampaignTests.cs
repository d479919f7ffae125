/*
 * Drives the campaigns admin page through a signed-in Site session, posting back control names and
 * form fields, then checks the returned HTML and the pal_ tables through Db. Helpers seed
 * campaigns and a whole surface (fields, lookup options, items) straight into the database, with
 * GUID-suffixed titles so each run's rows stay apart. Row and log links are found by locating the
 * row's text and taking the first __doPostBack target after it. Mail and SMS that the site writes
 * under App_Data are read back by their write time, measured from a UTC moment taken before the
 * action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Campaigns screen (Admin_Campaigns.aspx): each job through the site, plus the rules under them.
public class CampaignTests
{
    /// <summary>
    /// Appends the first ten hex digits of a new GUID, e.g. "Sent" gives something like
    /// "Sent3f2a9c01be", so reruns against the same database don't trip the duplicate-title checks.
    /// </summary>
    static string Unique(string p) => p + Guid.NewGuid().ToString("N").Substring(0, 10);
    /// <summary>
    /// Pairs alternate arguments as name then value, so ("txtTitle", "x", "txbTime", "09:00") gives
    /// two fields; a repeated name keeps its last value, and an odd count throws at kv[i + 1].
    /// </summary>
    static Dictionary<string, string> F(params string[] kv)
    {
        var d = new Dictionary<string, string>();
        for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
        return d;
    }

    // A date of its own per test, so no other campaign shares its quarter hours.
    static DateTime FreeDate() => new DateTime(2040, 1, 1).AddDays(new Random(Guid.NewGuid().GetHashCode()).Next(0, 20000));

    /// <summary>
    /// Each test starts here, so the session is signed in and Html already holds the campaign list
    /// and log.
    /// </summary>
    static Site Open()
    {
        var s = new Site();
        s.SignIn();
        s.Get("/Admin_Campaigns.aspx");
        return s;
    }

    // The postback target of a row link (lnkEdit, lnkClone, ...) in the row showing text.
    static string RowTarget(string html, string text, string link)
    {
        // Ordinal search for the row's text; the regex then runs only on what follows, so the
        // first matching link after the text is taken.
        int at = html.IndexOf(text, StringComparison.Ordinal);
        Assert.True(at >= 0, text + " not listed");
        // The quote before the target may be literal, &#39; or &#039;, depending on how the page
        // encodes the script; a miss yields an empty string rather than throwing.
        return Regex.Match(html.Substring(at), "__doPostBack\\((?:'|&#39;|&#039;)([^'&]*\\$" + link + ")").Groups[1].Value;
    }

    /// <summary>
    /// [^&gt;]* keeps the match inside one anchor tag, and the escaped title must be the anchor's
    /// whole text, so a log row whose title merely starts with the same text is not picked.
    /// </summary>
    static string LogTarget(string html, string title) =>
        Regex.Match(html, "__doPostBack\\((?:'|&#39;|&#039;)([^'&]*\\$lnkLogTitle)[^>]*>" + Regex.Escape(title) + "<").Groups[1].Value;

    static int CampaignId(string title) => Convert.ToInt32(Db.Scalar("SELECT recId FROM pal_Campaign WHERE campaignTitle = @p0", title));

    /// <summary>
    /// Seeds an active campaign with campaignType 3 and interval 2; the default nextSend (year 1)
    /// is stored as 1900-01-01, and LAST_INSERT_ID in the same batch returns the new recId.
    /// </summary>
    static int InsertCampaign(string title, int messageType, string body, DateTime lastSent, DateTime nextSend = default(DateTime)) =>
        Convert.ToInt32(Db.Scalar("INSERT INTO pal_Campaign (campaignTitle, campaignType, messageType, campaignBody, `interval`, isActive, lastSent, nextSend) " +
            "VALUES (@p0, 3, @p1, @p2, 2, 1, @p3, @p4); SELECT LAST_INSERT_ID()", title, messageType, body, lastSent, nextSend.Year < 1900 ? new DateTime(1900, 1, 1) : nextSend));

    // A new unpublished surface with a name, mobile, email and city (drop-down) field and these items (name, mobile, email, city).
    static (int id, string prefix) Surface(params string[][] items)
    {
        // Every field is named prefix_Name, prefix_Mobile and so on, which is how Generate selects
        // them in the recipient drop-downs.
        string p = Unique("Cmp");
        int sid = Convert.ToInt32(Db.Scalar("INSERT INTO pal_Surface (surface, name, isActive) VALUES (@p0, @p0, 1); SELECT LAST_INSERT_ID()", p));
        int cat = Convert.ToInt32(Db.Scalar("INSERT INTO pal_SurfaceLookupCategory (lookupCategory, isActive) VALUES (@p0, 1); SELECT LAST_INSERT_ID()", p));
        // Distinct inserts each city once, e.g. Paris, Paris, Rome gives two lookup rows.
        foreach (var city in items.Select(i => i[3]).Distinct())
            Db.Exec("INSERT INTO pal_SurfaceLookup (categoryId, display, isActive) VALUES (@p0, @p1, 1)", cat, city);
        var fields = new[] { ("Name", 3, 0, 0), ("Mobile", 3, 1, 0), ("Email", 3, 2, 0), ("City", 6, 0, cat) }.Select(f =>
            Convert.ToInt32(Db.Scalar("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, isActive, validationType, lookupCategory) " +
                "VALUES (@p0, @p1, @p2, @p3, 1, @p4, @p5); SELECT LAST_INSERT_ID()", sid, f.Item2, p + "_" + f.Item1, f.Item1, f.Item3, f.Item4))).ToArray();
        foreach (var item in items)
        {
            int itemId = Convert.ToInt32(Db.Scalar("INSERT INTO pal_SurfaceItem (surfaceId, isActive) VALUES (@p0, 1); SELECT LAST_INSERT_ID()", sid));
            for (int i = 0; i < 4; i++)
                Db.Exec("INSERT INTO pal_SurfaceItemValue (itemId, fieldId, value) VALUES (@p0, @p1, @p2)", itemId, fields[i], item[i]);
        }
        // Generate needs both the id (to pick the surface) and the prefix (to pick its fields).
        return (sid, p);
    }

    // New campaign of the message type (1 email, 2 SMS) saved as a draft.
    static void NewDraft(Site s, string title, string messageType)
    {
        s.PostBack("btnNewCampaign");
        // The type change is posted back on its own before the draft click; both the SMS and the
        // email body are posted whatever the type.
        s.PostBack("ddMessageType", F("ddMessageType", messageType));
        s.Click("btnDraft", F("txtTitle", title, "txbMessageSMS", "Hello {name}", "edEmailMessage", "<p>Hello</p>"));
        Assert.Contains("the Campaign was created successfully.", s.Html);
    }

    // Opens Recipients, picks the surface and its name and number fields; with the filter field and a value when given ("": no value); Generates.
    static void Generate(Site s, (int id, string prefix) surface, string numberField, string city = null)
    {
        s.PostBack("lnkRecipients");
        s.PostBack("ddRecipientSurface", F("ddRecipientSurface", surface.id.ToString()));
        // "0" posts no filter field, so every item of the surface is listed.
        var f = F("ddRecipientName", surface.prefix + "_Name", "ddRecipientNumber", surface.prefix + "_" + numberField, "ddRecipientFilter", "0");
        if (city != null)
        {
            f["ddRecipientFilter"] = surface.prefix + "_City";
            // The filter field change is posted back first so the value list for City is on the
            // page before a value is posted with Generate.
            s.PostBack("ddRecipientFilter", f);
            f["lstRecipientFilterValue"] = city != "" ? city : null; // "": none chosen, so nothing is posted
        }
        s.Click("btnGenerate", f);
    }

    /// <summary>
    /// One chkIncluded checkbox per recipient row, counted by its name ending followed by a quote.
    /// </summary>
    static int Rows(string html) => Regex.Matches(html, "\\$chkIncluded\"").Count;

    /// <summary>
    /// Files written since the start, allowing one second for timestamp rounding; both sides are
    /// UTC, and a missing folder gives an empty array.
    /// </summary>
    static string[] NewFiles(string folder, DateTime since) =>
        Directory.Exists(folder) ? Directory.GetFiles(folder).Where(f => File.GetLastWriteTimeUtc(f) >= since.AddSeconds(-1)).Select(File.ReadAllText).ToArray() : new string[0];

    [Fact]
    public void ListShowsCreditsCampaignsAndLog()
    {
        string title = Unique("Sent");
        // lastSent is now, so the campaign has an entry in the sent log as well as the list.
        InsertCampaign(title, 1, "<p>sent body</p>", DateTime.Now);
        string html = Open().Html;
        var credit = Db.Scalar("SELECT availableBalance FROM pal_SMSCredit WHERE customerCode = (SELECT code FROM pal_Setup LIMIT 1)");
        // The label must show the balance of the first pal_Setup code's credit row exactly as the
        // database value prints.
        Assert.Equal(credit.ToString(), Regex.Match(html, "lblTotalAvailable\">([^<]*)<").Groups[1].Value);
        Assert.NotEmpty(RowTarget(html, title, "lnkEdit"));
        Assert.NotEmpty(LogTarget(html, title));
    }

    [Fact]
    public void LogTitleOpensItsMessage()
    {
        string title = Unique("Log");
        InsertCampaign(title, 1, "<p>the sent message</p>", DateTime.Now.AddYears(1));
        var s = Open();
        // Clicking the log title returns the page with the message modal filled with the title,
        // the raw body and the script that shows it.
        s.PostBack(LogTarget(s.Html, title));
        Assert.Contains(title + " message", s.Html);
        Assert.Contains("<p>the sent message</p>", s.Html);
        Assert.Contains("$('#modMessage').modal('show');", s.Html);
    }

    [Fact]
    public void CreateDraftFromTemplateRefusesDuplicateTitleSchedulesAndEdits()
    {
        string title = Unique("Draft"), pending = Unique("Pending");
        var s = Open();
        s.PostBack("btnNewCampaign");
        s.PostBack("ddMessageType", F("ddMessageType", "1"));
        // Template type 3 named 'Newsletter'; choosing it posts back and loads its body into the
        // editor, which the draft then stores.
        var template = Db.Scalar("SELECT recId FROM pal_Template WHERE templateTypeId = 3 AND templateName = 'Newsletter'").ToString();
        s.PostBack("ddEmailTemplate", F("ddEmailTemplate", template));
        Assert.Contains("Your news here.", s.Html);
        s.Click("btnDraft", F("txtTitle", title));
        Assert.Contains("the Campaign was created successfully.", s.Html);
        // isDraft 1 and messageType 1 (email), with the template body stored.
        Assert.Equal("1|1", Db.Scalar("SELECT CONCAT(isDraft, '|', messageType) FROM pal_Campaign WHERE campaignTitle = @p0 AND campaignBody LIKE '%Your news here.%'", title));

        s.Click("btnCancel");
        s.PostBack("btnNewCampaign");
        // Same title again, this time with no template chosen, is refused.
        s.Click("btnDraft", F("txtTitle", title));
        Assert.Contains("A campaign with this title already exists on the system", s.Html);

        // FreeDate plus 9 hours matches the posted "09:00", so nextSend must read e.g. 2051-03-14
        // 09:00 and isDraft 0.
        var when = FreeDate().AddHours(9);
        s.Click("btnCancel");
        s.PostBack("btnNewCampaign");
        s.Click("btnSave", F("txtTitle", pending, "txbStartDate", when.ToString("dd/MM/yyyy"), "txbTime", "09:00"));
        Assert.Contains("the Campaign was created successfully.", s.Html);
        Assert.Contains("Pending", Regex.Match(s.Html, "lblCurrentState\">[^<]*").Value);
        Assert.Equal("0|" + when.ToString("yyyy-MM-dd HH:mm"), Db.Scalar("SELECT CONCAT(isDraft, '|', DATE_FORMAT(nextSend, '%Y-%m-%d %H:%i')) FROM pal_Campaign WHERE campaignTitle = @p0", pending));

        s.Click("btnCancel");
        // Edit of the first draft; renaming it with an "e" suffix must keep the template body.
        s.PostBack(RowTarget(s.Html, title, "lnkEdit"));
        Assert.Contains("Draft", Regex.Match(s.Html, "lblCurrentState\">[^<]*").Value);
        s.Click("btnDraft", F("txtTitle", title + "e"));
        Assert.Contains("your changes were updated successfully.", s.Html);
        Assert.NotNull(Db.Scalar("SELECT recId FROM pal_Campaign WHERE campaignTitle = @p0 AND campaignBody LIKE '%Your news here.%'", title + "e"));

        // a time that can't be read: the error page, and nothing half-filled is stored
        s = Open();
        s.PostBack("btnNewCampaign");
        // "ten" cannot be read as a time; the check is only that no campaign row was stored.
        s.Click("btnDraft", F("txtTitle", title + "t", "txbTime", "ten"));
        Assert.Null(Db.Scalar("SELECT recId FROM pal_Campaign WHERE campaignTitle = @p0", title + "t"));
    }

    [Fact]
    public void SecondCampaignInTheSameQuarterHourIsRefused()
    {
        var day = FreeDate();
        string first = Unique("SlotA"), second = Unique("SlotB");
        // Both campaigns fall on the same free day, at 10:00 and 12:00, with no lastSent
        // (1900-01-01).
        InsertCampaign(first, 1, "a", new DateTime(1900, 1, 1), day.AddHours(10));
        int id = InsertCampaign(second, 1, "b", new DateTime(1900, 1, 1), day.AddHours(12));
        // The second campaign gets one included recipient before it is opened and saved.
        Db.Exec("INSERT INTO pal_CampaignRecipient (campaignId, recipientName, recipientNumber, isIncluded) VALUES (@p0, 'R', 'r@example.com', 1)", id);
        var s = Open();
        s.PostBack(RowTarget(s.Html, second, "lnkEdit"));
        // 10:10 falls in the same quarter hour as 10:00, so the message names the first campaign
        // with its time in 12-hour form.
        s.Click("btnSave", F("txbTime", "10:10"));
        Assert.Contains("Campaign (" + first + " - " + day.ToString("dd/MM/yyyy") + " 10:00 AM) already exists for that time slot", s.Html);
        // The refused save leaves nextSend at 12:00.
        Assert.Equal(12, Convert.ToInt32(Db.Scalar("SELECT HOUR(nextSend) FROM pal_Campaign WHERE recId = @p0", id)));
    }

    [Fact]
    public void DeleteRemovesCampaign()
    {
        string title = Unique("Del");
        int id = InsertCampaign(title, 2, "bye", new DateTime(1900, 1, 1));
        var s = Open();
        // lnkRemove both deletes the row and redraws the list without the title.
        s.PostBack(RowTarget(s.Html, title, "lnkRemove"));
        Assert.Contains("the selected Campaign was deleted successfully.", s.Html);
        Assert.DoesNotContain(title, s.Html);
        Assert.Null(Db.Scalar("SELECT recId FROM pal_Campaign WHERE recId = @p0", id));
    }

    [Fact]
    public void RecipientsFromSurfaceKeepIncludedRowsOnRegenerateAndCloneCopiesThem()
    {
        // Two Paris items and one Rome item, with email filled and mobile empty.
        var surface = Surface(new[] { "Ann", "", "ann@example.com", "Paris" }, new[] { "Bob", "", "bob@example.com", "Paris" },
                              new[] { "Cy", "", "cy@example.com", "Rome" });
        string title = Unique("Rcp");
        var s = Open();
        NewDraft(s, title, "1");
        // Filtering on Paris lists Ann and Bob only.
        Generate(s, surface, "Email", "Paris");
        Assert.Equal(2, Rows(s.Html));
        Assert.DoesNotContain("cy@example.com", s.Html);

        // include the first row, save
        var chk = Regex.Match(s.Html, "name=\"([^\"]*\\$chkIncluded)\"").Groups[1].Value;
        // Posting the checkbox name with "on" ticks it, and the count updates on that postback
        // before any save.
        s.PostBack(chk, F(chk, "on"));
        Assert.Contains("Recipient Count: 1", s.Html);
        s.Click("btnRecipientSave");
        Assert.Contains("Recipient Count: 1", s.Html);
        int id = CampaignId(title);
        // Only Ann is stored as included after the first save.
        Assert.Equal("Ann", Db.Scalar("SELECT GROUP_CONCAT(recipientName) FROM pal_CampaignRecipient WHERE campaignId = @p0 AND isIncluded = 1", id));

        // regenerate with the filter field but no value chosen (no filter): the included row stays included, the others join unticked, none twice
        Generate(s, surface, "Email", "");
        // All three items are listed, only Ann is counted, and her address appears once, so
        // regenerating merges with the saved rows.
        Assert.Equal(3, Rows(s.Html));
        Assert.Contains("Recipient Count: 1", s.Html);
        Assert.Single(Regex.Matches(s.Html, "ann@example.com").Cast<Match>());
        s.PostBack("lnkIncludeAll");
        Assert.Contains("Recipient Count: 3", s.Html);
        s.Click("btnRecipientSave");
        Assert.Equal(3, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM pal_CampaignRecipient WHERE campaignId = @p0 AND isIncluded = 1", id)));

        s.Click("btnCancel");
        s.PostBack(RowTarget(s.Html, title, "lnkClone"));
        Assert.Contains("the Campaign was created successfully.", s.Html);
        // The clone is titled with " (Cloned)", stored as a draft, and carries all three included
        // recipients.
        Assert.Equal("1|3", Db.Scalar("SELECT CONCAT(c.isDraft, '|', COUNT(r.recId)) FROM pal_Campaign c JOIN pal_CampaignRecipient r ON r.campaignId = c.recId AND r.isIncluded = 1 WHERE c.campaignTitle = @p0 GROUP BY c.recId", title + " (Cloned)"));

        // a second clone has a title that exists: refused, and no recipients are stored without a campaign
        s.Click("btnCancel");
        // The cell text "<td>title</td>" picks the original row; a bare title search could also
        // match the "(Cloned)" row, whose text starts with the same title.
        s.PostBack(RowTarget(s.Html, "<td>" + title + "</td>", "lnkClone"));
        Assert.Contains("A campaign with this title already exists on the system", s.Html);
        // A refused clone leaves no recipient rows with campaignId 0.
        Assert.Null(Db.Scalar("SELECT recId FROM pal_CampaignRecipient WHERE campaignId = 0"));
    }

    [Fact]
    public void SmsCampaignWithMoreRecipientsThanCreditsCannotBeSaved()
    {
        // Credits below zero count as 0; with 5 available, six items P0 to P5 are built, one more
        // than can be sent.
        int available = Math.Max(0, Convert.ToInt32(Db.Scalar("SELECT availableBalance FROM pal_SMSCredit WHERE customerCode = (SELECT code FROM pal_Setup LIMIT 1)")));
        var surface = Surface(Enumerable.Range(0, available + 1).Select(i => new[] { "P" + i, "0820000" + i, "", "X" }).ToArray());
        var s = Open();
        NewDraft(s, Unique("Sms"), "2");
        Generate(s, surface, "Mobile");
        s.PostBack("lnkIncludeAll");
        s.Click("btnRecipientSave");
        Assert.Contains("Recipient Count: " + (available + 1), s.Html);
        // The recipients still save and show the count of 6, but the campaign's Save input is
        // rendered disabled.
        Assert.Contains("disabled", Regex.Match(s.Html, "<input[^>]*\\$btnSave\"[^>]*>").Value);
    }

    [Fact]
    public void TestEmailAndSmsAreSentAndGatewayErrorShows()
    {
        var since = DateTime.UtcNow;
        string title = Unique("Test"), to = Unique("t") + "@example.com", number = "0829" + new Random().Next(100000, 999999);
        var s = Open();
        NewDraft(s, title, "1");
        s.PostBack("lnkSendEmailTest", F("edEmailMessage", "<p>See {WebAddress} <img src=\"/images/a.png\" /></p>", "txtTestEmails", to));
        Assert.Contains("Email Test message was sent successfully.", s.Html);
        // Single requires exactly one new mail file for this unique address.
        string mail = NewFiles(Path.Combine(Site.WebDir, "App_Data/mail"), since).Single(m => m.Contains(to));
        Assert.Contains("<p>See http://127.0.0.1:8080 <img src=\"http://127.0.0.1:8080/images/a.png\" /></p>", mail);

        s.PostBack("ddMessageType", F("ddMessageType", "2"));
        // After switching to SMS, the test SMS file must carry the number and the message text.
        s.PostBack("lnkSendTextSMS", F("txbMessageSMS", "Hi " + title, "txtMobileNumbers", number));
        Assert.Contains("SMS Test message was sent successfully.", s.Html);
        Assert.Contains(NewFiles(Path.Combine(Site.WebDir, "App_Data/sms"), since), m => m.Contains("To: " + number) && m.Contains("Hi " + title));

        // A trailing comma in the numbers makes the page show the gateway's -1 error text.
        s.PostBack("lnkSendTextSMS", F("txbMessageSMS", "Hi", "txtMobileNumbers", number + ","));
        Assert.Contains("SMS Failed: No mobile number was given (error -1).", s.Html);
    }

    [Fact]
    public void SendMessageNowQueuesAnAdHocOnceOff()
    {
        string title = Unique("Now");
        var s = Open();
        s.PostBack("btnSendMessage");
        // The attribute order of the input is not fixed, so both orders of the id and the "Send
        // Now" value are allowed.
        Assert.Matches("<input[^>]*\\$btnSave\"[^>]*value=\"Send Now\"|value=\"Send Now\"[^>]*\\$btnSave\"", s.Html);
        s.PostBack("ddMessageType", F("ddMessageType", "2"));
        s.Click("btnSave", F("txtTitle", title, "txbMessageSMS", "Now then"));
        Assert.Contains("your message has been queued", s.Html);
        // The joined type and interval names must be Ad Hoc and Once Off, with isDraft and
        // isRecurring both 0.
        Assert.Equal("Ad Hoc|Once Off|0|0", Db.Scalar("SELECT CONCAT(t.campaignType, '|', i.`interval`, '|', c.isDraft, '|', c.isRecurring) FROM pal_Campaign c " +
            "JOIN pal_CampaignType t ON t.recId = c.campaignType JOIN pal_CampaignInterval i ON i.recId = c.`interval` WHERE c.campaignTitle = @p0", title));

        // a new campaign afterwards is scheduled again, not a once-off
        s.Click("btnCancel");
        s.PostBack("btnNewCampaign");
        // After the send-now form, a new campaign shows the start date again, no Ad Hoc option,
        // and type and interval selects that are enabled.
        Assert.Contains("txbStartDate", s.Html);
        Assert.DoesNotContain(">Ad Hoc<", s.Html);
        Assert.All(Regex.Matches(s.Html, "<select[^>]*\\$dd(CampaignType|Interval)\"[^>]*>").Cast<Match>(), m => Assert.DoesNotContain("aspNetDisabled", m.Value));
    }

    [Fact]
    public void LowCreditSendsThresholdMail()
    {
        var since = DateTime.UtcNow;
        string code = Db.Scalar("SELECT code FROM pal_Setup LIMIT 1").ToString();
        Open();
        var old = Db.Scalar("SELECT threshold FROM pal_SMSCredit WHERE customerCode = @p0", code);
        // Raising the threshold a million above the balance makes the next page load see low
        // credit.
        Db.Exec("UPDATE pal_SMSCredit SET threshold = availableBalance + 1000000 WHERE customerCode = @p0", code);
        // finally restores the old threshold even when Open throws, so other tests read the usual
        // credit state.
        try { Open(); }
        finally { Db.Exec("UPDATE pal_SMSCredit SET threshold = @p1 WHERE customerCode = @p0", code, old); }
        Assert.Contains(NewFiles(Path.Combine(Site.WebDir, "App_Data/mail"), since), m => m.Contains("Subject: SMS Credit Threshold Reached") && m.Contains("admin@example.com"));
    }
}
