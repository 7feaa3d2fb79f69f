/*
 * Adds a verbosity scale to Unity's Debug, from Info to Verbose, with a static level that starts
 * at Info.
 */
global using LogLevel = Debug.Level;

public class Debug : UnityEngine.Debug
{
    public enum Level { Info, DevelSummary, Debug, Log, Verbose }
}

public class Log : Debug
{
    public static Level level = Level.Info;
}
