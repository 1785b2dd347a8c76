/*
 * Fills in the parts of a new WordprocessingML package. It builds a font table with three fixed
 * fonts, sets extended (app.xml) properties for an empty one-page document, and stamps the core
 * package properties with the current user and time. It also turns base64 text into a readable
 * stream. Each private static method writes only to the part or package it is given and returns
 * nothing. The namespace URIs, template name and application values come from constants and fields
 * of the class.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.ExtendedProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using Font = DocumentFormat.OpenXml.Wordprocessing.Font;

namespace ReleaseCMS.DEMO.Service.OpenXml;

public partial class WordDocument
{
    public static partial class Generator
    {
        /// <summary>
        /// Replaces any existing Fonts root of the part with entries for Calibri, Times New Roman
        /// and Calibri Light. Each entry carries Panose, charset, family, pitch and signature
        /// values, which a reader uses to match or substitute a font that is not installed.
        /// </summary>
        private static void GenerateFontTable(FontTablePart FontTable)
        {
            FontTable.Fonts = new Fonts(new OpenXmlElement[]
                {
                        new Font( new OpenXmlElement[]
                                {
                                    new Panose1Number() { Val  = "020F0502020204030204"                 },
                                    new FontCharSet()   { Val  = "CC"                                   },
                                    new FontFamily()    { Val  = FontFamilyValues.Swiss                 },
                                    new Pitch()         { Val = FontPitchValues.Variable                },
                                    new FontSignature() 
                                    {
                                        UnicodeSignature0 = "E00002FF",
                                        UnicodeSignature1 = "4000ACFF",
                                        UnicodeSignature2 = "00000001",
                                        UnicodeSignature3 = "00000000",
                                        CodePageSignature0 = "0000019F",
                                        CodePageSignature1 = "00000000" 
                                    }
                                })
                                { Name = "Calibri" },
                        new Font( new OpenXmlElement[]
                                {
                                    new Panose1Number() { Val  = "02020603050405020304"             },
                                    new FontCharSet()   { Val  = "CC"                               },
                                    new FontFamily()    { Val  = FontFamilyValues.Roman             },
                                    new Pitch()         { Val = FontPitchValues.Variable            },
                                    new FontSignature { 
                                        UnicodeSignature0 = "E0002AFF",
                                        UnicodeSignature1 = "C0007841",
                                        UnicodeSignature2 = "00000009",
                                        UnicodeSignature3 = "00000000",
                                        CodePageSignature0 = "000001FF",
                                        CodePageSignature1 = "00000000" 
                                    }
                                })
                                { Name = "Times New Roman" },
                        new Font( new OpenXmlElement[]
                                {
                                    new Panose1Number() { Val  = "020F0302020204030204"             },
                                    new FontCharSet()   { Val  = "CC"                               },
                                    new FontFamily()    { Val  = FontFamilyValues.Swiss             },
                                    new Pitch()         { Val  = FontPitchValues.Variable           },
                                    new FontSignature   { 
                                        UnicodeSignature0 = "A00002EF",
                                        UnicodeSignature1 = "4000207B",
                                        UnicodeSignature2 = "00000000",
                                        UnicodeSignature3 = "00000000",
                                        CodePageSignature0 = "0000019F",
                                        CodePageSignature1 = "00000000" 
                                    }
                                })
                                { Name = "Calibri Light" }
                })
                { 
                    // Lists w14 and w15 as ignorable, so a reader that does not know those
                    // namespaces skips their content instead of rejecting the part. For this to
                    // work, the prefixes and mc must be declared on the same element, which the
                    // calls below do.
                    MCAttributes = new MarkupCompatibilityAttributes { Ignorable = "w14 w15" }
                };

            // The declarations attach to the Fonts element, so they can only be added after it has
            // been assigned. The mc prefix is the one the MCAttributes above depend on.
            FontTable.Fonts.AddNamespaceDeclaration("mc",  c_Namespace_Markup2006);
            FontTable.Fonts.AddNamespaceDeclaration("r",   c_Namespace_Relationships);
            FontTable.Fonts.AddNamespaceDeclaration("w",   c_Namespace_WordPropcessingML6);
            FontTable.Fonts.AddNamespaceDeclaration("w14", c_Namespace_WordML10);
            FontTable.Fonts.AddNamespaceDeclaration("w15", c_Namespace_WordML15);
        }

        /// <summary>
        /// Writes fixed statistics for a blank document: TotalTime and Pages are 1, and the word,
        /// character, line and paragraph counts are 0. Template, Application and ApplicationVersion
        /// come from class values, so editing those changes every generated file.
        /// </summary>
        private static void GenerateExtendedFileProperties(ExtendedFilePropertiesPart ExtendedFileProperties)
        {
            ExtendedFileProperties.Properties = new DocumentFormat.OpenXml.ExtendedProperties.Properties(new OpenXmlElement[] {
            new Template(c_TemplateFileName), 
            new TotalTime(){Text = "1"},
            new Pages(){Text = "1"},
            new Words(){Text = "0"},
            new Characters(){Text = "0"},
            new Application(c_AppType),
            new DocumentSecurity(){Text = "0"},
            new Lines(){Text = "0"},
            new Paragraphs(){Text = "0"},
            new ScaleCrop(){Text = "false"},
            new Company(){Text = ""},
            new LinksUpToDate(){Text = "false"},
            new CharactersWithSpaces(){Text = "0"},
            new SharedDocument(){Text = "false"},
            new HyperlinksChanged(){Text = "false"},
            new ApplicationVersion(s_AppVersion)
        });
            // Declares the vt prefix on the Properties root for the document-property variant
            // types namespace.
            ExtendedFileProperties.Properties.AddNamespaceDeclaration("vt", s_Namespace_PropsVTypes);
        }

        /// <summary>
        /// Sets the core properties of the package. Creator and LastModifiedBy both become the
        /// operating-system user name of the running process. Title, Subject, Keywords and
        /// Description are left empty, and Revision is fixed at "2".
        /// </summary>
        private static void SetPackageProperties(OpenXmlPackage document)
        {
            document.PackageProperties.Creator        = document.PackageProperties.LastModifiedBy      = Environment.UserName;
            document.PackageProperties.Title          = "";
            document.PackageProperties.Subject        = "";
            document.PackageProperties.Keywords       = "";
            document.PackageProperties.Description    = "";
            document.PackageProperties.Revision       = "2";
            // The chained assignment reads DateTime.Now once, so Created and Modified get exactly
            // the same local timestamp.
            document.PackageProperties.Modified       = document.PackageProperties.Created  = DateTime.Now;
        }

        /// <summary>
        /// Decodes the whole base64 string into memory and wraps the bytes in a new MemoryStream
        /// positioned at 0. Invalid base64 makes Convert.FromBase64String throw FormatException,
        /// and null throws ArgumentNullException. The caller owns the returned stream.
        /// </summary>
        private static Stream GetBinaryDataStream(string base64String)
        {
            return new MemoryStream(Convert.FromBase64String(base64String));
        }
    }
}
