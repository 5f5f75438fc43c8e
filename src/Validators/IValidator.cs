/*
 * Contract for request checks: inicializeData receives the header map, then validate reports
 * whether the caller may proceed.
 */
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Web;
using IPManager;
using System.Security.Cryptography;

namespace SecurityManager.Validators { 
    interface IValidator {
        void inicializeData(Dictionary<string,string> parameters);
        bool validate();
    }
}
