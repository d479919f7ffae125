/*
 * Builds an HTML table from report field records. It loads the active fields in sequence, reads
 * each distinct surface's data once into a dictionary keyed by surface id, then walks the rows of
 * the first field's parent surface to fill the cells. Each cell's non-empty values are also
 * collected per column so the optional footer can aggregate them. Any exception is logged and the
 * response is redirected to /error without ending the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.UI.WebControls;

using framework_business;
using framework_library;

/// <summary>
/// Runs a report: one column per active field (in sequence, titled with its display text), one row per
/// active item of the report's main surface. A linked-surface field shows the values of the linked items
/// whose ParentSurfaceItemId is the row's item. When the report allows aggregates (enableAggregation), a field
/// with an aggregation type gets it in a footer row.
/// The builder re-creates this control on every postback, so it keeps no state beyond Report.
/// </summary>
public partial class controls_module_report : System.Web.UI.UserControl, IControlBase
{
    public oReport Report { get; set; }

    public void ReloadControl()
    {
        try
        {
            tblReport.Rows.Clear();
            if (Report == null) { return; }

            // The fields come back ordered by sequence, and the first field's parentSurfaceId
            // decides which surface supplies the table rows.
            ArrayList fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oReportField), "reportId,isActive", Report.recId + ",1", "sequence", "pal_", false);
            if (fields.Count == 0) { return; }

            int parentSurfaceId = ((oReportField)fields[0]).parentSurfaceId;
            Dictionary<int, DataTable> data = new Dictionary<int, DataTable>();
            data[parentSurfaceId] = xData.GetSurfaceDataAll(parentSurfaceId, true, false);
            // The enum member's name is used as the column name that links a child row to a parent
            // item's itemID.
            string parentColumn = pNums.FieldType.ParentSurfaceItemId.ToString();

            TableHeaderRow header = new TableHeaderRow();
            string[] columns = new string[fields.Count];
            List<string>[] values = new List<string>[fields.Count];
            for (int i = 0; i < fields.Count; i++)
            {
                oReportField field = (oReportField)fields[i];
                header.Cells.Add(new TableHeaderCell() { Text = HttpUtility.HtmlEncode(field.reportFieldDisplay) });
                columns[i] = "";
                // If no surface field matches, the column name stays empty and ValueOf yields
                // blank cells; if several match, the last name wins.
                foreach (oSurfaceField surfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", field.surfaceFieldId.ToString(), "", "pal_", false))
                {
                    columns[i] = surfaceField.surfaceFieldName;
                }
                // Each surface is loaded only once. A field whose surfaceId is zero or less gets
                // no data, so it shows blank cells unless it equals parentSurfaceId.
                if (field.surfaceId > 0 && !data.ContainsKey(field.surfaceId))
                {
                    data[field.surfaceId] = xData.GetSurfaceDataAll(field.surfaceId, true, false);
                }
                values[i] = new List<string>();
            }
            tblReport.Rows.Add(header);

            foreach (DataRow item in data[parentSurfaceId].Rows)
            {
                TableRow row = new TableRow();
                for (int i = 0; i < fields.Count; i++)
                {
                    oReportField field = (oReportField)fields[i];
                    List<string> cell = new List<string>();
                    // Parent-surface fields read the row itself. Other fields collect every linked
                    // row whose parent column matches as a string, e.g. a ParentSurfaceItemId of
                    // "42" matches itemID 42. A linked surface without that column gives a blank
                    // cell.
                    if (field.surfaceId == parentSurfaceId)
                    {
                        cell.Add(ValueOf(item, columns[i]));
                    }
                    else if (data.ContainsKey(field.surfaceId) && data[field.surfaceId].Columns.Contains(parentColumn))
                    {
                        foreach (DataRow linked in data[field.surfaceId].Rows)
                        {
                            if (linked[parentColumn].ToString() == item["itemID"].ToString())
                            {
                                cell.Add(ValueOf(linked, columns[i]));
                            }
                        }
                    }
                    // Empty values are dropped before both the displayed join and the aggregate
                    // list, so Count counts only non-empty values.
                    cell.RemoveAll(x => x == string.Empty);
                    values[i].AddRange(cell);
                    row.Cells.Add(new TableCell() { Text = HttpUtility.HtmlEncode(string.Join(", ", cell.ToArray())) });
                }
                tblReport.Rows.Add(row);
            }

            if (!Report.enableAggregation) { return; }

            TableFooterRow footer = new TableFooterRow();
            bool hasAggregate = false;
            for (int i = 0; i < fields.Count; i++)
            {
                string text = string.Empty;
                // The aggregationType id is looked up as a type record; with no match, the footer
                // cell stays blank. The footer is added only if at least one column matched.
                foreach (oSurfaceGridAggregateType aggregate in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridAggregateType), "recId", ((oReportField)fields[i]).aggregationType.ToString(), "", "pal_", false))
                {
                    text = aggregate.aggregateType + ": " + Aggregate(aggregate.aggregateType, values[i]);
                    hasAggregate = true;
                }
                footer.Cells.Add(new TableCell() { Text = HttpUtility.HtmlEncode(text) });
            }
            if (hasAggregate) { tblReport.Rows.Add(footer); }
        }
        catch (Exception ex)
        {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            // Passing false stops Redirect from aborting the thread, so the request keeps running
            // after the redirect is set.
            Response.Redirect("/error", false);
        }
    }

    public void SaveControlData()
    {
    }

    private static string ValueOf(DataRow row, string column)
    {
        // Returns an empty string when the column name is empty or missing from the row's table,
        // so unresolved fields give blank cells instead of exceptions.
        return (column != string.Empty && row.Table.Columns.Contains(column)) ? Convert.ToString(row[column]) : string.Empty;
    }

    /// <summary>
    /// Count uses every collected string, numeric or not. The other types parse with the invariant
    /// culture and skip failures: "3", "x", "4.5" gives Sum 7.5 but Count 3. If nothing parses, the
    /// result is empty; an unrecognised type with numbers returns "0".
    /// </summary>
    private static string Aggregate(string aggregateType, List<string> values)
    {
        if (aggregateType == "Count") { return values.Count.ToString(); }
        List<decimal> numbers = new List<decimal>();
        foreach (string value in values)
        {
            decimal number;
            if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out number)) { numbers.Add(number); }
        }
        if (numbers.Count == 0) { return string.Empty; }
        decimal result = 0;
        switch (aggregateType)
        {
            case "Sum": foreach (decimal n in numbers) { result += n; } break;
            case "Average": foreach (decimal n in numbers) { result += n; } result = result / numbers.Count; break;
            case "Min": result = numbers[0]; foreach (decimal n in numbers) { result = Math.Min(result, n); } break;
            case "Max": result = numbers[0]; foreach (decimal n in numbers) { result = Math.Max(result, n); } break;
        }
        // "0.##" rounds to two decimals and drops trailing zeros, so 10/3 shows as 3.33 and 1.50
        // shows as 1.5.
        return result.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
