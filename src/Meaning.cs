/*
 * Plain data holders with no logic beyond two members: Meaning carries English/Spanish text and
 * links to other Meaning objects, Fact pairs a result Meaning with named arguments and integer
 * sets, and Telling holds mutable state such as already-said meanings and a PartOf callback.
 */
using System;
namespace Jalvolix { public sealed class Meaning {
	public Meaning Of, By;
	public string En, Es, Name;
	public string Key = "data";
	public string Rel = "", Detail = "";
	public int Output;
	public Meaning Per;
	public bool One, Descending, Max, Reversed, Grafted, FromRhino, Internal;
	/// <summary>
	/// Node and Index start at -1 and int.MinValue rather than 0, so an unset value differs from an
	/// assigned zero.
	/// </summary>
	public int Node = -1, Index = int.MinValue;
	public System.Collections.Generic.List<Meaning> Parts;
	public bool Given;
	/// <summary>
	/// Fixed is derived, not stored: it is true once En is assigned, even to an empty string.
	/// </summary>
	public bool Fixed { get { return En != null; } }
	/// <summary>
	/// MemberwiseClone copies shallowly, so the clone shares Parts and all linked Meanings with the
	/// source.
	/// </summary>
	public Meaning Clone() { return (Meaning)MemberwiseClone(); } } }
namespace Jalvolix { public sealed class Fact {
	public int Node, Weight;
	public Meaning Result;
	public bool Inferred;
	public string En = "", Es = "", TitleEn = "", TitleEs = "";
	/// <summary>
	/// Keys compare ordinally ignoring case, so "From" and "from" name one argument and Add with
	/// both throws.
	/// </summary>
	public readonly System.Collections.Generic.Dictionary<string, Meaning> Args = new System.Collections.Generic.Dictionary<string, Meaning>(StringComparer.OrdinalIgnoreCase);
	public readonly System.Collections.Generic.HashSet<int> Covers = new System.Collections.Generic.HashSet<int>();
	public readonly System.Collections.Generic.HashSet<int> Sure = new System.Collections.Generic.HashSet<int>();
	public readonly System.Collections.Generic.List<Meaning> Mentions = new System.Collections.Generic.List<Meaning>();
	public readonly System.Collections.Generic.HashSet<int> With = new System.Collections.Generic.HashSet<int>();
	public readonly System.Collections.Generic.List<string> NotesEn = new System.Collections.Generic.List<string>(), NotesEs = new System.Collections.Generic.List<string>(); } }
namespace Jalvolix { public sealed class Telling {
	public int Part = -1;
	public Meaning Previous;
	public System.Func<int, int> PartOf;
	public readonly System.Collections.Generic.HashSet<int> Spoken = new System.Collections.Generic.HashSet<int>(), PartsNamed = new System.Collections.Generic.HashSet<int>();
	public readonly System.Collections.Generic.List<Meaning> Said = new System.Collections.Generic.List<Meaning>();
	public string Clitic;
	public bool Title; } }
