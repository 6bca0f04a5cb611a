/*
 * Converts a Western date to the ROC calendar by subtracting 1911 from its four-digit year and
 * keeping the rest of the text unchanged.
 */
using MyExtensionsTools;

namespace DB.Base.BIZ
{
    /// <summary>
    /// 共用商業邏輯
    /// </summary>
    public class BaseBiz
    {
        /// <summary>西元日期 "2024/05/31" 轉為民國日期 "113/05/31"</summary>
        public static string WDateToCDate(string WDate)
        {
            string strDate = WDate.ToMyWesternDate();
            // An empty normalized date returns empty before the Substring calls could throw.
            if (strDate == "")
            {
                return "";
            }
            return (int.Parse(strDate.Substring(0, 4)) - 1911).ToString() + strDate.Substring(4);
        }
    }
}
