/*
 * Exercises the admin report builder: creating, renaming and deleting reports, picking fields from
 * a main surface and from linked surfaces, and running or previewing a report. The nested Data
 * class writes a small set of surfaces, fields and items straight into the database under its own
 * suffix U, and its Report method adds a two-column report over them. Tests then open
 * Admin_Report.aspx through Site and compare the page against the values Data inserted. Text
 * flattens the page into words so whole rows can be checked, and Options cuts out one select
 * element so an assertion sees only that list.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

public class ReportTests
{
    /// <summary>
    /// This is the list's full UniqueID. PostBack is given it both as the event target and as the
    /// field whose value is the ticked child surface.
    /// </summary>
    const string Linked = "ctl00$MainContent$ucReport$lstSecondarySources";

    // A main surface "Orders" (amount; a grid field to "Lines"; a drop-down naming "Other", which is no grid) with
    // two active items and an inactive one; "Lines" (qty, ParentSurfaceItemId) holds two lines of the first order.
    class Data
    {
        /// <summary>
        /// Eight hex digits are appended to every name and title this instance creates, so a test's
        /// lookups by name find only its own rows.
        /// </summary>
        public readonly string U = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// These ids are kept so tests can post or query them later. Other is only used here, as
        /// the surface the drop-down field names.
        /// </summary>
        public readonly int Main, Child, Other, Amount, Qty, Parent;

        public Data()
        {
            Main = Id("INSERT INTO pal_Surface (surface, name, isActive) VALUES (@p0, @p1, 1)", "Orders " + U, "Ord" + U);
            Child = Id("INSERT INTO pal_Surface (surface, name, isActive) VALUES (@p0, @p1, 1)", "Lines " + U, "Line" + U);
            Other = Id("INSERT INTO pal_Surface (surface, name, isActive) VALUES (@p0, @p1, 1)", "Other " + U, "Oth" + U);
            // As the header comment describes, the type-11 field names Lines through
            // relationalSurface and the type-6 field names Other. Only the amount field's id is
            // kept, because it is the one the items and the report use.
            Amount = Field(Main, 5, "amount" + U, "");
            Field(Main, 11, "lines" + U, "Line" + U);
            Field(Main, 6, "pick" + U, "Oth" + U);
            Qty = Field(Child, 4, "qty" + U, "");
            // On Lines, this field's relationalSurface is the Orders name, and the item values
            // below store the first order's item id in it.
            Parent = Field(Child, 5, "ParentSurfaceItemId", "Ord" + U);
            // Only the first order's id is kept because both line items point at it. A run
            // therefore shows "3, 7" in that order's row and nothing in the second order's row.
            int first = Item(Main, 1, Amount, "10.5");
            Item(Main, 1, Amount, "4");
            // The inactive order's amount of 99 must appear nowhere in a run, which
            // RunShowsActiveItemsLinkedValuesAndAggregateFooter checks.
            Item(Main, 0, Amount, "99");
            Item(Child, 1, Qty, "3", Parent, first.ToString());
            Item(Child, 1, Qty, "7", Parent, first.ToString());
        }

        /// <summary>
        /// SELECT LAST_INSERT_ID() runs in the same command as the insert. Db opens a new
        /// connection for every call, and MySQL reports the last id per connection, so a separate
        /// query would not return this row's id.
        /// </summary>
        static int Id(string sql, params object[] args) => Convert.ToInt32(Db.Scalar(sql + "; SELECT LAST_INSERT_ID()", args));

        static int Field(int surface, int type, string name, string relational) =>
            Id("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, isActive, relationalSurface) VALUES (@p0, @p1, @p2, @p2, 1, @p3)",
                surface, type, name, relational);

        /// <summary>
        /// values alternates a field id and a value, for example (Qty, "3", Parent, "12"). Each
        /// pair becomes one pal_SurfaceItemValue row, so the arguments must come in even numbers.
        /// </summary>
        static int Item(int surface, int active, params object[] values)
        {
            int item = Id("INSERT INTO pal_SurfaceItem (surfaceId, isActive) VALUES (@p0, @p1)", surface, active);
            for (int i = 0; i < values.Length; i += 2)
                Db.Exec("INSERT INTO pal_SurfaceItemValue (itemId, fieldId, value) VALUES (@p0, @p1, @p2)", item, values[i], values[i + 1]);
            return item;
        }

        // A report on Orders with an amount column (Sum) and a linked qty column; aggregates allowed or not.
        public string Report(bool aggregates = true)
        {
            string display = "Sales " + U;
            // enableAggregation takes the flag. The run tests expect a Sum footer only when it is
            // true.
            int report = Id("INSERT INTO pal_Report (name, display, isActive, enableAggregation) VALUES (@p0, @p1, 1, @p2)", "Sales" + U, display, aggregates);
            // amount reads the main surface with aggregationType 1, and qty reads Lines with type
            // 0, with Main as parentSurfaceId for both. The run's footer "Sum: 14.5" is 10.5 + 4
            // from the two active orders; the inactive 99 is left out.
            Db.Exec("INSERT INTO pal_ReportField (reportId, reportFieldName, reportFieldDisplay, reportFieldTypeId, parentSurfaceId, surfaceId, surfaceFieldId, aggregationType, sequence, isActive) VALUES " +
                "(@p0, 'amount', 'Amount', 1, @p1, @p1, @p2, 1, 1, 1), (@p0, 'qty', 'Quantity', 1, @p1, @p3, @p4, 0, 2, 1)", report, Main, Amount, Child, Qty);
            // The display text is returned because the report list is searched by it.
            return display;
        }
    }

    static Site Open()
    {
        var site = new Site();
        // SignIn returns the dashboard, so checking its HTML shows the menu links the report page
        // before the test loads it.
        Assert.Contains("Admin_Report.aspx", site.SignIn()); // in the Modules menu
        site.Get("/Admin_Report.aspx");
        return site;
    }

    /// <summary>
    /// Every tag becomes a space and runs of whitespace collapse to one. For example
    /// "&lt;td&gt;10.5&lt;/td&gt;&lt;td&gt;3, 7&lt;/td&gt;" reads " 10.5 3, 7 ", so assertions can
    /// match cells as words in page order.
    /// </summary>
    static string Text(string html) => Regex.Replace(Regex.Replace(html, "<[^>]+>", " "), "\\s+", " ");

    /// <summary>
    /// The name must appear inside the opening select tag. Singleline lets .*? cross lines, and the
    /// lazy match stops at the first &lt;/select&gt;, so only that one list is returned.
    /// </summary>
    static string Options(string html, string name) =>
        Regex.Match(html, "<select[^>]*" + name + ".*?</select>", RegexOptions.Singleline).Value;

    [Fact]
    public void ReportIsCreatedOnceEditedAndDeleted()
    {
        var site = Open();
        string name = "Rep" + Guid.NewGuid().ToString("N").Substring(0, 8);
        site.PostBack("btnNewReport");
        Assert.Contains("your report was created successfully.",
            site.Click("btnSave", new Dictionary<string, string> { ["txtReportName"] = name, ["txtReportDisplay"] = "Shown " + name, ["chkActive"] = "on" }));
        // After creation the page stays on the saved report, and its name box is rendered
        // disabled.
        Assert.Matches("<input[^>]*txtReportName[^>]*disabled", site.Html);
        site.PostBack("btnCancel");
        Assert.Contains("Shown " + name, site.Html);
        site.PostBack("btnNewReport");
        // A second report under the same name is refused on save.
        Assert.Contains("A report with this name already exists on the system",
            site.Click("btnSave", new Dictionary<string, string> { ["txtReportName"] = name, ["txtReportDisplay"] = "Again" }));

        site.PostBack("btnCancel");
        site.PostBack(Rows.Target(site.Html, "Shown " + name, "lnkEdit"));
        Assert.Contains("your changes were updated successfully.",
            site.Click("btnSave", new Dictionary<string, string> { ["txtReportDisplay"] = "Renamed " + name }));
        // The name is unchanged because CurrentValues leaves disabled inputs out of the post, and
        // the click sends only the new display.
        Assert.Equal(name, Db.Scalar("SELECT name FROM pal_Report WHERE display=@p0", "Renamed " + name));

        var id = Db.Scalar("SELECT recId FROM pal_Report WHERE name=@p0", name);
        // A field row is added straight to the table, so the delete below has to remove the
        // report's fields as well as the report.
        Db.Exec("INSERT INTO pal_ReportField (reportId, reportFieldName) VALUES (@p0, 'f')", id);
        site.PostBack("btnCancel");
        Assert.Contains("the selected Report was deleted successfully.", site.PostBack(Rows.Target(site.Html, "Renamed " + name, "lnkRemove")));
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Report WHERE recId=@p0", id)));
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_ReportField WHERE reportId=@p0", id)));
    }

    [Fact]
    public void FieldsComeFromTheMainAndTickedLinkedSources()
    {
        var d = new Data();
        var site = Open();
        string name = "Rep" + d.U;
        site.PostBack("btnNewReport");
        // Choosing the main surface is a postback of ddSurface. The name is posted with it so the
        // report can later be saved under that name.
        site.PostBack("ddSurface", new Dictionary<string, string> { ["txtReportName"] = name, ["ddSurface"] = d.Main.ToString() });
        var linked = Options(site.Html, "lstSecondarySources");
        Assert.Contains("Lines " + d.U, linked);    // named by a grid field
        Assert.DoesNotContain("Other " + d.U, linked); // named by a drop-down only

        // Lines is ticked by a postback whose event target and field value are both the
        // linked-sources list.
        site.PostBack(Linked, new Dictionary<string, string> { [Linked] = d.Child.ToString() });
        site.Click("btnNewField"); // saves the unsaved report first
        Assert.NotNull(Db.Scalar("SELECT recId FROM pal_Report WHERE name=@p0", name));
        var fields = Options(site.Html, "ddSurfaceField");
        Assert.Contains("amount" + d.U, fields);
        Assert.Contains("qty" + d.U, fields);
        // ParentSurfaceItemId belongs to the ticked Lines surface but is not offered as a report
        // field.
        Assert.DoesNotContain("ParentSurfaceItemId", fields);

        var field = new Dictionary<string, string> { ["txtFieldName"] = "qty", ["txtFieldDisplay"] = "Quantity", ["txtSequence"] = "2",
            ["ddSurfaceField"] = d.Qty.ToString(), ["chkFieldActive"] = "on" };
        Assert.Contains("your report field was created successfully.", site.Click("btnSaveReportField", field));
        // The saved field records the Lines surface id rather than Main, because the chosen
        // surface field belongs to Lines.
        Assert.Equal(d.Child, Convert.ToInt32(Db.Scalar("SELECT f.surfaceId FROM pal_ReportField f JOIN pal_Report r ON r.recId=f.reportId WHERE r.name=@p0", name)));
        site.Click("btnCancelReportField");
        site.Click("btnNewField");
        // Posting the same field name again on the same report is refused.
        Assert.Contains("A report field with this name already exists on this report.", site.Click("btnSaveReportField", field));
        site.Click("btnCancelReportField");
        // Text merges the field's row into one phrase, so the display and the next cell are
        // matched together.
        Assert.Contains("Quantity SM", Text(site.Html));

        site.PostBack(Rows.Target(site.Html, "Quantity", "lnkEditField"));
        Assert.Contains("your changes were updated successfully.", site.Click("btnSaveReportField", new Dictionary<string, string> { ["txtFieldDisplay"] = "Qty" }));
        site.Click("btnCancelReportField");
        Assert.Contains("the selected field was deleted successfully.", site.PostBack(Rows.Target(site.Html, "Qty", "lnkRemoveField")));
        // A count of 0 through the join shows the report has no fields left after the delete.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_ReportField f JOIN pal_Report r ON r.recId=f.reportId WHERE r.name=@p0", name)));
    }

    [Fact]
    public void RunShowsActiveItemsLinkedValuesAndAggregateFooter()
    {
        var d = new Data();
        string display = d.Report();
        var site = Open();
        var html = site.PostBack(Rows.Target(site.Html, display, "lnkRunReport"));
        // The rows read "10.5 | 3, 7" and "4 |", since the second order has no lines. The footer
        // then sums the active amounts, 10.5 + 4 = 14.5.
        Assert.Contains("Amount Quantity 10.5 3, 7 4 Sum: 14.5", Text(html));
        Assert.DoesNotContain("<td>99</td>", html); // inactive item
        Assert.Contains("Sales " + d.U, Text(site.Click("btnBackToBuilder")));
        // Back in the builder, the list shows the report but no run footer.
        Assert.DoesNotContain("Sum: 14.5", Text(site.Html));
    }

    [Fact]
    public void RunWithoutAllowAggregatesHasNoFooter()
    {
        string display = new Data().Report(false);
        var site = Open();
        var html = Text(site.PostBack(Rows.Target(site.Html, display, "lnkRunReport")));
        // The same rows appear as in the aggregated run, but without the footer line.
        Assert.Contains("Amount Quantity 10.5 3, 7 4", html);
        Assert.DoesNotContain("Sum:", html);
    }

    [Fact]
    public void PreviewRunsTheReportBeingEdited()
    {
        var d = new Data();
        string display = d.Report();
        var site = Open();
        site.PostBack(Rows.Target(site.Html, display, "lnkEdit"));
        // Preview runs the report currently loaded in the builder and gives the same rows and
        // footer as a run from the list.
        Assert.Contains("Amount Quantity 10.5 3, 7 4 Sum: 14.5", Text(site.Click("btnPreview")));
        site.Click("btnBackToBuilder");
        Assert.Contains("btnNewField", site.Html); // the builder again
    }
}
