/*
 * Runs the shared libraries inside the test process, without starting the app. Local settings
 * written by one handler are read back by fresh handlers, and privacy settings go through a
 * registry service. The configuration is parsed from a small in-memory file service, and the
 * keyword model helper is checked field by field.
 */
using MvaAppApiShared.Info;
using MvaAppApiShared.Services;
using MvaAppApiShared.Settings;
using MvaAppNetFrameworkShared.Services;
using MvaAppNetFrameworkShared.Services.WindowsServices;
using MvaAppWinSdkShared.Context;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace Mva.Tests
{
    public class SharedLibrariesTests
    {
        [Fact]
        public void LocalSettingsKeepValuesAndTypesForAFreshHandlerAndGiveTheDefaultWhenUnset()
        {
            // The key is new on each run, so values left in the settings store by earlier runs
            // cannot match by chance; the "Unset" key is never written.
            var key = "Test" + Guid.NewGuid().ToString("N");
            // Each value is written by a handler of its own and read by another, so the asserts
            // show that values live in the store and not in a handler.
            new LocalSettingsHandler().SetValue<uint>(key, 7);
            new LocalSettingsHandler().SetValue(key + "Text", "value");

            var handler = new LocalSettingsHandler();
            Assert.Equal(7u, handler.GetValue<uint>(key));
            // The raw stored value must still be a uint, not converted to another numeric type.
            Assert.IsType<uint>(Windows.Storage.ApplicationData.Current.LocalSettings.Values[key]);
            Assert.Equal("value", handler.GetValue<string>(key + "Text"));
            // An unset key gives the type's default, false here, unless a default is passed, as
            // with 3u below.
            Assert.False(handler.GetValue<bool>(key + "Unset"));
            Assert.Equal(3u, handler.GetValue(key + "Unset", 3u));
        }

        [Fact]
        public void APrivacySettingWrittenIsReadBackPerAppWhereItIsPerApp()
        {
            var service = new PrivacySettingsService(new RegistryService());
            IMvaAppInfo one = new MvaApplicationOneInfo(), two = new MvaApplicationTwoInfo();

            service.MicrophoneAccessForThisDevice = true;
            service.AllowAppsToUseVoiceActivation = false;
            // The two apps get opposite values, so a value stored once for all apps instead of per
            // app fails one of the asserts below.
            service.SetVoiceActivation(one, true);
            service.SetVoiceActivation(two, false);
            service.SetAllowAppToUseMicrophone(one, false);
            service.SetAllowAppToUseMicrophone(two, true);

            Assert.True(service.MicrophoneAccessForThisDevice);
            Assert.False(service.AllowAppsToUseVoiceActivation);
            Assert.True(service.GetVoiceActivation(one));
            Assert.False(service.GetVoiceActivation(two));
            Assert.False(service.GetAllowAppToUseMicrophone(one));
            Assert.True(service.GetAllowAppToUseMicrophone(two));

            // Setting the value back checks that the setter also writes false, not only true.
            service.MicrophoneAccessForThisDevice = false;
            Assert.False(service.MicrophoneAccessForThisDevice);
        }

        /// <summary>
        /// Reports a file only at the configuration path and only once Text is set; ReadAllText
        /// gives Text for any path.
        /// </summary>
        private class ConfigurationFile : IFileService
        {
            public string Text;
            public bool Exists(string path) => Text != null && path == AarConfigService.ConfigurationFilePath;
            public string ReadAllText(string path) => Text;
        }

        [Fact]
        public void TheAarConfigurationGivesEachAppsEntryAndNullWithoutAFile()
        {
            var file = new ConfigurationFile();
            // Text is still null, so Exists is false and the service gives null rather than an
            // empty list.
            Assert.Null(new AarConfigService(file).ReadCurrentConfiguration());

            file.Text = @"[
                { ""Application"": { ""ApplicationUserModelId"": ""One!App"" }, ""Model"": { ""DisplayName"": ""Hey One"", ""Guid"": ""1"", ""CultureInfo"": ""en-US"" } },
                { ""Application"": { ""ApplicationUserModelId"": ""Two!App"" }, ""Model"": { ""DisplayName"": ""Hey Two"", ""Guid"": ""2"", ""CultureInfo"": ""pl-PL"" } } ]";
            var entries = new AarConfigService(file).ReadCurrentConfiguration();

            // The entry is found by its id, so the test does not rely on the order of the list.
            var two = entries.Find(entry => entry.Application.ApplicationUserModelId == "Two!App");
            Assert.Equal("Hey Two", two.Model.DisplayName);
            Assert.Equal(new CultureInfo("pl-PL"), two.Model.CultureInfo);
        }

        [Fact]
        public void AKeywordModelIsInvalidWithoutNameGuidOrCultureAndEqualByItsFields()
        {
            var helper = new KeywordActivationModelHelper();
            // Each call builds a fresh valid model, so every case below changes exactly one field
            // of a valid one.
            Func<KeywordActivationModel> model = () => new KeywordActivationModel { DisplayName = "Hey", Guid = "g", CultureInfo = new CultureInfo("en-US") };

            Assert.False(helper.IsKeywordActivationModelInvalid(model()));
            Assert.True(helper.IsKeywordActivationModelInvalid(null));
            var noName = model(); noName.DisplayName = "";
            var noGuid = model(); noGuid.Guid = null;
            var noCulture = model(); noCulture.CultureInfo = null;
            Assert.All(new[] { noName, noGuid, noCulture }, m => Assert.True(helper.IsKeywordActivationModelInvalid(m)));

            Assert.True(helper.AreEqual(model(), model()));
            Assert.True(helper.AreEqual(null, null));
            Assert.False(helper.AreEqual(model(), null));
            var other = model(); other.CultureInfo = new CultureInfo("de-DE");
            Assert.False(helper.AreEqual(model(), other));
        }

        [Fact]
        public void TheAarServiceIsNotAvailableOnThisHost()
        {
            // A real WindowsServiceController is used, so the result comes from the host's
            // services.
            Assert.False(new AarServiceHandler(new WindowsServiceController()).IsServiceAvailable);
        }
    }
}
