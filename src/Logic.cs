using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvolix
{
    /// <summary>
    /// The sentence engine behind the notes: what each operation does to what flows into it, said
    /// from the wires rather than from the component alone, so "divides the offset curves into 10
    /// parts" names both the step and what it is given. Built once per reading; every answer is
    /// kept, because the explainer asks for the same facts many times.
    /// </summary>
    public sealed class Logic
    {
        /// <summary>
        /// The past participle of a change, by the name Lexicon gives it: English, then Spanish
        /// masculine and feminine plural, since Words says the changed things in the plural.
        /// </summary>
        public static readonly Dictionary<string, string[]> Participles = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "offset", new[] { "offset", "desfasados", "desfasadas" } },
            { "thickened", new[] { "thickened", "engrosados", "engrosadas" } },
            { "shelled", new[] { "shelled", "vaciados", "vaciadas" } },
            { "split", new[] { "split", "partidos", "partidas" } },
            { "joined", new[] { "joined", "unidos", "unidas" } },
            { "filleted", new[] { "filleted", "redondeados", "redondeadas" } },
            { "chamfered", new[] { "chamfered", "achaflanados", "achaflanadas" } },
            { "rotated", new[] { "rotated", "girados", "giradas" } },
            { "moved", new[] { "moved", "movidos", "movidas" } },
            { "scaled", new[] { "scaled", "escalados", "escaladas" } },
            { "mirrored", new[] { "mirrored", "reflejados", "reflejadas" } },
            { "oriented", new[] { "oriented", "orientados", "orientadas" } },
            { "copied", new[] { "copied", "copiados", "copiadas" } },
            { "projected", new[] { "projected", "proyectados", "proyectadas" } },
            { "cut", new[] { "cut", "cortados", "cortadas" } },
            { "subdivided", new[] { "subdivided", "subdivididos", "subdivididas" } },
            { "smoothed", new[] { "smoothed", "suavizados", "suavizadas" } },
            { "relaxed", new[] { "relaxed", "relajados", "relajadas" } },
            { "inflated", new[] { "inflated", "inflados", "infladas" } },
            { "rebuilt", new[] { "rebuilt", "reconstruidos", "reconstruidas" } },
            { "simplified", new[] { "simplified", "simplificados", "simplificadas" } },
            { "reduced", new[] { "reduced", "reducidos", "reducidas" } },
            { "reversed", new[] { "reversed", "invertidos", "invertidas" } },
            { "shuffled", new[] { "shuffled", "desordenados", "desordenadas" } }
        };

        // A slot, or a bracketed stretch that is only said when its slots say something.
        static readonly Regex piece = new Regex(@"\[([^\]]*)\]|\{([+*]?)([^}]+)\}", RegexOptions.CultureInvariant);
        static readonly Regex slot = new Regex(@"\{([+*]?)([^}]+)\}", RegexOptions.CultureInvariant);

        // What a result says of the step that made it: these relations spell the step out, so the
        // step that reads them covers it.
        static readonly HashSet<string> spelled = new HashSet<string> { "measure", "pick", "branch", "axis", "domain", "computed", "centre", "merged" };

        readonly OpGraph graph;
        readonly bool es;
        readonly Dictionary<int, Fact> facts = new Dictionary<int, Fact>();
        readonly Dictionary<int, Plan> plans = new Dictionary<int, Plan>();
        readonly Dictionary<long, Meaning> outs = new Dictionary<long, Meaning>();
        readonly HashSet<long> busy = new HashSet<long>();
        // A pick made from a sorted list no longer names the sort, yet it says what the sort did.
        readonly Dictionary<Meaning, int> folded = new Dictionary<Meaning, int>();

        /// <summary>The wording of one node: its templates, and which input each slot reads.</summary>
        sealed class Plan
        {
            public string En, Es, TitleEn, TitleEs;
            public int Weight;
            public OpKnowledge.Entry Entry;
            public Lexicon.Verb Verb;
            public int Subject = -1;
            public readonly Dictionary<string, int> Ports = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>What one clause is being filled for, and what it has said so far.</summary>
        sealed class Filling
        {
            public Fact Fact;
            public Plan Plan;
            public bool Spanish, Title;
            public Telling Tell;
            public string Template, Clitic;
            public bool Referred;
        }

        public Logic(OpGraph graph, Language language)
        {
            this.graph = graph;
            es = language == Language.Spanish;
        }

        bool Valid(int i) { return i >= 0 && i < graph.Nodes.Count; }

        // Only what works on its data has something to tell; inputs, notes and viewers are told
        // by the explainer itself, and a wired parameter only passes its data on.
        static bool Acts(OpNode node)
        {
            return node.Kind == "component" || node.Kind == "script" || node.Kind == "expression" || node.Kind == "cluster";
        }

        #region Facts

        /// <summary>What an operation does, or null where the node has nothing to tell.</summary>
        public Fact FactOf(int node)
        {
            Fact fact;
            if (facts.TryGetValue(node, out fact)) return fact;
            fact = Acts(graph.Nodes[node]) ? Build(node) : null;
            facts[node] = fact;
            return fact;
        }

        Fact Build(int node)
        {
            Plan plan = PlanOf(node);
            var fact = new Fact { Node = node, Weight = plan.Weight, Inferred = plan.Entry == null, Result = Out(node, 0) };
            foreach (var pair in plan.Ports)
            {
                Meaning m = pair.Value >= 0 ? Said(node, pair.Value) : null;
                if (m == null) continue;
                fact.Args[pair.Key] = m;
                if (!fact.Mentions.Contains(m)) fact.Mentions.Add(m);
            }
            fact.En = Fill(plan, fact, plan.En, false, null, false);
            fact.Es = Fill(plan, fact, plan.Es, true, null, false);
            fact.TitleEn = Fill(plan, fact, plan.TitleEn, false, null, true);
            fact.TitleEs = Fill(plan, fact, plan.TitleEs, true, null, true);
            foreach (Meaning m in fact.Mentions) Cover(fact, m, 0);
            Notes(node, fact);
            return fact;
        }

        // The steps a fact's sentence already says, through the results it reads.
        void Cover(Fact fact, Meaning m, int depth)
        {
            if (m == null || depth > 2) return;
            int sort;
            if (folded.TryGetValue(m, out sort) && sort != fact.Node) fact.Covers.Add(sort);
            if (!spelled.Contains(m.Rel)) return;
            if (m.Node >= 0 && m.Node != fact.Node && Acts(graph.Nodes[m.Node])) fact.Covers.Add(m.Node);
            Cover(fact, m.Of, depth + 1);
            Cover(fact, m.By, depth + 1);
            Cover(fact, m.Per, depth + 1);
            if (m.Parts != null) foreach (Meaning p in m.Parts) Cover(fact, p, depth + 1);
        }

        // How the data is reshaped on the way in or out, which changes what the step does to it.
        void Notes(int node, Fact fact)
        {
            OpNode op = graph.Nodes[node];
            var en = new List<string>();
            var sp = new List<string>();
            foreach (OpPort port in op.Inputs) Flags(port, true, en, sp);
            foreach (OpPort port in op.Outputs) Flags(port, false, en, sp);
            if (en.Count == 0) return;
            string who = "«" + Label(op) + "» ";
            fact.NotesEn.Add(Explainer.Sentence(who + Words.Join(en, false)));
            fact.NotesEs.Add(Explainer.Sentence(who + Words.Join(sp, true)));
        }

        static void Flags(OpPort port, bool input, List<string> en, List<string> sp)
        {
            string name = "«" + Explainer.Clean(port.Name.Length > 0 ? port.Name : port.NickName) + "»";
            string itsEn = input ? "its input " : "its output ", itsEs = input ? "su entrada " : "su salida ";
            if (port.Flatten) { en.Add("flattens " + itsEn + name + " into one list"); sp.Add("aplana " + itsEs + name + " en una sola lista"); }
            if (port.Graft) { en.Add("grafts " + itsEn + name + ", one branch per item"); sp.Add("injerta " + itsEs + name + ", una rama por elemento"); }
            if (port.Reverse) { en.Add("reverses the order of " + itsEn + name); sp.Add("invierte el orden de " + itsEs + name); }
            if (port.Simplify) { en.Add("simplifies the paths of " + itsEn + name); sp.Add("simplifica las rutas de " + itsEs + name); }
        }

        static string Label(OpNode node)
        {
            string nick = Explainer.Clean(node.NickName);
            return node.Named && nick.Length > 0 ? nick : Explainer.Clean(node.Name);
        }

        /// <summary>The plain sentence of a step in the Logic's language, the same wherever it is told.</summary>
        public string Sentence(int node)
        {
            Fact fact = FactOf(node);
            return fact == null ? null : es ? fact.Es : fact.En;
        }

        /// <summary>The step in the scope whose sentence already says this one, or -1.</summary>
        public int CoveredBy(int node, HashSet<int> scope)
        {
            foreach (int other in scope.OrderBy(x => x))
            {
                if (other == node) continue;
                Fact fact = FactOf(other);
                if (fact != null && fact.Covers.Contains(node)) return other;
            }
            return -1;
        }

        /// <summary>
        /// Steps that share one script text are one piece of content, copied: they are told in one
        /// chapter, wherever they sit.
        /// </summary>
        public List<List<int>> Ties()
        {
            // GroupBy keeps the order in which each text first appears.
            return Enumerable.Range(0, graph.Nodes.Count)
                .Where(i => !graph.Nodes[i].Context && graph.Nodes[i].Kind == "script")
                .Select(i => new { i, text = Regex.Replace(graph.Nodes[i].Code ?? "", @"\s+", " ").Trim() })
                .Where(x => x.text.Length > 0)
                .GroupBy(x => x.text, StringComparer.Ordinal)
                .Select(g => g.Select(x => x.i).ToList())
                .Where(t => t.Count >= 2).ToList();
        }

        #endregion

        #region Plans

        Plan PlanOf(int node)
        {
            Plan plan;
            if (plans.TryGetValue(node, out plan)) return plan;
            OpNode op = graph.Nodes[node];
            plan = new Plan();
            OpKnowledge.Entry entry = OpKnowledge.Find(op);
            if (entry != null)
            {
                plan.Entry = entry;
                plan.En = entry.En; plan.Es = entry.Es; plan.TitleEn = entry.TitleEn; plan.TitleEs = entry.TitleEs;
                plan.Weight = entry.Weight;
                foreach (string t in new[] { entry.En, entry.Es, entry.TitleEn, entry.TitleEs })
                    foreach (Match m in slot.Matches(t ?? ""))
                        if (!plan.Ports.ContainsKey(m.Groups[2].Value)) plan.Ports[m.Groups[2].Value] = PortOf(op, m.Groups[2].Value);
                // What the step works on: its first optional slot, else its first required one.
                Match subject = slot.Matches(entry.En ?? "").Cast<Match>().FirstOrDefault(m => m.Groups[1].Value == "*")
                    ?? slot.Matches(entry.En ?? "").Cast<Match>().FirstOrDefault(m => m.Groups[1].Value == "+");
                plan.Subject = subject != null ? plan.Ports[subject.Groups[2].Value] : op.Inputs.Count > 0 ? 0 : -1;
            }
            else
            {
                plan.Subject = Enumerable.Range(0, op.Inputs.Count).Where(j => op.Inputs[j].Sources.Count > 0).DefaultIfEmpty(op.Inputs.Count > 0 ? 0 : -1).First();
                plan.Ports["S"] = plan.Subject;
                string name = Label(op).Replace("[", "").Replace("]", "").Replace("{", "").Replace("}", "");
                Lexicon.Verb verb = op.Kind == "script"
                    ? (op.Named ? Lexicon.Find(op.NickName) : null) ?? Lexicon.Find(op.Code)
                    : Lexicon.Find(op.Name) ?? (op.Named ? Lexicon.Find(op.NickName) : null);
                if (verb != null)
                {
                    plan.Verb = verb;
                    plan.En = verb.En; plan.Es = verb.Es; plan.TitleEn = verb.TitleEn; plan.TitleEs = verb.TitleEs;
                    plan.Weight = verb.Weight;
                    // The measure a "by" verb is given is its first other input.
                    int by = Enumerable.Range(0, op.Inputs.Count).Where(j => j != plan.Subject && (op.Inputs[j].Sources.Count > 0 || op.Inputs[j].Value != null)).DefaultIfEmpty(-1).First();
                    if (verb.By && by >= 0)
                    {
                        plan.Ports["B"] = by;
                        plan.En += "[ by {B}]";
                        plan.Es += "[ según {B}]";
                    }
                }
                else if (op.Kind == "script" || op.Kind == "cluster")
                {
                    bool script = op.Kind == "script";
                    bool named = op.Named && Explainer.Clean(op.NickName).Length > 0;
                    string en = script ? (named ? "the script «" + name + "»" : "a script") : "the cluster «" + name + "»";
                    string sp = script ? (named ? "el script «" + name + "»" : "un script") : "el cluster «" + name + "»";
                    plan.En = "runs " + en + "[ on {S}]"; plan.Es = "ejecuta " + sp + "[ sobre {S}]";
                    plan.TitleEn = "run " + en; plan.TitleEs = "ejecutar " + sp;
                    plan.Weight = 2;
                }
                else
                {
                    plan.En = "applies «" + name + "»[ to {S}]"; plan.Es = "aplica «" + name + "»[ a {S}]";
                    plan.TitleEn = "apply «" + name + "»"; plan.TitleEs = "aplicar «" + name + "»";
                    plan.Weight = 1;
                }
            }
            plans[node] = plan;
            return plan;
        }

        // The input a slot names: by name, then by nickname, then allowing a plural on either side.
        static int PortOf(OpNode op, string name)
        {
            int at = op.Inputs.FindIndex(p => Same(p.Name, name));
            if (at < 0) at = op.Inputs.FindIndex(p => Same(p.NickName, name));
            if (at < 0) at = op.Inputs.FindIndex(p => Same(p.Name.TrimEnd('s'), name.TrimEnd('s')));
            return at;
        }

        static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        #endregion

        #region Saying

        /// <summary>
        /// The clause for a fact, or its title when the telling asks for one. A slot that holds the
        /// previous step's result is said as a pronoun, and results from other parts say which part.
        /// </summary>
        public string Say(Fact fact, Telling tell)
        {
            if (tell.Title) return es ? fact.TitleEs : fact.TitleEn;
            Plan plan = PlanOf(fact.Node);
            return Fill(plan, fact, es ? plan.Es : plan.En, es, tell, false);
        }

        string Fill(Plan plan, Fact fact, string template, bool spanish, Telling tell, bool title)
        {
            if (string.IsNullOrEmpty(template)) return "";
            var f = new Filling { Fact = fact, Plan = plan, Spanish = spanish, Tell = tell, Title = title, Template = template };
            string text = piece.Replace(template, m =>
            {
                if (m.Groups[1].Success)
                {
                    // A bracket is kept whole or not at all: every slot in it must say something.
                    string inner = m.Groups[1].Value;
                    bool says = slot.Matches(inner).Cast<Match>().All(s => Says(f, s.Groups[2].Value));
                    return says ? slot.Replace(inner, s => Slot(f, s.Groups[1].Value, s.Groups[2].Value, s.Index + m.Index + 1) ?? "") : "";
                }
                return Slot(f, m.Groups[2].Value, m.Groups[3].Value, m.Index) ?? "";
            });
            text = Explainer.Tidy(text);
            if (f.Clitic != null) text = f.Clitic + " " + text;
            if (spanish) text = Regex.Replace(Regex.Replace(text, @"\bde el\b", "del"), @"\ba el\b", "al");
            return text;
        }

        bool Says(Filling f, string name)
        {
            Meaning m;
            if (!f.Fact.Args.TryGetValue(name, out m)) return false;
            // A title is short: only a set value fits in it.
            return !f.Title || m.Fixed;
        }

        // One slot said: {+Slot} is always said, {*Slot} is left out when nothing comes in.
        string Slot(Filling f, string mark, string name, int at)
        {
            Meaning m;
            if (!Says(f, name))
            {
                if (mark == "*") return "";
                int port;
                OpNode op = graph.Nodes[f.Fact.Node];
                string key = f.Plan.Ports.TryGetValue(name, out port) && port >= 0 ? OpKnowledge.NounOfType(op.Inputs[port].TypeName) : "data";
                if (key == "data") key = OpKnowledge.NounOfType(name);
                return f.Title ? Words.Bare(new Meaning { Key = key }, f.Spanish) : Words.The(key, f.Spanish);
            }
            m = f.Fact.Args[name];
            if (f.Title) return f.Spanish ? m.Es : m.En;
            Telling tell = f.Tell;
            if (tell != null && !f.Referred && !m.Fixed && tell.Previous != null && Identical(m, tell.Previous))
            {
                f.Referred = true;
                var noun = OpKnowledge.NounOf(m.Key);
                bool one = m.One && m.Per == null;
                // Spanish puts the object pronoun before the verb when the slot is the verb's object.
                if (f.Spanish && Regex.IsMatch(f.Template.Substring(0, at), @"^[^\s\[]+ $"))
                {
                    f.Clitic = one ? (noun.Feminine ? "la" : "lo") : (noun.Feminine ? "las" : "los");
                    return "";
                }
                return f.Spanish ? (one ? (noun.Feminine ? "ella" : "él") : (noun.Feminine ? "ellas" : "ellos")) : (one ? "it" : "them");
            }
            string said = Words.Np(m, f.Spanish, this);
            if (tell != null)
            {
                Spoken(m, tell.Spoken, 0);
                said += PartsOf(m, tell, f.Spanish);
            }
            return said;
        }

        // The nodes a phrase names, so the explainer does not list them again as things used.
        static void Spoken(Meaning m, HashSet<int> spoken, int depth)
        {
            if (m == null || depth > 2) return;
            if (m.Node >= 0) spoken.Add(m.Node);
            Spoken(m.Of, spoken, depth + 1);
            Spoken(m.By, spoken, depth + 1);
            if (m.Parts != null) foreach (Meaning p in m.Parts) Spoken(p, spoken, depth + 1);
        }

        // Where a result comes from, when that is another part of the notes: " (part 2)", said
        // once in a telling.
        static string PartsOf(Meaning m, Telling tell, bool spanish)
        {
            if (tell.PartOf == null || m.Given || m.Fixed) return "";
            var from = new List<Meaning> { m };
            if (m.Node < 0 && m.Parts != null) from = m.Parts.Where(p => !p.Given && !p.Fixed).ToList();
            var numbers = new SortedSet<int>();
            foreach (Meaning p in from)
            {
                if (p.Node < 0) continue;
                int part = tell.PartOf(p.Node);
                if (part >= 0 && part != tell.Part) numbers.Add(part + 1);
            }
            numbers.ExceptWith(tell.PartsNamed);
            if (numbers.Count == 0) return "";
            tell.PartsNamed.UnionWith(numbers);
            var words = numbers.Select(x => x.ToString(CultureInfo.InvariantCulture)).ToList();
            return " (" + (numbers.Count == 1 ? (spanish ? "parte " : "part ") : (spanish ? "partes " : "parts ")) + Words.Join(words, spanish) + ")";
        }

        /// <summary>
        /// A pick by comparison: "the longest curve", "el punto más cercano a …". The measure is
        /// the pick's By, or the items themselves when By is them.
        /// </summary>
        public string PickPhrase(Meaning m, bool spanish)
        {
            OpKnowledge.Noun noun = OpKnowledge.NounOf(m.Key);
            bool one = m.One || m.Per != null;
            string thing = spanish ? (one ? noun.EsOne : noun.EsMany) : (one ? noun.EnOne : noun.EnMany);
            string article = spanish ? (one ? (noun.Feminine ? "la " : "el ") : (noun.Feminine ? "las " : "los ")) : "the ";
            if (m.By == null || m.By.Rel != "measure" || Identical(m.By, m.Of))
                return spanish ? article + thing + (m.Max ? (one ? " mayor" : " mayores") : (one ? " menor" : " menores"))
                               : article + (m.Max ? "largest " : "smallest ") + thing;
            Measure measure = Words.MeasureOf(m.By.Detail);
            string to = m.By.Detail == "distance" && m.By.By != null ? (spanish ? " a " : " to ") + Words.Np(m.By.By, spanish, this) : "";
            if (measure.Adjective)
            {
                if (!spanish) return article + (m.Max ? measure.EnMax : measure.EnMin) + " " + thing + to;
                string adjective = m.Max ? (noun.Feminine ? measure.EsMaxF : measure.EsMaxM) : (noun.Feminine ? measure.EsMinF : measure.EsMinM);
                return article + thing + " más " + adjective + (one ? "" : "s") + to;
            }
            return spanish ? article + thing + " con " + (measure.EsFem ? "la " : "el ") + (m.Max ? "mayor " : "menor ") + Words.TitleWord(measure, true) + to
                           : article + thing + " with the " + (m.Max ? "largest " : "smallest ") + Words.TitleWord(measure, false) + to;
        }

        /// <summary>
        /// Whether two meanings are one and the same data: the same object, or the same output read
        /// the same way. Set values are the same when they read the same.
        /// </summary>
        public static bool Identical(Meaning a, Meaning b)
        {
            return Identical(a, b, 0);
        }

        static bool Identical(Meaning a, Meaning b, int depth)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || depth > 8) return false;
            if (a.Fixed || b.Fixed) return a.Fixed && b.Fixed && a.En == b.En && a.Es == b.Es;
            if (a.Node != b.Node || a.Output != b.Output || !Same(a.Key, b.Key) || a.Rel != b.Rel || a.Detail != b.Detail
                || a.Index != b.Index || a.Name != b.Name || a.Max != b.Max || a.Descending != b.Descending || a.Reversed != b.Reversed)
                return false;
            if ((a.Parts == null) != (b.Parts == null) || (a.Parts != null && (a.Parts.Count != b.Parts.Count
                || Enumerable.Range(0, a.Parts.Count).Any(i => !Identical(a.Parts[i], b.Parts[i], depth + 1)))))
                return false;
            return Identical(a.Of, b.Of, depth + 1) && Identical(a.By, b.By, depth + 1) && Identical(a.Per, b.Per, depth + 1);
        }

        #endregion

        #region Meanings

        /// <summary>What comes out of one output of a node; never null, and its Key is a noun key.</summary>
        public Meaning Out(int node, int output)
        {
            long id = ((long)node << 32) | (uint)output;
            Meaning m;
            if (outs.TryGetValue(id, out m)) return m;
            // A wire loop reads as plain data instead of going round for ever.
            if (!busy.Add(id)) return New(node, output, "data");
            try { m = Make(node, output); }
            finally { busy.Remove(id); }
            outs[id] = m;
            return m;
        }

        Meaning New(int node, int output, string key)
        {
            return new Meaning { Node = node, Output = output, Key = key };
        }

        // What flows into one input: its wires, or the value typed into it, or null for nothing.
        Meaning Said(int node, int input)
        {
            OpNode op = graph.Nodes[node];
            if (input < 0 || input >= op.Inputs.Count) return null;
            OpPort port = op.Inputs[input];
            var from = port.Sources.Where(s => Valid(s[0]) && s[0] != node).Select(s => Out(s[0], s[1])).ToList();
            if (from.Count == 1) return from[0];
            if (from.Count > 1)
            {
                string key = from.All(x => Same(x.Key, from[0].Key)) ? from[0].Key : from.All(x => OpKnowledge.NounOf(x.Key).Geometry) ? "geometry" : "data";
                return new Meaning { Key = key, Rel = "merged", Parts = from };
            }
            string type = OpKnowledge.NounOfType(port.TypeName);
            // A point, plane or vector typed into an input is its default, which says nothing.
            if (OpKnowledge.NounOf(type).Geometry || type == "plane" || type == "vector" || type == "transform") return null;
            return Value(port.Value, type, -1);
        }

        // A set value as it is said in a sentence, or null when there is none.
        static Meaning Value(string value, string key, int node)
        {
            string text = Explainer.Short(value, 24);
            if (text == null) return null;
            string en = text, sp = text;
            if (Same(text, "True")) { en = "true"; sp = "verdadero"; }
            if (Same(text, "False")) { en = "false"; sp = "falso"; }
            return new Meaning { En = en, Es = sp, Key = key, Node = node, Given = true, One = true };
        }

        // A value the reader sets, said with its name when it has one: «Count» (10).
        Meaning Given(int node, string key)
        {
            OpNode op = graph.Nodes[node];
            string name = op.Named ? Explainer.Clean(op.NickName) : "";
            Meaning value = Value(op.Value, key, node);
            Meaning m = value ?? new Meaning { Key = key, Node = node, Given = true, En = Words.The(key, false), Es = Words.The(key, true) };
            if (name.Length > 0)
            {
                m.En = "«" + name + "»" + (value != null ? " (" + m.En + ")" : "");
                m.Es = "«" + name + "»" + (value != null ? " (" + m.Es + ")" : "");
            }
            return m;
        }

        Meaning Make(int node, int output)
        {
            OpNode op = graph.Nodes[node];
            double number;
            switch (op.Kind)
            {
                case "slider":
                    int whole;
                    return Given(node, int.TryParse(op.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole) ? "integer" : "number");
                case "toggle":
                case "button":
                    return Given(node, "boolean");
                case "list":
                    return Given(node, "value");
                case "swatch":
                    return Given(node, "colour");
                case "note":
                case "viewer":
                    return New(node, output, "data");
                case "panel":
                    if (op.Wired) return Passed(node, output);
                    return Given(node, double.TryParse(op.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? "number" : "text");
                case "param":
                    if (op.Wired) return Passed(node, output);
                    return Held(node);
                default:
                    return Result(node, output);
            }
        }

        // A wired parameter or panel hands on what it is given; a name the user gave it is kept.
        Meaning Passed(int node, int output)
        {
            OpNode op = graph.Nodes[node];
            Meaning m = Said(node, 0) ?? New(node, output, Typed(op));
            if (Same(m.Key, "data") && Typed(op) != "data") { m = m.Clone(); m.Key = Typed(op); }
            string name = Explainer.Clean(op.NickName);
            if (op.Named && name.Length > 0 && !m.Fixed) { m = m.Clone(); m.Name = name; }
            if (op.Inputs.Count > 0 && op.Inputs[0].Graft && !m.Grafted) { m = m.Clone(); m.Grafted = true; }
            return m;
        }

        static string Typed(OpNode op)
        {
            OpPort port = op.Outputs.Count > 0 ? op.Outputs[0] : op.Inputs.Count > 0 ? op.Inputs[0] : null;
            return OpKnowledge.NounOfType(port == null ? null : port.TypeName);
        }

        // An unwired parameter: a value it holds, or the geometry it keeps or references.
        Meaning Held(int node)
        {
            OpNode op = graph.Nodes[node];
            string key = Typed(op);
            OpKnowledge.Noun noun = OpKnowledge.NounOf(key);
            if (!noun.Geometry && op.Value != null) return Given(node, key);
            string name = Explainer.Clean(op.NickName);
            return new Meaning
            {
                Node = node, Key = key, Given = true, One = op.Count == 1,
                Name = op.Named && name.Length > 0 ? name : null,
                FromRhino = op.Referenced, Internal = op.Internalised
            };
        }

        // The meaning of an input found by name, else by position.
        Meaning Arg(int node, string name, int fallback)
        {
            int at = PortOf(graph.Nodes[node], name);
            return Said(node, at >= 0 ? at : fallback);
        }

        // What an operation hands out: said from what it does to what it is given.
        Meaning Result(int node, int output)
        {
            OpNode op = graph.Nodes[node];
            Plan plan = PlanOf(node);
            OpPort port = output >= 0 && output < op.Outputs.Count ? op.Outputs[output] : null;
            Meaning subject = Said(node, plan.Subject);
            Meaning m = Known(node, output) ?? Derived(node, output, plan, port, subject);
            if (port != null && port.Graft && !m.Grafted) { m = ReferenceEquals(m, subject) ? m.Clone() : m; m.Grafted = true; }
            return m;
        }

        // The list, logic and number steps whose results have words of their own.
        Meaning Known(int node, int output)
        {
            OpNode op = graph.Nodes[node];
            if (op.Kind == "expression")
                return Computed(node, output, Explainer.Clean(op.Value), Arg(node, "x", 0), Arg(node, "y", 1));
            string name = (op.Name ?? "").ToLowerInvariant();
            Meaning list = Arg(node, "List", 0), m;
            switch (name)
            {
                case "list item":
                    return Pick(node, output, list, Arg(node, "Index", 1));
                case "sort list":
                    Meaning keys = Arg(node, "Keys", 0);
                    Meaning values = output == 0 ? keys : Arg(node, "Values A", output) ?? keys;
                    m = New(node, output, values == null ? "data" : values.Key);
                    m.Rel = "sorted"; m.Of = values; m.By = keys;
                    return m;
                case "sort points":
                    m = New(node, output, "point");
                    m.Rel = "sorted"; m.Of = Arg(node, "Points", 0);
                    return m;
                case "reverse list":
                    if (list != null && list.Rel == "sorted") { m = list.Clone(); m.Node = node; m.Output = output; m.Descending = !list.Descending; return m; }
                    m = New(node, output, list == null ? "data" : list.Key);
                    m.Rel = "changed"; m.Detail = "reversed"; m.Of = list; m.Reversed = true;
                    return m;
                case "shift list":
                    m = New(node, output, list == null ? "data" : list.Key);
                    m.Rel = "shifted"; m.Of = list; m.One = list != null && list.One;
                    return m;
                case "jitter":
                    m = New(node, output, list == null ? "data" : list.Key);
                    m.Rel = "changed"; m.Detail = "shuffled"; m.Of = list;
                    return m;
                case "cull pattern":
                case "cull index":
                case "cull nth":
                case "cull duplicates":
                case "dispatch":
                case "stream filter":
                    Meaning from = name == "stream filter" ? Arg(node, "Stream 0", 1) : name == "cull duplicates" ? Arg(node, "Points", 0) : list;
                    m = New(node, output, from == null ? (name == "cull duplicates" ? "point" : "data") : from.Key);
                    m.Rel = "filtered"; m.Of = from;
                    if (name == "dispatch" && output == 1) m.Detail = "rest";
                    return m;
                case "tree branch":
                    Meaning tree = Arg(node, "Tree", 0);
                    Meaning path = Arg(node, "Path", 1);
                    Match last = path != null && path.Fixed ? Regex.Match(path.En, @"(\d+)\s*\}?\s*$") : Match.Empty;
                    if (!last.Success) return null;
                    m = New(node, output, tree == null ? "data" : tree.Key);
                    m.Rel = "branch"; m.Of = tree; m.Index = int.Parse(last.Groups[1].Value, CultureInfo.InvariantCulture);
                    return m;
                case "merge":
                case "entwine":
                case "weave":
                    var parts = Enumerable.Range(0, op.Inputs.Count).Select(j => Said(node, j)).Where(x => x != null && !x.Fixed).ToList();
                    if (parts.Count == 0) return null;
                    m = New(node, output, parts.All(x => Same(x.Key, parts[0].Key)) ? parts[0].Key : parts.All(x => OpKnowledge.NounOf(x.Key).Geometry) ? "geometry" : "data");
                    m.Rel = "merged"; m.Parts = parts;
                    return m;
                case "addition": return Computed(node, output, "+", Arg(node, "A", 0), Arg(node, "B", 1));
                case "subtraction": return Computed(node, output, "-", Arg(node, "A", 0), Arg(node, "B", 1));
                case "multiplication": return Computed(node, output, "*", Arg(node, "A", 0), Arg(node, "B", 1));
                case "division": return Computed(node, output, "/", Arg(node, "A", 0), Arg(node, "B", 1));
                case "power": return Computed(node, output, "^", Arg(node, "A", 0), Arg(node, "B", 1));
                case "negative": return Computed(node, output, "negative", Arg(node, "Value", 0), null);
                case "absolute": return Computed(node, output, "absolute", Arg(node, "Value", 0), null);
                case "remap numbers": return Computed(node, output, "remap", Arg(node, "Value", 0), null);
                case "larger than":
                case "smaller than":
                case "equality":
                    m = New(node, output, "boolean");
                    m.Rel = "condition"; m.Of = Arg(node, "A", 0); m.By = Arg(node, "B", 1);
                    return m;
                case "unit x":
                case "unit y":
                case "unit z":
                    string axis = name.Substring(5);
                    m = New(node, output, axis + "axis");
                    m.Rel = "axis"; m.Detail = axis;
                    Meaning factor = Arg(node, "Factor", 0);
                    // A factor of one says nothing about the axis.
                    if (factor != null && !(factor.Fixed && (factor.En == "1" || factor.En == "1.0"))) m.By = factor;
                    return m;
                case "construct domain":
                    m = New(node, output, "domain");
                    m.Of = Arg(node, "Domain start", 0); m.By = Arg(node, "Domain end", 1);
                    m.Rel = m.Of != null && m.By != null ? "domain" : "made";
                    return m;
                case "list length":
                    m = New(node, output, "integer");
                    m.Rel = "measure"; m.Detail = "count"; m.Of = list;
                    return m;
                case "distance":
                    m = New(node, output, "distance");
                    m.Rel = "measure"; m.Detail = "distance"; m.Of = Arg(node, "Point A", 0); m.By = Arg(node, "Point B", 1);
                    return m;
                default:
                    return null;
            }
        }

        Meaning Computed(int node, int output, string detail, Meaning of, Meaning by)
        {
            Meaning m = New(node, output, "number");
            m.Rel = "computed"; m.Detail = detail; m.Of = of; m.By = by;
            return m;
        }

        // A pick by position. Taken from the start or the end of a sorted list, it is the item
        // with the smallest or largest key, and it is said that way.
        Meaning Pick(int node, int output, Meaning list, Meaning index)
        {
            Meaning m = New(node, output, list == null ? "data" : list.Key);
            m.Rel = "pick"; m.Of = list; m.One = true;
            int at;
            if (index == null || !index.Fixed || !int.TryParse(Regex.Match(index.En, @"-?\d+$").Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out at))
            {
                // A wired index still picks from the list; with no index the first item is taken.
                if (index == null) m.Index = 0;
                return m;
            }
            if (list != null && list.Rel == "sorted" && list.Of != null && list.By != null && (at == 0 || at == -1)
                && (list.By.Rel == "measure" || Identical(list.By, list.Of)))
            {
                m.Of = list.Of; m.By = list.By; m.Key = list.Of.Key;
                m.Max = (at == -1) != list.Descending;
                if (list.Node >= 0) folded[m] = list.Node;
                return m;
            }
            m.Index = at;
            return m;
        }

        // What a catalogued or inferred step makes, from the noun its row names.
        Meaning Derived(int node, int output, Plan plan, OpPort port, Meaning subject)
        {
            string key = null;
            if (plan.Entry != null && port != null) plan.Entry.Outs.TryGetValue(port.Name, out key);
            if (key == null && plan.Entry != null && output == 0) key = plan.Entry.Out;
            if (key == null && plan.Verb != null && output == 0 && plan.Verb.Participle != null) key = "=";
            if (key == null) key = OpKnowledge.NounOfType(port == null ? null : port.TypeName);
            Meaning m;
            if (key == "=")
            {
                if (subject == null) return New(node, output, OpKnowledge.NounOfType(port == null ? null : port.TypeName));
                string name = graph.Nodes[node].Name ?? "";
                Lexicon.Verb verb = plan.Verb ?? Lexicon.Find(name);
                // A change without a participle hands its data on as it is, so the next step can
                // still say "them"; so does a list or tree step, which moves items, not shapes.
                if (verb == null || verb.Participle == null || Regex.IsMatch(name, @"\b(List|Tree|Paths)$", RegexOptions.IgnoreCase)) return subject;
                m = New(node, output, subject.Key);
                m.Rel = "changed"; m.Detail = verb.Participle; m.Of = subject; m.One = subject.One;
                return m;
            }
            m = New(node, output, key);
            if (subject == null || subject.Fixed) { m.Rel = "made"; return m; }
            switch (key)
            {
                case "length":
                case "area":
                case "volume":
                case "distance":
                case "x":
                case "y":
                case "z":
                case "parameter":
                    m.Rel = "measure"; m.Detail = key; m.Of = subject;
                    return m;
                case "centroid":
                case "centre":
                    m.Rel = "centre"; m.Detail = key; m.Of = subject;
                    return m;
            }
            // Steps that take things apart hand out parts of what they are given.
            string en = plan.En ?? "";
            if (!Same(key, subject.Key) && Regex.IsMatch(en, @"^(divides|takes the|explodes|deconstructs|splits|evaluates|finds the (corners|centres|closest))\b"))
            {
                m.Rel = "part"; m.Of = subject;
                return m;
            }
            m.Rel = "made";
            return m;
        }

        #endregion
    }
}
