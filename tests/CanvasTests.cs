/*
 * Drives the Pages screen (Admin_Canvas.aspx) the same way: pages are seeded straight into
 * pal_Canvas, row links are found after a page's display text, and results are checked in the HTML
 * and the tables. Postbacks keep the level being browsed in the session, so the child, parent and
 * remove links each change what the next list shows. One test writes a probe page beside a
 * generated composite control so that ASP.NET compiles and renders it, and removes the files in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

public class CanvasTests
{
    /// <summary>
    /// The display has a space, which AddPage and the save store in name as "~", e.g. "Page
    /// 3f2a9c01be" becomes "Page~3f2a9c01be".
    /// </summary>
    static string NewName() => "Page " + Guid.NewGuid().ToString("N").Substring(0, 10);

    static Site OpenCanvas()
    {
        var site = new Site();
        Assert.Contains("href=\"Admin_Canvas.aspx\"", site.SignIn()); // the menu's "Pages" link
        site.Get("/Admin_Canvas.aspx");
        return site;
    }

    // The postback target of a row link (lnkEdit, lnkChildren, ...) in the list row showing display.
    static string RowLink(Site site, string display, string link)
    {
        int at = site.Html.IndexOf(display);
        Assert.True(at >= 0, display + " is not listed");
        // Matches from the row's position onward, and only with the &#39; quote encoding.
        var m = new Regex("__doPostBack\\(&#39;([^&]*\\$" + link + ")&#39;").Match(site.Html, at);
        return m.Groups[1].Value;
    }

    // The selected values of a list, comma-joined.
    static string Selected(string html, string list)
    {
        // Singleline lets .*? span lines, and being lazy it stops at the first </select> after the
        // named list.
        var block = Regex.Match(html, "name=\"[^\"]*\\$" + list + "\".*?</select>", RegexOptions.Singleline).Value;
        // Only options written with selected before value are read, so a value-first attribute
        // order would give "".
        return string.Join(",", Regex.Matches(block, "selected=\"selected\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
    }

    /// <summary>
    /// parentId 0 puts the page at the root, and sequence orders siblings.
    /// </summary>
    static int AddPage(string display, int parentId, int sequence, bool active = true) =>
        Convert.ToInt32(Db.Scalar("INSERT INTO pal_Canvas (display, name, parentId, sequence, isActive) VALUES (@p0, @p1, @p2, @p3, @p4); SELECT LAST_INSERT_ID()",
            display, display.Replace(" ", "~"), parentId, sequence, active));

    static string Save(Site site, Dictionary<string, string> fields) => site.Click("btnSave", fields);

    [Fact]
    public void BrowseCountsChildrenAndMovesBetweenLevels()
    {
        string parent = NewName(), late = NewName(), early = NewName(), hidden = NewName();
        int parentId = AddPage(parent, 0, 0);
        AddPage(late, parentId, 2);
        AddPage(early, parentId, 1);
        AddPage(hidden, parentId, 0, false);
        var site = OpenCanvas();
        // Three children were added, one inactive, and the badge still counts 3.
        Assert.Equal("3", Regex.Match(site.Html.Substring(site.Html.IndexOf(parent)), "class=\"badge\">(\\d+)<").Groups[1].Value);
        var html = site.PostBack(RowLink(site, parent, "lnkChildren"));
        // Sequence 1 lists before 2 regardless of insert order, and the inactive child and the
        // parent are not on the child level.
        Assert.True(html.IndexOf(early) >= 0 && html.IndexOf(early) < html.IndexOf(late));
        Assert.DoesNotContain(hidden, html);
        Assert.DoesNotContain(parent, html);
        // lnkParent on a child returns to the level showing the parent.
        Assert.Contains(parent, site.PostBack(RowLink(site, early, "lnkParent")));
    }

    [Fact]
    public void CreateRefusesASecondPageWithTheSameName()
    {
        var site = OpenCanvas();
        string name = NewName();
        site.PostBack("btnNewCanvas");
        Assert.Contains("your canvas was created successfully.", Save(site, new Dictionary<string, string> { ["txtName"] = name }));
        site.PostBack("btnCancel");
        site.PostBack("btnNewCanvas");
        Assert.Contains("A Page Canvas with this name already exists on the system", Save(site, new Dictionary<string, string> { ["txtName"] = name }));
        // Only the first save stored a row, with display as typed and name with "~".
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Canvas WHERE display=@p0 AND name=@p1 AND isActive=1", name, name.Replace(" ", "~"))));
    }

    [Fact]
    public void EditStoresModuleContentAndRestriction()
    {
        string name = NewName();
        int id = AddPage(name, 0, 0);
        var contentId = Db.Scalar("INSERT INTO pal_Content (title, isActive) VALUES (@p0, 1); SELECT LAST_INSERT_ID()", "Block " + name).ToString();
        var site = OpenCanvas();
        site.PostBack(RowLink(site, name, "lnkEdit"));
        site.PostBack("ddCanvasType", new Dictionary<string, string> { ["ddCanvasType"] = "2" }); // pNums.Module.content
        Assert.Contains("your changes were updated successfully.",
            Save(site, new Dictionary<string, string> { ["ddContentPages"] = contentId, ["lstUserTypes"] = "0\n6" }));
        // One metadata row links module 2 to the chosen content block, active.
        Assert.Equal("2," + contentId + ",1", Db.Scalar("SELECT GROUP_CONCAT(CONCAT(moduleId, ',', entityId, ',', isActive)) FROM pal_CanvasMetaData WHERE canvasId=@p0", id));
        // Two chosen user types are stored as "0,6" and mark the page restricted.
        Assert.Equal("0,6|1", Db.Scalar("SELECT CONCAT(userTypes, '|', isRestricted) FROM pal_Canvas WHERE recId=@p0", id));
        site.PostBack("btnCancel");
        var html = site.PostBack(RowLink(site, name, "lnkEdit"));
        Assert.Equal(contentId, Selected(html, "ddContentPages"));
        Assert.Equal("0,6", Selected(html, "lstUserTypes"));
    }

    [Fact]
    public void CompositeIsWrittenAndRebuiltWhenAChildIsSaved()
    {
        string parent = NewName(), child = NewName();
        var site = OpenCanvas();
        site.PostBack("btnNewCanvas");
        Save(site, new Dictionary<string, string> { ["txtName"] = parent, ["chkIsComposite"] = "on" });
        var parentId = Db.Scalar("SELECT recId FROM pal_Canvas WHERE display=@p0", parent).ToString();
        // Saving a composite page adds a pal_Composite row named after its display and writes an
        // .ascx with its code-behind under the "~" name.
        Assert.Equal(parent, Db.Scalar("SELECT composite FROM pal_Composite WHERE canvasId=@p0", parentId));
        string file = Path.Combine(Site.WebDir, "controls/composite", parent.Replace(" ", "~") + ".ascx");
        string probe = Path.Combine(Site.WebDir, "controls/composite", "probe" + parentId + ".aspx");
        try
        {
            Assert.True(File.Exists(file) && File.Exists(file + ".cs"));
            site.PostBack("btnCancel");
            site.PostBack("btnNewCanvas");
            // Saving a child with this parent rewrites the parent's control to include the child.
            Save(site, new Dictionary<string, string> { ["txtName"] = child, ["ddParent"] = parentId });
            Assert.Contains(child, File.ReadAllText(file));
            // ASP.NET compiles the generated control when a page loads it.
            File.WriteAllText(probe, "<%@ Page Language=\"C#\" %><%@ Register TagPrefix=\"c\" TagName=\"c\" Src=\"" + Path.GetFileName(file) + "\" %><c:c runat=\"server\" />");
            var html = site.Get("/controls/composite/" + Path.GetFileName(probe));
            Assert.Equal(HttpStatusCode.OK, site.Status);
            // The child's display is rendered as an h3 heading.
            Assert.Contains("<h3>" + child + "</h3>", html);
        }
        finally
        {
            // File.Delete does nothing for a missing file, so cleanup also runs when an assertion
            // failed before the probe was written.
            foreach (var f in new[] { probe, file, file + ".cs" }) File.Delete(f);
        }
    }

    [Fact]
    public void ExplorerSettingsOpenWithDefaultsAndSave()
    {
        string name = NewName();
        int id = AddPage(name, 0, 0);
        var site = OpenCanvas();
        site.PostBack(RowLink(site, name, "lnkEdit"));
        site.PostBack("ddCanvasType", new Dictionary<string, string> { ["ddCanvasType"] = "9" }); // pNums.Module.internalFileExplorer
        // Opening the settings on a page with no config shows the defaults, including view role 6.
        var html = site.Click("btnManageExplorerConfig");
        Assert.Contains("$('#modExplorerConfig').modal();", html);
        Assert.Contains("value=\"104857600\"", html);
        Assert.Equal("6", Selected(html, "ddExConfigViewRole"));
        html = site.Click("btnSaveExplorerConfig", new Dictionary<string, string> { ["txtExConfigPageSize"] = "30", ["ddExConfigAddRole"] = "0" });
        Assert.Contains("$('#modExplorerConfig').modal('toggle');", html);
        // Only page size and add role were posted; the other values are the defaults, in the order
        // roleView, roleAdd, roleDelete, maxFileSize, allowPaging, pageSize.
        Assert.Equal("6,0,6,104857600,1,30", Db.Scalar("SELECT CONCAT_WS(',', roleView, roleAdd, roleDelete, maxFileSize, allowPaging, pageSize) FROM pal_FileExplorerConfig WHERE canvasId=@p0", id));
        Assert.Contains("value=\"30\"", site.Click("btnManageExplorerConfig"));
    }

    [Fact]
    public void DeleteRemovesThePageAndReturnsToTheRootWhenTheLevelEmpties()
    {
        string parent = NewName(), first = NewName(), second = NewName();
        int parentId = AddPage(parent, 0, 0);
        int firstId = AddPage(first, parentId, 1);
        AddPage(second, parentId, 2);
        Db.Exec("INSERT INTO pal_CanvasMetaData (canvasId, moduleId, isActive) VALUES (@p0, 2, 1)", firstId);
        var site = OpenCanvas();
        site.PostBack(RowLink(site, parent, "lnkChildren"));
        var html = site.PostBack(RowLink(site, first, "lnkRemove"));
        Assert.Contains("the selected canvas was deleted successfully.", html);
        // Both the page and its metadata row are gone.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT (SELECT COUNT(*) FROM pal_Canvas WHERE recId=@p0) + (SELECT COUNT(*) FROM pal_CanvasMetaData WHERE canvasId=@p0)", firstId)));
        Assert.True(html.Contains(second) && !html.Contains(parent)); // the level still has a page
        html = site.PostBack(RowLink(site, second, "lnkRemove"));
        // Removing the level's last page shows the root again, where the parent is listed.
        Assert.Contains(parent, html); // back at the root
    }
}
