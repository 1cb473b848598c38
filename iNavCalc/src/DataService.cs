/*
 * Posts a method name and four arguments as a form-encoded body to a service URL. The URL comes
 * from an environment variable or a built-in default, and the method returns the response body, a
 * string typed as object. Exceptions come back as "_error_ " plus the message, not thrown, and
 * Core looks for that marker. A second method sends the same fields through FormUrlEncodedContent
 * to a fixed path under a base address.
 */
using System;

using System.Collections.Generic;
using System.Threading.Tasks;

using System.Net.Http;

namespace iNavCalc
{
    public class DataService
    {
        public static async Task<object> getDataFromService(string param_method, string param_arg1, string param_arg2, string param_arg3, string param_arg4)
        {
            string resultStr = null;
            try
            {
                string ws_url= Environment.GetEnvironmentVariable("INAVCALC_SERVICE_URL") ?? "https://api.navservice.example/Prod";
                // The arguments, a password among them, go in the POST body, not the URL that servers and proxies log
                string ws_args= "method=" + EncodeQueryValue(param_method) + "&arg1=" + EncodeQueryValue(param_arg1) +
                    "&arg2=" + EncodeQueryValue(param_arg2) + "&arg3=" + EncodeQueryValue(param_arg3) + "&arg4=" + EncodeQueryValue(param_arg4);
             
                // The body is read whatever the HTTP status, so an error page still comes back as
                // ordinary text.
                HttpResponseMessage response = await new HttpClient().PostAsync(ws_url, new StringContent(ws_args, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded"));
                if(response != null)
                {
                    resultStr = response.Content.ReadAsStringAsync().Result;
                  
                }
                

            }
            catch (Exception mainEx)
            {
                resultStr = "_error_ " + mainEx.Message;
            }

            return resultStr;
        }

        /// <summary>
        /// Null becomes an empty field, and escaping keeps a value inside its own field:
        /// "a&amp;b=c" is sent as "a%26b%3Dc".
        /// </summary>
        private static string EncodeQueryValue(string value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }



        #region DEPRECATED
        public static async Task<object> getDataFromService_AZURE(string param_method, string param_arg1, string param_arg2, string param_arg3, string param_arg4)
        {
            string resultStr = null;
            try
            {
                string ws_url = Environment.GetEnvironmentVariable("INAVCALC_AZURE_URL") ?? "https://restservice.example/";

                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(ws_url);
                
                List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();
                paramList.Add(new KeyValuePair<string, string>("method", param_method));
                paramList.Add(new KeyValuePair<string, string>("arg1", param_arg1));
                paramList.Add(new KeyValuePair<string, string>("arg2", param_arg2));
                paramList.Add(new KeyValuePair<string, string>("arg3", param_arg3));
                paramList.Add(new KeyValuePair<string, string>("arg4", param_arg4));
            
                FormUrlEncodedContent paramContent = new FormUrlEncodedContent(paramList);
                // The relative path resolves against BaseAddress, so a base value without a
                // trailing slash loses its last path segment.
                HttpResponseMessage response = client.PostAsync("api/wsFlyWrap/", paramContent).Result;

                if(response != null)
                {
                    resultStr = response.Content.ReadAsStringAsync().Result;
                  
                }
                

            }
            catch (Exception mainEx)
            {
                resultStr = "_error_ " + mainEx.Message;
            }

            return resultStr;
        }



        #endregion






    }








    }
