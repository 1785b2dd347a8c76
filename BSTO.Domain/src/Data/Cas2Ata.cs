/*
 * Entity that pairs a message string with an ATA code and two reference strings, with no logic of
 * its own.
 */
using MathCore.EF7.Enities.Base;

namespace BSTO.Domain.Data
{
    public class Cas2Ata : Entity
    {
        public string Message { get; set; }
        public string Ata { get; set; }
        public string FWS_ref { get; set; }
        public string CMS_ref { get; set; }
    }
}
