/*
 * Supplies payment-execution report data. BaseCodeDT lists plans and outlay codes of a year that
 * have bgtBudget rows, matching budget codes by prefix. ReportFun works in two steps:
 * CreatePayDetailTmpDT copies actVisa and actMain rows up to an end date into a uniquely named
 * temp table and returns its name, and GetPayGroupDT must be given that name while the creating
 * connection is still open. GetPayGroupDT unions those amounts with budget amounts, sums them over
 * the keys chosen by GroupOrder with subtotal rows, and adds names and report columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MyDBTools;
using MyDBTools.DBBaseTool;
using MyExtensionsTools;
using ToolsFun;

namespace DB.LSBAct.DAT
{
    /// <summary>
    /// 計畫與用途別代碼
    /// </summary>
    public class BaseCodeDT
    {
        /// <summary>
        /// 該年度在 DateStr 當日有效(已建立且未停用)的計畫 (Code "年度:計畫代號", Name)，
        /// LevelStr 階層以上，DepCode 有值時只取有編列該單位預算的計畫
        /// </summary>
        public static DataTable GetDepPlanDT(string SelectField, int Year, string DepCode, string Arg4, string DateStr, string LevelStr, string JoinCodeFlag, bool FullNameFlag,
                                             string Arg9, string Arg10, string Arg11, bool Arg12, bool Arg13)
        {
            ParameterCollection Params = new ParameterCollection();
            Params.Add(DBSQLTool.GetSqlParameter("@parYear", Year, SqlDbType.SmallInt));
            Params.Add(DBSQLTool.GetSqlParameter("@parLevel", StrFun.atoi(LevelStr), SqlDbType.SmallInt));
            // Joins year and code in the Code column: year 113, JoinCodeFlag ":" and plan "A01"
            // give "113:A01"; LTRIM strips the leading spaces STR pads to ten characters.
            Params.Add(DBSQLTool.GetSqlParameter("@parJoin", JoinCodeFlag, SqlDbType.NVarChar));
            // Bound as VarChar, so the creation and stop dates below are compared with this text
            // as strings.
            Params.Add(DBSQLTool.GetSqlParameter("@parDate", WebDateFun.StrToDate(DateStr, 1), SqlDbType.VarChar));
            // A null creation date becomes '', which is never greater than the date, so such plans
            // count as created; a plan stays listed while it is not flagged 'Y' or its stop date
            // is later than the date.
            string strSQL = "Select LTRIM(STR(A.codCodeVer)) + @parJoin + A.plnPlanCode As Code, A.plnPlanCode + ' ' + A.plnPlanName As Name From codPlanCode A"
                + " Where A.codCodeVer=@parYear And A.plnLevel>=@parLevel And IsNull(A.plnCreateDate,'')<=@parDate And (IsNull(A.plnStopFlag,'')<>'Y' Or A.plnStopDate>@parDate)";
            if (!string.IsNullOrEmpty(DepCode))
            {
                // The prefix match counts budget under a sub-plan for its parent: plan A01 matches
                // a bgtPlanCode of A0102.
                strSQL += " And Exists (Select * From bgtBudget B Where B.bgtOutlayYear=A.codCodeVer And B.bgtDepCode=@parDepCode And B.bgtPlanCode Like A.plnPlanCode + '%')";
                Params.Add(DBSQLTool.GetSqlParameter("@parDepCode", DepCode, SqlDbType.VarChar));
            }
            return DBSQLTool.GetDBTable(strSQL + " Order By A.plnPlanCode", Params);
        }

        /// <summary>
        /// "Select " + SelectField 取自用途別 codOutlayCode A：有編列在 PlanCode (Like 樣式，有值時) 下的預算；
        /// Year 為 0 時取 DateStr 的年度
        /// </summary>
        public static DataTable GetDepPlanOutlayDT(string SelectField, int Year, string DepCode, string PlanCode, string Arg5, string DateStr, string Arg7, string JoinCodeFlag,
                                                   bool Arg9, string Arg10, string Arg11, string Arg12, bool Arg13)
        {
            ParameterCollection Params = new ParameterCollection();
            // Year 0 takes the year from DateStr through WebDateFun.GetWorkCYear; any other value
            // is used directly.
            Params.Add(DBSQLTool.GetSqlParameter("@parYear", Year == 0 ? WebDateFun.GetWorkCYear(DateStr, 0) : Year, SqlDbType.SmallInt));
            // The Exists subquery is left open here so the plan condition can join it; its
            // parenthesis is closed in the final statement below.
            string strSQL = "Select " + SelectField + " From codOutlayCode A Where A.codCodeVer=@parYear"
                + " And Exists (Select * From bgtBudget B Where B.bgtOutlayYear=A.codCodeVer And B.bgtOutlayCode Like A.oulOutlayCode + '%'";
            if (!string.IsNullOrEmpty(PlanCode))
            {
                // PlanCode is used as the Like pattern unchanged, so without a wildcard it matches
                // only an equal bgtPlanCode.
                strSQL += " And B.bgtPlanCode Like @parPlanCode";
                Params.Add(DBSQLTool.GetSqlParameter("@parPlanCode", PlanCode, SqlDbType.VarChar));
            }
            return DBSQLTool.GetDBTable(strSQL + ") Order By 1", Params);
        }
    }

    /// <summary>
    /// 報表資料：支付明細與分組金額
    /// </summary>
    public class ReportFun
    {
        /// <summary>
        /// 建立支付明細全域暫存資料表(名稱以 TmpName 開頭，每次不同)並傳回名稱：該年度、會簽日期至 EDateStr 的會簽明細，
        /// acmStatus 符合 PassMod (以逗號分隔的狀態開頭，空白為全部)
        /// </summary>
        public static string CreatePayDetailTmpDT(string EDateStr, string SDateStr, int Arg3, int acmYear, bool Flag1, bool Flag2, bool Flag3, bool Flag4, bool Flag5,
                                                  string TmpName, ref SqlConnection Cn, bool ReloadFlag, string PassMod)
        {
            // A new GUID suffix gives each call its own table, so simultaneous reports do not
            // share one.
            string strName = TmpName + "_" + Guid.NewGuid().ToString("N");
            ParameterCollection Params = new ParameterCollection();
            Params.Add(DBSQLTool.GetSqlParameter("@parAcmYear", acmYear, SqlDbType.SmallInt));
            // Only an upper bound on acmDate is applied, after normalizing EDateStr to the Western
            // format.
            Params.Add(DBSQLTool.GetSqlParameter("@parEDate", EDateStr.ToMyWesternDate(), SqlDbType.VarChar));
            // Select Into creates the table; plan and outlay codes are also exposed as plnPlanCode
            // and oulOutlayCode, and the five amounts under their report headings, the names
            // GetPayGroupDT reads back.
            string strSQL = "Select M.acmYear, M.acmNo, M.acmDate, M.acmStatus, M.acmBgtKind, M.acmTeaCode, M.acmBgtUnitNo, M.acmWorkUnitNo, M.acmWorkUserNo, M.acmMemo,"
                + " M.acmPayName, M.acmWordNum, M.acmProdCaseNum, V.acvOutlayYear, V.acvPlanCode, V.acvOutlayCode, V.acvBgtSourceCode, V.acvAccKind, V.acvBgtDepCode,"
                + " V.acvBizCode, V.acvPlanCode As plnPlanCode, V.acvOutlayCode As oulOutlayCode, O.oulKind, V.acvMoney As [會簽數], V.acvPayMoney As [實支數],"
                + " V.acvPrePayMoney As [暫付數], V.acvBidLeftMoney As [標餘款], V.acvBackMoney As [繳回款]"
                + " Into " + strName + " From actVisa V Join actMain M On M.acmYear=V.acmYear And M.acmNo=V.acmNo"
                + " Left Join codOutlayCode O On O.codCodeVer=V.acvOutlayYear And O.oulOutlayCode=V.acvOutlayCode"
                + " Where M.acmYear=@parAcmYear And M.acmDate<=@parEDate";
            if (!string.IsNullOrEmpty(PassMod))
            {
                string[] arrPass = PassMod.Split(',');
                for (int i = 0; i < arrPass.Length; i++)
                {
                    // PassMod "1, 3" adds " And (M.acmStatus Like @parPass0 Or M.acmStatus Like
                    // @parPass1)" with values "1%" and "3%"; Trim removes the space after the
                    // comma.
                    strSQL += (i == 0 ? " And (" : " Or ") + "M.acmStatus Like @parPass" + i;
                    Params.Add(DBSQLTool.GetSqlParameter("@parPass" + i, arrPass[i].Trim() + "%", SqlDbType.VarChar));
                }
                // The closing parenthesis keeps the Or terms together so they do not loosen the
                // preceding And conditions.
                strSQL += ")";
            }
            // A null Cn is replaced by a newly opened connection returned through the ref; the
            // caller must keep it open, because the temp table is dropped once that connection
            // closes.
            DBSQLTool.ExecSQL(strSQL, Params, ref Cn, null);
            return strName;
        }

        /// <summary>
        /// 支付明細(payDetailTmpDT)與預算(bgtBudget)依 GroupOrder 分組(計:計畫 用:用途別 預:經費單位 門:經資門)的金額，
        /// 含各層小計列(較低的分組欄為 '')；ShowLevelFlag 1 時計畫及用途別再彙總到上層代碼(plnLevel / oulLevel 有值時只取這些階層)。
        /// 結果一定有 plnPlanCode、oulOutlayCode、acmBgtUnitNo、oulKind 欄(不分組的為 '')，所以 SelectField 的這些欄都在其中。
        /// </summary>
        public static DataTable GetPayGroupDT(string GroupOrder, string EDateStr, string SDateStr, int acmYear, string acmTeaCode, int acvOutlayYear, string acvBgtSourceCode,
                                              string acvAccKind, string acmBgtUnitNo, string acmWorkUnitNo, string acvBizCode, string plnPlanCode, string oulOutlayCode,
                                              string acmWorkUserNo, string acmMemo, string acmPayName, string acmWordNum, string acmProdCaseNum, bool ChkV2Flag,
                                              bool ChkV2ResFlag, bool ChkPrePayFlag, bool ChkNoFinalFlag, string SelectField, string plnLevel, string oulLevel, int OtherFieldKind,
                                              ref string SQL, ref IDataParameterCollection Params, int EMonth, int SMonth, string Filter, bool UserRes1Flag,
                                              bool Kind1Res2_3_11Flag, bool Kind2Res3_11Flag, bool Kind3Res11Flag, bool Kind11Res12Flag, int ShowLevelFlag, string GroupFilter,
                                              int SubPlanLevel, int TopCnt, bool Arg41, string parAccNoFlag, string parBgtKind, string payDetailTmpDT, ref SqlConnection RptCn,
                                              string Arg46, bool Arg47, string parPassMod, string parBgtFilter, string Arg50)
        {
            ParameterCollection Pars = new ParameterCollection();
            // With no end month given it comes from the end date: the MM of a normalized
            // yyyy/MM/dd date, so 05 becomes 5, and an empty date gives 12.
            if (EMonth <= 0)
            {
                string strEDate = EDateStr.ToMyWesternDate();
                EMonth = strEDate == "" ? 12 : int.Parse(strEDate.Substring(5, 2));
            }
            Pars.Add(DBSQLTool.GetSqlParameter("@parAcmYear", acmYear, SqlDbType.SmallInt));
            Pars.Add(DBSQLTool.GetSqlParameter("@parEMonth", EMonth, SqlDbType.SmallInt));

            string strVisa = "";
            string strBgt = "";
            // Filters go to two lists, strVisa for detail rows and strBgt for budget rows; each
            // non-empty value adds its own parameter, so the order of these calls decides the
            // @parN names.
            AddWhere(ref strVisa, Pars, "EV.acmTeaCode", "=", acmTeaCode, "{0}");
            AddWhere(ref strVisa, Pars, "EV.acvBgtSourceCode", "=", acvBgtSourceCode, "{0}");
            AddWhere(ref strVisa, Pars, "EV.acvAccKind", "=", acvAccKind, "{0}");
            AddWhere(ref strVisa, Pars, "EV.acvBgtDepCode", "=", acmBgtUnitNo, "{0}");
            AddWhere(ref strVisa, Pars, "EV.acmWorkUnitNo", "=", acmWorkUnitNo, "{0}");
            AddWhere(ref strVisa, Pars, "EV.acvBizCode", "=", acvBizCode, "{0}");
            // Code filters match by prefix: plnPlanCode "A01" becomes the pattern A01%, covering
            // its sub-codes.
            AddWhere(ref strVisa, Pars, "EV.plnPlanCode", "Like", plnPlanCode, "{0}%");
            AddWhere(ref strVisa, Pars, "EV.oulOutlayCode", "Like", oulOutlayCode, "{0}%");
            AddWhere(ref strVisa, Pars, "EV.acmWorkUserNo", "=", acmWorkUserNo, "{0}");
            // Memo and payee match anywhere in the text: "ab" becomes %ab%.
            AddWhere(ref strVisa, Pars, "EV.acmMemo", "Like", acmMemo, "%{0}%");
            AddWhere(ref strVisa, Pars, "EV.acmPayName", "Like", acmPayName, "%{0}%");
            AddWhere(ref strVisa, Pars, "EV.acmWordNum", "=", acmWordNum, "{0}");
            AddWhere(ref strVisa, Pars, "EV.acmProdCaseNum", "=", acmProdCaseNum, "{0}");
            // Budget rows are narrowed only by unit, plan and outlay code; the other filters apply
            // to detail rows alone.
            AddWhere(ref strBgt, Pars, "B.bgtDepCode", "=", acmBgtUnitNo, "{0}");
            AddWhere(ref strBgt, Pars, "B.bgtPlanCode", "Like", plnPlanCode, "{0}%");
            AddWhere(ref strBgt, Pars, "B.bgtOutlayCode", "Like", oulOutlayCode, "{0}%");
            // An outlay year of 0 or less leaves both sides unrestricted by outlay year.
            if (acvOutlayYear > 0)
            {
                strVisa += " And EV.acvOutlayYear=@parOutlayYear";
                strBgt += " And B.bgtOutlayYear=@parOutlayYear";
                Pars.Add(DBSQLTool.GetSqlParameter("@parOutlayYear", acvOutlayYear, SqlDbType.SmallInt));
            }
            // 預算種類 "0" 本年度、"1" 以前年度
            if (parBgtKind == "0" || parBgtKind == "1")
            {
                // Any other value, null or empty included, keeps budgets of every outlay year.
                strBgt += parBgtKind == "0" ? " And B.bgtOutlayYear=@parAcmYear" : " And B.bgtOutlayYear<@parAcmYear";
            }
            if (!string.IsNullOrEmpty(Filter))
            {
                // Filter is added only to the detail side and may use EV and M columns.
                strVisa += " And " + Filter;
            }
            // parBgtFilter is appended raw, so it must be empty or start with " And"; a null adds
            // nothing because C# string concatenation treats null as empty.
            strBgt += parBgtFilter;

            // Both halves of the Union share one column order: detail rows carry amounts in V1 to
            // V5 with zero budget columns, budget rows the reverse; column names come from this
            // first Select.
            string strDetail = "Select EV.acvOutlayYear As Ver, IsNull(EV.plnPlanCode,'') As plnPlanCode, IsNull(EV.oulOutlayCode,'') As oulOutlayCode,"
                + " IsNull(EV.acvBgtDepCode,'') As acmBgtUnitNo, IsNull(EV.oulKind,'') As oulKind, 0 As B0, 0 As B1, 0 As B2, 0 As B3, 0 As B4, 0 As B5, 0 As BM,"
                + " IsNull(EV.[會簽數],0) As V1, IsNull(EV.[實支數],0) As V2, IsNull(EV.[暫付數],0) As V3, IsNull(EV.[標餘款],0) As V4, IsNull(EV.[繳回款],0) As V5"
                + " From " + payDetailTmpDT + " EV Join actMain M On M.acmYear=EV.acmYear And M.acmNo=EV.acmNo Where 1=1" + strVisa
                + " Union All Select B.bgtOutlayYear, IsNull(B.bgtPlanCode,''), IsNull(B.bgtOutlayCode,''), IsNull(B.bgtDepCode,''), IsNull(O.oulKind,'')";
            for (int k = 0; k <= 5; k++)
            {
                // One column per budget kind: a row with bgtKind '2' puts its money in B2 and zero
                // in the other five.
                strDetail += ", Case When B.bgtKind='" + k + "' Then IsNull(B.bgtMoney,0) Else 0 End";
            }
            // BM sums only kind '0' budget whose bgtMonth is at most EMonth, so EMonth 5 counts
            // rows with months 5 or less; the five zeros fill V1 to V5.
            strDetail += ", Case When B.bgtKind='0' And B.bgtMonth<=@parEMonth Then IsNull(B.bgtMoney,0) Else 0 End, 0, 0, 0, 0, 0"
                + " From bgtBudget B Left Join codOutlayCode O On O.codCodeVer=B.bgtOutlayYear And O.oulOutlayCode=B.bgtOutlayCode"
                + " Where B.bgtYear=@parAcmYear" + strBgt;
            // 分組欄依 GroupOrder 的順序，小計如 ROLLUP；ShowLevelFlag 1 時分組的計畫及用途別代碼也計入其上層代碼
            string[] arrKeys = { "plnPlanCode", "oulOutlayCode", "acmBgtUnitNo", "oulKind" };
            // Each join pairs a row with every code of the same version that prefixes its code, so
            // a row for A0102 is counted under A01 and under A0102 when both exist; LevelWhere
            // limits which levels join, and a row with no match keeps its own code through the
            // IsNull below.
            string[] arrLevelJoin = ShowLevelFlag != 1 ? null : new[] { " Left Join codPlanCode PL On PL.codCodeVer=D.Ver And D.plnPlanCode Like PL.plnPlanCode + '%'" + LevelWhere(Pars, "PL.plnLevel", plnLevel),
                                      " Left Join codOutlayCode OL On OL.codCodeVer=D.Ver And D.oulOutlayCode Like OL.oulOutlayCode + '%'" + LevelWhere(Pars, "OL.oulLevel", oulLevel) };
            string[] arrLevelKey = { "IsNull(PL.plnPlanCode, D.plnPlanCode)", "IsNull(OL.oulOutlayCode, D.oulOutlayCode)" };
            List<string> lstGroup = new List<string>();
            // GroupOrder maps 計 用 預 門 to the four keys in order; null counts as empty, and repeats
            // and other characters are skipped, so 用計用 gives outlay then plan.
            foreach (char c in GroupOrder ?? "")
            {
                int intKey = "計用預門".IndexOf(c);
                if (intKey >= 0 && !lstGroup.Contains(arrKeys[intKey]))
                {
                    lstGroup.Add(arrKeys[intKey]);
                }
            }
            string strRollup = "";
            // j is the number of leading group keys kept in each Select: GroupOrder 計用 yields a
            // plan-and-outlay Select, a plan-only subtotal with outlay '', and a grand total with
            // both ''.
            for (int j = lstGroup.Count; j >= 0; j--)
            {
                string strFrom = " From D";
                List<string> lstBy = new List<string>();
                strRollup += j == lstGroup.Count ? "Select " : " Union All Select ";
                for (int k = 0; k < arrKeys.Length; k++)
                {
                    int intPos = lstGroup.IndexOf(arrKeys[k]);
                    string strExpr = "''";
                    // Keys beyond the first j, and keys not grouped at all, are output as '',
                    // which marks subtotal rows.
                    if (intPos >= 0 && intPos < j)
                    {
                        strExpr = "D." + arrKeys[k];
                        // The level join is attached only when its plan or outlay key is kept, so
                        // subtotals that blank that key do not multiply rows.
                        if (ShowLevelFlag == 1 && k < 2)
                        {
                            strFrom += arrLevelJoin[k];
                            strExpr = arrLevelKey[k];
                        }
                        lstBy.Add(strExpr);
                    }
                    strRollup += strExpr + " As " + arrKeys[k] + ", ";
                }
                // At j 0 the grand total has no Group By; Having Count(*) > 0 drops it when D is
                // empty, since an ungrouped aggregate otherwise returns one row.
                strRollup += "Sum(B0) As B0, Sum(B1) As B1, Sum(B2) As B2, Sum(B3) As B3, Sum(B4) As B4, Sum(B5) As B5, Sum(BM) As BM,"
                    + " Sum(V1) As V1, Sum(V2) As V2, Sum(V3) As V3, Sum(V4) As V4, Sum(V5) As V5" + strFrom
                    + (j > 0 ? " Group By " + string.Join(", ", lstBy) : " Having Count(*) > 0");
            }
            string strOrder = "";
            foreach (string strKey in lstGroup)
            {
                // For each group key blanks sort after real codes, so each subtotal follows its
                // detail rows and the grand total comes last; with no group keys there is no Order
                // By.
                strOrder += (strOrder == "" ? " Order By " : ", ") + "Case When R." + strKey + "='' Then 1 Else 0 End, R." + strKey;
            }

            // SQL is written back through the ref argument before it runs; Max picks one name when
            // a code appears in several code versions, and the six budget kinds become the text
            // columns "B0;B1;B2" and "B3;B4;B5".
            SQL = "With D As (" + strDetail + ")"
                + " Select R.plnPlanCode, R.oulOutlayCode, R.acmBgtUnitNo, R.oulKind,"
                + " (Select Max(N.plnPlanName) From codPlanCode N Where N.plnPlanCode=R.plnPlanCode) As plnPlanName,"
                + " (Select Max(N.oulOutlayName) From codOutlayCode N Where N.oulOutlayCode=R.oulOutlayCode) As oulOutlayName,"
                + " (Select Max(N.dptName) From codDepartName N Where N.dptCode=R.acmBgtUnitNo) As dptName,"
                + " Case R.oulKind When '1' Then N'經常門' When '2' Then N'資本門' Else '' End As oulKindName,"
                + " Convert(varchar(30), R.B0) + ';' + Convert(varchar(30), R.B1) + ';' + Convert(varchar(30), R.B2) As [預算金額],"
                + " Convert(varchar(30), R.B3) + ';' + Convert(varchar(30), R.B4) + ';' + Convert(varchar(30), R.B5) As [凍結節約刪減數],"
                + " R.BM As [累計分配數], R.V1 As [會簽數], R.V2 As [實支數], R.V3 As [暫付數], R.V4 As [標餘款], R.V5 As [繳回款],"
                + " '' As [執行率], '' As [未核銷會簽數], '' As [可動支餘額], '' As [預備金或追加減預算金額], '' As [流入流出金額], '' As [凍結數], '' As [節約數], '' As [刪減數]"
                + " From (" + strRollup + ") R" + strOrder;
            DataTable outDT = DBSQLTool.GetDBTable(SQL, Pars, ref RptCn);
            // A positive TopCnt keeps the first TopCnt rows, subtotals included; removal runs from
            // the end so indexes stay valid, e.g. 10 rows with TopCnt 3 removes rows 9 down to 3.
            for (int i = outDT.Rows.Count - 1; TopCnt > 0 && i >= TopCnt; i--)
            {
                outDT.Rows.RemoveAt(i);
            }
            return outDT;
        }

        private static void AddWhere(ref string Where, ParameterCollection Pars, string Field, string Op, string Value, string Format)
        {
            if (!string.IsNullOrEmpty(Value))
            {
                // Names come from the current count: after @parAcmYear and @parEMonth the first
                // filter is @par2, and names stay unique because Pars only grows.
                string strName = "@par" + Pars.Count;
                Where += " And " + Field + " " + Op + " " + strName;
                // Format wraps the value before binding, so any Like wildcards travel in the
                // parameter rather than the SQL text.
                Pars.Add(DBSQLTool.GetSqlParameter(strName, string.Format(Format, Value), SqlDbType.NVarChar));
            }
        }

        /// <summary>階層條件 " And Field In (...)"，Levels 為 "2,3"，空白時無條件</summary>
        private static string LevelWhere(ParameterCollection Pars, string Field, string Levels)
        {
            // Empty Levels adds no condition, so codes of every level can join.
            if (string.IsNullOrEmpty(Levels))
            {
                return "";
            }
            string strIn = "";
            foreach (string strLevel in Levels.Split(','))
            {
                string strName = "@par" + Pars.Count;
                strIn += (strIn == "" ? "" : ", ") + strName;
                // "2,3" yields " And PL.plnLevel In (...)" with two new @par parameters bound to 2
                // and 3; being built with the join text, they are in Pars before the query runs.
                Pars.Add(DBSQLTool.GetSqlParameter(strName, StrFun.atoi(strLevel), SqlDbType.SmallInt));
            }
            return " And " + Field + " In (" + strIn + ")";
        }
    }
}
