namespace ReleaseCMS.DEMO.Service.OpenXml;

/// <summary>
/// Main part of the Word document generator: the namespaces and application values its part
/// fillers write.
/// </summary>
public partial class WordDocument
{
    private const string c_Namespace_Markup2006 = "http://schemas.openxmlformats.org/markup-compatibility/2006";
    private const string c_Namespace_Relationships = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private const string c_Namespace_WordPropcessingML6 = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    private const string c_Namespace_WordML10 = "http://schemas.microsoft.com/office/word/2010/wordml";
    private const string c_Namespace_WordML15 = "http://schemas.microsoft.com/office/word/2012/wordml";
    private const string c_TemplateFileName = "Normal.dotm";
    private const string c_AppType = "Microsoft Office Word";
    private static readonly string s_AppVersion = "16.0000";
    private static readonly string s_Namespace_PropsVTypes = "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes";

    /// <summary>The generator holds no open document, so there is nothing to release.</summary>
    public void Dispose() { }
}
