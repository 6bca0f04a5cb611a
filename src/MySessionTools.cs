/*
 * Keeps the logged-in user's default year, unit and team as strings in the ASP.NET session. The
 * setters write the key directly, and the getters read through Get.
 */
using System.Web;

namespace MySessionTools
{
    /// <summary>
    /// 登入者的 session 預設值
    /// </summary>
    public class SessionManager
    {
        /// <summary>預設年度(民國年)</summary>
        public static string Default_Year
        {
            get { return Get("Default_Year"); }
            set { HttpContext.Current.Session["Default_Year"] = value; }
        }

        /// <summary>預設單位</summary>
        public static string Default_UnitNo
        {
            get { return Get("Default_UnitNo"); }
            set { HttpContext.Current.Session["Default_UnitNo"] = value; }
        }

        /// <summary>預設經費組室</summary>
        public static string Default_TeamNo
        {
            get { return Get("Default_TeamNo"); }
            set { HttpContext.Current.Session["Default_TeamNo"] = value; }
        }

        private static string Get(string Name)
        {
            // Gives null when there is no session, when the key is unset, or when the stored value
            // is not a string, so callers must handle null.
            return HttpContext.Current.Session == null ? null : HttpContext.Current.Session[Name] as string;
        }
    }
}
