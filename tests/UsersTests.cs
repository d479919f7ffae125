/*
 * Drives the user administration page end to end through Site sessions: each test signs in, opens
 * the users list, acts through postbacks and clicks, then checks the returned HTML, the pal_User
 * row read back by SQL, and the .eml files written under App_Data/mail. Every test makes its own
 * random email, so rows and mails from other tests or earlier runs never match its queries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

// Postback target of a row's link button: the table row holding `text`, link id ending in `link`.
public static class Rows
{
    public static string Target(string html, string text, string link)
    {
        // Splitting on "<tr" followed by whitespace or ">" gives one chunk per table row; First
        // throws if no chunk contains text.
        var row = Regex.Split(html, "<tr[\\s>]").First(r => r.Contains(text));
        // Matches a quoted string, with a plain or HTML-encoded apostrophe, that ends in "$" plus
        // link, such as 'x$lnkEdit' for link lnkEdit; link goes into the pattern unescaped, and
        // with no match the result is the empty string.
        return Regex.Match(row, "(?:'|&#39;)([^'&]*\\$" + link + ")(?:'|&#39;)").Groups[1].Value;
    }
}

public class UsersTests
{
    /// <summary>
    /// Ten hex digits of a new GUID make each address unique, so rows and mails found by it belong
    /// to one test only.
    /// </summary>
    static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";

    static Site OpenUsers()
    {
        var site = new Site();
        site.SignIn();
        site.Get("/Admin_Users.aspx");
        return site;
    }

    // Fills the new-user form as an Installation user with two modules and saves it.
    static string Create(Site site, string email)
    {
        site.PostBack("btnNewUser");
        // The user type is posted on its own before the form fields are sent with the save click.
        site.PostBack("ddUserType", new Dictionary<string, string> { ["ddUserType"] = "7" });
        // lstModules carries two selected values separated by a newline; the creation test expects
        // them stored as "2,5".
        return site.Click("btnSave", new Dictionary<string, string>
        {
            ["txtName"] = "Nia", ["txtSurname"] = "Tester", ["txtEmail"] = email, ["txbBirthDate"] = "",
            ["lstModules"] = "2\n5",
        });
    }

    /// <summary>
    /// Mails are matched by the literal "To: " plus address anywhere in the file, so every .eml in
    /// the folder is read on each call.
    /// </summary>
    static string[] Mails(string email) =>
        Directory.GetFiles(Path.Combine(Site.WebDir, "App_Data/mail"), "*.eml")
            .Select(File.ReadAllText).Where(m => m.Contains("To: " + email)).ToArray();

    static string MailBody(string mail)
    {
        // Headers end at the first blank line; if there is none, IndexOf gives -1 and the body
        // starts at index 3.
        var body = mail.Substring(mail.IndexOf("\r\n\r\n") + 4);
        // The encoding is found by searching the whole mail, headers included, and base64 bodies
        // are decoded as UTF-8.
        if (mail.Contains("Content-Transfer-Encoding: base64"))
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(body.Trim()));
        if (mail.Contains("quoted-printable"))
            return Regex.Replace(body.Replace("=\r\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        return body;
    }

    [Fact]
    public void ListShowsUsersWithTypeNamesAsWords()
    {
        var email = NewEmail();
        // The SQL takes the customer code from the first pal_Setup row and stores userType 6,
        // which the list must show as the words asserted below.
        Db.Exec("INSERT INTO pal_User (name, surname, email, userType, customerCode, isActive) SELECT 'Lee', 'List', @p0, 6, code, 1 FROM pal_Setup LIMIT 1", email);
        var html = OpenUsers().Html;
        Assert.Contains(email, html);
        Assert.Contains("lblUserType\">Site Administrator</span>", Regex.Split(html, "<tr[\\s>]").First(r => r.Contains(email)));
    }

    [Fact]
    public void NewUserIsCreatedAndGetsWelcomeMail()
    {
        var site = OpenUsers();
        var email = NewEmail();
        // Create returns the HTML after the save click, which must carry the success message.
        Assert.Contains("your user was created successfully.", Create(site, email));
        Assert.Contains("Welcome email was sent", site.Html);
        Assert.Equal("2,5", Db.Scalar("SELECT modules FROM pal_User WHERE email=@p0", email));
        var body = MailBody(Assert.Single(Mails(email)));
        Assert.Contains("Nia", body);
        // The body may hold no '{', so no placeholder in braces is left unfilled.
        Assert.DoesNotContain("{", body);
        var code = (string)Db.Scalar("SELECT resetCode FROM pal_User WHERE email=@p0", email);
        Assert.Equal(6, code.Length);
    }

    [Fact]
    public void NewUserSetsPasswordFromWelcomeMailAndSignsIn()
    {
        var email = NewEmail();
        Create(OpenUsers(), email);
        // The link comes from the href whose path has /reset?code= and is HTML-decoded, since an
        // attribute can encode '&' as &amp;.
        var link = Regex.Match(MailBody(Assert.Single(Mails(email))), "href=\"([^\"]*/reset\\?code=[^\"]*)\"").Groups[1].Value;
        // A fresh Site that hasn't signed in follows the link.
        var site = new Site();
        site.Get(WebUtility.HtmlDecode(link));
        Dictionary<string, string> Passwords(string confirm) => new Dictionary<string, string> { ["txtPassword"] = "secret", ["txtConfirm"] = confirm };
        Assert.Contains("Please enter the same password twice", site.Click("btnSetPassword", Passwords("other")));
        Assert.Contains("Your password was set.", site.Click("btnSetPassword", Passwords("secret")));
        // A third submit with the same link must be refused, so a reset code works only once.
        Assert.Contains("This link is not valid or was already used", site.Click("btnSetPassword", Passwords("secret")));
        var html = new Site().SignIn(email, "secret");
        // The menu reflects modules 2 and 5: content and campaigns links present, surface absent.
        Assert.Contains("<a href=\"Admin_Content.aspx\">", html);
        Assert.Contains("Admin_Campaigns.aspx", html);
        Assert.DoesNotContain("Admin_Surface.aspx", html);
    }

    [Fact]
    public void SameEmailForSameCustomerIsRefused()
    {
        var site = OpenUsers();
        var email = NewEmail();
        Create(site, email);
        // Cancel returns to the list so the second Create starts from a new form.
        site.PostBack("btnCancel");
        Assert.Contains("An user with this email already exists on the system", Create(site, email));
        // A count of 1 shows the refused save wrote no row.
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_User WHERE email=@p0", email)));
    }

    [Fact]
    public void EditUpdatesAndResetSendsNewCode()
    {
        var site = OpenUsers();
        var email = NewEmail();
        Create(site, email);
        site.PostBack("btnCancel");
        // The code from creation, kept to compare with the one the reset issues.
        var code = Db.Scalar("SELECT resetCode FROM pal_User WHERE email=@p0", email);

        site.PostBack(Rows.Target(site.Html, email, "lnkEdit"));
        Assert.Contains("your changes were updated successfully.", site.Click("btnSave", new Dictionary<string, string> { ["txtSurname"] = "Edited" }));
        Assert.Equal("Edited", Db.Scalar("SELECT surname FROM pal_User WHERE email=@p0", email));
        // A plain save clears the reset code.
        Assert.Equal("", Db.Scalar("SELECT resetCode FROM pal_User WHERE email=@p0", email));

        // Saving with only the reset box checked issues a new 6-char code and sends a second mail
        // besides the welcome one.
        site.Click("btnSave", new Dictionary<string, string> { ["chkReset"] = "on" });
        Assert.Contains("Welcome email was sent", site.Html);
        var newCode = (string)Db.Scalar("SELECT resetCode FROM pal_User WHERE email=@p0", email);
        Assert.Equal(6, newCode.Length);
        Assert.NotEqual(code, newCode);
        Assert.Equal(2, Mails(email).Length);
    }

    [Fact]
    public void DeleteRemovesTheUser()
    {
        var site = OpenUsers();
        var email = NewEmail();
        Create(site, email);
        site.PostBack("btnCancel");
        // The remove link's postback returns the list page with the deletion message.
        Assert.Contains("the selected user was deleted successfully.", site.PostBack(Rows.Target(site.Html, email, "lnkRemove")));
        Assert.Null(Db.Scalar("SELECT recId FROM pal_User WHERE email=@p0", email));
        Assert.DoesNotContain(email, site.Html);
    }
}
