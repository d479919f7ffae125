using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using framework_library;

namespace framework_business
{
    /// <summary>Writes the control of a composite page from the composite template.</summary>
    public static class compositeHandler
    {
        /// <summary>
        /// Copies templatePath (.ascx and its .ascx.cs) to outFolder/&lt;composite.name&gt;.ascx(.cs): the class is
        /// renamed after the composite, the canvas id filled in and the active child pages of the canvas (by
        /// sequence) written where the template holds &lt;!--children--&gt;. With overwrite false an existing
        /// control is kept. True when the files were written.
        /// </summary>
        public static bool BuildCompositeTemplate(oComposite composite, string templatePath, string outFolder, bool overwrite)
        {
            try
            {
                if (composite.name == string.Empty) return false;
                string outPath = HostingEnvironment.MapPath(outFolder + composite.name + ".ascx");
                if (!overwrite && File.Exists(outPath)) return false;

                StringBuilder sbChildren = new StringBuilder();
                foreach (oCanvas child in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "parentId,isActive", composite.canvasId + ",1", "sequence", "pal_", false))
                    sbChildren.Append("<div class=\"composite-item\"><h3>" + HttpUtility.HtmlEncode(child.display) + "</h3><p>" + HttpUtility.HtmlEncode(child.summary) + "</p></div>\n");

                StringBuilder sbClass = new StringBuilder("controls_composite_");
                foreach (char c in composite.name) sbClass.Append(char.IsLetterOrDigit(c) ? c : '_');
                string className = sbClass.Append("_" + composite.canvasId).ToString();
                string templateFile = Path.GetFileName(templatePath);

                string markup = File.ReadAllText(HostingEnvironment.MapPath(templatePath))
                    .Replace("\"" + templateFile + ".cs\"", "\"" + composite.name + ".ascx.cs\"")
                    .Replace("controls_composite_composite", className)
                    .Replace("<!--children-->", sbChildren.ToString());
                string code = File.ReadAllText(HostingEnvironment.MapPath(templatePath) + ".cs")
                    .Replace("controls_composite_composite", className)
                    .Replace("canvasId = 0;", "canvasId = " + composite.canvasId + ";");

                File.WriteAllText(outPath + ".cs", code);
                File.WriteAllText(outPath, markup);
                return true;
            }
            catch (Exception ex)
            {
                exception.HandleException("compositeHandler:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
                return false;
            }
        }
    }
}
