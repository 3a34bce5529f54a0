using System.Collections.Generic;
using System.Drawing;

namespace Jalvolix
{
	/// <summary>One block of work in a definition, as a person would read it.</summary>
	public sealed class ExplainPart
	{
		/// <summary>The part's position in reading order.</summary>
		public int Number;
		/// <summary>True when the part only brings values into the definition.</summary>
		public bool Inputs;
		/// <summary>The component numbers, in reading order.</summary>
		public readonly List<int> Members = new List<int>();
		/// <summary>The operations in the part, in reading order.</summary>
		public readonly List<int> Steps = new List<int>();
		/// <summary>The part's name, as it is written in the notes.</summary>
		public string Title = "";
		/// <summary>One plain sentence about what the part does.</summary>
		public string Summary = "";
		/// <summary>The parameters behind the part, in plain words.</summary>
		public readonly List<string> Details = new List<string>();
		/// <summary>The group a definition already made for this part, or -1.</summary>
		public int UserGroup = -1;
		/// <summary>Where the part sits on the canvas.</summary>
		public RectangleF Bounds;
	}

	/// <summary>The parts of one definition and the notes that describe them.</summary>
	public sealed class Explanation
	{
		/// <summary>
		/// The language the notes were written in.
		/// </summary>
		public Language Language;
		/// <summary>
		/// Kept in reading order; each part's Number is shown with its title.
		/// </summary>
		public readonly List<ExplainPart> Parts = new List<ExplainPart>();
		/// <summary>
		/// The opening text about the whole definition.
		/// </summary>
		public string Overview = "";
		/// <summary>
		/// Lines are separated by bare \n; the first line serves as the title when saved as
		/// Markdown.
		/// </summary>
		public string Notes = "";
		/// <summary>The part that contains each component, or -1.</summary>
		public int[] PartOf = new int[0];
	}
}
