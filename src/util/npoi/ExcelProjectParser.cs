using System.Collections.Generic;
using JalvaTor.ST1UZ.models;

namespace JalvaTor.ST1UZ.util.npoi
{
    /// <summary>
    /// Reads a certificate's goods from a spreadsheet: a header row, then one item a row with the
    /// title in column A and the origin in column B.
    /// </summary>
    public class ExcelProjectParser
    {
        private readonly AbstractReader reader;

        public ExcelProjectParser(AbstractReader reader)
        {
            this.reader = reader;
        }

        /// <summary>Adds the items to the certificate; rows without a title are skipped and noted (1-based).</summary>
        public ExcelImportResult PreformParse(Certificate certificate)
        {
            ExcelImportResult result = new ExcelImportResult();
            for (int row = 1; row < reader.GetRowCount(); row++)
            {
                string title = reader.GetCellValue(row, 0);
                if (string.IsNullOrWhiteSpace(title))
                {
                    result.SkippedRows.Add(row + 1);
                    continue;
                }
                CertificateItem item = certificate.AddCertificateItem();
                item.Title = title;
                item.Origin = reader.GetCellValue(row, 1);
                result.ItemCount++;
            }
            return result;
        }
    }

    public class ExcelImportResult
    {
        public int ItemCount;
        public List<int> SkippedRows = new List<int>();
    }
}
