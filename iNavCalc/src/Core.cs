/*
 * Sends a command name and its arguments to the remote service through
 * DataService.getDataFromService, filling unused argument slots with "_", and turns the reply into
 * a result. A good reply is expected to be XML wrapped in one extra character at each end and
 * escaped with backslashes. The code strips these, parses the XML and reads attributes of the
 * first Success element. Failures never escape as exceptions: they come back as text starting
 * "System_Error:" (or in user.errMsg), so callers must inspect the returned value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


using System.Xml.Linq;


namespace iNavCalc
{
    public class Core
    {

        /// <summary>
        /// Returns the ID attribute of the reply, which must be exactly 36 characters long, or a
        /// "System_Error:" string.
        /// </summary>
        public static async Task<string> CreateNewWebViewEntry(string userEmail)
        {
    
            string ws_method = "CREATENEWWEBVIEWENTRY";
            string resultStr = null;
            string dataStr = null;
            try
            {
                // getDataFromService already catches its own failures and returns "_error_ " text,
                // so this catch only handles failures outside that method.
                resultStr = (string)await DataService.getDataFromService(ws_method, userEmail, "_", "_", "_").ConfigureAwait(false);
            }
            catch (Exception webEx)
            {
                resultStr = "_error_ " + webEx.Message;
            }
            if (resultStr != null && !resultStr.Contains("_error_"))
            {
                try
                {
                    // Trace: a reply "<Success ID=\"x\"/>" wrapped in quotes loses its first and
                    // last characters, then its backslashes, leaving <Success ID="x"/> for the
                    // parser. A one-character reply makes the second Remove throw, which the catch
                    // reports.
                    resultStr = resultStr.Remove(0, 1);
                    resultStr = resultStr.Remove(resultStr.Length - 1, 1);
                    resultStr = resultStr.Replace(@"\", "");
                    XDocument XDoc = XDocument.Parse(resultStr);
                    // With no Success element, FirstOrDefault gives null and the Attribute call
                    // throws; the catch turns this into "System_Error: detail: ...".
                    dataStr = XDoc.Descendants("Success").FirstOrDefault().Attribute("ID").Value;
                    // 36 is the length of a canonical UUID (32 hex digits plus four hyphens).
                    if (dataStr.Length != 36)
                    {
                        throw new Exception("Invalid DB ID"); // any problem with the DB and we get back something other than a uuid
                    }

                }
                catch (Exception dataEx)
                {
                    dataStr = "System_Error: detail: " + dataEx.Message;
                }
                return dataStr;
            }
            else
            {
                // Since "_error_ " keeps its trailing space, the result reads "System_Error:
                // message", with two spaces.
                dataStr=resultStr.Replace("_error_", "System_Error: ");
                return dataStr;

            }


        }




        /// <summary>
        /// Uses the same flow as CreateNewWebViewEntry, passing the result ID, email and overrides
        /// text as the first three arguments.
        /// </summary>
        public static async Task<String> RequestPlogForWebView(string ResultID, string UserEmail, string OverridesStr)
        {

            string ws_method = "REQUESTPLOGFORWEBVIEW";
            string resultStr = null;
            string dataStr = null;
            try
            {
                resultStr = (string)await DataService.getDataFromService(ws_method, ResultID,  UserEmail, OverridesStr, "_").ConfigureAwait(false);
            }
            catch (Exception webEx)
            {
                resultStr = "_error_ " + webEx.Message;
            }
            if (resultStr != null && !resultStr.Contains("_error_"))
            {
                try
                {
                    resultStr = resultStr.Remove(0, 1);
                    resultStr = resultStr.Remove(resultStr.Length - 1, 1);
                    resultStr = resultStr.Replace(@"\", "");
                    XDocument XDoc = XDocument.Parse(resultStr);
                    dataStr = XDoc.Descendants("Success").FirstOrDefault().Attribute("ID").Value;
                    if (dataStr.Length != 36)
                    {
                        throw new Exception("Invalid DB ID"); // any problem with the DB and we get back something other than a uuid
                    }

                }
                catch (Exception dataEx)
                {
                    dataStr = "System_Error: detail: " + dataEx.Message;
                }
                return dataStr;
            }
            else
            {
                dataStr = resultStr.Replace("_error_", "System_Error: ");
                return dataStr;
            }

        
        }



        public static async Task<String> RequestRouteCmdTriplets(string UserName, string routeCmdStr)
        {
            string ws_method = "GETROUTESTRINGTRIPLETS";
            string resultStr = null;
            string dataStr = null;
            try
            {
                resultStr =(string) await DataService.getDataFromService(ws_method, UserName,  routeCmdStr, "_", "_").ConfigureAwait(false);
            }
            catch (Exception webEx)
            {
                resultStr = "_error_ " + webEx.Message;
            }
            // A null, empty or whitespace reply returns a fixed message before any parsing is
            // attempted.
            if (String.IsNullOrWhiteSpace(resultStr))
            {
                dataStr = "System_Error: possible SSL certificate expiry on Fly server?";
                return dataStr;
            }
            if (resultStr != null && !resultStr.Contains("_error_"))
            {
                try
                {
                    resultStr = resultStr.Remove(0, 1);
                    resultStr = resultStr.Remove(resultStr.Length -1, 1);
                    resultStr = resultStr.Replace(@"\", "");
                    XDocument XDoc = XDocument.Parse(resultStr);
                    // The ROUTE attribute is returned as it is, with no length check.
                    dataStr = XDoc.Descendants("Success").FirstOrDefault().Attribute("ROUTE").Value;

                }
                catch (Exception dataEx)
                {
                    dataStr = "System_Error: detail: " + dataEx.Message;
                }
                return dataStr;
            }
            else
            {
                dataStr=resultStr.Replace("_error_","System_Error: ");
                return dataStr;

            }

        }





        /// <summary>
        /// Returns a user in every path; on success errMsg keeps its " " default, so callers check
        /// isLoggedIn and errMsg.
        /// </summary>
        public static async Task<user> validateFlyUser(string UserNameOrEmail, string password)
        {
            string ws_method = "VALIDATEFLYUSER";
            string resultStr = null;
            string dataStr = null;
            user user= new user();
            try
            {
                resultStr = (string)await DataService.getDataFromService(ws_method, UserNameOrEmail, password, "_", "_").ConfigureAwait(false);
            }
            catch (Exception webEx)
            {
                resultStr = "_error_ " + webEx.Message;
            }
            if (String.IsNullOrWhiteSpace(resultStr)){
                dataStr = "System_Error: possible SSL certificate expiry on Fly server?";
                user.errMsg = dataStr;
                return user;
            }
            if (resultStr != null && !resultStr.Contains("_error_"))
            {
                try
                {
                    dataStr = resultStr.Remove(0, 1);
                    dataStr = dataStr.Remove(dataStr.Length -1, 1);
                    dataStr = dataStr.Replace(@"\", "");
                    XDocument XDoc = XDocument.Parse(dataStr);
                    // IsUser is read as an integer: "1" gives true and "0" gives false. Text that
                    // is not a number throws FormatException, which goes to the catch.
                    user.isLoggedIn = Convert.ToInt32(XDoc.Descendants("Success").FirstOrDefault().Attribute("IsUser").Value) > 0;
                    if (user.isLoggedIn)
                    {
                        user.userName = XDoc.Descendants("Success").FirstOrDefault().Attribute("UserName").Value;
                        user.userEmail = XDoc.Descendants("Success").FirstOrDefault().Attribute("UserEmail").Value;
                    }
                }
                catch (Exception dataEx)
                {
                    // Reset here because isLoggedIn may already be true when a later UserName or
                    // UserEmail lookup throws.
                    user.isLoggedIn = false;
                    user.errMsg = "System_Error: detail: " + dataEx.Message;
                }
                return user;
            }
            else
            {
                dataStr = resultStr.Replace("_error_", "System_Error: ");
                user.errMsg = dataStr;
                return user;

            }

        }

    }


  
}
