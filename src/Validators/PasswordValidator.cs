/*
 * Keeps the header map passed to inicializeData and logs each entry at verbose level, while
 * validate returns true whatever the data.
 */
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Web;
using IPManager;
using System.Security.Cryptography;
using SaciLog;

namespace SecurityManager.Validators {
    class PasswordValidator : IValidator {
        Dictionary<string, string> paramData;

        public void inicializeData(Dictionary<string, string> parameters) {
            paramData = parameters;
            foreach (var item in parameters) {
                Logger.Write(new LogEntry(item.Key + ": " + item.Value, "Trace", 4, 1, TraceEventType.Verbose, "PasswordValidator", null));
            }
        }
        /// <summary>
        /// No input is consulted here, so any caller passes.
        /// </summary>
        public bool validate() {

            return true;
        }
    }
}
