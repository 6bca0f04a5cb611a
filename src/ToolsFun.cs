/*
 * Date, string, drop-down and database helpers for pages that work in ROC years. StrToDate turns
 * ROC or western input into a western yyyy/MM/dd date and fills a missing month or day from
 * DayFlag. GetWorkCYear builds on StrToDate and falls back to the session's default year, parsed
 * with atoi.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using MyDBTools;
using MySessionTools;

namespace ToolsFun
{
    /// <summary>
    /// 字串函式
    /// </summary>
    public class StrFun
    {
        /// <summary>字串開頭的整數，"112:A01" 為 112，沒有時為 0</summary>
        public static int atoi(string Value)
        {
            string strValue = (Value ?? "").Trim();
            int intLen = 0;
            // A minus sign is taken only at the first position, so "-12ab" gives -12 and "1-2"
            // gives 1.
            while (intLen < strValue.Length && (char.IsDigit(strValue[intLen]) || (intLen == 0 && strValue[0] == '-')))
            {
                intLen++;
            }
            int intValue;
            // A lone "-" or digits beyond the int range fail TryParse and leave 0.
            int.TryParse(strValue.Substring(0, intLen), out intValue);
            return intValue;
        }
    }

    /// <summary>
    /// 日期函式(民國年 = 西元年 - 1911)
    /// </summary>
    public class WebDateFun
    {
        /// <summary>
        /// 民國或西元日期轉為西元 "yyyy/MM/dd"；只有年或年月時，DayFlag 1 取開始日，31 取結束日；不是日期時為 ""
        /// </summary>
        public static string StrToDate(string DateStr, int DayFlag)
        {
            // '.' is not a separator here, and empty parts are dropped. So "113//05" reads as two
            // parts, and no part can carry a minus sign.
            string[] arrDate = (DateStr ?? "").Trim().Split(new char[] { '/', '-' }, StringSplitOptions.RemoveEmptyEntries);
            int[] arrNum = new int[arrDate.Length];
            for (int i = 0; i < arrDate.Length; i++)
            {
                if (!int.TryParse(arrDate[i], out arrNum[i]))
                {
                    return "";
                }
            }
            // Empty input yields no parts and is rejected here, as is input with more than three
            // parts.
            if (arrNum.Length < 1 || arrNum.Length > 3)
            {
                return "";
            }
            // Since the parts carry no sign, the year is at least 1911 after the ROC shift.
            int intYear = arrNum[0] < 1911 ? arrNum[0] + 1911 : arrNum[0];
            int intMonth = arrNum.Length > 1 ? arrNum[1] : (DayFlag == 1 ? 1 : 12);
            // The month is checked before DaysInMonth, which throws for a month outside 1-12.
            if (intYear > 9999 || intMonth < 1 || intMonth > 12)
            {
                return "";
            }
            // With DayFlag 31, "113" gives 2024/12/31 and "113/2" gives 2024/02/29, the last day
            // of that month. With DayFlag 1, both give the first day.
            int intDay = arrNum.Length > 2 ? arrNum[2] : (DayFlag == 1 ? 1 : DateTime.DaysInMonth(intYear, intMonth));
            if (intDay < 1 || intDay > DateTime.DaysInMonth(intYear, intMonth))
            {
                return "";
            }
            return new DateTime(intYear, intMonth, intDay).ToString("yyyy/MM/dd");
        }

        /// <summary>日期字串，ROCFlag 為 true 時為民國 "113/05/31"</summary>
        public static string GetDateStr(DateTime DateValue, bool ROCFlag, bool TimeFlag)
        {
            string strDate = DateValue.ToString("/MM/dd");
            // 2024-05-31 with ROCFlag gives "113/05/31". The ROC year is not padded, so 1921 gives
            // "10/...".
            return (ROCFlag ? DateValue.Year - 1911 : DateValue.Year).ToString() + strDate;
        }

        /// <summary>日期的民國年，沒有日期時為工作年度(登入的年度)</summary>
        public static int GetWorkCYear(string DateStr, int Kind)
        {
            string strDate = StrToDate(DateStr, 1);
            // The date is read with DayFlag 1, and its first four characters are the western year,
            // so "2024/05/31" gives 113. With no date and no session year, atoi gets null and
            // gives 0.
            return strDate == "" ? StrFun.atoi(SessionManager.Default_Year) : int.Parse(strDate.Substring(0, 4)) - 1911;
        }
    }

    /// <summary>
    /// 下拉清單函式
    /// </summary>
    public class WebDDListFun
    {
        /// <summary>第 0 欄為值、第 1 欄為顯示文字；FirstText 不為 null 時先加一個值為 "" 的項目</summary>
        public static void SetItems(ref DropDownList DDList, ref DataTable DT, string FirstText, string FirstValue, bool Flag1, bool Flag2)
        {
            DDList.Items.Clear();
            if (FirstText != null)
            {
                DDList.Items.Add(new ListItem(FirstText, ""));
            }
            foreach (DataRow dr in DT.Rows)
            {
                DDList.Items.Add(new ListItem(dr[1].ToString(), dr[0].ToString()));
            }
        }

        /// <summary>指定值的項目位置，找不到時為 -1</summary>
        public static int FindIdx(ref ListItemCollection Items, string Value, bool Flag)
        {
            // FindByValue needs an exact match and gives null when nothing matches; IndexOf(null)
            // then gives -1.
            return Items.IndexOf(Items.FindByValue(Value));
        }

        public static void AddItem(ref ListItemCollection Items, string Value, string Text)
        {
            // Value comes first here, while the ListItem constructor takes the text first.
            Items.Add(new ListItem(Text, Value));
        }
    }

    /// <summary>
    /// 資料庫函式
    /// </summary>
    public class MsDbFun
    {
        public static DataTable GetDbTable(string SQL, MyDBTools.DBBaseTool.ParameterCollection Params, ref SqlConnection Cn, ref SqlTransaction Tran)
        {
            return DBSQLTool.GetDBTable(SQL, Params, ref Cn, ref Tran);
        }

        public static DataTable GetDbTable(string SQL, MyDBTools.DBBaseTool.ParameterCollection Params, ref SqlConnection Cn, ref SqlTransaction Tran, int TimeOut)
        {
            return DBSQLTool.GetDBTable(SQL, Params, ref Cn, ref Tran);
        }
    }
}
