// Stand-in for Prism's Prism.Logging (ILoggerFacade, Category, Priority and the logger it resolves to): called members only.
using System;
using System.Diagnostics;

namespace Prism.Logging
{
    public enum Category { Debug, Exception }

    public enum Priority { None, High }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary>Writes each entry to the debug trace listeners.</summary>
    public class DebugLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
            => Debug.WriteLine($"{DateTime.Now:O} {category} ({priority}): {message}");
    }
}
