/* Stand-in for the Quartz 1.x scheduler API (not served): only the members this server calls. */
using System.Collections.Generic;

namespace Quartz
{
    public class JobDataMap : Dictionary<string, object>
    {
        public string GetString(string key)
        {
            object value;
            return TryGetValue(key, out value) ? value as string : null;
        }
    }
}
