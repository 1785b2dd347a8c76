/*
 * Lists two supported languages; each Description holds the hyphenated name, since identifiers
 * cannot contain hyphens.
 */
using System.ComponentModel;

namespace FendeVel.ContainerCore
{
    public enum SupportedLanguages
    {
        [Description("en-Us")] en_Us,
        [Description("ru-Ru")] ru_Ru
    }
}
