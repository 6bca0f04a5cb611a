/*
 * Drives the report page through Browser against the running stack and checks both the form it
 * renders and the .xls workbook its print button returns. Each test signs in a fresh Browser,
 * opens the page with a query that sets mode, report flag, grouping order and levels, then reads
 * lists with Options or presses BtnPrint. Rows and Cell find data by the header text in the
 * sheet's second row, so the assertions hold whatever the column order.
 */
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using Xunit;
using static MelriNo.Tests.Browser;

namespace MelriNo.Tests
{
    /// <summary>
    /// Shares the one Stack fixture with the collection's other classes, so xUnit runs them one
    /// after another against the same site rather than in parallel.
    /// </summary>
    [Collection("stack")]
    public class FrmPrint01Tests
    {
        private const string Page = "Pla51_RP_Plan51009____.aspx";

        [Fact]
        public void OpensWithListsAndParameters()
        {
            var browser = new Browser().SignIn();
            browser.Open(Page + "?Mode=2&RptFlag=51&GroupOrder=用計&PlanLevel=2,4&OulLevel=3&DataLevel=1");
            // GroupOrder fills ListBox1 in its own order, 用 then 計, and ListBox2 keeps the
            // remaining grouping characters.
            Assert.Equal(new[] { "用", "計" }, browser.Options("ListBox1").Select(o => o.Value));
            Assert.Equal(new[] { "預", "門" }, browser.Options("ListBox2").Select(o => o.Value));
            // The expected boxes put level 2 at index 0, so PlanLevel=2,4 checks _0 and _2,
            // OulLevel=3 checks _1 and DataLevel=1 checks CBShowLevel; the regex only finds
            // checked inside the tag that carries the id.
            Assert.Equal(new[] { true, false, true, false, true, false, true }, new[] { "CBLPlanLevel_0", "CBLPlanLevel_1", "CBLPlanLevel_2", "CBLOulLevel_0", "CBLOulLevel_1", "CBLOulLevel_2", "CBShowLevel" }
                .Select(id => Regex.IsMatch(browser.Page, "id=\"" + id + "\"[^>]*checked")));
            Assert.Equal(new[] { "", "T1", "T2" }, browser.Options("DDLTeamName").Select(o => o.Value));
            Assert.Equal(new[] { "", "S1", "S2" }, browser.Options("DDLBgtSource").Select(o => o.Value));
            Assert.Equal(new[] { "", "1", "2" }, browser.Options("DDLAccKind").Select(o => o.Value));
            Assert.Equal(new[] { "", "115:Z1", "115:Z2" }, browser.Options("DDLBiz").Select(o => o.Value));
            // this year's budgeted outlays, then the earlier-year one without a year
            Assert.Equal(new[] { "", "115:3-1", "115:3-11", "115:3-12", "115:3-2", "115:3-21", "3-11" }, browser.Options("DDLOul").Select(o => o.Value));
            Assert.Contains("114:P-020101", browser.Options("DDLPlan").Select(o => o.Value));

            // a year with no plans at all still offers the two whole-year choices
            browser = new Browser().SignIn(year: "116");
            browser.Open(Page + "?Mode=2&RptFlag=51&GroupOrder=計");
            Assert.Equal(new[] { "A", "B" }, browser.Options("DDLPlan").Select(o => o.Value));
        }

        [Fact]
        public void PrintsOneRowPerGroupWithRates()
        {
            var sheet = Print(new Browser().SignIn(), "Mode=2&RptFlag=51&GroupOrder=計用");
            // Grouping by plan then outlay gives each plan's outlays, then that plan's subtotal
            // with an empty outlay, and last the grand total with both cells empty.
            Assert.Equal(new[] { "P-020101/3-11", "P-020101/3-21", "P-020101/", "P-020102/3-12", "P-020102/", "/" }, Rows(sheet).Select(r => Cell(sheet, r, "計畫") + "/" + Cell(sheet, r, "用途別")));
            int row = Rows(sheet)[0];
            // budget 1200 + 800 + 700 (of 114), visas A001 and A003 (of 114)
            Assert.Equal(new[] { "2700", "2750", "2700", "1400", "1000", "300", "50", "10", "100", "1300" },
                new[] { "預算數", "調整後預算數", "累計分配數", "會簽數", "實支數", "暫付數", "標餘款", "繳回款", "未核銷會簽數", "可動支餘額" }.Select(c => Cell(sheet, row, c)));
            // 執行率 is 實支數 over 預算數, 1000 / 2700 ≈ 0.3704, while 預計執行率 divides 會簽數 by the adjusted
            // budget, 1400 / 2750 ≈ 0.5091; both are compared to ten decimal places.
            Assert.Equal(1000 / 2700.0, double.Parse(Cell(sheet, row, "執行率")), 10);
            Assert.Equal(1400 / 2750.0, double.Parse(Cell(sheet, row, "預計執行率")), 10);
            Assert.Equal(new[] { "10700", "4900", "3500", "500" }, new[] { "預算數", "會簽數", "實支數", "暫付數" }.Select(c => Cell(sheet, Rows(sheet).Last(), c)));
            Assert.Equal("資料期間：中華民國 115年01月01日 至 115年12月31日 ", sheet.GetRow(sheet.LastRowNum - 1).GetCell(0).ToString());

            var browser = new Browser().SignIn();
            browser.Open(Page + "?Mode=2&RptFlag=51&GroupOrder=計用");
            // With an empty end date the post returns HTML instead of a workbook, and Send stores
            // it in Page so the alert can be checked.
            Assert.Equal("text/html", browser.Press("BtnPrint", P("TBEDate", "")).Content.Headers.ContentType.MediaType);
            Assert.Contains("alert('請輸入正確的截止日期');", browser.Page);
        }

