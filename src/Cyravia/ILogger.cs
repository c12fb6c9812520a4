/*
 * Base contract for loggers: append a message, optionally with a label.
 */
namespace Cyravia
{
    public abstract class ILogger
    {
        public abstract void Append(string msg);
        public abstract void Append(string label, string msg);
    }
}
