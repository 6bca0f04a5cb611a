/*
 * Checks the FrmPrint02.aspx report, whose workbook is a cross table: outlay labels run down
 * column 1 from row 8, and each column from 2 on is labelled by plan, unit and amount kind in rows
 * 5, 6 and 7. Tests press BtnPrint with the amount-kind boxes they want, then read cells by
 * one-based row and column through Text, Outlays and Figures.
 */
using System.Linq;
using NPOI.SS.UserModel;
using Xunit;
using static MelriNo.Tests.Browser;

namespace MelriNo.Tests
{
    [Collection("stack")]
    public class FrmPrint02Tests
    {
        private const string Url = "FrmPrint02.aspx?Mode=2&RptFlag=52";

        [Fact]
        public void OpensWithUnitsAndPlans()
        {
            var browser = new Browser().SignIn();
            browser.Open(Url);
            Assert.Equal(new[] { "", "D01", "D02", "D03" }, browser.Options("DDLBgtDep").Select(o => o.Value));
            // The year's top plan comes first, then the whole-year choices A and B, then the lower
            // plans and last those of year 114.
            Assert.Equal(new[] { "115:P-02", "A", "B", "115:P-0201", "115:P-020101", "115:P-020102", "114:P-02", "114:P-0201", "114:P-020101" },
                browser.Options("DDLPlan").Select(o => o.Value));
            Assert.Contains("value=\"115/12/31\" name=\"TBEDate\"", browser.Page);

            // In Mode 1 the unit list holds only the signed-in unit D02.
            browser.Open("FrmPrint02.aspx?Mode=1&RptFlag=52");
            Assert.Equal(new[] { "", "D02" }, browser.Options("DDLBgtDep").Select(o => o.Value));

            // a year with no plans at all still offers the two whole-year choices
            browser = new Browser().SignIn(year: "116");
            browser.Open(Url);
            Assert.Equal(new[] { "A", "B" }, browser.Options("DDLPlan").Select(o => o.Value));
        }

        [Fact]
        public void PrintsEveryAmountKindPerPlanAndUnit()
        {
            var browser = new Browser().SignIn();
            browser.Open(Url);
            // Naming DDLPlan twice selects two plans; a null value removes CBColMerge from the
            // post, which leaves it unchecked.
            var sheet = Workbook(browser.Press("BtnPrint", P("TBEDate", "115/06/30"), P("DDLPlan", "115:P-020101"), P("DDLPlan", "115:P-020102"),
                P("CBBgt", "on"), P("CBBgtMonth", "on"), P("CBActRP", "on"), P("CBActTP", "on"), P("CBAccRP", "on"), P("CBAccTP", "on"), P("CBColMerge", null)), "Report52.xls").GetSheetAt(0);
            Assert.Equal("115年截至6月實支數", Text(sheet, 2, 1));
            // budget, allocation up to June, visas' actual and advance payments, the accounting system's payments up to 06/30
            Assert.Equal(new double[] { 2000, 1200, 600, 300, 600, 250 }, Figures(sheet, "3-11 辦公費", "材料研究", "研究室"));
            // the accounting system's payment of another unit under the same plan
            Assert.Equal(new double[] { 0, 0, 0, 0, 80, 0 }, Figures(sheet, "3-11 辦公費", "材料研究", "資訊室"));
            Assert.Equal(new double[] { 5000, 5000, 0, 0, 0, 0 }, Figures(sheet, "3-21 資訊設備", "材料研究", "研究室"));
            // Subtotals add the outlay rows: budget 2000 + 5000 = 7000 and allocation 1200 + 5000
            // = 6200.
            Assert.Equal(new double[] { 7000, 6200, 600, 300, 600, 250 }, Figures(sheet, "小計", "材料研究", "研究室"));
            Assert.Equal(new double[] { 3000, 3000, 0, 200, 0, 0 }, Figures(sheet, "3-1 業務費", "能源研究", "小計"));
            // The grand total adds the other plan and unit: 7000 + 3000 = 10000 budget, 300 + 200
            // = 500 advances and 600 + 80 = 680 payments.
            Assert.Equal(new double[] { 10000, 9200, 600, 500, 680, 250 }, Figures(sheet, "小計", "合計", "合計"));
            Assert.Equal(new[] { "科學研究", "基礎研究" }, new[] { Text(sheet, 3, 2), Text(sheet, 4, 2) });
        }

