/*
 * Denies a request whose headers match a blacklist entry, unless they also match an exception
 * entry, which restores access.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Web;
using IPManager;
using System.Security.Cryptography;
using SaciLog;

namespace SecurityManager.Validators {
    class BlackListValidator : IValidator{
        Dictionary<string,string> paramData; 

        /// <summary>
        /// Each key is a header name. A header matches when its value contains any listed string as
        /// a case-sensitive substring, so the User-Agent rule catches every value containing that
        /// text.
        /// </summary>
        static readonly Dictionary<string, List<string>> blackListData = new Dictionary<string, List<string>>()
        {
            {"User-Agent", new List<string>{  "RestSharp"}},
            {"ApplicationType",  new List<string>{ "customapplication" } }
        };

        static readonly Dictionary<string, List<string>> ExceptionListData = new Dictionary<string,List<string>>()
        {
            {"ApplicationType",  new List<string>{ "xmlenlinea", "comercial"}},
            {"User-Agent", new List<string>{ "RestSharp/106.15.0.0" } }
        };

        public void inicializeData(Dictionary<string, string> parameters) {
            paramData = parameters;
            foreach (var item in parameters) {
                Logger.Write(new LogEntry(item.Key + ": " + item.Value, "Trace", 4, 1, TraceEventType.Verbose, "BlackListValidator", null));
            }
        }
        public bool validate() {
            var responseValue = true;
            try {

                var bResult = CheckForItems(blackListData); //Revisar si está en la lista negra
                if (bResult)
                    responseValue = false;

                bResult = CheckForItems(ExceptionListData); //Revisar si está en la excepción de lista negra
                if (bResult)
                    responseValue= true;
            }
            catch(Exception){
                responseValue = true;
            }
            return responseValue;
        }

        // Compara una lista y confirma si alguna de las llaves y valores existen en el diccionario unidimensional de entrada
        bool CheckForItems(Dictionary<string, List<string>> itemList) {

            return itemList.Any(itemRule => {
                // Headers absent from the input never match.
                if (paramData.ContainsKey(itemRule.Key)) {
                    return itemRule.Value.Any(itemValue => paramData[itemRule.Key].Contains(itemValue));
                }
                return false;
            });
        }

    }
}
