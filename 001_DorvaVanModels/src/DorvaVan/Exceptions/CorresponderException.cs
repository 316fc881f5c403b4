using System;
using DorvaVan.Models;

namespace DorvaVan.Exceptions
{
    /// <summary>
    /// Exception for Corresponder
    /// </summary>
    internal class CorresponderException : Exception
    {
        /// <summary>
        /// These three fields are never set by either constructor shown.
        /// </summary>
        private ExceptionType invalidWire;
        private ConnectionArgs connectionArgs;
        private object args;

        /// <summary>
        /// Exception type
        /// </summary>
        public ExceptionType Type { get; set; }
        /// <summary>
        /// Exception for Corresponder
        /// </summary>
        public CorresponderException(ExceptionType type, string message) : base(message) { Type = type; }

        /// <summary>
        /// Wraps any exception, keeping only its message, and marks the type as Unknown.
        /// </summary>
        public CorresponderException(Exception ex) : base(ex.Message)
        {
            Type = ExceptionType.Unknown;
        }

    }
}