        [Fact]
        public void DropsZeroRowsAndMergesHeaders()
        {
            var browser = new Browser().SignIn();
            browser.Open(Url);
            // Without CBDelOulMoneyZero an outlay with no amount, such as 3-12, keeps its row, and
            // with merging off no cells are merged.
            var sheet = Workbook(browser.Press("BtnPrint", P("DDLPlan", "115:P-020101"), P("CBActRP", "on"), P("CBColMerge", null)), "Report52.xls").GetSheetAt(0);
            Assert.Contains("3-12 旅運費", Outlays(sheet));
            Assert.Equal(0, sheet.NumMergedRegions);

            browser.Open(Url);
            sheet = Workbook(browser.Press("BtnPrint", P("DDLPlan", "115:P-020101"), P("CBActRP", "on"), P("CBDelOulMoneyZero", "on"), P("CBColMerge", "on")), "Report52.xls").GetSheetAt(0);
            Assert.Equal(new[] { "小計", "3-1 業務費", "3-11 辦公費", "3-2 設備費", "3-21 資訊設備" }, Outlays(sheet));
            var merged = Enumerable.Range(0, sheet.NumMergedRegions).Select(i => sheet.GetMergedRegion(i).FormatAsString()).ToList();
            // B3:C3 joins a heading across two columns, and D3:D6 joins one column down header
            // rows 3 to 6.
            Assert.Contains("B3:C3", merged);
            Assert.Contains("D3:D6", merged);

            // an accounting entry whose plan has no name this year leaves its header cell empty
            browser.Open(Url);
            sheet = Workbook(browser.Press("BtnPrint", P("TBEDate", "115/12/31"), P("DDLPlan", "A"), P("CBAccRP", "on"), P("CBColMerge", "on")), "Report52.xls").GetSheetAt(0);
            Assert.Equal(new[] { "", "研究室" }, new[] { Text(sheet, 5, 7), Text(sheet, 6, 7) });
        }

        [Fact]
        public void WithoutAmountKindShowsMessage()
        {
            var browser = new Browser().SignIn();
            browser.Open(Url);
            // No amount-kind box is checked on the page as opened, so the print stops with an
            // alert instead of a workbook.
            var response = browser.Press("BtnPrint", P("DDLPlan", "A"));
            Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
            Assert.Contains("alert('請至少勾選一個金額種類');", browser.Page);

            browser.Open(Url);
            Assert.Equal("text/html", browser.Press("BtnPrint", P("TBEDate", ""), P("CBBgt", "on")).Content.Headers.ContentType.MediaType);
            Assert.Contains("alert('請輸入正確的截止日期');", browser.Page);
        }

        /// <summary>
        /// Converts one-based row and column to NPOI's zero-based indices; a missing row or cell
        /// reads as empty.
        /// </summary>
        private static string Text(ISheet sheet, int row, int col) => sheet.GetRow(row - 1)?.GetCell(col - 1)?.ToString() ?? "";

        /// <summary>
        /// Range(8, LastRowNum - 6) yields one-based rows 8 to LastRowNum + 1, that is zero-based 7
        /// up to the last row; with LastRowNum 12 it gives rows 8 to 13.
        /// </summary>
        private static string[] Outlays(ISheet sheet) => Enumerable.Range(8, sheet.LastRowNum - 6).Select(r => Text(sheet, r, 1)).ToArray();

        /// <summary>The six amount kinds of one outlay row under a plan and unit column, in the order of the check boxes.</summary>
        private static double[] Figures(ISheet sheet, string outlay, string plan, string unit)
        {
            int row = Enumerable.Range(8, sheet.LastRowNum - 6).First(r => Text(sheet, r, 1) == outlay);
            return new[] { "預算數", "累計分配數", "動支實支數", "動支暫付數", "實支數", "暫付數" }.Select(kind =>
            {
                // Scans columns from 2, past the outlay labels, for the one whose three header
                // cells all match; First throws when none does.
                int col = Enumerable.Range(2, sheet.GetRow(6).LastCellNum).First(c => Text(sheet, 5, c) == plan && Text(sheet, 6, c) == unit && Text(sheet, 7, c) == kind);
                // NumericCellValue needs a numeric cell, so a text cell here fails the test.
                return sheet.GetRow(row - 1).GetCell(col - 1).NumericCellValue;
            }).ToArray();
        }
    }
}
