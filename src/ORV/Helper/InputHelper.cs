// One optimised input of a signal and the start, stop and step of its optimisation range.
namespace ORV.Helper
{
    class InputHelper
    {
        public string Name { get; set; }
        public string SubName { get; set; }
        public double Start { get; set; }
        public double Stop { get; set; }
        public double Step { get; set; }
    }
}
