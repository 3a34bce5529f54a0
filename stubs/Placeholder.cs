// Stand-in for the host (Grasshopper and Rhino): not the real product.
namespace Grasshopper { public static class Instances { } }
