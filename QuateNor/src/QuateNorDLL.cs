/*
 * Wraps a set of JSON web service calls for prescription handling in a stateful object whose
 * methods take and return only strings and integers. When a request method gets an empty URL, it
 * builds a default endpoint from one of three base URLs. It then rebuilds the shared WebClient
 * with PrepareWebClient, adds the stored token as the Authorization header plus any query
 * parameters, and sends through WebClientDownloadString or WebClientUploadString, which either
 * call the service directly or relay through a wrapper service. A failed call returns the sentinel
 * "ERROR", after which WebClientGetLastError reads the error response body. Successful responses
 * are deserialized into private fields that Count, Item and GetAllErrors methods later read by
 * index, and outgoing requests are built in steps: a Prepare call allocates the request and its
 * detail array, SetDetail or AddToItem calls fill the slots, and a Post call serializes and sends
 * it.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Collections.Specialized;

namespace QuateNor
{
    /// <summary>
    /// ClassInterfaceType.None stops COM from generating a class interface, so COM clients reach
    /// this object only through the interface it implements. Deriving from MarshalByRefObject lets
    /// callers in another AppDomain use it by reference through a proxy. Every method keeps its
    /// state in instance fields, so one instance handles one sequence of calls at a time.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class QuateNorDLL : MarshalByRefObject, QuateNor.ITaminInterface
    {
        /// <summary>
        /// Set only by the catch blocks of WebClientDownloadString and WebClientUploadString, and
        /// cleared at the start of each of them, so it always describes the most recent transfer.
        /// </summary>
        public WebException m_LastError = null;
        /// <summary>
        /// Holds the body of the most recent upload, whether or not it succeeded, so
        /// GetLastUploadString can show exactly what was sent.
        /// </summary>
        public string m_LastUploadString = null;

        /// <summary>
        /// Replaced by a new instance on every PrepareWebClient call, so headers and query
        /// parameters never carry over from one request to the next. It stays null until
        /// PrepareWebClient has run once.
        /// </summary>
        public WebClient m_Client = null;
        /// <summary>
        /// Raw token text as returned by GetToken with its surrounding characters stripped. It is
        /// sent as the whole Authorization header value, with no scheme prefix added.
        /// </summary>
        public string m_sToken = null;
        public string m_sTokenURL = null;
        public string m_sServiceURL = null;
        public string m_sCommonURL = null;

        /// <summary>
        /// The fields from here on cache the last request built or the last response parsed for
        /// each kind of call. Count and Item methods read them without making any network call,
        /// except the lazy Count methods for drug amounts, instructions and the drug list.
        /// </summary>
        private CPresHeadQuery m_CurPatHeadPressList = null;
        private DetailOfPressQuery m_CurHeadPress = null;
        private CDrugPrescRequest_C m_CurSendEPress = null;
        private CPostPrescQuery m_CurSendEPressResponse = null;
        public string m_CurSendEPressResponseJSON = null;
        private CPostPrescQuery m_CurSendWarningEPressResponse = null;
        public string m_CurSendWarningEPressResponseJSON = null;
        private CNonElectronicRequest m_NonElectronicRequest = null;
        private DetailOfPressQuery m_NonElectronicResponse = null;
        private CDrugAmountQuery m_DrugAmountResp = null;
        private CDrugInstructionQuery m_DrugInstructionResp = null;
        private CDrugListQuery m_DrugList = null;
        private CPreparePreCheckElectronicPresc m_PreparePreCheckElectronicPresc = null;
        private CPreparePreCheckElectronicPrescResult m_PreparePreCheckElectronicPrescResult = null;
        private CDrugPrescAsnadResult m_DrugPrescAsnadResult = null;

        //WARNING: These change is pairs (config and variable)
        public bool m_UseWraper = false;
        /// <summary>
        /// Used only when m_UseWraper is true; SetWraperConfig replaces this together with the
        /// flag.
        /// </summary>
        public string m_WraperURL = "http://localhost:40288/api/WraperAPIUploadString";

        public QuateNorDLL()
        {
        }

        /// <summary>
        /// Base used by GetToken when it is called with an empty URL. It must be set first, or the
        /// ToLower call there throws NullReferenceException.
        /// </summary>
        public string TokenURL
        {
            get { return m_sTokenURL; }
            set { m_sTokenURL = value; }
        }

        /// <summary>
        /// Base for most service endpoints. Every method that builds a default URL from it calls
        /// ToLower on it, so it must be non-null before any of them is called with an empty URL.
        /// </summary>
        public string ServiceURL
        {
            get { return m_sServiceURL; }
            set { m_sServiceURL = value; }
        }

        /// <summary>
        /// Base used only by GetDeserveInfo_PatientInfo for its default endpoint.
        /// </summary>
        public string CommonURL
        {
            get { return m_sCommonURL; }
            set { m_sCommonURL = value; }
        }

        /// <summary>
        /// Lets the host read the token after GetToken, or set one it obtained elsewhere, before
        /// calling the service methods.
        /// </summary>
        public string Token
        {
            get { return m_sToken; }
            set { m_sToken = value; }
        }

        /// <summary>
        /// Sends one request with a raw HttpWebRequest instead of the shared WebClient and returns
        /// the whole response body as text. The body is written with StreamWriter's default UTF-8
        /// encoding. A non-success status makes GetResponse throw WebException, which is not caught
        /// here and reaches the caller.
        /// </summary>
        public string SendJSON(string sURL, string sContentType, string sMethod, string sJSON)
        {
            //Very Important for TLS
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                  | System.Net.SecurityProtocolType.Tls11
                  | System.Net.SecurityProtocolType.Tls12;

            // WebRequest.Create throws on a null or malformed URL before any network activity.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(sURL);
            httpWebRequest.ContentType = sContentType;
            httpWebRequest.Method = sMethod;
            // Disposing the writer closes the request stream, which completes the body before
            // GetResponse is called; reversing these two blocks would leave the request unsent.
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(sJSON);
            }
            // Only the reader is disposed, and disposing it closes the response stream; the
            // ReadToEnd result is returned from inside the using block.
            using (var streamReader = new StreamReader(httpWebRequest.GetResponse()
                .GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Discards the previous client and starts a new one with UTF-8 text encoding and the given
        /// content type. It must run before AddWebClientHeader or AddWebClientQueryString, which
        /// both dereference m_Client. It always returns "1".
        /// </summary>
        public string PrepareWebClient(string Content_Type)
        {
            m_Client = new WebClient();
            m_Client.Encoding = System.Text.Encoding.UTF8; 
            //HEADER SET
            m_Client.Headers["Content-type"] = Content_Type;
            return "1";
        }

        /// <summary>
        /// Headers.Add appends; adding a name that is already present keeps both values, which
        /// WebClient then sends as one comma-separated header.
        /// </summary>
        public string AddWebClientHeader(string sHeader, string sValue)
        {
            m_Client.Headers.Add(sHeader, sValue);
            return "";
        }

        /// <summary>
        /// WebClient appends its QueryString collection to the URL of each request it sends. For
        /// example, Nationalcode=123 added before DownloadString of .../GetHeadPrescs turns the
        /// call into .../GetHeadPrescs?Nationalcode=123.
        /// </summary>
        public string AddWebClientQueryString(string sName, string sValue)
        {
            m_Client.QueryString.Add(sName, sValue);
            return "";
        }

        /// <summary>
        /// Switches every later download and upload between the direct path and the wrapper relay.
        /// It always returns 0.
        /// </summary>
        public int SetWraperConfig(bool UseWraper, string sWraperURL)
        {
            m_UseWraper = UseWraper;
            m_WraperURL = sWraperURL;
            return 0;
        }

        /// <summary>
        /// Relays a request through the wrapper service. It packs the target URL, content type,
        /// body, action name, headers and query parameters of the shared client into one JSON
        /// object, posts it to m_WraperURL, and unpacks the sResult field of the reply. Exceptions
        /// from the post to the wrapper are not caught here, so callers only see them as
        /// WebException through their own catch blocks.
        /// </summary>
        public string WebClientWraperUploadString(WebHeaderCollection hdr, NameValueCollection qry, string sURL, string ContentType, string json, string sAction)
        {
            //Very Important for TLS
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                  | System.Net.SecurityProtocolType.Tls11
                  | System.Net.SecurityProtocolType.Tls12;

            // A separate client is used so that the headers and query parameters of m_Client are
            // forwarded as data in the envelope, instead of being applied to the wrapper request
            // itself.
            WebClient clientWraper = new WebClient();
            clientWraper.Encoding = System.Text.Encoding.UTF8;
            //HEADER SET
            clientWraper.Headers["Content-type"] = "application/json";

            //-Wraper must always have headers in json content-type and data also must be in input json content-type
            CWraperParam wraper = new CWraperParam();
            // When hdr is null the header arrays are never assigned and are serialized with
            // whatever default CWraperParam gives them.
            if (hdr != null)
            {
                // The key and value arrays are parallel: index i of HederKey names the header
                // whose value sits at index i of HederVal.
                wraper.HederKey = new string[hdr.Count];
                wraper.HederVal = new string[hdr.Count];
                for (int i = 0; i < hdr.Count; i++)
                {
                    string key = hdr.GetKey(i);
                    // The WebHeaderCollection indexer returns every value under this name joined
                    // by commas, so a header added twice travels as one comma-separated entry.
                    string val = hdr[key];
                    wraper.HederKey[i] = key;
                    wraper.HederVal[i] = val;
                }
            }
            if (qry != null)
            {
                wraper.QueryKey = new string[qry.Count];
                wraper.QueryVal = new string[qry.Count];
                for (int i = 0; i < qry.Count; i++)
                {
                    // The NameValueCollection indexer likewise joins repeated values with commas,
                    // so a query parameter added twice becomes one pair here.
                    string key = qry.AllKeys[i];
                    string val = qry[key];
                    wraper.QueryKey[i] = key;
                    wraper.QueryVal[i] = val;
                }
            }
            wraper.sJson = json;
            wraper.sURL = sURL;
            wraper.ContentType = ContentType;
            wraper.sAction = sAction;
            // The whole request, including the body as an embedded string, is serialized once
            // more, so the wrapper receives JSON nested inside a JSON string field.
            string sInputJson = JsonConvert.SerializeObject(wraper);
            string retWraper = clientWraper.UploadString(m_WraperURL, sInputJson);
            // A literal "ERROR" reply is passed through unchanged, so callers see the same
            // sentinel as on a direct-call failure.
            if (retWraper != "ERROR")
            {
                try
                {
                    // If the reply is not valid JSON for CWraperResult, the empty catch leaves
                    // retWraper holding the raw reply text, which is then returned as if it were
                    // the service response.
                    CWraperResult objresult = JsonConvert.DeserializeObject<CWraperResult>(retWraper);
                    if (objresult != null)
                    {
                        retWraper = objresult.sResult;
                    }
                    else
                    {
                        // A reply that deserializes to null, such as the JSON literal null, is
                        // turned into the failure sentinel.
                        retWraper = "ERROR";
                    }
                } catch { }
            }
            return retWraper;
        }

        /// <summary>
        /// Performs a GET with the current headers and query parameters of m_Client and returns the
        /// body, or "ERROR" on a WebException. Other exception types, such as a null m_Client or a
        /// failed wrapper deserialization, are not caught and reach the caller. PrepareWebClient
        /// must have run first.
        /// </summary>
        public string WebClientDownloadString(string sURL)
        {
            //Very Important for TLS
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                  | System.Net.SecurityProtocolType.Tls11
                  | System.Net.SecurityProtocolType.Tls12;

            // The text encoding is set again in case the host changed it on the shared client
            // after PrepareWebClient.
            m_Client.Encoding = System.Text.Encoding.UTF8;

            string ret = "ERROR";
            // Cleared before the call so that WebClientGetLastError never reports an error left
            // over from an earlier request.
            m_LastError = null;
            try
            {
                if (m_UseWraper == true)
                {
                    // The wrapper receives an empty body and the action name "DownloadString" in
                    // place of a direct GET.
                    ret = WebClientWraperUploadString(m_Client.Headers, m_Client.QueryString, sURL, m_Client.Headers["Content-type"], "", "DownloadString");
                }
                else
                {
                    // Query parameters added with AddWebClientQueryString are appended to sURL at
                    // this point.
                    ret = m_Client.DownloadString(sURL);
                }
            }
            catch (WebException ex)
            {
                // The exception is kept, not just its message, because its Response still carries
                // the server's error body for WebClientGetLastError to read.
                m_LastError = ex;
                ret = "ERROR";
            }
            return ret;
        }

        /// <summary>
        /// Uploads sData (POST by default in WebClient) with the current headers and query
        /// parameters of m_Client and returns the response body, or "ERROR" on a WebException. It
        /// follows the same error handling and call order as WebClientDownloadString.
        /// </summary>
        public string WebClientUploadString(string sURL, string sData)
        {
            //Very Important for TLS
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                  | System.Net.SecurityProtocolType.Tls11
                  | System.Net.SecurityProtocolType.Tls12;
            
            string ret = "ERROR:" + Environment.NewLine + sURL;
            m_LastError = null;
            // Stored before the attempt, so the last body sent stays available even when the
            // upload throws.
            m_LastUploadString = sData;
            try
            {
                if (m_UseWraper == true)
                {
                    // The action name "UploadString" tells the wrapper to send sData as the body
                    // of the request.
                    ret = WebClientWraperUploadString(m_Client.Headers, m_Client.QueryString, sURL, m_Client.Headers["Content-type"], sData, "UploadString");
                }
                else
                {
                    ret = m_Client.UploadString(sURL, sData);
                }
            }
            catch (WebException ex)
            {
                // Callers test only for the exact string "ERROR", so every failure path must
                // assign exactly this value.
                m_LastError = ex;
                ret = "ERROR";
            }
            return ret;
        }

        /// <summary>
        /// Returns null until the first upload, then the body of the most recent upload.
        /// </summary>
        public string GetLastUploadString()
        {
            return m_LastUploadString;
        }

        /// <summary>
        /// Turns the last WebException into the server's error body text. It returns an empty
        /// string when there was no error, and also when the failure produced no HTTP response at
        /// all, such as a connection failure. It returns "UnknownError" when the body cannot be
        /// read.
        /// </summary>
        public string WebClientGetLastError()
        {
            string ret = "";

            if (m_LastError == null)
            {
                return "";
            }
            // Response is null for failures below HTTP, such as a refused connection or a timeout,
            // so ret stays empty.
            if (m_LastError.Response != null)
            {
                try
                {
                    // The error response stream is consumed here and disposed with the reader.
                    using (StreamReader reader = new StreamReader(m_LastError.Response.GetResponseStream()))
                    {
                        ret = reader.ReadToEnd();
                    }
                }
                catch
                {
                    ret = "UnknownError";
                }
            }
            return ret;
        }


        //************************
        // Common iStep for Doctors
        //************************
        public string GetToken(string sURL, string sUsername, string sPassword, string sSoftwareClientID, string sSoftwareClientSecret)
        {
            // An empty or null URL selects the default authenticate endpoint. A base URL equal to
            // the one hard-coded host, compared case-insensitively, gets an extra /api/EPDrug
            // prefix; any other base gets plain /api. The same choice is repeated in every method
            // below that builds a default URL.
            if ((sURL == "") || (sURL == null))
            {
                if (m_sTokenURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sTokenURL + "/api/EPDrug/acl/authenticate";
                }
                else
                {
                    sURL = m_sTokenURL + "/api/acl/authenticate";
                }

            }
            // Username and password go through JsonConvert.ToString, which escapes them and adds
            // their surrounding quotes. The client ID and secret are placed between literal quotes
            // exactly as given.
            string sJson = "{\"username\":" + JsonConvert.ToString(sUsername) + ",\"password\":" + JsonConvert.ToString(sPassword) + ",\"SoftwareClientID\":\"" + sSoftwareClientID + "\",\"SoftwareClientSecret\":\"" + sSoftwareClientSecret + "\"}";
            // Uses SendJSON instead of the shared WebClient, so no Authorization header is sent
            // and any HTTP failure throws out of GetToken instead of returning "ERROR".
            m_sToken = this.SendJSON(sURL, "text/json", "POST", sJson);
            // Drops the first and last character of the response. For example, the JSON string
            // "abc" sent back with its quotes becomes abc. A response shorter than two characters
            // makes Substring throw ArgumentOutOfRangeException.
            m_sToken = m_sToken.Substring(1, m_sToken.Length - 2);
            return m_sToken;
        }

        /// <summary>
        /// Fetches the prescription heads for a national code. On success it caches the parsed list
        /// for GetHeadPrescsCount and GetHeadPrescsDetailJSON and returns the raw JSON. On failure
        /// it returns the server's error body, and the previously cached list is left in place.
        /// </summary>
        public string GetHeadPrescs(string sURL, string sNationalCode)
        {
            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/Epresc/GetHeadPrescs";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/Epresc/GetHeadPrescs";
                }
            }

            // This order is required: PrepareWebClient first replaces the client, and only then
            // can the header and query parameter be attached to it.
            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            AddWebClientQueryString("Nationalcode", sNationalCode);
            string sRet = "";
            sRet = WebClientDownloadString(sURL);
            if (sRet != "ERROR")
            {
                m_CurPatHeadPressList = JsonConvert.DeserializeObject<CPresHeadQuery>(sRet);
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Same request as GetHeadPrescs with an extra TrackingCode query parameter. It caches into
        /// the same field, so it replaces any list fetched by GetHeadPrescs.
        /// </summary>
        public string GetHeadPrescs2(string sURL, string sNationalCode, string TrackingCode)
        {
            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/Epresc/GetHeadPrescs";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/Epresc/GetHeadPrescs";
                }
            }

            GC.Collect();

            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            AddWebClientQueryString("Nationalcode", sNationalCode);
            AddWebClientQueryString("TrackingCode", TrackingCode);
            string sRet = "";
            sRet = WebClientDownloadString(sURL);
            if (sRet != "ERROR")
            {
                m_CurPatHeadPressList = JsonConvert.DeserializeObject<CPresHeadQuery>(sRet);
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Reads only the cache and makes no request. It returns 0 when nothing has been fetched or
        /// the response had no resultClass, so a loop from 0 to Count minus 1 is safe to run after
        /// any outcome.
        /// </summary>
        public Int32 GetHeadPrescsCount()
        {
            if (m_CurPatHeadPressList == null)
            {
                return 0;
            }
            if (m_CurPatHeadPressList.resultClass == null)
            {
                return 0;
            }
            return m_CurPatHeadPressList.resultClass.GetLength(0);
        }

        /// <summary>
        /// No null or range checks: it throws unless a list is cached and 0 &lt;= Idx &lt;
        /// GetHeadPrescsCount().
        /// </summary>
        public string GetHeadPrescsDetailJSON(int Idx)
        {
            return JsonConvert.SerializeObject(m_CurPatHeadPressList.resultClass[Idx]);
        }

        private CEprescHead GetHeadPrescsDetail(int Idx)
        {
            return m_CurPatHeadPressList.resultClass[Idx];
        }

        /// <summary>
        /// Has no default URL, so the caller must supply the full endpoint. On success it caches
        /// the detail lines for GetDetailsOfCurPrescCount and GetDetailsOfCurPrescJSON; on failure
        /// it returns the error body and keeps the old cache.
        /// </summary>
        public string GetDetailsOfPrescJSON(string sURL, string HeadPrescId)
        {
            PrepareWebClient("application/json");
            //HEADER SET
            AddWebClientHeader("Authorization", m_sToken);
            AddWebClientQueryString("HeadPrescId", HeadPrescId);

            string sRet = WebClientDownloadString(sURL);
            if (sRet != "ERROR")
            {
                m_CurHeadPress = JsonConvert.DeserializeObject<DetailOfPressQuery>(sRet);
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Returns 0 when nothing is cached or resultClass is null.
        /// </summary>
        public Int32 GetDetailsOfCurPrescCount()
        {
            if (m_CurHeadPress == null)
            {
                return 0;
            }
            if (m_CurHeadPress.resultClass == null)
            {
                return 0;
            }
            return m_CurHeadPress.resultClass.GetLength(0);
        }

        /// <summary>
        /// Throws unless details are cached and Idx is within 0 to GetDetailsOfCurPrescCount()
        /// minus 1.
        /// </summary>
        public string GetDetailsOfCurPrescJSON(int Idx)
        {
            return JsonConvert.SerializeObject(m_CurHeadPress.resultClass[Idx]);
        }

        private CEprescDetailsTO GetDetailsOfCurPresc(int Idx)
        {
            return m_CurHeadPress.resultClass[Idx];
        }

        //****************************
        // Common iStep for pharmacies
        //****************************
        public string GetDeserveInfo_PatientInfo(string sURL, string sNationalCode)
        {
            // Builds its default from m_sCommonURL, not m_sServiceURL. The response is returned as
            // raw text and is not cached.
            if ((sURL == "") || (sURL == null))
            {
                if (m_sCommonURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sCommonURL + "/api/EPDrug/DeserveInfo/PatientInfo";
                }
                else
                {
                    sURL = m_sCommonURL + "/api/DeserveInfo/PatientInfo";
                }
            }
            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            AddWebClientQueryString("natCode", sNationalCode);
            string sRet = "";
            sRet = WebClientDownloadString(sURL);
            if (sRet != "ERROR")
            {
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }
        
        /// <summary>
        /// Starts a new outgoing prescription and discards any previous one. Null hash, barcode
        /// list and mobile number become empty strings. OtpCode is set only when it is non-empty,
        /// so otherwise the field keeps its CDrugPrescRequest_C default. The drug array gets
        /// DetailCount empty slots, and each must be filled with SetDetail4EPresc4Send before
        /// PostEPresc. It always returns an empty string.
        /// </summary>
        public string PrepareEPresc4Send(string ElectronicPrescHead, string BarcodesList, string HashedString, string OtpCode, Int32 DetailCount, string MobileNo)
        {
            if (HashedString == null)
            {
                HashedString = "";
            }
            if (BarcodesList == null)
            {
                BarcodesList = "";
            }
            if (MobileNo == null)
            {
                MobileNo = "";
            }
            string sRet = "";
            m_CurSendEPress = new CDrugPrescRequest_C();
            m_CurSendEPress.ElectronicPrescHead = ElectronicPrescHead;
            m_CurSendEPress.HashedString = HashedString;
            m_CurSendEPress.MobileNo = MobileNo;
            if ((OtpCode != null) && (OtpCode != ""))
            {
                m_CurSendEPress.OtpCode = OtpCode;
            }
            // Splits on commas with no trimming, so "A,B" becomes ["A","B"] and "A, B" becomes
            // ["A"," B"].
            if ((BarcodesList != null) && (BarcodesList != ""))
            {
                m_CurSendEPress.BarcodesList = BarcodesList.Split(',');
            }
            // A negative DetailCount makes the array allocation throw OverflowException.
            m_CurSendEPress.drugsList = new CDrug[DetailCount];
            return sRet;
        }


        /// <summary>
        /// Fills slot Idx of the drug list with a new CDrug built from the arguments and returns
        /// the whole request serialized, so the host can inspect it after each step. Any exception,
        /// such as calling it before PrepareEPresc4Send or with Idx outside 0 to DetailCount minus
        /// 1, is swallowed, and an empty string comes back instead of the JSON.
        /// </summary>
        public string SetDetail4EPresc4Send(Int32 Idx, string DrugCode, string DrugName, string DrugForm, string RequestedCount, string MaxDrugPrice, string PhaDrugPrice, string InsuranceStatus, string IsInDoctorSpecialty, string RequiresBarcodeInquiry, string NeededToHaveFile, string HospitalDrug, string MaxAge, string MaxCount)
        {
            string sRet = "";
            try
            {
                m_CurSendEPress.drugsList[Idx] = new CDrug();
                m_CurSendEPress.drugsList[Idx].DrugCode = DrugCode;
                m_CurSendEPress.drugsList[Idx].DrugName = DrugName;
                m_CurSendEPress.drugsList[Idx].DrugForm = DrugForm;
                m_CurSendEPress.drugsList[Idx].RequestedCount = RequestedCount;
                m_CurSendEPress.drugsList[Idx].MaxDrugPrice = MaxDrugPrice;
                m_CurSendEPress.drugsList[Idx].PhaDrugPrice = PhaDrugPrice;
                m_CurSendEPress.drugsList[Idx].InsuranceStatus = InsuranceStatus;
                m_CurSendEPress.drugsList[Idx].IsInDoctorSpecialty = IsInDoctorSpecialty;
                m_CurSendEPress.drugsList[Idx].RequiresBarcodeInquiry = RequiresBarcodeInquiry;
                m_CurSendEPress.drugsList[Idx].NeededToHaveFile = NeededToHaveFile;
                m_CurSendEPress.drugsList[Idx].HospitalDrug = HospitalDrug;
                m_CurSendEPress.drugsList[Idx].MaxAge = MaxAge;
                m_CurSendEPress.drugsList[Idx].MaxCount = MaxCount;
                sRet = JsonConvert.SerializeObject(m_CurSendEPress);
            }
            catch
            {
            }
            return sRet;
        }

        /// <summary>
        /// Serializes the request built by PrepareEPresc4Send and SetDetail4EPresc4Send and posts
        /// it. On success it caches the parsed response for the GetPostEPress getters and returns
        /// the raw JSON. On failure it returns a composite text, for example "Response:ERROR;
        /// LastError:" followed by the server's error body.
        /// </summary>
        public string PostEPresc(string sURL)
        {
            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/DrugStore/PostPresc";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/DrugStore/PostPresc";
                }
            }
            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            m_Client.Encoding = Encoding.UTF8;
            // Reset before the attempt so that GetPostEPrescResponseJSON never returns a previous
            // post's response after this one fails.
            m_CurSendEPressResponseJSON = "";

            try
            {
                // A null m_CurSendEPress still serializes, to the text null, so PostEPresc sends
                // even when no request was prepared.
                m_CurSendEPressResponseJSON = WebClientUploadString(sURL, JsonConvert.SerializeObject(m_CurSendEPress));
                // Cleared only after the upload returns. If the upload itself throws a
                // non-WebException, the previous parsed response stays cached.
                m_CurSendEPressResponse = null;
                if (m_CurSendEPressResponseJSON != "ERROR")
                {
                    m_CurSendEPressResponse = JsonConvert.DeserializeObject<CPostPrescQuery>(m_CurSendEPressResponseJSON);
                    return m_CurSendEPressResponseJSON;
                }
            }
            catch (Exception x)
            {
                string errormessage = x.Message;
                string errorfull = x.ToString();
            
                return "Response:" + m_CurSendEPressResponseJSON + "; errorMessage:" + errormessage + "; fullError:" + errorfull + "; LastError:" + this.WebClientGetLastError();
            }
            return "Response:" + m_CurSendEPressResponseJSON + "; LastError:" + this.WebClientGetLastError();
        }

        /// <summary>
        /// Returns the raw text of the last PostEPresc attempt: the response JSON, "ERROR", or an
        /// empty string if the upload threw.
        /// </summary>
        public string GetPostEPrescResponseJSON()
        {
            return m_CurSendEPressResponseJSON;
        }

        /// <summary>
        /// Counts the Details lines in the cached PostEPresc response and returns 0 at the first
        /// missing level: response, resultClass or Details.
        /// </summary>
        public Int32 GetPostEPressResponseItemsCount()
        {
            if (m_CurSendEPressResponse == null)
            {
                return 0;
            }
            if (m_CurSendEPressResponse.resultClass == null)
            {
                return 0;
            }
            if (m_CurSendEPressResponse.resultClass.Details == null)
            {
                return 0;
            }
            return m_CurSendEPressResponse.resultClass.Details.GetLength(0);
        }

        /// <summary>
        /// Returns an empty string when any level is missing, but does not check the range of Idx;
        /// it must be below GetPostEPressResponseItemsCount().
        /// </summary>
        public string GetPostEPressResponseItemJSON(Int32 Idx)
        {
            if (m_CurSendEPressResponse == null)
            {
                return "";
            }
            if (m_CurSendEPressResponse.resultClass == null)
            {
                return "";
            }
            if (m_CurSendEPressResponse.resultClass.Details == null)
            {
                return "";
            }
            return JsonConvert.SerializeObject(m_CurSendEPressResponse.resultClass.Details[Idx]);
        }

        /// <summary>
        /// Joins every error and then every warning of the cached PostEPresc response into one
        /// text, one per line. Each line has the form label (code): message, using a fixed error
        /// label for errors and a fixed warning label for warnings. Each line is added with a
        /// leading newline, and the final Trim removes the one before the first line. For example,
        /// error 12 "x" and warning 3 "y" give two lines, with no newline before the first.
        /// </summary>
        public string GetAllErrorsOfPostEPrescResponse()
        {
            string Err = "";
            if (m_CurSendEPressResponse == null)
            {
                return Err;
            }
            if (m_CurSendEPressResponse.errors != null)
            {
                for (Int32 I = 0; I < m_CurSendEPressResponse.errors.GetLength(0); I++)
                {
                    Err = Err + Environment.NewLine + "خطا (" + m_CurSendEPressResponse.errors[I].ErrorCode.ToString() + "): " + m_CurSendEPressResponse.errors[I].ErrorMessage.ToString();
                }
            }
            if (m_CurSendEPressResponse.warnings != null)
            {
                for (Int32 I = 0; I < m_CurSendEPressResponse.warnings.GetLength(0); I++)
                {
                    Err = Err + Environment.NewLine + "هشدار (" + m_CurSendEPressResponse.warnings[I].WarningCode.ToString() + "): " + m_CurSendEPressResponse.warnings[I].WarningMessage.ToString();
                }
            }
            Err = Err.Trim();
            return Err;
        }

        /// <summary>
        /// Posts a referral for a prescription head. ReferReason is escaped and quoted by
        /// JsonConvert.ToString, while HeadId is placed between literal quotes as given. For
        /// example, HeadId 55 and reason ok give {"HeadId":"55","ReferReason":"ok"}. The response
        /// is returned as text and not cached.
        /// </summary>
        public string PostReferedPresc(string sURL, string HeadId, string ReferReason)
        {
            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/Epresc/PostReferedPresc";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/Epresc/PostReferedPresc";
                }
            }
            String sJsonInput = "{\"HeadId\":\"" + HeadId + "\",\"ReferReason\":" + JsonConvert.ToString(ReferReason) + "}";

            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            m_Client.Encoding = Encoding.UTF8;

            string sRet = WebClientUploadString(sURL, sJsonInput);
            if (sRet != "ERROR")
            {
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Starts a new non-electronic request with its head fields and DetailCount empty detail
        /// slots, replacing any previous one, and returns it serialized.
        /// SetDetail4NonElectronicPresc must then fill each slot before PostNonElectronicPresc
        /// sends it.
        /// </summary>
        public string PrepareNonElectronicPresc(string PatientId, string DocId, string PatientMobile, string BletSerial, string PrescDate, Int32 DetailCount)
        {
            m_NonElectronicRequest = new CNonElectronicRequest();
            m_NonElectronicRequest.NonElectronicPrescHead = new CNonElectronicPrescHead();
            m_NonElectronicRequest.NonElectronicPrescHead.PatientId = PatientId;
            m_NonElectronicRequest.NonElectronicPrescHead.DocId = DocId;
            m_NonElectronicRequest.NonElectronicPrescHead.PatientMobile = PatientMobile;
            m_NonElectronicRequest.NonElectronicPrescHead.BletSerial = BletSerial;
            m_NonElectronicRequest.NonElectronicPrescHead.PrescDate = PrescDate;
            m_NonElectronicRequest.NonElectronicPrescDetList = new CNonElectronicPrescDet[DetailCount];
            return JsonConvert.SerializeObject(m_NonElectronicRequest);
        }

        /// <summary>
        /// Unlike SetDetail4EPresc4Send there is no catch here: calling it before
        /// PrepareNonElectronicPresc throws NullReferenceException, and an Idx outside 0 to
        /// DetailCount minus 1 throws IndexOutOfRangeException.
        /// </summary>
        public string SetDetail4NonElectronicPresc(Int32 Idx, string DrugCode, string SrvQty, string TimesAday, string Dose, string Repeat, string DrugInstId)
        {
            m_NonElectronicRequest.NonElectronicPrescDetList[Idx] = new CNonElectronicPrescDet();
            m_NonElectronicRequest.NonElectronicPrescDetList[Idx].DrugCode = DrugCode;
            m_NonElectronicRequest.NonElectronicPrescDetList[Idx].SrvQty = SrvQty;
            m_NonElectronicRequest.NonElectronicPrescDetList[Idx].TimesAday = TimesAday;
            m_NonElectronicRequest.NonElectronicPrescDetList[Idx].Dose = Dose;
            m_NonElectronicRequest.NonElectronicPrescDetList[Idx].Repeat = Repeat;
            m_NonElectronicRequest.NonElectronicPrescDetList[Idx].DrugInstId = DrugInstId;
            return JsonConvert.SerializeObject(m_NonElectronicRequest);
        }

        /// <summary>
        /// Posts the prepared non-electronic request. The response is parsed as DetailOfPressQuery,
        /// the same shape used for prescription details, and is read back through the GetStatus,
        /// GetHeadID, Details, Error and Warning getters below. On failure the error body is
        /// returned and the previous parsed response stays cached.
        /// </summary>
        public string PostNonElectronicPresc(string sURL)
        {
            string sRet = "";
            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/Epresc/PostNonElectronicPresc";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/Epresc/PostNonElectronicPresc";
                }
            }
            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            m_Client.Encoding = Encoding.UTF8;

            sRet = WebClientUploadString(sURL, JsonConvert.SerializeObject(m_NonElectronicRequest));

            if (sRet != "ERROR")
            {
                m_NonElectronicResponse = JsonConvert.DeserializeObject<DetailOfPressQuery>(sRet);
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Returns the status field of the cached response, or an empty string when there is no
        /// response or no status.
        /// </summary>
        public string GetStatusOfNonElectronicResponse()
        {
            if (m_NonElectronicResponse == null)
            {
                return "";
            }
            if (m_NonElectronicResponse.status == null)
            {
                return "";
            }
            return m_NonElectronicResponse.status;
        }

        /// <summary>
        /// The head ID is taken from the first resultClass entry only. Each level that can be
        /// missing (response, array, empty array, first entry, its HeadId) maps to an empty string,
        /// so an empty result means no ID was obtained.
        /// </summary>
        public string GetHeadIDOfNonElectronicResponse()
        {
            if (m_NonElectronicResponse == null)
            {
                return "";
            }
            if (m_NonElectronicResponse.resultClass == null)
            {
                return "";
            }
            if ((m_NonElectronicResponse.resultClass.Length == 0) || (m_NonElectronicResponse.resultClass[0] == null))
            {
                return "";
            }
            if (m_NonElectronicResponse.resultClass[0].HeadId == null)
            {
                return "";
            }
            return m_NonElectronicResponse.resultClass[0].HeadId;
        }

        /// <summary>
        /// Produces the same one-line-per-entry text as GetAllErrorsOfPostEPrescResponse, with
        /// errors before warnings, but from the cached non-electronic response.
        /// </summary>
        public string GetAllErrorsOfNonElectronicResponse()
        {
            string Err = "";
            if (m_NonElectronicResponse == null)
            {
                return Err;
            }
            if (m_NonElectronicResponse.errors != null)
            {
                for (Int32 I = 0; I < m_NonElectronicResponse.errors.GetLength(0); I++)
                {
                    Err = Err + Environment.NewLine + "خطا (" + m_NonElectronicResponse.errors[I].ErrorCode.ToString() + "): " + m_NonElectronicResponse.errors[I].ErrorMessage.ToString();
                }
            }
            if (m_NonElectronicResponse.warnings != null)
            {
                for (Int32 I = 0; I < m_NonElectronicResponse.warnings.GetLength(0); I++)
                {
                    Err = Err + Environment.NewLine + "هشدار (" + m_NonElectronicResponse.warnings[I].WarningCode.ToString() + "): " + m_NonElectronicResponse.warnings[I].WarningMessage.ToString();
                }
            }
            Err = Err.Trim();
            return Err;
        }

        /// <summary>
        /// Returns 0 when no response is cached or it has no resultClass.
        /// </summary>
        public Int32 GetDetailsOfNonElectronicResponseCount()
        {
            if (m_NonElectronicResponse == null)
            {
                return 0;
            }
            if (m_NonElectronicResponse.resultClass == null)
            {
                return 0;
            }
            return m_NonElectronicResponse.resultClass.GetLength(0);
        }

        /// <summary>
        /// Checks for a missing response or array but not the range of Idx, so Idx must be below
        /// GetDetailsOfNonElectronicResponseCount().
        /// </summary>
        public string GetDetailsOfNonElectronicResponseJSON(Int32 Idx)
        {
            if (m_NonElectronicResponse == null)
            {
                return "";
            }
            if (m_NonElectronicResponse.resultClass == null)
            {
                return "";
            }
            return JsonConvert.SerializeObject(m_NonElectronicResponse.resultClass[Idx]);
        }

        /// <summary>
        /// Returns 0 when no response is cached or it has no errors array.
        /// </summary>
        public Int32 GetErrorOfNonElectronicResponseCount()
        {
            if (m_NonElectronicResponse == null)
            {
                return 0;
            }
            if (m_NonElectronicResponse.errors == null)
            {
                return 0;
            }
            return m_NonElectronicResponse.errors.GetLength(0);
        }

        /// <summary>
        /// Idx must be below GetErrorOfNonElectronicResponseCount(); only missing levels map to an
        /// empty string.
        /// </summary>
        public string GetErrorOfNonElectronicResponseJSON(Int32 Idx)
        {
            if (m_NonElectronicResponse == null)
            {
                return "";
            }
            if (m_NonElectronicResponse.errors == null)
            {
                return "";
            }
            return JsonConvert.SerializeObject(m_NonElectronicResponse.errors[Idx]);
        }

        /// <summary>
        /// Returns 0 when no response is cached or it has no warnings array.
        /// </summary>
        public Int32 GetWarningOfNonElectronicResponseCount()
        {
            if (m_NonElectronicResponse == null)
            {
                return 0;
            }
            if (m_NonElectronicResponse.warnings == null)
            {
                return 0;
            }
            return m_NonElectronicResponse.warnings.GetLength(0);
        }

        /// <summary>
        /// Idx must be below GetWarningOfNonElectronicResponseCount(); only missing levels map to
        /// an empty string.
        /// </summary>
        public string GetWarningOfNonElectronicResponseJSON(Int32 Idx)
        {
            if (m_NonElectronicResponse == null)
            {
                return "";
            }
            if (m_NonElectronicResponse.warnings == null)
            {
                return "";
            }
            return JsonConvert.SerializeObject(m_NonElectronicResponse.warnings[Idx]);
        }

        /// <summary>
        /// Fetches the drug amount reference list, caches it for the Count and Item getters, and
        /// returns the raw JSON. Calling it again always refetches and replaces the cache on
        /// success.
        /// </summary>
        public string GetDrugAmountJSON(string sURL)
        {
            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/BaseinfoData/GetDrugAmount";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/BaseinfoData/GetDrugAmount";
                }
            }
            PrepareWebClient("application/json");
            //HEADER SET
            AddWebClientHeader("Authorization", m_sToken);

            string sRet = "";
            sRet = WebClientDownloadString(sURL);
            if (sRet != "ERROR")
            {
                m_DrugAmountResp = JsonConvert.DeserializeObject<CDrugAmountQuery>(sRet);
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Fetches lazily: the request is made only when nothing is cached, so sURL is ignored on
        /// later calls and a refresh needs GetDrugAmountJSON. If the fetch fails, the cache stays
        /// null and the count is 0, and the next call tries again.
        /// </summary>
        public Int32 GetDrugAmountCount(string sURL)
        {
            if (m_DrugAmountResp == null)
            {
                this.GetDrugAmountJSON(sURL);
            }
            if (m_DrugAmountResp == null)
            {
                return 0;
            }
            if (m_DrugAmountResp.resultClass == null)
            {
                return 0;
            }
            return m_DrugAmountResp.resultClass.GetLength(0);
        }

        /// <summary>
        /// Does not fetch; call GetDrugAmountCount first. Missing levels or a null entry give an
        /// empty string, but Idx beyond the array throws.
        /// </summary>
        public string GetDrugAmountItemCode(Int32 Idx)
        {
            if (m_DrugAmountResp == null)
            {
                return "";
            }
            if (m_DrugAmountResp.resultClass == null)
            {
                return "";
            }
            if (m_DrugAmountResp.resultClass[Idx] == null)
            {
                return "";
            }
            return m_DrugAmountResp.resultClass[Idx].Code;
        }

        /// <summary>
        /// Same rules as GetDrugAmountItemCode, returning the Desc field of the entry.
        /// </summary>
        public string GetDrugAmountItemDesc(Int32 Idx)
        {
            if (m_DrugAmountResp == null)
            {
                return "";
            }
            if (m_DrugAmountResp.resultClass == null)
            {
                return "";
            }
            if (m_DrugAmountResp.resultClass[Idx] == null)
            {
                return "";
            }
            return m_DrugAmountResp.resultClass[Idx].Desc;
        }

        /// <summary>
        /// Fetches the drug instruction reference list and caches it for the Count and Item getters
        /// below. It follows the same pattern as GetDrugAmountJSON.
        /// </summary>
        public string GetDrugInstructionJSON(string sURL)
        {
            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/BaseinfoData/GetDrugInstruction";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/BaseinfoData/GetDrugInstruction";
                }
            }
            PrepareWebClient("application/json");
            //HEADER SET
            AddWebClientHeader("Authorization", m_sToken);

            string sRet = "";
            sRet = WebClientDownloadString(sURL);
            if (sRet != "ERROR")
            {
                m_DrugInstructionResp = JsonConvert.DeserializeObject<CDrugInstructionQuery>(sRet);
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Fetches lazily, as GetDrugAmountCount does: it requests the list only while the cache is
        /// null and returns 0 if that fetch fails.
        /// </summary>
        public Int32 GetDrugInstructionCount(string sURL)
        {
            if (m_DrugInstructionResp == null)
            {
                this.GetDrugInstructionJSON(sURL);
            }
            if (m_DrugInstructionResp == null)
            {
                return 0;
            }
            if (m_DrugInstructionResp.resultClass == null)
            {
                return 0;
            }
            return m_DrugInstructionResp.resultClass.GetLength(0);
        }

        /// <summary>
        /// Reads only the cache. A null entry gives an empty string, but Idx beyond the array
        /// throws.
        /// </summary>
        public string GetDrugInstructionItemCode(Int32 Idx)
        {
            if (m_DrugInstructionResp == null)
            {
                return "";
            }
            if (m_DrugInstructionResp.resultClass == null)
            {
                return "";
            }
            if (m_DrugInstructionResp.resultClass[Idx] == null)
            {
                return "";
            }
            return m_DrugInstructionResp.resultClass[Idx].Code;
        }

        /// <summary>
        /// Same rules as GetDrugInstructionItemCode, returning Desc.
        /// </summary>
        public string GetDrugInstructionItemDesc(Int32 Idx)
        {
            if (m_DrugInstructionResp == null)
            {
                return "";
            }
            if (m_DrugInstructionResp.resultClass == null)
            {
                return "";
            }
            if (m_DrugInstructionResp.resultClass[Idx] == null)
            {
                return "";
            }
            return m_DrugInstructionResp.resultClass[Idx].Desc;
        }

        /// <summary>
        /// Wraps one drug code, count and identifier with a head ID into a CBarcodeTO and posts it
        /// serialized. The response is returned as raw text and not cached.
        /// </summary>
        public string BarcodeInquiry(string sURL, string DrugCode, string Count, string Identifier, string HeadId)
        {
            CBarcodeTO bTO = new CBarcodeTO();
            bTO.Barcode = new CBarcodeRequest();
            bTO.Barcode.DrugCode = DrugCode;
            bTO.Barcode.Count = Count;
            bTO.Barcode.Identifier = Identifier;
            bTO.HeadId = HeadId;
            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/Barcode/Inquiry";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/Barcode/Inquiry";
                }
            }
            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            m_Client.Encoding = Encoding.UTF8;

            string sRet = WebClientUploadString(sURL, JsonConvert.SerializeObject(bTO));
            if (sRet != "ERROR")
            {
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Confirms a submission that came back with warnings, using its temporary code. The number
        /// is written as a JSON string, so 12345 is sent as {"TemporarySubmittingCode":"12345"}.
        /// The response is cached in fields separate from PostEPresc's, so both remain readable
        /// afterwards.
        /// </summary>
        public string PostPrescWithWarnings(string sURL, Int64 TemporarySubmittingCode)
        {
            String sJsonInput = "{\"TemporarySubmittingCode\":\"" + TemporarySubmittingCode.ToString() + "\"}";

            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/DrugStore/PostPrescWithWarnings";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/DrugStore/PostPrescWithWarnings";
                }
            }
            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            m_Client.Encoding = Encoding.UTF8;

            m_CurSendWarningEPressResponseJSON = WebClientUploadString(sURL, sJsonInput);
            // On failure the raw field keeps "ERROR" and the parsed field keeps its previous
            // value, while the caller receives the error body.
            if (m_CurSendWarningEPressResponseJSON != "ERROR")
            {
                m_CurSendWarningEPressResponse = JsonConvert.DeserializeObject<CPostPrescQuery>(m_CurSendWarningEPressResponseJSON);
                return m_CurSendWarningEPressResponseJSON;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Same formatting as GetAllErrorsOfPostEPrescResponse, applied to the cached
        /// PostPrescWithWarnings response.
        /// </summary>
        public string GetAllErrorsOfPostPrescWithWarningsResponse()
        {
            string Err = "";
            if (m_CurSendWarningEPressResponse == null)
            {
                return Err;
            }
            if (m_CurSendWarningEPressResponse.errors != null)
            {
                for (Int32 I = 0; I < m_CurSendWarningEPressResponse.errors.GetLength(0); I++)
                {
                    Err = Err + Environment.NewLine + "خطا (" + m_CurSendWarningEPressResponse.errors[I].ErrorCode.ToString() + "): " + m_CurSendWarningEPressResponse.errors[I].ErrorMessage.ToString();
                }
            }
            if (m_CurSendWarningEPressResponse.warnings != null)
            {
                for (Int32 I = 0; I < m_CurSendWarningEPressResponse.warnings.GetLength(0); I++)
                {
                    Err = Err + Environment.NewLine + "هشدار (" + m_CurSendWarningEPressResponse.warnings[I].WarningCode.ToString() + "): " + m_CurSendWarningEPressResponse.warnings[I].WarningMessage.ToString();
                }
            }
            Err = Err.Trim();
            return Err;
        }

        /// <summary>
        /// Returns null before the first PostPrescWithWarnings call, then the raw text of the last
        /// attempt, which is "ERROR" after a failure.
        /// </summary>
        public string GetPrescWithWarningsResponseJSON()
        {
            return m_CurSendWarningEPressResponseJSON;
        }

        /// <summary>
        /// Sends prescriptionId three times: in the JSON body and as two query parameters. For
        /// example, 77 produces the query ?prescriptionInstance=77&amp;prescriptionId=77 and the
        /// body {"prescriptionId":"77"}. The response is returned as text.
        /// </summary>
        public string Barcode_Reactivation(string sURL, string prescriptionId)
        {
            String sJsonInput = "{\"prescriptionId\":\"" + prescriptionId + "\"}";

            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/Barcode/Reactivation";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/Barcode/Reactivation";
                }
            }
            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            AddWebClientQueryString("prescriptionInstance", prescriptionId);
            AddWebClientQueryString("prescriptionId", prescriptionId);
            m_Client.Encoding = Encoding.UTF8;

            string sRet = WebClientUploadString(sURL, sJsonInput);
            if (sRet != "ERROR")
            {
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Sends RequestId both in the JSON body and as a query parameter. The query parameter is
        /// added after the encoding is set; that order does not matter, because both act on the
        /// client created by PrepareWebClient.
        /// </summary>
        public string RemovePresc(string sURL, string RequestId)
        {
            string sJsonInput = "{\"RequestId\":\"" + RequestId + "\"}";

            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/DrugStore/RemovePresc";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/DrugStore/RemovePresc";
                }
            }
            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            m_Client.Encoding = Encoding.UTF8;
            AddWebClientQueryString("RequestId", RequestId);

            string sRet = WebClientUploadString(sURL, sJsonInput);
            if (sRet != "ERROR")
            {
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Sends the patient mobile number and head ID both in the JSON body and as query
        /// parameters. The values are placed between literal quotes as given, without escaping.
        /// </summary>
        public string PostDrugOtp(string sURL, string PatientMobile, string HeadId)
        {
            string sJsonInput = "{\"PatientMobile\":\"" + PatientMobile + "\",\"HeadId\":\"" + HeadId + "\"}";

            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/DrugStore/PostDrugOtp";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/DrugStore/PostDrugOtp";
                }
            }
            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            m_Client.Encoding = Encoding.UTF8;
            AddWebClientQueryString("PatientMobile", PatientMobile);
            AddWebClientQueryString("HeadId", HeadId);

            string sRet = WebClientUploadString(sURL, sJsonInput);
            if (sRet != "ERROR")
            {
                return sRet;
            }
            else
            {
                return this.WebClientGetLastError();
            }
        }

        /// <summary>
        /// Fetches the full drug list, caches it for GetDrugListCount and GetDrugListItem, and
        /// returns the raw JSON or the error body. A failed fetch leaves the previous cache in
        /// place.
        /// </summary>
        public string GetDrugList(string sURL)
        {
            if ((sURL == "") || (sURL == null))
              {
                  if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                  {
                      sURL = m_sServiceURL + "/api/EPDrug/BaseinfoData/GetDrugList";
                  }
                  else
                  {
                      sURL = m_sServiceURL + "/api/BaseinfoData/GetDrugList";
                  }
              }
              PrepareWebClient("application/json");
              //HEADER SET
              AddWebClientHeader("Authorization", m_sToken);

              string sRet = WebClientDownloadString(sURL);
              if (sRet != "ERROR")
              {
                  m_DrugList = JsonConvert.DeserializeObject<CDrugListQuery>(sRet);
                  return sRet;
              }
              else
              {
                  return this.WebClientGetLastError();
              }
        }

        /// <summary>
        /// Fetches lazily, but always with the default endpoint, since it passes an empty URL; a
        /// custom endpoint needs an explicit GetDrugList call first. It returns 0 when the fetch
        /// fails or resultClass is missing.
        /// </summary>
        public Int32 GetDrugListCount()
        {
              if (m_DrugList == null)
              {
                  this.GetDrugList("");
              }
              if (m_DrugList == null)
              {
                  return 0;
              }
              if (m_DrugList.resultClass == null)
              {
                  return 0;
              }
              return m_DrugList.resultClass.GetLength(0);
        }

        /// <summary>
        /// Returns the entry serialized back to JSON. Missing levels or a null entry give an empty
        /// string, but Idx beyond the array throws.
        /// </summary>
        public string GetDrugListItem(Int32 Idx)
        {
              if (m_DrugList == null)
              {
                  return "";
              }
              if (m_DrugList.resultClass == null)
              {
                  return "";
              }
            if (m_DrugList.resultClass[Idx] == null)
            {
                return "";
            }
            return JsonConvert.SerializeObject(m_DrugList.resultClass[Idx]);
        }

        /// <summary>
        /// Unlike WebClientGetLastError, returns the full exception text (type, message and stack
        /// trace) instead of the server's response body.
        /// </summary>
        public string GetLastError()
        {
            return m_LastError == null ? "" : m_LastError.ToString();
        }

        /// <summary>
        /// Fills slot Idx of the pre-check drug list and returns only that item serialized.
        /// PreCheckElectronicPresc_Prepare must have run first and Idx must be below its drugsList
        /// Count, otherwise this throws, since there is no catch. barcodesList is split on commas
        /// without trimming; when it is empty or null the item's barcodesList keeps its default.
        /// </summary>
        public string PreCheckElectronicPresc_AddToItem(Int32 Idx, string electronicPrescDetail, string drugCode, string phaDrugPrice, string requestedCount, string barcodesList, string drugIrc)
        {
            m_PreparePreCheckElectronicPresc.drugsList[Idx] = new CPreparePreCheck_DrugPresc();
            m_PreparePreCheckElectronicPresc.drugsList[Idx].electronicPrescDetail = electronicPrescDetail;
            m_PreparePreCheckElectronicPresc.drugsList[Idx].drugCode = drugCode;
            m_PreparePreCheckElectronicPresc.drugsList[Idx].phaDrugPrice = phaDrugPrice;
            m_PreparePreCheckElectronicPresc.drugsList[Idx].requestedCount = requestedCount;
            if ((barcodesList != null) && (barcodesList != ""))
            {
                m_PreparePreCheckElectronicPresc.drugsList[Idx].barcodesList = barcodesList.Split(',');
            }
            m_PreparePreCheckElectronicPresc.drugsList[Idx].drugIrc = drugIrc;
            return JsonConvert.SerializeObject(m_PreparePreCheckElectronicPresc.drugsList[Idx]);
        }

        /// <summary>
        /// Creates a fresh pre-check request, replacing any previous one, with drugsListCount empty
        /// drug slots for PreCheckElectronicPresc_AddToItem to fill, and returns it serialized.
        /// </summary>
        public string PreCheckElectronicPresc_Prepare(string phaId, string electronicPrescHead, string patientNatCode, string patientMobileNo, Int32 drugsListCount)
        {
            m_PreparePreCheckElectronicPresc = new CPreparePreCheckElectronicPresc();
            m_PreparePreCheckElectronicPresc.userInformation = new CPreparePreCheckUserInformation();
            m_PreparePreCheckElectronicPresc.userInformation.phaId = phaId;
            m_PreparePreCheckElectronicPresc.electronicPrescHead = electronicPrescHead;
            m_PreparePreCheckElectronicPresc.patientMobileNo = patientMobileNo;
            m_PreparePreCheckElectronicPresc.patientNatCode = patientNatCode;
            m_PreparePreCheckElectronicPresc.drugsList = new CPreparePreCheck_DrugPresc[drugsListCount];
            return JsonConvert.SerializeObject(m_PreparePreCheckElectronicPresc);
        }

        /// <summary>
        /// Returns the message of one warning from the last pre-check result. Missing levels or a
        /// null entry give an empty string, but Idx beyond the array throws.
        /// </summary>
        public string PreCheckElectronicPrescResult_GetWarningItem(Int32 Idx)
        {
            if (m_PreparePreCheckElectronicPrescResult == null)
            {
                return "";
            }
            if (m_PreparePreCheckElectronicPrescResult.warnings == null)
            {
                return "";
            }
            if (m_PreparePreCheckElectronicPrescResult.warnings[Idx] == null)
            {
                return "";
            }
            return m_PreparePreCheckElectronicPrescResult.warnings[Idx].WarningMessage;
        }

        /// <summary>
        /// Joins all non-null problem messages and then all non-null warning messages with
        /// sDeliminator between neighbours. For example, problems [A], warnings [B, C] and the
        /// delimiter | give A|B|C. It returns an empty string when no result is cached.
        /// </summary>
        public string PreCheckElectronicPrescResult_GetAllErrorWarnings(string sDeliminator)
        {
            if (m_PreparePreCheckElectronicPrescResult == null)
            {
                return "";
            }
            string s = "";
            if (m_PreparePreCheckElectronicPrescResult.problems != null)
            {
                for (Int32 i = 0; i < m_PreparePreCheckElectronicPrescResult.problems.Length; i++)
                {
                    if (m_PreparePreCheckElectronicPrescResult.problems[i] != null)
                    {
                        // Joining is decided by whether s is still empty. So if the first message
                        // is itself empty, the next one is appended without a delimiter in front.
                        if (s == "")
                        {
                            s = m_PreparePreCheckElectronicPrescResult.problems[i].ErrorMessage;
                        }
                        else
                        {
                            s = s + sDeliminator + m_PreparePreCheckElectronicPrescResult.problems[i].ErrorMessage;
                        }
                    }
                }
            }
            if (m_PreparePreCheckElectronicPrescResult.warnings != null)
            {
                for (Int32 i = 0; i < m_PreparePreCheckElectronicPrescResult.warnings.Length; i++)
                {
                    if (m_PreparePreCheckElectronicPrescResult.warnings[i] != null)
                    {
                        if (s == "")
                        {
                            s = m_PreparePreCheckElectronicPrescResult.warnings[i].WarningMessage;
                        }
                        else
                        {
                            s = s + sDeliminator + m_PreparePreCheckElectronicPrescResult.warnings[i].WarningMessage;
                        }
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Posts the prepared pre-check request and caches the parsed result for the two result
        /// getters above. When m_sServiceURL is not the one hard-coded host, the default path uses
        /// the BaseinfoData segment; the other host uses DrugStore. Return texts follow the same
        /// formats as PostEPresc.
        /// </summary>
        public string PreCheckElectronicPresc(string sURL)
        {
            if ((sURL == "") || (sURL == null))
            {
                if (m_sServiceURL.ToLower() == "https://darmanapi.tamin.ir")
                {
                    sURL = m_sServiceURL + "/api/EPDrug/DrugStore/PreCheckElectronicPresc";
                }
                else
                {
                    sURL = m_sServiceURL + "/api/BaseinfoData/PreCheckElectronicPresc";
                }
            }
            PrepareWebClient("application/json");
            AddWebClientHeader("Authorization", m_sToken);
            m_Client.Encoding = Encoding.UTF8;
            // Cleared before sending, so the result getters return empty strings after a failed
            // pre-check instead of reporting an earlier result.
            m_PreparePreCheckElectronicPrescResult = null;

            string sRet = "";
            try
            {
                sRet = WebClientUploadString(sURL, JsonConvert.SerializeObject(m_PreparePreCheckElectronicPresc));
                if (sRet != "ERROR")
                {
                    m_PreparePreCheckElectronicPrescResult = JsonConvert.DeserializeObject<CPreparePreCheckElectronicPrescResult>(sRet);
                    return sRet;
                }
            }
            catch (Exception ex)
            {
                string errormessage = ex.Message;
                string errorfull = ex.ToString();

                return "Response:" + sRet + "; errorMessage:" + errormessage + "; fullError:" + errorfull + "; LastError:" + this.WebClientGetLastError();
            }
            return "Response:" + sRet + "; LastError:" + this.WebClientGetLastError();
        }

    }
}
