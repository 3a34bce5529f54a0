/*
 * Lexicon reads a semicolon-separated table of regular expressions into an ordered list once, when
 * the type is first used, and Find returns the verb of the first pattern that matches a component
 * name. Words loads a pipe-separated table of measures into a case-insensitive dictionary in the
 * same way, and builds English or Spanish phrases from it: ordinals, lists joined with one
 * conjunction, articles that agree in gender and number, and noun phrases. Np does most of the
 * work: it branches on a meaning's Rel and recurses through its Of, By, Per and Parts. Each level
 * passes a larger depth, which shortens or drops the deeper parts of the phrase. Both tables are
 * written only in the static constructors and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvolix
{
  // A measured quantity, with its English and Spanish names and the words for its extremes.

  public sealed class Measure
  {
    public string EnOne;
    public string EnMany;
    public string EsOne;
    public string EsMany;
    /// <summary>
    /// Filled from the last six cells of a Words table row, and left empty for measures whose row
    /// gives no words for their extremes.
    /// </summary>
    public string EnMax, EnMin, EsMaxM, EsMaxF, EsMinM, EsMinF;
    /// <summary>
    /// True when the row's gender cell is "f". Np uses it to choose between "las" and "los".
    /// </summary>
    public bool EsFem;
    /// <summary>
    /// Words sets this from whether the row gives a word for the largest value. That makes it true
    /// for z, length, area, volume and distance, and false for every other row.
    /// </summary>
    public bool Adjective; // "z" can be read off an item, "Y" cannot be
  }

  /// <summary>
  /// Maps a component name to the verb that describes what it does, using the first pattern in
  /// Table that matches.
  /// </summary>
  public static class Lexicon
  {
    // What an operator does, read off its name. Each row is a pattern, the English and
    // Spanish phrases, the English and Spanish titles, a participle, a weight and whether
    // the operation takes a "by" argument. The first pattern that matches wins.

    private const string Table =
@"
\boffset;offsets {S};desfasa {S};offset;desfasar;offset;2;by
\bthicken;thickens {S};engrosa {S};thicken;engrosar;thickened;2;by
\bshell\b;turns {S} into shells;convierte {S} en láminas;shell;vaciar;shelled;2;by

\bdivide;divides {S};divide {S};divide;dividir;;3;
\bsplit;splits {S};parte {S};split;partir;split;2;
\bjoin;joins {S};une {S};join;unir;joined;2;
\bexplode;breaks {S} apart;descompone {S};break apart;descomponer;;1;

\bextrude;extrudes {S};extruye {S};extrude;extruir;;3;
\bloft;lofts a surface through {+S};genera una superficie loft por {+S};loft;generar un loft;;3;
\bsweep;sweeps {S};barre {S};sweep;barrer;;3;
\bpipe;builds pipes around {+S};crea tubos alrededor de {+S};build pipes;crear tubos;;3;
\bfillet;rounds the corners of {+S};redondea las esquinas de {+S};fillet;redondear;filleted;2;
\bchamfer;chamfers the corners of {+S};achaflana las esquinas de {+S};chamfer;achaflanar;chamfered;2;

\b(rotate|twist);rotates {S};gira {S};rotate;girar;rotated;2;by
\b(move|translate);moves {S};mueve {S};move;mover;moved;2;by
\bscale;scales {S};escala {S};scale;escalar;scaled;2;by
\bmirror;mirrors {S};refleja {S};mirror;reflejar;mirrored;2;
\borient;orients {S};orienta {S};orient;orientar;oriented;2;
\b(array|copy);copies {S};copia {S};copy;copiar;copied;2;
\bintersect;intersects {S};interseca {S};intersect;intersecar;;3;
\b(project|pull);projects {S};proyecta {S};project;proyectar;projected;2;
\b(trim|cut);cuts {S};corta {S};cut;cortar;cut;2;

\b(union|boolean);combines {S};combina {S};combine;combinar;;3;
\b(difference|subtract);subtracts from {+S};resta de {+S};subtract;restar;;3;

\b(remesh|subdivide|subdivision|catmull|loop\b);subdivides {S};subdivide {S};subdivide;subdividir;subdivided;2;
\bsmooth;smooths {S};suaviza {S};smooth;suavizar;smoothed;2;
\brelax;relaxes {S};relaja {S};relax;relajar;relaxed;2;
\bsolver;simulates {S} until the system settles;simula {S} hasta que el sistema se estabiliza;simulate;simular;;3;
\bunroll;unrolls {S};desarrolla {S};unroll;desarrollar;;2;

\b(populate|scatter);scatters points over {+S};reparte puntos sobre {+S};scatter points;repartir puntos;;3;
\bvoronoi;builds Voronoi cells around {+S};crea celdas de Voronoi alrededor de {+S};build Voronoi cells;crear celdas de Voronoi;;3;
\bdelaunay;triangulates {S};triangula {S};triangulate;triangular;;3;
\b(contour|section);cuts sections through {+S};corta secciones de {+S};cut sections;cortar secciones;;3;
\bclosest;finds the closest points to {+S};busca los puntos más cercanos a {+S};find closest points;buscar puntos cercanos;;1;
\b(evaluate|point on);evaluates {S};evalúa {S};evaluate;evaluar;;1;

\b(sort|order);orders {S};ordena {S};order;ordenar;;2;
\b(cull|filter|remove|select);filters {S};filtra {S};filter;filtrar;;2;
\b(random|jitter|shuffle);randomises {S};aleatoriza {S};randomise;aleatorizar;;2;
\b(remap|normali[sz]e);rescales {S};reescala {S};rescale;reescalar;;1;

\b(analy[sz]|utili[sz]ation|deform|displacement);analyses {S} structurally;analiza {S} estructuralmente;analyse;analizar;;3;
\bassemble;assembles a model from {+S};ensambla un modelo con {+S};assemble;ensamblar;;3;
\b(load|support)\b(?! file);sets loads or supports on {+S};define cargas o apoyos en {+S};set loads;definir cargas;;2;
\b(sun|radiation|shadow|daylight);analyses sun and light on {+S};analiza el sol y la luz sobre {+S};analyse sunlight;analizar soleamiento;;3;

\b(bake|export|write|save);writes {S} out;exporta {S};export;exportar;;2;
\b(import|read|load file|open);reads {S};lee {S};read;leer;;2;

\b(convex|hull);draws the convex hull of {+S};dibuja la envolvente convexa de {+S};convex hull;envolvente convexa;;3;
\b(grow|inflate);inflates {S};infla {S};inflate;inflar;inflated;2;
\brebuild;rebuilds {S};reconstruye {S};rebuild;reconstruir;rebuilt;2;
\bsimplif;simplifies {S};simplifica {S};simplify;simplificar;simplified;2;
\breduce;reduces {S};reduce {S};reduce;reducir;reduced;2;
\bconnect;connects {S};conecta {S};connect;conectar;;2;
\b(convert|to mesh|to brep|to curve);converts {S};convierte {S};convert;convertir;;1;

\b(center|centre|centroid);finds the centre of each of {+S};obtiene el centro de cada uno de {+S};find centres;obtener centros;;1;
\barea\b;measures the area of {+S};mide el área de {+S};measure areas;medir áreas;;1;
\blength\b;measures the length of {+S};mide la longitud de {+S};measure lengths;medir longitudes;;1;

\bmesh;turns {S} into a mesh;convierte {S} en una malla;mesh;mallar;;2;
\b(panel|tile|tessellat);panels {S};divide {S} en paneles;panel;panelizar;;3;
\bgraph;reshapes {S} with a graph;transforma {S} con una gráfica;reshape;transformar;;2;
\b(colou?r|gradient|paint);colours {S};colorea {S};colour;colorear;;1;
\b(text|tag|label);labels {S};etiqueta {S};label;etiquetar;;1;
\b(bounding|bbox);takes the bounding box of {+S};obtiene la caja envolvente de {+S};bounding box;caja envolvente;;1;
\b(path|shortest);finds a path through {+S};busca un camino por {+S};find a path;buscar un camino;;3;
";

    /// <summary>
    /// Order matters because Find stops at the first match. "Area Centroid" reaches the centre row
    /// before the area row, so it reads "finds the centre of each of".
    /// </summary>
    private static readonly List<KeyValuePair<Regex, Verb>> verbs;

    /// <summary>
    /// Trimming each line also removes a trailing carriage return, so the table parses the same
    /// with either kind of line ending.
    /// </summary>
    static Lexicon()
    {
      verbs = new List<KeyValuePair<Regex, Verb>>();

      foreach (string line in Table.Split('\n'))
      {
        string trimmed = line.Trim();
        if (trimmed.Length == 0) continue;
        string[] cells = trimmed.Split(';');
        // Every row has exactly eight cells, the empty ones included. Shorter lines are skipped
        // silently, and any cell past the eighth is ignored.
        if (cells.Length < 8) continue;

        // An empty participle cell becomes null, and By is set only when the last cell is exactly
        // "by". A weight that is not an integer makes int.Parse throw, which fails the whole type
        // initialiser.
        Verb verb = new Verb
        {
          En = cells[1],
          Es = cells[2],
          TitleEn = cells[3],
          TitleEs = cells[4],
          Participle = cells[5].Length == 0 ? null : cells[5],
          Weight = int.Parse(cells[6], CultureInfo.InvariantCulture),
          By = cells[7] == "by"
        };

        // Case-insensitive and culture-invariant matching lets "Offset", "OFFSET" and "offset" all
        // hit the same row. Each pattern is built once here, not on each Find.
        verbs.Add(new KeyValuePair<Regex, Verb>(
          new Regex(cells[0], RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), verb));
      }
    }

    /// <summary>
    /// One row of Table in usable form; En and Es keep their {S} or {+S} placeholders as written.
    /// </summary>
    public sealed class Verb
    {
      public string En, Es;
      public string TitleEn, TitleEs, Participle;
      public bool By;
      /// <summary>
      /// Every row sets this, since the constructor always parses the weight cell; the table uses
      /// only 1, 2 and 3.
      /// </summary>
      public int Weight = 2;
    }

    /// <summary>
    /// Returns null for a null or empty name, and for a name no pattern matches, such as "Number
    /// Slider". Matching is unanchored, so "Curve Offset" finds the offset row. The \b in the load
    /// row's pattern and its negative lookahead keep "Load File" out of that row, so it falls to
    /// the import row.
    /// </summary>
    public static Verb Find(string name)
    {
      if (string.IsNullOrEmpty(name)) return null;
      foreach (KeyValuePair<Regex, Verb> pair in verbs)
        if (pair.Key.IsMatch(name)) return pair.Value;
      return null;
    }

    /// <summary>
    /// The number of rows that parsed into verbs.
    /// </summary>
    public static int Count { get { return verbs.Count; } }
  }

  /// <summary>
  /// Builds English and Spanish wording: measure names, ordinals, lists, articles and the noun
  /// phrase for a meaning.
  /// </summary>
  public static class Words
  {
    /// <summary>
    /// Keys ignore case, so "Z" and "z" find the same measure.
    /// </summary>
    private static readonly Dictionary<string, Measure> measures
      = new Dictionary<string, Measure>(StringComparer.OrdinalIgnoreCase);

    static Words()
    {
      // Each measure by its key: English and Spanish names, the Spanish gender and the
      // words for its largest and smallest values, where it has them.
      string table =
@"
z|height (Z)|heights (Z)|altura (Z)|alturas (Z)|f|highest|lowest|alto|alta|bajo|baja
x|X coordinate|X coordinates|coordenada X|coordenadas X|f||||||
y|Y coordinate|Y coordinates|coordenada Y|coordenadas Y|f||||||
length|length|lengths|longitud|longitudes|f|longest|shortest|largo|larga|corto|corta
area|area|areas|área|áreas|f|largest|smallest|grande|grande|pequeño|pequeña
volume|volume|volumes|volumen|volúmenes|m|largest|smallest|grande|grande|pequeño|pequeña
distance|distance|distances|distancia|distancias|f|furthest|nearest|lejano|lejana|cercano|cercana
parameter|parameter|parameters|parámetro|parámetros|m||||||
index|index|indices|índice|índices|m||||||
count|number of items|numbers of items|número de elementos|números de elementos|m||||||
value|value|values|valor|valores|m||||||
angle|angle|angles|ángulo|ángulos|m||||||
curvature|curvature|curvatures|curvatura|curvaturas|f||||||";

      foreach (string raw in table.Split('\n'))
      {
        string[] cells = raw.Trim().Split('|');
        // Each row has twelve cells. The empty first line of the verbatim string gives one cell
        // and is skipped. A repeated key would overwrite the earlier row.
        if (cells.Length < 12) continue;
        measures[cells[0]] = new Measure
        {
          EnOne = cells[1],
          EnMany = cells[2],
          EsOne = cells[3],
          EsMany = cells[4],
          EsFem = cells[5] == "f",
          EnMax = cells[6],
          EnMin = cells[7],
          EsMaxM = cells[8],
          EsMaxF = cells[9],
          EsMinM = cells[10],
          EsMinF = cells[11],
          Adjective = cells[6].Length > 0
        };
      }
    }

    /// <summary>
    /// A null or unknown key falls back to the "value" measure, so MeasureOf("weight") gives
    /// "value"/"valores".
    /// </summary>
    public static Measure MeasureOf(string key)
    {
      Measure measure;
      return key != null && measures.TryGetValue(key, out measure) ? measure : measures["value"];
    }

    /// <summary>
    /// Ten names cover indexes 0 to 9. Ordinal counts with suffixes beyond that.
    /// </summary>
    private static readonly string[] ordinalsEn = { "first", "second", "third", "fourth", "fifth", "sixth", "seventh", "eighth", "ninth", "tenth" };
    /// <summary>
    /// Feminine forms, which agree with "rama", the word Np puts after them.
    /// </summary>
    private static readonly string[] ordinalsEs = { "primera", "segunda", "tercera", "cuarta", "quinta", "sexta", "séptima", "octava", "novena", "décima" };

    /// <summary>
    /// Indexes are zero-based: 0 gives "first". From 10 on it counts from one with a suffix, so 10
    /// gives "11th", 20 gives "21st" and, in Spanish, "11ª".
    /// </summary>
    public static string Ordinal(int index, bool spanish)
    {
      if (index >= 0 && index < 10) return spanish ? ordinalsEs[index] : ordinalsEn[index];
      int n = index + 1;
      // The tens test comes first, so 11 to 13 take "th". Index 10 gives n 11, and 11 % 100 / 10
      // is 1, so the result is "11th". Index 21 gives n 22, with tens digit 2 and last digit 2, so
      // the result is "22nd".
      string suffix = n % 100 / 10 == 1 ? "th" : n % 10 == 1 ? "st" : n % 10 == 2 ? "nd" : n % 10 == 3 ? "rd" : "th";
      // Spanish uses "ª" for every n from 11 on, with no other suffix.
      return spanish ? n + "ª" : n + suffix;
    }

    // A list of things, with the commas and the single conjunction a sentence wants.
    public static string Join(IList<string> items, bool spanish)
    {
      // Null and empty entries are dropped before counting, so { "a", "", "b" } gives "a and b".
      List<string> parts = items.Where(x => !string.IsNullOrEmpty(x)).ToList();
      if (parts.Count == 0) return "";
      if (parts.Count == 1) return parts[0];

      string last = parts[parts.Count - 1];
      // There is no comma before the conjunction, so three items read "a, b and c". In Spanish,
      // "y" becomes "e" before a word with an /i/ sound. Explainer.SoundsLikeI makes that test on
      // the last item.
      return string.Join(", ", parts.Take(parts.Count - 1))
        + (spanish ? (Explainer.SoundsLikeI(last) ? " e " : " y ") : " and ") + last;
    }

    // A thing the way it is said as an output, with the subject already named: "points", not
    // "the points" - so that saying it once does not say it three times.
    public static string Bare(Meaning m, bool spanish)
    {
      // A null meaning is read as the "data" key. The result is always the plural, even for a
      // single item.
      OpKnowledge.Noun noun = OpKnowledge.NounOf(m == null ? "data" : m.Key);
      return spanish ? noun.EsMany : noun.EnMany;
    }

    public static string The(string key, bool spanish)
    {
      // Always the plural with its article, for example "the …" or "los …"/"las …".
      return The(OpKnowledge.NounOf(key), spanish, false);
    }

    // The name of a measure without its trailing parenthesis: "height", not "height (Z)".
    public static string TitleWord(Measure m, bool spanish)
    {
      // Only a parenthesis at the very end is removed, together with the spaces before it. "altura
      // (Z)" becomes "altura", while "coordenada X" stays unchanged.
      return Regex.Replace(spanish ? m.EsOne : m.EnOne, @"\s*\([^)]*\)$", "");
    }

    private static string The(OpKnowledge.Noun noun, bool spanish, bool one)
    {
      // Spanish takes its article from gender and number together: feminine singular "la",
      // masculine singular "el", feminine plural "las", masculine plural "los".
      return spanish
        ? (one ? (noun.Feminine ? "la " : "el ") : (noun.Feminine ? "las " : "los ")) + (one ? noun.EsOne : noun.EsMany)
        : "the " + (one ? noun.EnOne : noun.EnMany);
    }

    // The past participle of a change: English at 0, Spanish masculine at 1 and feminine
    // at 2. Null where the change has none.
    private static string[] Participle(string name)
    {
      string[] yields;
      // A null name returns null without a lookup.
      return name != null && Logic.Participles.TryGetValue(name, out yields) ? yields : null;
    }

    // A noun phrase for a meaning, in Spanish or English.
    public static string Np(Meaning m, bool spanish, Logic logic)
    {
      // Starts at depth 0. Deeper calls shorten or drop the qualifying parts of the phrase.
      return Np(m, spanish, logic, 0);
    }

    private static string Np(Meaning m, bool spanish, Logic logic, int depth)
    {
      if (m == null) return spanish ? "los datos" : "the data";
      // A fixed meaning carries its own finished wording in En and Es.
      if (m.Fixed) return spanish ? m.Es : m.En;

      OpKnowledge.Noun n = OpKnowledge.NounOf(m.Key);
      // A meaning reads as singular only when it is one item, is not taken per group and is not a
      // pick.
      bool singular = m.One && m.Per == null && m.Rel != "pick";
      string name = m.Name != null ? " «" + m.Name + "»" : "";

      // A named meaning reads as its noun plus the name in guillemets. For picks and filtered sets
      // the name is computed but never used below.
      if (m.Name != null && m.Rel != "pick" && m.Rel != "filtered")
        return The(n, spanish, singular) + name;

      // The group a value is taken per: "of each point", and which branch, if one is named.
      string per = "";
      // Only depths 0 and 1 get the per-group tail. With a Per of Rel "branch" and Index 1, the
      // tail is " of each … of the second branch".
      if (m.Per != null && depth <= 1)
      {
        per = spanish ? " de cada " + OpKnowledge.NounOf(m.Per.Key).EsOne
                      : " of each " + OpKnowledge.NounOf(m.Per.Key).EnOne;
        if (m.Per.Rel == "branch" && m.Per.Index >= 0)
          per += spanish ? " de la " + Ordinal(m.Per.Index, true) + " rama"
                         : " of the " + Ordinal(m.Per.Index, false) + " branch";
      }

      switch (m.Rel)
      {
        case "part":
        case "centre":
          // A centre uses the "centroid" noun when Detail says so, and the "centre" noun
          // otherwise. The "of …" tail appears only at depth 0 with an Of. When Logic.Identical
          // says Per and Of are the same, the per phrase replaces the tail, so the group is not
          // named twice.
          return The(m.Rel == "centre"
              ? OpKnowledge.NounOf(m.Detail == "centroid" ? "centroid" : "centre") : n, spanish, false)
            + (depth > 0 || m.Of == null ? ""
              : m.Per != null && Logic.Identical(m.Per, m.Of) ? per
              : (spanish ? " de " : " of ") + Np(m.Of, spanish, logic, depth + 1));

        case "measure":
          Measure measure = MeasureOf(m.Detail);
          if (m.Detail == "count")
            return spanish ? "el número de " + Np(m.Of, true, logic, depth + 1) : "the number of " + Np(m.Of, false, logic, depth + 1);
          // The owner is named down to depth 1. The target of a distance is added only at depth 0,
          // which gives "the distances of … to …".
          string of = m.Of == null || depth > 1 ? "" : (spanish ? " de " : " of ") + Np(m.Of, spanish, logic, depth + 1);
          string to = m.Detail == "distance" && m.By != null && depth == 0
            ? (spanish ? " a " : " to ") + Np(m.By, spanish, logic, depth + 1) : "";
          // Length is feminine, giving "las longitudes", and volume is masculine, giving "los
          // volúmenes".
          return spanish
            ? (measure.EsFem ? "las " : "los ") + measure.EsMany + of + to
            : "the " + measure.EnMany + of + to;

        case "sorted":
          // The Spanish adjective follows the noun's gender, while English appends ", in order".
          return The(n, spanish, false) + (spanish ? (n.Feminine ? " ordenadas" : " ordenados") : ", in order");

        case "filtered":
          // A Detail of "rest" gives the complement, "the other …". Any other Detail gives "the
          // chosen …".
          return m.Detail == "rest" ? (spanish ? (n.Feminine ? "las demás " : "los demás ") + n.EsMany
                                               : "the other " + n.EnMany)
                                    : (spanish ? (n.Feminine ? "las " : "los ") + n.EsMany + (n.Feminine ? " elegidas" : " elegidos")
                                               : "the chosen " + n.EnMany);

        case "pick":
          // A pick made by a measure, or by the data itself, is named by its comparison.
          if (m.By != null && m.Of != null && m.Index == int.MinValue)
          {
            // int.MinValue in Index means no index was given. A comparison pick with any other
            // kind of By falls through to the generic wording below.
            if (m.By.Rel == "measure" || Logic.Identical(m.By, m.Of)) return logic.PickPhrase(m, spanish) + per;
          }
          if (m.Index != int.MinValue && m.Of != null)
          {
            // "index 1" is how the component itself counts, its first being 0: "the first one"
            // there would be the second.
            string code = m.Index < 0 ? ((-1) - m.Index).ToString(CultureInfo.InvariantCulture)
                                      : m.Index.ToString(CultureInfo.InvariantCulture);
            // Index 0 gives "the first", -1 gives "the last" and 3 gives "at index 3". Index -3
            // gives code (-1) - (-3) = 2, so it reads "at index 2 from the end", with -1 being the
            // last item.
            string en = m.Index == 0 ? "the first " + n.EnOne
              : m.Index == -1 ? "the last " + n.EnOne
              : "the " + n.EnOne + " at index " + code + (m.Index < 0 ? " from the end" : "");
            string es = m.Index == 0 ? (n.Feminine ? "la primera " : "el primer ") + n.EsOne
              : m.Index == -1 ? (n.Feminine ? "la última " : "el último ") + n.EsOne
              : (n.Feminine ? "la " : "el ") + n.EsOne + " del índice " + code + (m.Index < 0 ? " desde el final" : "");
            return (spanish ? es : en) + per;
          }
          // Used when neither a comparison nor an index can name the pick. A null Of reads "the
          // chosen items of the data".
          return spanish ? "los elementos elegidos de " + Np(m.Of, true, logic, depth + 1)
                         : "the chosen items of " + Np(m.Of, false, logic, depth + 1);

        case "branch":
          string words = Ordinal(m.Index, spanish);
          return spanish ? The(n, true, false) + " de la " + words + " rama"
                         : The(n, false, false) + " of the " + words + " branch";

        case "axis":
          // Detail names the axis and is uppercased, so "z" reads "Z". A By factor is added only
          // above depth 2.
          string letter = m.Detail.ToUpperInvariant();
          return m.By != null && depth < 2
            ? (spanish ? "el eje " + letter + " por " + Np(m.By, true, logic, depth + 1)
                       : "the " + letter + " axis times " + Np(m.By, false, logic, depth + 1))
            : (spanish ? "el eje " + letter : "the " + letter + " axis");

        case "domain":
          // Both ends are needed for "from … to …". Otherwise the phrase is just "the range".
          return m.Of != null && m.By != null ? (spanish ? "de " + Np(m.Of, true, logic, depth + 1) + " a " + Np(m.By, true, logic, depth + 1)
                                                          : "from " + Np(m.Of, false, logic, depth + 1) + " to " + Np(m.By, false, logic, depth + 1))
                                              : (spanish ? "el intervalo" : "the range");

        case "condition":
          return spanish ? "la condición" : "the condition";

        case "made":
          return The(n, spanish, singular);

        case "merged":
          // A merge of more than a couple of things is said as what it is made of, not as
          // "the points and the points and the more inputs".
          if (m.Parts != null && m.Parts.Count > 0 && depth == 0)
          {
            // Only at depth 0. The first three parts are phrased and repeated phrases are removed.
            // "More data" is added past three, so phrases A, A, B plus a fourth part give "A, B
            // and more data".
            List<string> and = m.Parts.Take(3).Select(p => Np(p, spanish, logic, depth + 1)).Distinct().ToList();
            if (m.Parts.Count > 3) and.Add(spanish ? "más datos" : "more data");
            return Join(and, spanish);
          }
          // A nested merge gives only the plural noun.
          return The(n, spanish, false);

        case "changed":
          string[] yields = Participle(m.Detail);
          // English puts the participle before the noun, while Spanish puts it after and picks the
          // form by gender. A change with no participle is said as the plain noun.
          return yields != null ? (spanish ? The(n, true, false) + " " + (n.Feminine ? yields[2] : yields[1])
                                           : "the " + yields[0] + " " + n.EnMany)
                                : The(n, spanish, false);

        case "shifted":
          return spanish ? The(n, true, false) + (n.Feminine ? " desplazadas" : " desplazados") : "the shifted " + n.EnMany;

        case "colours":
          return spanish ? "los colores" : "the colours";

        case "computed":
          return Computed(m, spanish, logic, depth);

        default:
          // FromRhino is checked before Internal, so a meaning marked both reads "from Rhino".
          if (m.FromRhino) return The(n, spanish, singular) + (spanish ? " de Rhino" : " from Rhino");
          if (m.Internal) return spanish
            ? The(n, true, singular) + (singular ? (n.Feminine ? " internalizada" : " internalizado")
                                                 : (n.Feminine ? " internalizadas" : " internalizados"))
            : "the internalised " + (singular ? n.EnOne : n.EnMany);
          return The(n, spanish, singular);
      }
    }

    // What a computed value is. A short written expression is quoted as it stands; a long one
    // is only called computed; otherwise the operation is said with its operands.
    private static string Computed(Meaning m, bool spanish, Logic logic, int depth)
    {
      // Any Detail longer than two characters counts as a written expression, except the three
      // named keywords. "x*2+1" reads "the results of «x*2+1»", and anything over 40 characters is
      // only called computed. Operators one or two characters long pass through to the switch.
      if (!string.IsNullOrEmpty(m.Detail) && m.Detail.Length > 2 && m.Detail != "remap"
        && m.Detail != "negative" && m.Detail != "absolute")
        return m.Detail.Length > 40
          ? (spanish ? "los valores calculados" : "the computed values")
          : (spanish ? "los resultados de «" + m.Detail + "»" : "the results of «" + m.Detail + "»");

      // Operands are phrased only to depth 1. Deeper, or with no Of, the wording stays generic.
      if (depth > 1 || m.Of == null) return spanish ? "los valores calculados" : "the computed values";

      string left = Np(m.Of, spanish, logic, depth + 1);
      string right = m.By == null ? null : Np(m.By, spanish, logic, depth + 1);

      switch (m.Detail)
      {
        // Without a second operand, a binary operator gives back its left operand's phrase alone.
        case "+": return right == null ? left : left + (spanish ? " más " : " plus ") + right;
        case "-": return right == null ? left : left + (spanish ? " menos " : " minus ") + right;
        case "*": return right == null ? left : left + (spanish ? " por " : " times ") + right;
        case "/": return right == null ? left : left + (spanish ? " entre " : " divided by ") + right;
        case "^": return right == null ? left : left + (spanish ? " elevados a " : " to the power ") + right;
        case "negative": return spanish ? "el negativo de " + left : "the negative of " + left;
        case "absolute": return spanish ? "el valor absoluto de " + left : "the absolute value of " + left;
        // Rescaling keeps the operand's phrase and marks it with a trailing word.
        case "remap": return spanish ? left + ", reescalados" : left + ", rescaled";
        default: return spanish ? "los valores calculados" : "the computed values";
      }
    }
  }
}