        [Fact]
        public void RollsCodesUpToTheirLevelsAndFiltersByStatus()
        {
            var sheet = Print(new Browser().SignIn(), "Mode=2&RptFlag=53&GroupOrder=計&PlanLevel=2&DataLevel=1");
            // PlanLevel=2 rolls every plan code up to its prefix P-02, leaving one row plus the
            // total, and its budget 10700 equals the grand total of the RptFlag=51 report.
            Assert.Equal(new[] { "P-02", "" }, Rows(sheet).Select(r => Cell(sheet, r, "計畫")));
            Assert.Equal(new[] { "10700", "4900" }, new[] { "預算數", "會簽數" }.Select(c => Cell(sheet, Rows(sheet)[0], c)));

            // 未會簽: status 10 or 11, only visa A002
            sheet = Print(new Browser().SignIn(), "Mode=2&RptFlag=51&GroupOrder=計", P("DDLVisa", "0"));
            // Only P-020102 has such a visa, so P-020101 keeps a row showing 0 and the total is
            // 500.
            Assert.Equal(new[] { "P-020101:0", "P-020102:500", ":500" }, Rows(sheet).Select(r => Cell(sheet, r, "計畫") + ":" + Cell(sheet, r, "會簽數")));
        }

        [Fact]
        public void OutsideMode2NeedsTheUsersOwnUnitOrBusiness()
        {
            var browser = new Browser().SignIn("D02");
            browser.Open(Page + "?Mode=1&RptFlag=51&GroupOrder=計");
            Assert.Equal(new[] { "", "D02" }, browser.Options("DDLBgtDep").Select(o => o.Value));
            // Neither the budget unit, the work unit D03 nor a business is the user's unit D02, so
            // the page refuses; TBGroupFiled carries the grouping as moved to 預計.
            var response = browser.Press("BtnPrint", P("DDLWorkDep", "D03"), P("TBGroupFiled", "預計"));
            Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
            Assert.Contains("alert('經費單位、執行單位、控帳業務別，其中一項必須選擇本組室。');", browser.Page);
            // the grouping as moved on the page comes back with it
            Assert.Equal(new[] { "預", "計" }, browser.Options("ListBox1").Select(o => o.Value));

            browser.Open(Page + "?Mode=1&RptFlag=51&GroupOrder=計");
            var sheet = Workbook(browser.Press("BtnPrint", P("DDLWorkDep", "D03"), P("DDLBiz", "115:Z1")), "Report51.xls").GetSheetAt(0);
            Assert.Equal("控帳業務：研究業務", sheet.GetRow(sheet.LastRowNum).GetCell(5).ToString());
        }

        private static ISheet Print(Browser browser, string query, params System.Collections.Generic.KeyValuePair<string, string>[] fields)
        {
            browser.Open(Page + "?" + query);
            // The given fields go first and the whole of year 115 is appended as the date range;
            // the file name comes from RptFlag, so RptFlag=51 expects Report51.xls.
            var changed = fields.Concat(new[] { P("TBBDate", "115/01/01"), P("TBEDate", "115/12/31") }).ToArray();
            return Workbook(browser.Press("BtnPrint", changed), "Report" + Regex.Match(query, "RptFlag=(\\d+)").Groups[1].Value + ".xls").GetSheetAt(0);
        }

        /// <summary>The data rows: from row 3 down to the last row with a figure.</summary>
        private static int[] Rows(ISheet sheet) => Enumerable.Range(2, sheet.LastRowNum - 1).Where(r => Cell(sheet, r, "預算數") != "").ToArray();

        private static string Cell(ISheet sheet, int row, string header)
        {
            // First throws when the header is absent, while a missing row or cell reads as an
            // empty string.
            int col = sheet.GetRow(1).Cells.First(c => c.StringCellValue == header).ColumnIndex;
            return sheet.GetRow(row)?.GetCell(col)?.ToString() ?? "";
        }
    }
}
