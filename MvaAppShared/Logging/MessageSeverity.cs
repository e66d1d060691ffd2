/*
 * Levels a message can carry. Default is 0, so an unset severity reads as Default.
 */
namespace MvaAppShared.Logging
{
    public enum MessageSeverity
    {
        Default,
        None,
        Trace,
        Verbose,
        Debug,
        Info,
        Information,
        Warning,
        Error,
        Exception,
        Critical
    }
}
