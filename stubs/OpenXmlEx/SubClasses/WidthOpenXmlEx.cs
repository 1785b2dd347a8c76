// Stand-in for OpenXmlEx (package not served here): WidthOpenXmlEx, written from its caller in
// ReleaseCMS.DEMO (AcarsViewModel's report): the width of the columns First..Last (1-based).
namespace OpenXmlEx.SubClasses;

public record WidthOpenXmlEx(uint First, uint Last, double Width);
