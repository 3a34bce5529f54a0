/*
 * Builds two static lookup tables from the pipe-separated text embedded below and answers queries
 * against them. Nouns holds English and Spanish forms of parameter nouns. The entries table holds
 * one description per operation: phrase templates with slots, short titles, a default output noun
 * and per-output nouns. The static constructor fills both tables before any member is used. Find
 * maps an OpNode to an entry by name, subcategory and plugin. NounOfType reduces a type name to a
 * noun key, and NounOf turns such a key into a Noun, falling back to the "data" noun for unknown
 * or null keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jalvolix
{
    /*
        The curated action library.

        One row per operation:  name[@subcategory]|weight|en|es|title en|title es|output|outputs

        slots:   {*Vertices} optional            {+Plane} required
        text in [ ] is only used when its slot has something to say
        outputs:  Normal=normal;Tangents=tangent;Spiral=item    (omitted = the output noun)
        output '=' means the node changes what it already receives

        Entries are matched on name and subcategory, nouns on the name GH stores.
    */
    public static class OpKnowledge
    {
        /* ============================================================
              NOUNS — the name GH stores for a parameter
           ============================================================ */

        public sealed class Noun
        {
            /// <summary>
            /// These forms carry no article; a phrase adds one where it needs it.
            /// </summary>
            public string EnOne, EnMany, EsOne, EsMany;   // forms in a phrase: "the curves"
            /// <summary>
            /// Each bare form falls back to the matching "One" form when the row leaves its column
            /// empty or omits it. The number row sets EnBare to "computed values", while the point
            /// row leaves EnBare as "point".
            /// </summary>
            public string EnBare, EsBare;                 // bare forms in a sentence
            /// <summary>
            /// Feminine is set only by an "f" in the gender column, so "m" or anything else reads
            /// as masculine. Geometry is set only by a "g" in the next column; scalar nouns such as
            /// number, length or index leave it empty.
            /// </summary>
            public bool Feminine, Geometry;
        }

        /// <summary>
        /// The table is keyed by the first column of NounTable and compared without regard to case,
        /// so "Brep" and "brep" find the same noun. The static constructor fills it.
        /// </summary>
        public static readonly Dictionary<string, Noun> Nouns;

        /// <summary>
        /// Columns are key, English singular, English plural, Spanish singular, Spanish plural,
        /// gender, geometry flag, and optionally English and Spanish bare forms. Rows with fewer
        /// than six columns are skipped, which is how the blank first and last lines drop out. For
        /// "length|length|lengths|longitud|longitudes|f||length|su longitud", Feminine is true,
        /// Geometry is false and EsBare is "su longitud".
        /// </summary>
        private const string NounTable =
@"
point|point|points|punto|puntos|m|g
curve|curve|curves|curva|curvas|f|g
circle|circle|circles|círculo|círculos|m|g
line|line|lines|línea|líneas|f|g
polyline|polyline|polylines|polilínea|polilíneas|f|g
rectangle|rectangle|rectangles|rectángulo|rectángulos|m|g
polygon|polygon|polygons|polígono|polígonos|m|g
arc|arc|arcs|arco|arcos|m|g
ellipse|ellipse|ellipses|elipse|elipses|f|g
segment|segment|segments|segmento|segmentos|m|g
contour|contour|contours|curva de nivel|curvas de nivel|f|g
surface|surface|surfaces|superficie|superficies|f|g
brep|Brep|Breps|brep|breps|m|g
mesh|mesh|meshes|malla|mallas|f|g
box|box|boxes|caja|cajas|f|g
cell|cell|cells|celda|celdas|f|g
geometry|geometry|geometry|geometría|geometrías|f|g
edge|edge|edges|arista|aristas|f|g
face|face|faces|cara|caras|f|g
centroid|centroid|centroids|centroide|centroides|m|g
centre|centre|centres|centro|centros|m|g
number|number|numbers|número|números|m||computed values|valores calculados
integer|integer|integers|entero|enteros|m||computed values|valores calculados
domain|domain|domains|dominio|dominios|m|
boolean|true/false value|true/false values|booleano|booleanos|m|
text|text|texts|texto|textos|m|
colour|colour|colours|color|colores|m|
vector|vector|vectors|vector|vectores|m|
normal|normal|normals|normal|normales|f|
tangent|tangent|tangents|tangente|tangentes|f|
plane|plane|planes|plano|planos|m|
frame|frame|frames|plano|planos|m|
transform|transformation|transformations|transformación|transformaciones|f|
length|length|lengths|longitud|longitudes|f||length|su longitud
area|area|areas|área|áreas|f||area|su área
volume|volume|volumes|volumen|volúmenes|m||volume|su volumen
distance|distance|distances|distancia|distancias|f||distance|la distancia
index|index|indices|índice|índices|m||index|el índice
parameter|parameter|parameters|parámetro|parámetros|m||parameter|el parámetro
x|X value|X values|valor de X|valores de X|m||X|X
y|Y value|Y values|valor de Y|valores de Y|m||Y|Y
z|Z value|Z values|valor de Z|valores de Z|m||Z|Z
xaxis|X axis|X axes|eje X|ejes X|m||X axis|eje X
yaxis|Y axis|Y axes|eje Y|ejes Y|m||Y axis|eje Y
zaxis|Z axis|Z axes|eje Z|ejes Z|m||Z axis|eje Z
value|value|values|valor|valores|m|
data|item|items|elemento|elementos|m|
";

        /* ============================================================
              entries
           ============================================================ */

        public sealed class Entry
        {
            /// <summary>
            /// Name is the part of the first column before '@' and Sub the part after it. For
            /// "Project@Affine" that gives Name "Project" and Sub "Affine". Sub stays null when the
            /// row has no '@'.
            /// </summary>
            public string Name, Sub;
            /// <summary>
            /// The table row carries exactly one character here, so weights from the table run from
            /// 0 to 9. The two plugin entries built in Find use 3 and 1.
            /// </summary>
            public int Weight;
            /// <summary>
            /// The templates are stored exactly as written, with their {*…}, {+…} slots and [ ]
            /// optional parts unexpanded; nothing in this class fills them.
            /// </summary>
            public string En, Es;                       // the phrase
            public string TitleEn, TitleEs;             // the short title
            /// <summary>
            /// Maps an output parameter's name to a noun key, ignoring case. For Divide Curve,
            /// "Tangents" maps to "tangent" and "Parameters" to "parameter". The map is empty when
            /// the row's last column is empty.
            /// </summary>
            public readonly Dictionary<string, string> Outs =
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Either a noun key used for outputs not named in Outs, or "=" for nodes that pass on
            /// a changed version of what they receive. The Deconstruct@Point row uses "z".
            /// </summary>
            public string Out;
        }

        /// <summary>
        /// Keyed by the whole first column, '@' part included, so "Project" and "Project@Affine"
        /// are separate keys. Case is ignored on lookup.
        /// </summary>
        private static readonly Dictionary<string, Entry> entries;

        /// <summary>
        /// Nouns are parsed before entries. Each table is read once, when the class is first
        /// touched, and any exception here would surface as a type-initialisation failure on that
        /// first use.
        /// </summary>
        static OpKnowledge()
        {
            Nouns = new Dictionary<string, Noun>(StringComparer.OrdinalIgnoreCase);
            // Splitting on '\n' alone leaves a trailing '\r' on each line if the source has CRLF
            // endings. The Trim on the next line removes it along with indentation.
            foreach (string line in NounTable.Split('\n'))
            {
                string[] c = line.Trim().Split('|');
                // Blank lines trim to "" and split into a single field, so this length check is
                // what skips them.
                if (c.Length < 6) continue;
                // Assigning through the indexer means a later row with the same key replaces an
                // earlier one instead of throwing.
                Nouns[c[0]] = new Noun
                {
                    EnOne = c[1], EnMany = c[2], EsOne = c[3], EsMany = c[4],
                    Feminine = c[5] == "f",
                    Geometry = c.Length > 6 && c[6] == "g",
                    EnBare = c.Length > 7 && c[7].Length > 0 ? c[7] : c[1],
                    EsBare = c.Length > 8 && c[8].Length > 0 ? c[8] : c[3]
                };
            }

            // Case-insensitive like Nouns, so a node name that differs only in case still finds
            // its entry.
            entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            foreach (string raw in EntryTable.Split('\n'))
            {
                // Trimming before Fields matters because Fields scans for "|digit|" from the first
                // character and keeps whatever precedes it as the name.
                string line = raw.Trim();
                if (line.Length == 0) continue;
                // Fields returns null for rows with no "|digit|" marker or with fewer than five
                // columns after it, and the next line skips those rows silently.
                string[] c = Fields(line);
                if (c == null) continue;
                string name = c[0], sub = null;
                // Only an '@' after the first character splits off a subcategory. A name starting
                // with '@' is kept whole and Sub stays null.
                int at = name.IndexOf('@');
                if (at > 0) { sub = name.Substring(at + 1); name = name.Substring(0, at); }
                // Column 6 becomes Out. int.Parse receives the single character that Fields
                // already checked with char.IsDigit.
                var e = new Entry
                {
                    Name = name, Weight = int.Parse(c[1], CultureInfo.InvariantCulture),
                    En = c[2], Es = c[3], TitleEn = c[4], TitleEs = c[5], Out = c[6]
                };
                // Sub is set only when an '@' part was found, so an entry without one keeps null,
                // which Find reads as "any subcategory".
                if (sub != null) e.Sub = sub;
                // c[7] holds everything after the output column, re-joined, and is split into
                // Name=noun pairs on ';'. An empty column yields one empty piece, and that piece
                // adds nothing.
                if (c.Length > 7)
                    foreach (string o in c[7].Split(';'))
                    {
                        // Pieces with no '=' or with '=' as their first character are ignored.
                        // Trimming both sides lets pairs carry spaces around '=' or ';'.
                        int eq = o.IndexOf('=');
                        // If a key repeats within a row, the later pair wins.
                        if (eq > 0) e.Outs[o.Substring(0, eq).Trim()] = o.Substring(eq + 1).Trim();
                    }
                // The dictionary key is the untrimmed-for-'@' first column, not e.Name. An entry
                // with a subcategory can be found by "Name@Sub" and by the containment scan in
                // Find.
                entries[c[0]] = e;
            }
        }

        /*
            The table's fields are separated by '|' — a character that also names a
            node in this library ("Brep | Brep", "Curve | Plane"). The name ends where
            the weight begins: one digit with a '|' on each side.
        */
        private static string[] Fields(string line)
        {
            // The scan stops two characters short of the end so that line[i + 2] stays in range.
            // The first marker from the left decides where the name ends, so a name may contain
            // '|' only when no digit follows it. "Collision One|Many" works because 'M' is not a
            // digit.
            for (int i = 0; i < line.Length - 2; i++)
                if (line[i] == '|' && char.IsDigit(line[i + 1]) && line[i + 2] == '|')
                {
                    // Splitting the remainder splits the phrase columns too. Neither phrase nor
                    // title may contain '|' without shifting the later columns.
                    string[] rest = line.Substring(i + 3).Split('|');
                    // Five columns are required: English phrase, Spanish phrase, English title,
                    // Spanish title and output. A row with fewer is dropped entirely.
                    if (rest.Length < 5) return null;
                    // The weight is the one character between the pipes, so "|12|" would never
                    // match and a two-digit weight cannot be written.
                    var f = new List<string> { line.Substring(0, i).Trim(), line.Substring(i + 1, 1) };
                    f.AddRange(rest.Take(5));
                    // Everything past the output column is re-joined with '|', so the outputs list
                    // survives as one string. Rows end in '|', so "…|circle|" yields an empty
                    // sixth piece and an empty string here.
                    f.Add(rest.Length > 5 ? string.Join("|", rest.Skip(5)) : "");
                    // A non-null result always has eight elements: name, weight, four texts,
                    // output and outputs. The caller's c.Length > 7 test therefore holds for every
                    // row that reaches it.
                    return f.ToArray();
                }
            return null;
        }

        /// <summary>
        /// Checks run in a fixed order: null node, the two plugin overrides, the exact
        /// "Name@SubCategory" key, the plain name, then a scan for a table subcategory contained in
        /// the node's. The first hit wins.
        /// </summary>
        public static Entry Find(OpNode node)
        {
            // A null node returns null, the same result a node with no entry gets, so callers see
            // one "nothing known" value for both.
            if (node == null) return null;

            /* ------------------------------------------------------------
                  NODES THAT SHARE A NAME WITH A CATALOGUE ENTRY
               ------------------------------------------------------------
                  A plugin's Offset Brep offsets the surfaces of a brep,
                  not the brep itself.
               ------------------------------------------------------------ */
            if (string.Equals(node.Name, "Offset Brep", StringComparison.OrdinalIgnoreCase)
                && (node.Plugin ?? "").IndexOf("Flexibility", StringComparison.OrdinalIgnoreCase) >= 0)
                return new Entry
                {
                    Name = node.Name, Weight = 3, Out = "brep",
                    En = "offsets the surfaces of {+Brep}[ by {Distance}]",
                    Es="desplaza las superficies de {+Brep}[ una distancia de {Distance}]",
                    TitleEn="offset surfaces", TitleEs="desplazar superficies"
                };

            /* Heteroptera's Center finds the centres of geometry. */
            if (string.Equals(node.Name, "Center", StringComparison.OrdinalIgnoreCase)
                && (node.Plugin ?? "").IndexOf("Heteroptera", StringComparison.OrdinalIgnoreCase) >= 0)
                return new Entry
                {
                    Name = node.Name, Weight = 1, Out = "centroid",
                    En = "finds the centres of {+Geometry}",
                    Es = "obtiene los centros de {+Geometry}",
                    TitleEn = "find centres", TitleEs = "obtener centros"
                };

            // The two plugin entries are built fresh on each call and never stored, so they are
            // not counted by Count and not reachable through the table. A null Plugin is treated
            // as "" and never matches.
            Entry e;
            // Tried first so that a subcategory-specific row beats a plain one of the same name. A
            // "Project" node in subcategory "Affine" gets the flattening phrase instead of the
            // curve-projection one.
            if (!string.IsNullOrEmpty(node.SubCategory) && entries.TryGetValue(node.Name + "@" + node.SubCategory, out e))
                return e;
            // A row with no subcategory matches a node of that name in any subcategory. A
            // "Project" node outside "Affine" therefore gets the curve-projection entry.
            if (entries.TryGetValue(node.Name, out e) && (e.Sub == null || string.Equals(e.Sub, node.SubCategory, StringComparison.OrdinalIgnoreCase)))
                return e;
            // the subcategory GH stores can carry a version ("Vector 1.9"), the table does not
            foreach (Entry c in entries.Values)
                if (string.Equals(c.Name, node.Name, StringComparison.OrdinalIgnoreCase)
                    && c.Sub != null && node.SubCategory != null
                    && node.SubCategory.IndexOf(c.Sub, StringComparison.OrdinalIgnoreCase) >= 0)
                    return c;
            // Reached when no row names the node. For example, "Rectangular" with subcategory
            // "Util" fails every step, because its only row requires a subcategory containing
            // "Grid".
            return null;
        }

        /// <summary>
        /// Counts dictionary keys only: rows rejected by Fields and the plugin-built entries are
        /// not included, and a repeated first column counts once.
        /// </summary>
        public static int Count { get { return entries.Count; } }

        /*
            THE NOUN OF A PARAMETER'S TYPE — used when the clause has nothing
            better, so a node that is too plain to describe still reads as a noun.
        */
        public static string NounOfType(string typeName)
        {
            // A null type name becomes "" and falls through every test to "data". The tests
            // compare lower-case substrings, so their order settles names that match more than
            // one.
            string t = (typeName ?? "").ToLowerInvariant();
            if (t.Contains("circle")) return "circle";
            // "Polyline" and "PolylineCurve" contain "line", so the "poly" guard sends them on to
            // the polyline test, while "LineCurve" stops here as a line.
            if (t.Contains("line") && !t.Contains("poly")) return "line";
            if (t.Contains("polyline")) return "polyline";
            if (t.Contains("rectangle")) return "rectangle";
            // Tested before "curve", so "ArcCurve" becomes "arc". "Circle" is tested earlier and
            // does not contain "arc".
            if (t.Contains("arc")) return "arc";
            // Only type names that none of circle, line, polyline, rectangle or arc caught reach
            // this test; "NurbsCurve" is one.
            if (t.Contains("curve")) return "curve";
            if (t.Contains("point")) return "point";
            if (t.Contains("vector")) return "vector";
            if (t.Contains("plane")) return "plane";
            if (t.Contains("surface")) return "surface";
            if (t.Contains("brep")) return "brep";
            if (t.Contains("mesh")) return "mesh";
            if (t.Contains("box")) return "box";
            // Tested before "number" so that an integer type keeps its own noun instead of
            // "computed values".
            if (t.Contains("integer")) return "integer";
            if (t.Contains("number")) return "number";
            // Interval types share the domain noun with domain types.
            if (t.Contains("domain") || t.Contains("interval")) return "domain";
            if (t.Contains("boolean")) return "boolean";
            if (t.Contains("text") || t.Contains("string")) return "text";
            // Both spellings map to the single "colour" key used in NounTable.
            if (t.Contains("colour") || t.Contains("color")) return "colour";
            if (t.Contains("transform")) return "transform";
            if (t.Contains("geometry")) return "geometry";
            // Every key this method can return, "data" included, is a row of NounTable, so NounOf
            // resolves each one to its own noun and not the fallback.
            return "data";
        }

        /// <summary>
        /// Combine with NounOfType or with an entry's Out and Outs values. The "=" marker is not a
        /// key and resolves to the fallback.
        /// </summary>
        public static Noun NounOf(string key)
        {
            Noun n;
            // A null or unknown key gets the "data" noun, whose forms are "item" and "items".
            // Lookups ignore case, so "Point" and "point" give the same noun.
            return key != null && Nouns.TryGetValue(key, out n) ? n : Nouns["data"];
        }

        /* ============================================================
              entries — name[@subcategory] | weight | en | es | title en | title es | output | outputs
           ============================================================ */

        private const string EntryTable = @"
Circle|3|draws circles[ on {+Plane}][ of radius {Radius}]|dibuja círculos[ sobre {+Plane}][ de radio {Radius}]|draw circles|dibujar círculos|circle|
Circle CNR|3|draws circles[ centred on {+Center}][ of radius {Radius}]|dibuja círculos[ centrados en {+Center}][ de radio {Radius}]|draw circles|dibujar círculos|circle|
Circle 3Pt|3|draws circles through three points|dibuja círculos por tres puntos|draw circles|dibujar círculos|circle|
Line|3|draws lines[ from {+Start Point}][ to {End Point}]|dibuja líneas[ desde {+Start Point}][ hasta {End Point}]|draw lines|dibujar líneas|line|
Line SDL|3|draws lines[ from {+Start}][ along {Direction}][, {Length} long]|dibuja líneas[ desde {+Start}][ según {Direction}][ de longitud {Length}]|draw lines|dibujar líneas|line|
Arc|3|draws arcs[ on {+Plane}][ of radius {Radius}]|dibuja arcos[ sobre {+Plane}][ de radio {Radius}]|draw arcs|dibujar arcos|arc|
Arc 3Pt|3|draws arcs through three points|dibuja arcos por tres puntos|draw arcs|dibujar arcos|arc|
Rectangle|3|draws rectangles[ on {+Plane}][ of {X Size} by {Y Size}]|dibuja rectángulos[ sobre {+Plane}][ de {X Size} por {Y Size}]|draw rectangles|dibujar rectángulos|rectangle|
Polygon|3|draws polygons[ on {+Plane}][ with {Segments} sides]|dibuja polígonos[ sobre {+Plane}][ de {Segments} lados]|draw polygons|dibujar polígonos|polygon|
Ellipse|3|draws ellipses[ on {+Plane}]|dibuja elipses[ sobre {+Plane}]|draw ellipses|dibujar elipses|ellipse|
PolyLine|3|joins {*Vertices} into polylines|une {*Vertices} en polilíneas|draw polylines|dibujar polilíneas|polyline|
Interpolate|3|draws curves through {+Vertices}|traza curvas por {+Vertices}|interpolate curves|interpolar curvas|curve|
Nurbs Curve|3|draws curves controlled by {+Vertices}|traza curvas controladas por {+Vertices}|draw curves|trazar curvas|curve|
Divide Curve|3|divides {*Curve}[ into {Count} parts]|divide {*Curve}[ en {Count} partes]|divide[ into {Count}]|dividir[ en {Count}]|point|Points=point;Tangents=tangent;Parameters=parameter
Divide Length|3|divides {*Curve}[ every {Length}]|divide {*Curve}[ cada {Length}]|divide by length|dividir por longitud|point|Points=point;Tangents=tangent;Parameters=parameter
Divide Distance|3|divides {*Curve}[ at a distance of {Distance}]|divide {*Curve}[ a una distancia de {Distance}]|divide by distance|dividir por distancia|point|Points=point;Tangents=tangent;Parameters=parameter
Contour|3|contours {*Shape}[ every {Distance}]|secciona {*Shape}[ cada {Distance}]|contour|seccionar|contour|
Contour (ex)|3|contours {*Shape}|secciona {*Shape}|contour|seccionar|contour|
Shatter|2|splits {*Curve}[ at {Parameters}]|parte {*Curve}[ en {Parameters}]|split curves|partir curvas|segment|
Perp Frames|2|places frames along {+Curve}|coloca planos a lo largo de {+Curve}|place frames|colocar planos|frame|
Curve Frames|2|places frames along {+Curve}|coloca planos a lo largo de {+Curve}|place frames|colocar planos|frame|
Horizontal Frames|2|places horizontal frames along {+Curve}|coloca planos horizontales a lo largo de {+Curve}|place frames|colocar planos|frame|
Length|2|measures the length of {+Curve}|mide la longitud de {+Curve}|measure lengths|medir longitudes|length|
Evaluate Curve|2|evaluates {*Curve}[ at {Parameter}]|evalúa {*Curve}[ en {Parameter}]|evaluate curves|evaluar curvas|point|Point=point;Tangent=tangent;Angle=number
Curve Closest Point|2|finds the closest points on {+Curve}[ to {Point}]|busca los puntos más cercanos de {+Curve}[ a {Point}]|find closest points|buscar puntos cercanos|point|Point=point;Parameter=parameter;Distance=distance
End Points|2|takes the end points of {+Curve}|obtiene los extremos de {+Curve}|take end points|obtener extremos|point|
Control Points|2|takes the control points of {+Curve}|obtiene los puntos de control de {+Curve}|take control points|obtener puntos de control|point|Weights=number;Knots=number
Discontinuity|2|finds the corners of {+Curve}|encuentra las esquinas de {+Curve}|find corners|encontrar esquinas|point|Parameters=parameter
Point On Curve|2|takes a point on {+Curve}|toma un punto de {+Curve}|take points on curves|tomar puntos de las curvas|point|
Area|2|measures the area of {+Geometry}|mide el área de {+Geometry}|measure areas|medir áreas|area|Area=area;Centroid=centroid
Volume|2|measures the volume of {+Geometry}|mide el volumen de {+Geometry}|measure volumes|medir volúmenes|volume|Volume=volume;Centroid=centroid
Closed|1|checks which curves are closed|comprueba qué curvas están cerradas|check closed curves|comprobar curvas cerradas|boolean|
Curvature|2|measures the curvature of {+Curve}|mide la curvatura de {+Curve}|measure curvature|medir curvatura|number|
Polygon Center|2|finds the centres of {+Polyline}|encuentra los centros de {+Polyline}|find centres|encontrar centros|point|
Offset Curve|3|offsets {*Curve}[ by {Distance}]|desfasa {*Curve}[ una distancia {Distance}]|offset[ by {Distance}]|desfasar[ {Distance}]|=|
Join Curves|2|joins {*Curves}|une {*Curves}|join curves|unir curvas|curve|
Explode|2|explodes {*Curve} into segments|descompone {*Curve} en segmentos|explode curves|descomponer curvas|segment|Segments=segment;Vertices=point
Fillet|2|fillets the corners of {+Curve}[ with radius {Radius}]|redondea las esquinas de {+Curve}[ con radio {Radius}]|fillet corners|redondear esquinas|=|
Flip Curve|1|flips the direction of {+Curve}|invierte la dirección de {+Curve}|flip curves|invertir curvas|=|
Extend Curve|2|extends {*Curve}|alarga {*Curve}|extend curves|alargar curvas|=|
Project|2|projects {*Curve} onto {Brep}|proyecta {*Curve} sobre {Brep}|project curves|proyectar curvas|=|
Pull Curve|2|pulls {*Curve} onto {Surface}|ajusta {*Curve} sobre {Surface}|pull curves|ajustar curvas|=|
Rebuild Curve|2|rebuilds {*Curve}[ with {Count} points]|reconstruye {*Curve}[ con {Count} puntos]|rebuild curves|reconstruir curvas|=|
Simplify Curve|1|simplifies {*Curve}|simplifica {*Curve}|simplify curves|simplificar curvas|=|
Smooth Polyline|2|smooths {*Polyline}|suaviza {*Polyline}|smooth polylines|suavizar polilíneas|=|
Region Union|3|merges {*Curves} into one region|fusiona {*Curves} en una región|union regions|unir regiones|curve|
Region Difference|3|subtracts regions|resta regiones|subtract regions|restar regiones|curve|
Region Intersection|3|intersects regions|interseca regiones|intersect regions|intersecar regiones|curve|
Curve To Polyline|2|converts {*Curve} into polylines|convierte {*Curve} en polilíneas|convert to polylines|convertir en polilíneas|polyline|
Loft|3|lofts a surface through {+Curves}|genera una superficie por {+Curves}|loft surfaces|generar superficies loft|brep|Loft=brep
Extrude|3|extrudes {*Base}[ along {Direction}]|extruye {*Base}[ según {Direction}]|extrude|extruir|brep|
Extrude Point|3|extrudes {*Base} to {Point}|extruye {*Base} hasta {Point}|extrude to a point|extruir hasta un punto|brep|
Sweep1|3|sweeps {*Sections} along {Rail}|barre {*Sections} a lo largo de {Rail}|sweep|barrer|brep|
Sweep2|3|sweeps {*Sections} along two rails|barre {*Sections} a lo largo de dos raíles|sweep|barrer|brep|
Revolution|3|revolves {*Profile Curve}[ around {Revolution Axis}]|revoluciona {*Profile Curve}[ alrededor de {Revolution Axis}]|revolve|revolucionar|surface|
Boundary Surfaces|3|fills {*Edges} with planar surfaces|rellena {*Edges} con superficies planas|fill planar surfaces|rellenar superficies planas|surface|
Edge Surface|3|builds surfaces from four edges|crea superficies a partir de cuatro bordes|build edge surfaces|crear superficies por bordes|surface|
Surface From Points|3|builds a surface through {+Points}|crea una superficie por {+Points}|build a surface from points|crear una superficie por puntos|surface|
Network Surface|3|builds a surface from a network of curves|crea una superficie a partir de una red de curvas|build a network surface|crear una superficie de red|surface|
Pipe|3|builds pipes around {+Curve}[ of radius {Radius}]|crea tubos alrededor de {+Curve}[ de radio {Radius}]|build pipes|crear tubos|brep|
Patch|3|patches a surface over {+Curves}|crea un parche sobre {+Curves}|patch surfaces|crear parches|surface|
Ruled Surface|3|builds ruled surfaces between two curves|crea superficies regladas entre dos curvas|build ruled surfaces|crear superficies regladas|surface|
4Point Surface|3|builds surfaces from four corners|crea superficies a partir de cuatro esquinas|build four-point surfaces|crear superficies de cuatro puntos|surface|
Offset Surface|3|offsets {*Surface}[ by {Distance}]|desfasa {*Surface}[ una distancia {Distance}]|offset surfaces|desfasar superficies|=|
Plane Surface|3|draws planar surfaces[ on {+Plane}][ of {X Size} by {Y Size}]|dibuja superficies planas[ sobre {+Plane}][ de {X Size} por {Y Size}]|draw planar surfaces|dibujar superficies planas|surface|
Center Box|3|builds boxes[ centred on {+Base}]|crea cajas[ centradas en {+Base}]|build boxes|crear cajas|box|
Box 2Pt|3|builds boxes between two points|crea cajas entre dos puntos|build boxes|crear cajas|box|
Domain Box|3|builds boxes|crea cajas|build boxes|crear cajas|box|
Sphere|3|builds spheres[ on {+Base}][ of radius {Radius}]|crea esferas[ sobre {+Base}][ de radio {Radius}]|build spheres|crear esferas|brep|
Cylinder|3|builds cylinders[ on {+Base}][ of radius {Radius}][, {Length} high]|crea cilindros[ sobre {+Base}][ de radio {Radius}][ y altura {Length}]|build cylinders|crear cilindros|brep|
Cone|3|builds cones[ on {+Base}]|crea conos[ sobre {+Base}]|build cones|crear conos|brep|
Bounding Box|2|takes the bounding box of {+Content}|obtiene la caja envolvente de {+Content}|take bounding boxes|obtener cajas envolventes|box|
Deconstruct Brep|2|splits {*Brep} into faces, edges and vertices|descompone {*Brep} en caras, aristas y vértices|deconstruct Breps|descomponer breps|face|Faces=face;Edges=edge;Vertices=point
Evaluate Surface|2|evaluates {*Surface}[ at {Point}]|evalúa {*Surface}[ en {Point}]|evaluate surfaces|evaluar superficies|point|Point=point;Normal=normal;Frame=frame
Surface Closest Point|2|finds the closest points on {+Surface}|busca los puntos más cercanos de {+Surface}|find closest points|buscar puntos cercanos|point|Distance=distance
Brep Closest Point|2|finds the closest points on {+Brep}|busca los puntos más cercanos de {+Brep}|find closest points|buscar puntos cercanos|point|Distance=distance;Normal=normal
Point In Brep|2|tests which points lie inside {+Brep}|comprueba qué puntos quedan dentro de {+Brep}|test points inside|comprobar puntos interiores|boolean|
Brep Edges|2|takes the edges of {+Brep}|obtiene las aristas de {+Brep}|take edges|obtener aristas|edge|
Dimensions|1|measures {*Surface}|mide {*Surface}|measure surfaces|medir superficies|number|
Brep Join|2|joins {*Breps}|une {*Breps}|join Breps|unir breps|brep|
Cap Holes|2|caps the holes of {+Brep}|tapa los agujeros de {+Brep}|cap holes|tapar agujeros|=|
Divide Surface|3|divides {*Surface} into a grid[ of {U Count} by {V Count}]|divide {*Surface} en una retícula[ de {U Count} por {V Count}]|divide surfaces|dividir superficies|point|Points=point;Normals=normal;Parameters=parameter
Isotrim|3|cuts {*Surface} into pieces|recorta {*Surface} en piezas|cut into pieces|recortar en piezas|surface|
Surface Frames|2|places frames on {+Surface}|coloca planos sobre {+Surface}|place frames on surfaces|colocar planos sobre superficies|frame|
Mesh Brep|2|meshes {*Brep}|convierte {*Brep} en malla|mesh Breps|mallar breps|mesh|
Construct Mesh|3|builds meshes from {+Vertices}|construye mallas a partir de {+Vertices}|build meshes|construir mallas|mesh|
Deconstruct Mesh|2|deconstructs {*Mesh}|descompone {*Mesh}|deconstruct meshes|descomponer mallas|point|Vertices=point;Faces=face;Normals=normal
Mesh Join|2|joins {*Meshes}|une {*Meshes}|join meshes|unir mallas|mesh|
Weld|1|welds {*Mesh}|suelda {*Mesh}|weld meshes|soldar mallas|=|
Delaunay Mesh|3|triangulates {*Points}|triangula {*Points}|triangulate|triangular|mesh|
Voronoi|3|builds Voronoi cells around {+Points}|crea celdas de Voronoi alrededor de {+Points}|build Voronoi cells|crear celdas de Voronoi|cell|
Voronoi 3D|3|builds 3D Voronoi cells around {+Points}|crea celdas de Voronoi 3D alrededor de {+Points}|build 3D Voronoi cells|crear celdas de Voronoi 3D|brep|
Convex Hull|3|draws the convex hull of {+Points}|dibuja la envolvente convexa de {+Points}|draw the convex hull|dibujar la envolvente convexa|curve|
Smooth Mesh|2|smooths {*Mesh}|suaviza {*Mesh}|smooth meshes|suavizar mallas|=|
Mesh Surface|2|meshes {*Surface}[ with {U Count} by {V Count} faces]|convierte {*Surface} en malla[ de {U Count} por {V Count} caras]|mesh surfaces|mallar superficies|mesh|
Quad Remesh|2|remeshes the geometry with quads|rehace la malla con cuadriláteros|remesh with quads|remallar con cuadriláteros|mesh|
Brep | Brep|3|intersects {Brep A} with {Brep B}|interseca {Brep A} con {Brep B}|intersect Breps|intersecar breps|curve|Curves=curve;Points=point
Curve | Curve|2|finds where {Curve A} meets {Curve B}|busca dónde se cruzan {Curve A} y {Curve B}|intersect curves|intersecar curvas|point|
Brep | Curve|2|intersects {Curve} with {Brep}|interseca {Curve} con {Brep}|intersect curves|intersecar curvas|point|Curves=curve;Points=point
Brep | Plane|3|cuts sections through {+Brep}[ with {Plane}]|corta secciones de {+Brep}[ con {Plane}]|cut sections|cortar secciones|curve|Curves=curve;Points=point
Curve | Plane|2|intersects {*Curve} with {Plane}|interseca {*Curve} con {Plane}|intersect with a plane|intersecar con un plano|point|
Surface Split|3|splits {*Surface} with {Curves}|parte {*Surface} con {Curves}|split surfaces|partir superficies|surface|
Split Brep|3|splits {*Brep} with {Cutter}|parte {*Brep} con {Cutter}|split Breps|partir breps|brep|
Trim with Brep|2|trims {*Curve} with {Brep}|recorta {*Curve} con {Brep}|trim curves|recortar curvas|curve|
Trim with Region|2|trims {*Curve} with {Region}|recorta {*Curve} con {Region}|trim curves|recortar curvas|curve|
Solid Union|3|unites {*Breps} in a boolean union|une {*Breps} en una unión booleana|unite solids|unir sólidos|brep|
Solid Difference|3|subtracts {Breps B} from {+Breps A}|resta {Breps B} a {+Breps A}|subtract solids|restar sólidos|brep|
Solid Intersection|3|intersects {*Breps A} with {Breps B}|interseca {*Breps A} con {Breps B}|intersect solids|intersecar sólidos|brep|
Collision One|Many|1|checks collisions|comprueba colisiones|check collisions|comprobar colisiones|boolean|
Mesh | Plane|2|cuts sections through {+Mesh}|corta secciones de {+Mesh}|cut mesh sections|cortar secciones de malla|curve|
Move|2|moves {*Geometry}[ along {Motion}]|mueve {*Geometry}[ según {Motion}]|move[ along {Motion}]|mover[ según {Motion}]|=|Transform=transform
Rotate|2|rotates {*Geometry}[ by {Angle}]|gira {*Geometry}[ un ángulo {Angle}]|rotate|girar|=|Transform=transform
Rotate Axis|2|rotates {*Geometry}[ by {Angle}] around an axis|gira {*Geometry}[ un ángulo {Angle}] alrededor de un eje|rotate|girar|=|Transform=transform
Rotate 3D|2|rotates {*Geometry}[ by {Angle}]|gira {*Geometry}[ un ángulo {Angle}]|rotate|girar|=|Transform=transform
Scale|2|scales {*Geometry}[ by {Factor}]|escala {*Geometry}[ por {Factor}]|scale|escalar|=|Transform=transform
Scale NU|2|scales {*Geometry} unevenly|escala {*Geometry} de forma no uniforme|scale|escalar|=|Transform=transform
Mirror|2|mirrors {*Geometry}[ in {Plane}]|refleja {*Geometry}[ respecto a {Plane}]|mirror|reflejar|=|Transform=transform
Orient|2|orients {*Geometry}[ onto {Target}]|orienta {*Geometry}[ hacia {Target}]|orient|orientar|=|Transform=transform
Linear Array|2|copies {*Geometry}[ {Count} times] in a row|copia {*Geometry}[ {Count} veces] en línea|copy in a row|copiar en línea|=|
Polar Array|2|copies {*Geometry}[ {Count} times] around a centre|copia {*Geometry}[ {Count} veces] alrededor de un centro|copy around a centre|copiar alrededor de un centro|=|
Rectangular Array|2|copies {*Geometry} in a grid|copia {*Geometry} en una retícula|copy in a grid|copiar en retícula|=|
Box Morph|3|maps {*Geometry} into {Target}|deforma {*Geometry} dentro de {Target}|morph into boxes|deformar en cajas|=|
Surface Morph|3|maps {*Geometry} onto {Surface}|deforma {*Geometry} sobre {Surface}|morph onto a surface|deformar sobre una superficie|=|
Project@Affine|2|flattens {*Geometry} onto {Plane}|aplana {*Geometry} sobre {Plane}|flatten onto a plane|aplanar sobre un plano|=|
Construct Point|2|builds points[ at height {Z coordinate}]|construye puntos[ a la altura {Z coordinate}]|build points|construir puntos|point|
Deconstruct@Point|1|reads the X, Y and Z of {+Point}|lee las coordenadas X, Y y Z de {+Point}|read coordinates|leer coordenadas|z|X component=x;Y component=y;Z component=z
Distance|2|measures the distance from {Point A} to {Point B}|mide la distancia de {Point A} a {Point B}|measure distances|medir distancias|distance|
Closest Point|2|finds the closest point in {Cloud}|busca el punto más cercano de {Cloud}|find the closest point|buscar el punto más cercano|point|CP Index=index;Distance=distance
Populate 2D|3|scatters[ {Count}] points over {+Region}|reparte[ {Count}] puntos en {+Region}|scatter points|repartir puntos|point|
Populate 3D|3|scatters[ {Count}] points inside {+Region}|reparte[ {Count}] puntos dentro de {+Region}|scatter points|repartir puntos|point|
Populate Geometry|3|scatters[ {Count}] points over {+Geometry}|reparte[ {Count}] puntos sobre {+Geometry}|scatter points|repartir puntos|point|
Cull Duplicates|1|removes duplicate points from {+Points}|elimina los puntos duplicados de {+Points}|remove duplicates|quitar duplicados|point|
Sort Points|1|sorts {*Points} by X, Y and Z|ordena {*Points} por X, Y y Z|sort points|ordenar puntos|point|
Unit X|1|takes the X axis[ times {Factor}]|toma el eje X[ por {Factor}]|take the X axis|tomar el eje X|xaxis|
Unit Y|1|takes the Y axis[ times {Factor}]|toma el eje Y[ por {Factor}]|take the Y axis|tomar el eje Y|yaxis|
Unit Z|1|takes the Z axis[ times {Factor}]|toma el eje Z[ por {Factor}]|take the Z axis|tomar el eje Z|zaxis|
Vector XYZ|1|builds vectors from X, Y and Z|construye vectores a partir de X, Y y Z|build vectors|construir vectores|vector|
Amplitude|1|sets the length of {+Vector}[ to {Amplitude}]|fija la longitud de {+Vector}[ en {Amplitude}]|set length|fijar longitud|vector|
Vector 2Pt|2|draws vectors from {Point A} to {Point B}|traza vectores de {Point A} a {Point B}|draw vectors between points|trazar vectores entre puntos|vector|
Deconstruct Vector|1|reads the X, Y and Z of {+Vector}|lee X, Y y Z de {+Vector}|read vectors|leer vectores|z|X component=x;Y component=y;Z component=z
XY Plane|1|takes the XY plane[ at {+Origin}]|toma el plano XY[ en {+Origin}]|take the XY plane|tomar el plano XY|plane|
XZ Plane|1|takes the XZ plane[ at {+Origin}]|toma el plano XZ[ en {+Origin}]|take the XZ plane|tomar el plano XZ|plane|
YZ Plane|1|takes the YZ plane[ at {+Origin}]|toma el plano YZ[ en {+Origin}]|take the YZ plane|tomar el plano YZ|plane|
Construct Plane|1|builds planes[ at {+Origin}]|construye planos[ en {+Origin}]|build planes|construir planos|plane|
Plane Normal|1|builds planes[ at {+Origin}][ facing {Z-Axis}]|construye planos[ en {+Origin}][ orientados según {Z-Axis}]|build planes|construir planos|plane|
Deconstruct Plane|1|deconstructs {*Plane}|descompone {*Plane}|deconstruct planes|descomponer planos|point|Origin=point;X-Axis=vector;Y-Axis=vector;Z-Axis=vector
Hexagonal|3|builds a hexagonal grid[ of size {Size}]|crea una retícula hexagonal[ de tamaño {Size}]|build a hexagonal grid|crear una retícula hexagonal|cell|Cells=cell;Points=point
Rectangular@Grid|3|builds a rectangular grid|crea una retícula rectangular|build a rectangular grid|crear una retícula rectangular|cell|Cells=cell;Points=point
Square|3|builds a square grid[ of size {Size}]|crea una retícula cuadrada[ de tamaño {Size}]|build a square grid|crear una retícula cuadrada|cell|Cells=cell;Points=point
Triangular|3|builds a triangular grid|crea una retícula triangular|build a triangular grid|crear una retícula triangular|cell|Cells=cell;Points=point
Radial|3|builds a radial grid|crea una retícula radial|build a radial grid|crear una retícula radial|cell|Cells=cell;Points=point
Addition|1|adds {A} and {B}|suma {A} y {B}|add|sumar|number|
Subtraction|1|subtracts {B} from {A}|resta {B} a {A}|subtract|restar|number|
Multiplication|1|multiplies {A} by {B}|multiplica {A} por {B}|multiply|multiplicar|number|
Division|1|divides {A} by {B}|divide {A} entre {B}|divide|dividir|number|
Negative|1|changes the sign of {+Value}|cambia el signo de {+Value}|negate|cambiar signo|number|
Absolute|1|takes absolute values|toma valores absolutos|take absolute values|tomar valores absolutos|number|
Power|1|raises {A} to the power {B}|eleva {A} a la potencia {B}|raise to a power|elevar a una potencia|number|
Expression|1|computes an expression|calcula una expresión|compute an expression|calcular una expresión|number|
Evaluate|1|computes an expression|calcula una expresión|compute an expression|calcular una expresión|number|
Construct Domain|1|builds a domain[ from {Domain start} to {Domain end}]|construye un dominio[ de {Domain start} a {Domain end}]|build a domain|construir un dominio|domain|
Deconstruct Domain|1|reads the ends of {+Domain}|lee los extremos de {+Domain}|read domain ends|leer los extremos del dominio|number|
Bounds|1|finds the range of {+Numbers}|obtiene el rango de {+Numbers}|find the range|obtener el rango|domain|
Remap Numbers|1|remaps {*Value}[ to {Target}]|reescala {*Value}[ a {Target}]|remap|reescalar|number|
Divide Domain|1|divides {*Domain}[ into {Count} parts]|divide {*Domain}[ en {Count} partes]|divide domain|dividir dominio|domain|
Mass Addition|1|totals {*Input}|suma {*Input}|add up|sumar todo|number|
Average|1|averages {*Input}|promedia {*Input}|average|promediar|number|
Maximum|1|takes the larger of {A} and {B}|toma el mayor de {A} y {B}|take the maximum|tomar el máximo|number|
Minimum|1|takes the smaller of {A} and {B}|toma el menor de {A} y {B}|take the minimum|tomar el mínimo|number|
Smaller Than|1|compares {A} with {B}|compara {A} con {B}|compare|comparar|boolean|
Larger Than|1|compares {A} with {B}|compara {A} con {B}|compare|comparar|boolean|
Equality|1|checks whether {A} equals {B}|comprueba si {A} es igual a {B}|check equality|comprobar igualdad|boolean|
Gate And|1|combines conditions|combina condiciones|combine conditions|combinar condiciones|boolean|
Gate Or|1|combines conditions|combina condiciones|combine conditions|combinar condiciones|boolean|
Gate Not|1|inverts a condition|invierte una condición|invert a condition|invertir una condición|boolean|
Round|1|rounds {*Number}|redondea {*Number}|round|redondear|number|
Radians|1|converts {*Degrees} to radians|convierte {*Degrees} a radianes|convert to radians|pasar a radianes|number|
Degrees|1|converts {*Radians} to degrees|convierte {*Radians} a grados|convert to degrees|pasar a grados|number|
Sine|1|takes the sine of {+Value}|calcula el seno de {+Value}|take sines|calcular senos|number|
Cosine|1|takes the cosine of {+Value}|calcula el coseno de {+Value}|take cosines|calcular cosenos|number|
Tangent|1|takes the tangent of {+Value}|calcula la tangente de {+Value}|take tangents|calcular tangentes|number|
Pi|1|takes π[ times {Factor}]|toma π[ por {Factor}]|take π|tomar π|number|
Series|2|builds a series of[ {Count}] numbers[ from {Start}][ every {Step}]|crea una serie de[ {Count}] números[ desde {Start}][ cada {Step}]|build a series[ of {Count}]|crear una serie[ de {Count}]|number|
Range|2|spreads[ {Steps} steps] over {+Domain}|reparte[ {Steps} pasos] en {+Domain}|spread a range|repartir un rango|number|
Random|2|draws random numbers|genera números aleatorios|draw random numbers|generar números aleatorios|number|
Repeat Data|1|repeats {*Data}|repite {*Data}|repeat|repetir|=|
Duplicate Data|1|duplicates {*Data}[ {Number} times]|duplica {*Data}[ {Number} veces]|duplicate|duplicar|=|
Fibonacci|2|builds a Fibonacci series|crea una serie de Fibonacci|build a Fibonacci series|crear una serie de Fibonacci|number|
Jitter|1|shuffles {*List}|desordena {*List}|shuffle|desordenar|=|
Cull Pattern|1|keeps part of {+List} following a pattern|conserva parte de {+List} según un patrón|cull|filtrar|=|
Cull Index|1|removes items from {+List}[ at {Indices}]|elimina elementos de {+List}[ en {Indices}]|cull items|quitar elementos|=|
Cull Nth|1|thins out {*List}|aligera {*List}|thin out|aligerar|=|
Dispatch|1|splits {*List} into two lists|separa {*List} en dos listas|dispatch|separar|=|
Weave|1|weaves lists together|entrelaza listas|weave|entrelazar|=|
Merge|1|merges the data into one list|reúne los datos en una sola lista|merge|reunir|=|
List Item|1|picks items from {+List}[ at {Index}]|toma elementos de {+List}[ en la posición {Index}]|pick items|tomar elementos|=|
List Length|1|counts the items of {+List}|cuenta los elementos de {+List}|count|contar|integer|
Reverse List|1|reverses the order of {+List}|invierte el orden de {+List}|reverse|invertir|=|
Shift List|1|shifts {*List}[ by {Shift}]|desplaza {*List}[ {Shift} posiciones]|shift|desplazar|=|
Sub List|1|takes part of {+List}|toma una parte de {+List}|take a sub list|tomar una sublista|=|
Split List|1|splits {*List}[ at {Index}]|parte {*List}[ en la posición {Index}]|split list|partir lista|=|
Partition List|1|groups {*List}[ in sets of {Size}]|agrupa {*List}[ de {Size} en {Size}]|partition|agrupar|=|
Insert Items|1|inserts items into {+List}|inserta elementos en {+List}|insert items|insertar elementos|=|
Replace Items|1|replaces items of {+List}|sustituye elementos de {+List}|replace items|sustituir elementos|=|
Item Index|1|finds the index of items|busca la posición de elementos|find indices|buscar posiciones|index|
Cross Reference|1|pairs every item of {A} with every item of {B}|combina cada elemento de {A} con cada uno de {B}|cross-reference lists|cruzar listas|=|
Longest List|0|matches list lengths|iguala longitudes de listas|match lists|igualar listas|=|
Shortest List|0|matches list lengths|iguala longitudes de listas|match lists|igualar listas|=|
Flatten Tree|0|flattens {*Tree}|aplana {*Tree}|flatten|aplanar|=|
Graft Tree|0|grafts {*Tree}|injerta {*Tree}|graft|injertar|=|
Simplify Tree|0|simplifies {*Tree}|simplifica {*Tree}|simplify|simplificar|=|
Path Mapper|1|remaps the branches of {+Data}|reorganiza las ramas de {+Data}|remap branches|reorganizar ramas|=|
Explode Tree|1|splits {*Data} into its branches|separa {*Data} en sus ramas|explode tree|separar ramas|=|
Entwine|0|gathers lists into one tree|reúne listas en un árbol|entwine|reunir|=|
Flip Matrix|1|swaps the rows and columns of {+Data}|intercambia filas y columnas de {+Data}|flip matrix|trasponer|=|
Tree Branch|1|takes a branch of {+Tree}|toma una rama de {+Tree}|take a branch|tomar una rama|=|
Clean Tree|0|cleans {*Tree}|limpia {*Tree}|clean|limpiar|=|
Trim Tree|0|trims {*Tree}|recorta {*Tree}|trim tree|recortar árbol|=|
Shift Paths|0|shifts the paths of {+Data}|desplaza las rutas de {+Data}|shift paths|desplazar rutas|=|
Stream Filter|1|chooses a stream[ by {Gate}]|elige una lista[ según {Gate}]|filter|filtrar|=|
Stream Gate|1|routes the data[ by {Gate}]|dirige los datos[ según {Gate}]|route data|dirigir los datos|=|
Concatenate|1|joins text|une texto|join text|unir texto|text|
Text Split|1|splits text|divide texto|split text|dividir texto|text|
Format|1|formats text|da formato a texto|format text|dar formato|text|
Custom Preview|1|previews {*Geometry}[ in colour]|muestra {*Geometry}[ en color]|preview in colour|mostrar en color|=|
Colour RGB|1|builds colours|crea colores|build colours|crear colores|colour|
Gradient|1|picks colours from a gradient|toma colores de un degradado|pick gradient colours|tomar colores de un degradado|colour|
Text Tag|1|labels points with text|etiqueta puntos con texto|label points|etiquetar puntos|text|
Text Tag 3D|1|labels points with text|etiqueta puntos con texto|label points|etiquetar puntos|text|
Dot Display|1|shows points as dots|muestra puntos|show dots|mostrar puntos|point|
Create Material|1|builds a material|crea un material|build a material|crear un material|colour|
Data Dam|0|holds the data back until released|retiene los datos hasta soltarlos|hold the data|retener los datos|=|
Galapagos|2|optimises with Galapagos|optimiza con Galapagos|optimise|optimizar|number|
";
    }
}
