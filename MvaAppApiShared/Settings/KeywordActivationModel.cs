/*
 * A keyword model made of a display name, a GUID string and a culture.
 * KeywordActivationModelHelper validates and compares it.
 */
using System.Globalization;

namespace MvaAppApiShared.Settings
{
    public class KeywordActivationModel
    {
        public string DisplayName { get; set; }
        public string Guid { get; set; }
        public CultureInfo CultureInfo { get; set; }
    }
}
