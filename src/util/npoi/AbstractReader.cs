/*
 * Create always returns an NpoiReader. It loads the first sheet once in its constructor, so later
 * row and cell calls only read the loaded sheet.
 */
using System.IO;
using NPOI.SS.UserModel;

namespace JalvaTor.ST1UZ.util.npoi
{
    /// <summary>Reads the cells of a spreadsheet's first sheet as text.</summary>
    public abstract class AbstractReader
    {
        public static AbstractReader Create(FileInfo file)
        {
            return new NpoiReader(file);
        }

        public abstract int GetRowCount();

        public abstract string GetCellValue(int row, int column);
    }

    /// <summary>An .xls or .xlsx workbook read with NPOI.</summary>
    public class NpoiReader : AbstractReader
    {
        private readonly ISheet sheet;
        private readonly DataFormatter formatter = new DataFormatter();

        public NpoiReader(FileInfo file)
        {
            // The stream is closed once the workbook is built from it.
            using (FileStream stream = file.OpenRead())
                sheet = WorkbookFactory.Create(stream).GetSheetAt(0);
        }

        public override int GetRowCount()
        {
            // LastRowNum is 0 both for an empty sheet and for a one-row sheet, so the physical
            // count tells them apart. Rows at indices 0 and 4 give 5, and gaps count as rows.
            return sheet.PhysicalNumberOfRows == 0 ? 0 : sheet.LastRowNum + 1;
        }

        public override string GetCellValue(int row, int column)
        {
            // A missing row or cell reads as "". Other cells are formatted as text by
            // DataFormatter.
            ICell cell = sheet.GetRow(row)?.GetCell(column);
            return cell == null ? "" : formatter.FormatCellValue(cell);
        }
    }
}
