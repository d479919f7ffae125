/*
 * Builds the HTML for the admin navigation bar and puts it in a label on the first request only.
 * BuildMenuNav works out which menu entry is active from the current page path. It loads the
 * active modules once and walks them three times, filling the Modules, Medical and Sales
 * drop-downs. A module is listed for a user when its id appears in the user's comma-separated
 * module list, or for every module when the user's id is -1. A Setup drop-down is added only for
 * users whose setup flag is on. If there is no logged-in user in session, the control redirects
 * and renders nothing.
 */
using framework_library;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using framework_business;

public class controls_admin_menu : System.Web.UI.UserControl
    {
        /// <summary>
        /// Receives the generated menu markup as its Text, so the HTML built below is written into
        /// the page as it is.
        /// </summary>
        protected Label lblPalletteMenu;

        #region Methods
        /// <summary>
        /// Returns the menu as one HTML string, or an empty string when there is no session user or
        /// any step throws, because strResult is only assigned after the whole menu is built.
        /// </summary>
        private string BuildMenuNav()
        {
            string strResult = string.Empty;
            System.Text.StringBuilder sbModulesDisplay = new System.Text.StringBuilder();

            try
            {
                //Verify if the Session[user] keep alive is still there
                if (utils.verifySession("user"))
                {
                    // The session user supplies everything the menu depends on: its id decides
                    // normal or full access, modules lists the permitted module ids, and isSetup
                    // controls the Setup entry.
                    oUser _User = (oUser)Session["user"];

                    // Entries are kept untrimmed here; each loop below trims and parses them, so
                    // "3, 7" still matches modules 3 and 7.
                    string[] aryModules = _User.modules.Split(char.Parse(","));
                    string pallete = string.Empty;

                    // Picks the single entry that gets the "active" class. Four admin pages match
                    // exactly; any other page falls back to "module" unless its lowercased path
                    // contains "medical" (checked first) or "sales". For example
                    // "~/Sales_Invoices.aspx" gives "sales", and a path containing both words
                    // gives "medical".
                    switch (Page.AppRelativeVirtualPath.ToLower())
                    {
                        case "~/admin.aspx":
                            pallete = "admin";
                            break;
                        case "~/admin_canvas.aspx":
                            pallete = "canvas";
                            break;
                        case "~/admin_support.aspx":
                            pallete = "support";
                            break;
                        case "~/admin_setup.aspx":
                            pallete = "setup";
                            break;
                        default:
                            pallete = "module";
                            if (Page.AppRelativeVirtualPath.ToLower().Contains("medical"))
                            {
                                pallete = "medical";
                            }
                            else if (Page.AppRelativeVirtualPath.ToLower().Contains("sales"))
                            {
                                pallete = "sales";
                            }
                            break;
                    }

                    // Opens the outer navbar list, which is closed only after the optional Setup
                    // entry.
                    sbModulesDisplay.Append("<ul class=\"nav navbar-nav\">");

                    if (pallete == "admin")
                        sbModulesDisplay.Append("<li class=\"active\">");
                    else
                        sbModulesDisplay.Append("<li>");

                    sbModulesDisplay.Append("<a href=\"Admin.aspx\"><span class=\"glyphicon glyphicon-dashboard\"></span> Dashboard</a>");
                    sbModulesDisplay.Append("</li>");

                    if (pallete == "canvas")
                        sbModulesDisplay.Append("<li class=\"active\">");
                    else
                        sbModulesDisplay.Append("<li>");

                    sbModulesDisplay.Append("<a href=\"Admin_Canvas.aspx\"><span class=\"glyphicon glyphicon-duplicate\"></span> Pages</a>");
                    sbModulesDisplay.Append("</li>");

                    //Modules drop-down
                    if (pallete == "module")
                        sbModulesDisplay.Append("<li class=\"dropdown active\">");
                    else
                        sbModulesDisplay.Append("<li class=\"dropdown\">");
                    sbModulesDisplay.Append("<a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\" role=\"button\" aria-expanded=\"false\"><span class=\"glyphicon glyphicon-tasks\"></span> Modules <span class=\"caret\"></span></a>");
                    sbModulesDisplay.Append("<ul id=\"divScrollableMenu\" class=\"dropdown-menu scrollable-menu\" role=\"menu\">");

                    ArrayList alModules = new ArrayList();
                    int countModule = 0;
                    // Loaded once and reused by all three drop-down loops: active modules only,
                    // ordered by sequence, so links appear in that order within each drop-down.
                    alModules = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "isActive", "1", "sequence", "pal_", false);
                    foreach (oModule mod in alModules)
                    {
                        // The general Modules drop-down takes modules that have a path, are not
                        // the Medical module record itself, and whose path has neither "Medical"
                        // nor "Sales". This test is case-sensitive, unlike the lowercased
                        // page-path test above.
                        if (mod.path != string.Empty && mod.recId != (int)pNums.Module.Medical && !mod.path.Contains("Medical") && !mod.path.Contains("Sales"))
                        {
                            // A positive user id means per-module permission checks; the
                            // super-user id -1 lists every module that passes the filter; any
                            // other value lists none.
                            if (_User.recId > 0)
                            { //Normal validation will happen
                                // Each entry of the user's list is compared with the module id.
                                // Blank or non-numeric entries parse to 0 and are skipped. An id
                                // listed twice adds its link twice.
                                foreach (String sMod in aryModules)
                                {
                                    int iMod = 0;
                                    Int32.TryParse(sMod.Trim(), out iMod);

                                    if (iMod > 0)
                                    {
                                        if (iMod == mod.recId)
                                        {
                                            // The counter puts a divider before every link except
                                            // the first in this drop-down. For three links the
                                            // output is link, divider, link, divider, link.
                                            countModule++;
                                            if (countModule > 1)
                                                sbModulesDisplay.Append("<li class=\"divider\"></li>");

                                            // The module path becomes the href and the module name
                                            // the link text, both inserted as they are.
                                            sbModulesDisplay.Append("<li><a href=\"" + mod.path + "\">" + mod.module + "</a></li>");
                                        }
                                    }
                                }
                            }
                            else
                            {//Give access to the super user
                                if (_User.recId == -1)
                                {
                                    countModule++;
                                    if (countModule > 1)
                                        sbModulesDisplay.Append("<li class=\"divider\"></li>");

                                    sbModulesDisplay.Append("<li><a href=\"" + mod.path + "\">" + mod.module + "</a></li>");
                                }
                            }
                        }
                    }

                    sbModulesDisplay.Append("</ul>");
                    sbModulesDisplay.Append("</li>");

                    //Medical drop-down
                    if (pallete == "medical")
                        sbModulesDisplay.Append("<li class=\"dropdown active\">");
                    else
                        sbModulesDisplay.Append("<li class=\"dropdown\">");
                    sbModulesDisplay.Append("<a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\" role=\"button\" aria-expanded=\"false\"><span class=\"glyphicon glyphicon-bed\"></span> Medical <span class=\"caret\"></span></a>");
                    sbModulesDisplay.Append("<ul id=\"divScrollableMenuMedical\" class=\"dropdown-menu scrollable-menu\" role=\"menu\">");

                    // Restarted so the Medical drop-down does not open with a divider carried over
                    // from the Modules count.
                    countModule = 0;
                    foreach (oModule mod in alModules)
                    {
                        // Medical entries are those whose path contains "Medical", with the
                        // Medical module record itself left out.
                        if (mod.path != string.Empty && mod.recId != (int)pNums.Module.Medical && mod.path.Contains("Medical"))
                        {
                            if (_User.recId > 0)
                            { //Normal validation will happen
                                foreach (String sMod in aryModules)
                                {
                                    int iMod = 0;
                                    Int32.TryParse(sMod.Trim(), out iMod);

                                    if (iMod > 0)
                                    {
                                        if (iMod == mod.recId)
                                        {
                                            countModule++;
                                            if (countModule > 1)
                                                sbModulesDisplay.Append("<li class=\"divider\"></li>");

                                            sbModulesDisplay.Append("<li><a href=\"" + mod.path + "\">" + mod.module + "</a></li>");
                                        }
                                    }
                                }
                            }
                            else
                            {//Give access to the super user
                                if (_User.recId == -1)
                                {
                                    countModule++;
                                    if (countModule > 1)
                                        sbModulesDisplay.Append("<li class=\"divider\"></li>");

                                    sbModulesDisplay.Append("<li><a href=\"" + mod.path + "\">" + mod.module + "</a></li>");
                                }
                            }
                        }
                    }

                    sbModulesDisplay.Append("</ul>");
                    sbModulesDisplay.Append("</li>");

                    //Sales drop-down
                    if (pallete == "sales")
                        sbModulesDisplay.Append("<li class=\"dropdown active\">");
                    else
                        sbModulesDisplay.Append("<li class=\"dropdown\">");
                    sbModulesDisplay.Append("<a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\" role=\"button\" aria-expanded=\"false\"><span class=\"glyphicon glyphicon-credit-card\"></span> Sales <span class=\"caret\"></span></a>");
                    sbModulesDisplay.Append("<ul class=\"dropdown-menu\" role=\"menu\">");

                    // Restarted for the Sales drop-down, for the same reason as the Medical reset.
                    countModule = 0;
                    foreach (oModule mod in alModules)
                    {
                        // Sales entries are those whose path contains "Sales". A path with both
                        // "Medical" and "Sales" appears in the Medical drop-down as well as here.
                        if (mod.path != string.Empty && mod.recId != (int)pNums.Module.Medical && mod.path.Contains("Sales"))
                        {
                            if (_User.recId > 0)
                            { //Normal validation will happen
                                foreach (String sMod in aryModules)
                                {
                                    int iMod = 0;
                                    Int32.TryParse(sMod.Trim(), out iMod);

                                    if (iMod > 0)
                                    {
                                        if (iMod == mod.recId)
                                        {
                                            countModule++;
                                            if (countModule > 1)
                                                sbModulesDisplay.Append("<li class=\"divider\"></li>");

                                            sbModulesDisplay.Append("<li><a href=\"" + mod.path + "\">" + mod.module + "</a></li>");
                                        }
                                    }
                                }
                            }
                            else
                            {//Give access to the super user
                                if (_User.recId == -1)
                                {
                                    countModule++;
                                    if (countModule > 1)
                                        sbModulesDisplay.Append("<li class=\"divider\"></li>");

                                    sbModulesDisplay.Append("<li><a href=\"" + mod.path + "\">" + mod.module + "</a></li>");
                                }
                            }
                        }
                    }

                    sbModulesDisplay.Append("</ul>");
                    sbModulesDisplay.Append("</li>");

                    if (pallete == "support")
                        sbModulesDisplay.Append("<li class=\"active\">");
                    else
                        sbModulesDisplay.Append("<li>");
                    sbModulesDisplay.Append("<a href=\"Admin_Support.aspx\"><span class=\"glyphicon glyphicon-alert\"></span> Support</a>");
                    sbModulesDisplay.Append("</li>");

                    // Setup links are fixed, not taken from module data. They are shown only when
                    // the session user has the setup flag.
                    if (_User.isSetup)
                    {
                        if (pallete == "setup")
                            sbModulesDisplay.Append("<li class=\"active\">");
                        else
                            sbModulesDisplay.Append("<li>");
                        sbModulesDisplay.Append("<a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\" role=\"button\" aria-expanded=\"false\"><span class=\"glyphicon glyphicon-cog\"></span> Setup <span class=\"caret\"></span></a>");
                        sbModulesDisplay.Append("<ul class=\"dropdown-menu\" role=\"menu\">");
                        sbModulesDisplay.Append("<li><a href=\"Admin_Setup.aspx?view=mycompanydetails\">My Company Details</a></li>");
                        sbModulesDisplay.Append("<li class=\"divider\"></li>");
                        sbModulesDisplay.Append("<li><a href=\"Admin_Setup.aspx?view=notes\">Notes</a></li>");
                        sbModulesDisplay.Append("<li class=\"divider\"></li>");
                        sbModulesDisplay.Append("<li><a href=\"Admin_Setup.aspx?view=emailtemplates\">Email Templates</a></li>");
                        sbModulesDisplay.Append("<li class=\"divider\"></li>");
                        sbModulesDisplay.Append("<li><a href=\"Admin_Setup.aspx?view=licenseinformation\">License Information</a></li>");
                        sbModulesDisplay.Append("<li class=\"divider\"></li>");
                        sbModulesDisplay.Append("<li><a href=\"Admin_SMSCredit.aspx\">SMS Credits</a></li>");
                        sbModulesDisplay.Append("</ul>");
                        sbModulesDisplay.Append("</li>");
                    }

                    sbModulesDisplay.Append("</ul>");

                    // Reached only when every step succeeded; any exception above leaves the
                    // result empty.
                    strResult = sbModulesDisplay.ToString();
                }
                else Response.Redirect("/admin", false);
            }
            catch (Exception ex)
            {
                // Errors go to the shared handler with the session user attached, and the method
                // then returns an empty string, so the label renders no menu.
                exception.HandleException("Pallette menu:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            }

            return strResult;
        }
        #endregion

        #region Control Events
        /// <summary>
        /// Runs the build only on the first request. On postbacks the label keeps the markup it
        /// already holds, so the menu is not rebuilt or re-queried.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    lblPalletteMenu.Text = BuildMenuNav();
                }
            }
            catch (Exception ex)
            {
                exception.HandleException("Pallette menu:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            }
        }
        #endregion
    }
