/*
 * Reads basic code tables in two ways. BasicDataDT runs queries and returns DataTables: most
 * methods hand a fixed select to GetCodeDT, which always binds @parYear, optionally adds an
 * equality filter on the code column and sorts by the first column, while GetPlanDT builds its own
 * query and runs it on the caller's connection. BasicData runs nothing; it returns SQL text for a
 * single code, with the code embedded as a quoted literal by CodeSql, for callers to execute.
 */
using System.Data;
using System.Data.SqlClient;
using MyDBTools;
using MyDBTools.DBBaseTool;

namespace DB.BasicData.DAT
{
    /// <summary>
    /// 基本代碼資料表
    /// </summary>
    public class BasicDataDT
    {
        /// <summary>單位 (dptCode, dptName)，DepCode 有值時只取該單位</summary>
        public static DataTable GetDepDT(string SelectField = null, string DepCode = null, string Arg3 = null, string Arg4 = null, int Arg5 = 0, bool Arg6 = false, string Arg7 = null, string Arg8 = null)
        {
            // A null or empty DepCode returns every department; otherwise only the row whose
            // dptCode equals it.
            return GetCodeDT("Select dptCode, dptName From codDepartName Where 1=1", "dptCode", DepCode);
        }

        /// <summary>經費組室 (teaCode, teaName)，TeamCode 有值時只取該組室</summary>
        public static DataTable GetTeamDT(string SelectField = null, string TeamCode = null)
        {
            return GetCodeDT("Select teaCode, teaName From codTeam Where 1=1", "teaCode", TeamCode);
        }

        /// <summary>帳戶別 (accKindCode, accKindName)</summary>
        public static DataTable GetAccKindDT()
        {
            return GetCodeDT("Select accKindCode, accKindName From codAccKind Where 1=1", "accKindCode", null);
        }

        /// <summary>該年度的預算來源 (OrgCode, OrgName)</summary>
        public static DataTable GetBgtSourceDT(string SelectField, string Year, string Arg3, string Arg4, int Arg5)
        {
            // The year is bound to @parYear and matched against codCodeVer; no code filter
            // applies, so every source of that year comes back.
            return GetCodeDT("Select OrgCode, OrgName From codBgtSource Where codCodeVer=@parYear", "OrgCode", null, ToolsFun.StrFun.atoi(Year));
        }

        /// <summary>SelectSql 取自控帳業務 codCtrlDepBiz A 與業務名稱 codBizName W，限該年度及單位(有值時)</summary>
        public static DataTable GetCtrlDepBizDT(string SelectSql, int Year, string DepCode, string Arg4, string Arg5, string Arg6, string Arg7)
        {
            // SelectSql supplies the Select list and may use aliases A and W; the code filter
            // names A.dpzDepCode with its alias so it stays unambiguous across the join.
            return GetCodeDT(SelectSql + " From codCtrlDepBiz A Join codBizName W On W.codCodeVer=A.codCodeVer And W.bizCode=A.dpzBizCode Where A.codCodeVer=@parYear", "A.dpzDepCode", DepCode, Year);
        }

        /// <summary>計畫代碼 codPlanCode A：該年度(非零時)、LevelStr 階層以上、再加 Filter 條件</summary>
        public static DataTable GetPlanDT(string SelectField, int Year, string Arg3, string Arg4, string LevelStr, string Arg6, string Arg7, bool Arg8, string Filter, string Arg10, SqlConnection Cn, string TableName)
        {
            // Filter is spliced in raw after the level and year conditions, so it must be empty or
            // begin with a connective such as " And ".
            string strSQL = (string.IsNullOrEmpty(SelectField) ? "Select A.*" : SelectField) + " From " + TableName + " A Where A.plnLevel>=@parLevel"
                + (Year > 0 ? " And A.codCodeVer=@parYear" : "") + Filter + " Order By A.plnPlanCode";
            ParameterCollection Params = new ParameterCollection();
            // LevelStr "2" keeps rows whose plnLevel is 2 or more.
            Params.Add(DBSQLTool.GetSqlParameter("@parLevel", ToolsFun.StrFun.atoi(LevelStr), SqlDbType.SmallInt));
            Params.Add(DBSQLTool.GetSqlParameter("@parYear", Year, SqlDbType.SmallInt));
            // Runs on the caller's connection; when Cn is null a new one is opened and handed back
            // through the ref argument.
            return DBSQLTool.GetDBTable(strSQL, Params, ref Cn);
        }

