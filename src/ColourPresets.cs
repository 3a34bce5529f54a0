/*
 * Builds the list of named colour gradients from a packed string table the first time All is read,
 * then caches it. Each table row is split on '|' into a source, a name and a list of stops. Each
 * stop, written as position@hex, becomes a GradientStop with an opaque ARGB colour. Every later
 * read returns the same cached list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Jalvolix
{
    public static class ColourPresets
    {
        // Source, name and position@hexadecimal stops of each preset.
        static readonly string[] Table = {
            "Perceptual|Viridis|0@440154 0.1137@482979 0.2235@3e4a89 0.3529@2e6d8e 0.5059@20928c 0.5608@1f9f88 0.6039@23a983 0.6667@35b779 0.7373@56c667 0.8157@84d44b 0.9333@d2e21b 0.9647@e7e419 1@fde725",
            "Perceptual|Magma|0@000004 0.051@07061c 0.1137@19103f 0.1843@341069 0.2392@4c117a 0.3176@6b1d81 0.4196@942c80 0.5059@b83779 0.5961@dc4869 0.6863@f4695c 0.7608@fc8c63 0.8667@febf84 1@fcfdbf",
            "Perceptual|Inferno|0@000004 0.0706@0d0829 0.1137@1c0c43 0.1686@340a5f 0.2196@4a0c6b 0.2863@65156e 0.4157@9a2865 0.5608@d04545 0.6745@ef6c23 0.7529@f98e09 0.7882@fc9f07 0.8353@fbb61a 0.8941@f7d340 0.9569@f1f179 1@fcffa4",
            "Perceptual|Plasma|0@0d0887 0.0431@280592 0.1294@4e02a2 0.2471@7d03a8 0.3451@a01a9c 0.5255@d14e72 0.6667@ed7953 0.7922@fca338 0.8863@fdc827 0.9843@f2f227 1@f0f921",
            "Perceptual|Cividis|0@00224e 0.0824@003170 0.0902@013271 0.1098@123570 0.1333@1e3a6f 0.2039@36466c 0.5765@8f8a78 0.702@aea371 0.8039@c9b965 0.9098@e7d150 0.9843@fde334 1@fee838",
            "Diverging|Cool warm|0@3b4cc0 0.1255@6282ea 0.251@8db0fe 0.3765@b9d0f9 0.502@dddcdc 0.5608@ebd3c6 0.6235@f4c5ad 0.6863@f7b194 0.749@f49a7b 0.8431@e57058 0.9373@cb3e38 0.9686@c0282f 1@b40426",
            "Diverging|Red, blue|0@67001f 0.102@b3192c 0.2@d6604d 0.298@f3a481 0.4@fddbc7 0.502@f6f7f7 0.6@d1e5f0 0.698@93c6de 0.8@4393c3 0.898@2267ac 1@053061",
            "Diverging|Brown, teal|0@543005 0.098@8b500a 0.2@bf812d 0.302@dfc37e 0.4@f6e8c3 0.502@f4f5f5 0.6@c7eae5 0.698@81cec2 0.8@35978f 0.898@02675f 1@003c30",
            "Diverging|Spectral|0@9e0142 0.098@d43d4f 0.2@f46d43 0.298@fdad60 0.4@fee08b 0.502@ffffbe 0.6@e6f598 0.702@aadca4 0.8@66c2a5 0.898@3389bd 1@5e4fa2",
            "Diverging|Red, yellow, green|0@a50026 0.098@d62f27 0.2@f46d43 0.298@fdad60 0.4@fee08b 0.498@fffebe 0.6@d9ef8b 0.698@a7d96b 0.8@66bd63 0.898@1b9950 1@006837",
            "Diverging|Purple, orange|0@7f3b08 0.098@b25706 0.2@e08214 0.302@fdb965 0.4@fee0b6 0.502@f6f6f7 0.6@d8daeb 0.702@b1aad1 0.8@8073ac 0.902@532687 1@2d004b",
            "Sequential|Blues|0@f7fbff 0.251@c6dbef 0.3765@9dcae1 0.502@6aaed6 0.6235@4292c6 0.749@2171b5 0.8745@08519c 1@08306b",
            "Sequential|Greens|0@f7fcf5 0.1255@e5f5e0 0.251@c7e9c0 0.3765@a0d99b 0.502@73c476 0.6235@42ab5d 0.8745@006d2c 1@00441b",
            "Sequential|Greys|0@ffffff 0.1255@f0f0f0 0.3725@bebebe 0.502@959595 0.749@525252 0.8745@252525 1@000000",
            "Sequential|Oranges|0@fff5eb 0.1255@fee6ce 0.251@fdd0a2 0.3765@fdae6a 0.498@fd8e3d 0.6235@f16913 0.749@d94801 0.8745@a63603 1@7f2704",
            "Sequential|Reds|0@fff5f0 0.1255@fee0d2 0.2471@fcbca2 0.3765@fc9272 0.498@fb6b4b 0.6235@ef3c2c 0.749@cb181d 0.8745@a50f15 1@67000d",
            "Sequential|Purples|0@fcfbfd 0.1255@efedf5 0.2471@dadaeb 0.3765@bcbddc 0.6235@807dba 1@3f007d",
            "Sequential|Yellow, green, blue|0@ffffd9 0.1255@edf8b1 0.251@c6e9b4 0.3765@7ecdbb 0.498@42b6c4 0.6235@1d91c0 0.749@225ea8 0.8745@253494 1@081d58",
            "Sequential|Yellow, orange, red|0@ffffcc 0.251@fed976 0.3765@feb24c 0.502@fd8c3c 0.6235@fc4f2a 0.7529@e2191c 0.8745@bd0026 1@800026",
            "Landscape|Terrain|0@333399 0.149@0098fe 0.251@01cc66 0.498@fdff99 0.749@805c54 1@ffffff"
        };

        /// <summary>
        /// Cache for All; it stays null until the first read of All fills it.
        /// </summary>
        static List<GradientEntry> all;

        public static IList<GradientEntry> All
        {
            get
            {
                // Later reads hand back this same mutable list instance, so a change one caller
                // makes to it is seen by every other caller.
                if (all != null) return all;
                var list = new List<GradientEntry>();
                foreach (var raw in Table)
                {
                    // Each row must have at least three '|' parts: source, name and stops; nothing
                    // checks the count.
                    var p = raw.Split('|');
                    // Every preset is marked Linear; the table holds no other setting for it.
                    var e = new GradientEntry { Source = p[0], Name = p[1], Linear = true };
                    // RemoveEmptyEntries keeps doubled spaces in the stop list from producing
                    // empty stops.
                    foreach (var w in p[2].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // The text before '@' is the position and the text after it is six hex
                        // digits; a stop without '@' would make Substring fail.
                        var at = w.IndexOf('@');
                        // The invariant culture makes '.' the decimal point under any locale.
                        // Alpha is forced to 0xFF, so "1@fde725" gives Position 1 and Argb
                        // 0xFFFDE725. The cast is unchecked because 0xFF000000 is larger than
                        // int.MaxValue and becomes a negative int.
                        e.Stops.Add(new GradientStop
                        {
                            Position = double.Parse(w.Substring(0, at), CultureInfo.InvariantCulture),
                            Argb = unchecked((int)0xFF000000) |
                                   int.Parse(w.Substring(at + 1), NumberStyles.HexNumber)
                        });
                    }
                    list.Add(e);
                }
                // The assignment fills the cache and returns the list in one step.
                return all = list;
            }
        }
    }
}
