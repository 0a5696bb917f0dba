// Part of the Android stand-in's text screen: one numbered thing that can be tapped or typed into.
using System;

namespace Android
{
    /// <summary>
    /// Tap and Type run on the main thread; a null one means the thing does not take that input.
    /// A disabled target is still numbered, so numbers stay put when it becomes enabled.
    /// </summary>
    internal sealed class ScreenTarget
    {
        public ScreenTarget(bool enabled, Action tap, Action<string> type = null)
        {
            Enabled = enabled;
            Tap = tap;
            Type = type;
        }

        public bool Enabled { get; }

        public Action Tap { get; }

        public Action<string> Type { get; }
    }
}
