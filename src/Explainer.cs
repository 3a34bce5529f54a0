/*
 * Turns an OpGraph into an Explanation: the operations are divided into numbered parts, and each
 * part gets a title, a summary and details, followed by an overview and the full notes text.
 * Analyse builds a new Reading for each call. Its constructor indexes who consumes each output and
 * gives every component a role, and Run then calls Split, Order, the part writers, Overview and
 * Notes in that order, because each needs the part numbers and steps the earlier ones fill in. The
 * shared array part maps each component to its part, or -1, and is handed out as PartOf. Wording
 * comes from a Logic object and nouns from OpKnowledge, and the static helpers at the end shape
 * strings in both languages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalvolix
{
    /// <summary>
    /// Explains a definition in plain language: what comes in, what is done to it, and what it hands back.
    /// The operations are split into chapters, loose inputs, viewers and notes are gathered into the chapter
    /// they sit beside, and the chapters are told in the order the data flows through them.
    /// </summary>
    public static class Explainer
    {
        /// <summary>
        /// Explains the whole graph.
        /// </summary>
        public static Explanation Analyse(OpGraph graph, Language language)
        {
            // The whole graph is the same as no selection.
            return Analyse(graph, language, false);
        }

        /// <summary>
        /// Explains the graph, or the selection of it when <paramref name="selection"/> is true.
        /// </summary>
        public static Explanation Analyse(OpGraph graph, Language language, bool selection)
        {
            // A null graph throws. Each call builds its own Reading, so no state carries over from
            // one analysis to the next.
            if (graph == null) throw new ArgumentNullException("graph");
            return new Reading(graph, language, selection).Run();
        }

        /// <summary>
        /// Holds everything one analysis works out; Run is meant to be called once per instance.
        /// </summary>
        sealed class Reading
        {
            /// <summary>
            /// The most steps told for one part; the rest are counted as left out.
            /// </summary>
            const int MaxSteps = 8;
            /// <summary>
            /// The most steps joined into one sentence of a part's summary, and the most parts
            /// joined into one sentence of the overview.
            /// </summary>
            const int PerSentence = 3;
            /// <summary>
            /// The most parts the overview describes; the rest are counted in a closing sentence.
            /// </summary>
            const int MaxOverview = 6;
            /// <summary>
            /// The longest a generated title may be, in characters, while it still has more than
            /// one phrase.
            /// </summary>
            const int TitleLength = 60;

            readonly OpGraph graph;
            readonly Language language;
            readonly bool es;
            readonly bool selection;
            readonly int n;
            readonly Role[] role;
            readonly List<int[]>[] consumers;   // per producer: {consumer, input, output}
            readonly Logic logic;
            /// <summary>
            /// The distance within which items count as near; Near sets it during Split.
            /// </summary>
            float near;

            readonly List<ExplainPart> parts = new List<ExplainPart>();

            /// <summary>
            /// The part index of each component, or -1 for none; it is renumbered to reading order
            /// in Order.
            /// </summary>
            int[] part = new int[0];

            public Reading(OpGraph graph, Language language, bool selection)
            {
                this.graph = graph;
                this.language = language;
                this.selection = selection;
                es = language == Language.Spanish;
                n = graph.Nodes.Count;
                role = new Role[n];
                consumers = new List<int[]>[n];
                for (int i = 0; i < n; i++) consumers[i] = new List<int[]>();
                // Inverts each input's source list into a list of readers per producer. When input
                // 1 of node 5 takes output 0 of node 2, consumers[2] gets {5, 1, 0}. Sources
                // outside the graph and wires from a node to itself are skipped.
                for (int c = 0; c < n; c++)
                    for (int j = 0; j < graph.Nodes[c].Inputs.Count; j++)
                        foreach (var src in graph.Nodes[c].Inputs[j].Sources)
                            if (Valid(src[0]) && src[0] != c) consumers[src[0]].Add(new[] { c, j, src[1] });
                // The role needs to know whether anything reads the node, since a panel's role
                // depends on it.
                for (int i = 0; i < n; i++) role[i] = RoleOf(graph.Nodes[i], consumers[i].Count > 0);
                logic = new Logic(graph, language);
            }

            // By what it does, a component is an input set by the reader, a note, a viewer, or an operation.
            static Role RoleOf(OpNode node, bool read)
            {
                switch (node.Kind)
                {
                    case "slider":
                    case "toggle":
                    case "button":
                    case "swatch":
                    case "list":
                        return Role.Input;
                    case "note":
                        return Role.Note;
                    case "viewer":
                        return Role.Viewer;
                    case "panel":
                        // An unwired panel holds a fixed value, and a wired one shows what it is given.
                        return node.Wired ? (read ? Role.Operation : Role.Viewer) : (read ? Role.Input : Role.Note);
                    // A wired parameter passes data on, so it counts as a step; an unwired one
                    // holds data the reader set.
                    case "param":
                        return node.Wired ? Role.Operation : Role.Input;
                    default:
                        return Role.Operation;
                }
            }

            bool Valid(int i) { return i >= 0 && i < n; }

            /// <summary>
            /// The order matters: Split fills the parts and the part array, Order numbers them and
            /// fills their steps, the writers need both, and Notes needs the overview already
            /// stored in the result.
            /// </summary>
            public Explanation Run()
            {
                Split();
                Order();

                var result = new Explanation { Language = language };
                foreach (var p in parts)
                {
                    if (p.Inputs) WriteInputs(p);
                    else Write(p);
                    result.Parts.Add(p);
                }
                result.PartOf = part;
                result.Overview = Overview();
                result.Notes = Notes(result);
                return result;
            }

            #region Dividing

            /// <summary>
            /// Only non-context operations are divided by Chapters. Inputs, viewers and notes then
            /// join the nearest chapter they are tied to, and inputs left over are clustered into
            /// chapters of their own. Context components never get a part.
            /// </summary>
            void Split()
            {
                // Every component starts without a part.
                part = Enumerable.Repeat(-1, n).ToArray();
                var owned = Enumerable.Range(0, n).Where(i => role[i] == Role.Operation && !graph.Nodes[i].Context).ToList();
                var parts = Chapters.Split(graph, owned, logic.Ties());
                for (int k = 0; k < parts.Count; k++)
                    foreach (int i in parts[k]) part[i] = k;
                // The near distance is worked out over all non-context components, before the
                // loose items are placed.
                near = Near();

                var gathered = new List<int>();
                for (int i = 0; i < n; i++)
                {
                    // Operations already have their chapter, and context components take none.
                    if (role[i] == Role.Operation || graph.Nodes[i].Context) continue;
                    var around = new SortedSet<int>();
                    // An input is tied to the chapters that read it; a viewer is tied to the
                    // chapters that feed it.
                    if (role[i] == Role.Input)
                        foreach (int[] e in consumers[i]) if (part[e[0]] >= 0) around.Add(part[e[0]]);
                    if (role[i] == Role.Viewer)
                        foreach (OpPort port in graph.Nodes[i].Inputs)
                            foreach (int[] e in port.Sources) if (Valid(e[0]) && part[e[0]] >= 0) around.Add(part[e[0]]);
                    // A note is a candidate for every chapter and is placed by distance alone.
                    // Inputs and viewers also become candidates for any chapter holding an
                    // operation from their own user group.
                    int own = graph.Nodes[i].UserGroup;
                    for (int k = 0; k < parts.Count; k++)
                    {
                        if (role[i] != Role.Note)
                        {
                            if (own < 0) continue;
                            if (!parts[k].Any(m => graph.Nodes[m].UserGroup == own)) continue;
                        }
                        around.Add(k);
                    }

                    // The item joins the nearest chapter it is tied to, if that chapter is close enough.
                    int best = -1;
                    double closest = Double.MaxValue;
                    foreach (int k in around)
                    {
                        double gap = GapTo(i, parts[k]);
                        if (gap < closest) { closest = gap; best = k; }
                    }
                    // On equal gaps the lower chapter index wins, since only a strictly smaller
                    // gap replaces the best. A note or viewer that is not near enough gets no
                    // part, while an input waits to be clustered.
                    if (best >= 0 && closest <= near) { part[i] = best; parts[best].Add(i); }
                    else if (role[i] == Role.Input) gathered.Add(i);
                }

                // Loose inputs that are close to one another form together a chapter of inputs; a single
                // loose input takes no chapter of its own.
                foreach (var cluster in Clusters(gathered))
                {
                    if (cluster.Count < 2) continue;
                    foreach (int i in cluster) part[i] = parts.Count;
                    parts.Add(cluster);
                }

                // A part with no operation is a part of inputs, which happens for the clusters
                // added above. Members are sorted by component number, and Bounds covers them all.
                foreach (var members in parts)
                {
                    var p = new ExplainPart();
                    p.Members.AddRange(members.OrderBy(m => m));
                    p.Inputs = members.All(m => role[m] != Role.Operation);
                    p.Bounds = Union(members);
                    this.parts.Add(p);
                }
            }

            // How close counts as near: three times the median gap between each item and its nearest
            // neighbour, and never less than 60.
            float Near()
            {
                var gaps = new List<double>();
                for (int i = 0; i < n; i++)
                {
                    if (graph.Nodes[i].Context) continue;
                    double closest = Double.MaxValue;
                    for (int j = 0; j < n; j++)
                        if (j != i && !graph.Nodes[j].Context) closest = Math.Min(closest, Chapters.Gap(graph.Nodes[i].Bounds, graph.Nodes[j].Bounds));
                    if (closest < Double.MaxValue) gaps.Add(closest);
                }
                gaps.Sort();
                double typical = gaps.Count == 0 ? 20 : gaps[gaps.Count / 2];
                return (float)Math.Max(60, 3 * typical);
            }

            // How far an item is from the nearest thing in a set.
            double GapTo(int i, List<int> members)
            {
                double gap = Double.MaxValue;
                foreach (int j in members)
                    if (j != i) gap = Math.Min(gap, Chapters.Gap(graph.Nodes[i].Bounds, graph.Nodes[j].Bounds));
                return gap;
            }

            // The items linked into groups, each item joining a group when it lies near one of its members.
            List<List<int>> Clusters(List<int> items)
            {
                var found = new List<List<int>>();
                var spoken = new HashSet<int>();
                foreach (int start in items)
                {
                    if (!spoken.Add(start)) continue;
                    var group = new List<int> { start };
                    for (int k = 0; k < group.Count; k++)
                        foreach (int j in items)
                            if (spoken.Contains(j) || Chapters.Gap(graph.Nodes[group[k]].Bounds, graph.Nodes[j].Bounds) > near) continue;
                            else { spoken.Add(j); group.Add(j); }
                    found.Add(group);
                }
                return found;
            }

            /// <summary>
            /// Returns an empty rectangle when there are no members.
            /// </summary>
            RectangleF Union(IEnumerable<int> members)
            {
                RectangleF all = RectangleF.Empty;
                bool first = true;
                foreach (int i in members) { all = first ? graph.Nodes[i].Bounds : RectangleF.Union(all, graph.Nodes[i].Bounds); first = false; }
                return all;
            }

            #endregion

            #region Order and steps

            /// <summary>
            /// Builds the links between chapters, one for each chapter that feeds another, orders
            /// the chapters by data flow, and then renumbers both the part list and the part array
            /// to match. Part numbers start at 1, while indexes into the part array stay 0-based.
            /// </summary>
            void Order()
            {
                int count = parts.Count;
                var after = new HashSet<int>[count];
                var before = new int[count];
                for (int k = 0; k < count; k++) after[k] = new HashSet<int>();
                for (int c = 0; c < n; c++)
                {
                    if (part[c] < 0) continue;
                    foreach (OpPort port in graph.Nodes[c].Inputs)
                        foreach (int[] e in port.Sources)
                        {
                            if (!Valid(e[0]) || part[e[0]] < 0 || part[e[0]] == part[c]) continue;
                            // HashSet.Add returns false for a link already seen, so before counts
                            // each feeding chapter once; Flow lowers the count once per link, and
                            // counting a link twice would keep a chapter waiting forever for the
                            // fallback.
                            if (after[part[e[0]]].Add(part[c])) before[part[c]]++;
                        }
                }

                var order = Flow(count, after, before, k => parts[k].Bounds);
                var number = new int[count];
                // number maps each old chapter index to its place in the new order.
                for (int k = 0; k < order.Count; k++) number[order[k]] = k;
                var reordered = order.Select(k => parts[k]).ToList();
                parts.Clear();
                parts.AddRange(reordered);
                for (int i = 0; i < n; i++) if (part[i] >= 0) part[i] = number[part[i]];

                for (int k = 0; k < parts.Count; k++)
                {
                    var p = parts[k];
                    p.Number = k + 1;
                    p.Steps.AddRange(Steps(p.Members.Where(m => role[m] == Role.Operation).ToList()));
                    p.UserGroup = OwnGroup(p, k);
                }
            }

            // The order things are done in, from what each wire means. Among those free to run, the one to
            // the left and above comes first. A cycle in the data must not stop the result.
            static List<int> Flow(int count, HashSet<int>[] after, int[] before, Func<int, RectangleF> box)
            {
                var needs = (int[])before.Clone();
                var spoken = new bool[count];
                var order = new List<int>();
                // On each round the earliest box among the items whose inputs have all come is
                // taken. When none is free because of a cycle, the earliest unplaced item is taken
                // anyway, so every item is placed exactly once. For A feeding B, with C free, A
                // and C at left 0 (C lower) and B at left 200, the order is A, C, B.
                while (order.Count < count)
                {
                    int item = -1;
                    for (int k = 0; k < count; k++)
                        if (!spoken[k] && needs[k] == 0 && (item < 0 || Earlier(box(k), box(item)))) item = k;
                    if (item < 0)
                        for (int k = 0; k < count; k++)
                            if (!spoken[k] && (item < 0 || Earlier(box(k), box(item)))) item = k;
                    spoken[item] = true;
                    order.Add(item);
                    foreach (int next in after[item]) needs[next]--;
                }
                return order;
            }

            // Reading order: starting edge first, the upper edge on a tie.
            static bool Earlier(RectangleF a, RectangleF b)
            {
                return a.Left < b.Left - 0.5f || (Math.Abs(a.Left - b.Left) <= 0.5f && a.Top < b.Top);
            }

            // The steps, from what each one's result is passed to: what is handed along comes before the
            // things that are made with it, and steps free at the same time keep their reading order.
            List<int> Steps(List<int> members)
            {
                var index = new Dictionary<int, int>();
                for (int i = 0; i < members.Count; i++) index[members[i]] = i;
                var after = new HashSet<int>[members.Count];
                var needs = new int[members.Count];
                for (int i = 0; i < members.Count; i++) after[i] = new HashSet<int>();
                for (int c = 0; c < members.Count; c++)
                    foreach (OpPort port in graph.Nodes[members[c]].Inputs)
                        foreach (int[] e in port.Sources)
                        {
                            int from;
                            if (!index.TryGetValue(e[0], out from) || from == c) continue;
                            if (after[from].Add(c)) needs[c]++;
                        }
                return Flow(members.Count, after, needs, i => graph.Nodes[members[i]].Bounds).Select(i => members[i]).ToList();
            }

            // The single UserGroup the whole part sits inside, or -1 when it spans more than that group.
            int OwnGroup(ExplainPart p, int k)
            {
                List<int> ops = p.Members.Where(m => role[m] == Role.Operation).ToList();
                if (ops.Count == 0) return -1;
                int group = graph.Nodes[ops[0]].UserGroup;
                if (group < 0 || ops.Any(m => graph.Nodes[m].UserGroup != group)) return -1;
                for (int i = 0; i < n; i++)
                    if (graph.Nodes[i].UserGroup == group && role[i] == Role.Operation && part[i] != k) return -1;
                return group;
            }

            #endregion

            #region Writing a part

            /// <summary>
            /// Tells the chosen steps in order, grouping them into sentences, then picks a title
            /// and adds details about the inputs used, the parts that feed it, the parts it feeds,
            /// what it shows, canvas notes, and how many steps were left out.
            /// </summary>
            void Write(ExplainPart p)
            {
                int self = p.Number - 1;
                int omitted;
                Dictionary<int, int> times;
                var steps = Telling(p, out omitted, out times);

                // Context for the wording: Previous and Said are updated after every step so a
                // phrase can refer back to earlier results. Spoken and PartsNamed are used below
                // so the details do not repeat inputs and parts the sentences already named.
                var tell = new Telling { Part = self, PartOf = i => Valid(i) ? part[i] : -1 };
                var spoken = new List<string>();
                var heard = new List<string>();
                var titles = new List<Tuple<int, int, string>>();
                var notes = new List<string>();
                bool inferred = false;

                // per is the number of sentences, the step count divided by three and rounded up,
                // with at least one.
                int per = Math.Max(1, (steps.Count + PerSentence - 1) / PerSentence);
                int made = 0;

                for (int i = 0; i < steps.Count; i++)
                {
                    Fact fact = logic.FactOf(steps[i]);

                    string said = logic.Say(fact, tell);
                    if (!string.IsNullOrEmpty(said))
                    {
                        int count;
                        // A sentence that stood for several merged steps gets their count
                        // appended.
                        if (times.TryGetValue(steps[i], out count) && count > 1) said += T(", " + count + " times", ", " + count + " veces");
                        if (!heard.Contains(said)) heard.Add(said);
                        // A separate short wording for the title, ranked by the step's weight and
                        // then its position.
                        string titled = logic.Say(fact, new Telling { Title = true });
                        if (!string.IsNullOrEmpty(titled)) titles.Add(Tuple.Create(fact.Weight, i, titled));
                        foreach (string note in es ? fact.NotesEs : fact.NotesEn) if (!notes.Contains(note)) notes.Add(note);
                        // The part is marked as inferred when a step, or any step it covers, was
                        // read from a name or code.
                        inferred |= fact.Inferred || fact.Covers.Any(c => logic.FactOf(c) != null && logic.FactOf(c).Inferred);
                    }

                    // Previous follows every step, even one that says nothing.
                    tell.Previous = fact.Result;
                    if (fact.Result != null && !tell.Said.Contains(fact.Result)) tell.Said.Add(fact.Result);

                    // At most three steps to a sentence.
                    // A break where nothing was heard still counts, so the later breaks fall in place.
                    if (i + 1 == (made + 1) * steps.Count / per)
                    {
                        if (heard.Count > 0)
                        {
                            spoken.Add(Sentence(Chain(heard)));
                            heard.Clear();
                            // A new sentence starts without a previous result to refer to.
                            tell.Previous = null;
                        }
                        made++;
                    }
                }
                if (heard.Count > 0) spoken.Add(Sentence(Chain(heard)));
                p.Summary = spoken.Count > 0 ? String.Join(" ", spoken) : T("Passes the data on.", "Pasa los datos.");
                // A meaningful user group name wins over the generated title.
                p.Title = GroupName(p) ?? Title(titles);

                // What it is given.
                var feeds = new List<string>();
                var uses = new HashSet<int>();
                foreach (int s in p.Steps)
                    foreach (OpPort port in graph.Nodes[s].Inputs)
                        foreach (int[] e in port.Sources)
                            if (Valid(e[0]) && role[e[0]] == Role.Input && !tell.Spoken.Contains(e[0]) && uses.Add(e[0])) feeds.Add(InputName(e[0], true));
                // "also uses" when the sentences already named some input.
                if (feeds.Count > 0)
                    p.Details.Add(Sentence((tell.Spoken.Any(x => Valid(x) && role[x] == Role.Input) ? T("also uses ", "también usa ") : T("uses ", "usa ")) + Join(Cap(feeds, 6))));
                // Earlier operation parts that feed this one, by their 1-based number, less the
                // parts the sentences already named.
                var from = new SortedSet<int>();
                foreach (int i in p.Members)
                    foreach (OpPort port in graph.Nodes[i].Inputs)
                        foreach (int[] e in port.Sources)
                            if (Valid(e[0]) && part[e[0]] >= 0 && part[e[0]] != self && role[e[0]] == Role.Operation) from.Add(part[e[0]] + 1);
                from.ExceptWith(tell.PartsNamed);
                if (from.Count > 0) p.Details.Add(Sentence(T("takes data from ", "recibe datos de ") + Parts(from)));
                // What it hands back.
                Feeds(p);

                var shown = Shown(p);
                if (shown.Count > 0) p.Details.Add(Sentence(T("shows ", "muestra ") + Join(shown.Select(Plural).ToList()) + T(" in the viewport", " en el visor")));

                foreach (string note in notes) p.Details.Add(note);
                if (inferred) p.Details.Add(T("Some of these steps are read from their names or their code: what they do is likely, not certain.", "Algunos de estos pasos se interpretan a partir de su nombre o de su código: lo que hacen es probable, no seguro."));
                if (omitted > 0)
                    p.Details.Add(es
                        ? (omitted == 1 ? "Hay un paso menor más que no se describe." : "Hay " + omitted + " pasos menores más que no se describen.")
                        : (omitted == 1 ? "One smaller step is left out." : omitted + " smaller steps are left out."));

                Notes(p);
            }

            /// <summary>
            /// Values are named with their current value, and other inputs by what they hold. For
            /// example, "sets «Count» (12) and a toggle, and takes the curves from Rhino".
            /// </summary>
            void WriteInputs(ExplainPart p)
            {
                p.Title = GroupName(p) ?? T("Inputs", "Entradas");
                var values = p.Members.Where(m => role[m] == Role.Input && IsValue(m)).Select(m => ValueName(m, false)).ToList();
                var inputs = p.Members.Where(m => role[m] == Role.Input && !IsValue(m)).Select(m => InputName(m, false)).ToList();
                var said = new List<string>();
                if (values.Count > 0) said.Add(T("sets ", "fija ") + Join(Cap(values, 8)));
                if (inputs.Count > 0) said.Add(T("takes ", "toma ") + Join(Cap(inputs, 6)));
                p.Summary = said.Count == 0 ? T("Holds the inputs.", "Reúne las entradas.") : Sentence(String.Join(T(", and ", ", y "), said));
                Feeds(p);
                Notes(p);
            }

            /// <summary>
            /// Lists the 1-based numbers of the other parts that read any member of this one.
            /// </summary>
            void Feeds(ExplainPart p)
            {
                int self = p.Number - 1;
                var given = new SortedSet<int>();
                foreach (int i in p.Members)
                    foreach (int[] e in consumers[i])
                        if (part[e[0]] >= 0 && part[e[0]] != self) given.Add(part[e[0]] + 1);
                if (given.Count > 0) p.Details.Add(Sentence(T("feeds ", "alimenta ") + Parts(given)));
            }

            /// <summary>
            /// Only the first 140 characters of each canvas note are kept, and guillemets are
            /// removed before quoting so the quote marks do not nest.
            /// </summary>
            void Notes(ExplainPart p)
            {
                foreach (int i in p.Members.Where(x => role[x] == Role.Note))
                {
                    string text = Short(graph.Nodes[i].Value, 140);
                    if (!string.IsNullOrEmpty(text)) p.Details.Add(T("Note on the canvas: ", "Nota en el lienzo: ") + "«" + Clean(text) + "»");
                }
            }

            List<int> Telling(ExplainPart p, out int omitted)
            {
                Dictionary<int, int> times;
                return Telling(p, out omitted, out times);
            }

            // The steps worth telling, and how many times each one's sentence repeats. Steps of weight one
            // or more that no other step in the part covers are told first; repeated sentences are told once,
            // and beyond eight only the weightiest are kept.
            List<int> Telling(ExplainPart p, out int omitted, out Dictionary<int, int> times)
            {
                var scope = new HashSet<int>(p.Members);
                var steps = p.Steps.Where(s => logic.FactOf(s) != null).ToList();
                // CoveredBy gives a negative result when no step in the part covers this one. When
                // nothing weighty is left uncovered, every weighty step is taken; when none is
                // weighty, every step with a fact is taken.
                var told = steps.Where(s => logic.FactOf(s).Weight >= 1 && logic.CoveredBy(s, scope) < 0).ToList();
                if (told.Count == 0) told = steps.Where(s => logic.FactOf(s).Weight >= 1).ToList();
                if (told.Count == 0) told = steps;
                times = new Dictionary<int, int>();
                var kept = new Dictionary<string, int>();
                var bySentence = new List<int>();
                foreach (int s in told)
                {
                    string sentence = logic.Sentence(s) ?? "";
                    int first;
                    // Steps with the same non-empty sentence are told once, at the first of them,
                    // with a count. Steps without a sentence are never merged.
                    if (sentence.Length > 0 && kept.TryGetValue(sentence, out first)) { times[first]++; continue; }
                    kept[sentence] = s;
                    times[s] = 1;
                    bySentence.Add(s);
                }
                told = bySentence;
                omitted = 0;
                if (told.Count > MaxSteps)
                {
                    // With 10 steps, the 8 weightiest are kept (the earlier one wins a tie), they
                    // stay in their original order, and 2 are counted as left out.
                    var shown = new HashSet<int>(told.Select((s, i) => new { s, i }).OrderByDescending(x => logic.FactOf(x.s).Weight).ThenBy(x => x.i).Take(MaxSteps).Select(x => x.s));
                    omitted = told.Count - MaxSteps;
                    told = told.Where(shown.Contains).ToList();
                }
                return told;
            }

            // Ordered phrases joined as a chain: "A, then B" when the phrase before the last already holds
            // an "and", so nobody is left guessing which "and" belongs where.
            string Chain(List<string> phrases)
            {
                if (phrases.Count < 2) return Join(phrases);
                string last = phrases[phrases.Count - 2];
                bool commas = es ? Regex.IsMatch(last, @"\s[ye]\s") : last.Contains(" and ");
                string rest = String.Join(", ", phrases.Take(phrases.Count - 1));
                if (commas) return rest + T(", then ", ", y luego ") + phrases[phrases.Count - 1];
                if (!es && phrases.Count > 2 && phrases.Take(phrases.Count - 1).Any(x => x.Contains(",")))
                    return rest + ", and " + phrases[phrases.Count - 1];
                return Join(phrases);
            }

            /// <summary>
            /// Takes up to three different phrases by weight, then position, and tells them in step
            /// order. The least weighty is dropped while the text is longer than 60 characters and
            /// more than one phrase is left, and "Data" is used when there is none.
            /// </summary>
            string Title(List<Tuple<int, int, string>> titles)
            {
                var chosen = new List<Tuple<int, int, string>>();
                foreach (var t in titles.OrderByDescending(x => x.Item1).ThenBy(x => x.Item2))
                {
                    if (chosen.Count == 3) break;
                    if (!chosen.Any(c => c.Item3 == t.Item3)) chosen.Add(t);
                }
                Func<string> text = () => Join(chosen.OrderBy(c => c.Item2).Select(c => c.Item3).ToList());
                while (chosen.Count > 1 && text().Length > TitleLength) chosen.RemoveAt(chosen.Count - 1);
                return chosen.Count == 0 ? T("Data", "Datos") : Capital(text());
            }

            /// <summary>
            /// Null when the group index is out of range, or when the cleaned name is empty or just
            /// "Group" in any case.
            /// </summary>
            string GroupName(ExplainPart p)
            {
                if (p.UserGroup < 0 || p.UserGroup >= graph.UserGroups.Count) return null;
                string name = Clean(graph.UserGroups[p.UserGroup]);
                return name.Length == 0 || Same(name, "Group") ? null : name;
            }

            /// <summary>
            /// Only previewed operations whose results nothing reads are counted, each by its first
            /// geometry output, and every kind of geometry is listed once.
            /// </summary>
            List<string> Shown(ExplainPart p)
            {
                var shown = new List<string>();
                foreach (int o in p.Members)
                {
                    var node = graph.Nodes[o];
                    if (role[o] != Role.Operation || !node.Preview || consumers[o].Count > 0) continue;
                    for (int i = 0; i < node.Outputs.Count; i++)
                    {
                        string key = logic.Out(o, i).Key;
                        if (!Noun(key).Geometry) continue;
                        if (!shown.Contains(key)) shown.Add(key);
                        break;
                    }
                }
                return shown;
            }
            #endregion

            #region What a component is

            /// <summary>
            /// Tests run from the most specific name to the least, so "IronPython" and "Python 3"
            /// are found before plain "Python". The "VB" test is case-sensitive, and an empty
            /// string means none was recognised.
            /// </summary>
            static string ScriptLanguage(OpNode node)
            {
                string n = node.Name ?? "";
                if (n.IndexOf("C#", StringComparison.OrdinalIgnoreCase) >= 0) return "C#";
                if (n.IndexOf("IronPython", StringComparison.OrdinalIgnoreCase) >= 0) return "IronPython";
                if (n.IndexOf("Python 3", StringComparison.OrdinalIgnoreCase) >= 0 || n.IndexOf("Python3", StringComparison.OrdinalIgnoreCase) >= 0) return "Python 3";
                if (n.IndexOf("Python", StringComparison.OrdinalIgnoreCase) >= 0) return "Python";
                if (n.IndexOf("VB", StringComparison.Ordinal) >= 0) return "VB";
                return "";
            }

            // What a component's first output holds.
            string Key(int o) { return logic.Out(o, 0).Key; }

            // A value is one a person would set: any input other than a parameter, or a parameter that holds
            // no geometry.
            bool IsValue(int o)
            {
                if (role[o] != Role.Input) return false;
                return graph.Nodes[o].Kind != "param" || !Noun(Key(o)).Geometry;
            }

            /// <summary>
            /// A named input is given with its quoted nickname, then one from Rhino, then an
            /// internalised one, and otherwise just by what it holds. article picks "the curves"
            /// over "curves", and Spanish endings agree with the noun's gender.
            /// </summary>
            string InputName(int o, bool article)
            {
                if (IsValue(o)) return ValueName(o, false);
                var node = graph.Nodes[o];
                string key = Key(o);
                string name = Clean(node.NickName);
                if (node.Named && name.Length > 0) return (article ? The(key) : Plural(key)) + " «" + name + "»";
                if (node.Referenced) return (article ? The(key) : Plural(key)) + T(" from Rhino", " de Rhino");
                if (node.Internalised) return es ? (article ? The(key) : Plural(key)) + (Noun(key).Feminine ? " internalizadas" : " internalizados") : (article ? "the " : "") + "internalised " + Plural(key);
                return article ? The(key) : Plural(key);
            }

            /// <summary>
            /// A slider named «Count» at 12 reads "«Count» (12)"; when a title is asked for, only
            /// the name is given. Without a name or a value it falls back to the kind, such as "a
            /// slider".
            /// </summary>
            string ValueName(int o, bool title)
            {
                var node = graph.Nodes[o];
                string name = Clean(node.NickName);
                string quoted = node.Named && name.Length > 0 ? "«" + name + "»" : null;
                string phrase = Short(node.Value, 24);
                if (title) return quoted ?? phrase ?? KindWord(node.Kind, 1);
                // The given name comes first, followed by the current value.
                if (quoted != null && phrase != null) return quoted + " (" + phrase + ")";
                return quoted ?? phrase ?? KindWord(node.Kind, 1);
            }

            /// <summary>
            /// Any kind not listed, including "param", is called a parameter.
            /// </summary>
            string KindWord(string kind, int count)
            {
                bool one = count == 1;
                string many = count.ToString();
                switch (kind)
                {
                    case "slider": return one ? T("a slider", "un slider") : many + " sliders";
                    case "toggle": return one ? T("a toggle", "un toggle") : many + " toggles";
                    case "list": return one ? T("a value list", "una lista de valores") : many + T(" value lists", " listas de valores");
                    case "panel": return one ? T("a panel", "un panel") : many + T(" panels", " paneles");
                    case "button": return one ? T("a button", "un botón") : many + T(" buttons", " botones");
                    case "swatch": return one ? T("a colour swatch", "una muestra de color") : many + T(" colour swatches", " muestras de color");
                    default: return one ? T("a parameter", "un parámetro") : many + T(" parameters", " parámetros");
                }
            }
            #endregion

            #region The vocabulary

            static OpKnowledge.Noun Noun(string key) { return OpKnowledge.NounOf(key); }
            string Plural(string key) { var c = Noun(key); return es ? c.EsMany : c.EnMany; }
            /// <summary>
            /// Spanish uses "las" or "los" by the noun's gender.
            /// </summary>
            string The(string key) { var c = Noun(key); return es ? (c.Feminine ? "las " : "los ") + c.EsMany : "the " + c.EnMany; }
            #endregion

            #region The overview

            /// <summary>
            /// Sentences in order: how many parts, the inputs, the strongest step of up to six
            /// parts, what is shown in the viewport, the plugins used, and any scripts and
            /// clusters.
            /// </summary>
            string Overview()
            {
                var sentences = new List<string>();
                string noun = selection ? T("the selection", "la selección") : T("this definition", "esta definición");
                // Only context components means there is nothing to explain.
                if (!Enumerable.Range(0, n).Any(i => !graph.Nodes[i].Context))
                    return Sentence(noun + T(" has nothing to explain", " no tiene nada que explicar"));
                sentences.Add(Sentence(noun + (parts.Count == 0 ? T(" has no operations", " no tiene ninguna operación") : T(" has ", " tiene ") + (parts.Count == 1 ? T("one part", "una parte") : parts.Count + T(" parts", " partes")))));

                var inputs = InputsSaid();
                if (inputs.Count > 0) sentences.Add(Sentence(T("its inputs are ", "sus entradas son ") + Join(inputs)));

                var doing = new List<string>();
                // A fresh context without a part, shared across parts so each phrase can refer to
                // the previous part's result.
                var tell = new Telling();
                int read = 0;
                int left = 0;
                foreach (var p in parts.Where(x => !x.Inputs))
                {
                    int omitted;
                    var told = Telling(p, out omitted);
                    if (told.Count == 0) continue;
                    // Parts past the sixth are counted if they have something to tell.
                    if (read == MaxOverview) { left++; continue; }
                    // The strongest step is the weightiest one, and the earliest of them on a tie.
                    int strong = told.Select((s, i) => new { s, i }).OrderByDescending(x => logic.FactOf(x.s).Weight).ThenBy(x => x.i).First().s;
                    Fact fact = logic.FactOf(strong);
                    string said = logic.Say(fact, tell);
                    if (string.IsNullOrEmpty(said)) continue;
                    doing.Add(said);
                    tell.Previous = fact.Result;
                    read++;
                }
                // Three parts to a sentence; later sentences begin with "then". Spanish drops the
                // subject pronoun.
                for (int i = 0; i < doing.Count; i += PerSentence)
                    sentences.Add(Sentence((i == 0 ? T("it ", "") : T("then it ", "luego ")) + Chain(doing.Skip(i).Take(PerSentence).ToList())));
                if (left > 0)
                    sentences.Add(left == 1 ? T("One more part follows.", "Le sigue una parte más.") : T(left + " more parts follow.", "Le siguen " + left + " partes más."));

                var shown = new List<string>();
                foreach (var p in parts)
                {
                    var s = Shown(p);
                    if (s.Count > 0) shown.Add(Join(s.Select(Plural).ToList()) + " (" + T("part ", "parte ") + p.Number + ")");
                }
                if (shown.Count > 0) sentences.Add(Sentence(T("in the viewport it shows ", "en el visor muestra ") + Join(Cap(shown, 5))));

                // Plugins are grouped by name and listed by component count, the largest first,
                // then by name.
                var components = Enumerable.Range(0, n)
                    .Where(i => graph.Nodes[i].Plugin.Length > 0 && !graph.Nodes[i].Context)
                    .GroupBy(i => graph.Nodes[i].Plugin)
                    .OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.Key + " (" + g.Count() + ")")
                    .ToList();
                if (components.Count > 0) sentences.Add(Sentence(T("it uses components from ", "usa componentes de ") + Join(Cap(components, 6))));

                var custom = new List<string>();
                var scripts = Enumerable.Range(0, n).Where(i => graph.Nodes[i].Kind == "script" && !graph.Nodes[i].Context).ToList();
                if (scripts.Count > 0)
                {
                    var languages = scripts.Select(i => graph.Nodes[i].Named && Clean(graph.Nodes[i].NickName).Length > 0 ? "«" + Clean(graph.Nodes[i].NickName) + "»" : ScriptLanguage(graph.Nodes[i]))
                        .Where(x => x.Length > 0).Distinct().ToList();
                    custom.Add((scripts.Count == 1 ? T("a script", "un script") : scripts.Count + " scripts") + (languages.Count > 0 ? " (" + String.Join(", ", Cap(languages, 4)) + ")" : ""));
                }
                var clusters = Enumerable.Range(0, n).Where(i => graph.Nodes[i].Kind == "cluster" && !graph.Nodes[i].Context).ToList();
                if (clusters.Count > 0)
                {
                    var names = clusters.Select(i => Clean(graph.Nodes[i].NickName)).Where(x => x.Length > 0).Distinct().Select(x => "«" + x + "»").ToList();
                    custom.Add((clusters.Count == 1 ? T("a cluster", "un cluster") : clusters.Count + " clusters") + (names.Count > 0 ? " (" + String.Join(", ", Cap(names, 4)) + ")" : ""));
                }
                if (custom.Count > 0) sentences.Add(Sentence(T("it includes ", "incluye ") + Join(custom)));

                return String.Join(" ", sentences);
            }

            /// <summary>
            /// Kinds are listed in a fixed order, each with a count and any names. Parameters
            /// holding values are counted together, and parameters holding geometry are grouped by
            /// what they hold and by where it comes from (Rhino, internalised or wired).
            /// </summary>
            List<string> InputsSaid()
            {
                var inputs = new List<string>();
                var nodes = Enumerable.Range(0, n).Where(i => role[i] == Role.Input && !graph.Nodes[i].Context).ToList();
                foreach (string kind in new[] { "slider", "toggle", "list", "panel", "button", "swatch" })
                {
                    var of = nodes.Where(i => graph.Nodes[i].Kind == kind).ToList();
                    if (of.Count > 0) inputs.Add(KindWord(kind, of.Count) + Names(of));
                }
                var values = nodes.Where(i => graph.Nodes[i].Kind == "param" && IsValue(i)).ToList();
                if (values.Count > 0) inputs.Add(KindWord("param", values.Count) + Names(values));
                var takes = nodes.Where(i => graph.Nodes[i].Kind == "param" && !IsValue(i));
                foreach (var group in takes.GroupBy(i => Key(i) + "|" + (graph.Nodes[i].Referenced ? "r" : graph.Nodes[i].Internalised ? "i" : "")))
                {
                    int rep = group.First();
                    string key = Key(rep);
                    var node = graph.Nodes[rep];
                    var noun = Noun(key);
                    // The singular is used only for a single parameter holding one item. In
                    // English "an" goes before a vowel letter, and in Spanish "una" before a
                    // feminine noun.
                    bool one = group.Count() == 1 && node.Count == 1;
                    string phrase = one ? (es ? (noun.Feminine ? "una " : "un ") + noun.EsOne : (("aeiou".IndexOf(char.ToLowerInvariant(noun.EnOne[0])) >= 0 ? "an " : "a ")) + noun.EnOne)
                        : Plural(key);
                    string said = node.Referenced ? phrase + T(" from Rhino", " de Rhino")
                        : node.Internalised ? (es ? phrase + (one ? (noun.Feminine ? " internalizada" : " internalizado") : (noun.Feminine ? " internalizadas" : " internalizados")) : (one ? "an internalised " + noun.EnOne : "internalised " + phrase))
                        : phrase;
                    inputs.Add(said + Names(group.ToList()));
                }
                return inputs;
            }

            /// <summary>
            /// Distinct quoted nicknames of named nodes, at most five, or an empty string.
            /// </summary>
            string Names(List<int> nodes)
            {
                var names = nodes.Where(i => graph.Nodes[i].Named && Clean(graph.Nodes[i].NickName).Length > 0).Select(i => "«" + Clean(graph.Nodes[i].NickName) + "»").Distinct().ToList();
                return names.Count == 0 ? "" : " (" + String.Join(", ", Cap(names, 5)) + ")";
            }
            #endregion

            #region The notes

            /// <summary>
            /// The layout is a heading, the overview, then "PARTS" and each part as a "number ·
            /// title" line, its summary and its details, closed by a fixed line. The dialog's Find
            /// and Markdown conversion match this exact heading form.
            /// </summary>
            string Notes(Explanation result)
            {
                var sb = new StringBuilder();
                sb.Append(selection ? T("WHAT THE SELECTION DOES", "QUÉ HACE LA SELECCIÓN") : T("WHAT THIS DEFINITION DOES", "QUÉ HACE ESTA DEFINICIÓN")).Append('\n');
                sb.Append(result.Overview).Append('\n');
                if (parts.Count > 0)
                {
                    sb.Append('\n').Append(T("PARTS", "PARTES")).Append('\n');
                    foreach (var p in parts)
                    {
                        sb.Append('\n').Append(p.Number).Append(" · ").Append(p.Title).Append('\n');
                        sb.Append(p.Summary).Append('\n');
                        foreach (string d in p.Details) sb.Append(d).Append('\n');
                    }
                }
                sb.Append('\n').Append(T("Written by Jalvolix from what flows through each wire: what is made, changed, ordered or chosen, and by which measure. Steps read only from a name or from code are marked as such.", "Escrito por Jalvolix a partir de lo que pasa por cada cable: qué se crea, se transforma, se ordena o se elige, y según qué medida. Los pasos que solo se deducen de un nombre o de un código se indican como tales."));
                return sb.ToString();
            }
            #endregion

            #region Language

            string T(string english, string spanish) { return es ? spanish : english; }

            /// <summary>
            /// {2, 4} gives "parts 2 and 4"; {3} gives "part 3".
            /// </summary>
            string Parts(SortedSet<int> numbers)
            {
                var words = numbers.Select(x => x.ToString()).ToList();
                return words.Count == 1 ? T("part ", "la parte ") + words[0] : T("parts ", "las partes ") + Join(words);
            }

            /// <summary>
            /// Empty items are dropped first. In Spanish "e" replaces "y" before an i sound: "cubos
            /// y esferas" but "cubos e imanes".
            /// </summary>
            string Join(IList<string> items)
            {
                var said = items.Where(x => !String.IsNullOrEmpty(x)).ToList();
                if (said.Count == 0) return "";
                if (said.Count == 1) return said[0];
                string last = said[said.Count - 1];
                return String.Join(", ", said.Take(said.Count - 1)) + (es ? (SoundsLikeI(last) ? " e " : " y ") : " and ") + last;
            }

            /// <summary>
            /// Eight items capped at six keep five and add "3 more", so the list never grows past
            /// max.
            /// </summary>
            List<string> Cap(List<string> items, int max)
            {
                if (items.Count <= max) return items;
                var kept = items.Take(max - 1).ToList();
                kept.Add((items.Count - kept.Count) + T(" more", " más"));
                return kept;
            }
            #endregion
        }

        enum Role
        {
            Input = 0,
            Operation = 1,
            Viewer = 2,
            Note = 3,
        }

        #region Helpers

        // «Y» is written as «e» before a word that starts with an i sound: i, í, or hi before a consonant.
        internal static bool SoundsLikeI(string word)
        {
            string w = (word ?? "").TrimStart('«', '"', '(', ' ').ToLowerInvariant();
            // "hilo" has a consonant after "hi" and takes «e»; "hierro" has a vowel and keeps «y».
            // A bare "hi" counts as an i sound.
            if (w.StartsWith("hi") || w.StartsWith("hí")) return w.Length <= 2 || "aeouáéóú".IndexOf(w[2]) < 0;
            return w.StartsWith("i") || w.StartsWith("í");
        }

        internal static string Capital(string s)
        {
            // Only a leading letter is raised; text starting with a quote mark or digit is left as
            // it is.
            return String.IsNullOrEmpty(s) || !Char.IsLetter(s[0]) ? s : Char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        internal static string Sentence(string s)
        {
            s = (s ?? "").Trim();
            if (s.Length == 0) return s;
            s = Capital(s);
            // "  makes points " becomes "Makes points."; text already ending in a full stop or an
            // ellipsis is not given another.
            return s.EndsWith(".") || s.EndsWith("…") ? s : s + ".";
        }

        internal static string Tidy(string text)
        {
            text = Regex.Replace(text ?? "", @"\s+", " ").Trim();
            // Collapses whitespace and drops any space left before a comma or a full stop.
            return text.Replace(" ,", ",").Replace(" .", ".");
        }

        internal static string Short(string text, int max)
        {
            if (text == null) return null;
            string t = Regex.Replace(text, @"\s+", " ").Trim();
            if (t.Length == 0) return null;
            // With max 24 a 30-character text keeps its first 23 characters plus "…". Null and
            // all-whitespace text give null, which lets callers fall back with ??.
            return t.Length <= max ? t : t.Substring(0, max - 1).TrimEnd() + "…";
        }

        internal static string Clean(string text)
        {
            // Guillemets are removed so that names can be quoted again without nesting.
            return Regex.Replace((text ?? "").Replace("«", "").Replace("»", ""), @"\s+", " ").Trim();
        }

        static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
        #endregion
    }
}
