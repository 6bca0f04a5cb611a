// Stand-in for the Excel interop types (Excel itself, a host program, cannot run here): the members that
// ReportsClass calls, working on an NPOI HSSF sheet, so that values, fonts, borders, alignment, row insertion,
// column deletion, merges and column widths land in a real .xls file. Rows and columns are 1-based as in Excel.
using System;
using System.Collections.Generic;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Excel
{
    public enum XlVAlign { xlVAlignCenter = -4108 }

    public enum XlColorIndex { xlColorIndexNone = -4142 }

    public enum XlBorderWeight { xlThin = 2 }

    public enum XlDirection { xlDown = -4121 }

    public class Worksheet
    {
        internal readonly ISheet Sheet;
        // styles made by a change of one property, and fonts, so that a workbook keeps few of them
        private readonly Dictionary<string, ICellStyle> _styles = new Dictionary<string, ICellStyle>();
        private readonly Dictionary<string, IFont> _fonts = new Dictionary<string, IFont>();

        internal Worksheet(ISheet Sheet)
        {
            this.Sheet = Sheet;
        }

        public Range Cells
        {
            get { return new Range(this, 1, 1, 65536, 256); }
        }

        /// <summary>"A1", "B3:D3", "5:5" (rows) or "B:K" (columns)</summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            // Only Cell1 is read and Cell2 is ignored, unlike Excel, where Cell1 and Cell2 are the
            // two corners of the range.
            string[] arrPart = Cell1.ToString().Split(':');
            CellReference objFrom = Parse(arrPart[0]), objTo = Parse(arrPart[arrPart.Length - 1]);
            int intRow1 = objFrom.Row < 0 ? 1 : objFrom.Row + 1, intRow2 = objTo.Row < 0 ? 65536 : objTo.Row + 1;
            int intCol1 = objFrom.Col < 0 ? 1 : objFrom.Col + 1, intCol2 = objTo.Col < 0 ? 256 : objTo.Col + 1;
            return new Range(this, intRow1, intCol1, intRow2, intCol2);
        }

        private static CellReference Parse(string Ref)
        {
            int intRow;
            if (int.TryParse(Ref, out intRow))
            {
                return new CellReference(intRow - 1, -1);
            }
            return Ref.IndexOfAny("0123456789".ToCharArray()) < 0 ? new CellReference(-1, CellReference.ConvertColStringToIndex(Ref)) : new CellReference(Ref);
        }

        internal ICell GetCell(int Row, int Col)
        {
            IRow objRow = Sheet.GetRow(Row - 1) ?? Sheet.CreateRow(Row - 1);
            return objRow.GetCell(Col - 1) ?? objRow.CreateCell(Col - 1);
        }

        /// <summary>The cell's style with one property changed</summary>
        internal void Restyle(ICell Cell, string Change, Action<ICellStyle> Apply)
        {
            string strKey = Cell.CellStyle.Index + "|" + Change;
            ICellStyle objStyle;
            if (!_styles.TryGetValue(strKey, out objStyle))
            {
                objStyle = Sheet.Workbook.CreateCellStyle();
                objStyle.CloneStyleFrom(Cell.CellStyle);
                Apply(objStyle);
                _styles[strKey] = objStyle;
            }
            Cell.CellStyle = objStyle;
        }

        internal IFont GetFont(bool Bold, double Size, string Name)
        {
            string strKey = Bold + "|" + Size + "|" + Name;
            IFont objFont;
            if (!_fonts.TryGetValue(strKey, out objFont))
            {
                objFont = Sheet.Workbook.CreateFont();
                objFont.IsBold = Bold;
                objFont.FontHeightInPoints = Size;
                objFont.FontName = Name;
                _fonts[strKey] = objFont;
            }
            return objFont;
        }
    }

    public class Range
    {
        private readonly Worksheet _sheet;
        private readonly int _row1, _col1, _row2, _col2;

        internal Range(Worksheet Sheet, int Row1, int Col1, int Row2, int Col2)
        {
            _sheet = Sheet;
            _row1 = Row1;
            _col1 = Col1;
            _row2 = Row2;
            _col2 = Col2;
        }

        public Range this[int Row, int Col]
        {
            get { return new Range(_sheet, _row1 + Row - 1, _col1 + Col - 1, _row1 + Row - 1, _col1 + Col - 1); }
        }

        private IEnumerable<ICell> EachCell()
        {
            for (int r = _row1; r <= _row2; r++)
            {
                for (int c = _col1; c <= _col2; c++)
                {
                    yield return _sheet.GetCell(r, c);
                }
            }
        }

        /// <summary>Sets every cell to the text or number</summary>
        public object Value
        {
            set
            {
                foreach (ICell objCell in EachCell())
                {
                    if (value is string)
                    {
                        objCell.SetCellValue((string)value);
                    }
                    else
                    {
                        objCell.SetCellValue(Convert.ToDouble(value));
                    }
                }
            }
        }

        /// <summary>The first cell's text or number (null when empty)</summary>
        public object Value2
        {
            get
            {
                ICell objCell = _sheet.GetCell(_row1, _col1);
                switch (objCell.CellType)
                {
                    case CellType.Numeric:
                        return objCell.NumericCellValue;
                    case CellType.String:
                        return objCell.StringCellValue == "" ? null : objCell.StringCellValue;
                    // Boolean and formula cells read as null here, unlike Excel, which gives their
                    // value.
                    default:
                        return null;
                }
            }
        }

        public Font Font
        {
            get { return new Font(this); }
        }

        public Borders Borders
        {
            get { return new Borders(this); }
        }

        public object HorizontalAlignment
        {
            // Only the centre value centres; any other value gives General, unlike Excel, which
            // also aligns left or right.
            set { Restyle("H" + value, s => s.Alignment = (int)value == (int)XlVAlign.xlVAlignCenter ? NPOI.SS.UserModel.HorizontalAlignment.Center : NPOI.SS.UserModel.HorizontalAlignment.General); }
        }

        public object VerticalAlignment
        {
            // Any value other than centre gives bottom, unlike Excel, which also aligns to the
            // top.
            set { Restyle("V" + value, s => s.VerticalAlignment = (int)value == (int)XlVAlign.xlVAlignCenter ? NPOI.SS.UserModel.VerticalAlignment.Center : NPOI.SS.UserModel.VerticalAlignment.Bottom); }
        }

        public object ColumnWidth
        {
            set
            {
                for (int c = _col1; c <= _col2; c++)
                {
                    _sheet.Sheet.SetColumnWidth(c - 1, (int)(Convert.ToDouble(value) * 256));
                }
            }
        }

        internal void Restyle(string Change, Action<ICellStyle> Apply)
        {
            foreach (ICell objCell in EachCell())
            {
                _sheet.Restyle(objCell, Change, Apply);
            }
        }

        /// <summary>Each cell's font with bold, size or name changed (null keeps it)</summary>
        internal void ChangeFont(object Bold, object Size, object Name)
        {
            foreach (ICell objCell in EachCell())
            {
                IFont objOld = objCell.CellStyle.GetFont(_sheet.Sheet.Workbook);
                IFont objFont = _sheet.GetFont(Bold == null ? objOld.IsBold : Convert.ToBoolean(Bold), Size == null ? objOld.FontHeightInPoints : Convert.ToDouble(Size),
                                               Name == null ? objOld.FontName : Name.ToString());
                _sheet.Restyle(objCell, "Font" + objFont.Index, s => s.SetFont(objFont));
            }
        }

        /// <summary>Inserts empty rows in place of these rows (which move down)</summary>
        public object Insert(object Shift, object CopyOrigin)
        {
            ISheet objSheet = _sheet.Sheet;
            // Shift and CopyOrigin are ignored and whole rows always move down, unlike Excel,
            // which can shift just the range's cells.
            if (_row1 - 1 <= objSheet.LastRowNum)
            {
                objSheet.ShiftRows(_row1 - 1, objSheet.LastRowNum, _row2 - _row1 + 1, true, false);
            }
            return true;
        }

        /// <summary>Deletes these columns; the columns right of them move left</summary>
        public object Delete(object Shift)
        {
            ISheet objSheet = _sheet.Sheet;
            int intCount = _col2 - _col1 + 1;
            for (int r = objSheet.FirstRowNum; r <= objSheet.LastRowNum; r++)
            {
                IRow objRow = objSheet.GetRow(r);
                if (objRow == null)
                {
                    continue;
                }
                // Only the style and numeric or text values move. Other cells arrive empty and
                // column widths stay put, unlike Excel, which moves whole columns.
                for (int c = _col1 - 1; c < objRow.LastCellNum; c++)
                {
                    ICell objFrom = objRow.GetCell(c + intCount);
                    ICell objTo = objRow.GetCell(c);
                    if (objTo != null)
                    {
                        objRow.RemoveCell(objTo);
                    }
                    if (objFrom != null)
                    {
                        objTo = objRow.CreateCell(c);
                        objTo.CellStyle = objFrom.CellStyle;
                        if (objFrom.CellType == CellType.Numeric)
                        {
                            objTo.SetCellValue(objFrom.NumericCellValue);
                        }
                        else if (objFrom.CellType == CellType.String)
                        {
                            objTo.SetCellValue(objFrom.StringCellValue);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>Merges the cells; merged areas that overlap it become one, as in Excel</summary>
        public object Merge(object Across)
        {
            ISheet objSheet = _sheet.Sheet;
            // Across is ignored, so the whole area becomes one merge, unlike Excel, which merges
            // each row on its own when Across is true.
            CellRangeAddress objArea = new CellRangeAddress(_row1 - 1, _row2 - 1, _col1 - 1, _col2 - 1);
            for (int i = objSheet.NumMergedRegions - 1; i >= 0; i--)
            {
                CellRangeAddress objOld = objSheet.GetMergedRegion(i);
                if (objOld.FirstRow <= objArea.LastRow && objArea.FirstRow <= objOld.LastRow && objOld.FirstColumn <= objArea.LastColumn && objArea.FirstColumn <= objOld.LastColumn)
                {
                    objArea = new CellRangeAddress(Math.Min(objOld.FirstRow, objArea.FirstRow), Math.Max(objOld.LastRow, objArea.LastRow),
                                                   Math.Min(objOld.FirstColumn, objArea.FirstColumn), Math.Max(objOld.LastColumn, objArea.LastColumn));
                    objSheet.RemoveMergedRegion(i);
                    i = objSheet.NumMergedRegions;
                }
            }
            if (objArea.NumberOfCells > 1)
            {
                objSheet.AddMergedRegion(objArea);
            }
            return true;
        }
    }

    public class Font
    {
        private readonly Range _range;

        internal Font(Range Range)
        {
            _range = Range;
        }

        public object Size
        {
            set { _range.ChangeFont(null, value, null); }
        }

        public object Bold
        {
            set { _range.ChangeFont(value, null, null); }
        }

        public object Name
        {
            set { _range.ChangeFont(null, null, value); }
        }
    }

    public class Borders
    {
        private readonly Range _range;

        internal Borders(Range Range)
        {
            _range = Range;
        }

        public object LineStyle
        {
            set { Thin(); }
        }

        public object ColorIndex
        {
            // The colour is dropped, unlike Excel, which colours the borders.
            set { }
        }

        public object Weight
        {
            set { Thin(); }
        }

        /// <summary>
        /// LineStyle and Weight both end here: any value draws thin lines on all four edges of
        /// every cell, unlike Excel, where the value picks the style or weight.
        /// </summary>
        private void Thin()
        {
            _range.Restyle("Border", s =>
            {
                s.BorderTop = BorderStyle.Thin;
                s.BorderBottom = BorderStyle.Thin;
                s.BorderLeft = BorderStyle.Thin;
                s.BorderRight = BorderStyle.Thin;
            });
        }
    }
}
