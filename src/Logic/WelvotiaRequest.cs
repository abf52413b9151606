/*
 * Pulls lane entry transactions from a remote trip service and stores them locally.
 * GetOtherPlazaDetails drives the flow: it calls ApiAuthenticate, then LoadEntryTxnFrom, which
 * signs its request with EncryptData. The XML reply is saved as a timestamped file, and its status
 * block becomes a header row in ositransactionheader. When the status code is "1", each LANE_TXN
 * element becomes a DataTable row passed to BL.SaveOSIData. The static client fields are shared by
 * the authentication call and the entry request.
 */
using Microsoft.VisualBasic;
using System;
using System.Data;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Timers;
using TollXpertICD2._4Service.Helper;
using System.Net.Http;
using System.Threading.Tasks;
using RestSharp;
using System.Xml.Serialization;

namespace TollXpertICD2._4Service.Logic
{
    /// <summary>
    /// Holds only static members, so all callers share the same credentials and there is no
    /// per-instance state.
    /// </summary>
    public class WelvotiaRequest
    {
        /// <summary>
        /// Not sent as is: it is the key text that EncryptData uses to encrypt clientKey for the
        /// "key" header.
        /// </summary>
        private static string _publicKey = "YOUR_PUBLIC_KEY";
        /// <summary>
        /// Sent in the JSON body of ApiAuthenticate and in the "clientid" header of each entry
        /// request.
        /// </summary>
        private static string clientId = "YOUR_CLIENT_ID";
        /// <summary>
        /// Sent unchanged as "secretkey" when authenticating, and encrypted before it is sent as
        /// the "key" header.
        /// </summary>
        private static string clientKey ="YOUR_CLIENT_KEY";
      
        //===============================================================================//
        #region Generate Access Token

        public static bool ApiAuthenticate()
        {
              try
            {
                 
                string strToken = clientKey;

                using (var client = new HttpClient())
                {
                    // The JSON is built by concatenation, so a quote in either value would break
                    // the body.
                    string strbody = "{\"clientid\" : \"" + clientId + "\",\"secretkey\":\"" + strToken + "\"}";

                    StringContent content = new StringContent(strbody, Encoding.UTF8, "application/json");

                    Task<HttpResponseMessage> result = client.PostAsync("https://trip-api.example/api/MTApi/Authenticate", content);

                    //This will wait untill the response gets to convert to string into json format.
                    result.Wait();

                    string rslt = result.Result.Content.ReadAsStringAsync().Result;

                    HttpResponseMessage httpResponse = result.Result;

                    HttpStatusCode statusCode = httpResponse.StatusCode;

                }


                return false;

            }
            catch
            {
            }


            return false;
        }
     


        #endregion



        /// <summary>
        /// Posts to the entry endpoint with every parameter in headers and no body, and returns the
        /// raw reply body. The caller parses that text as XML, so a non-XML reply makes LoadXml
        /// throw there.
        /// </summary>
        private static string LoadEntryTxnFrom(string fromdt, string plazaCode)
        {

            string key = EncryptData(clientKey, _publicKey);

            var client = new RestClient("https://trip-api.example/api/EntryTxnFrom");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);

            request.AddHeader("plazacode", plazaCode);
            request.AddHeader("clientid", clientId);
            request.AddHeader("key", key);
            request.AddHeader("fromdt", fromdt);
            request.AddHeader("readfromid", "0");

