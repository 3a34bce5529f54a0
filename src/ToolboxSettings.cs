using System.Runtime.Serialization;

namespace Jalvolix
{
  /// <summary>
  /// The user's Jalvolix settings, kept as one JSON file in the data folder. The options dialog,
  /// the theme and the explain dialog edit this object in place and ask for it to be saved.
  /// </summary>
  [DataContract]
  public sealed class ToolboxSettings
  {
    /// <summary>The theme mode as DarkMode.Use last wrote it; null in a file from before modes.</summary>
    [DataMember] public string ThemeMode;
    /// <summary>Written alongside ThemeMode, and read only when a file has no ThemeMode.</summary>
    [DataMember] public bool DarkMode;
    /// <summary>The canvas palette to go back to when leaving dark mode, as skin lines.</summary>
    [DataMember] public string[] LightSkin;
    /// <summary>The Grasshopper Style lines CustomTheme reads and makes.</summary>
    [DataMember] public string[] CustomTheme;

    [DataMember] public bool SnapAlign = true;
    [DataMember] public SnapSettings Snapping = new SnapSettings();
    [DataMember] public bool WireRelease = true;
    [DataMember] public bool CutWires = true;
    [DataMember] public bool RespaceNames = true;
    [DataMember] public float NameSpacing = 40; // canvas units, 0..400 in the options
    [DataMember] public float NameReach = 600; // canvas units, 100..20000 in the options

    /// <summary>"en", "es", or empty to follow the Windows language.</summary>
    [DataMember] public string ExplainLanguage = "";
    [DataMember] public bool ExplainGroups = true;
    [DataMember] public bool ExplainScribbles = true;
    [DataMember] public bool ExplainPanel = true;
    [DataMember] public bool ExplainKeepGroups = true;

    /// <summary>
    /// The mode the settings hold, read from the same value DarkMode.Use writes, so it can never
    /// disagree with it; anything unknown reads as light.
    /// </summary>
    public string Mode
    {
      get { return ThemeModes.Normal(ThemeMode ?? (DarkMode ? ThemeModes.Dark : ThemeModes.Light)); }
    }

    /// <summary>
    /// The serializer skips constructors and initializers, so members missing from a stored file
    /// take the same defaults as a fresh object.
    /// </summary>
    [OnDeserializing]
    private void Defaults(StreamingContext context)
    {
      var defaults = new ToolboxSettings();
      SnapAlign = defaults.SnapAlign;
      Snapping = defaults.Snapping;
      WireRelease = defaults.WireRelease;
      CutWires = defaults.CutWires;
      RespaceNames = defaults.RespaceNames;
      NameSpacing = defaults.NameSpacing;
      NameReach = defaults.NameReach;
      ExplainLanguage = defaults.ExplainLanguage;
      ExplainGroups = defaults.ExplainGroups;
      ExplainScribbles = defaults.ExplainScribbles;
      ExplainPanel = defaults.ExplainPanel;
      ExplainKeepGroups = defaults.ExplainKeepGroups;
    }
  }
}
