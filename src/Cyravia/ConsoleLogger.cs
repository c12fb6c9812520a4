/*
 * Writes log lines to standard output. Both Append overloads take the same private lock, so lines
 * from concurrent callers never interleave.
 */
using System;
using System.Threading;

namespace Cyravia
{
  public class ConsoleLogger : ILogger
  {
    private object mutex_ = new object();

    public override void Append(string msg)
    {
      Monitor.Enter(mutex_);
      try
      {
        if (msg != null)
          Console.WriteLine(msg);
      }
      finally
      {
        Monitor.Exit(mutex_);
      }
    }

    public override void Append(string label, string msg)
    {
      Monitor.Enter(mutex_);
      try
      {
        // A null label prints only the message, while a null message with a label prints the label
        // followed by ": ".
        if (label != null)
          Console.WriteLine(label+": "+msg);
        else
          Console.WriteLine(msg);
      }
      finally
      {
        Monitor.Exit(mutex_);
      }
    }
  }
}
