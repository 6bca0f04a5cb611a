/*
 * Base page that, on load, sends visitors to the login page when a required login or session year
 * is missing, and wraps the query string on demand.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using MySessionTools;

namespace MyCoreTools
{
    /// <summary>
    /// 頁面共用基底：登入與 session 檢查、頁面參數
    /// </summary>
    public class MyBasePage : Page
    {
        /// <summary>必須已登入</summary>
        public bool CheckAuthentication { get; set; }
        /// <summary>必須有 session 預設值(年度、單位)</summary>
        public bool CheckSession { get; set; }
        /// <summary>頁面不快取：兩頁都設為 false，所以沒有作用</summary>
        public bool AddMetaNoCache { get; set; }

        private MyWebTools.PageTool.ParamBox _objParamBox;
        /// <summary>頁面參數(Query String)</summary>
        protected MyWebTools.PageTool.ParamBox objParamBox
        {
            get
            {
                if (_objParamBox == null)
                {
                    // Built on first access and reused for the rest of the request.
                    _objParamBox = new MyWebTools.PageTool.ParamBox(Request.QueryString);
                }
                return _objParamBox;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            if ((CheckAuthentication && !Request.IsAuthenticated) || (CheckSession && string.IsNullOrEmpty(SessionManager.Default_Year)))
            {
                // ReturnUrl carries the encoded current URL back after login; passing true ends
                // the response, so base.OnLoad and the page's Load handlers do not run.
                Response.Redirect(FormsAuthentication.LoginUrl + "?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl), true);
            }
            base.OnLoad(e);
        }
    }
}
