// How a surface of the 3D chart is shown: a plain mesh over a full grid, or points (GA or partial data).
namespace ORV.Controls
{
    public enum ESurfaceType { ePlain, eGA }
}
