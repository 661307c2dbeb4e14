using System;

namespace Valdero.Entity
{
    /// <summary>
    /// Gives an enumeration value its display code and, optionally, a description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class TextAttribute : Attribute
    {
        private readonly string text;
        private readonly string description;

        public TextAttribute(string text) : this(text, null)
        {
        }

        public TextAttribute(string text, string description)
        {
            this.text = text;
            this.description = description;
        }

        /// <summary>
        /// Gets the display code of the value.
        /// </summary>
        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Gets the description of the value, or null.
        /// </summary>
        public string Description
        {
            get { return description; }
        }
    }
}
