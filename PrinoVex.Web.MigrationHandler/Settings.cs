/*
 * Holds the settings for each migration route, such as Google to Microsoft or IMAP to Google, and
 * exposes them through static read-only properties. The file next to the executing assembly is
 * decrypted and parsed as JSON into the private SettingJson. This happens once, when the class's
 * static fields are initialized; nothing here reloads it, so later changes to the file are not
 * seen while the process runs. If the file is absent or cannot be loaded, every route uses its
 * default-constructed settings.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.MigrationHandler
{
    public static class Settings
    {
        /// <summary>
        /// Newtonsoft can fill these properties from JSON because of [JsonProperty], while the
        /// private setters keep other code from replacing them. A route missing from the file keeps
        /// the default its initializer built.
        /// </summary>
        private class SettingJson
        {
            [JsonProperty]
            public ModuleMigrationSettings GoogleToGoogle { get; private set; } = new ModuleMigrationSettings();
            [JsonProperty]
            public ModuleMigrationSettings MicrosoftToMicrosoft { get; private set; } = new ModuleMigrationSettings();
            [JsonProperty]
            public ModuleMigrationSettings GoogleToMicrosoft { get; private set; } = new ModuleMigrationSettings();
            [JsonProperty]
            public ModuleMigrationSettings MicrosoftToGoogle { get; private set; } = new ModuleMigrationSettings();
            [JsonProperty]
            public ModuleMigrationSettings MicrosoftToFileSystem { get; private set; } = new ModuleMigrationSettings();
            [JsonProperty]
            public ModuleMigrationSettings GoogleToFileSystem { get; private set; } = new ModuleMigrationSettings();
            [JsonProperty]
            public ModuleMigrationSettings LotusNotesToMicrosoft { get; private set; } = new ModuleMigrationSettings();
            [JsonProperty]
            public ModuleMigrationSettings ExchageToO365 { get; private set; } = new ModuleMigrationSettings();
            [JsonProperty]
            public ModuleMigrationSettings ImapToGoogle { get; private set; } = new ModuleMigrationSettings();
        }
        /// <summary>
        /// The path is joined with a backslash, so it uses the Windows separator.
        /// </summary>
        private static readonly string SettingsJsonPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\prinovex.umc";

        /// <summary>
        /// Static fields are initialized in the order they are declared, so SettingsJsonPath is set
        /// before LoadSettings runs here. Moving this field above the path would leave the path
        /// null while the file is looked up.
        /// </summary>
        private static SettingJson SettingJsonObj = LoadSettings();

        private static SettingJson LoadSettings()
        {
            // This default is built first, so it is returned both when the file does not exist and
            // when decryption or parsing throws.
            SettingJson _SettingJsonObj = new SettingJson();
            try
            {
                if (File.Exists(SettingsJsonPath))
                {
                    // The file is decrypted before it is parsed as JSON. If decryption or parsing
                    // throws, the exception is logged and the defaults built above are returned.
                    _SettingJsonObj =
                        JsonConvert.DeserializeObject<SettingJson>
                            (Helper.DecryptFileContents(SettingsJsonPath));
                }
            }
            catch (Exception ex)
            {
                HandlerBase.HandlerLogger.Error("Settings file not loaded, defaults used: " + SettingsJsonPath, ex);
            }
            return _SettingJsonObj;
        }
        /// <summary>
        /// Each getter reads the one object loaded at startup; callers never see a per-call reload.
        /// </summary>
        public static ModuleMigrationSettings GoogleToGoogle { get { return SettingJsonObj.GoogleToGoogle; } }
        public static ModuleMigrationSettings MicrosoftToMicrosoft { get { return SettingJsonObj.MicrosoftToMicrosoft; } }
        public static ModuleMigrationSettings GoogleToMicrosoft { get { return SettingJsonObj.GoogleToMicrosoft; } }
        public static ModuleMigrationSettings MicrosoftToGoogle { get { return SettingJsonObj.MicrosoftToGoogle; } }
        public static ModuleMigrationSettings MicrosoftToFileSystem { get { return SettingJsonObj.MicrosoftToFileSystem; } }
        public static ModuleMigrationSettings GoogleToFileSystem { get { return SettingJsonObj.GoogleToFileSystem; } }
        public static ModuleMigrationSettings LotusNotesToMicrosoft { get { return SettingJsonObj.LotusNotesToMicrosoft; } }
        public static ModuleMigrationSettings ExchageToO365 { get { return SettingJsonObj.ExchageToO365; } }
        public static ModuleMigrationSettings ImapToGoogle { get { return SettingJsonObj.ImapToGoogle; } }
    }
}
