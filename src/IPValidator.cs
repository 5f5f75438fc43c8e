/*
 * Checks that the calling address, read from the ipConsumer entry, is on the IPManagement
 * whitelist, after logging every input entry at verbose level.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Web;
using IPManager;
using System.Security.Cryptography;
using SaciLog;
using SecurityManager.Validators;

namespace SecurityManager {
    class IPValidator: IValidator {
        Dictionary<string, string> paramData;

        public void inicializeData(Dictionary<string,string> parameters){
            paramData = parameters;
            foreach (var item in parameters) {
                Logger.Write(new LogEntry(item.Key + ": " + item.Value, "Trace", 4, 1, TraceEventType.Verbose, "IPValidator", null));
            }
        }
        public bool validate() {
            var validationResult = true;
            try {
                // While IPManagement.boolSecurity is off, every caller passes.
                if (!IPManagement.boolSecurity)
                    return validationResult;

                if (!IPManagement.whiteList.Contains(paramData["ipConsumer"])) 
                    validationResult = false;
                
            }
            catch(Exception){
                validationResult = false;
            }
            return validationResult;
        }
    }
}
