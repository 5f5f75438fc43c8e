// Stand-in for the IPManager library, which no registry serves: only the members that src/ calls.
// Reads once the host program's appSettings IPSecurity (on unless "false") and IPWhiteList (comma-separated addresses).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace IPManager {
    public static class IPManagement {
        public static bool boolSecurity = !string.Equals(ConfigurationManager.AppSettings["IPSecurity"], "false", StringComparison.OrdinalIgnoreCase);

        public static List<string> whiteList = (ConfigurationManager.AppSettings["IPWhiteList"] ?? string.Empty)
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(ip => ip.Trim()).ToList();
    }
}
