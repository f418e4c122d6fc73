using System;
using System.Runtime.InteropServices;
using Xunit;

// The tests share one desktop stand-in, one config file and one registry: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KeyGuard.Tests
{
    /// <summary>
    /// The device part of the Windows stand-in (stubs/user32.c): which process owns the foreground
    /// window, and keys going down and up through the installed keyboard hook.
    /// </summary>
    internal static class Desktop
    {
        // Modifier bits as KeyTable stores them in Size.Height.
        public const int Ctrl = 1, Shift = 2, Alt = 4, Win = 8;
        private static readonly int[] s_modifierKeys = { 0xA2, 0xA0, 0xA4, 0x5B };

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern void StubSetForeground(uint pid, string imagePath);

        [DllImport("user32.dll")]
        private static extern IntPtr StubKey(uint vk, int down);

        public static void Foreground(uint pid, string imagePath)
        {
            StubSetForeground(pid, imagePath);
        }

        public static bool KeyDown(int vk)
        {
            return StubKey((uint)vk, 1) == IntPtr.Zero;
        }

        public static bool KeyUp(int vk)
        {
            return StubKey((uint)vk, 0) == IntPtr.Zero;
        }

        /// <summary>
        /// Holds the modifiers, taps the key and lets go; true when the hook let the key through.
        /// </summary>
        public static bool Press(int modifiers, int vk)
        {
            for (int i = 0; i < 4; i++) if ((modifiers & (1 << i)) != 0) KeyDown(s_modifierKeys[i]);
            bool passed = KeyDown(vk);
            KeyUp(vk);
            for (int i = 3; i >= 0; i--) if ((modifiers & (1 << i)) != 0) KeyUp(s_modifierKeys[i]);
            return passed;
        }
    }
}