            IRestResponse response = client.Execute(request);
            return response.Content;


        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling backslashes and single
        /// quotes. Null gives an empty string. For example, it's becomes it''s, and a\b becomes
        /// a\\b.
        /// </summary>
        private static string SqlEscape(string value)
        {
            if (value == null)
            {
                return "";
            }

            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public static void GetOtherPlazaDetails()
        {
            try
            {
                ApiAuthenticate();

                string STATUSCODE = "";
                string STATUSDESCRIPTION = "";
                string RECORDCOUNT = "";
                string TIDSTART = "";
                string TIDEND = "";
                string plazaCode = "0";
                // The start time and plaza code are fixed here, so each run asks for the same
                // window and plaza.
                String responsestr = LoadEntryTxnFrom("2021-03-20T20:24", plazaCode);

                        XmlDocument document = new XmlDocument();

                        document.LoadXml(responsestr);


                        String _FileName = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + plazaCode + ".xml";

                        // The reply is written to disk before it is parsed further, so a copy
                        // remains even if a later step throws.
                        document.Save(FastagBank.TranFilePath + ConfigHelper.Config.Seperator + _FileName);

                        XmlNodeList xnStatusList = document.SelectNodes("/RESULT/LANE_TXN");
                        XmlNodeList xnList = document.SelectNodes("/RESULT/STATUS");

                        if (xnList !=null)
                {

                            // SelectNodes returns an empty list rather than null, so the check
                            // above always passes. If STATUS is missing, xnList[0] is null and
                            // this line throws into the catch below, which logs the error.
                            STATUSCODE = xnList[0]["CODE"].InnerText;
                            STATUSDESCRIPTION = xnList[0]["DESCRIPTION"].InnerText;

                            if (STATUSCODE.Trim().Equals("1"))
                {
                                RECORDCOUNT = xnList[0]["RECORDCOUNT"].InnerText;
                                TIDSTART = xnList[0]["TIDSTART"].InnerText;
                                TIDEND = xnList[0]["TIDEND"].InnerText;
                        }
                    }
                        // The header id is a 14-digit timestamp string; the row's long column
                        // converts it, which links detail rows to their header.
                        string OSITHID = DateTime.Now.ToString("yyyyMMddHHmmss") ;

                        string sqlheader = "INSERT INTO ositransactionheader (OSITHID,CODE,DESCRIPTION,RECORDCOUNT,TIDSTART,TIDEND, FileName)" +
                                        "VALUES('" + SqlEscape(OSITHID) + "','" + SqlEscape(STATUSCODE) + "','" + SqlEscape(STATUSDESCRIPTION) + "','" + SqlEscape(RECORDCOUNT) + "','" + SqlEscape(TIDSTART) + "','" + SqlEscape(TIDEND) + "','" + SqlEscape(_FileName) + "');";

                        // The header is written for every status, so failed fetches are recorded
                        // too; only code "1" goes on to load detail rows.
                        int errorcode = BL.ExecuteIUQuery(sqlheader, 5);

                        if (STATUSCODE.Trim().Equals("1"))
                {

                            DataTable dt = new DataTable();

                            dt.Columns.Add("OSITHID", typeof(long));
                            dt.Columns.Add("EPC_ID", typeof(string));
                            dt.Columns.Add("PLAZA_ID", typeof(string));
                            dt.Columns.Add("LANE_ID", typeof(string));
                            dt.Columns.Add("DIRECTION_ID", typeof(string));
                            dt.Columns.Add("ENTRY_TIME", typeof(string));
                            dt.Columns.Add("TRIP_ID", typeof(string));
                            dt.Columns.Add("ADDED_TIME", typeof(DateTime));



                            XmlNodeList nodes = document.SelectNodes("/RESULT/LANE_TXN");

                            DataRow dr;
                            foreach (XmlNode node in nodes)
                            {
                                dr = dt.NewRow();


                                dr["OSITHID"] = OSITHID;
                                // A LANE_TXN missing any of these child elements throws here, ends
                                // the whole batch and sends it to the catch.
                                dr["EPC_ID"] = node["EPC_ID"].InnerText;
                                dr["PLAZA_ID"] = node["PLAZA_ID"].InnerText;
                                dr["LANE_ID"] = node["LANE_ID"].InnerText;
                                dr["DIRECTION_ID"] = node["DIRECTION_ID"].InnerText;
                                dr["ENTRY_TIME"] = node["ENTRY_TIME"].InnerText;
                                dr["TRIP_ID"] = node["TRIP_ID"].InnerText;
                                // A formatted string stored in a DateTime column; DataTable
                                // converts it when it is assigned.
                                dr["ADDED_TIME"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff");



                                dt.Rows.Add(dr);
                            }

                            // With zero LANE_TXN elements nothing is saved and nothing is logged.
                            if (dt.Rows.Count > 0)
                            {
                                bool isSaved = BL.SaveOSIData(dt);

                                if (isSaved)
                                {
                                    Common.WriteLog("save osi data successfully. Total data =" + dt.Rows.Count.ToString(), true, 5);

                                }
                                else
                                {

                                 Common.WriteLog("OSI data inserting failed. File Name= " + _FileName, false, 5);

                                 }


                            }

                        }

        }
             catch (Exception ex)
            {
                // Failures from any step, including XML parsing and database calls, end up here
                // and are logged with the same code 5 used for success.
                Common.WriteLog("(GetOtherPlazaDetails) = " + ex.ToString(), false, 5);
            }

}


        /// <summary>
        /// Runs AES-128 in CBC mode with PKCS7 padding and returns the ciphertext as Base64. The
        /// key text's UTF-8 bytes are cut or zero-padded to 16 bytes. A 20-byte key keeps its first
        /// 16, and a 10-byte key gets 6 trailing zero bytes. The same 16 bytes serve as both key
        /// and IV.
        /// </summary>
        private static string EncryptData(string textData, string key)
        {
            RijndaelManaged objrij = new RijndaelManaged();
            objrij.Mode = CipherMode.CBC;
            objrij.Padding = PaddingMode.PKCS7;
            objrij.KeySize = 128;
            objrij.BlockSize = 128;

            byte[] passBytes = System.Text.Encoding.UTF8.GetBytes(key);

            byte[] EncryptionkeyBytes = new byte[16];

            int len = passBytes.Length;

            if (len > EncryptionkeyBytes.Length)

            {
                len = EncryptionkeyBytes.Length;
            }

            // Copies only len bytes; the rest of the 16-byte array keeps its default zeros.
            System.Array.Copy(passBytes, EncryptionkeyBytes, len);

            objrij.Key = EncryptionkeyBytes;
            objrij.IV = EncryptionkeyBytes;

            ICryptoTransform objtransform = objrij.CreateEncryptor();

            byte[] textDataByte = System.Text.Encoding.UTF8.GetBytes(textData);

            return Convert.ToBase64String(objtransform.TransformFinalBlock(textDataByte, 0, textDataByte.Length));
        }
    }
}
