/*
 * Helpers for the page handling the current request: an alert box registered as a startup script,
 * a control lookup by ID, and a wrapper over query-string values that turns a missing name into
 * "".
 */
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;

namespace MyWebTools
{
    /// <summary>
    /// 頁面訊息視窗
    /// </summary>
    public class WebMsgBox
    {
        public static void Show(string Message)
        {
            Page page = HttpContext.Current.Handler as Page;
            // JavaScriptStringEncode escapes quotes and line breaks, so the message stays inside
            // the quoted alert argument. Because the key is fixed, a second call in the same
            // request is not registered again.
            page.ClientScript.RegisterStartupScript(typeof(WebMsgBox), "WebMsgBox", "alert('" + HttpUtility.JavaScriptStringEncode(Message) + "');", true);
        }
    }

    /// <summary>
    /// 頁面控制項工具
    /// </summary>
    public class ObjCtrlTool
    {
        /// <summary>目前頁面中指定 ID 的控制項，找不到時傳回 null</summary>
        public static object FindCtrl(string CtrlID)
        {
            Page page = HttpContext.Current.Handler as Page;
            // FindControl searches only the page's own naming container, so a control inside a
            // master page content area is not found by its plain ID.
            return page == null ? null : page.FindControl(CtrlID);
        }
    }
}

namespace MyWebTools.PageTool
{
    /// <summary>
    /// 頁面參數(Query String)
    /// </summary>
    public class ParamBox
    {
        private readonly NameValueCollection _Params;

        public ParamBox(NameValueCollection Params)
        {
            _Params = Params;
        }

        /// <summary>參數 Mode</summary>
        public string Get_Mode
        {
            get { return Item("Mode").ToString(); }
        }

        /// <summary>指定名稱的參數，沒有時為 ""</summary>
        public object Item(string Name)
        {
            // A name given more than once comes back as its values joined by commas, as
            // NameValueCollection does.
            return _Params[Name] ?? "";
        }
    }
}
