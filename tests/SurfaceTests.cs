/*
 * Exercises the surface app builder end to end: creating and editing surfaces, linking them and
 * filtering the links, adding fields of many types, picklists, grid options, publishing, Excel
 * template export and import, and the framework_business data readers. The helpers drive
 * Admin_Surface.aspx through Site. NewSurface creates a surface and leaves the site on it,
 * AddField opens a new field editor, sets its type in a separate postback and saves, and Layout
 * adds a tab and a group so fields have a parent. Rows the page is not being tested on, such as
 * lookup categories, are written with Db, and results are checked in both the page and the tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using framework_business;
using framework_library;
using Xunit;

public class SurfaceTests
{
    /// <summary>
    /// Eight hex digits of a new GUID keep titles and category names from matching rows of other
    /// runs.
    /// </summary>
    static string U() => Guid.NewGuid().ToString("N").Substring(0, 8);
    /// <summary>
    /// Convert.ToInt32 maps a null Scalar to 0, so a lookup that finds no row returns 0.
    /// </summary>
    static int Id(string sql, params object[] a) => Convert.ToInt32(Db.Scalar(sql, a));
    /// <summary>
    /// Arguments pair up as key, value, so F("a", "1", "b", "2") gives {a: 1, b: 2}. A repeated key
    /// keeps its last value, and a null value makes PostBack drop that field.
    /// </summary>
    static Dictionary<string, string> F(params string[] kv)
    {
        var d = new Dictionary<string, string>();
        for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
        return d;
    }

    static Site Open()
    {
        var s = new Site();
        s.SignIn();
        Assert.Contains("Admin_Surface.aspx", s.Html); // in the Modules menu
        s.Get("/Admin_Surface.aspx");
        return s;
    }

    static void Edit(Site s, string title)
    {
        // The list is reloaded first so the edit link is looked for in the list, not in whatever
        // editor or error page was showing.
        s.Get("/Admin_Surface.aspx");
        s.PostBack(Rows.Target(s.Html, title, "lnkEdit"));
    }

    // New → Save through the form; the site stays on the new surface.
    static int NewSurface(Site s, string title)
    {
        s.Get("/Admin_Surface.aspx");
        s.PostBack("btnNewSurface");
        // btnSave is sent as __EVENTTARGET through PostBack, with the short name resolved against
        // the page, rather than clicked as a submit button.
        Assert.Contains("your surface app was created successfully.", s.PostBack("btnSave", F("txtSurface", title, "chkActive", "on")));
        // The id is read back by title because the page's reply does not carry it.
        return Id("SELECT recId FROM pal_Surface WHERE surface=@p0", title);
    }

    static string AddField(Site s, int type, string display, int parent, Dictionary<string, string> more = null,
        Dictionary<string, (string, byte[])> files = null)
    {
        // An editor left open by the previous call is closed first, so btnNewField starts a blank
        // field.
        if (s.Html.Contains("$btnCancelSurfaceField")) s.PostBack("btnCancelSurfaceField");
        s.PostBack("btnNewField");
        // Choosing the type is its own postback, and the save is made on the page that this
        // postback returns.
        s.PostBack("ddFieldTypes", F("ddFieldTypes", type.ToString()));
        // The caller's fields are copied first and then display, parent and active are set, so
        // these three win over anything in more. ddParentFields takes the parent field's id, or 0
        // for none.
        var f = new Dictionary<string, string>(more ?? F()) { ["surfaceField$txtDisplay"] = display, ["ddParentFields"] = parent.ToString(), ["chkActiveField"] = "on" };
        return s.Click("btnSaveSurfaceField", f, files);
    }

    static int FieldId(int surfaceId, string display) =>
        Id("SELECT recId FROM pal_SurfaceField WHERE surfaceId=@p0 AND surfaceFieldDisplay=@p1", surfaceId, display);

    // Tab "Main" with group "Info": returns the group's id.
    static int Layout(Site s, int surfaceId)
    {
        // The tab is type 1 with no parent, and the group is type 2 under it. The group's stored
        // name joins the two, "Main_Info", as FieldsOfEachTypeNamedFromParentAndGrandparent
        // asserts.
        AddField(s, 1, "Main", 0);
        AddField(s, 2, "Info", FieldId(surfaceId, "Main"));
        return FieldId(surfaceId, "Info");
    }

    static int Category(params string[] items)
    {
        Db.Exec("INSERT INTO pal_SurfaceLookupCategory (lookupCategory, isActive) VALUES (@p0, 1)", "Cat" + U());
        // MAX(recId) read after the insert gives the newest category, which this helper takes as
        // the one it just added.
        int id = Id("SELECT MAX(recId) FROM pal_SurfaceLookupCategory");
        for (int i = 0; i < items.Length; i++)
            Db.Exec("INSERT INTO pal_SurfaceLookup (categoryId, display, isActive, sequence) VALUES (@p0, @p1, 1, @p2)", id, items[i], i);
        return id;
    }

    [Fact]
    public void CreateRefuseSameNameEditAndDeactivate()
    {
        var s = Open();
        // The name is the title without spaces: "App 1a2b3c4d" becomes "App1a2b3c4d", the name
        // used for the generated control file checked below.
        string title = "App " + U(), name = title.Replace(" ", "");
        int id = NewSurface(s, title);
        // Saving a new surface writes a code-behind file for it into the web folder's
        // controls/surface directory.
        Assert.True(File.Exists(Path.Combine(Site.WebDir, "controls/surface", name + ".ascx.cs")));
        s.PostBack("btnCancel");
        Assert.Contains(title, s.Html);
        s.PostBack("btnNewSurface");
        // A second surface under the same title is refused.
        Assert.Contains("A surface app with this name already exists on the system", s.PostBack("btnSave", F("txtSurface", title)));

        Edit(s, title);
        Assert.Contains("your changes were updated successfully.", s.PostBack("btnSave", F("chkModal", "on")));
        Assert.Equal(1, Id("SELECT isModal FROM pal_Surface WHERE recId=@p0", id));
        // a column count that is not a number: the error page, and nothing half-read is stored
        s.PostBack("chkIsComparable", F("chkIsComparable", "on"));
        s.PostBack("btnSave", F("txtColumnCount", "two"));
        // isComparable is still 0 even though its box was ticked before the failed save.
        Assert.Equal(0, Id("SELECT isComparable FROM pal_Surface WHERE recId=@p0", id));
        // Edit reloads the list, which leaves the error page the previous save ended on.
        Edit(s, title);
        s.PostBack("btnCancel");
        // Remove deactivates the surface; the row stays with isActive 0.
        Assert.Contains("the selected Surface was deactivated successfully.", s.PostBack(Rows.Target(s.Html, title, "lnkRemove")));
        Assert.Equal(0, Id("SELECT isActive FROM pal_Surface WHERE recId=@p0", id));
    }

    [Fact]
    public void LinkedSurfacesAndTheirFilters()
    {
        var s = Open();
        string title = "Link " + U();
        int other = NewSurface(s, "Other " + U());
        int cat = Category("X", "Y");
        // A type-6 field tied to the new category is inserted straight onto the other surface, so
        // the filter step has a field with values X and Y.
        Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, lookupCategory, isActive) VALUES (@p0, 6, 'Kind', @p1, 1)", other, cat);
        // The other surface has only this one field, so selecting by surface finds it.
        int field = Id("SELECT recId FROM pal_SurfaceField WHERE surfaceId=@p0", other);
        int id = NewSurface(s, title);
        s.PostBack("chkIsLinkedSurface", F("chkIsLinkedSurface", "on"));
        // The linked list is posted with the save, after the box has been ticked in its own
        // postback.
        s.PostBack("btnSave", F("lstLinkedSurfaces", other.ToString()));
        Assert.Equal(other, Id("SELECT linkedSurfaceId FROM pal_SurfaceLink WHERE surfaceId=@p0", id));
        Edit(s, title);
        Assert.Matches("<option selected=\"selected\" value=\"" + other + "\"", s.Html);
        // unticked and ticked again: the stored link stays selected, and the surface is not offered to itself
        s.PostBack("chkIsLinkedSurface", F("chkIsLinkedSurface", null));
        s.PostBack("chkIsLinkedSurface", F("chkIsLinkedSurface", "on"));
        // Only the linked list is cut out, so the checks below cannot match an option in another
        // list.
        var list = Regex.Match(s.Html, "<select[^>]*lstLinkedSurfaces[\\s\\S]*?</select>").Value;
        Assert.Matches("<option selected=\"selected\" value=\"" + other + "\"", list);
        Assert.DoesNotContain("value=\"" + id + "\"", list);
        s.PostBack("btnSave");
        Assert.Equal(other, Id("SELECT linkedSurfaceId FROM pal_SurfaceLink WHERE surfaceId=@p0", id));

        s.PostBack("lnkLinkFilter");
        s.PostBack("ddlLinkedFilterField", F("ddlLinkedFilterField", field.ToString()));
        // "X\nY" posts two selected values. They are stored as one quoted, comma-joined string,
        // 'X','Y'.
        s.PostBack("btnSaveLinkFilters", F("lstLinkedFilterValue", "X\nY"));
        Assert.Equal("'X','Y'", Db.Scalar("SELECT filterValue FROM pal_SurfaceLink WHERE surfaceId=@p0 AND filterField=@p1", id, field));
    }

    [Fact]
    public void FieldsOfEachTypeNamedFromParentAndGrandparent()
    {
        var s = Open();
        string u = U(), childName = "Child" + u;
        int child = NewSurface(s, childName);
        Layout(s, child);
        int id = NewSurface(s, "Parent" + u);
        int group = Layout(s, id), cat = Category("A");
        // The group's stored name is the tab's name and the group's display joined by an
        // underscore.
        Assert.Equal("Main_Info", Db.Scalar("SELECT surfaceFieldName FROM pal_SurfaceField WHERE recId=@p0", group));
        const string ok = "your surface field was created successfully.";
        Assert.Contains(ok, AddField(s, 3, "First Name", group, F("ddActionTypes", "4"))); // Secure
        Assert.Contains(ok, AddField(s, 4, "Age", group));
        Assert.Contains(ok, AddField(s, 6, "Colour", group, F("ddLookupCategory", cat.ToString())));
        Assert.Contains(ok, AddField(s, 7, "Born", group));
        Assert.Contains(ok, AddField(s, 8, "Agree", group));
        // The grid field names its child surface by its title in ddSurfaceApps.
        Assert.Contains(ok, AddField(s, 11, "Lines", group, F("ddSurfaceApps", childName)));
        Assert.Contains(ok, AddField(s, 29, "Note", group));
        Assert.Contains(ok, AddField(s, 28, "Sign", group, F("ddControls", "63", "txtSigLabelText", "Sign here")));
        s.PostBack("btnCancelSurfaceField");
        // The drawing field is built step by step instead of through AddField, because ddControls
        // needs its own postback after the type is chosen and the save has to carry a file.
        s.PostBack("btnNewField");
        s.PostBack("ddFieldTypes", F("ddFieldTypes", "28"));
        s.PostBack("ddControls", F("ddControls", "64"));
        // The bytes decoded from the base64 literal are uploaded as dot.png into
        // fuDrawingPlaceholder.
        var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
        // the upload saves the new field first, so the click then updates it
        Assert.Contains("your changes were updated successfully.", s.Click("btnSaveSurfaceField", F("surfaceField$txtDisplay", "Draw", "ddParentFields", group.ToString(), "chkActiveField", "on"),
            new Dictionary<string, (string, byte[])> { ["fuDrawingPlaceholder"] = ("dot.png", png) }));
        // A type-16 field is accepted with parent 0, whereas the type-3 field in
        // FieldChecksFiltersEditAndDelete is refused without a parent.
        Assert.Contains(ok, AddField(s, 16, "Step", 0));
        // A field under the step is named from the step, giving "Step_Name".
        Assert.Contains(ok, AddField(s, 3, "Name", FieldId(id, "Step")));

        // The display's space is dropped from the name, "First Name" becoming "FirstName", and
        // isControlled is 1 for this field saved with action type 4.
        Assert.Equal("Main_Info_FirstName|1", Db.Scalar("SELECT CONCAT(surfaceFieldName, '|', isControlled) FROM pal_SurfaceField WHERE recId=@p0", FieldId(id, "First Name")));
        Assert.Equal("Step_Name", Db.Scalar("SELECT surfaceFieldName FROM pal_SurfaceField WHERE recId=@p0", FieldId(id, "Name")));
        Assert.Equal(cat, Id("SELECT lookupCategory FROM pal_SurfaceField WHERE recId=@p0", FieldId(id, "Colour")));
        // the grid field links its child surface back to the parent
        Assert.Equal("Parent" + u, Db.Scalar("SELECT relationalSurface FROM pal_SurfaceField WHERE surfaceId=@p0 AND surfaceFieldName='ParentSurfaceItemId' AND surfaceFieldTypeId=4 AND isHidden=1", child));
        // The signature label posted in txtSigLabelText is stored in the signature config for that
        // field.
        Assert.Equal("Sign here", Db.Scalar("SELECT labelText FROM pal_SurfaceSignatureConfig WHERE fieldId=@p0", FieldId(id, "Sign")));
        // The config stores the placeholder's file name, and the file itself sits in the web
        // folder's upload directory.
        var placeholder = (string)Db.Scalar("SELECT placeholder FROM pal_SurfaceDrawingConfig WHERE fieldId=@p0", FieldId(id, "Draw"));
        Assert.True(File.Exists(Path.Combine(Site.WebDir, "upload", placeholder)));
    }

    [Fact]
    public void FieldSavedUnderTheFirstOfTwoParents()
    {
        var s = Open();
        int id = NewSurface(s, "Two " + U());
        AddField(s, 1, "One", 0);
        AddField(s, 1, "Two", 0);
        Assert.Contains("your surface field was created successfully.", AddField(s, 2, "Grp", FieldId(id, "One")));
        // With two top-level tabs, the group keeps One, the parent that was posted, rather than
        // the later tab Two.
        Assert.Equal(FieldId(id, "One"), Id("SELECT parentId FROM pal_SurfaceField WHERE recId=@p0", FieldId(id, "Grp")));
    }

    [Fact]
    public void FieldChecksFiltersEditAndDelete()
    {
        var s = Open();
        string title = "Checks" + U();
        int id = NewSurface(s, title);
        int group = Layout(s, id);
        // A display of 130 characters is over the 128-character limit.
        Assert.Contains("cannot exceed 128 characters", AddField(s, 3, new string('x', 130), group));
        // A text field with "None" as its parent is refused.
        Assert.Contains("Parent cannot be \"None\".", AddField(s, 3, "Orphan", 0));
        AddField(s, 3, "City", group);
        Assert.Contains("A surface field with this name already exists on this surface app.", AddField(s, 3, "City", group));
        // A grid field that points at its own surface is refused.
        Assert.Contains("cannot be added as a grid field to the surface app", AddField(s, 11, "Self", group, F("ddSurfaceApps", title)));

        s.PostBack("btnCancelSurfaceField");
        // Choosing the tab lists the group but not the fields inside it; choosing the group then
        // lists those fields.
        s.PostBack("ddTabs", F("ddTabs", FieldId(id, "Main").ToString()));
        Assert.Contains("Main_Info", s.Html);
        Assert.DoesNotContain("Main_Info_City", s.Html);
        s.PostBack("ddGroups", F("ddGroups", group.ToString()));
        Assert.Contains("Main_Info_City", s.Html);

        // The sequence is set in the table so the editor can be seen to load it: 5 comes back as
        // the selected option.
        Db.Exec("UPDATE pal_SurfaceField SET sequence=5 WHERE surfaceId=@p0 AND surfaceFieldName='Main_Info_City'", id);
        s.PostBack(Rows.Target(s.Html, "Main_Info_City", "lnkEditField"));
        Assert.Contains("<option selected=\"selected\" value=\"5\">5</option>", s.Html);
        // Renaming the display to Town renames the stored field to Main_Info_Town, which the
        // delete below looks for.
        Assert.Contains("your changes were updated successfully.", s.Click("btnSaveSurfaceField", F("surfaceField$txtDisplay", "Town")));
        s.PostBack("btnCancelSurfaceField");
        Assert.Contains("the selected field was deleted successfully.", s.PostBack(Rows.Target(s.Html, "Main_Info_Town", "lnkRemoveField")));
        // A count of 0 shows the delete removed the row rather than deactivating it.
        Assert.Equal(0, Id("SELECT COUNT(*) FROM pal_SurfaceField WHERE surfaceId=@p0 AND surfaceFieldName='Main_Info_Town'", id));

        s.PostBack("btnSave", F("chkPublished", "on", "ddGroups", "0"));
        // With the app published, deleting the group is refused. The "</td>" suffix makes the
        // target match the cell ending in exactly Main_Info.
        Assert.Contains("the field cannot be deleted as the App has been published.", s.PostBack(Rows.Target(s.Html, "Main_Info</td>", "lnkRemoveField")));

        // a grid field with no surface chosen: the error page, and no half-read field is stored
        AddField(s, 11, "Loose", group);
        // A count of 0 shows that no field named Loose was stored.
        Assert.Equal(0, Id("SELECT COUNT(*) FROM pal_SurfaceField WHERE surfaceId=@p0 AND surfaceFieldDisplay='Loose'", id));
    }

    [Fact]
    public void PicklistsAndCategories()
    {
        var s = Open();
        NewSurface(s, "Pick" + U());
        string cat = "Cat" + U();
        s.PostBack("btnNewField");
        s.PostBack("ddFieldTypes", F("ddFieldTypes", "6"));
        // The picklist manager is opened from the field editor of a type-6 field, and the category
        // manager from there.
        s.PostBack("surfaceField$btnManagePicklists");
        s.PostBack("btnManageCategories");
        Assert.Contains("your category was created successfully.", s.PostBack("btnSaveCategory", F("txtCategory", cat)));
        int catId = Id("SELECT recId FROM pal_SurfaceLookupCategory WHERE lookupCategory=@p0", cat);
        s.PostBack("btnCloseCategory"); // the field editor's category list now has it
        // (?s) lets the match run across lines up to the end of the category list.
        Assert.Contains(">" + cat + "</option>", Regex.Match(s.Html, "(?s)<select[^>]*ddLookupCategory.*?</select>").Value);

        s.PostBack("ddCategorySelect", F("ddCategorySelect", catId.ToString()));
        // The keys carry the surfaceLookups1$ prefix because Resolve matches on "$" + key, so
        // "surfaceLookups1$txtDisplay" finds only that control's box and not another txtDisplay on
        // the page.
        var item = F("surfaceLookups1$txtDisplay", "Red", "surfaceLookups1$chkActive", "on");
        s.PostBack("btnNewPicklist");
        Assert.Contains("your item was created successfully.", s.PostBack("surfaceLookups1$btnSave", item));
        s.PostBack("surfaceLookups1$btnCancel");
        s.PostBack("btnNewPicklist");
        // Saving a second item with the same display is refused.
        Assert.Contains("A item with this name already exists on the system", s.PostBack("surfaceLookups1$btnSave", item));
        s.PostBack("surfaceLookups1$btnCancel");
        // "Red</td>" targets the row whose cell ends in exactly Red.
        s.PostBack(Rows.Target(s.Html, "Red</td>", "lnkEdit"));
        Assert.Contains("your changes were updated successfully.", s.PostBack("surfaceLookups1$btnSave", F("surfaceLookups1$txtDisplay", "Rose")));
        s.PostBack("surfaceLookups1$btnCancel");
        Assert.Contains("the selected item was deleted successfully.", s.PostBack(Rows.Target(s.Html, "Rose</td>", "lnkRemove")));
        // A count of 0 shows the delete removed the category's only item.
        Assert.Equal(0, Id("SELECT COUNT(*) FROM pal_SurfaceLookup WHERE categoryId=@p0", catId));
    }

    [Fact]
    public void GridOptionsAreSaved()
    {
        var s = Open();
        int id = NewSurface(s, "Grid" + U());
        int group = Layout(s, id);
        AddField(s, 3, "Code", group);
        s.PostBack("btnCancelSurfaceField");
        s.PostBack("btnGrid");
        Assert.Contains("Main_Info_Code", s.Html);
        // The page is split at each <tr, so each piece holds one table row; the piece that has
        // both the field's name and a chkIsGrid box is the row for that field.
        var row = Regex.Split(s.Html, "<tr[\\s>]").First(r => r.Contains("Main_Info_Code<") && r.Contains("chkIsGrid"));
        string box = Regex.Match(row, "name=\"([^\"]*chkIsGrid)\"").Groups[1].Value;
        // The sequence box shares the row's prefix, so its name comes from replacing chkIsGrid
        // with txtGridSequence in the box's name.
        s.PostBack("btnSaveGrid", F(box, "on", box.Replace("chkIsGrid", "txtGridSequence"), "4"));
        Assert.Contains("the grid options were saved successfully.", s.Html);
        // The field must have isGrid set and a grid sequence of 4.
        Assert.Equal(4, Id("SELECT gridSequence FROM pal_SurfaceField WHERE recId=@p0 AND isGrid=1", FieldId(id, "Code")));
    }

    [Fact]
    public void PublishPreviewRecreateAndRepublish()
    {
        var s = Open();
        string title = "Pub" + U();
        int id = NewSurface(s, title);
        int group = Layout(s, id);
        AddField(s, 3, "Town", group);
        AddField(s, 6, "Kind", group, F("ddLookupCategory", Category("Big").ToString()));
        s.PostBack("btnCancelSurfaceField");
        s.PostBack("btnSave", F("chkPublished", "on"));
        // Publishing is a second step: the flag is saved first, and the surface is then reopened.
        Edit(s, title); // the publish button shows once the surface is opened as published
        Assert.Contains("Your App was published successfully.", s.PostBack("btnPublish"));
        Assert.Equal(1, Id("SELECT isPublished FROM pal_Surface WHERE recId=@p0", id));
        // Publishing creates a view named pal_surfacedata_ plus the surface id in the pal schema.
        Assert.Equal(1, Id("SELECT COUNT(*) FROM information_schema.VIEWS WHERE TABLE_SCHEMA='pal' AND TABLE_NAME=@p0", "pal_surfacedata_" + id));

        s.PostBack("lnkPreview");
        Assert.Contains("$('#modPreview').modal();", s.Html);
        Assert.Contains("name=\"Main_Info_Town\"", s.Html);
        // The preview's drop-down starts with an empty option and then lists the category's items
        // by their text.
        Assert.Matches("<select name=\"Main_Info_Kind\"[^>]*><option value=\"\"></option><option>Big</option>", s.Html);

        s.PostBack("btnCancel");
        Assert.Contains("All Apps have been re-created", s.PostBack("btnRecreateApps"));
        Assert.Contains("All Apps have been re-published", s.PostBack("btnRepublishApps"));
    }

    [Fact]
    public void ExcelTemplateImportAndExport()
    {
        var s = Open();
        string title = "Xl" + U();
        int id = NewSurface(s, title);
        int group = Layout(s, id);
        AddField(s, 3, "Town", group);
        AddField(s, 4, "Age", group);
        // The export writes its file under upload/temp, named after the surface title, where the
        // test reads it back.
        string file = Path.Combine(Site.WebDir, "upload/temp", title + ".xlsx");

        s.PostBack("lnkExportTemplate");
        // An xlsx file is a zip archive, so the response body begins with the zip signature PK.
        Assert.StartsWith("PK", s.Html);
        DataTable sheet = utils.getDataTableFromExcel(file);
        // Template headers join tab, group and field display with "-:-", one column per field in
        // the order the fields were added.
        Assert.Equal(new[] { "Main-:-Info-:-Town", "Main-:-Info-:-Age" }, new[] { sheet.Columns[0].ColumnName, sheet.Columns[1].ColumnName });
        Assert.Empty(sheet.Rows);

        sheet.Rows.Add("Paris", "30");
        sheet.Rows.Add("Rome", "40");
        string upload = Path.GetTempFileName() + ".xlsx";
        // The filled sheet is written to a temp file, whose bytes are then uploaded.
        utils.ExportDataTabletoExcel(sheet, upload);
        Edit(s, title);
        Assert.Contains("Data imported sucessfully.", s.PostBack("lnkUpload", null,
            new Dictionary<string, (string, byte[])> { ["radDataUpload"] = ("data.xlsx", File.ReadAllBytes(upload)) }));

        s.PostBack("lnkExport");
        // The data export overwrites the same file path the template used.
        sheet = utils.getDataTableFromExcel(file);
        Assert.Equal(2, sheet.Rows.Count);
        // The second exported row is Rome, the second row imported.
        Assert.Equal("Rome", sheet.Rows[1]["Main-:-Info-:-Town"]);
    }

    [Fact]
    public void ImportMapsHeadersAndReadsApplyTheFilter()
    {
        string name = "Rd" + U();
        // The surface is inserted already published, so the readers can be called without using
        // the page.
        Db.Exec("INSERT INTO pal_Surface (surface, name, isActive, isPublished) VALUES (@p0, @p0, 1, 1)", name);
        int id = Id("SELECT recId FROM pal_Surface WHERE name=@p0", name);
        // Main_Old is inactive, so it must not appear among the data columns.
        Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, isActive, sequence) VALUES " +
                "(@p0, 3, 'Main_City', 1, 1), (@p0, 4, 'Main_Age', 1, 2), (@p0, 3, 'Main_Old', 0, 3)", id);
        var dt = new DataTable();
        // The Unknown header matches no field and is left out of the import.
        foreach (var c in new[] { "Main-:-City", "Main-:-Age", "Unknown" }) dt.Columns.Add(c);
        dt.Rows.Add("Paris", "30", "z");
        dt.Rows.Add("Rome", "40", "z");
        dt.Rows.Add("Oslo", "50", "z");
        Assert.True(surfaceHandler.ImportDataToSurface(dt, id, 0));

        DataTable all = xData.GetSurfaceDataAll(id, false, false);
        // The data table starts with itemID, surfaceId and isActive, followed by the active fields
        // in sequence. The count of 5 confirms that Main_Old and Unknown were dropped.
        Assert.Equal(new[] { "itemID", "surfaceId", "isActive", "Main_City", "Main_Age" }, new[] { 0, 1, 2, 3, 4 }.Select(i => all.Columns[i].ColumnName));
        Assert.Equal(5, all.Columns.Count);
        Assert.Equal("40", all.Rows[1]["Main_Age"]);

        // The filter is an SQL condition written in the stored field names.
        const string filter = "Main_City IN ('Paris','Oslo')";
        // Two of the three imported rows pass the filter.
        Assert.Equal(2, xData.GetSurfaceQueryDataCount(id, 0, "", filter, false));
        // With "Main_Age DESC" as the order, Oslo (50) comes before Paris (30) among the filtered
        // rows.
        Assert.Equal("Oslo", xData.GetSurfaceQueryDataPaged(id, 0, 2, "Main_Age DESC", "", 1, 0, filter, true, false).Rows[0]["Main_City"]);

        var s = Open();
        Edit(s, name);
        // Publishing builds the view that the published-data readers below query.
        Assert.Contains("Your App was published successfully.", s.PostBack("btnPublish"));
        Assert.Equal(2, xData.GetPublishedSurfaceDataCount(id, 0, "", filter, false));
        // Ordered by itemID, the filtered rows come back in import order, Paris then Oslo.
        Assert.Equal(new[] { "Paris", "Oslo" }, xData.GetPublishedSurfaceDataPaged(id, 0, 2, "itemID", "", 1, 0, filter, true, false)
            .Rows.Cast<DataRow>().Select(r => r["Main_City"].ToString()));
    }
}
