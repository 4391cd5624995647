// The choices of CustomMessageBox: button sets, icons, results and where a custom view goes.
namespace WPFControls
{
    public enum CustomMessageBoxResult
    {
        None, OK, OKNotAsk, Yes, YesAll, YesNotAsk, YesType, No, NoAll, NoNotAsk, NoType, Cancel, Retry, Abort,
    }

    public enum CustomMessageBoxButtons
    {
        OK, OKCancel, OKNotAsk, OKCancelNotAsk, Yes, YesType, YesAll, YesNo, YesNoCancel, YesNoNotAsk, No, NoType, NoAll, All, AllNoTypes, Cancel, RetryAbort,
    }

    public enum CustomMessageBoxImage
    {
        None, Information, Warning, Error, Question,
    }

    public enum CustomMessageBoxCustomViewPosition
    {
        None, Top, TopInScroll, BottomInScroll, Bottom,
    }
}
