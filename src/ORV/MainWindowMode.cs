// What the main window shows: everything, or a detached 2D or 3D chart.
namespace ORV
{
    public enum MainWindowMode { All, Chart2D, Chart3D }
}
