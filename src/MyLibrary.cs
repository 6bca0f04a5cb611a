/*
 * Fills any ASP.NET list control from a DataTable, one item per row.
 */
using System.Data;
using System.Web.UI.WebControls;

namespace MyLibrary
{
    /// <summary>
    /// 清單控制項繫結
    /// </summary>
    public static class BindDataExt
    {
        /// <summary>第 0 欄為值、第 1 欄為顯示文字</summary>
        public static void BindListControl(this ListControl Ctrl, DataTable DT)
        {
            // Clearing first lets a repeated bind replace the items rather than append to them.
            Ctrl.Items.Clear();
            foreach (DataRow dr in DT.Rows)
            {
                Ctrl.Items.Add(new ListItem(dr[1].ToString(), dr[0].ToString()));
            }
        }
    }
}
