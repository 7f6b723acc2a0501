/*
 * Wraps a JSON-over-HTTP prescription, eligibility and login service in one class whose methods
 * return plain strings and ints, so an outside caller can drive it one step at a time. Every
 * request goes through one shared WebClient. PrepareWebClient rebuilds that client, and
 * WebClientUploadString or WebClientDownloaString then sends the request, either directly or
 * through a local wrapper service. The last URL, body, result, curl text and error are kept in
 * fields for later inspection. The login calls fill m_TokenResult, and PrepareWebClientWithAut
 * takes the bearer token, session id and request id from its first entry for every business call.
 * Each business call stores its parsed reply, which paired _GetDataCount/_GetDataItem accessors
 * read back as JSON text. Requests with several items must be built in order (a _Prepare call,
 * then _Add2List or _SetItem for each slot, then the send method), and a captcha challenge opens a
 * modal form before the request is retried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Collections.Specialized;


namespace RendaRen
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients get no generated class interface and reach the
    /// members only through IMelbeRioInterface. Deriving from MarshalByRefObject lets callers in
    /// another application domain use the instance by reference rather than as a copy.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class RendaRen : MarshalByRefObject, IMelbeRioInterface
    {

        /// <summary>
        /// The shared client for every request. PrepareWebClient replaces it rather than reusing
        /// it, so headers and query values added for one call never carry over into the next.
        /// </summary>
        public WebClient                                 m_Client;
        /// <summary>
        /// The login values below are stored by SetParameters and copied into the bodies and
        /// headers of the auth calls. m_cid is written into JSON as a bare number, while the others
        /// are written as strings.
        /// </summary>
        public string                                    m_username;
        public string                                    m_password;
        public string                                    m_mobile;
        public int                                       m_cid;
        public string                                    m_clientId;
        public string                                    m_clinetSecret;
        public string                                    m_workstationid;
        
        /// <summary>
        /// The parsed token reply. Only its first data entry is ever read, by GetCurAccessToken,
        /// GetCurTokenSessionId and GetCurTokenRequestId. Each login call sets it to null before
        /// posting, so a failed login leaves no token and later calls send empty credentials.
        /// </summary>
        private CTokenResult                             m_TokenResult;
        /// <summary>
        /// Each result field from here down holds the parsed reply of the last call to the method
        /// of the same name. Each is set to null around that call, so after a failure the accessors
        /// report zero items rather than stale data.
        /// </summary>
        private CtechnicalManagerList                    m_technicalManagerList;
        private CgetSpecialityListByName                 m_getSpecialityListByName;
        private CgetHistoryPresentation                  m_getHistoryPresentation;
        private CgetSubHistoryPresentation               m_getSubHistoryPresentation;
        private CcenterDoctorListResult                  m_centerDoctorListResult;
        private CPrescribeItemsList                      m_PrescribeItemsList;
        /// <summary>
        /// The Param fields are request objects, not replies. A _Prepare method creates each one,
        /// the _Add2List or _SetItem calls fill it slot by slot, and the send method posts the
        /// whole object.
        /// </summary>
        private CRegisterInitialPrescriptionParam        m_RegisterInitialPrescriptionParam;
        private CRegisterInitialPrescriptionResult       m_RegisterInitialPrescriptionResult;
        private CRegisterInitialPaperPrescriptionParam   m_RegisterInitialPaperPrescriptionParam;
        private CRegisterInitialPaperPrescriptionResult  m_RegisterInitialPaperPrescriptionResult;
        private CconfirmPrescriptionPresentationResult   m_confirmPrescriptionPresentationResult;
        private CprintPresentationResult                 m_printPresentationResult;
        private CconvertByTerminologyResult              m_convertByTerminologyResult;
        private CeditPrescriptionParam                   m_editPrescriptionParam;
        private CeditPrescriptionResult                  m_editPrescriptionResult;
        private CgetAllServiceListByTypeResult           m_getAllServiceListByTypeResult;
        private CgetServiceByTypeAndCodeResult           m_getServiceByTypeAndCodeResult;
        private CgetAllConsumptionListByShapeResult      m_getAllConsumptionListByShapeResult;
        /// <summary>
        /// Uses the same result type as the consumption list, but the reply has a field of its own.
        /// That way the consumption list and the instruction list can be held at the same time
        /// without overwriting each other.
        /// </summary>
        private CgetAllConsumptionListByShapeResult      m_getAllConsumptionInstructionListByShapeResult;
        private CgetAllUnPrescribedServiceListByTypeResult m_getAllUnPrescribedServiceListByTypeResult;
        private CgetPrescriptionHaveDocumentFileResult   m_getPrescriptionHaveDocumentFileResult;
        private CEligibleResult                          m_EligibleResult;
        /// <summary>
        /// The last captcha challenge. IsCapchaResult and GetCapchaResultImage read the base64
        /// image from its first data entry.
        /// </summary>
        private CCapchaReqResult                         m_CapchaReqResult;

        /// <summary>
        /// The default prefix that GetFullURL joins with each endpoint path, which SetParameters
        /// can replace. The endpoint paths have no leading slash, so this value must end with one.
        /// </summary>
        public string m_BaseURL = "https://esakhad.esata.ir:9081/";

        /// <summary>
        /// A snapshot of the most recent request: its URL, its body and the raw reply. The upload
        /// and download helpers set these, and the reply is "ERROR" after a failure.
        /// </summary>
        public string m_LastWebURL = "";
        public string m_LastWebJSON = "";
        public string m_LastWebResult = "";

        /// <summary>
        /// m_LastError holds the exception of the last failed request. m_LastErrorStr caches the
        /// error body the first time it is read, and later reads return the cached text instead of
        /// touching the response stream again.
        /// </summary>
        public WebException m_LastError;
        private string      m_LastErrorStr;
        /// <summary>
        /// The curl-style text of the last request. It is built just before sending, so it exists
        /// even when the send throws.
        /// </summary>
        public  string      m_LastCurl = "";

        public string m_LastestCheckDeliverReq;
        public string m_LastestCheckDeliverRep;

        /// <summary>
        /// Builds a curl-style command from m_LastWebURL and m_LastWebJSON plus every header now on
        /// m_Client. The send helpers store the URL and body first, so the text matches the request
        /// about to go out. Example: with one Content-Type header the result has three lines: the
        /// curl line with the URL, one -H line with "Content-Type: application/json", and one -d
        /// line with the body.
        /// </summary>
        public string GetCurWebClientCurl()
        {
            string sJSON = m_LastWebJSON;
            string sCurl = string.Format("curl -X POST \"{0}\"", m_LastWebURL);
            // Header values are read from the live client, so this must run after all
            // WebClientAddHeader calls for the request.
            foreach (String sKey in m_Client.Headers.AllKeys)
                sCurl += Environment.NewLine + String.Format(" -H \"{0}: {1}\"", sKey, m_Client.Headers[sKey]);
            sCurl += Environment.NewLine + String.Format(" -d \"{0}\"", sJSON);
            return sCurl;
        }

        /// <summary>
        /// Returns the body the server sent with the last failed request. It returns "" when no
        /// failure is recorded, and the cached text when called again. It returns "UnknownError"
        /// when the body cannot be read, and "" when the exception has no response object, as with
        /// a failure to connect.
        /// </summary>
        public string WebClientGetLastError()
        {
            string sResult = "";

            if (m_LastError == null) 
                return "";

            // Serves the cached body, because the first successful read below consumes the
            // response stream.
            if(m_LastErrorStr != "")
                return m_LastErrorStr;

            if (m_LastError.Response!=null)
            {
                try
                {
                    StreamReader stream1 = new StreamReader(m_LastError.Response.GetResponseStream());
                    sResult = stream1.ReadToEnd();
                    stream1.Dispose();
                    // Caching the text lets both the captcha check in PrepareWithAutAndPost and
                    // the outside caller get the same body.
                    m_LastErrorStr = sResult;
                }
                catch
                {
                    sResult = "UnknownError";
                }
            }
            return sResult;
        }

        /// <summary>
        /// Drops the shared client and creates a fresh one with UTF-8 encoding and the given
        /// Content-Type. It also clears the recorded error, so each request starts with no leftover
        /// headers, query values or failure. Every request method calls this, directly or through
        /// PrepareWebClientWithAut, before adding its own headers. The "1" it returns never
        /// changes.
        /// </summary>
        public string PrepareWebClient(string Content_Type)
        {
            m_Client = null;
            GC.Collect();
            m_Client = new WebClient();
            m_Client.Encoding = Encoding.UTF8;
            m_Client.Headers[HttpRequestHeader.ContentType] = Content_Type;
            m_LastErrorStr = "";
            m_LastError = null;
            return "1";
        }

        /// <summary>
        /// Adds the bearer token, session id and request id from the first token entry to a fresh
        /// client. If no login has succeeded these are empty strings, and the request is still sent
        /// with "bearer " and empty id headers.
        /// </summary>
        public string PrepareWebClientWithAut(string Content_Type)
        {
            PrepareWebClient(Content_Type);
            WebClientAddHeader("Authorization", "bearer " + GetCurAccessToken());
            WebClientAddHeader("sessionId", GetCurTokenSessionId());
            WebClientAddHeader("requestId", GetCurTokenRequestId());
            return "1";
        }

        /// <summary>
        /// The common path for every business endpoint. It rebuilds the authorized client and posts
        /// the body. When the call fails and the error body holds a captcha challenge, it shows the
        /// captcha form until the user answers, asks for a new image or closes the form. After a
        /// verified answer, a recursive call sends the same request again, and that call can open
        /// the form again if the server challenges once more. It returns the reply body, "ERROR",
        /// or the result of the last captcha step.
        /// </summary>
        public string PrepareWithAutAndPost(string Content_Type, string sURL, string json)
        {
            GC.Collect();
            string sResult = "";

            PrepareWebClientWithAut(Content_Type);

            m_LastWebJSON = json;

            try
            {
                sResult = WebClientUploadString(sURL, json);
                if (sResult == "ERROR")
                {
                    // The error body is checked only after a failure. A success body is returned
                    // as it stands, even if it mentions a captcha; Auth_login handles that case
                    // instead.
                    string sTmp = WebClientGetLastError();
                    // The marker must be found at an index above zero. The error body is then
                    // parsed as a challenge, and its first data entry must carry the captcha image
                    // for the form to open.
                    if(sTmp.IndexOf("[{\"captcha\":") > 0)
                    {
                        m_CapchaReqResult = JsonConvert.DeserializeObject<CCapchaReqResult>(sTmp);
                        if(IsCapchaResult() == 1)
                        {
                            NirooCaptchaFrm oCaptchaFrm = new NirooCaptchaFrm();
                            // OK sends the typed answer to VerifyCaptcha and, if that is accepted,
                            // repeats the original request. Retry fetches a new challenge and
                            // shows it. Any other dialog result ends the loop, and sResult keeps
                            // its last value: "ERROR" from the first post, or the challenge reply
                            // if Retry ran before.
                            while(true)
                            {
                                // Get Captcha from Result
                                oCaptchaFrm.pictureBox1.Image = GetCapchaResultImage();
                                DialogResult oCaptchaDialog = oCaptchaFrm.ShowDialog();
                                if (oCaptchaDialog == DialogResult.OK)
                                {
                                    // VerifyCaptcha replaces m_Client with a client carrying only
                                    // the bearer header. This is why the retry goes through
                                    // PrepareWithAutAndPost again, which rebuilds the full
                                    // authorized client.
                                    sResult = VerifyCaptcha("", oCaptchaFrm.VerifyCaptchaTx.Text);
                                    if (sResult != "ERROR")
                                        sResult = PrepareWithAutAndPost(Content_Type, sURL, json);
                                    break;
                                }
                                if(oCaptchaDialog == DialogResult.Retry)
                                {
                                    // Auth_GetCaptcha takes the session id and request id from the
                                    // current token, so the new challenge belongs to the same
                                    // session.
                                    sResult         = Auth_GetCaptcha("");
                                    if (sResult == "ERROR")
                                        break;
                                    // Replaces the stored challenge, so the next pass of the loop
                                    // shows the new image.
                                    m_CapchaReqResult = JsonConvert.DeserializeObject<CCapchaReqResult>(sResult);
                                    continue;
                                }
                                break;
                            }
                            // The form is created once per challenge sequence and disposed here on
                            // every exit from the loop.
                            oCaptchaFrm.Dispose();
                            oCaptchaFrm = null;
                            GC.Collect();
                        }
                    }
                }

                return sResult;
            }
            catch (WebException webExcp)
            {
                // Reached only if a WebException escapes the helpers above, which catch their own.
                // It is recorded like any other failed request.
                m_LastError = webExcp;
                return "ERROR";
            }

        }


        /// <summary>
        /// Adds to the headers of the current client only. Because PrepareWebClient replaces the
        /// client, a header lasts for one request and must be added after the Prepare step.
        /// </summary>
        public void WebClientAddHeader(string sHeader,string sValue)
        {
            m_Client.Headers.Add(sHeader, sValue);
        }

        public void WebClientAddQueryString(string sName, string sValue)
        {
            // WebClient appends query values to the request URL. Like headers, they disappear when
            // PrepareWebClient replaces the client.
            m_Client.QueryString.Add(sName, sValue);
        }

        public string GetLastWebURL()
        {
            return m_LastWebURL;
        }

        public string GetLastWebJSON()
        {
            return m_LastWebJSON;
        }

        public string GetLastWebResult()
        {
            return m_LastWebResult;
        }

        public string GetLastCurl()
        {
            // Holds the curl text built just before the last send, even when that send failed.
            return m_LastCurl;
        }
        
        // Wraper tuning
        public bool   m_UseWraper = false;
        /// <summary>
        /// The endpoint of the local wrapper service. When m_UseWraper is true, every request is
        /// sent there as a JSON envelope instead of going to the service directly.
        /// </summary>
        public string m_WraperURL = "http://localhost:40288/api/WraperAPIUploadString";
        /// <summary>
        /// The flag is read on every send, so the change applies from the next request. The method
        /// always returns 0.
        /// </summary>
        public int SetWraperConfig(bool UseWraper,string sWraperURL)
        {
            m_UseWraper = UseWraper;
            m_WraperURL = sWraperURL;
            return 0;
        }

        /// <summary>
        /// Stores the login settings used by the auth calls. A base URL passed here changes every
        /// endpoint that GetFullURL builds afterwards.
        /// </summary>
        public void SetParameters(string BaseURL, string username,string password,string mobile,int cid,string clientId,string clinetSecret,string workstationid)
        {
            m_BaseURL        = BaseURL;
            m_username       = username;
            m_password       = password;
            m_mobile         = mobile;
            m_cid            = cid;
            m_clientId       = clientId;
            m_clinetSecret   = clinetSecret;
            m_workstationid  = workstationid;

            // ServicePointManager is process-wide, so this forces TLS 1.2 for every
            // HttpWebRequest-based connection in the process, not only for this instance.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;            
        }

        // On OFF branch wraper code
        public string WebClientWraperUploadString(WebHeaderCollection hdr, NameValueCollection qry, string sURL, string ContentType, string json, string sAction)
        {
            // Packs the pending request into a CWraperParam envelope and posts it as JSON to
            // m_WraperURL with a fresh client. The envelope holds the header and query pairs, the
            // body, the target URL, the content type and the action name ("UploadString" or
            // "DownloadString"). The envelope's sResult becomes the return value, and its sError
            // becomes the last error text.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            GC.Collect();
            WebClient oWebClient = new WebClient();
            oWebClient.Encoding = Encoding.UTF8;
            oWebClient.Headers["Content-type"] = "application/json";
            CWraperParam oWraperParam =new CWraperParam();
            // Each key and its value go into two parallel arrays at the same index. Example: two
            // headers give HederKey and HederVal arrays of length 2, with HederVal[1] belonging to
            // HederKey[1]. A null collection leaves both arrays unset.
            if (hdr != null)
            {
                oWraperParam.HederKey = new string[hdr.Count];
                oWraperParam.HederVal = new string[hdr.Count];
                for (int iHdrCnt = 0; iHdrCnt < hdr.Count; iHdrCnt++)
                {
                    String key   = hdr.GetKey(iHdrCnt);
                    String value = hdr[key];
                    oWraperParam.HederKey[iHdrCnt] = key;
                    oWraperParam.HederVal[iHdrCnt] = value;
                }
            }
            if (qry != null)
            { 
                oWraperParam.QueryKey = new string[qry.Count];
                oWraperParam.QueryVal = new string[qry.Count];
                for (int iQryCnt = 0; iQryCnt < qry.Count; iQryCnt++)
                {
                    // Reads the keys by position through AllKeys, so key i and value i line up in
                    // the arrays.
                    String key = qry.AllKeys[iQryCnt];
                    String value = qry[key];
                    oWraperParam.QueryKey[iQryCnt] = key;
                    oWraperParam.QueryVal[iQryCnt] = value;
                }
            }
            oWraperParam.sJson = json;
            oWraperParam.sURL = sURL;
            oWraperParam.ContentType = ContentType;
            oWraperParam.sAction = sAction;

            string actionContent = JsonConvert.SerializeObject(oWraperParam);
            // This call is not wrapped in a try. A WebException from the wrapper itself goes up to
            // the calling send helper, which records it as the last error and returns "ERROR".
            string sResult = oWebClient.UploadString(m_WraperURL, actionContent);
            if (sResult != "ERROR")
            {
                // A reply that is not the literal "ERROR" is parsed as a CWraperResult. If the
                // result is null, the return value becomes "ERROR".
                CWraperResult oWraperResult = JsonConvert.DeserializeObject<CWraperResult>(sResult);
                if (oWraperResult != null)
                {
                    sResult = oWraperResult.sResult;
                    m_LastErrorStr = oWraperResult.sError;
                    // This runs for every parsed reply, including successful ones.
                    // WebClientGetLastError then returns sError from m_LastErrorStr without
                    // reading any response stream.
                    m_LastError = new WebException(m_LastErrorStr);
                }
                else
                    sResult = "ERROR";
            }
            return sResult;
        }

        /// <summary>
        /// The GET counterpart of WebClientUploadString. It stores the URL, clears the stored body
        /// and builds the curl text. It then downloads directly, or through the wrapper with action
        /// "DownloadString" and an empty body. A WebException is stored in m_LastError and the
        /// method returns "ERROR".
        /// </summary>
        public string WebClientDownloaString(string sURL)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string sResult = "ERROR";
            m_LastWebURL = sURL;
            m_LastWebJSON = "";


            try
            {
                // The curl text is captured before sending, so it exists even when the send
                // throws.
                m_LastCurl = GetCurWebClientCurl();
                if (m_UseWraper == true)
                    sResult = WebClientWraperUploadString(m_Client.Headers, m_Client.QueryString, sURL, m_Client.Headers["Content-type"], "", "DownloadString");
                else
                    sResult = m_Client.DownloadString(sURL);
            }
            catch (WebException webExcp)
            {
                m_LastError = webExcp;
                sResult = "ERROR";
            }
            m_LastWebURL = sURL;
            m_LastWebResult = sResult;
            return sResult;
        }


        /// <summary>
        /// Sends json to sURL with the prepared client (WebClient.UploadString uses POST by
        /// default), or through the wrapper with action "UploadString". It returns the reply body,
        /// or "ERROR" after a WebException, which is kept in m_LastError for WebClientGetLastError.
        /// </summary>
        public string WebClientUploadString(string sURL, string json)
        {
            string sResult = "ERROR";

            m_LastWebURL  = sURL;
            m_LastWebJSON = json;

            try
            {
                
                // Built after all headers are added and before the send, so it reflects exactly
                // what is being sent.
                m_LastCurl  = GetCurWebClientCurl();
                if (m_UseWraper == true)
                    sResult = WebClientWraperUploadString(m_Client.Headers, m_Client.QueryString, sURL, m_Client.Headers["Content-type"], json, "UploadString");
                else
                    sResult = m_Client.UploadString(sURL, json);
            }
            catch( WebException webExcp)
            {
                m_LastError = webExcp;
                sResult     = "ERROR";
            }
            m_LastWebResult = sResult;
            return sResult;
        }

        /// <summary>
        /// A non-empty sSuggested replaces the endpoint completely; otherwise the path is appended
        /// to m_BaseURL. Example: ("", "v1/eligible") gives m_BaseURL followed by "v1/eligible".
        /// This is why every public method accepts "" to use its default endpoint.
        /// </summary>
        private string GetFullURL(string sSuggested,string sAdditional)
        {
            if ((sSuggested != null) && (sSuggested != ""))
                return sSuggested;
            return m_BaseURL + sAdditional;
        }

        // auth/send-otp
        public string Auth_SendOtp(string sURL)
        {
            // First step of the OTP login. It posts the username, mobile number and cid along with
            // the CLIENTID, clientSecret and workstationid headers.
            string sJSON = "{\"username\":\"" + m_username + "\",\"mobile\":\"" + m_mobile + "\",\"cid\":" + m_cid + "}";
            sURL         = GetFullURL(sURL, "auth/send-otp");
            PrepareWebClient("application/json");
            WebClientAddHeader("CLIENTID", m_clientId);
            WebClientAddHeader("clientSecret", m_clinetSecret);
            WebClientAddHeader("workstationid", m_workstationid);
            try
            {
                string sResult = WebClientUploadString(sURL, sJSON);
                if (sResult != "ERROR")
                {
                    // If the reply's first data entry has a requestId, the OTP form opens. On OK,
                    // the result of Auth_VerifyOtp with the typed code is returned. In every other
                    // case the raw send-otp reply (or "ERROR") is returned.
                    COTPResult oOTPResult = JsonConvert.DeserializeObject<COTPResult>(sResult);
                    // Each level is tested so that a reply without data or without a requestId
                    // skips the form and is simply returned.
                    if((oOTPResult != null) && (oOTPResult.data!=null)&&(oOTPResult.data[0]!=null)&&(oOTPResult.data[0].requestId!=null))
                    {
                        // The using statement disposes the form whether or not the user confirms.
                        // A cancelled dialog falls through and returns the send-otp reply.
                        using (NirooOTPForm oOTPForm = new NirooOTPForm())
                            if(oOTPForm.ShowDialog() == DialogResult.OK)
                                return Auth_VerifyOtp("", oOTPForm.OtpCodeTx.Text, oOTPResult.data[0].requestId);
                    }
                }
                return sResult;
            }
            catch (WebException webExcp)
            {
                m_LastError = webExcp;
                return "ERROR";
            }
        }

        // auth/verify-otp 
        public string Auth_VerifyOtp(string sURL,string answer,string requestId)
        {
            // Second OTP step. It sends the answer, with the requestId from send-otp as a header.
            // No client id headers are added here.
            string sJSON       = "{\"answer\":\""+answer+"\"}";
            sURL               = GetFullURL(sURL, "auth/verify-otp");
            PrepareWebClient("application/json");
            WebClientAddHeader("requestId", requestId);
            // Cleared before the post, so a failed verification leaves no token. A successful
            // reply is parsed as the new token.
            m_TokenResult = null;
            try
            {
                string sResult = WebClientUploadString(sURL, sJSON);
                if (sResult != "ERROR")
                    m_TokenResult = JsonConvert.DeserializeObject<CTokenResult>(sResult);
                return sResult;
            }
            catch (WebException webExcp)
            {
                m_LastError = webExcp;
                return "ERROR";
            }
        }

        // if there is token information saved with 2 factor auth this function is usefull for using the same information
        public int SetTokenInfo(string sTokenJSON)
        {
            // Restores a token saved earlier, for example the text returned by a login call,
            // without contacting the server. It returns 1 when Json.NET parses the text and 0 when
            // it throws. Json.NET ignores unknown members by default, so a JSON object of another
            // shape still returns 1 even though it yields no usable ids.
            try
            {
                // try to deserialize to see if this is good token structure
                m_TokenResult = JsonConvert.DeserializeObject<CTokenResult>(sTokenJSON);
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        // auth/login      
        public string Auth_login(string sURL)
        {
            // Password login. The username and password are quoted by JsonConvert.ToString, which
            // escapes quotes and backslashes inside them, while cid goes in as a bare number.
            string sJSON = "{\"username\":" + JsonConvert.ToString(m_username) + ",\"password\":" + JsonConvert.ToString(m_password) + ",\"cid\":" + m_cid + "}";
            sURL = GetFullURL(sURL, "auth/login");
            PrepareWebClient("application/json");
            WebClientAddHeader("CLIENTID", m_clientId);
            WebClientAddHeader("clientSecret", m_clinetSecret);
            WebClientAddHeader("workstationid", m_workstationid);
            m_TokenResult = null;
            try
            {
                string sResult = WebClientUploadString(sURL, sJSON);
                // A success body may itself contain a captcha challenge. In that case the captcha
                // loop runs and its replies replace sResult, and whatever text other than "ERROR"
                // remains at the end is parsed as the token.
                if (sResult != "ERROR")
                {
                    // Capcha issue exists !!! : [{"captcha":"size=40,45"}]
                    // we have to do capcha
                    if (sResult.IndexOf("[{\"captcha\":") > 0)
                    {
                        NirooCaptchaFrm oCaptchaFrm = new NirooCaptchaFrm();
                        // capcha problem !
                        // get token from deserialize ...
                        m_TokenResult = JsonConvert.DeserializeObject<CTokenResult>(sResult);
                        while (true)
                        {
                            // Get Captcha from Result
                            m_CapchaReqResult = JsonConvert.DeserializeObject<CCapchaReqResult>(sResult);
                            // A reply without a captcha image ends the loop and goes on to the
                            // token parse below.
                            if (IsCapchaResult() != 1)
                                break;

                            oCaptchaFrm.pictureBox1.Image = GetCapchaResultImage();
                            // shpwdialog
                            DialogResult oCaptchaDialog = oCaptchaFrm.ShowDialog();
                            if (oCaptchaDialog == DialogResult.OK)
                            {
                                // Auth_Confirm clears m_TokenResult before posting, so the token
                                // is rebuilt from its reply below. If the confirm fails, sResult
                                // is "ERROR" and the token stays null.
                                sResult = Auth_Confirm("", oCaptchaFrm.VerifyCaptchaTx.Text);
                                break;
                            }
                            if (oCaptchaDialog == DialogResult.Retry)
                            {
                                // Auth_GetCaptcha leaves m_TokenResult as it is, so the new
                                // challenge keeps the same session and request ids.
                                sResult = Auth_GetCaptcha("");
                                if (sResult == "ERROR")
                                    break;
                                continue;
                            }
                            // Any other dialog result leaves sResult as the last challenge reply,
                            // which is then parsed as the token below.
                            break;
                        }
                        oCaptchaFrm.Dispose();
                        oCaptchaFrm = null;
                        GC.Collect();
                    }

                    // Parses whatever reply the steps above ended with. On the path without a
                    // captcha, this is the plain login reply.
                    if (sResult != "ERROR")
                        m_TokenResult = JsonConvert.DeserializeObject<CTokenResult>(sResult);
                }

                return sResult;
            }
            catch (WebException webExcp)
            {
                m_LastError = webExcp;
                return "ERROR";
            }
        }

        // auth/confirm
        public string Auth_Confirm(string sURL,string answer)
        {
            // Sends the captcha answer, with the session id in the body and the request id as a
            // header. Both come from the token parsed out of the login challenge.
            string sJSON = "{\"sessionId\":\"" + GetCurTokenSessionId() + "\",\"answer\":\"" + answer + "\"}";
            sURL = GetFullURL(sURL, "auth/confirm");
            PrepareWebClient("application/json");
            WebClientAddHeader("CLIENTID", m_clientId);
            WebClientAddHeader("clientSecret", m_clinetSecret);
            WebClientAddHeader("workstationid", m_workstationid);
            WebClientAddHeader("requestId", GetCurTokenRequestId());
            // Cleared only after the session id and request id have been read above. Moving this
            // line earlier would send empty ids. The raw reply is returned, and Auth_login parses
            // it.
            m_TokenResult = null;
            try
            {
                string sResult = WebClientUploadString(sURL, sJSON);
                return sResult;
            }
            catch (WebException webExcp)
            {
                m_LastError = webExcp;
                return "ERROR";
            }
        }

        // auth/getCaptcha
        public string Auth_GetCaptcha(string sURL)
        {
            // Asks for a new captcha for the current session and returns the raw reply, which both
            // captcha loops parse as the next challenge. It sends the client headers and reuses
            // the session id and request id of the current token, which it does not change.
            string sJSON = "{\"sessionId\":\"" + GetCurTokenSessionId() + "\"}";
            sURL = GetFullURL(sURL, "auth/getCaptcha");
            PrepareWebClient("application/json");
            WebClientAddHeader("CLIENTID", m_clientId);
            WebClientAddHeader("clientSecret", m_clinetSecret);
            WebClientAddHeader("workstationid", m_workstationid);
            WebClientAddHeader("requestId", GetCurTokenRequestId());
            try
            {
                string sResult = WebClientUploadString(sURL, sJSON);
                return sResult;
            }
            catch (WebException webExcp)
            {
                m_LastError = webExcp;
                return "ERROR";
            }
        }


        // api/gateway/verifyCaptcha
        public string VerifyCaptcha(string sURL,string answer)
        {
            // Verifies a captcha raised during a business call. Only the bearer token is sent,
            // with no session id or request id. PrepareWithAutAndPost treats any reply other than
            // "ERROR" as accepted.
            string sJSON = "{\"answer\":\"" + answer + "\"}";
            sURL = GetFullURL(sURL, "gateway/verifyCaptcha");
            PrepareWebClient("application/json");
            WebClientAddHeader("Authorization", "bearer " + GetCurAccessToken());
            try
            {
                string sResult = WebClientUploadString(sURL, sJSON);
                return sResult;
            }
            catch (WebException webExcp)
            {
                m_LastError = webExcp;
                return "ERROR";
            }
        }



        /// <summary>
        /// The three token getters read only the first data entry and return "" when no token is
        /// loaded. PrepareWebClientWithAut, Auth_Confirm and Auth_GetCaptcha depend on them.
        /// </summary>
        public string GetCurAccessToken()
        {
            if ((m_TokenResult != null) && (m_TokenResult.data != null) && (m_TokenResult.data[0] != null))
                return m_TokenResult.data[0].accessToken;
            return "";
        }

        public string GetCurTokenSessionId()
        {
            if ((m_TokenResult != null) && (m_TokenResult.data != null) && (m_TokenResult.data[0] != null))
                return m_TokenResult.data[0].sessionId;
            return "";
        }

        public string GetCurTokenRequestId()
        {
            if ((m_TokenResult != null) && (m_TokenResult.data != null) && (m_TokenResult.data[0] != null))
                return m_TokenResult.data[0].requestId;
            return "";
        }

        // auth/getToken
        public string Auth_GetToken(string sURL)
        {
            // Asks for a token with only the username and cid, with no password, plus the client
            // headers. A successful reply replaces m_TokenResult, and a failure leaves it null.
            string sJSON = "{\"username\":\"" + m_username + "\",\"cid\":" + m_cid + "}";
            sURL         = GetFullURL(sURL, "auth/getToken");
            PrepareWebClient("application/json");
            WebClientAddHeader("CLIENTID", m_clientId);
            WebClientAddHeader("clientSecret", m_clinetSecret);
            WebClientAddHeader("workstationid", m_workstationid);
            m_TokenResult = null;
            try
            {
                string sResult = WebClientUploadString(sURL,  sJSON);
                if (sResult != "ERROR")
                    m_TokenResult = JsonConvert.DeserializeObject<CTokenResult>(sResult);
                return sResult;
            }
            catch (WebException webExcp)
            {
                m_LastError = webExcp;
                return "ERROR";
            }
        }

        // api/v1/eligible
        public string Eligible(string sURL,string nationalNumber)
        {
            // Looks up a person by national number. The parsed reply feeds the Eligible_ disease
            // accessors and the member-image helpers.
            string sJSON = "{\"nationalNumber\":\""+ nationalNumber+ "\"}";
            sURL = GetFullURL(sURL, "v1/eligible");
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            // Cleared after the post and before parsing, so any failure, including one after a
            // captcha loop, removes the previous person's data.
            m_EligibleResult = null;
            if (sResult != "ERROR")
            {
                try
                {
                    // A parse exception is swallowed here. The raw reply is still returned, with
                    // m_EligibleResult left null.
                    m_EligibleResult = JsonConvert.DeserializeObject<CEligibleResult>(sResult);
                }
                catch
                {
                }
            }
            return sResult;
        }

        /// <summary>
        /// Counts the diseases in the first data entry and returns 0 at the first missing level.
        /// The item accessors use this count as their upper bound.
        /// </summary>
        public int Eligible_GetDiseasesCount()
        {
            if (m_EligibleResult == null) return 0;
            if (m_EligibleResult.data == null) return 0;
            if (m_EligibleResult.data[0] == null) return 0;
            if (m_EligibleResult.data[0].diseases == null) return 0;
            return m_EligibleResult.data[0].diseases.Length;
        }
        
        public string Eligible_GetDiseasesItem(int Idx)
        {
            // An index at or above the count returns "". Valid indices run from 0 to count-1.
            if (Eligible_GetDiseasesCount() <= Idx) return "";
            return JsonConvert.SerializeObject(m_EligibleResult.data[0].diseases[Idx]);
        }        

        public string Eligible_GetDiseasesItemDes(int Idx)
        {
            if (Eligible_GetDiseasesCount() <= Idx) return "";
            CEligibleResultDiseases oEligibleResultDiseases = m_EligibleResult.data[0].diseases[Idx];
            // Formats one disease as its description, its code in parentheses, then " -" and the
            // valid date. Example: description A, code B and date C give "A (B) -C".
            return oEligibleResultDiseases.diseasesDesc + " (" + oEligibleResultDiseases.diseasesCode + ") -" + oEligibleResultDiseases.diseasesValidDate;
        }

        /// <summary>
        /// Joins all disease descriptions with the separator, with none before the first. Example:
        /// three diseases and ", " give "d0, d1, d2"; no data gives "".
        /// </summary>
        public string Eligible_GetDiseasesAllDes(string seperator)
        {
            int Idx;
            string sAllItemDes = "";
            for (Idx = 0; Idx < Eligible_GetDiseasesCount(); Idx++)
            {
                if (Idx == 0)
                    sAllItemDes = Eligible_GetDiseasesItemDes(Idx);
                else
                    sAllItemDes = sAllItemDes + seperator + Eligible_GetDiseasesItemDes(Idx);
            }
            return sAllItemDes;
        }

        /// <summary>
        /// Decodes base64 image text into a Bitmap that owns its pixels. GDI+ needs the source
        /// stream of a stream-created bitmap to stay open, so the copy made by new Bitmap(bm) is
        /// returned before the stream and the source are disposed. Bad base64 or bad image data
        /// returns null.
        /// </summary>
        private Bitmap Str2Bitmap(string img64)
        {
            try
            {
                byte[] imgBuffer = Convert.FromBase64String(img64);
                using (var ms = new MemoryStream(imgBuffer, 0, imgBuffer.Length))
                using (var bm = new Bitmap(ms, true))
                {
                    return new Bitmap(bm);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Writes the member image to sFileName and returns 1 on success. It returns 0 when any
        /// level of the reply is missing, or when decoding or saving throws.
        /// </summary>
        public int SaveEligibleResultImage(string sFileName)
        {
            if (m_EligibleResult == null) return 0;
            if (m_EligibleResult.data == null) return 0;
            if (m_EligibleResult.data[0] == null) return 0;
            if (m_EligibleResult.data[0].memberImage == null) return 0;
            try
            {
                byte[] imgBuffer = Convert.FromBase64String(m_EligibleResult.data[0].memberImage);
                using (var ms = new MemoryStream(imgBuffer, 0, imgBuffer.Length))
                {
                    // The bitmap is saved while its stream is still open, which GDI+ requires for
                    // a bitmap created from a stream.
                    Bitmap bm = new Bitmap(ms, true);
                    bm.Save(sFileName);
                    bm.Dispose();
                    return 1;
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Returns an independent copy made by Str2Bitmap, or null, and the caller owns it.
        /// </summary>
        public System.Drawing.Bitmap GetEligibleResultImage()
        {
            if (m_EligibleResult == null) return null;
            if (m_EligibleResult.data == null) return null;
            if (m_EligibleResult.data[0] == null) return null;
            if (m_EligibleResult.data[0].memberImage == null) return null;
            return Str2Bitmap(m_EligibleResult.data[0].memberImage);
        }

        /// <summary>
        /// Returns 1 only when the stored challenge has a captcha field in its first data entry.
        /// Both captcha loops use it to decide whether to show the form.
        /// </summary>
        public int IsCapchaResult()
        {
            if (m_CapchaReqResult == null) return 0;
            if (m_CapchaReqResult.data == null) return 0;
            if (m_CapchaReqResult.data[0] == null) return 0;
            if (m_CapchaReqResult.data[0].captcha == null) return 0;
            return 1;
        }

        /// <summary>
        /// Decodes the current challenge image and saves it. It returns 0 when there is no image,
        /// when the file name is null or empty, or when the save throws.
        /// </summary>
        public int SaveCapchaResultImage(string sFileName)
        {
            System.Drawing.Image image = GetCapchaResultImage();
            if (image == null) return 0;
            if (sFileName == null) return 0;
            if (sFileName == "") return 0;

            try
            {
                image.Save(sFileName);
                return 1;
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Returns an independent copy of the challenge image, or null at the first missing level.
        /// The captcha forms display this image.
        /// </summary>
        public System.Drawing.Bitmap GetCapchaResultImage()
        {
            if (m_CapchaReqResult == null) return null;
            if (m_CapchaReqResult.data == null) return null;
            if (m_CapchaReqResult.data[0] == null) return null;
            if (m_CapchaReqResult.data[0].captcha == null) return null;
            return Str2Bitmap(m_CapchaReqResult.data[0].captcha);
        }


        // api/v1/technicalManagerList
        public string technicalManagerList(string sURL)
        {
            // Posts an empty body to list the technical managers. The reply feeds the two
            // accessors below.
            string sJSON = "";
            sURL = GetFullURL(sURL, "v1/technicalManagerList");
            m_technicalManagerList = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                // Unlike in Eligible, a parse exception here is not caught and reaches the caller.
                m_technicalManagerList = JsonConvert.DeserializeObject<CtechnicalManagerList>(sResult);
            }
            return sResult;
        }

        public int technicalManagerListRes_GetDataCount()
        {
            if (m_technicalManagerList == null) return 0;
            if (m_technicalManagerList.data == null) return 0;
            return m_technicalManagerList.data.Length;
        }

        /// <summary>
        /// Checks both bounds and returns "" for any index outside 0 to Length-1.
        /// </summary>
        public string technicalManagerListRes_GetDataItem(int Idx)
        {
            if (m_technicalManagerList == null) return "";
            if (m_technicalManagerList.data == null) return "";
            if (Idx < 0) return "";
            if (Idx >= m_technicalManagerList.data.Length) return "";
            return JsonConvert.SerializeObject(m_technicalManagerList.data[Idx]);
        }

        // api/v1/getPrescribeItemsList
        public string getPrescribeItemsList(string sURL,string nationalNumber,string trackingCode, string type, string orderType)
        {
            string sJSON = "";
            // All four values are sent as JSON strings, type and orderType included. The reply
            // feeds the detail and bulk accessors below, which walk data[0].detailList and then
            // each item's own detailList.
            sJSON = "{\"nationalNumber\":\"" + nationalNumber + "\",\"trackingCode\":\"" + trackingCode + "\",\"type\":\"" + type + "\",\"orderType\":\"" + orderType + "\"}";

            sURL = GetFullURL(sURL, "v1/getPrescribeItemsList");
            m_PrescribeItemsList = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                try
                {
                    m_PrescribeItemsList = JsonConvert.DeserializeObject<CPrescribeItemsList>(sResult);
                }
                catch
                {
                }
            }
            return sResult;
        }


        /// <summary>
        /// Returns the whole data array as JSON, or "" when there is no reply.
        /// </summary>
        public string getPrescribeItemsList_GetData()
        {
            if (m_PrescribeItemsList == null) return "";
            if (m_PrescribeItemsList.data == null) return "";
            return JsonConvert.SerializeObject(m_PrescribeItemsList.data);
        }

        /// <summary>
        /// Counts the top-level detail items in the first data entry and returns 0 at any missing
        /// level.
        /// </summary>
        public int getPrescribeItemsList_GetDetailCount()
        {
            if (m_PrescribeItemsList == null) return 0;
            if (m_PrescribeItemsList.data == null) return 0;
            if (m_PrescribeItemsList.data[0] == null) return 0;
            if (m_PrescribeItemsList.data[0].detailList == null) return 0;
            return m_PrescribeItemsList.data[0].detailList.Length;
        }

        /// <summary>
        /// ItemIdx must lie between 0 and getPrescribeItemsList_GetDetailCount()-1. Only the null
        /// levels are tested here.
        /// </summary>
        public string getPrescribeItemsList_GetDetailItem(int ItemIdx)
        {
            if (m_PrescribeItemsList == null) return "";
            if (m_PrescribeItemsList.data == null) return "";
            if (m_PrescribeItemsList.data[0] == null) return "";
            if (m_PrescribeItemsList.data[0].detailList == null) return "";
            return JsonConvert.SerializeObject(m_PrescribeItemsList.data[0].detailList[ItemIdx]);
        }

        /// <summary>
        /// Bulk entries are the nested detailList of one top-level detail item. ItemIdx must be a
        /// valid detail index.
        /// </summary>
        public int getPrescribeItemsList_DetailItem_GetBulkCount(int ItemIdx)
        {
            if (m_PrescribeItemsList == null) return 0;
            if (m_PrescribeItemsList.data == null) return 0;
            if (m_PrescribeItemsList.data[0] == null) return 0;
            if (m_PrescribeItemsList.data[0].detailList == null) return 0;
            if (m_PrescribeItemsList.data[0].detailList[ItemIdx] == null) return 0;
            if (m_PrescribeItemsList.data[0].detailList[ItemIdx].detailList == null) return 0;
            return m_PrescribeItemsList.data[0].detailList[ItemIdx].detailList.Length;
        }

        /// <summary>
        /// Walks two levels: ItemIdx selects the detail item and BulkIdx selects its bulk entry.
        /// Each index must be below its count, and a null entry at any level returns "".
        /// </summary>
        public string getPrescribeItemsList_DetailItem_GetBulkData(int ItemIdx,int BulkIdx)
        {
            if (m_PrescribeItemsList == null) return "";
            if (m_PrescribeItemsList.data == null) return "";
            if (m_PrescribeItemsList.data[0] == null) return "";
            if (m_PrescribeItemsList.data[0].detailList == null) return "";
            if (m_PrescribeItemsList.data[0].detailList[ItemIdx] == null) return "";
            if (m_PrescribeItemsList.data[0].detailList[ItemIdx].detailList == null) return "";
            if (m_PrescribeItemsList.data[0].detailList[ItemIdx].detailList[BulkIdx] == null) return "";
            return JsonConvert.SerializeObject(m_PrescribeItemsList.data[0].detailList[ItemIdx].detailList[BulkIdx]);
        }

        // api/v1/registerInitialPrescription
        public string registerInitialPrescription(string sURL,             string nationalNumber, string trackingCode, 
                                                  string nomedicalSystem,  string medicalSystemType,
                                                  string noTechnicalManager, int noTechnicalManagerType, string mobile)
        {
            // Sends the request built with registerInitialPrescription_Prepare and _Add2List,
            // after writing the header fields passed here into it. Without an earlier Prepare, a
            // list with one empty slot is created. The request object is kept after sending, so a
            // later call resends the same service list unless Prepare runs again.
            if (m_RegisterInitialPrescriptionParam == null)
                registerInitialPrescription_Prepare(1);

            m_RegisterInitialPrescriptionParam.nationalNumber        = nationalNumber;
            m_RegisterInitialPrescriptionParam.trackingCode          = trackingCode;
            m_RegisterInitialPrescriptionParam.nomedicalSystem       = nomedicalSystem;
            m_RegisterInitialPrescriptionParam.medicalSystemType     = medicalSystemType;
            m_RegisterInitialPrescriptionParam.noTechnicalManager    = noTechnicalManager;
            m_RegisterInitialPrescriptionParam.noTechnicalManagerType= noTechnicalManagerType;
            m_RegisterInitialPrescriptionParam.mobile                = mobile;
            
            string sJSON = "";
            // Serialized from the object, so the JSON field names and types come from
            // CRegisterInitialPrescriptionParam.
            sJSON = JsonConvert.SerializeObject(m_RegisterInitialPrescriptionParam);

            sURL = GetFullURL(sURL, "v1/registerInitialPrescription");
            m_RegisterInitialPrescriptionResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                // The parsed reply feeds the registerInitialPrescriptionRes_ accessors. A parse
                // exception is not caught here.
                m_RegisterInitialPrescriptionResult = JsonConvert.DeserializeObject<CRegisterInitialPrescriptionResult>(sResult);
            }
            return sResult;
            
        }

        // 1003/5/5 : call this function to prepare request to be filled b few added to list function
        public string registerInitialPrescription_Prepare(int DetailCount)
        {
            // Starts a new request by replacing the request object and giving its service list
            // DetailCount empty slots. _Add2List fills these slots by index, from 0 to
            // DetailCount-1. It returns the new request as JSON, where unfilled slots show as
            // null.
            m_RegisterInitialPrescriptionParam = null;
            GC.Collect();
            m_RegisterInitialPrescriptionParam = new CRegisterInitialPrescriptionParam();
            m_RegisterInitialPrescriptionParam.serviceRequestModelList = new CRQML_RegisterInitialPrescription[DetailCount];
            return JsonConvert.SerializeObject(m_RegisterInitialPrescriptionParam);
        }

        // 1003/5/5 : Build one RegisterInitialPrescription Service Request List
        public string registerInitialPrescription_Add2List(int   Idx, string prescribeServiceUuid, string terminology, int type, string code,
            int    count, int prescribeCount, string consumption,
            string consumptionInstruction, string description, int bulkId,
            int    emergency, int orderType, string otc, long deliveredDate
            )
        {
            // Fills slot Idx with a new item and replaces any item already there. Prepare must
            // have run first, and Idx must be below the DetailCount it was given. The item is
            // returned as JSON so the caller can check it. Here otc is a string, while the paper
            // and edit variants take an int.
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx] = new CRQML_RegisterInitialPrescription();

            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].prescribeServiceUuid = prescribeServiceUuid;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].terminology = terminology;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].type = type;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].code = code;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].count = count;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].prescribeCount = prescribeCount;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].consumption = consumption;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].consumptionInstruction = consumptionInstruction;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].description = description;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].bulkId = bulkId;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].emergency = emergency;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].orderType = orderType;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].otc = otc;
            m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx].deliveredDate = deliveredDate;
            return JsonConvert.SerializeObject(m_RegisterInitialPrescriptionParam.serviceRequestModelList[Idx]);
        }

        // 1003/5/5 : Access RegisterInitialPrescription Result
        public int registerInitialPrescriptionRes_GetDataCount()
        {
            // Counts the per-service replies in data[0].serviceResponseModelList and returns 0 at
            // any missing level.
            if (m_RegisterInitialPrescriptionResult == null) return 0;
            if (m_RegisterInitialPrescriptionResult.data == null) return 0;
            if (m_RegisterInitialPrescriptionResult.data[0] == null) return 0;
            if (m_RegisterInitialPrescriptionResult.data[0].serviceResponseModelList == null) return 0;
            return m_RegisterInitialPrescriptionResult.data[0].serviceResponseModelList.Length;
        }

        // 1003/5/5 : Access RegisterInitialPrescription Result
        public string registerInitialPrescriptionRes_GetDataItem(int ItemIdx)
        {
            // Checks both bounds against the count before indexing, so "" covers every invalid
            // index.
            if (ItemIdx < 0)
                return "";
            if (ItemIdx >= registerInitialPrescriptionRes_GetDataCount())
                return "";
            return JsonConvert.SerializeObject(m_RegisterInitialPrescriptionResult.data[0].serviceResponseModelList[ItemIdx]);
        }

        // 1003/5/5 : how many message from Issues 
        public int registerInitialPrescriptionRes_GetDataItemMessageCount(int ItemIdx)
        {
            // Returns the number of messages attached to one service reply, or 0 for an invalid
            // index or an empty message list.
            if (ItemIdx < 0)
                return 0;
            if (ItemIdx >= registerInitialPrescriptionRes_GetDataCount())
                return 0;
            CSRML_RegisterInitialPrescription oDataItem = m_RegisterInitialPrescriptionResult.data[0].serviceResponseModelList[ItemIdx];
            if (oDataItem.messageModelList == null) return 0;
            return oDataItem.messageModelList.Length;
        }

        // 1003/5/5 : Access RegisterInitialPrescription Result item messageitem
        public string registerInitialPrescriptionRes_GetDataItemMessageItem(int ItemIdx,int MsgIdx)
        {
            if (ItemIdx < 0)
                return "";
            // The message count is 0 for an invalid ItemIdx, so this upper-bound test also rejects
            // items that are out of range.
            if (MsgIdx >= registerInitialPrescriptionRes_GetDataItemMessageCount(ItemIdx))
                return "";
            return JsonConvert.SerializeObject(m_RegisterInitialPrescriptionResult.data[0].serviceResponseModelList[ItemIdx].messageModelList[MsgIdx]);
        }

        /// <summary>
        /// Joins the text of every message for one service with Seperator. Example: messages "a"
        /// and "b" with " | " give "a | b". An invalid index or an empty message list gives "".
        /// </summary>
        public string registerInitialPrescriptionRes_GetDataItemMessages(int ItemIdx,string Seperator)
        {
            if (ItemIdx < 0)
                return "";
            if (ItemIdx >= registerInitialPrescriptionRes_GetDataCount())
                return "";
            CSRML_RegisterInitialPrescription oDataItem = m_RegisterInitialPrescriptionResult.data[0].serviceResponseModelList[ItemIdx];
            if (oDataItem.messageModelList == null) return "";
            int Cnt;
            int MsgCnt = oDataItem.messageModelList.Length;
            string sAllItemMsg = "";
            for (Cnt = 0; Cnt < MsgCnt;Cnt++)
            {
                if (Cnt == 0)
                    sAllItemMsg = oDataItem.messageModelList[Cnt].message;
                else
                    sAllItemMsg = sAllItemMsg + Seperator + oDataItem.messageModelList[Cnt].message;                
            }
            return sAllItemMsg;
        }


        // api/v1/registerInitialPaperPrescription
        public string registerInitialPaperPrescription(string sURL, string nationalNumber, string nomedicalSystem, int medicalSystemType,
                                                     string noTechnicalManager, int noTechnicalManagerType, string mobile, long prescribeDate, int specialty)
        {
            // The same flow as registerInitialPrescription, for a paper prescription. The header
            // has no trackingCode; medicalSystemType, the prescription date and specialty are
            // numbers. The items come from registerInitialPaperPrescription_Prepare and _Add2List,
            // and the request object is kept for later calls.
            if (m_RegisterInitialPaperPrescriptionParam == null)
                registerInitialPaperPrescription_Prepare(1);
            
            m_RegisterInitialPaperPrescriptionParam.nationalNumber = nationalNumber;
            m_RegisterInitialPaperPrescriptionParam.nomedicalSystem = nomedicalSystem;
            m_RegisterInitialPaperPrescriptionParam.medicalSystemType = medicalSystemType;
            m_RegisterInitialPaperPrescriptionParam.noTechnicalManager = noTechnicalManager;
            m_RegisterInitialPaperPrescriptionParam.noTechnicalManagerType = noTechnicalManagerType;
            m_RegisterInitialPaperPrescriptionParam.mobile = mobile;
            m_RegisterInitialPaperPrescriptionParam.prescribeDate = prescribeDate;
            m_RegisterInitialPaperPrescriptionParam.specialty = specialty;

            string sJSON = "";
            sJSON = JsonConvert.SerializeObject(m_RegisterInitialPaperPrescriptionParam);

            sURL = GetFullURL(sURL, "v1/registerInitialPaperPrescription");
            m_RegisterInitialPaperPrescriptionResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_RegisterInitialPaperPrescriptionResult = JsonConvert.DeserializeObject<CRegisterInitialPaperPrescriptionResult>(sResult);
            }
            return sResult;

        }

        // 1003/5/7 : call this function to prepare request to be filled b few added to list function
        public string registerInitialPaperPrescription_Prepare(int DetailCount)
        {
            // Starts a new paper request whose service list has DetailCount empty slots, to be
            // filled by index.
            m_RegisterInitialPaperPrescriptionParam = null;
            GC.Collect();
            m_RegisterInitialPaperPrescriptionParam = new CRegisterInitialPaperPrescriptionParam();
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList = new CRQML_RegisterInitialPaperPrescription[DetailCount];
            return JsonConvert.SerializeObject(m_RegisterInitialPaperPrescriptionParam);
        }

        public string registerInitialPaperPrescription_Add2List(int Idx,
                int type, string code, int count, int prescribeCount, string consumption,
                string consumptionInstruction, string description, int bulkId,
                int emergency, int orderType, int otc, long deliveredDate
            )
        {
            // Unlike the electronic variant, there is no prescribeServiceUuid or terminology, and
            // otc is an int. The Idx rules are the same: Prepare must run first and Idx must be
            // below its count.
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx] = new CRQML_RegisterInitialPaperPrescription();
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].type                  = type;
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].code                  = code;
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].count                 = count;
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].prescribeCount        = prescribeCount;
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].consumption           = consumption;
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].consumptionInstruction= consumptionInstruction;
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].description           = description;
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].bulkId                = bulkId;
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].emergency             = emergency;
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].orderType             = orderType;
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].otc                   = otc;
            m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx].deliveredDate         = deliveredDate;
            return JsonConvert.SerializeObject(m_RegisterInitialPaperPrescriptionParam.serviceRequestModelList[Idx]);
        }

        // 1003/5/7 : Access RegisterInitialPaperPrescription Result
        public int registerInitialPaperPrescriptionRes_GetDataCount()
        {
            // Counts the per-service replies of the last paper registration and returns 0 at any
            // missing level.
            if (m_RegisterInitialPaperPrescriptionResult == null) return 0;
            if (m_RegisterInitialPaperPrescriptionResult.data == null) return 0;
            if (m_RegisterInitialPaperPrescriptionResult.data[0] == null) return 0;
            if (m_RegisterInitialPaperPrescriptionResult.data[0].serviceResponseModelList == null) return 0;
            return m_RegisterInitialPaperPrescriptionResult.data[0].serviceResponseModelList.Length;
        }

        public string registerInitialPaperPrescriptionRes_GetDataItem(int ItemIdx)
        {
            if (m_RegisterInitialPaperPrescriptionResult == null) return "";
            if (m_RegisterInitialPaperPrescriptionResult.data == null) return "";
            if (m_RegisterInitialPaperPrescriptionResult.data[0] == null) return "";
            if (m_RegisterInitialPaperPrescriptionResult.data[0].serviceResponseModelList == null) return "";
            // Only nulls are tested here. ItemIdx must lie within
            // registerInitialPaperPrescriptionRes_GetDataCount().
            if (m_RegisterInitialPaperPrescriptionResult.data[0].serviceResponseModelList[ItemIdx] == null) return "";
            return JsonConvert.SerializeObject(m_RegisterInitialPaperPrescriptionResult.data[0].serviceResponseModelList[ItemIdx]);
        }

        /// <summary>
        /// Joins the messages of one paper service reply with Seperator, in the same way as the
        /// electronic variant. An invalid index or no messages gives "".
        /// </summary>
        public string registerInitialPaperPrescriptionRes_GetDataItemMessages(int ItemIdx, string Seperator)
        {
            if (ItemIdx < 0)
                return "";
            if (ItemIdx >= registerInitialPaperPrescriptionRes_GetDataCount())
                return "";
            CSRML_RegisterInitialPaperPrescription oDataItem = m_RegisterInitialPaperPrescriptionResult.data[0].serviceResponseModelList[ItemIdx];
            if (oDataItem.messageModelList == null) return "";
            int Cnt;
            int MsgCnt = oDataItem.messageModelList.Length;
            string sAllItemMsg = "";
            for (Cnt = 0; Cnt < MsgCnt; Cnt++)
            {
                if (Cnt == 0)
                    sAllItemMsg = oDataItem.messageModelList[Cnt].message;
                else
                    sAllItemMsg = sAllItemMsg + Seperator + oDataItem.messageModelList[Cnt].message;
            }
            return sAllItemMsg;
        }

        // api/v1/confirmPrescriptionPresentation 
        public string confirmPrescriptionPresentation(string sURL,string nationalNumber,string prescriptionUuid, string referringCode)
        {
            string sJSON = "";
            // Confirms the presentation of a prescription, identified by its uuid. Unlike the
            // registration replies, the data array of this reply is read directly by the accessors
            // below, not through a nested list.
            sJSON = "{\"nationalNumber\":\"" + nationalNumber + "\",\"prescriptionUuid\":\"" + prescriptionUuid + "\",\"referringCode\":\"" + referringCode + "\"}";
            sURL = GetFullURL(sURL, "v1/confirmPrescriptionPresentation");
            m_confirmPrescriptionPresentationResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_confirmPrescriptionPresentationResult = JsonConvert.DeserializeObject<CconfirmPrescriptionPresentationResult>(sResult);
            }
            return sResult;
        }

        public int confirmPrescriptionPresentation_GetDataCount()
        {
            if (m_confirmPrescriptionPresentationResult == null) return 0;
            if (m_confirmPrescriptionPresentationResult.data == null) return 0;
            return m_confirmPrescriptionPresentationResult.data.Length;
        }

        public string confirmPrescriptionPresentation_GetDataItem(int ItemIdx)
        {
            if (m_confirmPrescriptionPresentationResult == null) return "";
            if (m_confirmPrescriptionPresentationResult.data == null) return "";
            // ItemIdx must be below confirmPrescriptionPresentation_GetDataCount(). Only null
            // entries are tested.
            if (m_confirmPrescriptionPresentationResult.data[ItemIdx] == null) return "";
            return JsonConvert.SerializeObject(m_confirmPrescriptionPresentationResult.data[ItemIdx]);
        }

        // api/v1/deletePrescription 
        public string deletePrescription(string sURL, string nationalNumber, string trackingCode)
        {
            string sJSON = "";
            // The raw reply is returned; nothing is parsed or stored.
            sJSON = "{\"nationalNumber\":\"" + nationalNumber + "\",\"trackingCode\":\"" + trackingCode + "\"}";

            sURL = GetFullURL(sURL, "v1/deletePrescription");
            return PrepareWithAutAndPost("application/json", sURL, sJSON);
        }

        // api/v1/inquiryAuthenticity 
        public string inquiryAuthenticity(string sURL, string code, string barcode,string count, string nationalNumber, string presentationUuid)
        {
            string sJSON = "";
            // Every value is sent as a JSON string, count included. The raw reply is returned
            // unparsed.
            sJSON = "{\"code\":\"" + code + "\",\"barcode\":\"" + barcode + "\",\"count\":\"" + count + "\",\"nationalNumber\":\"" + nationalNumber + "\",\"presentationUuid\":\"" + presentationUuid + "\"}";

            sURL = GetFullURL(sURL, "v1/inquiryAuthenticity");
            return PrepareWithAutAndPost("application/json", sURL, sJSON);
        }

        // api/v2/deleteAuthenticity
        public string deleteAuthenticity(string sURL,string barcode,string prescribeServiceUuid)
        {
            string sJSON = "";
            // The short form of the delete, sending only the barcode and the prescribed service
            // uuid.
            sJSON = "{\"barcode\":\"" + barcode + "\",\"prescribeServiceUuid\":\"" + prescribeServiceUuid + "\"}";

            sURL = GetFullURL(sURL, "v2/deleteAuthenticity");
            return PrepareWithAutAndPost("application/json", sURL, sJSON);
        }

        // api/v2/deleteAuthenticity
        public string deleteAuthenticity2(string sURL, string code,string barcode, string count, string nationalNumber,string presentationUuid,string prescribeServiceUuid)
        {
            string sJSON = "";
            // Posts to the same endpoint as deleteAuthenticity, but with all the
            // inquiryAuthenticity fields plus prescribeServiceUuid.
            sJSON = "{\"code\":\"" + code + "\",\"barcode\":\"" + barcode + "\",\"count\":\"" + count 
                    + "\",\"nationalNumber\":\"" + nationalNumber + "\",\"presentationUuid\":\"" + presentationUuid +  "\",\"prescribeServiceUuid\":\"" + prescribeServiceUuid + "\"}";

            sURL = GetFullURL(sURL, "v2/deleteAuthenticity");
            return PrepareWithAutAndPost("application/json", sURL, sJSON);
        }

        // api/v1/convertByTerminology 
        public string convertByTerminology(string sURL, string code, string source, string target)
        {
            string sJSON = "";
            // Sends a code along with the source and target values. The reply's data array feeds
            // the accessors below.
            sJSON = "{\"code\":\"" + code + "\",\"source\":\"" + source + "\",\"target\":\"" + target + "\"}";

            sURL = GetFullURL(sURL, "v1/convertByTerminology");
            m_convertByTerminologyResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_convertByTerminologyResult = JsonConvert.DeserializeObject<CconvertByTerminologyResult>(sResult);
            }
            return sResult;

        }

        public int convertByTerminologyRes_GetDataCount()
        {
            if (m_convertByTerminologyResult == null) return 0;
            if (m_convertByTerminologyResult.data == null) return 0;
            return m_convertByTerminologyResult.data.Length;
        }
        
        public string convertByTerminologyRes_GetDataItem(int ItemIdx)
        {
            // Only the upper bound is tested, so valid indices run from 0 to count-1.
            if (ItemIdx >= convertByTerminologyRes_GetDataCount()) return "";
            return JsonConvert.SerializeObject(m_convertByTerminologyResult.data[ItemIdx]);
        }

        // api/v1/printPresentation 
        public string printPresentation(string sURL, string nationalNumber, string trackingCode, string tajvizType, string sFileName)
        {
            string sJSON = "";
            // Fetches a presentation for printing. When sFileName has more than five characters
            // and data[0] exists, the base64 text in data[0] is decoded and written to that file.
            // Example: "a.pdf" has exactly five characters and is skipped, while "ab.pdf" is
            // written.
            sJSON = "{\"nationalNumber\":\"" + nationalNumber + "\",\"trackingCode\":\"" + trackingCode + "\",\"tajvizType\":\"" + tajvizType + "\"}";

            sURL = GetFullURL(sURL, "v1/printPresentation");
            m_printPresentationResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_printPresentationResult = JsonConvert.DeserializeObject<CprintPresentationResult>(sResult);
            }

            if ((sFileName != null) && (sFileName.Length > 5))
                if ((m_printPresentationResult != null) && (m_printPresentationResult.data != null) && (m_printPresentationResult.data[0] != null))
                {
                    // Decoding and file errors are not caught here and reach the caller after the
                    // request has already succeeded.
                    byte[] buffer = Convert.FromBase64String(m_printPresentationResult.data[0]);
                    // FileMode.Create replaces any existing file, and the nested using blocks
                    // flush and close it before the reply is returned.
                    using (FileStream fs = new FileStream(sFileName, FileMode.Create))
                    {
                        using (BinaryWriter writer = new BinaryWriter(fs))
                        {
                            writer.Write(buffer);
                        }
                    }
                }
            
            
            return sResult;
        }


        // api/v1/editPrescription 
        // 1003/5/8 : call this function to prepare request to be filled b few added to list function
        public string editPrescription_Prepare(int serviceRequestModelListCount)
        {
            // Starts a new edit request with serviceRequestModelListCount empty slots for
            // editPrescription_SetItem, and clears the previous edit reply. Unlike the other
            // Prepare methods, it does not force a garbage collection.
            m_editPrescriptionParam = null;
            m_editPrescriptionResult = null;
            m_editPrescriptionParam = new CeditPrescriptionParam();
            m_editPrescriptionParam.editServiceRequestModels = new CRQML_editPrescriptionParam[serviceRequestModelListCount];
            return JsonConvert.SerializeObject(m_editPrescriptionParam);
        }

        public string editPrescription(string sURL, string referringCode, string prescriptionUuid)
        {
            // Posts the request built by Prepare and SetItem after setting referringCode and
            // prescriptionUuid. Without an earlier Prepare, one empty slot is sent. The request
            // object is kept, so another call resends the same items.
            if (m_editPrescriptionParam == null)
                editPrescription_Prepare(1);

            m_editPrescriptionParam.referringCode = referringCode;
            m_editPrescriptionParam.prescriptionUuid = prescriptionUuid;

            string sJSON = "";
            sJSON = JsonConvert.SerializeObject(m_editPrescriptionParam);

            sURL = GetFullURL(sURL, "v1/editPrescription");
            m_editPrescriptionResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_editPrescriptionResult = JsonConvert.DeserializeObject<CeditPrescriptionResult>(sResult);
            }
            return sResult;
        }


        public string editPrescription_SetItem(int Index,string prescribeServiceUuid, string terminology, string code, 
            int count, double commitmentCount, int prescribeCount, string consumption, 
            string consumptionInstruction, string description, int bulkId, 
            int otc, int emergency, int type, int orderType, long deliveredDate)
        {
            // Returns "" without changing anything when Prepare has not run. Index must be below
            // the count given to Prepare. Each call replaces the item in that slot, and
            // commitmentCount is its only floating-point field.
            if (m_editPrescriptionParam == null)
                return "";

            m_editPrescriptionParam.editServiceRequestModels[Index] = new CRQML_editPrescriptionParam();
            m_editPrescriptionParam.editServiceRequestModels[Index].prescribeServiceUuid = prescribeServiceUuid;
            m_editPrescriptionParam.editServiceRequestModels[Index].terminology = terminology;
            m_editPrescriptionParam.editServiceRequestModels[Index].code = code;
            m_editPrescriptionParam.editServiceRequestModels[Index].count = count;
            m_editPrescriptionParam.editServiceRequestModels[Index].prescribeCount = prescribeCount;
            m_editPrescriptionParam.editServiceRequestModels[Index].commitmentCount = commitmentCount;
            m_editPrescriptionParam.editServiceRequestModels[Index].consumption = consumption;
            m_editPrescriptionParam.editServiceRequestModels[Index].consumptionInstruction = consumptionInstruction;
            m_editPrescriptionParam.editServiceRequestModels[Index].description = description;
            m_editPrescriptionParam.editServiceRequestModels[Index].bulkId = bulkId;
            m_editPrescriptionParam.editServiceRequestModels[Index].otc = otc;
            m_editPrescriptionParam.editServiceRequestModels[Index].emergency = emergency;
            m_editPrescriptionParam.editServiceRequestModels[Index].type = type;
            m_editPrescriptionParam.editServiceRequestModels[Index].orderType = orderType;
            m_editPrescriptionParam.editServiceRequestModels[Index].deliveredDate = deliveredDate;
            return JsonConvert.SerializeObject(m_editPrescriptionParam.editServiceRequestModels[Index]);
        }

        // Access editPrescription Result
        public int editPrescriptionRes_GetDataCount()
        {
            // Counts the per-service replies of the last edit and returns 0 at any missing level.
            if (m_editPrescriptionResult == null) return 0;
            if (m_editPrescriptionResult.data == null) return 0;
            if (m_editPrescriptionResult.data[0] == null) return 0;
            if (m_editPrescriptionResult.data[0].serviceResponseModelList == null) return 0;
            return m_editPrescriptionResult.data[0].serviceResponseModelList.Length;
        }

        public string editPrescriptionRes_GetDataItem(int ItemIdx)
        {
            if (m_editPrescriptionResult == null) return "";
            if (m_editPrescriptionResult.data == null) return "";
            if (m_editPrescriptionResult.data[0] == null) return "";
            if (m_editPrescriptionResult.data[0].serviceResponseModelList== null) return "";
            // Only nulls are tested. ItemIdx must lie within editPrescriptionRes_GetDataCount().
            if (m_editPrescriptionResult.data[0].serviceResponseModelList[ItemIdx] == null) return "";
            return JsonConvert.SerializeObject(m_editPrescriptionResult.data[0].serviceResponseModelList[ItemIdx]);
        }

        // api/v1/eligibleHid 
        public string eligibleHid(string sURL, string nationalNumber, string mobile)
        {
            string sJSON = "";
            // Sends the national number and mobile number and returns the raw reply unparsed.
            sJSON = "{\"nationalNumber\":\"" + nationalNumber + "\",\"mobile\":\"" + mobile + "\"}";
            
            sURL = GetFullURL(sURL, "v1/eligibleHid");
            return PrepareWithAutAndPost("application/json", sURL, sJSON);
        }

        // api/v2/getAllServiceListByType 
        public string getAllServiceListByType(string sURL, int   pageNumber, string type)
        {
            string sJSON = "";
            // pageNumber is written as a bare JSON number and type as a string. The reply's
            // data[0].detailList is the page of services that the accessors below read.
            sJSON = "{\"pageNumber\":" + pageNumber + ",\"type\":\"" + type + "\"}";

            sURL = GetFullURL(sURL, "v2/getAllServiceListByType");
            m_getAllServiceListByTypeResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_getAllServiceListByTypeResult = JsonConvert.DeserializeObject<CgetAllServiceListByTypeResult>(sResult);
            }
            return sResult;
        }

        public int getAllServiceListByTypeRes_GetDataCount()
        {
            if (m_getAllServiceListByTypeResult == null) return 0;
            if (m_getAllServiceListByTypeResult.data == null) return 0;
            if (m_getAllServiceListByTypeResult.data[0] == null) return 0;
            if (m_getAllServiceListByTypeResult.data[0].detailList == null) return 0;
            return m_getAllServiceListByTypeResult.data[0].detailList.Length;
        }

        public string getAllServiceListByTypeRes_GetDataItem(int ItemIdx)
        {
            // Only the upper bound is tested against the detail count.
            if (ItemIdx >= getAllServiceListByTypeRes_GetDataCount()) return "";
            return JsonConvert.SerializeObject(m_getAllServiceListByTypeResult.data[0].detailList[ItemIdx]);
        }


        // api/v2/getServiceByTypeAndCode
        public string getServiceByTypeAndCode(string sURL, string nationalNumber, string type)
        {
            string sJSON = "";
            // Sends nationalNumber and type. The reply's data array, not a nested list, is read by
            // the accessors below.
            sJSON = "{\"nationalNumber\":\"" + nationalNumber + "\",\"type\":\"" + type + "\"}";

            sURL = GetFullURL(sURL, "v2/getServiceByTypeAndCode");
            m_getServiceByTypeAndCodeResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_getServiceByTypeAndCodeResult = JsonConvert.DeserializeObject<CgetServiceByTypeAndCodeResult>(sResult);
            }
            return sResult;
        }

        public int getServiceByTypeAndCodeRes_GetDataCount()
        {
            if (m_getServiceByTypeAndCodeResult == null) return 0;
            if (m_getServiceByTypeAndCodeResult.data == null) return 0;
            return m_getServiceByTypeAndCodeResult.data.Length;
        }

        public string getServiceByTypeAndCodeRes_GetDataItem(int ItemIdx)
        {
            // Only the upper bound is tested against the data count.
            if (ItemIdx >= getServiceByTypeAndCodeRes_GetDataCount()) return "";
            return JsonConvert.SerializeObject(m_getServiceByTypeAndCodeResult.data[ItemIdx]);
        }

        // api/v2/getAllConsumptionListByShape
        public string getAllConsumptionListByShape(string sURL, string shape)
        {
            string sJSON = "";
            // Lists the consumption entries for the given shape. The accessors below test both
            // bounds of the index.
            sJSON = "{\"shape\":\"" + shape + "\"}";

            sURL = GetFullURL(sURL, "v2/getAllConsumptionListByShape");
            m_getAllConsumptionListByShapeResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_getAllConsumptionListByShapeResult = JsonConvert.DeserializeObject<CgetAllConsumptionListByShapeResult>(sResult);
            }
            return sResult;
        }

        public int getAllConsumptionListByShapeRes_GetDataCount()
        {
            if (m_getAllConsumptionListByShapeResult == null) return 0;
            if (m_getAllConsumptionListByShapeResult.data == null) return 0;
            return m_getAllConsumptionListByShapeResult.data.Length;
        }

        public string getAllConsumptionListByShapeRes_GetDataItem(int ItemIdx)
        {
            if (m_getAllConsumptionListByShapeResult == null) return "";
            if (m_getAllConsumptionListByShapeResult.data == null) return "";
            if (ItemIdx < 0) return "";
            if (ItemIdx >= m_getAllConsumptionListByShapeResult.data.Length) return "";
            return JsonConvert.SerializeObject(m_getAllConsumptionListByShapeResult.data[ItemIdx]);
        }

        // api/v2/getAllConsumptionInstructionListByShape
        public string getAllConsumptionInstructionListByShape(string sURL, string shape)
        {
            string sJSON = "";
            // Parsed into the consumption list type but kept in a field of its own, so this list
            // and the consumption list can be held together.
            sJSON = "{\"shape\":\"" + shape + "\"}";

            sURL = GetFullURL(sURL, "v2/getAllConsumptionInstructionListByShape");
            m_getAllConsumptionInstructionListByShapeResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_getAllConsumptionInstructionListByShapeResult = JsonConvert.DeserializeObject<CgetAllConsumptionListByShapeResult>(sResult);
            }
            return sResult;
        }

        public int getAllConsumptionInstructionListByShapeRes_GetDataCount()
        {
            if (m_getAllConsumptionInstructionListByShapeResult == null) return 0;
            if (m_getAllConsumptionInstructionListByShapeResult.data == null) return 0;
            return m_getAllConsumptionInstructionListByShapeResult.data.Length;
        }

        public string getAllConsumptionInstructionListByShapeRes_GetDataItem(int ItemIdx)
        {
            if (m_getAllConsumptionInstructionListByShapeResult == null) return "";
            if (m_getAllConsumptionInstructionListByShapeResult.data == null) return "";
            if (ItemIdx < 0) return "";
            if (ItemIdx >= m_getAllConsumptionInstructionListByShapeResult.data.Length) return "";
            return JsonConvert.SerializeObject(m_getAllConsumptionInstructionListByShapeResult.data[ItemIdx]);
        }

        // api/v2/getAllUnPrescribedServiceListByType
        public string getAllUnPrescribedServiceListByType(string sURL, int pageNumber, string type)
        {
            string sJSON = "";
            // pageNumber is written as a bare number, in the same way as in
            // getAllServiceListByType.
            sJSON = "{\"pageNumber\":" + pageNumber.ToString() + ",\"type\":\"" + type  + "\"}";

            sURL = GetFullURL(sURL, "v2/getAllUnPrescribedServiceListByType");
            m_getAllUnPrescribedServiceListByTypeResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_getAllUnPrescribedServiceListByTypeResult = JsonConvert.DeserializeObject<CgetAllUnPrescribedServiceListByTypeResult>(sResult);
            }
            return sResult;
        }

        /// <summary>
        /// Counts the entries in data[0].detailList and returns 0 at any missing level.
        /// </summary>
        public int getAllUnPrescribedServiceListByTypeRes_GetDataCount()
        {
            if (m_getAllUnPrescribedServiceListByTypeResult == null) return 0;
            if (m_getAllUnPrescribedServiceListByTypeResult.data == null) return 0;
            if (m_getAllUnPrescribedServiceListByTypeResult.data[0] == null) return 0;
            if (m_getAllUnPrescribedServiceListByTypeResult.data[0].detailList  == null) return 0;
            return m_getAllUnPrescribedServiceListByTypeResult.data[0].detailList.Length;
        }

        public string getAllUnPrescribedServiceListByTypeRes_GetDataItem(int ItemIdx)
        {
            // Tests both bounds, so any index outside 0 to count-1 returns "".
            if (ItemIdx < 0) return "";
            if (ItemIdx >= getAllUnPrescribedServiceListByTypeRes_GetDataCount()) return "";
            return JsonConvert.SerializeObject(m_getAllUnPrescribedServiceListByTypeResult.data[0].detailList[ItemIdx]);
        }


        // api/v2/getPrescriptionHaveDocumentFile
        public string getPrescriptionHaveDocumentFile(string sURL, string nationalNumber, string fromDate,string toDate)
        {
            string sJSON = "";
            // Lists the prescriptions that have uploaded documents, for one person and a date
            // range. Both dates are sent as strings exactly as given. Each data entry has its own
            // prescriptionList, which the Dtl accessors read.
            sJSON = "{\"nationalNumber\":\"" + nationalNumber +"\",\"fromDate\":\"" + fromDate  + "\",\"toDate\":\"" + toDate + "\"}";

            sURL = GetFullURL(sURL, "v2/getPrescriptionHaveDocumentFile");
            m_getPrescriptionHaveDocumentFileResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_getPrescriptionHaveDocumentFileResult = JsonConvert.DeserializeObject<CgetPrescriptionHaveDocumentFileResult>(sResult);
            }
            return sResult;
        }

        public int getPrescriptionHaveDocumentFileRes_GetDataCount()
        {
            if (m_getPrescriptionHaveDocumentFileResult == null) return 0;
            if (m_getPrescriptionHaveDocumentFileResult.data == null) return 0;
            return m_getPrescriptionHaveDocumentFileResult.data.Length;
        }

        public string getPrescriptionHaveDocumentFileRes_GetDataItem(int ItemIdx)
        {
            if (ItemIdx < 0) return "";
            if (ItemIdx >= getPrescriptionHaveDocumentFileRes_GetDataCount()) return "";
            return JsonConvert.SerializeObject(m_getPrescriptionHaveDocumentFileResult.data[ItemIdx]);
        }

        /// <summary>
        /// Returns the length of prescriptionList for one data entry, or 0 for an invalid index or
        /// a null list.
        /// </summary>
        public int getPrescriptionHaveDocumentFileRes_DtlGetDataCount(int ItemIdx)
        {
            if (ItemIdx < 0) return 0;
            if (ItemIdx >= getPrescriptionHaveDocumentFileRes_GetDataCount()) return 0;
            if (m_getPrescriptionHaveDocumentFileResult.data[ItemIdx] == null) return 0;
            if (m_getPrescriptionHaveDocumentFileResult.data[ItemIdx].prescriptionList == null) return 0;
            return m_getPrescriptionHaveDocumentFileResult.data[ItemIdx].prescriptionList.Length;
        }

        /// <summary>
        /// Tests both indices against their counts and returns "" if either is out of range.
        /// </summary>
        public string getPrescriptionHaveDocumentFileRes_DtlGetDataItem(int ItemIdx,int DtlIdx)
        {
            if (ItemIdx < 0) return "";
            if (ItemIdx >= getPrescriptionHaveDocumentFileRes_GetDataCount()) return "";
            if (DtlIdx < 0) return "";
            if (DtlIdx >= getPrescriptionHaveDocumentFileRes_DtlGetDataCount(ItemIdx)) return "";
            return JsonConvert.SerializeObject(m_getPrescriptionHaveDocumentFileResult.data[ItemIdx].prescriptionList[DtlIdx]);
        }

        // api/v2/uploadMultiple
        public string uploadMultiple(string sURL, string prescriptionUuid, string description, string prescribeServiceUuid, int documentTypeCode, string sfileName)
        {
            // Reads the whole file into memory and sends it base64-encoded as the single
            // multipartFile entry in the JSON body, with the bare file name and no directory in
            // fileName. A missing file throws from File.ReadAllBytes before any request is made.
            string sFileContent = Convert.ToBase64String(File.ReadAllBytes(sfileName));
            sURL = GetFullURL(sURL, "v2/uploadMultiple");
            // description and the file name are escaped with JsonConvert.ToString, and
            // documentTypeCode is a bare number. The uuids are inserted as they are.
            string sJSON = "{\"multipartFile\":[\"" + sFileContent + "\"],\"fileDetailModel\":{\"prescriptionUuid\":\"" + prescriptionUuid + "\",\"description\":" + JsonConvert.ToString(description) +
                ",\"prescribeServiceUuid\":\"" + prescribeServiceUuid + "\",\"documentTypeCode\":" + documentTypeCode + ",\"fileName\":[" + JsonConvert.ToString(Path.GetFileName(sfileName)) + "]}}";

            return PrepareWithAutAndPost("application/json", sURL, sJSON);
        }

        // api/v2/deleteUploadedDocumentFile
        public string deleteUploadedDocumentFile(string sURL, string prescriptionUuid, string prescribeServiceUuid)
        {
            string sJSON = "";
            // Sends the prescription and service uuids and returns the raw reply unparsed.
            sJSON = "{\"prescriptionUuid\":\"" + prescriptionUuid + "\",\"prescribeServiceUuid\":\"" + prescribeServiceUuid + "\"}";
            sURL = GetFullURL(sURL, "v2/deleteUploadedDocumentFile");
            return PrepareWithAutAndPost("application/json", sURL, sJSON);
        }

        // api/v1/inquiryDoctor 
        public string inquiryDoctor(string sURL, string nomedicalSystem, string medicalSystemType)
        {
            string sJSON = "";
            // Sends both values as strings and returns the raw reply unparsed.
            sJSON = "{\"nomedicalSystem\":\"" + nomedicalSystem + "\",\"medicalSystemType\":\"" + medicalSystemType + "\"}";

            sURL = GetFullURL(sURL, "v1/inquiryDoctor");
            return PrepareWithAutAndPost("application/json", sURL, sJSON);
        }

        // api/v1/getSpecialityListByName
        public string getSpecialityListByName(string sURL, string name,int pageNumber)
        {
            string sJSON = "";
            // name is sent as a string and pageNumber as a bare number. The results are read from
            // data[0].specialtyList.
            sJSON = "{\"name\":\"" + name + "\",\"pageNumber\":" + pageNumber + "}";

            sURL = GetFullURL(sURL, "v1/getSpecialityListByName");
            m_getSpecialityListByName = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_getSpecialityListByName = JsonConvert.DeserializeObject<CgetSpecialityListByName>(sResult);
            }
            return sResult;
        }

        public int getSpecialityListByNameRes_GetDataCount()
        {
            if (m_getSpecialityListByName == null) return 0;
            if (m_getSpecialityListByName.data == null) return 0;
            if (m_getSpecialityListByName.data[0] == null) return 0;
            if (m_getSpecialityListByName.data[0].specialtyList == null) return 0;
            return m_getSpecialityListByName.data[0].specialtyList.Length;
        }

        public string getSpecialityListByNameRes_GetDataItem(int Idx)
        {
            // Only the upper bound is tested against the specialty count.
            if (Idx >= getSpecialityListByNameRes_GetDataCount()) return "";
            return JsonConvert.SerializeObject(m_getSpecialityListByName.data[0].specialtyList[Idx]);
        }

        // api/v1/getHistoryPresentation 
        public string getHistoryPresentation(string sURL, string nationalNumber,string fromDate,string toDate)
        {
            string sJSON = "";
            // Sends the national number and both dates as strings. The reply's data array feeds
            // the accessors below.
            sJSON = "{\"nationalNumber\":\"" + nationalNumber + "\",\"fromDate\":\"" + fromDate + "\",\"toDate\":\"" + toDate + "\"}";

            sURL = GetFullURL(sURL, "v1/getHistoryPresentation");
            m_getHistoryPresentation = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_getHistoryPresentation = JsonConvert.DeserializeObject<CgetHistoryPresentation>(sResult);
            }
            return sResult;
        }

        public int getHistoryPresentationRes_GetDataCount()
        {
            if (m_getHistoryPresentation == null) return 0;
            if (m_getHistoryPresentation.data == null) return 0;
            return m_getHistoryPresentation.data.Length;
        }

        public string getHistoryPresentationRes_GetDataItem(int Idx)
        {
            // Only the upper bound is tested against the data count.
            if (Idx >= getHistoryPresentationRes_GetDataCount()) return "";
            return JsonConvert.SerializeObject(m_getHistoryPresentation.data[Idx]);
        }

        // api/v1/getSubHistoryPresentation
        public string getSubHistoryPresentation(string sURL, string nationalNumber, string presentationUuid)
        {
            string sJSON = "";
            // Fetches the entries under one presentation uuid for the given person. The reply's
            // data array feeds the accessors below.
            sJSON = "{\"nationalNumber\":\"" + nationalNumber + "\",\"presentationUuid\":\"" + presentationUuid + "\"}";

            sURL = GetFullURL(sURL, "v1/getSubHistoryPresentation");
            m_getSubHistoryPresentation = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_getSubHistoryPresentation = JsonConvert.DeserializeObject<CgetSubHistoryPresentation>(sResult);
            }
            return sResult;
        }

        public int getSubHistoryPresentationRes_GetDataCount()
        {
            if (m_getSubHistoryPresentation == null) return 0;
            if (m_getSubHistoryPresentation.data == null) return 0;
            return m_getSubHistoryPresentation.data.Length;
        }

        public string getSubHistoryPresentationRes_GetDataItem(int Idx)
        {
            if (Idx >= getSubHistoryPresentationRes_GetDataCount()) return "";
            return JsonConvert.SerializeObject(m_getSubHistoryPresentation.data[Idx]);
        }

        // api/v1/centerDoctorList 
        public string centerDoctorList(string sURL)
        {
            // Posts an empty body, as technicalManagerList does. The reply's data array feeds the
            // accessors below.
            string sJSON = "";
            sURL = GetFullURL(sURL, "v1/centerDoctorList");
            m_centerDoctorListResult = null;
            string sResult = PrepareWithAutAndPost("application/json", sURL, sJSON);
            if (sResult != "ERROR")
            {
                m_centerDoctorListResult = JsonConvert.DeserializeObject<CcenterDoctorListResult>(sResult);
            }
            return sResult;
        }

        public int centerDoctorListRes_GetDataCount()
        {
            if (m_centerDoctorListResult == null) return 0;
            if (m_centerDoctorListResult.data == null) return 0;
            return m_centerDoctorListResult.data.Length;
        }

        public string centerDoctorListRes_GetDataItem(int ItemIdx)
        {
            // Only the upper bound is tested, so valid indices run from 0 to count-1.
            if (ItemIdx >= centerDoctorListRes_GetDataCount()) return "";
            return JsonConvert.SerializeObject(m_centerDoctorListResult.data[ItemIdx]);
        }
    }
}
