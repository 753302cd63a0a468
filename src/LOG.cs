/*
 * Collects log messages in a process-wide queue and echoes each one to the console in a colour
 * chosen by its kind. Every public entry point ends in Add, which drops messages whose level is
 * above VerbLevel, stamps the rest with the local time, enqueues them and prints them. Consumers
 * drain the queue later with Dequeue or DequeueAndPrint, and entries are removed only by those
 * calls.
 */
using System;
using System.Collections.Concurrent;

public static class LOG
{
    public enum Level
    {
        D0_ALWAYS = 0,
        D1_LIGHTDBG = 1,
        D2_MIDDBG = 2,
        D3_HEAVYDBG = 3
    }

    public enum Kind
    {
        INFO = 0,
        WARNING = 1,
        ERROR = 2
    }

    /// <summary>
    /// Shared by all threads; holds every entry that passed the level filter until it is dequeued.
    /// </summary>
    private static readonly ConcurrentQueue<LogEntry> Logs = new ConcurrentQueue<LogEntry>();

    /// <summary>
    /// Messages with a level above this are discarded; with the default D1, D2 and D3 messages are
    /// neither printed nor queued.
    /// </summary>
    public static Level VerbLevel = Level.D1_LIGHTDBG;
    public static string TimeFormat = "yy/MM/dd-HH:mm:ss.fff-";

    public class LogEntry
    {
        public Level Level;
        public Kind Kind;
        public string Message;
        public DateTime Time;
        public Exception Ex = null;

        public string Print() { return(Print(null)); }

        /// <summary>
        /// A null or empty format gives only the kind tag and message, such as "&lt;W&gt; low
        /// voltage", with no time or exception. Otherwise the time is formatted with the static
        /// TimeFormat and followed by the level number, the kind letter, two spaces and the
        /// message, so a level-0 info ends in "-0I  started". An attached exception appends its
        /// message and stack trace on following lines.
        /// </summary>
        public string Print(string time_fmt)
        {
            if (string.IsNullOrEmpty(time_fmt))
            {
                return $"<{KindChar(Kind)}> "+Message;
            }
            string ret = $"{Time.ToString(TimeFormat)}"+
                            $"{(int)Level}"+
                            $"{KindChar(Kind)}"+ 
                            $"  {Message}"+
                            "";
            if (Ex != null)
            {
                ret += $" Ex: {Ex.Message}\r\n"+Ex.StackTrace+"\r\n";
            }
            return ret;
        }
    }

    private static string KindChar(Kind k)
    {
        switch (k)
        {
            case Kind.INFO: return("I");
            case Kind.WARNING: return("W");
            case Kind.ERROR: return("E");
        }
        // Reached only for values outside the three named kinds, such as an integer cast to Kind.
        return("?");
    }

    public static void Info(string str)
    {
        Add(Level.D0_ALWAYS, Kind.INFO, str);
    }
    public static void Info(string str, Exception ex)
    {
        Add(Level.D0_ALWAYS, Kind.INFO, str, ex);
    }

    public static void Warning(string str)
    {
        Add(Level.D0_ALWAYS, Kind.WARNING, str);
    }
    public static void Warning(string str, Exception ex)
    {
        Add(Level.D0_ALWAYS, Kind.WARNING, str, ex);
    }

    public static void Error(string str)
    {
        Add(Level.D0_ALWAYS, Kind.ERROR, str);
    }
    public static void Error(string str, Exception ex)
    {
        Add(Level.D0_ALWAYS, Kind.ERROR, str, ex);
    }

    public static void Add(Level lev, Kind k, string str)
    {
        Add(lev, k, str, null);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void Add(Level lev, Kind k, string str, Exception e)
    {
        // Lower values are more important, so D0_ALWAYS, which every helper above uses, passes at
        // any VerbLevel.
        if (lev <= VerbLevel)
        {
            switch (k)
            {
                case Kind.INFO: Console.ForegroundColor = ConsoleColor.White; break;
                case Kind.WARNING: Console.ForegroundColor = ConsoleColor.Yellow; break;
                case Kind.ERROR: Console.ForegroundColor = ConsoleColor.Red; break;
            }

            LogEntry l = new LogEntry { Kind = k, Level = lev, Message = str, Time = DateTime.Now, Ex=e };
            Logs.Enqueue(l);

            Console.WriteLine(l.Print(TimeFormat));

            // The colour is reset after every printed message, whatever its kind.
            Console.ForegroundColor = ConsoleColor.White;
            Console.Out.Flush();
        }
    }

    /// <summary>
    /// Returns the oldest queued entry, or null when the queue is empty; each entry is handed out
    /// once.
    /// </summary>
    public static LogEntry Dequeue()
    {
        if (Logs.TryDequeue(out LogEntry l))
        {
            return l;
        }
        return null;
    }

    /// <summary>
    /// Same as Dequeue but returns the formatted text with time and exception, or null when nothing
    /// is queued.
    /// </summary>
    public static string DequeueAndPrint()
    {
        if (Logs.TryDequeue(out LogEntry l))
        {
            return l.Print(TimeFormat);
        }
        return null;
    }
}
