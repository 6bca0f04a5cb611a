/*
 * Serves a report filter page that gathers a date range, units, plan, outlay, business category,
 * levels, statuses and a grouping order, then exports the matching rows to an Excel file. On first
 * load, Page_Load reads defaults from the session and from objParamBox and fills the lists in a
 * fixed order, because later loaders read the selected values of earlier ones. GetLastPlanCodeSQL
 * builds the SQL that adds earlier-year plans and outlays to those lists. On every request the two
 * grouping lists are rebuilt from the hidden group-order field. BtnPrint_Click validates through
 * CheckAllInputData, turns the selections into filter values and SQL fragments and, for report
 * flags 51 and 53, passes them to ReportsClass.ShowReport51 before writing the export.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MyCoreTools;
using MySessionTools;
using MyExtensionsTools;
using MyWebTools;
using MyLibrary;
using ToolsFun;
using MyDBTools;
using System.Data.SqlClient;
using System.Collections.Generic;
using DB.Base.BIZ;
using DB.BasicData.DAT;
using DB.LSBAct.DAT;
using UI.MelriNo.Web;

namespace UI.MelriNo.Web
{
    /// <summary>
    /// Page state between requests lives in controls. The defaults are read from the session again
    /// in each Page_Load, and the grouping order travels in the TBGroupFiled hidden field.
    /// </summary>
    public class FrmPrint01 : MyBasePage
    {
        #region 頁面控制項
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.TextBox TBBDate;
        protected System.Web.UI.WebControls.TextBox TBEDate;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.CheckBox CBMonthly;
        /// <summary>
        /// Hidden input holding the grouping order, one character per grouping key. It survives
        /// postbacks, and BtnPrint_Click may append "門" to it before passing it to the report as
        /// the grouping.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden TBGroupFiled;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.DropDownList DDLTeamName;
        protected System.Web.UI.WebControls.Label LBYear;
        protected System.Web.UI.WebControls.DropDownList DDLAcmYear;
        protected System.Web.UI.HtmlControls.HtmlTable TABLE1;
        protected System.Web.UI.WebControls.ListBox ListBox1;
        protected System.Web.UI.WebControls.ListBox ListBox2;
        protected System.Web.UI.WebControls.DropDownList DDLBgtSource;
        protected System.Web.UI.WebControls.DropDownList DDLAccKind;
        protected System.Web.UI.WebControls.DropDownList DDLBgtDep;
        protected System.Web.UI.WebControls.DropDownList DDLWorkDep;
        protected System.Web.UI.WebControls.DropDownList DDLBiz;
        protected System.Web.UI.WebControls.TextBox TBStaffName;
        protected System.Web.UI.WebControls.TextBox TBacmWordNum;
        protected System.Web.UI.WebControls.TextBox TBCaseNo;
        protected System.Web.UI.WebControls.TextBox TBMemo;
        protected System.Web.UI.WebControls.Label LBPayName;
        protected System.Web.UI.WebControls.TextBox TBPayName;
        protected System.Web.UI.WebControls.DropDownList DDLVisa;
        protected System.Web.UI.WebControls.DropDownList DDLPay;
        protected System.Web.UI.WebControls.CheckBox CBShowLevel;
        /// <summary>
        /// Declared as a ListBox. BtnPrint_Click reads its SelectedValue for the single plan choice
        /// and also walks every selected item to build the plan filter.
        /// </summary>
        protected System.Web.UI.WebControls.ListBox DDLPlan;
        protected System.Web.UI.WebControls.CheckBoxList CBLPlanLevel;
        protected System.Web.UI.WebControls.CheckBox CBPlanKind;
        protected System.Web.UI.WebControls.DropDownList DDLOul;
        protected System.Web.UI.WebControls.CheckBoxList CBLOulLevel;
        protected System.Web.UI.WebControls.CheckBox CBOulKind;
        protected System.Web.UI.WebControls.CheckBox CBMemoType;
        protected System.Web.UI.WebControls.CheckBox CBBidMoney;
        protected System.Web.UI.WebControls.CheckBox CBBidLeft;
        protected System.Web.UI.WebControls.CheckBox CBOffSetLeft;
        protected System.Web.UI.WebControls.CheckBox CBCloseLeft;
        protected System.Web.UI.WebControls.CheckBox CBAccNo;
        protected System.Web.UI.WebControls.CheckBox CBOrderFlag;
        protected System.Web.UI.WebControls.Button BtnPrint;
        protected System.Web.UI.WebControls.TextBox TBMaxRec;
        protected System.Web.UI.WebControls.CheckBox CBDownLoad;
        /// <summary>
        /// The value posted in this field is echoed back as a cookie of the same name on the export
        /// response.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdfDownloadToken;
        protected ComponentArt.Web.UI.Calendar UCEDate;
        protected ComponentArt.Web.UI.Calendar UCBDate;
        protected System.Web.UI.WebControls.GridView GridView1;
        #endregion
        #region 公用變數
        /// <summary>
        /// Grouping keys as single characters. SetGroupOrderSelect reads this field, so Page_Load
        /// sets it before that call: from the hidden field on postback, and from the GroupOrder
        /// parameter on first load.
        /// </summary>
        private string strDefGroupOrder = null;        //分類條件
        /// <summary>
        /// Working year, read from the session again on every request. It is 1911 below the
        /// Gregorian year, so every date built from it adds 1911 first; for example, 113 gives
        /// 2024.
        /// </summary>
        private int intDefYear = 0;                    //年度
        /// <summary>
        /// Session team number; outside mode "2" it limits DDLTeamName to that team.
        /// </summary>
        private string strDefTeamNo = null;            //經費組室
        /// <summary>
        /// Session unit number. Outside mode "2" it limits the unit and business lists, and
        /// CheckAllInputData compares the chosen units against it.
        /// </summary>
        private string strDefDepNo = null;             //執行組室
        private string strDefOulCode = null;           //科目及其他代號
        #endregion
        /// <summary>
        /// Runs before Page_Load, so these base-page switches are set before any of this page's
        /// loading code runs.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            CheckAuthentication =true;
            CheckSession =true;
            AddMetaNoCache =false;
        }
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Fields don't survive a postback, so the session defaults are read on every request.
            // The hidden field supplies the grouping order kept from the previous round trip.
            intDefYear = SessionManager.Default_Year.ToMyInteger();   //年度
            strDefTeamNo = SessionManager.Default_TeamNo;             //經費組室
            strDefDepNo = SessionManager.Default_UnitNo;              //執行組室
            strDefGroupOrder = TBGroupFiled.Value;                    //分類條件

            if (!IsPostBack)
            {
                // First load only: the caller's GroupOrder parameter replaces whatever the hidden
                // field held.
                strDefGroupOrder = objParamBox.Item("GroupOrder").ToString();
                if (objParamBox.Item("PlanLevel").ToString() != "")
                {
                    // PlanLevel is a comma list of level numbers, and level n ticks item n-2. For
                    // example, "2,4" ticks items 0 and 2.
                    var s_Split = objParamBox.Item("PlanLevel").ToString().Split(new char[] { ',' });
                    for (int i = 0; i <= s_Split.Length - 1; i++)
                    {
                        CBLPlanLevel.Items[s_Split[i].ToMyInteger() - 2].Selected = true;
                    }
                }

                if (objParamBox.Item("OulLevel").ToString() != "")
                {
                    // OulLevel works the same way on CBLOulLevel, so "3" ticks item 1.
                    var s_Split = objParamBox.Item("OulLevel").ToString().Split(new char[] { ',' });
                    for (int i = 0; i <= s_Split.Length - 1; i++)
                    {
                        CBLOulLevel.Items[s_Split[i].ToMyInteger() - 2].Selected = true;
                    }
                }
                CBShowLevel.Checked = objParamBox.Item("DataLevel").ToMyBoolean();

                // Written back into the hidden field so that postbacks and SetGroupOrderSelect see
                // the same order.
                TBGroupFiled.Value = strDefGroupOrder;
                // A past working year gets its whole year as the range, and the current or a later
                // year gets the current month. With intDefYear 112 in a later year, the year part
                // is 2023 and the days are 01/01 and 12/31. In the current year during month 2 of
                // a leap year, the days are 02/1 and 02/29, the last from DaysInMonth.
                // WDateToCDate then converts both strings.
                if (intDefYear < (System.DateTime.Now.Year - 1911))
                {
                    TBBDate.Text = DB.Base.BIZ.BaseBiz.WDateToCDate((intDefYear + 1911).ToString() + "/" + "01" + "/" + "01");
                    TBEDate.Text = DB.Base.BIZ.BaseBiz.WDateToCDate((intDefYear + 1911).ToString() + "/" + "12" + "/" + "31");
                }
                else
                {
                    TBBDate.Text = DB.Base.BIZ.BaseBiz.WDateToCDate((intDefYear + 1911).ToString() + "/" + System.DateTime.Now.Month.ToString("00") + "/" + "1");
                    TBEDate.Text = DB.Base.BIZ.BaseBiz.WDateToCDate((intDefYear + 1911).ToString() + "/" + System.DateTime.Now.Month.ToString("00") + "/" + System.DateTime.DaysInMonth(intDefYear + 1911, System.DateTime.Now.Month).ToString());
                }

                // Adds the working year as the only year entry.
                LoadYearData();

                System.Data.DataTable dtblQuery = null;
                // Mode "2" lists every team and unit; other modes ask only for the session's team
                // and unit. DDLBgtDep is filled here because LoadBizData, LoadPlanData,
                // GetPreviousPlan and LoadPreviousOul read its selected value in one mode or the
                // other.
                if (objParamBox.Get_Mode == "2")
                {
                    dtblQuery = BasicDataDT.GetTeamDT();
                    WebDDListFun.SetItems(ref this.DDLTeamName, ref dtblQuery, "......", null, false, false);
                    dtblQuery = BasicDataDT.GetDepDT();		//DDLBgtDep
                    WebDDListFun.SetItems(ref this.DDLBgtDep, ref dtblQuery, "......", null, false, true);
                }
                else
                {
                    dtblQuery = BasicDataDT.GetTeamDT(null, strDefTeamNo);
                    WebDDListFun.SetItems(ref this.DDLTeamName, ref dtblQuery, null, null, false, false);
                    dtblQuery = BasicDataDT.GetDepDT(null, strDefDepNo);		//DDLBgtDep
                    WebDDListFun.SetItems(ref this.DDLBgtDep, ref dtblQuery, "......", null, false, true);
                }
                dtblQuery = BasicDataDT.GetDepDT();			//DDLWorkDep
                WebDDListFun.SetItems(ref this.DDLWorkDep, ref dtblQuery, "......", null, false, true);

                dtblQuery = BasicDataDT.GetAccKindDT();		//DDLAccKind
                WebDDListFun.SetItems(ref this.DDLAccKind, ref dtblQuery, "......", null, false, true);

                // Budget sources are limited to the working year.
                dtblQuery = BasicDataDT.GetBgtSourceDT(null, intDefYear.ToString(), null, null, 1);		//DDLBgtSource
                WebDDListFun.SetItems(ref this.DDLBgtSource, ref dtblQuery, "......", null, false, true);

                // The order matters: LoadPlanData fills DDLPlan, whose selected value LoadOulData
                // switches on. The OulCode parameter names the outlay to preselect.
                LoadBizData();
                LoadPlanData();
                LoadOulData(objParamBox.Item("OulCode").ToString());
            }
            // Runs on every request, postbacks included, so the two grouping lists always reflect
            // the hidden field.
            this.SetGroupOrderSelect(this.TBGroupFiled.Value);
        }
        #region 分類條件
        /// <summary>
        /// 分類條件
        /// </summary>
        private void SetGroupOrderSelect(string parGroupOrder)
        {
            // Every item first goes back to ListBox2. The loop walks backwards so that RemoveAt
            // doesn't shift indexes still to be visited, which means ListBox2 receives the items
            // in reverse order.
            for (int i = ListBox1.Items.Count - 1; i >= 0; i--)
            {
                ListBox2.Items.Add(this.ListBox1.Items[i]);
                ListBox1.Items.RemoveAt(i);
            }

            // Each character of the order is one item value, and matching items move to ListBox1
            // in string order, so "BA" puts B above A. Characters with no item, and repeated
            // characters whose item has already moved, are skipped because FindByValue returns
            // null.
            if (strDefGroupOrder != null)
            {
                ListItem li = null;
                char[] arrGroup = strDefGroupOrder.ToCharArray();
                for (int i = 0; i <= arrGroup.Length - 1; i++)
                {
                    li = ListBox2.Items.FindByValue(arrGroup[i].ToString());
                    if (li != null)
                    {
                        ListBox1.Items.Add(li);
                        ListBox2.Items.Remove(li);
                    }
                }
            }
        }
        #endregion
        #region 控帳業務
        /// <summary>
        /// Fills the business list with values of the form "version:code", which BtnPrint_Click and
        /// CheckAllInputData split at ':'. Mode "2" filters by the chosen budget unit and other
        /// modes by the session unit; both use the working year.
        /// </summary>
        private void LoadBizData()
        {
            System.Data.DataTable dtblQuery = null;
            if (objParamBox.Get_Mode == "2")
            {
                dtblQuery = BasicDataDT.GetCtrlDepBizDT(" Select Distinct convert(varchar, A.codCodeVer) + ':' + Convert(varchar, A.dpzBizCode) as BizCode, W.BizName ", this.intDefYear, DDLBgtDep.SelectedValue, null, null, null, "1");
                WebDDListFun.SetItems(ref this.DDLBiz, ref dtblQuery, "......", null, false, true);

            }
            else
            {
                dtblQuery = BasicDataDT.GetCtrlDepBizDT(" Select Distinct convert(varchar, A.codCodeVer) + ':' + Convert(varchar, A.dpzBizCode) as BizCode, W.BizName ", this.intDefYear, strDefDepNo, null, null, null, "1");
                WebDDListFun.SetItems(ref this.DDLBiz, ref dtblQuery, "......", null, false, true);
            }
        }
        #endregion
        #region 計劃
        /// <summary>
        /// Binds the plans valid on today's month and day in the working year. For example,
        /// intDefYear 113 on day 7 of month 5 gives "2024/5/7", without zero padding. Mode "2"
        /// skips the unit filter; other modes use DDLBgtDep. GetPreviousPlan then appends
        /// earlier-year plans and the "A" and "B" entries.
        /// </summary>
        private void LoadPlanData()
        {
            string strDate = (intDefYear + 1911) + "/" + System.DateTime.Today.Month + "/" + System.DateTime.Today.Day;
            if (objParamBox.Get_Mode == "2")
            {
                DDLPlan.BindListControl(BaseCodeDT.GetDepPlanDT(null, this.intDefYear, null, null, strDate, "1", ":", false, "2", null, null, false, false));
            }
            else
            {
                DDLPlan.BindListControl(BaseCodeDT.GetDepPlanDT(null, this.intDefYear, this.DDLBgtDep.SelectedValue, null, strDate, "1", ":", false, "2", null, null, false, false));
            }
            GetPreviousPlan();
        }
        #endregion
        #region 科目及其他
        /// <summary>
        /// Fills DDLOul according to the plan choice and preselects parOulCode. The date passed
        /// along is the last day of today's month in the working year; for example, 113 in month 2
        /// gives "2024/02/29".
        /// </summary>
        private void LoadOulData(string parOulCode)
        {
            System.Data.DataTable dtblQuery;
            string strDate = (intDefYear + 1911) + "/" + System.DateTime.Today.Month.ToString("00") + "/" + System.DateTime.DaysInMonth(intDefYear + 1911, System.DateTime.Today.Month);
            int iYear = 0;
            string strPlanCode = "";
            // "B" shows only earlier-year outlays. "A" queries with no plan year or code. Any
            // other value, including no selection, is read as "year:code" and matched as a code
            // prefix, after which earlier-year outlays are appended.
            switch (DDLPlan.SelectedValue)
            {
                case "B":
                    this.DDLOul.Items.Clear();
                    LoadPreviousOul();
                    break;
                case "A":
                    // For "A" the split yields a single part, so iYear stays 0 and strPlanCode
                    // stays empty when the query runs.
                    if (DDLPlan.SelectedValue != "")
                    {
                        string[] arrPlan = null;
                        arrPlan = DDLPlan.SelectedValue.Split(new char[] { ':' });
                        if (arrPlan.Length > 1)
                        {
                            int.TryParse(arrPlan[0], out iYear);
                            strPlanCode = arrPlan[1];
                        }
                    }
                    dtblQuery = BaseCodeDT.GetDepPlanOutlayDT(" DISTINCT  LTRIM(STR(A.codCodeVer))+':'+A.oulOutlayCode as Code, A.oulOutlayCode+ '   '+ A.oulOutlayName as Name ",
                        iYear, null, strPlanCode, null, strDate, null, ":", true, null, null, null, true);
                    WebDDListFun.SetItems(ref this.DDLOul, ref dtblQuery, "......", null, false, false);
                    // Outlay values are "year:code", so the code to preselect is prefixed with the
                    // plan year, or with the working year when no year was parsed. Code X with
                    // iYear 0 and intDefYear 113 is looked up as "113:X".
                    if (parOulCode != null)
                    {
                        ListItemCollection oulItems = this.DDLOul.Items;
                        this.DDLOul.SelectedIndex = WebDDListFun.FindIdx(ref oulItems, (iYear == 0 ? intDefYear.ToString() + ":" + parOulCode : iYear.ToString() + ":" + parOulCode), false);
                    }
                    break;
                default:
                    // A selected value such as "112:A01" gives iYear 112 and strPlanCode "A01".
                    // The "%" added below makes this a prefix match, so codes under A01 are
                    // included. With no selection only "%" is passed.
                    if (DDLPlan.SelectedValue != "")
                    {
                        string[] arrPlan = null;
                        arrPlan = DDLPlan.SelectedValue.Split(new char[] { ':' });
                        if (arrPlan.Length > 1)
                        {
                            int.TryParse(arrPlan[0], out iYear);
                            strPlanCode = arrPlan[1];
                        }
                    }
                    dtblQuery = BaseCodeDT.GetDepPlanOutlayDT(" DISTINCT  LTRIM(STR(A.codCodeVer))+':'+A.oulOutlayCode as Code, A.oulOutlayCode+ '   '+ A.oulOutlayName as Name ",
                        iYear, null, strPlanCode + "%", null, strDate, null, ":", true, null, null, null, true);
                    WebDDListFun.SetItems(ref this.DDLOul, ref dtblQuery, "......", null, false, false);
                    if (parOulCode != null)
                    {
                        ListItemCollection oulItems = this.DDLOul.Items;
                        this.DDLOul.SelectedIndex = WebDDListFun.FindIdx(ref oulItems, (iYear == 0 ? intDefYear.ToString() + ":" + parOulCode : iYear.ToString() + ":" + parOulCode), false);
                    }
                    LoadPreviousOul();
                    break;
            }
        }
        /// <summary>
        /// Adds the outlay codes used by visas whose outlay year precedes the working year, for the
        /// chosen unit outside mode "2". The select list given below is used whole because it
        /// doesn't start with ','. GetFlag 0 adds neither the child-plan join nor the extra Or
        /// clause.
        /// </summary>
        private void LoadPreviousOul()
        {
            // Outlays of earlier-year visas go in without a "year:" prefix, which BtnPrint_Click reads
            // as an earlier-year outlay. The unit is chosen as in GetPreviousPlan.
            System.Data.SqlClient.SqlConnection CN = null;
            System.Data.SqlClient.SqlTransaction TN = null;
            // The name column takes the largest outlay name stored for the visa's outlay year and
            // code. The filter drops visas with an empty outlay code.
            string strSQLQuery = this.GetLastPlanCodeSQL(this.intDefYear, objParamBox.Get_Mode == "2" ? null : this.DDLBgtDep.SelectedValue, null, null, null, null, 0, null,
                " Distinct W.acvOutlayCode, W.acvOutlayCode + '   ' + (Select Max(O.oulOutlayName) From codOutlayCode O Where O.codCodeVer=W.acvOutlayYear And O.oulOutlayCode=W.acvOutlayCode)",
                "W.acvOutlayCode<>''", 0, false, ":");
            System.Data.DataTable dtblQuery = MsDbFun.GetDbTable(strSQLQuery, null, ref CN, ref TN);
            // CN, filled through the ref argument, is closed once the table has been read.
            CN.Close();
            ListItemCollection oulItems = this.DDLOul.Items;
            // Each row's code becomes the item value, and the code plus name becomes its text.
            foreach (System.Data.DataRow dr in dtblQuery.Rows)
            {
                WebDDListFun.AddItem(ref oulItems, dr[0].ToString(), dr[1].ToString());
            }
        }
        #endregion
        #region 計劃獲取
        /// <summary>
        /// Adds plans used by visas with earlier outlay years. WorkYear 0 makes GetLastPlanCodeSQL
        /// take the visa year from WebDateFun.GetWorkCYear, the default column list yields values
        /// like "112:A01", and GetFlag 2 also admits rows through plans under A.
        /// </summary>
        private void GetPreviousPlan()
        {
            System.Data.DataTable dtblQuery = null;
            System.Data.SqlClient.SqlConnection CN = null;
            System.Data.SqlClient.SqlTransaction TN = null;
            string strSQLQuery = null;
            if (objParamBox.Get_Mode == "2")
            {
                strSQLQuery = this.GetLastPlanCodeSQL(0, null, null, null, null, null, 0, null, null, null, 2, false, ":");
            }
            else
            {
                strSQLQuery = this.GetLastPlanCodeSQL(0, this.DDLBgtDep.SelectedValue, null, null, null, null, 0, null, null, null, 2, false, ":");
            }
            dtblQuery = MsDbFun.GetDbTable(strSQLQuery, null, ref CN, ref TN);
            // Each row goes into both DDLOul and DDLPlan with the same value and text.
            for (int i = 0; i <= dtblQuery.Rows.Count - 1; i++)
            {
                ListItemCollection oulItems = this.DDLOul.Items;
                WebDDListFun.AddItem(ref oulItems, dtblQuery.Rows[i][0].ToString(), dtblQuery.Rows[i][1].ToString());
                ListItem li = new ListItem();
                li.Value = dtblQuery.Rows[i][0].ToString();
                li.Text = dtblQuery.Rows[i][1].ToString();
                this.DDLPlan.Items.Add(li);
            }
            ListItem liAllThisYear = new ListItem();
            liAllThisYear.Value = "A";
            liAllThisYear.Text = "全部(本年度)";
            // "A" and "B" go to positions 1 and 2, which keeps item 0, the first bound entry, in
            // front. With no entry at all they are the only two.
            this.DDLPlan.Items.Insert(System.Math.Min(1, this.DDLPlan.Items.Count), liAllThisYear);
            ListItem liAllEarlierYears = new ListItem();
            liAllEarlierYears.Value = "B";
            liAllEarlierYears.Text = "全部(以前年度)";
            this.DDLPlan.Items.Insert(System.Math.Min(2, this.DDLPlan.Items.Count), liAllEarlierYears);
        }
        #endregion
        /// <summary>
        /// Builds the query text without running it: visas joined to their main record and to plan
        /// codes. Values are concatenated into the text. Strings used in LIKE or equality tests
        /// have their single quotes doubled, while LevelStr and Filter are inserted as written.
        /// </summary>
        private string GetLastPlanCodeSQL(int WorkYear, string DepCode, string TeamKind, string OutlayCode, string LevelStr, string DateStr,
                                          int oulYear, string Code, string SelectField, string Filter, int GetFlag, bool FullNameFlag, string JoinCodeFlag)
        {
            string strSQL = null;
            // A SelectField that doesn't start with ',' replaces the whole column list. Null, or a
            // leading ',', keeps the default Code and Name columns, and a leading-comma
            // SelectField is appended as extra columns.
            if (SelectField != null && SelectField.StartsWith(",") == false)
            {
                strSQL = " Select " + SelectField;
            }
            else
            {
                // With a join flag, Code is "year, flag, plan", so ":" gives "112:A01". An empty
                // flag gives the bare plan code.
                if (JoinCodeFlag != "")
                {
                    strSQL = "SELECT DISTINCT LTRIM(STR(A.codCodeVer))+'" + JoinCodeFlag + "'+";
                }
                else
                {
                    strSQL = "SELECT DISTINCT ";
                }
                // With FullNameFlag, the name is prefixed with the parent plan's name from join C,
                // joined by '－', when a parent exists.
                if (FullNameFlag)
                {
                    strSQL += "A.plnPlanCode as Code,A.plnPlanCode +' '+'('+ Convert(varchar(3) ,A.codCodeVer)+'年度)'+CASE WHEN C.plnPlanCode IS NULL THEN A.plnPlanName WHEN C.plnPlanCode IS NOT NULL THEN C.plnPlanName + '－' + A.plnPlanName END As Name ";
                }
                else
                {
                    strSQL += "A.plnPlanCode as Code,A.plnPlanCode +' '+'('+Convert(varchar(3) ,A.codCodeVer)+'年度)'+A.plnPlanName as Name";
                }
                if (SelectField != null)
                {
                    strSQL += SelectField;
                }
            }

            // Only visas whose main-record year is later than their outlay year are kept. A visa
            // matches a plan when its outlay year is 0 or equals the plan's version, and its plan
            // code is empty or starts with the plan's code, so a visa on A0102 matches both A01
            // and A0102.
            strSQL += " FROM actVisa W JOIN actMain M ON M.acmYear=W.acmYear and M.acmNo=W.acmNo And W.acmYear>W.acvOutlayYear JOIN codPlanCode A ON (W.acvOutlayYear=0 or W.acvOutlayYear=A.codCodeVer) AND (W.acvPlanCode='' or  W.acvPlanCode Like A.plnPlanCode+'%')";
            if (GetFlag > 0)
            {
                // B is any longer code under A in the same version; '_%' requires at least one
                // more character. A LevelStr also limits A's level inside this join.
                strSQL += " LEFT OUTER JOIN codPlanCode B ON A.codCodeVer=B.codCodeVer AND B.plnPlanCode LIKE A.plnPlanCode + '_%'";
                if (LevelStr != null)
                {
                    if (StrFun.atoi(LevelStr) != 0)
                    {
                        strSQL += " AND A.plnLevel >=" + StrFun.atoi(LevelStr) + " ";
                    }
                    else
                    {
                        strSQL += " AND A.plnLevel " + LevelStr + " ";
                    }
                }
            }
            if (FullNameFlag)
            {
                // C is the plan directly above A: A's code extends C's code, and A's level is one
                // higher.
                strSQL += " LEFT OUTER JOIN codPlanCode C ON A.codCodeVer=C.codCodeVer AND A.plnPlanCode LIKE C.plnPlanCode + '_%' AND A.plnLevel = C.plnLevel + 1";
            }

            string strSQLQuery = null;
            if (JoinCodeFlag != "")
            {
                int iFilterOy = 0;
                if (Code != null && Code.IndexOf(JoinCodeFlag) >= 0)
                {
                    iFilterOy = StrFun.atoi(Code);
                }
                else if (OutlayCode != null && OutlayCode.IndexOf(JoinCodeFlag) >= 0)
                {
                    iFilterOy = StrFun.atoi(OutlayCode);
                }
                if (iFilterOy != 0)
                {
                    oulYear = iFilterOy;
                }
            }
            // WorkYear 0 means the visa year is derived from DateStr through GetWorkCYear.
            if (WorkYear == 0)
            {
                WorkYear = WebDateFun.GetWorkCYear(DateStr, 0);
            }
            strSQLQuery = " W.acmYear=" + WorkYear;
            // DateStr is either one date or "begin,end". The begin side goes through StrToDate
            // with 1 and the end side with 31, as BtnPrint_Click does with its own dates. A plan
            // must have been created by the end date and must be either not stopped or stopped
            // after the begin date.
            if (DateStr != null)
            {
                string sDteB = null, sDteE = null;
                if (DateStr.IndexOf(",") >= 0)
                {
                    var DateStrSplit = DateStr.Split(new char[] { ',' });
                    sDteB = WebDateFun.StrToDate(DateStrSplit[0], 1);
                    sDteE = WebDateFun.StrToDate(DateStrSplit[1], 31);
                }
                else
                {
                    sDteB = WebDateFun.StrToDate(DateStr, 1);
                    sDteE = WebDateFun.StrToDate(DateStr, 31);
                }
                strSQLQuery = strSQLQuery + "  AND (ISNULL( A.plnCreateDate,'')<='" + sDteE + "' AND ( ISNULL(A.plnStopFlag,'')<>'Y' OR A.plnStopDate>'" + sDteB + "') ";
            }
            if (Code != null)
            {
                // A code holding the flag is matched by the part after the flag, so "112:A01%"
                // becomes LIKE 'A01%'.
                if (JoinCodeFlag != null && Code != null && Code.IndexOf(JoinCodeFlag) >= 0)
                {
                    strSQLQuery = strSQLQuery + " AND A.plnPlanCode Like '" + Code.Split(new string[] { JoinCodeFlag }, StringSplitOptions.None)[1].Replace("'", "''") + "' ";
                }
                else
                {
                    strSQLQuery = strSQLQuery + " AND A.plnPlanCode Like '" + Code.Replace("'", "''") + "' ";
                }
            }
            // A LevelStr that StrFun.atoi reads as non-zero, such as "3", becomes plnLevel >= 3.
            // Anything else is written after plnLevel as it stands, so it must carry its own
            // operator.
            if (LevelStr != null)
            {
                LevelStr = LevelStr.Trim();
                if (StrFun.atoi(LevelStr) != 0)
                {
                    strSQLQuery += " AND A.plnLevel >=" + StrFun.atoi(LevelStr) + " ";
                }
                else
                {
                    strSQLQuery += " AND A.plnLevel " + LevelStr + " ";
                }
            }
            if (DepCode != null)
            {
                // The unit compared is the main record's budget unit, or its work unit when the
                // budget unit is empty or null.
                strSQLQuery += " AND (IsNull(NullIF(M.acmBgtUnitNo,''),acmWorkUnitNo)='" + DepCode.Replace("'", "''") + "')";
            }
            if (OutlayCode != null)
            {
                if (JoinCodeFlag != null && OutlayCode != null && OutlayCode.IndexOf(JoinCodeFlag) >= 0)
                {
                    // Visas with an empty outlay code pass any outlay filter.
                    strSQLQuery += " AND (W.acvOutlayCode='' OR W.acvOutlayCode Like '" + OutlayCode.Split(new string[] { JoinCodeFlag }, StringSplitOptions.None)[1].Replace("'", "''") + "')";
                }
                else
                {
                    strSQLQuery += " AND (W.acvOutlayCode='' OR W.acvOutlayCode Like '" + OutlayCode.Replace("'", "''") + "')";
                }
            }
            if (Filter != null)
            {
                strSQLQuery += " AND " + Filter;
            }

            if (strSQLQuery != null)
            {
                strSQL += " WHERE (" + strSQLQuery + ")";
            }
            else
            {
                strSQL += " WHERE 1=1 ";
            }
            //獲取上一層科目
            if (GetFlag == 2)
            {
                // With GetFlag 2, a row also qualifies when the same conditions hold with A
                // replaced by its child B. This Or sits outside the parenthesised WHERE group.
                strSQL += " Or " + strSQLQuery.Replace(" A.", " B.") + " ";
            }
            else if (GetFlag == 1)
            {
                // GetFlag 1 keeps plans that have no child B or, with FullNameFlag, also those
                // that have a parent C.
                if (FullNameFlag)
                {
                    strSQL += " AND (C.plnPlanCode IS NOT NULL OR B.plnPlanCode IS NULL)";
                }
                else
                {
                    strSQL += " AND B.plnPlanCode IS NULL";
                }
            }
            return strSQL;
        }
        #region 年度下拉框
        /// <summary>
        /// Adds the working year only when the list is empty, so a repeated call doesn't duplicate
        /// the entry.
        /// </summary>
        private void LoadYearData()
        {
            if (DDLAcmYear.Items.Count == 0)
            {
                ListItem lstitem = new ListItem();
                lstitem.Value = intDefYear.ToString();
                lstitem.Text = intDefYear.ToString();
                DDLAcmYear.Items.Add(lstitem);
            }
        }
        #endregion
        /// <summary>
        /// Validates the input, normalises the date boxes, turns the list selections into filter
        /// values and SQL fragments, runs report 51 or 53, and streams the result as an Excel file.
        /// </summary>
        protected void BtnPrint_Click(object sender, System.EventArgs e)
        {
            string strChk = null;
            strChk = CheckAllInputData();
            if (strChk != "OK")
            {
                // Any result other than "OK" is the message to show, and nothing is exported.
                WebMsgBox.Show(strChk);
                return;
            }
            string strWhere = null;
            System.Data.DataTable dtblQuery = null;
            // The start date is optional; a non-empty one is parsed and written back in the format
            // GetDateStr returns.
            TBBDate.Text = WebDateFun.StrToDate(TBBDate.Text, 1);                  //起始日期
            if (TBBDate.Text.Trim() != "")
            {
                System.DateTime dteTDate = System.DateTime.Parse(TBBDate.Text);
                TBBDate.Text = WebDateFun.GetDateStr(dteTDate, true, false);
            }
            // The end date is required: an empty result from StrToDate stops the export with a
            // message.
            TBEDate.Text = WebDateFun.StrToDate(TBEDate.Text, 31);
            if (TBEDate.Text == "")
            {
                WebMsgBox.Show("請輸入正確的截止日期");
                return;
            }
            System.DateTime sEDate = System.DateTime.Parse(TBEDate.Text);
            TBEDate.Text = WebDateFun.GetDateStr(sEDate, true, false);             //截止日期
            int iDteMonth = sEDate.Month;

            //計劃別
            string strBgtKind = null;                                //計劃/其它
            int iOutlayYear = 0;                                  //計畫年度
            string strPlanCode = null;                               //計劃代號
            string sBgtKind = null;
            string strOulCode = null;

            // "A" limits the report to budget kind '0' and "B" to kind '1'. sBgtKind carries the
            // same choice into the report.
            if (DDLPlan.SelectedValue == "A")
            {
                strBgtKind = " IsNull(M.acmBgtKind ,'0') ='0' ";
                sBgtKind = "0";
            }
            else if (DDLPlan.SelectedValue == "B")
            {
                strBgtKind = " IsNull(M.acmBgtKind ,'0') ='1' ";
                sBgtKind = "1";
            }
            else
            {
                if (DDLPlan.SelectedValue != "")
                {
                    // The plan value is "year:code". The year becomes iOutlayYear and the code
                    // becomes strPlanCode.
                    iOutlayYear = DDLPlan.SelectedValue.Split(new char[] { ':' })[0].ToMyInteger();
                    strPlanCode = DDLPlan.SelectedValue.Split(new char[] { ':' })[1];
                }
            }
            // Outlay values containing ':' come from the plan-linked query as "year:code". For "A"
            // the outlay's year overrides; with no plan the year is reset to 0; for a specific
            // plan, the plan's year stays. For example, plan "A" with outlay "113:5010" gives
            // iOutlayYear 113 and strOulCode "5010".
            if (DDLOul.SelectedValue != "")
            {
                if (DDLOul.SelectedValue.IndexOf(":") > 0)
                {
                    if (sBgtKind == "0")
                    {
                        iOutlayYear = DDLOul.SelectedValue.Split(new char[] { ':' })[0].ToMyInteger();
                    }
                    else
                    {
                        if (DDLPlan.SelectedValue == "")
                        {
                            iOutlayYear = 0;
                        }
                    }
                    strOulCode = DDLOul.SelectedValue.Split(new char[] { ':' })[1];
                }
                else
                {
                    // A value without ':' is an earlier-year outlay. With no plan chosen it forces
                    // budget kind '1', and in this branch the year is always reset to 0.
                    if (DDLPlan.SelectedValue == "")
                    {
                        strBgtKind = " IsNull(M.acmBgtKind ,'0') ='1' ";
                        sBgtKind = "1";
                    }
                    iOutlayYear = 0;
                    strOulCode = DDLOul.SelectedValue;
                }
            }
            string strCtrlBiz = null;
            if (DDLBiz.SelectedValue != "")
			{
				// Likewise, a chosen business category sets iOutlayYear from its version, but only
				// for the current year.
				if (sBgtKind == "0"){
					iOutlayYear = DDLBiz.SelectedValue.Split(new char[]{':'})[0].ToMyInteger();
				}
				// strCtrlBiz is the code after ':'.
				strCtrlBiz =  DDLBiz.SelectedValue.Split(new char[]{':'})[1];
			}
            
            string sPlanLevel =null;
            string sOulLevel =null;
            // The ticked level values are joined with commas, so items valued 2 and 4 give "2,4".
            // When nothing is ticked, the strings stay null.
            for (int i = 0; i<CBLPlanLevel.Items.Count;i++)
            {
                if (CBLPlanLevel.Items[i].Selected == true)
                {
                    if (sPlanLevel.ToMyString().Trim() != "")
                    {
                        sPlanLevel = sPlanLevel + ",";
                    }
                    sPlanLevel = sPlanLevel + CBLPlanLevel.Items[i].Value;
                }
            }
            for (int i = 0; i<CBLOulLevel.Items.Count;i++)
            {
                if (CBLOulLevel.Items[i].Selected == true)
                {
                    if (sOulLevel.ToMyString().Trim() != "")
                    {
                        sOulLevel = sOulLevel + ",";
                    }
                    sOulLevel = sOulLevel + CBLOulLevel.Items[i].Value;
                }
            }
            // Ticking the plan-kind or outlay-kind box adds the "門" grouping key once. "AB"
            // becomes "AB門", a value that already holds the key is left alone, and an empty value
            // stays empty because the loop doesn't run.
            if ((CBPlanKind.Checked == true) || (CBOulKind.Checked == true))
            {
                for (int i = 0; i < TBGroupFiled.Value.Length; i++)
                {
                    if (TBGroupFiled.Value.Substring(i, 1) == "門")
                    {
                        break;
                    }
                    if (i == TBGroupFiled.Value.Length - 1)
                    {
                        TBGroupFiled.Value += "門";
                    }
                }
            }
            string sStatus ="";
			//徵簽狀態
            switch (DDLVisa.SelectedValue)
            {
                case "0":
                    if (sStatus != "") sStatus += ",";
                    sStatus += "10,11";
                    break;
                case "1":
                    if (sStatus != "") sStatus += ",";
                    sStatus += "1";
                    break;
                default:
                    break;
            }
            switch (DDLPay.SelectedValue)
            {
                case "0":
                    if (sStatus != "") sStatus += ",";
                    sStatus += "60,70";
                    break;
                case "1":
                    if (sStatus != "") sStatus += ",";
                    sStatus += "6,7";
                    break;
                default:
                    break;
            }
            
            string strSelDetailBgt = "";
            string strSelPlan	= "";
            // Each selected plan except "A" and "B" adds a prefix condition on the visa plan code,
            // plus the outlay year when the value is "year:code". The conditions are joined with
            // Or and wrapped in parentheses. Selecting "112:A01" and "113:B02" gives
            // (EV.acvPlanCode Like 'A01%' AND EV.acvOutlayYear = 112), then Or, then the same for
            // B02 and 113.
            foreach (ListItem li in DDLPlan.Items)
            {
                //處理編製計畫
                if (li.Selected)
                {						
                    if ( li.Value =="A" || li.Value =="B")
                    {
                    }
                    else
                    {
                        if (strSelPlan != "")
                        {
                            strSelPlan += " Or ";
                        }
                        if (li.Value.IndexOf(":") >= 0)
                        {
                            strSelPlan += " (EV.acvPlanCode Like '" + li.Value.Split(new char[] { ':' })[1].Replace("'", "''") + "%'  AND EV.acvOutlayYear = " + li.Value.Split(new char[] { ':' })[0].ToMyInteger() + ") ";
                        }
                        else
                        {
                            strSelPlan += " EV.acvPlanCode Like '" + li.Value.Replace("'", "''") + "%' ";
                        }
                    }
                }
            }
            if (strSelPlan != "")
            {
                if (strSelPlan.ToMyString() !="")
                {
                    strSelPlan = "("+strSelPlan+") ";
                }
            }
            // The plan condition is ANDed onto the budget-kind condition, or stands alone when
            // there is none.
            if (strSelPlan != "")
            {
                if (!string.IsNullOrEmpty(strBgtKind))
                {
                    strBgtKind = strBgtKind + " And "+strSelPlan;
                }
                else
                {
                    strBgtKind +=  strSelPlan;
                }
			}
            // A second copy, with the columns renamed to B.bgtPlanCode and B.bgtOutlayYear and led
            // by " And ", filters the budget detail.
            if (!string.IsNullOrEmpty(strSelPlan))
            {
                strSelDetailBgt = " And " + strSelPlan.Replace("EV.acvPlanCode", "B.bgtPlanCode").Replace("EV.acvOutlayYear", "B.bgtOutlayYear");
            }
            // An empty or non-numeric maximum leaves PageSize at 0.
            int PageSize = 0;
            int.TryParse(TBMaxRec.Text, out PageSize);
            System.Data.IDataParameterCollection parCol = null;
            // Only RptFlag "51" and "53" build a table; for any other flag, dtblQuery is still
            // null when it reaches the export.
            if (this.objParamBox.Item("RptFlag").ToString() == "51" || this.objParamBox.Item("RptFlag").ToString() == "53")
            {
                dtblQuery = ReportsClass.ShowReport51(TBGroupFiled.Value, TBEDate.Text, null, intDefYear, null, iOutlayYear, DDLBgtSource.SelectedValue,
                                                      DDLAccKind.SelectedValue, DDLBgtDep.SelectedValue, DDLWorkDep.SelectedValue, strCtrlBiz, null, strOulCode, TBStaffName.Text.Trim(),
                                                      TBMemo.Text.Trim(), TBPayName.Text.Trim(), TBacmWordNum.Text.Trim(), TBCaseNo.Text.Trim(), CBBidMoney.Checked, CBBidLeft.Checked,
                                                      CBOffSetLeft.Checked, CBCloseLeft.Checked, null, sPlanLevel, sOulLevel,
                                                      2, ref strWhere, parCol, -1, -1, strBgtKind, true, true, true, true, true, CBShowLevel.Checked ? 1 : 0, null, 3, PageSize, true, CBAccNo.Checked ? "1" : "0", sBgtKind, false, sStatus, strSelDetailBgt);
            }

            Response.AppendCookie(new HttpCookie("hdfDownloadToken", hdfDownloadToken.Value));
            // The file name carries the report flag, so flag 51 gives "Report51.xls".
            ExcelHelper.ShowExcelObj.ShowExcel(dtblQuery, "Report" + this.objParamBox.Item("RptFlag").ToString() + ".xls", null, true, null, true, null, 1, 0, "1", null, null, null);
        }
        #region 检查录入数据是否正确
        /// <summary>
        /// Returns "OK" or the message to show; BtnPrint_Click stops on anything else.
        /// </summary>
        private string CheckAllInputData()
        {
            // Outside mode "2", the budget unit, the work unit or the business category must be the
            // user's own unit's. When none matches, this message is returned.
            if (objParamBox.Get_Mode != "2")
            {
                // Both units are compared after Trim. If either one equals the session unit, the
                // check passes straight away.
                if (DDLBgtDep.SelectedValue.Trim() != strDefDepNo.Trim() && DDLWorkDep.SelectedValue.Trim() != strDefDepNo.Trim())
                {
                    if (DDLBiz.SelectedValue != "")
                    {
                        // The business value "version:code" is checked against codCtrlDepBiz for
                        // the session unit; any non-empty result means the category belongs to
                        // that unit.
                        string strSQL = " Select Distinct dpzDepCode From codCtrlDepBiz Where codCodeVer =" + DDLBiz.SelectedValue.Split(new char[] { ':' })[0].ToMyInteger() + " And dpzBizCode ='" + DDLBiz.SelectedValue.Split(new char[] { ':' })[1].Replace("'", "''") + "' And dpzDepCode ='" + strDefDepNo.Replace("'", "''") + "' ";
                        string ReturnValue = null;
                        System.Data.SqlClient.SqlConnection CN = null;
                        ReturnValue = DBSQLTool.GetDBVal(strSQL, ref CN).ToMyString();
                        if (ReturnValue != "")
                        {
                            return "OK";
                        }
                    }
                    return "經費單位、執行單位、控帳業務別，其中一項必須選擇本組室。";
                }
            }
            return "OK";
        }
        #endregion

    }
}
