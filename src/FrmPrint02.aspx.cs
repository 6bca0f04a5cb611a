/*
 * Builds a budget-use report for one cut-off date and sends it to the browser as an Excel file. On
 * the first request Page_Load fills the end date, the department list and the plan list.
 * LoadPlanData binds the current plans, then GetPreviousPlan appends earlier-year plans read with
 * SQL from GetLastPlanCodeSQL and inserts the "A" and "B" whole-year choices. BtnPrint_Click
 * checks the amount checkboxes and the date, turns the selected plans into a filter, and passes
 * everything to ReportsClass.ShowReport52 and ShowExcel. Throughout, objParamBox.Get_Mode "2"
 * lists every department, while any other mode limits the lists to the session's default unit.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

using ToolsFun;
using DB.Base.BIZ;
using DB.BasicData.DAT;
using DB.LSBAct.DAT;
using MyLibrary;
using MyWebTools;
using MyWebTools.PageTool;
using MySessionTools;
using MyExtensionsTools;

namespace UI.MelriNo.Web
{
    /// <summary>
    /// 年度用計預（預估）報表
    /// </summary>
    public partial class FrmPrint02 : MyCoreTools.MyBasePage
    {
        /// <summary>
        /// The default year from the session. Adding 1911 gives the Gregorian year. Page_Load sets
        /// it again on every request, before BtnPrint_Click reads it, because fields do not survive
        /// between requests.
        /// </summary>
        int intDefYear = 0;
        /// <summary>
        /// Used only outside mode "2", to limit the department list to the session's unit.
        /// </summary>
        string strDefDepCode = "";

        protected void Page_Init(object sender, EventArgs e)
        {
            CheckAuthentication = true;
            CheckSession = true; //是否必須通過session檢查
            AddMetaNoCache = false; //設定頁面為快取資料
        }

        /// <summary>
        /// 當每次頁面被讀取時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            //取得預設年度
            intDefYear = MyExtensionsTools.ExtenNum.ToMyInteger(SessionManager.Default_Year);
            //取得預設單位
            strDefDepCode = SessionManager.Default_UnitNo;

            // Dates and lists are filled only once. On postbacks the controls keep the user's
            // choices, and BtnPrint_Click reads those choices.
            if (!IsPostBack)//加判斷，避免在onchaned事件中被改回原值
            {
                #region 取得日期  ""
                // If the default year is earlier than the current one, the end date is the last
                // day of that year. Otherwise it is the last day of the current month, taken in
                // the default year, so DaysInMonth is asked about that year's month, not the
                // current year's.
                if (intDefYear < DateTime.Now.Year - 1911)
                {
                    TBEDate.Text = BaseBiz.WDateToCDate((intDefYear + 1911).ToString() + "/12/31");
                }
                else
                {
                    TBEDate.Text = BaseBiz.WDateToCDate(((intDefYear + 1911).ToString() + "/" + DateTime.Now.Month.ToString("00") + "/" + DateTime.DaysInMonth(intDefYear + 1911, DateTime.Now.Month)));
                }
                #endregion

                // The two branches differ only in the department argument: null gives all
                // departments, strDefDepCode gives the session's unit. Both fill DDLBgtDep the
                // same way.
                DataTable dtDep = null;               
                if (objParamBox.Get_Mode == "2")//新預算
                {
                    dtDep = BasicDataDT.GetDepDT(null, null, null, null, 0, false, null, null);//所有單位
                    //id拉出來重新建立
                    ToolsFun.WebDDListFun.SetItems(ref DDLBgtDep, ref dtDep, "......", null, false, true);
                }
                else//舊預算
                {
                    dtDep = BasicDataDT.GetDepDT(null, strDefDepCode, null, null, 0, false, null, null);
                    //id拉出來重新建立
                    ToolsFun.WebDDListFun.SetItems(ref DDLBgtDep, ref dtDep, "......", null, false, true);
                }
                // Runs after DDLBgtDep is filled because, outside mode "2", LoadPlanData and
                // GetPreviousPlan read its SelectedValue.
                LoadPlanData();
            }
        }

        private void LoadPlanData()
        {
            // The Gregorian default year with today's month and day, not zero-padded. For example,
            // month 3 and day 5 give "…/3/5".
            string planDate = Convert.ToString((intDefYear + 1911)) + "/" + DateTime.Today.Month + "/" + DateTime.Today.Day;

            // Mode "2" lists plans for every department; other modes list them only for the
            // selected department. GetPreviousPlan then adds items after this binding, so this
            // call must come first.
            if (objParamBox.Get_Mode == "2")//新
            {
                MyLibrary.BindDataExt.BindListControl(DDLPlan, DB.LSBAct.DAT.BaseCodeDT.GetDepPlanDT(null, intDefYear, null, null, planDate, "1", ":", false, "2", null, null, false, false));
            }
            else//舊
            {
                MyLibrary.BindDataExt.BindListControl(DDLPlan, DB.LSBAct.DAT.BaseCodeDT.GetDepPlanDT(null, intDefYear, DDLBgtDep.SelectedValue, null, planDate, "1", ":", false, "2", null, null, false, false));
            }
            GetPreviousPlan();
        }

        private void GetPreviousPlan()
        {
            DataTable dt = null;
            string strSQL = "";
            SqlConnection conn = null;
            SqlTransaction tran = null;
            // Both calls pass WorkYear 0 and DateStr null, so the year comes from
            // WebDateFun.GetWorkCYear. GetFlag 2 also brings in child plans, and ":" makes the
            // value column "version:code".
            if (objParamBox.Get_Mode == "2")//新
            {
                strSQL = GetLastPlanCodeSQL(0, null,
                                null, null,
                                null, null, 0,
                                null, null, null, 2, false, ":");
            }
            else//舊
            {
                strSQL = GetLastPlanCodeSQL(0, DDLBgtDep.SelectedValue,
                                null, null,
                                null, null, 0,
                                null, null, null, 2, false, ":");
            }


            // Column 0 is "version:code", the format that BtnPrint_Click splits on ':'. Column 1
            // is the code, the version in parentheses and the plan name. Rows are added after the
            // bound items.
            dt = ToolsFun.MsDbFun.GetDbTable(strSQL, null, ref conn, ref tran, -1);
            for (int i = 0; i <= dt.Rows.Count - 1; i++)
            {
                System.Web.UI.WebControls.ListItem li = new System.Web.UI.WebControls.ListItem();

                li.Value = dt.Rows[i][0].ToString();
                li.Text = dt.Rows[i][1].ToString();
                DDLPlan.Items.Add(li);
            }

            System.Web.UI.WebControls.ListItem liAllThisYear = new System.Web.UI.WebControls.ListItem();
            liAllThisYear.Value = "A";
            liAllThisYear.Text = "全部(本年度)";
            // "A" and "B" go in at positions 1 and 2, behind whatever item the binding put first.
            // BtnPrint_Click treats these two values as whole-year choices, not as plan codes.
            // With no item bound they are the only two.
            DDLPlan.Items.Insert(System.Math.Min(1, DDLPlan.Items.Count), liAllThisYear);

            System.Web.UI.WebControls.ListItem liAllEarlierYears = new System.Web.UI.WebControls.ListItem();
            liAllEarlierYears.Value = "B";
            liAllEarlierYears.Text = "全部(以前年度)";
            // Worked example: with one existing item, A goes to index 1 and B to index 2. With
            // none, A goes to index 0, and Min(2, 1) puts B at index 1, after A.
            DDLPlan.Items.Insert(System.Math.Min(2, DDLPlan.Items.Count), liAllEarlierYears);


        }

        /// <summary>
        /// get statement of close accounting to date in function
        /// </summary>
        /// <param name="WorkYear">整數, Code 年</param>
        /// <param name="DepCode">單位代號</param>
        /// <param name="TeamKind">單位代碼</param>
        /// <param name="OutlayCode">代碼編號</param>
        /// <param name="LevelStr">階層字串</param>
        /// <param name="DateStr">日期字串, 用 , 分隔表為範圍</param>
        /// <param name="oulYear">整數, Code 年, 此參數屬於舊代碼但沿用至今, 若該代碼為新代碼則值為零</param>
        /// <param name="Code">確切的 Code 條件, 表示 = 而非 Like</param>
        /// <param name="SelectField">欲選的欄位, 預設為 SELECT DISTINCT</param>
        /// <param name="Filter">額外的 Where 條件</param>
        /// <param name="GetFlag">0 表示取符向查詢條件的的 Code, 1 表示取額外包含的上層 Code, 2 表示另把上層的資料取出</param>
        /// <param name="FullNameFlag">是否取高階層, True 會以 「父Code－Code」 的格式輸出, False 則直接輸出 Code</param>
        /// <param name="JoinCodeFlag">是否以指定字串 (一般爲「：」) 連接 codCodeVer 及 Code</param>
        private string GetLastPlanCodeSQL(int WorkYear,
                                string DepCode,
                                string TeamKind,
                                string OutlayCode,
                                string LevelStr,
                                string DateStr,
                                int oulYear,
                                string Code,
                                string SelectField,
                                string Filter,
                                int GetFlag, //慣用  0:自己 ; 1:自己跟上層 ; 2 同 1 ，不過把傳回時把上層獨立成一個欄位
                                bool FullNameFlag,
                                string JoinCodeFlag)
        {
            // A SelectField that does not start with a comma replaces the whole select list. A
            // null one, or one starting with a comma, gets the default Code/Name list, and a
            // comma-led SelectField is appended to it as extra columns.
            string strSelect = null;
            if (SelectField != null && !(SelectField.StartsWith(",")))
            {
                strSelect = " Select " + SelectField;
            }
            else
            {
                // With the flag ":", version 105 and plan code X, the Code column becomes "105:X".
                if (JoinCodeFlag != "")
                {
                    strSelect = "SELECT DISTINCT LTRIM(STR(A.codCodeVer))+'" + JoinCodeFlag + "'+";
                }
                else
                {
                    strSelect = "SELECT DISTINCT ";
                }
                if (FullNameFlag)
                {
                    // FullNameFlag puts the name of the direct parent found by join C before the
                    // plan name.
                    strSelect = strSelect + "A.plnPlanCode as Code,A.plnPlanCode +' '+'('+ Convert(varchar(3) ,A.codCodeVer)+'年度)'+" + "CASE WHEN C.plnPlanCode IS NULL THEN A.plnPlanName WHEN C.plnPlanCode IS NOT NULL THEN C.plnPlanName + '－' + A.plnPlanName END As Name ";
                }
                else
                {
                    strSelect = strSelect + "A.plnPlanCode as Code,A.plnPlanCode +' '+'('+Convert(varchar(3) ,A.codCodeVer)+'年度)'+A.plnPlanName as Name"; 
                }
                if (SelectField != null)
                {
                    strSelect = strSelect + SelectField;
                }
            }

            // Keeps only visa lines whose outlay year is earlier than the main record's year. A
            // plan row A matches when its version equals the outlay year (or that year is 0) and
            // the visa plan code starts with A's code. An empty visa plan code matches every plan.
            strSelect += " FROM actVisa W JOIN actMain M ON M.acmYear=W.acmYear and M.acmNo=W.acmNo And W.acmYear>W.acvOutlayYear"
                        + " JOIN codPlanCode A ON (W.acvOutlayYear=0 or W.acvOutlayYear=A.codCodeVer)"
                        + " AND (W.acvPlanCode='' or  W.acvPlanCode Like A.plnPlanCode+'%')";

            // B is any plan in the same version whose code extends A's code by at least one
            // character, that is, a descendant of A.
            if (GetFlag > 0)
            {
                //GetFlag 0:自己 ; 1:自己所屬(上階) 以上 ; 2: 自己跟上層 ;
                strSelect += " LEFT OUTER JOIN codPlanCode B ON A.codCodeVer=B.codCodeVer"
                            + " AND B.plnPlanCode LIKE A.plnPlanCode + '_%'";

                // This level test goes into the ON clause of join B. LevelStr is trimmed only
                // later, so here the untrimmed text is used. Text that StrFun.atoi reads as 0 is
                // appended as written, so it must hold its own operator and value.
                if (LevelStr != null)
                {
                    if (ToolsFun.StrFun.atoi(LevelStr) != 0)
                    {
                        strSelect = strSelect + " AND A.plnLevel >=" + ToolsFun.StrFun.atoi(LevelStr) + " ";
                    }
                    else
                    {
                        strSelect = strSelect + " AND A.plnLevel " + LevelStr + " ";
                    }
                }
            }
            // C is the direct parent: its code is a prefix of A's code and its level is exactly
            // one lower.
            if (FullNameFlag)
            {
                //若GetFlag = 0, 除非階層值為 1, 否則 C.plnPlanCode 必為 NULL
                strSelect = strSelect + " LEFT OUTER JOIN codPlanCode C ON A.codCodeVer=C.codCodeVer"
                            + " AND A.plnPlanCode LIKE C.plnPlanCode + '_%' AND A.plnLevel = C.plnLevel + 1";
            }

            string strCondi = null;
            // Takes the number that StrFun.atoi reads from Code, or failing that from OutlayCode,
            // when either holds the flag. A zero result leaves oulYear as it was passed.
            if (JoinCodeFlag != "")
            {
                //傳入 Code 的格式為 「 codCodeVer：plnPlanCode 」, 分割後分別帶入
                int joinCode = 0;
                if (Code != null && Code.IndexOf(JoinCodeFlag) >= 0)
                {
                    joinCode = ToolsFun.StrFun.atoi(Code);
                }
                else if (OutlayCode != null && OutlayCode.IndexOf(JoinCodeFlag) >= 0)
                {
                    joinCode = ToolsFun.StrFun.atoi(OutlayCode);
                }

                if (joinCode != 0)
                {
                    oulYear = joinCode;
                }
            }

            if (WorkYear == 0)
            {
                WorkYear = ToolsFun.WebDateFun.GetWorkCYear(DateStr, 0);
            }

            strCondi = " W.acmYear=" + WorkYear;
            if (DateStr != null)
            {
                string min;
                string max;
                // With "a,b", min comes from a and max from b. With a single date, both come from
                // the same text. Plans are then tested against max for their creation date and
                // against min for their stop date.
                if (DateStr.IndexOf(",") >= 0)
                {
                    string[] strDate = DateStr.Split(',');
                    min = ToolsFun.WebDateFun.StrToDate(strDate[0], 1); // 1: 自動將日期調整爲年度開始日期
                    max = ToolsFun.WebDateFun.StrToDate(strDate[1], 31);
                }
                else
                {
                    min = ToolsFun.WebDateFun.StrToDate(DateStr, 1);
                    max = ToolsFun.WebDateFun.StrToDate(DateStr, 31);
                }

                strCondi = strCondi + "  AND (ISNULL( A.plnCreateDate,'')<='" + max
                        + "' AND ( ISNULL(A.plnStopFlag,'')<>'Y' OR A.plnStopDate>'" + min + "') ";
            }

            // Only the part after the flag becomes the LIKE pattern, so "105:AB%" matches codes
            // starting with AB. Callers can pass wildcards because LIKE is used.
            if (Code != null)
            {
                //傳入 Code 的格式為 「 codCodeVer：plnPlanCode 」, 分割後分別帶入
                if (JoinCodeFlag != null && Code != null && Code.IndexOf(JoinCodeFlag) >= 0)
                {
                    strCondi = strCondi + " AND A.plnPlanCode Like '" + Code.Split(new string[] { JoinCodeFlag }, StringSplitOptions.None)[1] + "' ";
                }
                else
                {
                    strCondi = strCondi + " AND A.plnPlanCode Like '" + Code + "' ";
                }

            }
            if (LevelStr != null)
            {
                LevelStr = LevelStr.Trim();
                if (ToolsFun.StrFun.atoi(LevelStr) != 0)
                {
                    strCondi = strCondi + " AND A.plnLevel >=" + ToolsFun.StrFun.atoi(LevelStr) + " ";
                }
                else
                {
                    strCondi = strCondi + " AND A.plnLevel " + LevelStr + " ";
                }
            }
            // Compares the budget unit, falling back to the work unit when the budget unit is null
            // or empty. Quotes in DepCode are doubled.
            if (DepCode != null)
            {
                strCondi = strCondi + " AND (IsNull(NullIF(M.acmBgtUnitNo,''),acmWorkUnitNo)='" + DepCode.Replace("'", "''") + "')";
            }
            // Same split as for Code. A visa line with an empty outlay code always passes this
            // test.
            if (OutlayCode != null)
            {
                //傳入 Code 的格式為 「 codCodeVer：plnPlanCode 」, 分割後分別帶入
                if (JoinCodeFlag != null && OutlayCode != null && OutlayCode.IndexOf(JoinCodeFlag) >= 0)
                {
                    strCondi = strCondi + " AND (W.acvOutlayCode='' OR W.acvOutlayCode Like '"
                                    + OutlayCode.Split(new string[] { JoinCodeFlag }, StringSplitOptions.None)[1] + "')";
                }
                else
                {
                    strCondi = strCondi + " AND (W.acvOutlayCode='' OR W.acvOutlayCode Like '"
                                    + OutlayCode + "')";
                }
            }
            // Filter is appended unchanged and joined with AND.
            if (Filter != null)
            {
                strCondi = strCondi + " AND " + Filter;
            }
            if (strCondi != null)
            {
                strSelect = strSelect + " WHERE (" + strCondi + ")";
            }
            else
            {
                strSelect += " WHERE 1=1 ";
            }
            // GetFlag 2 ORs in the same condition with " A." rewritten to " B.", so rows whose
            // descendant B qualifies are also returned. Only " A." preceded by a space is
            // rewritten. GetFlag 1 keeps leaf plans only, or plans that have a parent C when
            // FullNameFlag is set.
            if (GetFlag == 2)
            {
                strSelect = strSelect + " Or " + strCondi.Replace(" A.", " B.") + " ";
            }
            else if (GetFlag == 1)
            {
                if (FullNameFlag)
                {
                    strSelect = strSelect + " AND (C.plnPlanCode IS NOT NULL OR B.plnPlanCode IS NULL)";
                }
                else
                {
                    strSelect = strSelect + " AND B.plnPlanCode IS NULL";
                }
            }
            return strSelect;
        }

        /// <summary>
        /// 列印按鈕按下時...
        /// 部分函式參考[FrmActC20.aspx]之[workGrid_Callback(...)]；資料生成查考[FrmActBgtC20.aspx]之[GetreportData(...)]
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnPrint_Click(object sender, EventArgs e)
        {
            #region 檢查傳入參數
            // Counts the six amount-kind boxes. Only zero versus nonzero matters: at least one
            // must be checked.
            int tmpBoolNum = 0;
            if (CBBgt.Checked) 
            {
                tmpBoolNum += 1;
            }
            if (CBBgtMonth.Checked) 
            {
                tmpBoolNum += 1;
            }
            if (CBActRP.Checked) 
            {
                tmpBoolNum += 1;
            }
            if (CBActTP.Checked) 
            {
                tmpBoolNum += 1;
            }
            if (CBAccRP.Checked) 
            {
                tmpBoolNum += 1;
            }
            if (CBAccTP.Checked) 
            {
                tmpBoolNum += 1;
            }
            if (tmpBoolNum == 0)
            {
                MyWebTools.WebMsgBox.Show("請至少勾選一個金額種類");
                return;
            }
            else
            {
                string tmpFilter = "";
                string tmpPlanCode = "";
                int tmpOutlayYear = 0;
                string tmpBgtKind = null;

                //抓取民國年生成西元年日期
                TBEDate.Text = WebDateFun.StrToDate(TBEDate.Text, 31);
                // StrToDate yields an empty string for input it cannot read, and that stops the
                // print. Otherwise the date is parsed, reformatted for ShowReport52, and its month
                // goes to ShowExcel.
                if (TBEDate.Text == "")
                {
                    MyWebTools.WebMsgBox.Show("請輸入正確的截止日期");
                    return;
                }
                DateTime tmpSysDateTime = DateTime.Parse(TBEDate.Text);
                TBEDate.Text = WebDateFun.GetDateStr(tmpSysDateTime, true, false);
                int tmpEMonth = tmpSysDateTime.Month;

                // "A" selects budget kind '0' and "B" selects kind '1', with a null kind treated
                // as '0'. tmpBgtKind also goes to ShowReport52.
                if (DDLPlan.SelectedValue == "A")
                {
                    tmpFilter = " IsNull(M.acmBgtKind ,'0') ='0' ";
                    tmpBgtKind = "0";
                }
                else if (DDLPlan.SelectedValue == "B")
                {
                    tmpFilter = " IsNull(M.acmBgtKind ,'0') ='1' ";
                    tmpBgtKind = "1";
                }
                else
                {
                    // SelectedValue is the first selected item only. Its version and code become
                    // tmpOutlayYear and tmpPlanCode, and every selected plan still goes into
                    // tmpSplan below.
                    if (DDLPlan.SelectedValue != "")
                    {
                        // Plan values from GetPreviousPlan have the form "version:code". The
                        // version becomes an integer through ToMyInteger.
                        tmpOutlayYear = ExtenNum.ToMyInteger(DDLPlan.SelectedValue.Split(':')[0]);
                        tmpPlanCode = DDLPlan.SelectedValue.Split(':')[1];
                    }
                }
                string tmpSplan = "";
                // Selecting "105:AB" and "106:C" gives " (EV.acvPlanCode Like 'AB%'  AND
                // EV.acvOutlayYear = 105) Or  (EV.acvPlanCode Like 'C%' ...". A value without ':'
                // tests only the code prefix. Quotes are doubled.
                foreach (ListItem li in DDLPlan.Items)
                {
                    if (li.Selected)
                    {
                        if (li.Value == "A" || li.Value == "B")
                        {
                            //全部選項不加入計畫條件
                        }
                        else
                        {
                            if (tmpSplan != "")
                            {
                                tmpSplan += " Or ";
                            }
                            if (li.Value.IndexOf(":") >= 0)
                            {
                                tmpSplan += " (EV.acvPlanCode Like '" + li.Value.Split(':')[1].Replace("'", "''") + "%'  AND EV.acvOutlayYear = " + ExtenNum.ToMyInteger(li.Value.Split(':')[0]) + ") ";
                            }
                            else
                            {
                                tmpSplan += " EV.acvPlanCode Like '" + li.Value.Replace("'", "''") + "%' ";
                            }
                        }
                    }
                }
                // The parentheses keep the OR group together when it is ANDed with the budget-kind
                // test.
                if (ExtenString.ToMyString(tmpSplan) != "")
                {
                    tmpSplan = "(" + tmpSplan + ") ";
                }

                // With "A" or "B" plus specific plans, both the budget kind and the plan terms
                // apply. With plans only, tmpFilter is the plan terms alone.
                if (tmpSplan != "")
                {
                    if (!string.IsNullOrEmpty(tmpFilter)) 
                    {
                        tmpFilter = tmpFilter + " And " + tmpSplan;
                    }
                    else
                    {
                        tmpFilter += tmpSplan;
                    }
                }

                string strWhere = "";
                // ShowReport52 gets the end date, the default year, the first plan's outlay year,
                // the department, the filter and budget kind, and the states of the six amount
                // boxes plus CBDelOulMoneyZero. strWhere is passed by ref.
                System.Data.IDataParameterCollection parCol = null;
                //抓取報表資料
                DataTable dtActReport = ReportsClass.ShowReport52("用計預", TBEDate.Text, null, intDefYear, null, tmpOutlayYear, null, null, DDLBgtDep.SelectedValue, null, null, null, null, null, null, null, null, null, false, false, false, false, ", plnPlanCode, oulOutlayCode, acmBgtUnitNo", "", "", 2, ref strWhere, parCol, -1, -1, tmpFilter, true, true, true, true, true, 1, null, 3, 0, true, "0", tmpBgtKind, false, 
                    "", CBActRP.Checked, CBActTP.Checked, CBBgt.Checked, CBBgtMonth.Checked , CBAccRP.Checked, CBAccTP.Checked, CBDelOulMoneyZero.Checked);

                // Sends the hdfDownloadToken value back as a cookie on the same response that
                // carries the Excel file.
                Response.AppendCookie(new HttpCookie("hdfDownloadToken", hdfDownloadToken.Value));
                bool isColMerge = true;
                // Looks up CBColMerge by name. When no control is found, column merging stays on.
                object tmpObj = MyWebTools.ObjCtrlTool.FindCtrl("CBColMerge");
                if (tmpObj != null)
                {
                    isColMerge = ((CheckBox)tmpObj).Checked;
                }
                // The file name comes from the RptFlag parameter: for example, RptFlag "7" gives
                // "Report7.xls". The default year and the end month are passed along.
                ReportsClass.ShowExcel(dtActReport, "Report" + objParamBox.Item("RptFlag").ToString() + ".xls", null, true, null
                    , true, null, 1, 0, "3", null, null, intDefYear, tmpEMonth, isColMerge);
            }
            #endregion
            return;
        }
    }
}
