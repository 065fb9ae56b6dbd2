// Stand-in for Paessler's Config, written from this project's callers: a sensor's settings by name.
using System.Collections.Generic;

namespace Paessler.Config
{
    public class Config
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// The value set under key, or null where none was set.
        /// </summary>
        public object this[string key]
        {
            get { return values.TryGetValue(key, out var value) ? value : null; }
            set { values[key] = value; }
        }
    }
}
