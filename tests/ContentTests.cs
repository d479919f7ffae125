/*
 * Drives the admin content-block page through Site as a signed-in administrator and checks both
 * the rendered HTML and the pal_Content rows through Db. Each test makes its own titles with
 * NewTitle, so it can search the whole page or table for its title without matching rows from
 * other runs. OpenContent signs in, confirms the menu links the page, then loads it. Save posts
 * the editor with a title, sequence 3 and the active box ticked, and returns the page that comes
 * back.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Xunit;

public class ContentTests
{
    /// <summary>
    /// The suffix is the first 10 hex digits of a fresh GUID, so two titles made in one test differ
    /// and neither is likely to match a row left by an earlier run.
    /// </summary>
    static string NewTitle() => "Block " + Guid.NewGuid().ToString("N").Substring(0, 10);

    static Site OpenContent()
    {
        var site = new Site();
        site.SignIn();
        Assert.Contains("Admin_Content.aspx", site.Html); // in the Modules menu
        site.Get("/Admin_Content.aspx");
        return site;
    }

    /// <summary>
    /// The response HTML is returned so callers can assert on the success or refusal message; the
    /// sequence posted here is the 3 that SaveCreatesThenUpdatesTheSameRow reads back.
    /// </summary>
    static string Save(Site site, string title) =>
        site.Click("btnSave", new Dictionary<string, string> { ["txtTitle"] = title, ["ddSequence"] = "3", ["chkActive"] = "on" });

    [Fact]
    public void ListShowsEveryBlockBySequence()
    {
        string late = NewTitle(), early = NewTitle();
        // The later-sequence block is inserted first, so the page order below can only come from
        // sequence and not from insertion order; the inactive one also has to appear for the
        // assertion to pass.
        Db.Exec("INSERT INTO pal_Content (title, isActive, sequence) VALUES (@p0, 0, 2), (@p1, 1, 1)", late, early);
        var html = OpenContent().Html;
        // The >= 0 guard is needed because IndexOf returns -1 when early is missing, and -1 would
        // still be less than the position of late.
        Assert.True(html.IndexOf(early) >= 0 && html.IndexOf(early) < html.IndexOf(late));
    }

    [Fact]
    public void TemplateFillsTheEditor()
    {
        var site = OpenContent();
        site.PostBack("btnNewContent");
        // The template id is looked up by type and name rather than written in, so the test works
        // whatever recId the seeded template row has.
        var id = Db.Scalar("SELECT recId FROM pal_Template WHERE templateTypeId=2 AND templateName='Two Columns'").ToString();
        // The editor's content comes back HTML-encoded inside the page, so it is decoded before
        // searching for the raw paragraph.
        var html = WebUtility.HtmlDecode(site.PostBack("ddTemplates", new Dictionary<string, string> { ["ddTemplates"] = id }));
        Assert.Contains("<p>Right column.</p>", html);
    }

    [Fact]
    public void SaveCreatesThenUpdatesTheSameRow()
    {
        var site = OpenContent();
        var title = NewTitle();
        site.PostBack("btnNewContent");
        Assert.Contains("your Content Page was created successfully.", Save(site, title));
        Assert.Contains("your changes were updated successfully.", Save(site, title));
        // A count of exactly 1 shows that the second save updated the row made by the first
        // instead of inserting another.
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Content WHERE title=@p0", title)));
        Assert.Equal(3, Convert.ToInt32(Db.Scalar("SELECT sequence FROM pal_Content WHERE title=@p0", title)));
    }

    [Fact]
    public void SameTitleIsRefused()
    {
        var site = OpenContent();
        var title = NewTitle();
        site.PostBack("btnNewContent");
        Save(site, title);
        site.PostBack("btnCancel");
        site.PostBack("btnNewContent");
        Assert.Contains("A content page with this title already exists on the system", Save(site, title));
    }

    [Fact]
    public void EditThenDelete()
    {
        var title = NewTitle();
        Db.Exec("INSERT INTO pal_Content (title, contentHTML, isActive, sequence) VALUES (@p0, '<p>old</p>', 1, 5)", title);
        var site = OpenContent();
        site.PostBack(Rows.Target(site.Html, title, "lnkEdit"));
        // The stored HTML shows up encoded in the editor, which confirms the edit link opened this
        // block.
        Assert.Contains("&lt;p&gt;old&lt;/p&gt;", site.Html);
        Assert.Contains("your changes were updated successfully.",
            site.Click("btnSave", new Dictionary<string, string> { ["edContent"] = "<p>new</p>" }));
        Assert.Equal("<p>new</p>", Db.Scalar("SELECT contentHTML FROM pal_Content WHERE title=@p0", title));

        site.PostBack("btnCancel");
        Assert.Contains("the selected Content was deleted successfully.", site.PostBack(Rows.Target(site.Html, title, "lnkRemove")));
        // Scalar returns null when no row matches, so null here means the delete removed the row.
        Assert.Null(Db.Scalar("SELECT recId FROM pal_Content WHERE title=@p0", title));
    }
}
