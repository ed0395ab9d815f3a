/*
 * Holds the action names that requests are dispatched on and reads settings from the application
 * configuration file. A setting that is blank or can't be parsed falls back to its default.
 */
using System.Configuration;

namespace quasazo
{
  public static class ExtensionConfig
  {
    /// <summary>
    /// Each value must exactly match the Action string the extension sends, because Program's
    /// switch compares them directly.
    /// </summary>
    public const string Action_AccessLedgerSupport = "access-ledger-support";
    public const string Action_AccessLedgerAdmin = "access-ledger-admin";
    public const string Action_RetrieveLedgerAdmin = "retrieve-ledger-admin";
    public const string Action_AccessLedgerAuth = "access-ledger-auth";
    public const string Action_AccessRCControlPanel = "access-rc-cp";
    public const string Action_AccessSandpitControlPanel = "access-sandpit-cp";

    public static int DbTimeoutSeconds { get => GetIntSetting("DbTimeoutSeconds", 600); }

    public static string RCControlPanelConnectionString { get => GetConnectionString("belrarix-rc-control-panel-db"); }
    public static string SandpitControlPanelConnectionString { get => GetConnectionString("belrarix-sandpit-control-panel-db"); }

    public static string GetStringSetting(string name, string defaultValue = "")
    {
      string value = ConfigurationManager.AppSettings[name];
      return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
    }

    public static int GetIntSetting(string name, int defaultValue = 0)
    {
      string value = GetStringSetting(name);
      try
      {
        // A missing setting arrives here as "", which int.Parse rejects. So both an absent value
        // and one like "abc" yield the default, 600 for DbTimeoutSeconds.
        return int.Parse(value);
      }
      catch
      {
        return defaultValue;
      }
    }

    public static string GetConnectionString(string settingName)
    {
      // The indexer returns null for an unknown name, so a missing entry throws
      // NullReferenceException here.
      return ConfigurationManager.ConnectionStrings[settingName].ConnectionString;
    }
  }
}
