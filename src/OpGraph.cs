using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Jalvolix
{
  // The component graph: nodes with their input and output ports, and the wires between them.

  public sealed class OpPort
  {
    public string Name = "";
    public string NickName = "";
    public string TypeName = "";
    public string Value;
    public bool Reverse;
    public bool Flatten;
    public bool Graft;
    public bool Simplify;
    // Wires: the source component's index in the definition, and which of its outputs.
    public readonly List<int[]> Sources = new List<int[]>();
  }

  public sealed class OpNode
  {
    public string Name = "";
    public string NickName = "";
    public string Category = "";
    public string SubCategory = "";
    public string Kind = "component"; // component, parameter, script
    public readonly List<OpPort> Inputs = new List<OpPort>();
    public readonly List<OpPort> Outputs = new List<OpPort>();
    /// <summary>
    /// -1 means no count has been set.
    /// </summary>
    public int Count = -1;
    public string Plugin = "";
    /// <summary>
    /// -1 means the node belongs to no user group; other values presumably index
    /// OpGraph.UserGroups.
    /// </summary>
    public int UserGroup = -1;

    public string Value;
    public string Code;
    public bool Referenced;
    public bool Named;
    public RectangleF Bounds;
    public bool Internalised;
    public bool Preview;
    public bool Context;
    // Whether any input has a wire.
    public bool Wired
    {
      get
      {
        return Inputs.Any(p => p.Sources.Count > 0);
      }
    }
  }

  public sealed class OpGraph
  {
    public readonly List<OpNode> Nodes = new List<OpNode>();
    public readonly List<string> UserGroups = new List<string>();

    // Adds a node and returns it.
    public OpNode Add(OpNode node)
    {
      Nodes.Add(node);
      return node;
    }

    // Wires output "output" of node a into input "input" of node b.
    public void Wire(int a, int output, int b, int input)
    {
      Nodes[b].Inputs[input].Sources.Add(new[] { a, output });
    }
  }
}
