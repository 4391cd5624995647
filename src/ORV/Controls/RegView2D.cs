// The 2D chart's view: the visible functions, or one function over a range of an input's values.
namespace ORV.Controls
{
    public enum RegView2D { MultipleFunctions, SingleFunction }
}
