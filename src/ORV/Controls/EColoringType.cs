// How a surface of the 3D chart is coloured: by depth (value) or by smoothness.
namespace ORV.Controls
{
    public enum EColoringType { eDeep, eSmootness }
}
