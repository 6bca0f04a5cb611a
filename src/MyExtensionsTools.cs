/*
 * Extension methods that turn loosely typed values into text, numbers, booleans and western date
 * strings without throwing on bad input. ToMyString is the base step: null and DBNull become "".
 * The number, boolean and date converters then parse that text, so a value that fails to parse
 * ends as 0, false or "".
 */
using System;
using System.Globalization;

namespace MyExtensionsTools
{
    /// <summary>
    /// 數值轉換
    /// </summary>
    public static class ExtenNum
    {
        /// <summary>轉為整數，無法轉換時為 0</summary>
        public static int ToMyInteger(this object Value)
        {
            // The double is cast to int, which drops the fraction toward zero: "3.9" gives 3 and
            // "-3.9" gives -3.
            return (int)ToMyDouble(Value);
        }

        /// <summary>轉為浮點數，無法轉換時為 0</summary>
        public static double ToMyDouble(this object Value)
        {
            double dblValue;
            // A failed parse leaves dblValue at 0. NumberStyles.Any with the invariant culture
            // also accepts thousands separators and exponents, so "1,234.5" gives 1234.5.
            double.TryParse(ExtenString.ToMyString(Value), NumberStyles.Any, CultureInfo.InvariantCulture, out dblValue);
            return dblValue;
        }
    }

    /// <summary>
    /// 字串轉換
    /// </summary>
    public static class ExtenString
    {
        /// <summary>轉為字串，null 為 ""</summary>
        public static string ToMyString(this object Value)
        {
            return Value == null || Value == DBNull.Value ? "" : Value.ToString();
        }

        /// <summary>"1"、"true"、"Y" 為 true</summary>
        public static bool ToMyBoolean(this object Value)
        {
            string strValue = ToMyString(Value).Trim().ToUpper();
            // Other text counts as true only when its number truncates to nonzero: "2" is true,
            // while "N" and "0.5" are false.
            return strValue == "TRUE" || strValue == "Y" || ExtenNum.ToMyInteger(strValue) != 0;
        }

        /// <summary>民國日期 "113/05/31" (或西元日期) 轉為西元 "2024/05/31"，不是日期時為 ""</summary>
        public static string ToMyWesternDate(this string Value)
        {
            string[] arrDate = ToMyString(Value).Trim().Split('/', '-', '.');
            int intYear, intMonth, intDay;
            // Exactly three parts are required, so a year-month value such as "113/05" gives "".
            if (arrDate.Length != 3 || !int.TryParse(arrDate[0], out intYear) || !int.TryParse(arrDate[1], out intMonth) || !int.TryParse(arrDate[2], out intDay))
            {
                return "";
            }
            // Years below 1911 are read as ROC years, so "113/05/31" becomes 2024/05/31. A western
            // year below 1911 is shifted the same way.
            if (intYear < 1911)
            {
                intYear += 1911;
            }
            // Year and month are tested before DaysInMonth is reached, because that call throws
            // outside 1-9999 and 1-12; the || stops at the first failed test.
            if (intYear < 1 || intYear > 9999 || intMonth < 1 || intMonth > 12 || intDay < 1 || intDay > DateTime.DaysInMonth(intYear, intMonth))
            {
                return "";
            }
            return new DateTime(intYear, intMonth, intDay).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }
    }
}
