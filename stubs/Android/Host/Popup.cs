// Part of the Android stand-in's renderer: an alert, action sheet or prompt dialog that Xamarin.Forms asked for.
using System;
using System.Collections.Generic;

namespace Android
{
    /// <summary>
    /// Shown over the page until one of its buttons is chosen or the back key cancels it.
    /// </summary>
    internal sealed class Popup
    {
        public string Kind { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Prompts only: the text field's placeholder and its current text.
        /// </summary>
        public bool HasEntry { get; set; }

        public string Placeholder { get; set; }

        public string Value { get; set; }

        public List<(string Text, Action Choose)> Buttons { get; } = new List<(string, Action)>();

        public Action Cancel { get; set; }
    }
}
