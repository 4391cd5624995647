// Stand-in for the host's ORVProxyInterface interop: the COM interface through which the host shows ORV's report.
namespace ORVProxyInterface.Interop
{
    public interface IOptimizationReport
    {
        void ShowReport(object pObject, int hWnd, int isRealModal, string report_file_path);
        void DoEvents();
        void Close();
    }
}
