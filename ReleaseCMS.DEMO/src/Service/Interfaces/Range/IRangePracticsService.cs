/*
 * Contract for loading a sequence of RangePractics records from a file path.
 */
using System.Collections.Generic;

using ReleaseCMS.DEMO.Classes.Fault.Range.Base;

namespace ReleaseCMS.DEMO.Service.Interfaces.Range;

public interface IRangePracticsService
{
    IEnumerable<RangePractics> LoadDataFromExcel(string FilePath);
}
