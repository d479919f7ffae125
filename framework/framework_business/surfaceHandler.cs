using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using framework_library;

namespace framework_business
{
    /// <summary>Builds the generated surface app controls, publishes surface apps and imports sheet data into them.</summary>
    public static class surfaceHandler
    {
        /// <summary>
        /// Writes outFolder/{surface.name}.ascx and .ascx.cs from the markup template at templatePath and the code template
        /// at templatePath + ".cs": $FILE$ becomes the surface's name, $NAME$ that name as a class name part, and $FIELDS$ the surface's active fields, in sequence
        /// order, each as a labelled input by its type. Existing files are kept unless overwrite.
        /// </summary>
        public static bool BuildSurfaceAppTemplate(oSurface surface, string templatePath, string outFolder, bool overwrite)
        {
            string folder = HostingEnvironment.MapPath(outFolder);
            string markupFile = Path.Combine(folder, surface.name + ".ascx");
            if (!overwrite && File.Exists(markupFile) && File.Exists(markupFile + ".cs"))
                return true;
            utils.validateFolder(folder);

            StringBuilder fields = new StringBuilder();
            foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive", surface.recId + ",1", "sequence,recId", "pal_", false))
                fields.AppendLine(FieldMarkup(field));

            string template = File.ReadAllText(HostingEnvironment.MapPath(templatePath)), className = Regex.Replace(surface.name, @"\W", "_");
            File.WriteAllText(markupFile, template.Replace("$FILE$", surface.name).Replace("$NAME$", className).Replace("$FIELDS$", fields.ToString()));
            File.WriteAllText(markupFile + ".cs", File.ReadAllText(HostingEnvironment.MapPath(templatePath + ".cs")).Replace("$NAME$", className));
            return true;
        }

        /// <summary>The markup of one field: tabs, groups and labels as text, the others as an input named by the field.</summary>
        static string FieldMarkup(oSurfaceField field)
        {
            string display = HttpUtility.HtmlEncode(field.surfaceFieldDisplay);
            string name = HttpUtility.HtmlAttributeEncode(field.surfaceFieldName);
            string input;
            switch ((pNums.FieldType)field.surfaceFieldTypeId)
            {
                case pNums.FieldType.Tab:
                    return "<h4>" + display + "</h4>";
                case pNums.FieldType.Group:
                case pNums.FieldType.Wizard:
                    return "<h5>" + display + "</h5>";
                case pNums.FieldType.Label:
                    return "<p>" + display + "</p>";
                case pNums.FieldType.CheckBox:
                    input = "<input type=\"checkbox\" name=\"" + name + "\" />";
                    break;
                case pNums.FieldType.TextArea:
                case pNums.FieldType.Html:
                    input = "<textarea name=\"" + name + "\" class=\"form-control\"></textarea>";
                    break;
                case pNums.FieldType.DropDown:
                case pNums.FieldType.ListBox:
                case pNums.FieldType.RadioButtonList:
                case pNums.FieldType.CheckBoxList:
                    input = "<select name=\"" + name + "\" class=\"form-control\"><option value=\"\"></option>";
                    foreach (oSurfaceLookup item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,isActive", field.lookupCategory + ",1", "sequence", "pal_", false))
                        input += "<option>" + HttpUtility.HtmlEncode(item.display) + "</option>";
                    input += "</select>";
                    break;
                default:
                    string type = field.isHidden ? "hidden" : field.surfaceFieldTypeId == (int)pNums.FieldType.Date ? "date"
                        : field.surfaceFieldTypeId == (int)pNums.FieldType.Integer || field.surfaceFieldTypeId == (int)pNums.FieldType.Decimal ? "number" : "text";
                    input = "<input type=\"" + type + "\" name=\"" + name + "\" class=\"form-control\" />";
                    break;
            }
            return "<div class=\"form-group\"><label>" + display + "</label> " + input + "</div>";
        }

        /// <summary>
        /// Creates (or re-creates) the published store of the surface from its current fields and rebuilds its app from the
        /// Surface module's template. The app is rebuilt on every publish, so recreateCode changes nothing here.
        /// </summary>
        public static bool PublishSurfaceApp(oSurface surface, bool recreateCode)
        {
            try
            {
                xData.CreatePublishedSurfaceStore(surface.recId);
                foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", ((int)pNums.Module.Surface).ToString(), "", "pal_", false))
                    BuildSurfaceAppTemplate(surface, "~/controls/" + module.control, "~/controls/surface/", true);
                return true;
            }
            catch (Exception ex)
            {
                exception.HandleException("surfaceHandler:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
                return false;
            }
        }

        /// <summary>
        /// Adds one item to the surface per row. Column headers name the fields, with "-:-" standing for "_" (as the export
        /// writes them); columns that name no field are skipped. With parentItemId above 0 the item's ParentSurfaceItemId
        /// field gets it. False when no column names a field.
        /// </summary>
        public static bool ImportDataToSurface(DataTable data, int surfaceId, int parentItemId)
        {
            Dictionary<string, oSurfaceField> fields = xData.SurfaceDataFields(surfaceId).ToDictionary(f => f.surfaceFieldName, StringComparer.OrdinalIgnoreCase);
            Dictionary<DataColumn, int> map = new Dictionary<DataColumn, int>();
            foreach (DataColumn col in data.Columns)
            {
                oSurfaceField field;
                if (fields.TryGetValue(col.ColumnName.Replace("-:-", "_").Trim(), out field))
                    map[col] = field.recId;
            }
            if (map.Count == 0)
                return false;

            foreach (DataRow row in data.Rows)
            {
                Dictionary<int, string> values = map.ToDictionary(m => m.Value, m => row[m.Key].ToString());
                oSurfaceField parentField;
                if (parentItemId > 0 && fields.TryGetValue("ParentSurfaceItemId", out parentField))
                    values[parentField.recId] = parentItemId.ToString();
                xData.AddSurfaceItem(surfaceId, values);
            }
            return true;
        }
    }
}
