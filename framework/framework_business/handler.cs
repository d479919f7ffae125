using System.Configuration;
using System.Web;

namespace framework_business
{
    /// <summary>Current user, installation setup and settings.</summary>
    public static class handler
    {
        static oSetup setup;

        /// <summary>The signed-in user (Session["user"]); an empty oUser when there is none.</summary>
        public static oUser ReturnUser()
        {
            oUser user = HttpContext.Current == null || HttpContext.Current.Session == null ? null : HttpContext.Current.Session["user"] as oUser;
            return user ?? new oUser();
        }

        /// <summary>The installation's setup row (pal_Setup), cached once read; reload = true reads it again.</summary>
        public static oSetup ReturnSetup(bool reload)
        {
            if (setup == null || reload)
            {
                System.Collections.ArrayList rows = xData.GetTypedByCriteriaSpecific("recId", typeof(oSetup), "", "", "recId", "pal_", false);
                if (rows.Count == 0) return new oSetup();
                setup = (oSetup)rows[0];
            }
            return setup;
        }

        public static string ReturnConfigAppSetting(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}
