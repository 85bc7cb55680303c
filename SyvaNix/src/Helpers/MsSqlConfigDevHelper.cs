/*
 * Fills an MS SQL connection view model from a fixed local JSON file. AutoApplyConfig reads the
 * file, picks its Import or Export section, and maps the section's numeric codes onto the
 * connection enums. It then decrypts the password and copies every value onto the view model. A
 * missing view model, missing file, unparsable JSON or absent section returns early and leaves the
 * view model untouched.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Shared.Connections.MsSql;
using SyvaNix.ViewModels.WizardSteps;

namespace SyvaNix.Helpers;

public static class MsSqlConfigDevHelper
{
    private const string _path = @"C:\SyvaNix\devMsSQLConfig.json";

    /// <summary>
    /// source selects the section: true reads Import, false reads Export. A section that is present
    /// overwrites all eight view model properties, even with empty strings, so blank fields in the
    /// file clear what was there.
    /// </summary>
    public static void AutoApplyConfig(MsSqlConfigViewModel viewModel, bool source)
    {
        if (viewModel == null)
            return;

        DevMsSqlConfigFileSection section = ReadConfigFile(source);
        if (section == null)
            return;

        MsSqlConnectionConfig config = MapToConfig(section);
        if (config != null)
        {
            viewModel.Server = config.Server;
            viewModel.Database = config.Database;
            viewModel.IsWindowsAuth = config.AuthenticationMode == MsSqlAuthenticationMode.Windows;
            viewModel.Username = config.Login;
            viewModel.Password = config.Password;
            viewModel.EncryptionMode = config.EncryptionMode;
            viewModel.TrustServerCertificate = config.TrustServerCertificate;
            viewModel.HostNameInCertificate = config.HostNameInCertificate;
        }
    }

    private static DevMsSqlConfigFileSection ReadConfigFile(bool import)
    {
        if (!File.Exists(_path))
            return null;

        // The read sits outside the try below, so an I/O error here reaches the caller; only
        // deserialization errors are turned into null.
        string json = File.ReadAllText(_path);

        DevMsSqlConfigFile configFile;
        try
        {
            // Keys match in any case, comments are skipped and trailing commas are accepted. A
            // JSON null literal deserializes to null and is caught by the check below.
            configFile = JsonSerializer.Deserialize<DevMsSqlConfigFile>(
                json,
                new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    ReadCommentHandling = JsonCommentHandling.Skip,
                    AllowTrailingCommas = true
                });
        }
        catch
        {
            return null;
        }

        if (configFile == null)
            return null;

        DevMsSqlConfigFileSection section = import ? configFile.Import : configFile.Export;

        if (section != null)
            return section;

        return null;
    }

    private static MsSqlConnectionConfig MapToConfig(DevMsSqlConfigFileSection section)
    {
        MsSqlConnectionConfig config = new MsSqlConnectionConfig();

        config.Server = section.Server ?? string.Empty;
        config.Database = section.Database ?? string.Empty;

        // A code of 1 means Windows authentication; 0, a missing key or any other number means SQL
        // authentication.
        switch (section.AuthenticationMode)
        {
            case 1:
                config.AuthenticationMode = MsSqlAuthenticationMode.Windows;
                break;

            default:
                config.AuthenticationMode = MsSqlAuthenticationMode.Sql;
                break;
        }

        // Login and password are kept only for SQL authentication. With Windows authentication
        // both are set to empty even if the file holds them.
        if (config.AuthenticationMode == MsSqlAuthenticationMode.Sql)
        {
            config.Login = section.Login ?? string.Empty;
            config.Password = DecodePassword(section.Password ?? string.Empty);
        }
        else
        {
            config.Login = string.Empty;
            config.Password = string.Empty;
        }

        // 1 gives Optional and 2 gives Strict; anything else, including a missing key read as 0,
        // gives Mandatory.
        switch (section.EncryptionMode)
        {
            case 1:
                config.EncryptionMode = MsSqlEncryptionMode.Optional;
                break;

            case 2:
                config.EncryptionMode = MsSqlEncryptionMode.Strict;
                break;

            default:
                config.EncryptionMode = MsSqlEncryptionMode.Mandatory;
                break;
        }

        // Only the value 1 turns certificate trust on; 0, 2 or a missing key leave it off.
        config.TrustServerCertificate = section.TrustServerCertificate == 1;
        config.HostNameInCertificate = section.HostNameInCertificate ?? string.Empty;

        return config;
    }

    /// <summary>
    /// Reverses Windows DPAPI protection: the Base64 text becomes bytes, which are unprotected for
    /// the current Windows user with no extra entropy and then read as UTF-8. A value protected
    /// under another user account cannot be unprotected here.
    /// </summary>
    private static string DecodePassword(string cipher)
    {
        try
        {
            byte[] encryptedData = Convert.FromBase64String(cipher);
            byte[] plainData = ProtectedData.Unprotect(
                encryptedData,
                null,
                DataProtectionScope.CurrentUser);

            return Encoding.UTF8.GetString(plainData);
        }
        catch
        {
            // Bad Base64 or a failed unprotect gives an empty password instead of an exception, so
            // the password field just comes up blank.
            return string.Empty;
        }
    }

    private class DevMsSqlConfigFile
    {
        public DevMsSqlConfigFileSection Import { get; set; }
        public DevMsSqlConfigFileSection Export { get; set; }
    }

    /// <summary>
    /// The numeric settings are ints, so an absent key deserializes to 0. The mapping reads that 0
    /// as SQL authentication, Mandatory encryption and no certificate trust.
    /// </summary>
    private class DevMsSqlConfigFileSection
    {
        public string Server { get; set; }
        public string Database { get; set; }

        public int AuthenticationMode { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        public int EncryptionMode { get; set; }

        public int TrustServerCertificate { get; set; }
        public string HostNameInCertificate { get; set; }
    }
}
