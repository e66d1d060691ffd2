using MvaAppApiShared.Settings;

namespace MvaAppNetFrameworkShared.Models
{
    /// <summary>
    /// One entry of the AAR configuration file: an app and the keyword model it uses.
    /// </summary>
    public class AarConfigurationEntry
    {
        public AarApplication Application { get; set; }
        public KeywordActivationModel Model { get; set; }
    }

    public class AarApplication
    {
        public string ApplicationUserModelId { get; set; }
    }
}
