/*
 * Fills .xls report templates with NPOI and sends the result to the browser. ExcelRpt must be
 * opened first: OpenExcel loads the template and selects its first sheet, DataTableToExcel repeats
 * the first row holding {@#column} markers once per data row and fills markers elsewhere from the
 * first data row, and OutputExcelFile saves a uniquely named copy and writes it into the current
 * HTTP response. ShowExcelObj.ShowExcel resolves the output folder and template path from app
 * settings and calls these in that order.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace ExcelHelper
{
    /// <summary>
    /// Excel 範本報表：開啟範本(.xls)，以 "{@#欄位}" 標記填入資料，存檔後傳給使用者下載
    /// </summary>
    public class ExcelRpt
    {
        /// <summary>
        /// Group 1 is the column name up to a colon or closing brace, so {@#Amt:x} fills from
        /// column Amt.
        /// </summary>
        private static readonly Regex Marker = new Regex(@"\{@#([^:}]*)(:[^}]*)?\}");
        private HSSFWorkbook _book;
        private string _rptName;
        /// <summary>
        /// Null until OpenExcel runs, so the sheet setters below fail before a template is opened.
        /// </summary>
        private Excel.Worksheet _sheet;

        /// <summary>輸出檔案的資料夾</summary>
        public string OutputFilePath { get; set; }
        public string DataGroupField { get; set; }
        public string SetLastRowQty { get; set; }
        public bool IsDownloadFile { get; set; }

        /// <summary>目前工作表 (Excel.Worksheet)</summary>
        public object GetWorkSheet
        {
            get { return _sheet; }
        }

        public int SetFirstPageNumber
        {
            set
            {
                // PageStart takes effect only when UsePage is set.
                _sheet.Sheet.PrintSetup.UsePage = true;
                _sheet.Sheet.PrintSetup.PageStart = (short)value;
            }
        }

        public string SetCenterFooter
        {
            set { _sheet.Sheet.Footer.Center = value; }
        }

        public void OpenExcel(string FilePath)
        {
            using (FileStream fs = File.OpenRead(FilePath))
            {
                _book = new HSSFWorkbook(fs);
            }
            // Turning backslashes into slashes lets GetFileName strip either kind of folder; the
            // name is reused as the download name and the output file stem.
            _rptName = Path.GetFileName(FilePath.Replace('\\', '/'));
            ChangeCurrentWorkSheet(1);
        }

        /// <summary>切換目前工作表 (第一個為 1)</summary>
        public void ChangeCurrentWorkSheet(int SheetNo)
        {
            // NPOI sheet indexes start at 0, so sheet 1 is index 0.
            _sheet = new Excel.Worksheet(_book.GetSheetAt(SheetNo - 1));
        }

        /// <summary>欄號轉欄名，1 為 "A"</summary>
        public string IntToLetter(int ColNo)
        {
            // NPOI counts columns from 0, so 1 gives "A" and 27 gives "AA".
            return CellReference.ConvertNumToColString(ColNo - 1);
        }

        /// <summary>
        /// 目前工作表第一個含 "{@#欄位}" 的列，每筆資料重複一列填入；其他地方的標記填入第一筆資料
        /// </summary>
        public void DataTableToExcel(DataTable DT, int StartNo, string Option)
        {
            ISheet objSheet = _sheet.Sheet;
            int intMarkRow = -1;
            // The scan stops at the first marker row; missing rows are skipped.
            for (int r = objSheet.FirstRowNum; r <= objSheet.LastRowNum && intMarkRow < 0; r++)
            {
                IRow objRow = objSheet.GetRow(r);
                if (objRow != null && Array.Exists(objRow.Cells.ToArray(), c => c.CellType == CellType.String && Marker.IsMatch(c.StringCellValue)))
                {
                    intMarkRow = r;
                }
            }
            if (intMarkRow < 0)
            {
                return;
            }
            IRow objMark = objSheet.GetRow(intMarkRow);
            if (DT.Rows.Count > 1 && intMarkRow < objSheet.LastRowNum)
            {
                // Rows below the marker move down by one less than the row count, keeping their
                // heights: marker row 5 with 3 data rows sends row 6 to row 8.
                objSheet.ShiftRows(intMarkRow + 1, objSheet.LastRowNum, DT.Rows.Count - 1, true, false);
            }
            // Filled from the last row back, because row 0 reuses the marker row and overwriting
            // it first would erase the markers the other rows read.
            for (int i = DT.Rows.Count - 1; i >= 0; i--)
            {
                IRow objRow = i == 0 ? objMark : objSheet.CreateRow(intMarkRow + i);
                foreach (ICell objMarkCell in objMark.Cells)
                {
                    // Each new row takes the marker row's cell styles; only marker cells receive a
                    // value, so other text stays on the first row alone.
                    ICell objCell = objRow.GetCell(objMarkCell.ColumnIndex) ?? objRow.CreateCell(objMarkCell.ColumnIndex);
                    objCell.CellStyle = objMarkCell.CellStyle;
                    if (objMarkCell.CellType == CellType.String)
                    {
                        Match objMatch = Marker.Match(objMarkCell.StringCellValue);
                        if (objMatch.Success)
                        {
                            // The whole cell becomes the value of the first marker it holds.
                            SetValue(objCell, DT, DT.Rows[i], objMatch.Groups[1].Value);
                        }
                    }
                }
            }
            for (int r = objSheet.FirstRowNum; r <= objSheet.LastRowNum; r++)
            {
                IRow objRow = objSheet.GetRow(r);
                // The filled block is skipped; with no data rows it is empty, so the marker row's
                // own markers are cleared below.
                if (objRow == null || (r >= intMarkRow && r < intMarkRow + DT.Rows.Count))
                {
                    continue;
                }
                foreach (ICell objCell in objRow.Cells)
                {
                    if (objCell.CellType == CellType.String && Marker.IsMatch(objCell.StringCellValue))
                    {
                        // Markers inside text are replaced in place: "Total {@#Amt}" with Amt 100
                        // in the first row becomes "Total 100"; unknown columns and an empty table
                        // give "".
                        objCell.SetCellValue(Marker.Replace(objCell.StringCellValue, m => DT.Rows.Count == 0 || !DT.Columns.Contains(m.Groups[1].Value) ? "" : DT.Rows[0][m.Groups[1].Value].ToString()));
                    }
                }
            }
        }

        private static void SetValue(ICell Cell, DataTable DT, DataRow Row, string ColumnName)
        {
            // A missing column is treated like DBNull and leaves the cell blank.
            object objValue = DT.Columns.Contains(ColumnName) ? Row[ColumnName] : DBNull.Value;
            if (objValue == DBNull.Value)
            {
                Cell.SetCellType(CellType.Blank);
            }
            else if (objValue is string)
            {
                Cell.SetCellValue((string)objValue);
            }
            else
            {
                Cell.SetCellValue(Convert.ToDouble(objValue));
            }
        }

        public void DeleteWorkSheet(string SheetName)
        {
            int intIndex = _book.GetSheetIndex(SheetName);
            // GetSheetIndex gives -1 for an unknown name, which is ignored.
            if (intIndex >= 0)
            {
                _book.RemoveSheetAt(intIndex);
            }
        }

        /// <summary>存到 OutputFilePath，並以範本檔名傳給使用者下載 (Excel 格式)</summary>
        public void OutputExcelFile(string FileFormat)
        {
            // OutputFilePath must end with a separator; the GUID keeps concurrent outputs from
            // overwriting each other.
            string strFile = OutputFilePath + Path.GetFileNameWithoutExtension(_rptName) + "_" + Guid.NewGuid().ToString("N") + ".xls";
            using (FileStream fs = File.Create(strFile))
            {
                _book.Write(fs);
            }
            HttpResponse objResponse = HttpContext.Current.Response;
            objResponse.ClearContent();
            objResponse.ContentType = "application/vnd.ms-excel";
            // The browser sees the template's name, not the unique saved name.
            objResponse.AddHeader("Content-Disposition", "attachment; filename=" + _rptName);
            objResponse.WriteFile(strFile);
            // Response.End ends the request at once, so no code after this call runs.
            objResponse.End();
        }
    }

    /// <summary>
    /// 以範本輸出 DataTable
    /// </summary>
    public class ShowExcelObj
    {
        public static void ShowExcel(DataTable parDT, string parRptName, string parGroupField, bool parDownLoadFlag, string parSortField, bool parDrawFlag, string parPageFormat,
                                     int parBPageNo, int parLastRowQty, string parDTtoExcelFlag, string parExcelPath, string parExcelPathAppSettingName, string parOption)
        {
            HttpServerUtility objServer = HttpContext.Current.Server;
            string strOutput = ConfigurationManager.AppSettings["OutputRptPath"];
            // Without an OutputRptPath setting, files go to TempReport under the current page's
            // folder; the trailing backslash is what OutputExcelFile relies on.
            strOutput = string.IsNullOrEmpty(strOutput) ? objServer.MapPath("./") + @"TempReport\" : objServer.MapPath(strOutput) + @"\";
            Directory.CreateDirectory(strOutput);
            // An explicit path wins; otherwise the named app setting is read, or ExcelRptPath when
            // no name is given.
            string strExcel = parExcelPath ?? ConfigurationManager.AppSettings[parExcelPathAppSettingName ?? "ExcelRptPath"];
            string strTemplate = string.IsNullOrEmpty(strExcel) ? "" : objServer.MapPath(strExcel) + @"\" + parRptName;
            // A missing setting leaves the path empty, which also fails this check.
            if (!File.Exists(strTemplate))
            {
                throw new Exception("找不到Excel範本檔案");
            }
            ExcelRpt objRpt = new ExcelRpt();
            objRpt.OpenExcel(strTemplate);
            objRpt.OutputFilePath = strOutput;
            objRpt.DataGroupField = parGroupField;
            if (parDT != null)
            {
                // A null table leaves the template's markers untouched.
                objRpt.DataTableToExcel(parDT, 1, null);
            }
            objRpt.SetLastRowQty = parLastRowQty.ToString();
            objRpt.IsDownloadFile = parDownLoadFlag;
            objRpt.OutputExcelFile("XLS");
        }
    }
}