        /// <summary>SelectSql 的結果 (@parYear 為年度)，CodeField 等於 Code (有值時)，依第一欄排序</summary>
        private static DataTable GetCodeDT(string SelectSql, string CodeField, string Code, int Year = 0)
        {
            ParameterCollection Params = new ParameterCollection();
            // Bound on every call, whether or not the query is year-scoped, so one helper serves
            // both; callers with no year pass 0.
            Params.Add(DBSQLTool.GetSqlParameter("@parYear", Year, SqlDbType.SmallInt));
            if (!string.IsNullOrEmpty(Code))
            {
                // The condition is appended after the caller's Where clause, which is why every
                // caller's SQL ends in a condition such as 1=1.
                SelectSql += " And " + CodeField + "=@parCode";
                Params.Add(DBSQLTool.GetSqlParameter("@parCode", Code, SqlDbType.NVarChar));
            }
            // Order By 1 sorts on the first selected column, the code.
            return DBSQLTool.GetDBTable(SelectSql + " Order By 1", Params);
        }
    }

    /// <summary>
    /// 取單一代碼名稱的 SQL
    /// </summary>
    public class BasicData
    {
        /// <summary>用途別 codOutlayCode A 中該年度(非零時)的一個代碼</summary>
        public static string GetOutlaySql(string SelectField, string Year, string OutlayCode, string Arg4, int Arg5, string Arg6, string Arg7, string Arg8, string TableName)
        {
            // The year condition follows the code condition: with Year parsing to 113 and
            // OutlayCode "21" the text ends in "A.oulOutlayCode=N'21' And A.codCodeVer=113", and a
            // result of 0 or less adds nothing.
            return CodeSql(SelectField + " From " + TableName + " A Where A.oulOutlayCode", OutlayCode) + (ToolsFun.StrFun.atoi(Year) > 0 ? " And A.codCodeVer=" + ToolsFun.StrFun.atoi(Year) : "");
        }

        /// <summary>預算來源 codBgtSource A 的一個代碼</summary>
        public static string GetBgtSourceSql(string SelectField, string Year, string OrgCode, string Arg4, int Arg5, string Arg6, string Arg7, string Arg8, string Arg9)
        {
            return CodeSql(SelectField + " From codBgtSource A Where A.OrgCode", OrgCode);
        }

        /// <summary>帳戶別 codAccKind A 的一個代碼</summary>
        public static string GetAccKindSql(string SelectField, string AccKind, string Arg3, string Arg4, string Arg5, string Arg6)
        {
            return CodeSql(SelectField + " From codAccKind A Where A.accKindCode", AccKind);
        }

        /// <summary>單位 codDepartName A 的一個代碼</summary>
        public static string GetDepSql(string SelectField, string DepCode, string Arg3, string Arg4, int Arg5, bool Arg6, string Arg7, string Arg8)
        {
            return CodeSql(SelectField + " From codDepartName A Where A.dptCode", DepCode);
        }

        /// <summary>業務 codBizName A 的一個代碼</summary>
        public static string GetBizNameSql(string SelectField, string BizCode, string Arg3, string Arg4, string Arg5, string Arg6, string Arg7, string Arg8)
        {
            return CodeSql(SelectField + " From codBizName A Where A.bizCode", BizCode);
        }

        private static string CodeSql(string SelectSql, string Code)
        {
            // Appends =N'code' to text ending in a column name, doubling each single quote so O'B
            // becomes N'O''B'; Code must not be null because Replace is called on it.
            return SelectSql + "=N'" + Code.Replace("'", "''") + "'";
        }
    }
}
