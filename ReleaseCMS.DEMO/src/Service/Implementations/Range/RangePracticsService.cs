/*
 * Loads practice records from an Excel workbook with ClosedXML. Every worksheet is read, and each
 * used row after the first two becomes one RangePractics. The results from all sheets are
 * concatenated in sheet order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ClosedXML.Excel;

using Notification.Wpf;

using ReleaseCMS.DEMO.Classes.Fault.Range.Base;
using ReleaseCMS.DEMO.Service.Interfaces.Range;

using FendeVel.Utilities.WPF.Notifications;

namespace ReleaseCMS.DEMO.Service.Implementations.Range;

public class RangePracticsService : IRangePracticsService
{
    public IEnumerable<RangePractics> LoadDataFromExcel(string FilePath)
    {
        // A missing file shows an information notification and returns an empty sequence instead
        // of throwing.
        if (!File.Exists(FilePath))
        {
            Notifier.Show("Не найдена база данных практик", NotifyType.Information, null, null, "",
                NotificationTextTrimType.AttachIfMoreRows, 2, null, null, null, null, null, null, true, null);
            return Enumerable.Empty<RangePractics>();
        }

        var result = new List<RangePractics>();

        // The workbook is disposed when the method returns. This is why rows must be fully
        // converted before that point.
        using var stream = new XLWorkbook(FilePath);
        foreach (var sheet in stream.Worksheets)
            result.AddRange(GetDataFromExcel(sheet));

        return result;
    }

    private static IEnumerable<RangePractics> GetDataFromExcel(IXLWorksheet sheet)
    {
        if (sheet is null)
        {
            throw new ArgumentNullException(nameof(sheet), "Sheet can't be null");
        }

        // RowNumber is 1-based, so this skips rows 1 and 2 of every sheet.
        var rows = sheet.RowsUsed().Where(row => row.RowNumber() > 2);
        var data = rows.Select(row => new RangePractics(row));
        // ToList forces each RangePractics to be built while the workbook is still open.
        return data.ToList();
    }
}
