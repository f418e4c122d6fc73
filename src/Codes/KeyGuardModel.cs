/*
 * Defines small value types: priority, toggle and run-mode enums, plus a width-height pair.
 */
namespace Codes
{
    public enum Priority
    {
        Low,
   Medium,
   High
    }

    public enum Toggle
    {
        Off,
        On
    }

    public enum Mode
    {
        Idle,
        Running,
        Paused,
        Stopped,
        Failed
    }

    /// <summary>
    /// Fields are public and mutable; assignment copies both.
    /// </summary>
    public struct Size
    {
        public int Width;
        public int Height;
    }
}
