using MvaAppNetFrameworkShared.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace MvaAppNetFrameworkShared.Services
{
    public interface IAarConfigService
    {
        /// <summary>
        /// Null when there is no configuration file.
        /// </summary>
        List<AarConfigurationEntry> ReadCurrentConfiguration();
    }

    /// <summary>
    /// Reads the AAR configuration, a JSON array of entries, from the AAR folder under the common
    /// application data folder.
    /// </summary>
    public class AarConfigService : IAarConfigService
    {
        public static readonly string ConfigurationFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AgentActivationRuntime", "AarConfiguration.json");

        private readonly IFileService _fileService;

        public AarConfigService(IFileService fileService)
        {
            _fileService = fileService;
        }

        public List<AarConfigurationEntry> ReadCurrentConfiguration()
        {
            if (!_fileService.Exists(ConfigurationFilePath))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<List<AarConfigurationEntry>>(_fileService.ReadAllText(ConfigurationFilePath));
        }
    }
}
