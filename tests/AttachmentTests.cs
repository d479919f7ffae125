/*
 * End-to-end tests of the Admin_Attachments page. Each test seeds rows straight into the database
 * with a random suffix, signs in, and loads the page for one owner (module plus entity). It then
 * drives the page through postbacks that carry posted files. Finally it checks the returned HTML,
 * the pal_Attachment rows and the files written under the site's upload folder. The helpers create
 * owners and attachments, open the page, post an upload and read the newest attachment of an
 * owner.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Xunit;

public class AttachmentTests
{
    const int Product = 10, SurfaceItems = 11, Notes = 12, Tasks = 13; // pNums.Module

    /// <summary>
    /// Eight hex characters from a new GUID, added to seeded names so that each test's assertions
    /// match only its own rows.
    /// </summary>
    static string U() => Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>
    /// Appends SELECT LAST_INSERT_ID() so the same call both inserts and returns the new row's key,
    /// converted to an int.
    /// </summary>
    static int Id(string sql, params object[] args) => Convert.ToInt32(Db.Scalar(sql + "; SELECT LAST_INSERT_ID()", args));

    /// <summary>
    /// Seeds an attachment row only, with typeId 2 unless told otherwise and the file name display
    /// + ".txt". No file is written to disk, so such rows serve the listing checks.
    /// </summary>
    static int Attach(int module, int entity, string display, int type = 2) =>
        Id("INSERT INTO pal_Attachment (moduleId, entityId, typeId, display, fileName, isActive) VALUES (@p0, @p1, @p2, @p3, @p4, 1)",
            module, entity, type, display, display + ".txt");

    /// <summary>
    /// Looks the surface up by name and creates it only when the lookup yields null. Tests reusing
    /// a name such as HelpGuides therefore share one surface, while each call still adds a fresh
    /// item.
    /// </summary>
    static int SurfaceItem(string surfaceName, string name)
    {
        int surface = Convert.ToInt32(Db.Scalar("SELECT recId FROM pal_Surface WHERE name=@p0", name) ??
            Id("INSERT INTO pal_Surface (surface, name, isActive) VALUES (@p0, @p1, 1)", surfaceName, name));
        return Id("INSERT INTO pal_SurfaceItem (surfaceId, isActive) VALUES (@p0, 1)", surface);
    }

    /// <summary>
    /// Signs in as the given address, the seeded admin by default, and loads the list for one
    /// owner. The extra argument carries further query text such as HistorySurfaceItemId.
    /// </summary>
    static Site Open(int module, int entity, string extra = "", string email = "admin@example.com")
    {
        var site = new Site();
        site.SignIn(email);
        site.Get("/Admin_Attachments.aspx?moduleId=" + module + "&entityId=" + entity + extra);
        return site;
    }

    /// <summary>
    /// Opens the new-attachment form, then posts Save with a single file in the named upload
    /// control. The tests read the result as the page that came back.
    /// </summary>
    static string Upload(Site site, string control, string fileName, byte[] data)
    {
        site.Click("btnNewAttachment");
        return site.Click("btnSave", null, new Dictionary<string, (string, byte[])> { [control] = (fileName, data) });
    }

    /// <summary>
    /// A blank PNG of the given size; only its dimensions matter to the resize checks.
    /// </summary>
    static byte[] Png(int width, int height)
    {
        using (var bmp = new Bitmap(width, height))
        using (var ms = new MemoryStream())
        {
            bmp.Save(ms, ImageFormat.Png);
            return ms.ToArray();
        }
    }

    static Size SizeOf(string path)
    {
        using (var img = Image.FromFile(path)) return img.Size;
    }

    /// <summary>
    /// Latest attachment of the owner by highest recId, so after several uploads it reads the
    /// newest one. It is null once the owner has none, which the removal checks rely on.
    /// </summary>
    static object Row(string column, int module, int entity) =>
        Db.Scalar("SELECT " + column + " FROM pal_Attachment WHERE moduleId=@p0 AND entityId=@p1 ORDER BY recId DESC LIMIT 1", module, entity);

    static string UploadPath(string folder, string file) => Path.Combine(Site.WebDir, "upload", folder, file);

    [Fact]
    public void ListShowsAttachmentsUnderTheOwnersName()
    {
        string u = U();
        int product = Id("INSERT INTO pal_Product (display) VALUES (@p0)", "Product " + u);
        int note = Id("INSERT INTO pal_Note (title, isActive) VALUES (@p0, 1)", "Note " + u);
        int item = SurfaceItem("Surface " + u, "S" + u);
        Attach(Product, product, "pfile" + u);
        Attach(Notes, note, "nfile" + u);
        Attach(SurfaceItems, item, "sfile" + u);

        var html = Open(Product, product).Html;
        Assert.Contains("Product " + u, html);
        Assert.Contains("pfile" + u, html);
        // Attachments of a different owner must not leak into this owner's list.
        Assert.DoesNotContain("nfile" + u, html);
        Assert.Contains("nfile" + u, Open(Notes, note).Html);
        Assert.Contains("Note " + u, Open(Notes, note).Html);
        html = Open(SurfaceItems, item).Html;
        Assert.Contains("Surface " + u, html); // the surface's title
        Assert.Contains("sfile" + u, html);
    }

    [Fact]
    public void TaskListComesFromTheProcedureAndUploadsGoToTheTaskFolder()
    {
        string u = U();
        int task = Id("INSERT INTO pal_Task (name) VALUES (@p0)", "Task " + u);
        // Two history rows of one task and one row of another task. The list is scoped to the
        // task, so the second row's file appears and the other task's does not.
        int first = Id("INSERT INTO pal_TaskHistory (taskId) VALUES (@p0)", task);
        int second = Id("INSERT INTO pal_TaskHistory (taskId) VALUES (@p0)", task);
        int otherTask = Id("INSERT INTO pal_Task (name) VALUES (@p0)", "Other " + u);
        Attach(Tasks, second, "later" + u);
        Attach(Tasks, Id("INSERT INTO pal_TaskHistory (taskId) VALUES (@p0)", otherTask), "foreign" + u);

        var site = Open(Tasks, first);
        Assert.Contains("Task: Task " + u, site.Html);
        Assert.Contains("later" + u, site.Html);        // another history row of the same task
        Assert.DoesNotContain("foreign" + u, site.Html);

        string html = Upload(site, "radDocUpload", "plan" + u + ".txt", Encoding.ASCII.GetBytes("plan"));
        // The folder is named after the task id, not the history row that owns the attachment.
        Assert.Equal("task/" + task, Row("folderName", Tasks, first));
        string file = (string)Row("fileName", Tasks, first);
        Assert.True(File.Exists(UploadPath("task/" + task, file)));
        Assert.Contains("/upload/task/" + task + "/" + file + "\" target=\"_blank\">", html);

        // Removing that row leaves the history entry with no attachment.
        site.PostBack(Rows.Target(site.Html, "plan" + u, "lnkRemove"));
        Assert.Null(Row("recId", Tasks, first));
    }

    [Fact]
    public void ImageUploadWritesMainImageAndThumbnail()
    {
        int product = Id("INSERT INTO pal_Product (display) VALUES (@p0)", "Product " + U());
        // An 800x600 image whose name holds an ampersand tests both the resizing and the HTML
        // encoding of the title.
        var html = Upload(Open(Product, product), "radImageUpload", "R&D.png", Png(800, 600));

        Assert.Equal(1, Convert.ToInt32(Row("typeId", Product, product))); // Image
        Assert.Equal("products", Row("folderName", Product, product));
        string file = (string)Row("fileName", Product, product);
        // The stored name begins with the owner's id and an underscore, and the product's own
        // fileName column receives the same name.
        Assert.StartsWith(product + "_", file);
        Assert.Equal(file, Db.Scalar("SELECT fileName FROM pal_Product WHERE recId=@p0", product));
        Assert.Contains("data-title=\"R&amp;D\"", html);
        // The main image is scaled to at most 400 wide. The thumbnail is exactly 383x264 although
        // the source is 4:3, so it is cut to a fixed box rather than scaled in proportion.
        Assert.True(SizeOf(UploadPath("products/image", file)).Width <= 400);
        Assert.Equal(new Size(383, 264), SizeOf(UploadPath("products/thumb", file)));
        Assert.Contains("data-target=\"#image-preview\" data-image=\"/upload/products/image/" + file + "\"", html);
        Assert.Contains("src=\"/upload/products/thumb/" + file + "\"", html);
    }

    [Fact]
    public void DocumentUploadIsListedAsALink()
    {
        string u = U();
        int item = SurfaceItem("Docs " + u, "D" + u);
        int surface = Convert.ToInt32(Db.Scalar("SELECT surfaceId FROM pal_SurfaceItem WHERE recId=@p0", item));
        var html = Upload(Open(SurfaceItems, item), "radDocUpload", "spec" + u + ".docx", Encoding.ASCII.GetBytes("doc"));

        string folder = "surface/" + surface + "/" + item, file = (string)Row("fileName", SurfaceItems, item);
        Assert.Equal(folder, Row("folderName", SurfaceItems, item));
        Assert.StartsWith(item + "_", file);
        Assert.Equal("doc", File.ReadAllText(UploadPath(folder, file)));
        Assert.Contains("<a href=\"/upload/" + folder + "/" + file + "\" target=\"_blank\">", html);

        // two products' files of one name share the documents folder: each keeps its own
        int first = Id("INSERT INTO pal_Product (display) VALUES (@p0)", "Product " + u), second = Id("INSERT INTO pal_Product (display) VALUES (@p0)", "Product 2" + u);
        html = Upload(Open(Product, first), "radDocUpload", "R&D spec.docx", Encoding.ASCII.GetBytes("one"));
        // The display is the file name without its extension, HTML-encoded in the cell.
        Assert.Contains("<td>R&amp;D spec</td>", html);
        Upload(Open(Product, second), "radDocUpload", "R&D spec.docx", Encoding.ASCII.GetBytes("two"));
        // The first product's file still holds "one", so the second upload got its own stored name
        // instead of overwriting.
        Assert.Equal("one", File.ReadAllText(UploadPath("documents", (string)Row("fileName", Product, first))));
    }

    [Fact]
    public void EditShowsTheFilePreviewDownloadsItAndUploadReplacesIt()
    {
        string u = U();
        int note = Id("INSERT INTO pal_Note (title, isActive) VALUES (@p0, 1)", "Note " + u);
        var site = Open(Notes, note);
        Upload(site, "radDocUpload", "minutes" + u + ".pdf", Encoding.ASCII.GetBytes("%PDF-1.4 one"));
        int id = Convert.ToInt32(Row("recId", Notes, note));

        site.PostBack(Rows.Target(site.Html, "minutes" + u, "lnkEdit"));
        // Edit shows the stored file name. The preview postback then answers with the file's bytes
        // and a PDF content type.
        Assert.Contains((string)Row("fileName", Notes, note), site.Html);
        Assert.Equal("%PDF-1.4 one", site.PostBack("lnkPrviewDocument"));
        Assert.Equal("application/pdf", site.ContentType.ToLower());

        // Reloads the list because the last response was the file, not the page.
        site.Get("/Admin_Attachments.aspx?moduleId=" + Notes + "&entityId=" + note);
        site.PostBack(Rows.Target(site.Html, "minutes" + u, "lnkEdit"));
        site.Click("btnSave", null, new Dictionary<string, (string, byte[])> { ["radDocUpload"] = ("agenda" + u + ".pdf", Encoding.ASCII.GetBytes("two")) });
        // Uploading while editing replaces the attachment in place: same recId, new display, still
        // one row.
        Assert.Equal(id, Convert.ToInt32(Row("recId", Notes, note)));
        Assert.Equal("agenda" + u, Row("display", Notes, note));
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Attachment WHERE moduleId=@p0 AND entityId=@p1", Notes, note)));
    }

    [Fact]
    public void RemoveDeletesTheRowAndItsFiles()
    {
        int product = Id("INSERT INTO pal_Product (display) VALUES (@p0)", "Product " + U());
        var site = Open(Product, product);
        Upload(site, "radImageUpload", "gone.png", Png(100, 80));
        string file = (string)Row("fileName", Product, product);
        // Removal deletes the row together with both the image and its thumbnail.
        Assert.Contains("the selected Attachment was deleted successfully.", site.PostBack(Rows.Target(site.Html, "gone", "lnkRemove")));
        Assert.Null(Row("recId", Product, product));
        Assert.False(File.Exists(UploadPath("products/image", file)));
        Assert.False(File.Exists(UploadPath("products/thumb", file)));
    }

    [Fact]
    public void HistoryUploadAddsOneNoteForTheBatch()
    {
        string u = U();
        int item = SurfaceItem("History " + u, "H" + u);
        // With HistorySurfaceItemId, a Notes upload is recorded as history. One "File(s) added"
        // note is made on the surface item for the whole batch, and both files hang off that note
        // under note/<noteId>.
        var site = Open(Notes, item, "&HistorySurfaceItemId=" + item);
        site.Click("btnNewAttachment");
        var html = site.Click("btnSave", null, new Dictionary<string, (string, byte[])> {
            ["radDocUpload"] = ("a" + u + ".txt", Encoding.ASCII.GetBytes("a")), ["radImageUpload"] = ("b" + u + ".png", Png(40, 30)) });

        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Note WHERE moduleId=@p0 AND entityId=@p1 AND title='File(s) added'", SurfaceItems, item)));
        int note = Convert.ToInt32(Db.Scalar("SELECT recId FROM pal_Note WHERE moduleId=@p0 AND entityId=@p1", SurfaceItems, item));
        Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Attachment WHERE moduleId=@p0 AND entityId=@p1 AND folderName=@p2", Notes, note, "note/" + note)));
        Assert.Contains("a" + u, html);
        Assert.Contains("b" + u, html);
        // Reopening the history view lists the batch's files again.
        Assert.Contains("b" + u, Open(Notes, item, "&HistorySurfaceItemId=" + item).Html);
    }

    [Fact]
    public void UserTypesHideButtons()
    {
        string u = U(), basic = "b" + u + "@example.com", author = "a" + u + "@example.com";
        // Two users copied from the admin's customer, password and modules, with userType 1 and 3;
        // the checks below treat 3 as the author level.
        Db.Exec("INSERT INTO pal_User (name, email, userType, customerCode, isActive, isTermsAccepted, isSetup, password, modules) " +
            "SELECT 'T', @p0, 1, customerCode, 1, 1, 1, password, modules FROM pal_User WHERE email='admin@example.com' UNION ALL " +
            "SELECT 'T', @p1, 3, customerCode, 1, 1, 1, password, modules FROM pal_User WHERE email='admin@example.com'", basic, author);
        int product = Id("INSERT INTO pal_Product (display) VALUES (@p0)", "Product " + u);
        Attach(Product, product, "kept" + u);
        int guide = SurfaceItem("Guides " + u, "HelpGuides");
        Attach(SurfaceItems, guide, "guide" + u);

        var html = Open(Product, product, "", basic).Html;   // below author: no Remove
        Assert.Contains("lnkEdit", html);
        Assert.DoesNotContain("lnkRemove", html);
        Assert.Contains("lnkRemove", Open(Product, product, "", author).Html);
        html = Open(SurfaceItems, guide, "", author).Html;   // HelpGuides needs alpha
        Assert.DoesNotContain("btnNewAttachment", html);
        Assert.DoesNotContain("lnkEdit", html);
        // The default admin still sees the add button on HelpGuides.
        Assert.Contains("btnNewAttachment", Open(SurfaceItems, guide).Html);
    }
}
