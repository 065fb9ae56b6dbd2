// Stand-in for Paessler's Logger, written from this project's callers: appends lines to a file where enabled.
using System;
using System.IO;

namespace Paessler.Logging
{
    public class Logger
    {
        private readonly string fileName;
        private readonly bool enabled;

        public Logger(string fileName, bool enabled)
        {
            this.fileName = fileName;
            this.enabled = enabled;
        }

        public void Log(string text)
        {
            if (enabled)
            {
                File.AppendAllText(fileName, text + Environment.NewLine);
            }
        }
    }
}
