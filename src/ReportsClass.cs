/*
 * Builds budget-execution report tables from pay, budget and ledger data and writes them into
 * Excel templates. ShowReport51 gets a grouped pay table from GetPayGroupDT, splits its
 * semicolon-packed amount fields into separate columns and adds display strings and ratios to
 * every row. ShowReport52 turns the same pay data into a cross-tab with one row per outlay code
 * and one decimal column per plan;department;kind triple, and can also sum ledger figures read
 * through GetTMAccTempTableName and GetTMAccSql. ShowExcel takes such a cross-tab, writes header
 * rows and placeholder tokens into a template, fills the data, then relabels and merges the header
 * cells before output. Both report methods first build the ##TC02 pay detail table on one
 * connection and pass that connection, by ref, through every later query.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using MyDBTools;
using System.Web;
using System.IO;
using ComponentArt.Web.UI;
using System.Configuration;
using MyExtensionsTools;
using MyDataTableTool;
using Excel;
using MyDBTools.DBBaseTool;

namespace UI.MelriNo.Web
{
    /// <summary>
    /// 報表處理共用程式
    /// </summary>
    public class ReportsClass
    {
        /// <summary>
        /// Returns the grouped pay table with text and ratio columns added. Every row's 預算金額 and
        /// 凍結節約刪減數 must hold at least three semicolon-separated parts, because indexes 1 and 2 are
        /// read without a length check. The same row loop also reads the first row's 累計分配數, so the
        /// rows are not independent of each other.
        /// </summary>
        public static DataTable ShowReport51(string GroupOrder, string EDateStr, string SDateStr, int acmYear, string acmTeaCode, int acvOutlayYear, string acvBgtSourceCode, string acvAccKind, string acmBgtUnitNo, string acmWorkUnitNo, string acvBizCode, string plnPlanCode, string oulOutlayCode, string acmWorkUserNo
                                     , string acmMemo, string acmPayName, string acmWordNum, string acmProdCaseNum, bool ChkV2Flag, bool ChkV2ResFlag, bool ChkPrePayFlag, bool ChkNoFinalFlag, string SelectField, string plnLevel, string oulLevel, int OtherFieldKind, 
                                     ref string SQL, System.Data.IDataParameterCollection Params, int EMonth,int SMonth, string Filter, bool UserRes1Flag, bool Kind1Res2_3_11Flag, bool Kind2Res3_11Flag, bool Kind3Res11Flag, bool Kind11Res12Flag, int ShowLevelFlag, string GroupFilter, int SubPlanLevel, int TopCnt,
                                     bool parDownLoadFlag, string parAccNoFlag, string parBgtKind, bool parReloadFlag, string parPassMod, string parBgtFilter)
        {
            #region 報表設定基本資訊
            // A SubPlanLevel of 0 falls back to level 3 before it reaches GetPayGroupDT.
            if (SubPlanLevel == 0)
            {
                SubPlanLevel = 3;
            }

            // Only the empty string is replaced with "0". A null parAccNoFlag does not equal "",
            // so it is passed on unchanged.
            if (parAccNoFlag == "")
            {
                parAccNoFlag = "0";
            }

            // An empty parBgtKind becomes "-1". Null is passed on unchanged, as with parAccNoFlag.
            if (parBgtKind == "")
            {
                parBgtKind = "-1";
            }
            #endregion
            #region 建立報表結構

            DataTable outDT;

            // One connection is opened here and handed by ref to every later call. The ## prefix
            // of the name passed below marks a SQL Server global temporary table, which is dropped
            // once the session that created it ends, so the later queries must run while that
            // session is still open.
            SqlConnection RptCn = DBSQLTool.NewCn(null);

            string payDetailTmpDT = "";

            // The returned string is used as a table name. GetPayGroupDT reads that table through
            // the same RptCn.
            payDetailTmpDT = DB.LSBAct.DAT.ReportFun.CreatePayDetailTmpDT(EDateStr, null, 2, acmYear, true, true, true, true, true, "##TC02", ref RptCn, parReloadFlag, parPassMod);

            // SQL is passed by ref, so the query text GetPayGroupDT leaves in it reaches the
            // caller. The level, filter and flag arguments are passed through unchanged, apart
            // from SubPlanLevel, parAccNoFlag and parBgtKind, which were defaulted above.
            outDT = DB.LSBAct.DAT.ReportFun.GetPayGroupDT(GroupOrder, EDateStr, null, acmYear, null, acvOutlayYear, acvBgtSourceCode, acvAccKind, acmBgtUnitNo, acmWorkUnitNo, acvBizCode, plnPlanCode, oulOutlayCode, acmWorkUserNo
                          , acmMemo, acmPayName, acmWordNum, acmProdCaseNum, ChkV2Flag, ChkV2ResFlag, ChkPrePayFlag, ChkNoFinalFlag, SelectField, plnLevel, oulLevel, 2, ref SQL, ref Params, EMonth, SMonth, Filter, UserRes1Flag, Kind1Res2_3_11Flag, Kind2Res3_11Flag, Kind3Res11Flag, Kind11Res12Flag, ShowLevelFlag, GroupFilter, SubPlanLevel, TopCnt, false, parAccNoFlag, parBgtKind, payDetailTmpDT, ref RptCn,  null, false, parPassMod,  parBgtFilter, "1");

            // Columns.Add with only a name creates string columns. Every number stored in these
            // columns below is therefore kept as text, and it is parsed back with ToMyDouble
            // whenever a later step reads it.
            outDT.Columns.Add("AdjustBudget");
            outDT.Columns.Add("MyPayMoney");
            outDT.Columns.Add("MyVisaMoney");
            outDT.Columns.Add("MyPayBackMoney");
            outDT.Columns.Add("調整後預算數");
            outDT.Columns.Add("PlanName");
            outDT.Columns.Add("OulName");
            outDT.Columns.Add("BgtSource");
            outDT.Columns.Add("AccKind");
            outDT.Columns.Add("BgtDep");
            outDT.Columns.Add("BizName");
            outDT.Columns.Add("DataDate");
            outDT.Columns.Add("支付日期");
            outDT.Columns.Add("支付金額");

            // These six ratio columns are filled at the end of the row loop. Every division there
            // is guarded so that a zero or negative denominator gives 0 instead of Infinity or
            // NaN.
            outDT.Columns.Add("預計執行率");
            outDT.Columns.Add("報支分配執行率");
            outDT.Columns.Add("報支全年執行率");
            outDT.Columns.Add("實支分配執行率");
            outDT.Columns.Add("實支全年執行率");
            outDT.Columns.Add("組室落後比率");

            string InSql;

            string oulName;

            // Each filter code is turned into a display name for the report header. A non-null
            // code triggers a lookup. Only null gives 全部, so an empty string still runs the query.
            if (oulOutlayCode != null)
            {
                // GetOutlaySql builds the lookup query for acvOutlayYear. GetDBVal runs it on the
                // shared connection and returns a single value.
                InSql = DB.BasicData.DAT.BasicData.GetOutlaySql("Select oulOutlayName ", acvOutlayYear.ToString(), oulOutlayCode, null, 1, null, null, "1", "codOutlayCode");
                
                oulName = DBSQLTool.GetDBVal(InSql, ref RptCn).ToString();
            }
            else
            {
                oulName= "全部";
            }
            string bgtSource;
            if (acvBgtSourceCode != null)
            {
                // The budget source name comes from A.OrgName and is looked up by
                // acvBgtSourceCode.
                InSql = DB.BasicData.DAT.BasicData.GetBgtSourceSql(" Select A.OrgName ", null, acvBgtSourceCode, null, 1, null, null, null, "1");
                
                bgtSource = DBSQLTool.GetDBVal(InSql, ref RptCn).ToString();
            }
            else
            {
                bgtSource = "全部";
            }
            string accKind;
            if (acvAccKind != null)
            {
                // The account kind name is looked up by acvAccKind in the same way.
                InSql = DB.BasicData.DAT.BasicData.GetAccKindSql(" Select A.accKindName ", acvAccKind, null, null, null, "1");
                
                accKind = DBSQLTool.GetDBVal(InSql, ref RptCn).ToString();
            }
            else
            {
                accKind = "全部";
            }
            string bgtDep;
            if (acmBgtUnitNo != null)
            {
                // The department name for acmBgtUnitNo comes from dptName.
                InSql = DB.BasicData.DAT.BasicData.GetDepSql("Select dptName ", acmBgtUnitNo, null, null, 0, false, null, "1");
                
                bgtDep = DBSQLTool.GetDBVal(InSql, ref RptCn).ToString();
            }
            else
            {
                bgtDep = "全部";
            }
            string BizName;

            if (acvBizCode != null)
            {
                // The business name for acvBizCode comes from bizName.
                InSql = DB.BasicData.DAT.BasicData.GetBizNameSql("Select bizName ", acvBizCode, null, null, null, null, null, "1");
                
                BizName = DBSQLTool.GetDBVal(InSql, ref RptCn).ToString();
            }
            else
            {
                BizName = "全部";
            }
            string planName;
            if (plnPlanCode != null)
            {
                DataTable PlanDT = null;
                // The LIKE is written in reverse: it keeps every plan whose code is a prefix of
                // plnPlanCode. For a code P1A2 it returns P1, P1A and P1A2, if they exist, and
                // their names are stacked one per line. Single quotes are doubled so that the
                // literal stays intact.
                PlanDT = DB.BasicData.DAT.BasicDataDT.GetPlanDT("", acvOutlayYear, null, null, "2", null, null, false
                                                            , " and '" + plnPlanCode.Replace("'", "''") + "' Like A.plnPlanCode + '%' ", null, RptCn, "codPlanCode");
                planName = "";
                // Names are appended in the order GetPlanDT returns them, and each one ends with a
                // newline, including the last.
                for (int i = 0; i <= PlanDT.Rows.Count - 1; i++)
                {
                    planName += PlanDT.Rows[i]["plnPlanName"].ToString() + Environment.NewLine;
                }
            }
            else
            {
                planName = "全部";
            }

            // The same header texts are copied into every row, and then each row's amounts are
            // split and derived.
            for (int i = 0; i <= outDT.Rows.Count - 1; i++)
            {
                outDT.Rows[i]["PlanName"] = planName;
                outDT.Rows[i]["OulName"] = oulName;
                outDT.Rows[i]["BgtSource"] = bgtSource;
                outDT.Rows[i]["AccKind"] = accKind;
                outDT.Rows[i]["BgtDep"] = bgtDep;
                outDT.Rows[i]["BizName"] = BizName;

                // 預算金額 arrives as base;part1;part2. For "1000;200;-50", AdjustBudget becomes "200"
                // over "(50)". The format shows negatives in parentheses and zero as "-". A part
                // that fails TryParse stays 0 and is shown as "-".
                double B_Money = 0;
                double B_Money2 = 0;
                double.TryParse(outDT.Rows[i]["預算金額"].ToString().Split(';')[1], out B_Money);
                double.TryParse(outDT.Rows[i]["預算金額"].ToString().Split(';')[2], out B_Money2);
                outDT.Rows[i]["AdjustBudget"] = B_Money.ToString("#,##0;(#,##0);-") + Environment.NewLine + B_Money2.ToString("#,##0;(#,##0);-");
                // Parts 1 and 2 are copied into their own columns before 預算金額 is overwritten on
                // the next line. Moving that overwrite earlier would make the Split at index 1 or
                // 2 fail.
                outDT.Rows[i]["預備金或追加減預算金額"] = outDT.Rows[i]["預算金額"].ToString().Split(';')[1];
                outDT.Rows[i]["流入流出金額"] = outDT.Rows[i]["預算金額"].ToString().Split(';')[2];
                // 預算金額 keeps only its first part from here on, so every later reference to it in
                // this row means the base amount.
                outDT.Rows[i]["預算金額"] = outDT.Rows[i]["預算金額"].ToString().Split(';')[0];
                // 調整後預算數 is the base amount minus 流入流出金額. With 1000 and -50 it becomes 1050,
                // stored as text.
                outDT.Rows[i]["調整後預算數"] = outDT.Rows[i]["預算金額"].ToString().ToMyDouble() - outDT.Rows[i]["流入流出金額"].ToString().ToMyDouble();
                // 凍結節約刪減數 is split the same way into 凍結數, 節約數 and 刪減數, by position 0, 1 and 2.
                outDT.Rows[i]["凍結數"] = outDT.Rows[i]["凍結節約刪減數"].ToString().Split(';')[0];
                outDT.Rows[i]["節約數"] = outDT.Rows[i]["凍結節約刪減數"].ToString().Split(';')[1];
                outDT.Rows[i]["刪減數"] = outDT.Rows[i]["凍結節約刪減數"].ToString().Split(';')[2];

                // The first line is the unsettled amount (會簽數 − 實支數 − 暫付數) and the second is the
                // whole 會簽數, rounded through ToMyInteger. For 500, 300 and 100 the cell reads
                // "100" over "500".
                outDT.Rows[i]["MyVisaMoney"] = (outDT.Rows[i]["會簽數"].ToString().ToMyDouble() - outDT.Rows[i]["實支數"].ToString().ToMyDouble() - outDT.Rows[i]["暫付數"].ToString().ToMyDouble()).ToString("#,##0;(#,##0);-")
                                                + Environment.NewLine + outDT.Rows[i]["會簽數"].ToString().ToMyInteger().ToString("#,##0;(#,##0);-");
                // The same unsettled amount is stored as a plain number for 未核銷會簽數.
                outDT.Rows[i]["未核銷會簽數"] = outDT.Rows[i]["會簽數"].ToString().ToMyDouble() - outDT.Rows[i]["實支數"].ToString().ToMyDouble() - outDT.Rows[i]["暫付數"].ToString().ToMyDouble();
                // 可動支餘額 adds part1, part2 and the base, then subtracts 會簽數 and 標餘款. With 200, −50
                // and 1000, a 會簽數 of 500 and a 標餘款 of 0, the result is 650.
                outDT.Rows[i]["可動支餘額"] = outDT.Rows[i]["預備金或追加減預算金額"].ToString().ToMyDouble() + outDT.Rows[i]["流入流出金額"].ToString().ToMyDouble()
                                                        + outDT.Rows[i]["預算金額"].ToString().ToMyDouble() - outDT.Rows[i]["會簽數"].ToString().ToMyDouble() - outDT.Rows[i]["標餘款"].ToString().ToMyDouble();
                // MyPayMoney stacks 實支數 over 暫付數, each formatted the same way as AdjustBudget.
                outDT.Rows[i]["MyPayMoney"] = outDT.Rows[i]["實支數"].ToString().ToMyDouble().ToString("#,##0;(#,##0);-")
                                                + Environment.NewLine + outDT.Rows[i]["暫付數"].ToString().ToMyDouble().ToString("#,##0;(#,##0);-");
                // 執行率 is 實支數 / 累計分配數 only when the allocation is positive. A zero or negative
                // allocation writes 0.
                if (outDT.Rows[i]["累計分配數"].ToString().ToMyDouble() > 0)
                {
                    outDT.Rows[i]["執行率"] = outDT.Rows[i]["實支數"].ToString().ToMyDouble() / outDT.Rows[i]["累計分配數"].ToString().ToMyDouble();
                }
                else
                {
                    outDT.Rows[i]["執行率"] = 0;
                }
                // 預計執行率 divides 會簽數 by the 調整後預算數 just stored. The value is read back from its
                // string form, so it has to stay parseable by ToMyDouble.
                if (outDT.Rows[i]["調整後預算數"].ToString().ToMyDouble() > 0)
                {
                    outDT.Rows[i]["預計執行率"] = outDT.Rows[i]["會簽數"].ToString().ToMyDouble() / outDT.Rows[i]["調整後預算數"].ToString().ToMyDouble();
                }
                else
                {
                    outDT.Rows[i]["預計執行率"] = 0;
                }
                // EDateStr must be year/month/day separated by slashes, or the [1] and [2] indexes
                // fail. For "112/03/31" the text is "中華民國 112年01月01日 至 112年03月31日 ". The start is
                // always January 1 of the end year.
                outDT.Rows[i]["DataDate"] = "中華民國 " + EDateStr.Split('/')[0] + "年01月01日" + " 至 " + EDateStr.Split('/')[0] + "年" + EDateStr.Split('/')[1] + "月" + EDateStr.Split('/')[2] + "日 "; 
                
                // MyPayBackMoney stacks 標餘款 over 繳回款.
                outDT.Rows[i]["MyPayBackMoney"] = outDT.Rows[i]["標餘款"].ToString().ToMyDouble().ToString("#,##0;(#,##0);-")
                                                + Environment.NewLine + outDT.Rows[i]["繳回款"].ToString().ToMyDouble().ToString("#,##0;(#,##0);-");
                // 支付金額 is 實支數 + 暫付數, and it is the numerator of both 報支 ratios below.
                outDT.Rows[i]["支付金額"] = outDT.Rows[i]["實支數"].ToString().ToMyDouble() + outDT.Rows[i]["暫付數"].ToString().ToMyDouble();
                // The ratios are plain fractions formatted "#,0.00", not percentages. 750 paid
                // against 1000 allocated gives "0.75". The guarded branch writes a string and the
                // other branch writes 0.
                if (outDT.Rows[i]["累計分配數"].ToString().ToMyDouble() > 0)
                {
                    outDT.Rows[i]["報支分配執行率"] = (outDT.Rows[i]["支付金額"].ToString().ToMyDouble() / outDT.Rows[i]["累計分配數"].ToString().ToMyDouble()).ToString("#,0.00");
                    outDT.Rows[i]["實支分配執行率"] = (outDT.Rows[i]["實支數"].ToString().ToMyDouble() / outDT.Rows[i]["累計分配數"].ToString().ToMyDouble()).ToString("#,0.00");
                }
                else
                {
                    outDT.Rows[i]["報支分配執行率"] = 0;
                    outDT.Rows[i]["實支分配執行率"] = 0;
                }
                // The full-year ratios divide by the base part of 預算金額, not by 調整後預算數.
                if (outDT.Rows[i]["預算金額"].ToString().ToMyDouble() > 0)
                {
                    outDT.Rows[i]["報支全年執行率"] = (outDT.Rows[i]["支付金額"].ToString().ToMyDouble() / outDT.Rows[i]["預算金額"].ToString().ToMyDouble()).ToString("#,0.00");
                    outDT.Rows[i]["實支全年執行率"] = (outDT.Rows[i]["實支數"].ToString().ToMyDouble() / outDT.Rows[i]["預算金額"].ToString().ToMyDouble()).ToString("#,0.00");
                }
                else
                {
                    outDT.Rows[i]["報支全年執行率"] = 0;
                    outDT.Rows[i]["實支全年執行率"] = 0;
                }
                // The guard checks row 0, and the division uses row 0's 累計分配數. Every row's
                // shortfall (its own 累計分配數 − 實支數) is therefore measured against the first row. If
                // row 0 has 2000 and a row has 800 allocated and 300 paid, the row gets "0.25".
                if (outDT.Rows[0]["累計分配數"].ToString().ToMyDouble() > 0)
                {
                    outDT.Rows[i]["組室落後比率"] = ((outDT.Rows[i]["累計分配數"].ToString().ToMyDouble() - outDT.Rows[i]["實支數"].ToString().ToMyDouble()) / outDT.Rows[0]["累計分配數"].ToString().ToMyDouble()).ToString("#,0.00");
                }
                else
                {
                    outDT.Rows[i]["組室落後比率"] = 0;
                }
            }
            #endregion

            // The connection opened at the start is not closed before returning.
            return outDT;
        }

        /// <summary>
        /// 組室實支數
        /// </summary>
        public static DataTable ShowReport52(string GroupOrder, string EDateStr, string SDateStr, int acmYear, string acmTeaCode, int acvOutlayYear, string acvBgtSourceCode, string acvAccKind, string acmBgtUnitNo, string acmWorkUnitNo, string acvBizCode, string plnPlanCode, string oulOutlayCode, string acmWorkUserNo
                                     , string acmMemo, string acmPayName, string acmWordNum, string acmProdCaseNum, bool ChkV2Flag, bool ChkV2ResFlag, bool ChkPrePayFlag, bool ChkNoFinalFlag, string SelectField, string plnLevel, string oulLevel, int OtherFieldKind,
                                     ref string SQL, System.Data.IDataParameterCollection Params, int EMonth, int SMonth, string Filter, bool UserRes1Flag, bool Kind1Res2_3_11Flag, bool Kind2Res3_11Flag, bool Kind3Res11Flag, bool Kind11Res12Flag, int ShowLevelFlag, string GroupFilter, int SubPlanLevel, int TopCnt,
                                     bool parDownLoadFlag, string parAccNoFlag, string parBgtKind, bool parReloadFlag, string parPassMod, bool parActRPFlag, bool parActTPFlag, bool parBgtFlag, bool parBgtMonthFlag, bool parAccRPFlag, bool parAccTPFlag, bool parDelOulMoneyZeroFlag)
        {
            #region 報表設定基本資訊
            // Applies the same defaults as ShowReport51. The method then returns oDT, a table with
            // one row per outlay code and one decimal column per plan;department;kind group,
            // instead of the pay table itself.
            if (SubPlanLevel == 0)
            {
                SubPlanLevel = 3;
            }

            if (parAccNoFlag == "")
            {
                parAccNoFlag = "0";
            }

            if (parBgtKind == "")
            {
                parBgtKind = "-1";
            }

            // TopCnt is always reset to 0, so the value the caller passes never reaches
            // GetPayGroupDT.
            TopCnt = 0;
            #endregion
            #region 建立報表結構

            DataTable outDT;

            SqlConnection RptCn = DBSQLTool.NewCn(null);

            string payDetailTmpDT = "";

            // This builds the same ##TC02 pay detail table as ShowReport51. The returned name is
            // spliced directly into the FROM clauses below.
            payDetailTmpDT = DB.LSBAct.DAT.ReportFun.CreatePayDetailTmpDT(EDateStr, null, 2, acmYear, true, true, true, true, true, "##TC02", ref RptCn, parReloadFlag, parPassMod);

            // outParams holds one parameter for each filter added below. The filter fragment is
            // repeated in several UNION branches, but every name is added only once and referenced
            // many times.
            MyDBTools.DBBaseTool.ParameterCollection outParams = new MyDBTools.DBBaseTool.ParameterCollection();

            string AccDTName = "";
            DataTable AccDT = null;

            // AccDT is loaded only when one of the ledger kinds is requested. It otherwise stays
            // null, so every later use of AccDT must sit behind the same flag test.
            if (parAccRPFlag || parAccTPFlag)
            {
                // GetTMAccTempTableName materialises the ledger query for acmYear and EDateStr
                // into a temporary table on RptCn. The whole table is read once here and filtered
                // in memory for each cell further down.
                AccDTName = GetTMAccTempTableName(acmYear, EDateStr, RptCn, null);
                string tmpSql = "Select * From " + AccDTName;
                AccDT = DBSQLTool.GetDBTable(tmpSql);
            }

            string tSqlWhere;

            // tSqlWhere starts as null. In C#, += on a null string gives just the appended text,
            // so the first condition needs no special case.
            tSqlWhere = null;

            // Each non-empty filter appends " And column=@param" together with its parameter. Only
            // non-empty strings count, so null and "" both mean no filter.
            if (string.IsNullOrEmpty(acmTeaCode) == false)
            {
                tSqlWhere += " And acmTeaCode=@parAcmTeaCode ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcmTeaCode", acmTeaCode, System.Data.SqlDbType.VarChar));
            }
            // acvOutlayYear is filtered only when it is positive, so 0 means all years.
            if (acvOutlayYear > 0)
            {
                tSqlWhere += " And acvOutlayYear=@parAcvOutlayYear ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcvOutlayYear", acvOutlayYear, System.Data.SqlDbType.SmallInt));
            }
            if (string.IsNullOrEmpty(acvBgtSourceCode) == false)
            {
                tSqlWhere += " And acvBgtSourceCode=@parAcvBgtSourceCode ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcvBgtSourceCode", acvBgtSourceCode, System.Data.SqlDbType.VarChar));
            }
            if (string.IsNullOrEmpty(acvAccKind) == false)
            {
                tSqlWhere += " And acvAccKind=@parAcvAccKind ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcvAccKind", acvAccKind, System.Data.SqlDbType.VarChar));
            }
            if (string.IsNullOrEmpty(acmBgtUnitNo) == false)
            {
                // acmBgtUnitNo is compared against the acvBgtDepCode column.
                tSqlWhere += " And acvBgtDepCode=@parAcmBgtUnitNo ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcmBgtUnitNo", acmBgtUnitNo, System.Data.SqlDbType.VarChar));
            }
            if (string.IsNullOrEmpty(acmWorkUnitNo) == false)
            {
                tSqlWhere += " And acmWorkUnitNo=@parAcmWorkUnitNo ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcmWorkUnitNo", acmWorkUnitNo, System.Data.SqlDbType.VarChar));
            }
            if (string.IsNullOrEmpty(acvBizCode) == false)
            {
                tSqlWhere += " And acvBizCode=@parAcvBizCode ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcvBizCode", acvBizCode, System.Data.SqlDbType.VarChar));
            }
            if (string.IsNullOrEmpty(plnPlanCode) == false)
            {
                // Plan and outlay codes match by prefix, because code + "%" is bound as the LIKE
                // pattern.
                tSqlWhere += " And plnPlanCode Like @parPlnPlanCode ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parPlnPlanCode", plnPlanCode + "%", System.Data.SqlDbType.VarChar));
            }
            if (string.IsNullOrEmpty(oulOutlayCode) == false)
            {
                tSqlWhere += " And oulOutlayCode Like @parOulOutlayCode";
                outParams.Add(DBSQLTool.GetSqlParameter("@parOulOutlayCode", oulOutlayCode + "%", System.Data.SqlDbType.VarChar));
            }
            if (string.IsNullOrEmpty(acmWorkUserNo) == false)
            {
                tSqlWhere += " And acmWorkUserNo=@parAcmWorkUserNo ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcmWorkUserNo", acmWorkUserNo, System.Data.SqlDbType.NVarChar));
            }
            if (string.IsNullOrEmpty(acmMemo) == false)
            {
                // Memo and payee match anywhere in the text, because the value is wrapped in % on
                // both sides.
                tSqlWhere += " And acmMemo Like @parAcmMemo ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcmMemo", "%" + acmMemo + "%", System.Data.SqlDbType.NVarChar));
            }
            if (string.IsNullOrEmpty(acmPayName) == false)
            {
                tSqlWhere += " And acmPayName Like @parAcmPayName ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcmPayName", "%" + acmPayName + "%", System.Data.SqlDbType.NVarChar));
            }
            if (string.IsNullOrEmpty(acmWordNum) == false)
            {
                tSqlWhere += " And acmWordNum = @parAcmWordNum ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcmWordNum", acmWordNum, System.Data.SqlDbType.VarChar));
            }
            if (string.IsNullOrEmpty(acmProdCaseNum) == false)
            {
                tSqlWhere += " And acmProdCaseNum = @parAcmProdCaseNum ";
                outParams.Add(DBSQLTool.GetSqlParameter("@parAcmProdCaseNum", acmProdCaseNum, System.Data.SqlDbType.VarChar));
            }

            string whereStr2 = "";
            // A Filter without the IsNull(M.acmBgtKind ,'0') test is appended after " And ". A
            // Filter with it has the exact ='0' or ='1' comparison cut out first, and ='1' wins
            // when both appear. The remainder is appended with no " And " in front, so it must
            // begin with its own connector.
            if (string.IsNullOrEmpty(Filter) == false)
            {
                if (!Filter.Contains("IsNull(M.acmBgtKind ,'0')"))
                    tSqlWhere += " And " + Filter;
                else
                {
                    whereStr2 = "";
                    if (Filter.Contains("IsNull(M.acmBgtKind ,'0') ='0'"))
                        whereStr2 = "IsNull(M.acmBgtKind ,'0') ='0'";
                    if (Filter.Contains("IsNull(M.acmBgtKind ,'0') ='1'"))
                        whereStr2 = "IsNull(M.acmBgtKind ,'0') ='1'";

                    tSqlWhere += Filter.Replace(whereStr2, "");
                }

            }

            string tSqlOrder = null;

            // The UNION ALL gathers every plan/department pair found in the pay table or in
            // bgtBudget for acmYear. It then adds each plan with an empty department as a plan
            // subtotal, and finally one all-empty row as the grand total. The bgtBudget columns
            // are renamed to the acv* names that the outer filter uses.
            tSqlOrder = @" Select *
                            From (
                                    Select Distinct 
                                        acvPlanCode, acvBgtDepCode 
                                        From 
                                        (
                                                Select Distinct   acvPlanCode,  IsNull(acvBgtDepCode,'') AS acvBgtDepCode, IsNull(acvOutlayYear,'') AS acvOutlayYear
                                                From " + payDetailTmpDT + @" EV  
                                                Where 1=1 " + tSqlWhere + @"

                                                Union All 

                                                Select Distinct acvPlanCode,  IsNull(acvBgtDepCode,'') AS acvBgtDepCode, IsNull(acvOutlayYear,'') AS acvOutlayYear
                                                From 
                                                    (
                                                        Select Distinct IsNull(bgtPlanCode,'') As acvPlanCode,  IsNull(bgtDepCode,'') AS acvBgtDepCode, IsNull(bgtOutlayYear,'') AS acvOutlayYear
                                                            From bgtBudget Where bgtYear=" + acmYear + @"
                                                       ) EV  
                                                Where 1=1 " + tSqlWhere + @"

                                                Union All 

                                                select Distinct acvPlanCode, '' As acvBgtDepCode, '' As acvOutlayYear
                                                From " + payDetailTmpDT + @" EV 
                                                Where 1=1 " + tSqlWhere + @"

                                                Union All 

                                                select Distinct acvPlanCode, '' As acvBgtDepCode, '' As acvOutlayYear
                                                From 
                                                    (
                                                        Select Distinct IsNull(bgtPlanCode,'') As acvPlanCode,  IsNull(bgtDepCode,'') AS acvBgtDepCode, IsNull(bgtOutlayYear,'') AS acvOutlayYear 
                                                            From bgtBudget Where bgtYear=" + acmYear + @"
                                                       ) EV   
                                                Where 1=1 " + tSqlWhere;

            // When ledger kinds are requested, plan/department pairs that appear only in the
            // ledger temp table also get columns.
            if (parAccRPFlag || parAccTPFlag)
            {
                tSqlOrder += @"
                                                Union All 

                                                    Select Distinct acvPlanCode, IsNull(acvBgtDepCode,'') AS acvBgtDepCode, IsNull(acvOutlayYear,'') AS acvOutlayYear
                                                        From " + AccDTName + @" EV
                                                    Where 1=1 " + tSqlWhere;
            }

            // The closing ORDER BY sorts empty codes as 'zzzz', which puts a plan's
            // empty-department subtotal after its departments and the all-empty total last. Plan A
            // with D1 and D2 gives A;D1, A;D2, A;, …, and then ;.
            tSqlOrder += @"
                                                Union All 

                                                Select '' As acvPlanCode, '' As acvBgtDepCode, '' As acvOutlayYear
                                        ) Ds
                                )DS 
                            Order By  
                            (Case When IsNull(acvPlanCode,'')='' Then 'zzzz' Else IsNull(acvPlanCode,'') End),
                            (Case When IsNull(acvBgtDepCode,'')='' Then 'zzzz' Else IsNull(acvBgtDepCode,'') End)
                        ";

            // pDT has one row per column group of the cross-tab, already in display order.
            DataTable pDT = DBSQLTool.GetDBTable(tSqlOrder, outParams, ref RptCn);

            // oDT gets one row per outlay code of code version acmYear, labelled as code plus
            // name. It also gets an extra empty-code 小計 row, which sorts first because the empty
            // string orders before any code.
            tSqlOrder = @" Select Distinct oulOutlayCode, oulOutlayName, oulLevel 
                                From (
                                        Select oulOutlayCode, oulOutlayCode + ' ' + oulOutlayName As oulOutlayName, oulLevel
                                            From  codOutlayCode Where codCodeVer=" + acmYear + @" 
                                            Union All 
                                        Select '' As oulOutlayCode, '小計' As oulOutlayName, 0 As oulLevel
                                     ) DS
                                Order By oulOutlayCode ";

            DataTable oDT = DBSQLTool.GetDBTable(tSqlOrder, ref RptCn);

            // oMaxlen is the length of the longest outlay code. It caps the level search in the
            // cell loop below.
            tSqlOrder = @" Select max(len(oulOutlayCode))
                                From (
                                        Select oulOutlayCode, oulOutlayCode + ' ' + oulOutlayName As oulOutlayName, oulLevel
                                            From  codOutlayCode Where codCodeVer=" + acmYear + @" 
                                            Union All 
                                        Select '' As oulOutlayCode, '小計' As oulOutlayName, 0 As oulLevel
                                     ) DS";

            int oMaxlen = DBSQLTool.GetDBTable(tSqlOrder, ref RptCn).Rows[0][0].ToMyInteger();

            // outDT is the detailed pay data that every pay-based cell is summed from. The
            // argument where ShowReport51 passes parBgtFilter is null here.
            outDT = DB.LSBAct.DAT.ReportFun.GetPayGroupDT(GroupOrder, EDateStr, null, acmYear, null, acvOutlayYear, acvBgtSourceCode, acvAccKind, acmBgtUnitNo, acmWorkUnitNo, acvBizCode, plnPlanCode, oulOutlayCode, acmWorkUserNo
                          , acmMemo, acmPayName, acmWordNum, acmProdCaseNum, ChkV2Flag, ChkV2ResFlag, ChkPrePayFlag, ChkNoFinalFlag, SelectField, plnLevel, oulLevel, 2, ref SQL, ref Params, EMonth, SMonth, Filter, UserRes1Flag, Kind1Res2_3_11Flag, Kind2Res3_11Flag, Kind3Res11Flag, Kind11Res12Flag, ShowLevelFlag, GroupFilter, SubPlanLevel, TopCnt, false, parAccNoFlag, parBgtKind, payDetailTmpDT, ref RptCn, null, false, parPassMod, null, "1");

            // typeKind gives each enabled kind a 1-based position in the fixed order B, BM, ActRP,
            // ActTP, AccRP, AccTP. With B, ActRP and AccTP enabled, the positions are B=1, ActRP=2
            // and AccTP=3.
            Dictionary<string, int> typeKind = new Dictionary<string, int>();
            int OrderSeq = 0;

            if (parBgtFlag)
            {
                OrderSeq += 1;
                typeKind.Add("B", OrderSeq);
            }
            if (parBgtMonthFlag)
            {
                OrderSeq += 1;
                typeKind.Add("BM", OrderSeq);
            }
            if (parActRPFlag)
            {
                OrderSeq += 1;
                typeKind.Add("ActRP", OrderSeq);
            }
            if (parActTPFlag)
            {
                OrderSeq += 1;
                typeKind.Add("ActTP", OrderSeq);
            }
            if (parAccRPFlag)
            {
                OrderSeq += 1;
                typeKind.Add("AccRP", OrderSeq);
            }
            if (parAccTPFlag)
            {
                OrderSeq += 1;
                typeKind.Add("AccTP", OrderSeq);
            }

            Dictionary<int, string> sTypeKind = new Dictionary<int, string>();

            string SubTitle = null;

            // subKind counts the enabled kinds, which always equals the final OrderSeq above. It
            // is the number of columns in each group.
            int subKind = 0;

            if (parBgtFlag)
            {
                subKind += 1;
            }
            if (parBgtMonthFlag)
            {
                subKind += 1;
            }
            if (parActRPFlag)
            {
                subKind += 1;
            }
            if (parActTPFlag)
            {
                subKind += 1;
            }
            if (parAccRPFlag)
            {
                subKind += 1;
            }
            if (parAccTPFlag)
            {
                subKind += 1;
            }

            // For every pDT row this adds one decimal column per enabled kind, named
            // plan;dept;kind. The columns are added in the order B, BM, AccRP, AccTP, ActRP,
            // ActTP, but the cell loop finds them by name through sTypeKind, so this order does
            // not affect the values.
            for (int i = 0; i <= pDT.Rows.Count - 1; i++)
            {
                SubTitle = pDT.Rows[i]["acvPlanCode"] + ";" + pDT.Rows[i]["acvBgtDepCode"];
                if (parBgtFlag)
                {
                    oDT.Columns.Add(SubTitle + ";B", DataColumnTool.DataColumnDataType.TypeDecimal);
                }
                if (parBgtMonthFlag)
                {
                    oDT.Columns.Add(SubTitle + ";BM", DataColumnTool.DataColumnDataType.TypeDecimal);
                }
                if (parAccRPFlag)
                {
                    oDT.Columns.Add(SubTitle + ";AccRP", DataColumnTool.DataColumnDataType.TypeDecimal);
                }
                if (parAccTPFlag)
                {
                    oDT.Columns.Add(SubTitle + ";AccTP", DataColumnTool.DataColumnDataType.TypeDecimal);
                }
                if (parActRPFlag)
                {
                    oDT.Columns.Add(SubTitle + ";ActRP", DataColumnTool.DataColumnDataType.TypeDecimal);
                }
                if (parActTPFlag)
                {
                    oDT.Columns.Add(SubTitle + ";ActTP", DataColumnTool.DataColumnDataType.TypeDecimal);
                }

                // sTypeKind keys run without gaps from 1 to pDT.Rows.Count × subKind. With three
                // kinds, group i=1 and B at position 1, the key is 1×3+1=4. The cell loop relies
                // on this numbering.
                if (parBgtFlag)
                    sTypeKind.Add((i * subKind) + typeKind["B"], SubTitle + ";B");
                if (parBgtMonthFlag)
                    sTypeKind.Add((i * subKind) + typeKind["BM"], SubTitle + ";BM");
                if (parActRPFlag)
                    sTypeKind.Add((i * subKind) + typeKind["ActRP"], SubTitle + ";ActRP");
                if (parActTPFlag)
                    sTypeKind.Add((i * subKind) + typeKind["ActTP"], SubTitle + ";ActTP");
                if (parAccRPFlag)
                    sTypeKind.Add((i * subKind) + typeKind["AccRP"], SubTitle + ";AccRP");
                if (parAccTPFlag)
                    sTypeKind.Add((i * subKind) + typeKind["AccTP"], SubTitle + ";AccTP");

            }

            // Every cell of every outlay row is filled here. The column title is split back into
            // plan code, department code and kind.
            foreach (DataRow dr in oDT.Rows)
            {
                for (int c = 1; c <= sTypeKind.Count; c++)
                {
                    string[] ColumnTitle = sTypeKind[c].Split(';');

                    string tCode = ColumnTitle[0];
                    string dCode = ColumnTitle[1];
                    string kindStr = ColumnTitle[2];

                    // The ledger filter matches plans and outlays by prefix. An empty plan or
                    // outlay code matches every row, so total columns and the 小計 row sum
                    // everything. The department is added only when one is given.
                    string AccWhere = "IsNull(acvPlanCode,'') Like '" + tCode + "%' And IsNull(acvOutlayCode, '') Like '" + dr["oulOutlayCode"].ToString() + "%'";
                    if (dCode != "")
                    {
                        AccWhere += " And IsNull(acvBgtDepCode,'')='" + dCode + "'";
                    }

                    // This finds the shortest outlay-code length, starting from this row's own
                    // code length, at which the pay table has rows for this plan, outlay prefix
                    // and department. The first length with any match wins, so a parent code takes
                    // its figures from its nearest populated level and does not add several levels
                    // together. If no length matches, the filter stays at length oMaxlen.
                    for (int i = dr["oulOutlayCode"].ToString().Length; i <= oMaxlen; i++)
                    {
                        // RowFilter uses DataColumn expression syntax, which supports IsNull, LEN
                        // and LIKE with a trailing %. The plan is compared for equality here,
                        // while the ledger filter above uses a prefix match.
                        string PayWhere = "IsNull(plnPlanCode,'') = '" + tCode + "' And IsNull(oulOutlayCode, '') Like '" + dr["oulOutlayCode"].ToString() + "%' And LEN(IsNull(oulOutlayCode, '0')) = '" + i + "'";

                        // The department is always compared for equality. An empty dCode therefore
                        // selects pay rows whose acmBgtUnitNo is empty or null.
                        PayWhere += " And IsNull(acmBgtUnitNo,'')='" + dCode + "'";

                        outDT.DefaultView.RowFilter = PayWhere;

                        if (outDT.DefaultView.Count > 0)
                        {
                            break;
                        }
                    }

                    double BgtMon = 0;
                    double BgtMonMon = 0;
                    double RepMon = 0;
                    double PayMon = 0;
                    double AccRepMon = 0;
                    double AccPayMon = 0;

                    string BudgetStr = "";
                    double BgtNum = 0;

                    // The matched pay rows are summed. The budget comes from the first semicolon
                    // part of 預算金額, and a part that cannot be parsed adds 0.
                    for (int i = 0; i <= outDT.DefaultView.Count - 1; i++)
                    {
                        BudgetStr = outDT.DefaultView[i]["預算金額"].ToString().Split(';')[0];
                        double.TryParse(BudgetStr, out BgtNum);

                        BgtMonMon += outDT.DefaultView[i]["累計分配數"].ToString().ToMyDouble();
                        BgtMon += BgtNum;
                        RepMon += outDT.DefaultView[i]["實支數"].ToString().ToMyDouble();
                        PayMon += outDT.DefaultView[i]["暫付數"].ToString().ToMyDouble();

                    }

                    // The pay-based kinds are written here, and the ledger kinds are left to the
                    // block below.
                    if (kindStr == "B")
                    {
                        dr[sTypeKind[c]] = BgtMon;
                    }
                    else if (kindStr == "BM")
                    {
                        dr[sTypeKind[c]] = BgtMonMon;
                    }
                    else if (kindStr == "ActTP")
                    {
                        dr[sTypeKind[c]] = PayMon;
                    }
                    else if (kindStr == "ActRP")
                    {
                        dr[sTypeKind[c]] = RepMon;
                    }

                    // The ledger sums start at zero for each cell because they are declared inside
                    // the loop over c. AccWhere is set as the filter on every pass, so no earlier
                    // filter carries over.
                    if (parAccRPFlag || parAccTPFlag)
                    {
                        AccDT.DefaultView.RowFilter = AccWhere;
                        for (int i = 0; i <= AccDT.DefaultView.Count - 1; i++)
                        {
                            AccRepMon += AccDT.DefaultView[i]["實支數"].ToString().ToMyDouble();
                            AccPayMon += AccDT.DefaultView[i]["暫付數"].ToString().ToMyDouble();
                        }

                        if (kindStr == "AccTP")
                        {
                            dr[sTypeKind[c]] = AccPayMon;
                        }
                        else if (kindStr == "AccRP")
                        {
                            dr[sTypeKind[c]] = AccRepMon;
                        }
                    }
                }
            }
            
            // After AcceptChanges all rows are Unchanged, so Delete below only marks them. The
            // rows are removed together at the second AcceptChanges.
            oDT.AcceptChanges();

            if (parDelOulMoneyZeroFlag)
            {
                // The loop runs backwards so that rows already marked deleted, whose values can no
                // longer be read, are never revisited.
                for (int i = oDT.Rows.Count- 1; i >= 0; i--)
                {
                    double tnum = 0;
                    // Only the last subKind columns are summed. Because of the 'zzzz' ordering
                    // these belong to the final group, the all-empty grand total. With 3 base
                    // columns and 4 groups of 2 kinds there are 11 columns, so c runs 9..10, and a
                    // row is dropped when its grand total is 0.
                    for (int c = oDT.Columns.Count - 1 - subKind + 1; c <= oDT.Columns.Count- 1; c++)
                    {
                        tnum += oDT.Rows[i][c].ToString().ToMyDouble();
                    }

                    if (tnum == 0)
                    {
                        oDT.Rows[i].Delete();
                    }
                }
                oDT.AcceptChanges();
            }

            #endregion

            // The connection opened at the start is not closed before returning.
            return oDT;
        }

       
        /// <summary>
        /// 依範本輸出實支數 Excel 報表
        /// </summary>
        public static void ShowExcel(DataTable parDT, string parRptName, string parGroupField, Boolean parDownLoadFlag, string parSortField, Boolean parDrawFlag
                                    , string parPageFormat, int parBPageNo, int parLastRowQty, string parDTtoExcelFlag, string parExcelPath, string parExcelPathAppSettingName, int parAcmYear, int parAcmMonth, bool parColMerge)
        {
            // Writes parDT into an Excel template and outputs XLS when downloading, HTML
            // otherwise. Columns 0–2 of parDT are treated as fixed fields, with column 1's cell
            // holding the oulOutlayName token, and every later column name must have the form
            // plan;dept;kind, as ShowReport52 produces.
            string vForUploadPath = null;

            string vExcelPath = null;

            string vOutputPath = null;

            string vExportTargetFilePath = null;

            // OutputRptPath is a virtual path turned into a physical path with MapPath. When it is
            // missing or empty, a TempReport folder under the current request's directory is used.
            // HttpContext.Current must exist, so this runs only inside a web request.
            vOutputPath = ConfigurationManager.AppSettings["OutputRptPath"];

            if ((vOutputPath ?? "") == "")
            {
                vOutputPath = HttpContext.Current.Server.MapPath("./") + @"TempReport\";
            }
            else
                vOutputPath = HttpContext.Current.Server.MapPath(vOutputPath);

            if (System.IO.Directory.Exists(vOutputPath) == false)
                System.IO.Directory.CreateDirectory(vOutputPath);

            // The folder path is made to end with a backslash so that file names can be appended
            // directly.
            if (vOutputPath.Trim().Substring(vOutputPath.Trim().Length - 1, 1) != @"\")
                vOutputPath = vOutputPath.Trim() + @"\";

            // The template folder is chosen in this order: parExcelPath, then the app setting
            // named by parExcelPathAppSettingName, then ExcelRptPath. Every choice then goes
            // through MapPath, so parExcelPath must be a virtual or relative path as well.
            if (!(parExcelPath == null))
                vExcelPath = parExcelPath;
            else if (!(parExcelPathAppSettingName == null))
                vExcelPath = ConfigurationManager.AppSettings[parExcelPathAppSettingName];
            else
                vExcelPath = ConfigurationManager.AppSettings["ExcelRptPath"];

            if (string.IsNullOrEmpty(vExcelPath ?? "") == false)
            {
                vExcelPath = HttpContext.Current.Server.MapPath(vExcelPath);

                if (vExcelPath.Trim().Substring(vExcelPath.Trim().Length - 1, 1) != @"\")
                    vExcelPath = vExcelPath.Trim() + @"\";
            }


            // HtmlRptPath is an optional second template folder, and it is preferred in
            // non-download mode.
            vForUploadPath = ConfigurationManager.AppSettings["HtmlRptPath"];

            if (string.IsNullOrEmpty(vForUploadPath ?? "") == false)
            {
                vForUploadPath = HttpContext.Current.Server.MapPath(vForUploadPath);

                if (vForUploadPath.Trim().Substring(vForUploadPath.Trim().Length - 1, 1) != @"\")
                    vForUploadPath = vForUploadPath.Trim() + @"\";
            }

            // A download needs the template in the Excel folder. Otherwise the HtmlRptPath copy is
            // used if it exists, falling back to the Excel folder. If neither has parRptName, the
            // same exception is thrown.
            if (parDownLoadFlag == true)
            {
                if (string.IsNullOrEmpty(vExcelPath) || File.Exists(vExcelPath + parRptName) == false)
                    throw (new Exception("找不到Excel範本檔案"));
                vExportTargetFilePath = vExcelPath + parRptName;
            }
            else
            {
                if (string.IsNullOrEmpty(vForUploadPath) || File.Exists(vForUploadPath + parRptName) == false)
                {
                    if (string.IsNullOrEmpty(vExcelPath) || File.Exists(vExcelPath + parRptName) == false)
                    {
                        throw (new Exception("找不到Excel範本檔案"));
                    }
                    else
                        vExportTargetFilePath = vExcelPath + parRptName;
                }
                else
                    vExportTargetFilePath = vForUploadPath + parRptName;
            }

            //宣告報表物件(等號右邊的物件是 DLL 的物件)
            ExcelHelper.ExcelRpt vExcelRpt = new ExcelHelper.ExcelRpt();

            //開啟報表樣版
            vExcelRpt.OpenExcel(vExportTargetFilePath);

            //如果有分組欄位,則報表會依這個欄位為開始
            vExcelRpt.OutputFilePath = vOutputPath;

            if ((parGroupField ?? "") != "")
            {
                vExcelRpt.DataGroupField = parGroupField;
            }

            Excel.Worksheet oSheet = (Excel.Worksheet)vExcelRpt.GetWorkSheet;

            Excel.Range oRange;

            #region Excel報表標頭及Loop DataTable 變數設定

            // Rows 1 and 2 carry the fixed title and the year/month subtitle. Years 112 and month
            // 3 give "112年截至3月實支數".
            oRange = (Excel.Range)oSheet.Cells[1, 1];
            oRange.Value = @"示範專款帳戶";
            oRange.Font.Size = 22;
            oRange.Font.Bold = true;
            oRange.Font.Name = "標楷體";
            oRange.HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
            oRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;


            oRange = (Excel.Range)oSheet.Cells[2, 1];
            oRange.Value = parAcmYear + @"年截至" + parAcmMonth + @"月實支數";
            oRange.Font.Size = 14;
            oRange.Font.Bold = true;
            oRange.Font.Name = "標楷體";
            oRange.HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
            oRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;


            // Rows 3 to 6 hold the four header levels: plan level 2, plan level 3, exact plan and
            // department. Column A holds their captions.
            oRange = (Excel.Range)oSheet.Cells[3, 1];
            oRange.Value = @"主要業務計畫名稱";
            oRange.Font.Size = 12;
            oRange.Font.Bold = true;
            oRange.Font.Name = "標楷體";
            oRange.HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
            oRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;

            // A LineStyle of 1 is Excel's xlContinuous border line.
            oRange.Borders.LineStyle = 1;
            oRange.Borders.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
            oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;

            oRange = (Excel.Range)oSheet.Cells[4, 1];
            oRange.Value = @"工作計畫名稱";
            oRange.Font.Size = 12;
            oRange.Font.Bold = true;
            oRange.Font.Name = "標楷體";
            oRange.HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
            oRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;

            oRange.Borders.LineStyle = 1;
            oRange.Borders.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
            oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;

            // Inserting a row at 5 and again at 6 shifts the template's own rows from 5 downwards
            // by two, making room for the 子計畫名稱 and 組室別 captions. Rows 7 and 8 below refer to
            // positions after this shift.
            oSheet.get_Range("5:5", System.Type.Missing).Insert(Excel.XlDirection.xlDown, System.Type.Missing);
            oRange = (Excel.Range)oSheet.Cells[5, 1];
            oRange.Value = @"子計畫名稱";
            oRange.Font.Size = 12;
            oRange.Font.Bold = true;
            oRange.Font.Name = "標楷體";
            oRange.HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
            oRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;

            oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;

            oSheet.get_Range("6:6", System.Type.Missing).Insert(Excel.XlDirection.xlDown, System.Type.Missing);
            oRange = (Excel.Range)oSheet.Cells[6, 1];
            oRange.Value = @"組室別";
            oRange.Font.Size = 12;
            oRange.Font.Bold = true;
            oRange.Font.Name = "標楷體";
            oRange.HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
            oRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;

            oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;

            #region 加入動態資料結構

            // Row 8 is the data template line. Its cells hold {@#name} tokens built from parDT
            // column names for the fill that follows, and the first cell keeps the DataQty=0
            // suffix as written.
            oRange = (Excel.Range)oSheet.Cells[8, 1];
            oRange.Value = "{@#oulOutlayName:DataQty=0}";

            oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;

            // parDT column i goes to Excel column i−1, so column 3 lands in column 2. Row 7
            // receives the raw plan;dept;kind name, which the labelling loop later parses.
            for (int i = 3; i < parDT.Columns.Count; i++)
            {
                oRange = (Excel.Range)oSheet.Cells[7, i - 1];
                oRange.Value = parDT.Columns[i].ColumnName;

                oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;

                oRange = (Excel.Range)oSheet.Cells[8, i - 1];
                oRange.Value = "{@#" + parDT.Columns[i].ColumnName + "}";

                oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;

                // After the last data column, one extra cell to the right gets the token for parDT
                // column 2. That whole column is deleted again right after the data fill.
                if (i == parDT.Columns.Count - 1)
                {
                    oRange = (Excel.Range)oSheet.Cells[8, i];
                    oRange.Value = "{@#" + parDT.Columns[2].ColumnName + "}";

                    oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;
                }
            }

            #endregion

            // Sheet 2 holds layout values for the report object. B2 receives parDT.Columns.Count −
            // 1, B8 the IntToLetter result for that number, and B7 and B9 fixed values.
            vExcelRpt.ChangeCurrentWorkSheet(2);
            oSheet = (Excel.Worksheet)vExcelRpt.GetWorkSheet;

            #region 結構欄位內部位置

            oRange = (Excel.Range)oSheet.Cells[2, 2];
            oRange.Value = parDT.Columns.Count - 1;

            oRange = (Excel.Range)oSheet.Cells[7, 2];
            oRange.Value = "True";
            oRange = (Excel.Range)oSheet.Cells[8, 2];
            oRange.Value = vExcelRpt.IntToLetter(parDT.Columns.Count - 1);
            oRange = (Excel.Range)oSheet.Cells[9, 2];
            oRange.Value = "A";

            #endregion
            #endregion
            #region Excel報表欄位設定

            // Later cell writes go to sheet 1 again, which receives the data.
            vExcelRpt.ChangeCurrentWorkSheet(1);
            oSheet = (Excel.Worksheet)vExcelRpt.GetWorkSheet;

            #region 移除20140724合計本年度實績數
            // After the data is filled in, the column at position Count−1, where the extra
            // column-2 token was placed, is deleted.
            vExcelRpt.DataTableToExcel(parDT, 1, null);
            oRange = oSheet.get_Range(vExcelRpt.IntToLetter(parDT.Columns.Count - 1) + ":" + vExcelRpt.IntToLetter(parDT.Columns.Count - 1), System.Type.Missing);
            oRange.Delete(System.Type.Missing);

            // Excel columns 2 to Count−2 hold parDT columns 3 to Count−1. Each one's row-7 title
            // is parsed and rows 3–7 are replaced with readable names.
            for (int i = 2; i <= parDT.Columns.Count - 2; i++)
            {
                oRange = (Excel.Range)oSheet.Cells[7, i];
                string tKind = oRange.Value2.ToString();
                string OutTitle1 = "";
                string OutTitle2 = "";
                string tKindStr = "";

                // Department names, and plan codes of version parAcmYear, serve as in-memory
                // lookup tables for the headers. Both are queried again on every pass of the loop.
                DataTable dptDT = DBSQLTool.GetDBTable("Select * From codDepartName ");
                DataTable PlanDT = DBSQLTool.GetDBTable(@"Select * From codPlanCode Where codCodeVer =" + parAcmYear);

                if (!string.IsNullOrEmpty(tKind))
                {
                    // The title parts are plan code, department code and kind, in that order, as
                    // they were named in ShowReport52.
                    OutTitle1 = tKind.Split(';')[0];
                    OutTitle2 = tKind.Split(';')[1];
                    tKindStr = tKind.Split(';')[2];
                }

                oRange = (Excel.Range)oSheet.Cells[3, i];
                // Row 3 shows the level-2 plan whose code is a prefix of this column's plan code.
                // An empty plan code matches nothing, so total columns show 合計.
                PlanDT.DefaultView.RowFilter = "'" + OutTitle1 + @"' Like plnPlanCode + '%' And plnLevel=2";
                if (PlanDT.DefaultView.Count > 0)
                {
                    oRange.Value = PlanDT.DefaultView[0]["plnPlanName"].ToString();
                }
                else
                {
                    oRange.Value = "合計";
                }
                oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;
                oRange.HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
                oRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                oRange.Font.Size = 10;
                oRange.Font.Name = "標楷體";

                oRange = (Excel.Range)oSheet.Cells[4, i];
                // Row 4 applies the same prefix rule at plan level 3.
                PlanDT.DefaultView.RowFilter = "'" + OutTitle1 + @"' Like plnPlanCode + '%' And plnLevel=3";
                if (PlanDT.DefaultView.Count > 0)
                {
                    oRange.Value = PlanDT.DefaultView[0]["plnPlanName"].ToString();
                }
                else
                {
                    oRange.Value = "合計";
                }
                oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;
                oRange.HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
                oRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                oRange.Font.Size = 10;
                oRange.Font.Name = "標楷體";

                // Row 5 shows the exact plan name. An empty plan shows 合計, and a code that is not
                // found leaves the cell as written.
                oRange = (Excel.Range)oSheet.Cells[5, i];
                if (!string.IsNullOrEmpty(OutTitle1))
                {
                    PlanDT.DefaultView.RowFilter = "plnPlanCode='" + OutTitle1 + "'";
                    if (PlanDT.DefaultView.Count > 0)
                    {
                        oRange.Value = PlanDT.DefaultView[0]["plnPlanName"].ToString();
                    }
                }
                else
                {
                    oRange.Value = "合計";
                }

                oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;
                oRange.HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
                oRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                oRange.Font.Size = 10;
                oRange.Font.Name = "標楷體";

                // Row 6 shows the department name. Without a department it shows 小計 for a plan
                // subtotal, or 合計 when the plan is empty too.
                oRange = (Excel.Range)oSheet.Cells[6, i];
                if (!string.IsNullOrEmpty(OutTitle2))
                {
                    dptDT.DefaultView.RowFilter = "dptCode='" + OutTitle2 + "'";
                    if (dptDT.DefaultView.Count > 0)
                    {
                        oRange.Value = dptDT.DefaultView[0]["dptName"].ToString();
                    }
                }
                else
                {
                    if (OutTitle1 == "" && OutTitle2 == "")
                    {
                        oRange.Value = "合計";
                    }
                    else
                    {
                        oRange.Value = "小計";
                    }
                }

                oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;
                oRange.HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
                oRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                oRange.Font.Size = 10;
                oRange.Font.Name = "標楷體";

                // Row 7's raw plan;dept;kind title is replaced with the label for its kind. An
                // unknown kind leaves the cell empty.
                oRange = (Excel.Range)oSheet.Cells[7, i];
                if (tKindStr == "B")
                {
                    oRange.Value = "預算數";
                }
                else if (tKindStr == "BM")
                {
                    oRange.Value = "累計分配數";
                }
                else if (tKindStr == "ActRP")
                {
                    oRange.Value = "動支實支數";
                }
                else if (tKindStr == "ActTP")
                {
                    oRange.Value = "動支暫付數";
                }
                else if (tKindStr == "AccRP")
                {
                    oRange.Value = "實支數";
                }
                else if (tKindStr == "AccTP")
                {
                    oRange.Value = "暫付數";
                }
                else
                {
                    oRange.Value = "";
                }
                oRange.Borders.Weight = Excel.XlBorderWeight.xlThin;
                oRange.HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
                oRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                oRange.Font.Size = 10;
                oRange.Font.Name = "標楷體";
            }
            #endregion
            //合併儲存格
            #region 合併儲存格
            if (parColMerge)
            {
                // Each header row keeps the last text seen, tOutTitleN, and the column where that
                // run started, tColMergeN. Zero means no run has started yet.
                string tOutTitle1 = "";
                string tOutTitle2 = "";
                string tOutTitle3 = "";
                string tOutTitle4 = "";
                int tColMerge1 = 0;
                int tColMerge2 = 0;
                int tColMerge3 = 0;
                int tColMerge4 = 0;
                string tOutTitleStr = "";
                // All data columns get the same width so that the merged header cells line up
                // evenly.
                oSheet.get_Range(vExcelRpt.IntToLetter(2) + ":" + vExcelRpt.IntToLetter(parDT.Columns.Count - 1), Type.Missing).ColumnWidth = 10.25;
                // Columns are walked left to right. When a row's text changes, the previous run
                // from its start to i−1 is merged and a new run begins. A repeated text is blanked
                // so that only a run's first cell keeps it. Row 3 reading X, X, Y in columns 2–4
                // merges columns 2–3 when Y is reached.
                for (int i = 2; i < parDT.Columns.Count - 1; i++)
                {
                    // 明細
                    oRange = (Excel.Range)oSheet.Cells[3, i];
                    // An empty cell has a null Value2, so ToString throws, and the catch turns
                    // that into "".
                    try
                    {
                        tOutTitleStr = oRange.Value2.ToString();
                    }
                    catch
                    {
                        tOutTitleStr = "";
                    }
                    if (tOutTitle1 != tOutTitleStr)
                    {
                        if (tColMerge1 > 0)
                        {
                            try
                            {
                                // Merge failures are ignored, and the run state is updated
                                // regardless.
                                oSheet.get_Range(vExcelRpt.IntToLetter(tColMerge1) + "3:" + vExcelRpt.IntToLetter(i - 1) + "3", Type.Missing).Merge(Type.Missing);
                            }
                            catch (Exception)
                            {

                            }
                            tOutTitle1 = oRange.Value2.ToString();
                            tColMerge1 = i;
                        }
                        else
                        {
                            tOutTitle1 = oRange.Value2.ToString();
                            tColMerge1 = i;
                        }
                    }
                    else
                    {
                        oRange.Value = "";
                    }
                    //第二層
                    oRange = (Excel.Range)oSheet.Cells[4, i];
                    try
                    {
                        tOutTitleStr = oRange.Value2.ToString();
                    }
                    catch
                    {
                        tOutTitleStr = "";
                    }

                    if (tOutTitle2 != tOutTitleStr)
                    {
                        if (tColMerge2 > 0)
                        {
                            try
                            {
                                oSheet.get_Range(vExcelRpt.IntToLetter(tColMerge2) + "4:" + vExcelRpt.IntToLetter(i - 1) + "4", Type.Missing).Merge(Type.Missing);
                            }
                            catch (Exception)
                            {

                            }
                            tOutTitle2 = oRange.Value2.ToString();
                            tColMerge2 = i;
                        }
                        else
                        {
                            tOutTitle2 = oRange.Value2.ToString();
                            tColMerge2 = i;
                        }
                    }
                    else
                    {
                        oRange.Value = "";
                    }
                    //第三層
                    oRange = (Excel.Range)oSheet.Cells[5, i];
                    // Rows 5 and 6 use Convert.ToString, which returns "" for a null Value2, so
                    // they need no try/catch.
                    if (tOutTitle3 != Convert.ToString(oRange.Value2))
                    {
                        if (tColMerge3 > 0)
                        {
                            try
                            {
                                oSheet.get_Range(vExcelRpt.IntToLetter(tColMerge3) + "5:" + vExcelRpt.IntToLetter(i - 1) + "5", Type.Missing).Merge(Type.Missing);
                            }
                            catch (Exception)
                            {

                            }
                            tOutTitle3 = Convert.ToString(oRange.Value2);
                            tColMerge3 = i;
                        }
                        else
                        {
                            tOutTitle3 = Convert.ToString(oRange.Value2);
                            tColMerge3 = i;
                        }
                    }
                    else
                    {
                        oRange.Value = "";
                    }
                    //第四層
                    oRange = (Excel.Range)oSheet.Cells[6, i];
                    if (tOutTitle4 != Convert.ToString(oRange.Value2))
                    {
                        if (tColMerge4 > 0)
                        {
                            try
                            {
                                oSheet.get_Range(vExcelRpt.IntToLetter(tColMerge4) + "6:" + vExcelRpt.IntToLetter(i - 1) + "6", Type.Missing).Merge(Type.Missing);
                            }
                            catch (Exception)
                            {

                            }
                            tOutTitle4 = Convert.ToString(oRange.Value2);
                            tColMerge4 = i;
                        }
                        else
                        {
                            tOutTitle4 = Convert.ToString(oRange.Value2);
                            tColMerge4 = i;
                        }
                    }
                    else
                    {
                        oRange.Value = "";
                    }
                    // At the last data column, the four open runs are merged up to and including
                    // i, because no later change will close them.
                    if (i == parDT.Columns.Count - 2)
                    {
                        try
                        {
                            oSheet.get_Range(vExcelRpt.IntToLetter(tColMerge1) + "3:" + vExcelRpt.IntToLetter(i) + "3", Type.Missing).Merge(Type.Missing);
                        }
                        catch (Exception)
                        {

                        }
                        try
                        {
                            oSheet.get_Range(vExcelRpt.IntToLetter(tColMerge2) + "4:" + vExcelRpt.IntToLetter(i) + "4", Type.Missing).Merge(Type.Missing);
                        }
                        catch (Exception)
                        {

                        }
                        try
                        {
                            oSheet.get_Range(vExcelRpt.IntToLetter(tColMerge3) + "5:" + vExcelRpt.IntToLetter(i) + "5", Type.Missing).Merge(Type.Missing);
                        }
                        catch (Exception)
                        {

                        }
                        try
                        {
                            oSheet.get_Range(vExcelRpt.IntToLetter(tColMerge4) + "6:" + vExcelRpt.IntToLetter(i) + "6", Type.Missing).Merge(Type.Missing);
                        }
                        catch (Exception)
                        {

                        }

                        string tcell = "";
                        int pRowIndex = 0;

                        // Within the column where the last row-5 run starts, rows 3–6 are compared
                        // top to bottom. A cell equal to the non-empty cell above it is blanked
                        // and merged with that row. When rows 5 and 6 both read 合計, rows 5–6 of
                        // that column become one cell.
                        for (int rc = 3; rc <= 6; rc++)
                        {
                            oRange = (Excel.Range)oSheet.Cells[rc, tColMerge3];
                            try
                            {
                                tOutTitleStr = oRange.Value2.ToString();
                            }
                            catch
                            {
                                tOutTitleStr = "";
                            }
                            if (tcell == tOutTitleStr && tcell != "")
                            {
                                oRange.Value = "";

                                try
                                {
                                    oSheet.get_Range(vExcelRpt.IntToLetter(tColMerge3) + (rc - 1).ToString() + ":" + vExcelRpt.IntToLetter(tColMerge3) + (rc).ToString(), Type.Missing).Merge(Type.Missing);
                                }
                                catch (Exception)
                                {

                                }
                            }
                            else
                            {
                                pRowIndex = rc;
                                tcell = tOutTitleStr;
                            }
                        }
                    }
                }

                #endregion

            }
            #endregion
            #region Excel頁尾、最後一行及版本設定

            //判斷是否有頁尾內容
            if (!string.IsNullOrEmpty(parPageFormat))
            {
                // The page number and centre footer are set only when a footer format is given.
                vExcelRpt.SetFirstPageNumber = parBPageNo;
                vExcelRpt.SetCenterFooter = parPageFormat;
            }

            //加入報表筆數
            vExcelRpt.SetLastRowQty = parLastRowQty.ToString();

            //設定傳出方式
            vExcelRpt.IsDownloadFile = parDownLoadFlag;

            // The ReportFooter sheet is removed before the output is written.
            vExcelRpt.DeleteWorkSheet("ReportFooter");

            //選定格式
            if (parDownLoadFlag == true)
            {
                //傳出Excel格式
                vExcelRpt.OutputExcelFile("XLS");
            }
            else
            {
                //傳出Excel格式
                vExcelRpt.OutputExcelFile("HTML");
            }

            #endregion
            // Only the local reference is dropped here. Any cleanup of Excel itself is left to
            // ExcelRpt.
            vExcelRpt = null;
        }

        /// <summary>
        /// 取得動支實支數Sql
        /// </summary>
        public static string GetTMAccSql(int parAcmYear,string parEDate)
        {
            // The source table is chosen by year, so parAcmYear 112 reads Y112_AccExch.
            string strYear = "Y" + parAcmYear + "_AccExch";
            StringBuilder vSQL = new StringBuilder();
            vSQL.AppendLine("  SELECT ");
            // The plan code is F_OtherSubject when that is non-empty. Otherwise it is the four
            // characters of F_DetailSubject starting at the first '1-', with '1-' replaced by
            // 'P-02', so "1-AB" becomes "P-02AB". The result is upper-cased so that it compares
            // case-insensitively with plan codes.
            vSQL.AppendLine("       UPPER(ISNULL(NULLIF(E.F_OtherSubject,''),REPLACE(SUBSTRING(E.F_DetailSubject,CHARINDEX('1-',E.F_DetailSubject),4),'1-','P-02'))) as acvPlanCode");
            vSQL.AppendLine("      --,UPPER(E.F_TopSubject) as UnitCode");
            // Max picks a single department when several aliases match the F_TopSubject prefix.
            // When no alias matches, the value is null.
            vSQL.AppendLine("      , Max(BD.dptCode) As acvBgtDepCode");
            // The outlay code is the part of F_DetailSubject starting at the first '3-', up to 60
            // characters, upper-cased.
            vSQL.AppendLine("      ,UPPER(SUBSTRING(E.F_DetailSubject,CHARINDEX('3-',E.F_DetailSubject),60)) as acvOutlayCode");
            vSQL.AppendLine("      ," + parAcmYear + " As acvOutlayYear");
            // F_DC*2−1 maps 1 to +1 and 0 to −1, so an entry of 100 with F_DC 0 adds −100. Each
            // column sums only the rows whose detail subject matches its own pattern, and all
            // other rows add 0.
            vSQL.AppendLine("      ,SUM(CASE WHEN E.F_DetailSubject LIKE '0-1154.1-%' THEN E.F_Money*(E.F_DC*2-1) ELSE 0 END) As [暫付數]");
            vSQL.AppendLine("      ,SUM(CASE WHEN E.F_DetailSubject LIKE '0-5.1-%' THEN E.F_Money*(E.F_DC*2-1) ELSE 0 END) As [實支數]");
            vSQL.AppendLine("      FROM " + strYear + " E --JOIN Y103_AccMain M ON M.PK_MainNo=E.PFK_MainNo AND M.F_VouKind=E.F_VouKind");
            // A left join keeps entries with no matching department. The match is by prefix: the
            // upper-cased F_TopSubject must begin with 'U-' followed by the alias.
            vSQL.AppendLine("          Left Join codDepartName BD On   UPPER(E.F_TopSubject) Like 'U-'+ BD.dptAliasNo +'%'");
            vSQL.AppendLine("      WHERE");
            // Only rows meeting every condition here are summed: F_VouKind at least 3, F_ExchKind
            // other than '4', one of the two subject patterns, F_IsPass '1', and a pass date on or
            // before @parEDate. The caller has to supply @parEDate as a parameter.
            vSQL.AppendLine("      E.F_VouKind>=3 AND E.F_ExchKind!='4' --AND ISNULL(E.F_TopSubject,'')!='' AND ISNULL(E.F_OtherSubject,'')!=''");
            vSQL.AppendLine("      AND (E.F_DetailSubject LIKE '0-1154.1-%' OR E.F_DetailSubject LIKE '0-5.1-%')");
            vSQL.AppendLine("      AND E.F_IsPass='1' AND E.F_PassDate<=@parEDate ");
            // The grouping uses the raw F_TopSubject, not the department. Two top subjects that
            // map to the same dptCode therefore stay as separate rows with equal keys.
            vSQL.AppendLine("      GROUP BY UPPER(ISNULL(NULLIF(E.F_OtherSubject,''),REPLACE(SUBSTRING(E.F_DetailSubject,CHARINDEX('1-',E.F_DetailSubject),4),'1-','P-02')))");
            vSQL.AppendLine("      ,UPPER(E.F_TopSubject),UPPER(SUBSTRING(E.F_DetailSubject,CHARINDEX('3-',E.F_DetailSubject),60))");

            return vSQL.ToString();
        }

        /// <summary>
        /// 取得動支實支數DataTable
        /// </summary>
        public static DataTable GetTMAccDT(int parAcmYear, string parEDate, System.Data.SqlClient.SqlConnection parSqlCn, System.Data.SqlClient.SqlTransaction parSqlTrans)
        {
            // The SQL text depends only on the year. The date reaches the query through the
            // @parEDate parameter.
            string vtmpSQLSte = GetTMAccSql(parAcmYear, parEDate);

            MyDBTools.DBBaseTool.ParameterCollection parvTmp = new MyDBTools.DBBaseTool.ParameterCollection();

            // ToMyWesternDate converts parEDate. An empty result binds a null date, and because
            // F_PassDate<=NULL is never true, the table comes back empty.
            string tvalDate = parEDate.ToMyWesternDate();
            if (string.IsNullOrEmpty(tvalDate))
            {
                parvTmp.Add(MyDBTools.DBSQLTool.GetSqlParameter("@parEDate", System.Data.SqlTypes.SqlDateTime.Null, System.Data.SqlDbType.DateTime));
            }

            else
            {
                parvTmp.Add(MyDBTools.DBSQLTool.GetSqlParameter("@parEDate", tvalDate, System.Data.SqlDbType.DateTime));
            }

            // The query runs on the caller's connection and transaction, which are passed by ref.
            DataTable outDT = MyDBTools.DBSQLTool.GetDBTable(vtmpSQLSte, parvTmp, ref parSqlCn, ref parSqlTrans);

            return outDT;

        }

        /// <summary>
        /// 取得動支實支數資料表名稱(暫時資料表)
        /// </summary>
        private static string GetTMAccTempTableName(int parAcmYear, string parEDate, System.Data.SqlClient.SqlConnection parSqlCn, System.Data.SqlClient.SqlTransaction parSqlTrans)
        {

            MyDBTools.DBBaseTool.ParameterCollection parvTmp = new MyDBTools.DBBaseTool.ParameterCollection();

            // The date is bound as VarChar here, while GetTMAccDT binds it as DateTime. The
            // converted date is also passed to GetTMAccSql.
            string tvalDate = parEDate.ToMyWesternDate();
            if (string.IsNullOrEmpty(tvalDate))
            {
                parvTmp.Add(MyDBTools.DBSQLTool.GetSqlParameter("@parEDate", System.Data.SqlTypes.SqlChars.Null, System.Data.SqlDbType.VarChar));
            }

            else
            {
                parvTmp.Add(MyDBTools.DBSQLTool.GetSqlParameter("@parEDate", tvalDate, System.Data.SqlDbType.VarChar));
            }

            // DBCreateTempDT runs GetTMAccSql on the given connection, keeps the rows in a
            // temporary table and returns that table's name. ShowReport52 passes a null
            // transaction and then reads the table with a SELECT *.
            string retVal = DBCreateTempDT.GetSqlTempDTName(GetTMAccSql(parAcmYear, tvalDate), null, false, null, ref parvTmp, ref parSqlCn, ref parSqlTrans);

            return retVal;
        }
    }
}
