// The Windows stock icons by their resource ids (IDI_*).
namespace VisualLibrary
{
    public enum SystemIconType
    {
        APPLICATION = 32512,
        STOP = 32513,
        QUESTION = 32514,
        WARNING = 32515,
        INFORMATION = 32516,
    }
}
