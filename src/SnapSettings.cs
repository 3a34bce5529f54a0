/*
 * Holds the snapping options as DataContract classes: per-guide strength, color, width and line
 * style, group snapping, and the top-level radius with its edge, center, wire and group guides.
 * Each class resets its fields in an OnDeserializing hook, because the data contract serializer
 * does not run field initializers, so members missing from stored data keep their defaults.
 * Validate then clamps the numbers, replaces null guide objects, and normalizes style and color.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Jalvolix
{
  [DataContract]
  public sealed class SnapGuideSettings
  {
    [DataMember] public bool Enabled = true;
    [DataMember] public float Strength = 15;
    [DataMember] public int Argb = Color.Green.ToArgb();
    [DataMember] public float Width = 2; // screen pixels
    [DataMember] public int Style; // 0 solid, 1 dashed, 2 dotted
    internal const float MaxStrength = 150;

    [OnDeserializing]
    private void Defaults(StreamingContext context)
    {
      // Style is not set here; it stays 0, meaning solid, when it is absent from stored data.
      Enabled = true; Strength = 15; Argb = Color.Green.ToArgb(); Width = 2;
    }

    /// <summary>
    /// A non-finite strength becomes the caller's fallback, which matches that guide's default.
    /// Finite strengths are clamped to 0 through 150, and width is clamped to 0.5 through 6 with a
    /// fallback of 2.
    /// </summary>
    internal void Validate(float fallback)
    {
      Strength = SnapSettings.Clamp(Strength, 0, MaxStrength, fallback);
      Width = SnapSettings.Clamp(Width, 0.5F, 6, 2);
      if (Style < 0 || Style > 2) Style = 0;
      // Forces alpha to 255 while keeping the RGB, so a stored color with any transparency is
      // drawn opaque.
      Argb = Color.FromArgb(255, Color.FromArgb(Argb)).ToArgb();
    }
  }

  [DataContract]
  public sealed class GroupSnapSettings
  {
    [DataMember] public bool Enabled = true;
    [DataMember] public float Radius = 600;
    [DataMember] public SnapGuideSettings Edges = new SnapGuideSettings();
    [DataMember] public SnapGuideSettings Centers = new SnapGuideSettings
    { Strength = 5, Argb = Color.Magenta.ToArgb(), Style = 1 };

    [OnDeserializing]
    private void Defaults(StreamingContext context)
    {
      var defaults = new GroupSnapSettings();
      Enabled = defaults.Enabled;
      Radius = defaults.Radius;
      Edges = defaults.Edges;
      Centers = defaults.Centers;
    }

    internal void Validate()
    {
      Radius = SnapSettings.Clamp(Radius, 0, SnapSettings.MaxRadius, 600);
      var defaults = new GroupSnapSettings();
      if (Edges == null) Edges = defaults.Edges;
      if (Centers == null) Centers = defaults.Centers;
      Edges.Validate(15); Centers.Validate(5);
    }

    /// <summary>
    /// Builds SnapSettings for dragging groups. It shares the Edges and Centers objects with this
    /// instance instead of copying them, and turns the wire guide off.
    /// </summary>
    internal SnapSettings ForDrag()
    {
      return new SnapSettings
      {
        Radius = Radius, Edges = Edges, Centers = Centers,
        Wires = new SnapGuideSettings { Enabled = false }
      };
    }
  }

  [DataContract]
  public sealed class SnapSettings
  {
    [DataMember] public float Radius = DefaultRadius;
    [DataMember] public SnapGuideSettings Edges = new SnapGuideSettings();
    [DataMember] public SnapGuideSettings Centers = new SnapGuideSettings
    { Strength = 5, Argb = Color.Magenta.ToArgb(), Style = 1 };
    [DataMember] public SnapGuideSettings Wires = new SnapGuideSettings
    { Strength = 45, Argb = Color.Red.ToArgb(), Style = 1 };
    [DataMember] public GroupSnapSettings Groups = new GroupSnapSettings();
    internal const float DefaultRadius = 5000;
    internal const float MaxRadius = 10000;
    internal const float WireWeight = 3;

    [OnDeserializing]
    private void Defaults(StreamingContext context)
    {
      var defaults = new SnapSettings();
      Radius = defaults.Radius;
      Edges = defaults.Edges;
      Centers = defaults.Centers;
      Wires = defaults.Wires;
      Groups = defaults.Groups;
    }

    /// <summary>
    /// Returns fallback for NaN or infinity and clamps everything else; for example, Clamp(200, 0,
    /// 150, 15) is 150 and Clamp(NaN, 0, 150, 15) is 15.
    /// </summary>
    internal static float Clamp(float value, float min, float max, float fallback)
    {
      return float.IsNaN(value) || float.IsInfinity(value)
        ? fallback : Math.Max(min, Math.Min(max, value));
    }

    public void Validate()
    {
      Radius = Clamp(Radius, 0, MaxRadius, DefaultRadius);
      var defaults = new SnapSettings();
      if (Edges == null) Edges = defaults.Edges;
      if (Centers == null) Centers = defaults.Centers;
      if (Wires == null) Wires = defaults.Wires;
      Edges.Validate(15); Centers.Validate(5); Wires.Validate(45);
      if (Groups == null) Groups = defaults.Groups;
      Groups.Validate();
    }
  }

  internal static class SnapState
  {
    internal static bool Enabled = true;
    internal static SnapSettings Settings = new SnapSettings();
  }
}
