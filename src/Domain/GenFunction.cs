using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Cylaza.Mediware.CAS.Domain
{
    /// <summary>
    /// General functions the pages share: client scripts, the error log, dates, encryption of
    /// values sent to outside services and HTTP requests to them.
    /// </summary>
    public class GenFunction
    {
        /// <summary>
        /// Runs the script in the browser after the postback. With blnOnReady the script waits
        /// for the document to be ready. Every call gets its own key, so several calls all run.
        /// </summary>
        public void RunScript(Page page, string sScript, bool blnOnReady)
        {
            if (blnOnReady)
            {
                sScript = "$(function(){" + sScript + "});";
            }
            page.ClientScript.RegisterStartupScript(page.GetType(), Guid.NewGuid().ToString(), sScript, true);
        }

        /// <summary>
        /// Appends the message, the exception and the extra details to the file named by the
        /// LogFile setting.
        /// </summary>
        public void AddToLogFile(string sMessage, Exception ex, string sUserCode = "", string sFormName = "")
        {
            try
            {
                string sPath = HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["LogFile"]);
                Directory.CreateDirectory(Path.GetDirectoryName(sPath));
                File.AppendAllText(sPath, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + sMessage + " " + sUserCode + " " + sFormName + Environment.NewLine + (ex == null ? "" : ex.ToString() + Environment.NewLine));
            }
            catch (Exception)
            {
                // Logging must never break the page.
            }
        }

        /// <summary>Parses sDate in sFormat into dtResult; false when it is not such a date.</summary>
        public bool ConvertToDate(string sDate, ref DateTime dtResult, string sFormat)
        {
            return DateTime.TryParseExact(sDate.Trim(), sFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtResult);
        }

        /// <summary>
        /// Encrypts sData with AES under the key of the setting EncryptKey + sKeyType and returns
        /// it as hex, so it can go into a URL as it is.
        /// </summary>
        public string GetEncriptData(string sData, string sKeyType)
        {
            using (Aes objAes = Aes.Create())
            using (SHA256 objSha = SHA256.Create())
            {
                objAes.Key = objSha.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["EncryptKey" + sKeyType]));
                objAes.IV = new byte[16];
                byte[] arrData = Encoding.UTF8.GetBytes(sData);
                byte[] arrEncrypted = objAes.CreateEncryptor().TransformFinalBlock(arrData, 0, arrData.Length);
                return BitConverter.ToString(arrEncrypted).Replace("-", "");
            }
        }

        /// <summary>
        /// Sends sBody to sUrl with sMethod and puts the answer into sResponse; true when the
        /// server answered with success.
        /// </summary>
        public bool SendRequest(string sUrl, string sBody, string sMethod, ref string sResponse, WebHeaderCollection objHeaders)
        {
            try
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(sUrl);
                objRequest.Method = sMethod;
                if (objHeaders != null)
                {
                    objRequest.Headers.Add(objHeaders);
                }
                if (sBody.Length > 0)
                {
                    byte[] arrBody = Encoding.UTF8.GetBytes(sBody);
                    objRequest.ContentType = "application/json";
                    using (Stream objStream = objRequest.GetRequestStream())
                    {
                        objStream.Write(arrBody, 0, arrBody.Length);
                    }
                }
                using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                using (StreamReader objReader = new StreamReader(objResponse.GetResponseStream()))
                {
                    sResponse = objReader.ReadToEnd();
                    return true;
                }
            }
            catch (Exception ex)
            {
                AddToLogFile("Method : SendRequest , Exception: " + ex.Message + " Url : " + sUrl, ex);
                return false;
            }
        }
    }
}
