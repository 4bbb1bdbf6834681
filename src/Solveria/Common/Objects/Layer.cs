/*
 * One layer of a Sandwich; its Material is disposed by Sandwich.DoDispose, not by the layer.
 */
namespace Solveria.Common.Objects
{
    public class Layer
    {
        public int Order { get; set; }
        public Material Material { get; set; }
        public double Width { get; set; }
        public int Priority { get; set; }
        public bool IsCore { get; set; }
        public bool IsWrapping { get; set; }
    }
}
