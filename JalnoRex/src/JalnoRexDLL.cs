using System;
using System.Text;
using System.Net;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Drawing;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace JalnoRex
{
	/// <summary>
	/// ClassInterfaceType.None means COM clients reach these members only through
	/// ISalamatInterface, and MarshalByRefObject lets the instance be used across application
	/// domains by reference.
	/// </summary>
	[System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.None)]
	public class JalnoRexDLL:MarshalByRefObject ,ISalamatInterface
	{
		/// <summary>
		/// Default service root; SetParameters replaces it, and GetFullURL appends endpoint paths
		/// to it.
		/// </summary>
		public String m_BaseURL = "http://webapi.ihio.gov.ir/erx-core/v3/service";

		/// <summary>
		/// Replaced with a fresh WebClient by PrepareWebClient before each request, so headers and
		/// query strings never carry over from one call to the next.
		/// </summary>
		public WebClient m_Client;

		/// <summary>
		/// Credentials and client identity set by SetParameters; terminalId, clientIPAddress and
		/// clientAgentInfo are sent as headers on every session-level request.
		/// </summary>
		public String m_terminalId;
		public String m_username;
		public String m_password;
		public String m_cpartyUsername;
		public String m_cpartyPassword;
		public String m_ClientIPAddress;
		public String m_ClientAgentInfo;

		/// <summary>
		/// Holds the WebException from the most recent upload or download, or null after a success;
		/// WebClientGetLastError reads its response body.
		/// </summary>
		public System.Net.WebException m_LastError;

		/// <summary>
		/// Token reply from TokenFetch or TokenSet; GetToken reads the token string from it for the
		/// "token" header.
		/// </summary>
		CSalamatTokenMessage m_TokenMsg;
		/// <summary>
		/// First-step counterparty session reply; its info.sessionId becomes cpartySessionId in
		/// almost every request body, and its being null triggers an automatic SessionCpartyOpen.
		/// </summary>
		CSalamatSessionCpartyMessage m_SessionCpartyMessage;
		CSalamatSessionCitizenMessage m_SessionCitizenMessage;
		CSalamatSessionCpartyOtpMessage m_SessionCpartyOtpMessage;
		/// <summary>
		/// Last prescription fetched by printcode, read by the GetCurPrescription* getters.
		/// </summary>
		CSalamatPrescriptionMessage m_CurPrescriptionMessage;
		CSalamatSubscriptionCheckDeliverMessage m_CurSubscriptionCheckDeliverMessage;
		CSalamatSubscriptionCheckDeliverPriceMessage m_CurSubscriptionCheckDeliverPriceMessage;
		CSalamatSubscriptionInqueryUidMessage m_CurSubscriptionInqueryUidMessage;

		/// <summary>
		/// Delivery request under construction: PrescriptionDeliverPrepare creates it,
		/// PrescriptionDeliverPrepareAddDetail fills its slots, PrescriptionDeliver completes and
		/// sends it.
		/// </summary>
		CSalamatPrescriptionDeliverParam m_SendPres;
		CSalamatPrescriptionDeliverMessage m_SendPresMessage;

		CSalamatProductSearchIrcGenericMessage m_CurSalamatProductSearchIrcGenericMessage;
		CSalamatSamadDeliveredSearchMessage m_CurSalamatSamadDeliveredSearchMessage;
		CSalamatProductSearchQuickCombinationMessage m_CurSalamatProductSearchQuickCombinationMessage;

		/// <summary>
		/// Exact body and reply of the latest SubscriptionCheckDeliver; on failure the reply holds
		/// the server error body instead of "ERROR".
		/// </summary>
		public string m_LastestCheckDeliverReq;
		public string m_LastestCheckDeliverRep;
	
		/// <summary>
		/// Trace of the last HTTP exchange; WebClientDownloaString updates only the URL and result,
		/// so the JSON keeps the previous upload's body.
		/// </summary>
		public string m_LastWebURL="";
		public string m_LastWebJSON="";
		public string m_LastWebResult="";
		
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


		/// <summary>
		/// Drops the old client, creates a new one with UTF-8 encoding and the given Content-type,
		/// and always returns "1". It must run before WebClientAddHeader or
		/// WebClientAddQueryString, which both use m_Client.
		/// </summary>
		public string PrepareWebClient(string Content_Type) 
		{
			m_Client=null;
			System.GC.Collect();
   
			m_Client=new WebClient();
			m_Client.Encoding=System.Text.Encoding.UTF8;
			m_Client.Headers["Content-type"]=Content_Type;

			return "1";
		}
		/// <summary>
		/// Adds to whatever header set the current m_Client has; returns "" in all cases.
		/// </summary>
		public string WebClientAddHeader(string sHeader,string sValue)
		{
			m_Client.Headers.Add(sHeader,sValue);	
			return "";
		}
		/// <summary>
		/// WebClient appends these pairs to the request URL when it sends.
		/// </summary>
		public string WebClientAddQueryString(string sName,string sValue)
		{
			m_Client.QueryString.Add(sName,sValue);	
			return "";
		}

		/// <summary>
		/// Relay endpoint used only when m_UseWraper is true.
		/// </summary>
		public string m_WraperURL="http://localhost:40288/api/WraperAPIUploadString";
		public bool m_UseWraper=false;

		
		/// <summary>
		/// Always returns 0; the settings apply to every later upload and download.
		/// </summary>
		public int SetWraperConfig(bool UseWraper,string sWraperURL) 
		{
			m_UseWraper=UseWraper;
			m_WraperURL=sWraperURL;
			return 0;
		}

		/// <summary>
		/// Relays one request through the wrapper endpoint. The headers, query string, target URL,
		/// content type, body and action name are packed into a CWraperParam, serialized as JSON
		/// and posted to m_WraperURL. The reply is either the literal "ERROR", passed through
		/// unchanged, or a JSON CWraperResult whose sResult becomes the return value; a reply that
		/// deserializes to null also becomes "ERROR". A WebException from the wrapper call is not
		/// caught here and propagates to WebClientUploadString or WebClientDownloaString.
		/// </summary>
		public string WebClientWraperUploadString(WebHeaderCollection hdr,NameValueCollection qry,string sURL,string ContentType,string json ,string sAction)
		{
			// SecurityProtocol is process-wide, so this setting affects every connection the
			// process opens, not just this client.
			System.Net.ServicePointManager.SecurityProtocol =
				SecurityProtocolType.Tls |
				SecurityProtocolType.Tls11 |
				SecurityProtocolType.Tls12;

			System.GC.Collect();
						
			WebClient wclnt;
			wclnt=new WebClient();
			wclnt.Encoding=System.Text.Encoding.UTF8;
			// This Content-type belongs to the envelope sent to the wrapper; the target's own
			// content type travels inside prm.ContentType.
			wclnt.Headers["Content-type"]="application/json";			

			CWraperParam prm=new CWraperParam();
			int i;
			string sKey;
			string sVal;

			// Header and query arrays stay unset when the collection is null, so they serialize as
			// null rather than as empty arrays.
			if (hdr!=null) 
			{
				prm.HederKey =new string[hdr.Count];
				prm.HederVal =new string[hdr.Count];

				for(i=0;i<hdr.Count;i++)
				{
					sKey=hdr.GetKey(i);
					// The collection's indexer returns all values stored under the key, so a
					// repeated header is sent to the wrapper as a single combined entry.
					sVal=hdr[sKey];
					prm.HederKey[i]=sKey;
					prm.HederVal[i]=sVal;
				}
			}

			if (qry!=null) 
			{
				prm.QueryKey =new string[qry.Count];
				prm.QueryVal =new string[qry.Count];

				for(i=0;i<qry.Count;i++)
				{
					sKey=qry.AllKeys[i];
					sVal=qry[sKey];
					prm.QueryKey[i]=sKey;
					prm.QueryVal[i]=sVal;
				}
			}

			prm.sJson=json;
			prm.sURL =sURL;
			prm.ContentType=ContentType;
			prm.sAction =sAction; //UploadString or DownloadString

			string sParam;
			
			sParam=JsonConvert.SerializeObject(prm);

			string res;

			res=wclnt.UploadString(this.m_WraperURL,sParam);

			if (res!="ERROR") 
			{
				CWraperResult result;
				result = JsonConvert.DeserializeObject<CWraperResult>(res);
				if (result!=null) 
				{
					res=result.sResult;
				}
				else 
				{
					res="ERROR";
				}

			}
			

			return res;
		}

		/// <summary>
		/// Posts json to sURL, either directly or through the wrapper, and records URL, body and
		/// result for the GetLastWeb* getters. A WebException is stored in m_LastError and turned
		/// into "ERROR"; other exception types are not caught and reach the caller.
		/// </summary>
		public string WebClientUploadString(string sURL,string json) 
		{
			System.Net.ServicePointManager.SecurityProtocol =
				SecurityProtocolType.Tls |
				SecurityProtocolType.Tls11 |
				SecurityProtocolType.Tls12;
			
			string res;
			res="ERROR";

			// Cleared first so WebClientGetLastError never reports an error from an earlier
			// request after this one succeeds.
			m_LastError=null;
			try 
			{
				if (m_UseWraper) 
				{
					// The current m_Client headers and query string are forwarded, so in wrapper
					// mode the request still carries everything the caller added after
					// PrepareWebClient.
					res=WebClientWraperUploadString(m_Client.Headers,m_Client.QueryString,sURL,m_Client.Headers["Content-type"],json,"UploadString");
				}
				else 
				{
					res=m_Client.UploadString(sURL,json);
				}
			}
			catch (System.Net.WebException ex) 
			{
				m_LastError=ex;
				res="ERROR";
			}

			m_LastWebURL=sURL;
			m_LastWebJSON=json;
			m_LastWebResult=res;

			return res;
		}

		/// <summary>
		/// Same flow as WebClientUploadString but issues a GET, or the wrapper action
		/// "DownloadString" with an empty body.
		/// </summary>
		public string WebClientDownloaString(string sURL)
		{
			System.Net.ServicePointManager.SecurityProtocol =
				SecurityProtocolType.Tls |
				SecurityProtocolType.Tls11 |
				SecurityProtocolType.Tls12;
			string res;
			res="ERROR";

			m_LastError=null;
			try 
			{
				if (m_UseWraper) 
				{
					res=WebClientWraperUploadString(m_Client.Headers,m_Client.QueryString,sURL,m_Client.Headers["Content-type"],"","DownloadString");
				}
				else 
				{
					res=m_Client.DownloadString(sURL);
				}
			}
			catch (WebException ex) 
			{
				m_LastError=ex;
				res="ERROR";
			}

			m_LastWebURL=sURL;
			m_LastWebResult=res;

			return res;
		}

		/// <summary>
		/// Returns the body of the failed response: "" when no error is stored or when the failure
		/// had no HTTP response (for example a connection failure), and "UnknownError" when reading
		/// the body throws.
		/// </summary>
		public string WebClientGetLastError() 
		{
			string res;
			res="";

			if (m_LastError==null) {return "";}
			if (m_LastError.Response!=null) 
			{
				try 
				{
				using(var stream = m_LastError.Response.GetResponseStream())
				using(var reader = new StreamReader(stream))
				{
					res= reader.ReadToEnd();
				}
				}
				catch 
				{
					res="UnknownError";
				}
			}
			return res;
		}
		/// <summary>
		/// An explicit URL wins; otherwise the path is appended to m_BaseURL. For example ("",
		/// "/auth/token/fetch") gives m_BaseURL followed by "/auth/token/fetch".
		/// </summary>
		public string GetFullURL(string sSuggested,string sAdditional) 
		{
			if ((sSuggested!=null)&&(sSuggested!="")) 
			{
				return sSuggested;
			}
			else 
			{
				return m_BaseURL + sAdditional;
			}
		}

		/// <summary>
		/// Stores the connection settings for all later requests.
		/// </summary>
		public void SetParameters(
			string BaseURL,
			string terminalId,
			string username,
			string password,
			string cpartyUsername,
			string cpartyPassword,
			string ClientIPAddress,
			string ClientAgentInfo) 
		{

			// The comparison must run before the assignments below; if any setting differs from
			// the stored one, the cached token and sessions are dropped so the next request
			// fetches new ones under the new settings.
			if ((m_BaseURL!=BaseURL)||							
				(m_terminalId!=terminalId)||
				(m_username!=username)||
				(m_password!=password)||
				(m_cpartyUsername!=cpartyUsername)||
				(m_cpartyPassword!=cpartyPassword)||
				(m_ClientIPAddress!=ClientIPAddress)||
				(m_ClientAgentInfo!=ClientAgentInfo)
				) 
			{
				m_TokenMsg=null;
				m_SessionCpartyMessage=null;
				m_SessionCitizenMessage=null;
				m_SessionCpartyOtpMessage=null;
				m_CurPrescriptionMessage=null;
			}

			m_BaseURL=BaseURL;
			m_terminalId=terminalId;
			m_username=username;
			m_password=password;
			m_cpartyUsername=cpartyUsername;
			m_cpartyPassword=cpartyPassword;
			m_ClientIPAddress=ClientIPAddress;
			m_ClientAgentInfo=ClientAgentInfo;

		}


		/// <summary>
		/// Returns "" when no counterparty session has been opened.
		/// </summary>
		public string GetSessionCpartyID() 
		{
			if (m_SessionCpartyMessage==null) {return "";}
			if (m_SessionCpartyMessage.info==null) {return "";}
			return m_SessionCpartyMessage.info.sessionId;
		}

		/// <summary>
		/// Serializes the cached session so a host can save it and later restore it with
		/// SetSessionCpartyJSON without opening a new session.
		/// </summary>
		public string GetSessionCpartyJSON() 
		{
			return JsonConvert.SerializeObject(m_SessionCpartyMessage);
		}

		/// <summary>
		/// Restores a saved counterparty session and returns its id; the "ERROR" sentinel is passed
		/// back unchanged and leaves the cached session as it was.
		/// </summary>
		public string SetSessionCpartyJSON(string sSessionCpartyJSON) 
		{
			
			if (sSessionCpartyJSON!="ERROR") 
			{
				m_SessionCpartyMessage = JsonConvert.DeserializeObject<CSalamatSessionCpartyMessage>(sSessionCpartyJSON);
				return m_SessionCpartyMessage.info.sessionId;
			}
			else 
			{
				return sSessionCpartyJSON;
			}
		}

	
		/// <summary>
		/// Opens the counterparty session. It first ensures a token exists and returns TokenFetch's
		/// error text if none can be had, then posts the escaped counterparty username and
		/// password. When the reply flags two-step login, a modal OtpForm collects the code and
		/// SessionCpartyOtpCheck verifies it. On an HTTP failure it retries once with the username
		/// rewritten to the Persian character form before returning the server error body.
		/// </summary>
		public string SessionCpartyOpen(string sURL) 
		{
			string sPersianYaUsername;	//having persian ya or not this is just guessing not perfect
			sPersianYaUsername= m_cpartyUsername.Replace('ي','ی');
			
			// If the fetch fails, m_TokenMsg stays null and the fetch's return value, the server
			// error body, is returned as this call's result.
			if (m_TokenMsg==null) {string sToken=this.TokenFetch(""); if (m_TokenMsg==null) {return sToken;}}
			if (m_TokenMsg.info==null) {this.TokenFetch("");}

			// On the retry below, sURL is already a full URL, so GetFullURL returns it unchanged.
			sURL = GetFullURL(sURL,"/auth/session/cparty/open");

			string json=""; 
			json = "{\"cpartyUsername\":";
			json = json + JsonConvert.ToString(this.m_cpartyUsername);
			json = json + ",\"cpartyPassword\":";
			json = json + JsonConvert.ToString(this.m_cpartyPassword);
			json = json + "}";

			PrepareWebClient("application/json");

			m_Client.Encoding=System.Text.Encoding.UTF8;
			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			string result;
			result =  WebClientUploadString(sURL,json);

			// Cleared before parsing so a failed open never leaves the previous session in place.
			m_SessionCpartyMessage=null;

			if (result!="ERROR") 
			{
				m_SessionCpartyMessage = JsonConvert.DeserializeObject<CSalamatSessionCpartyMessage>(result);

				// The service sends isTwoStep as text, so it is compared case-insensitively
				// against "true".
				if (m_SessionCpartyMessage.info.isTwoStep.ToLower()=="true") 
				{
					//check OTP
					OtpForm n=new OtpForm();
					n.TelNumTx.Text=m_SessionCpartyMessage.info.cellPhone;
					n.partnerNameTx.Text=m_SessionCpartyMessage.info.partnerName;

					// On cancel, the first-step message stays cached with its unverified
					// sessionId, and its resMessage gets a fixed Persian-language note appended
					// before being returned as JSON.
					if (n.ShowDialog() != DialogResult.OK)
					{
						m_SessionCpartyMessage.resMessage= m_SessionCpartyMessage.resMessage + " . خطا در احراز هویت دو مرحله ای";
						return JsonConvert.SerializeObject(m_SessionCpartyMessage);
					}

					// The OTP check uses the sessionId already stored in m_SessionCpartyMessage,
					// so that message has to be set before this call.
					this.SessionCpartyOtpCheck(n.OtpCodeTx.Text);
					if (m_SessionCpartyOtpMessage==null) 
					{
						m_SessionCpartyMessage.resMessage= m_SessionCpartyMessage.resMessage + " . خطا در احراز هویت دو مرحله ای";
						return JsonConvert.SerializeObject(m_SessionCpartyMessage);
					}
					else 
					{
						m_SessionCpartyMessage.resMessage= m_SessionCpartyMessage.resMessage + " .تایید احراز هویت دو مرحله ای";
						// Later requests take their cpartySessionId from m_SessionCpartyMessage,
						// so the id returned by the OTP check replaces the first-step id here.
						m_SessionCpartyMessage.info.sessionId =m_SessionCpartyOtpMessage.info.sessionId;
						return JsonConvert.SerializeObject(m_SessionCpartyMessage);
					}
				}
				else
				{
					return result;
				}
			}
			else 
			{
				// Retry happens at most once: after the assignment, m_cpartyUsername equals its
				// Persian-form copy, so a second failure takes the else branch. A name with no
				// Arabic-form character fails on the first try.
				if (m_cpartyUsername!=sPersianYaUsername) 
				{
					m_cpartyUsername=sPersianYaUsername;
					return SessionCpartyOpen(sURL);
				}
				else 
				{
					return WebClientGetLastError();
				}
			}
		}

		/// <summary>
		/// Joins the access nodes with newlines; the loop puts a newline before each item and Trim
		/// removes the leading one, so ["A","B"] becomes "A", newline, "B".
		/// </summary>
		public string SessionCpartyAccessNodes() 
		{
			if (m_SessionCpartyMessage==null) {return "";}
			if (m_SessionCpartyMessage.info==null) {return "";}
			if (m_SessionCpartyMessage.info.accessNodes==null) {return "";}

			string temp;
			temp="";
			for(int i=0;i<m_SessionCpartyMessage.info.accessNodes.Length;i++) 
			{
				temp=temp + Environment.NewLine + m_SessionCpartyMessage.info.accessNodes[i];
			}
			temp=temp.Trim();
			return temp;
		}
		public string SessionCpartyAdditionalProperties() 
		{
			if (m_SessionCpartyMessage==null) {return "";}
			if (m_SessionCpartyMessage.info==null) {return "";}
			if (m_SessionCpartyMessage.info.additionalProperties==null) {return "";}

			string temp;
			temp="";
			for(int i=0;i<m_SessionCpartyMessage.info.additionalProperties.Length;i++) 
			{
				temp=temp + Environment.NewLine + m_SessionCpartyMessage.info.additionalProperties[i];
			}
			temp=temp.Trim();
			return temp;
		}
		/// <summary>
		/// Each line is "name:noMedicalSystem" for one license, joined and trimmed as in
		/// SessionCpartyAccessNodes.
		/// </summary>
		public string SessionCpartyPartyLicenses() 
		{
			if (m_SessionCpartyMessage==null) {return "";}
			if (m_SessionCpartyMessage.info==null) {return "";}
			if (m_SessionCpartyMessage.info.contractingPartyLicense==null) {return "";}

			string temp;
			temp="";
			for(int i=0;i<m_SessionCpartyMessage.info.contractingPartyLicense.Length;i++) 
			{
				temp=temp + Environment.NewLine + m_SessionCpartyMessage.info.contractingPartyLicense[i].name +":" + m_SessionCpartyMessage.info.contractingPartyLicense[i].noMedicalSystem;
			}
			temp=temp.Trim();
			return temp;
		}

		public string GetSessionCitizenJSON() 
		{
			return JsonConvert.SerializeObject(m_SessionCitizenMessage);
		}

		/// <summary>
		/// Restores a saved citizen session and returns its citizenSessionId; "ERROR" is passed
		/// back unchanged.
		/// </summary>
		public string SetSessionCitizenJSON(string sSetSessionCitizenJSON) 
		{
			if (sSetSessionCitizenJSON!="ERROR") 
			{
				m_SessionCitizenMessage =JsonConvert.DeserializeObject<CSalamatSessionCitizenMessage>(sSetSessionCitizenJSON);
				return m_SessionCitizenMessage.info.citizenSessionId;
			}
			else 
			{
				return sSetSessionCitizenJSON;
			}
		}

		/// <summary>
		/// Assumes the cached message has info; returns "" only when no citizen session is cached.
		/// </summary>
		public string GetSessionCitizenID() 
		{
			if (m_SessionCitizenMessage!=null) 
			{
				return m_SessionCitizenMessage.info.citizenSessionId;
			}
			else 
			{
	
				return "";
			}
		}

		/// <summary>
		/// Sends a cellphone change for a citizen session and returns the raw reply or the error
		/// body; nothing is cached.
		/// </summary>
		public string CitizenCellphoneChange(string citizenSessionId,string newCellPhone,string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}

			sURL = GetFullURL(sURL,"/citizen/cellphone/change");

			// citizenSessionId and newCellPhone are placed between quotes as-is, without JSON
			// escaping.
			string json=""; 
			json = "{\"cpartySessionId\":\"";
			json = json + m_SessionCpartyMessage.info.sessionId;
			json = json + "\",\"citizenSessionId\":\"";
			json = json + citizenSessionId;
			json = json + "\",\"newCellPhone\":\"";
			json = json + newCellPhone;
			json = json + "\"}";
			
			PrepareWebClient("application/json");		
			m_Client.Encoding=System.Text.Encoding.UTF8;
			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			string result;
			result =  WebClientUploadString(sURL,json);


			if (result!="ERROR") 
			{
				return result;
			}
			else 
			{
				return WebClientGetLastError();
			}
		}

		/// <summary>
		/// Opens a citizen session for a national number, escaped through JsonConvert.ToString. The
		/// parsed reply is cached for GetSessionCitizenID and GetSessionCitizenJSON, and when
		/// sFile2Save is given, the member photo is decoded and written to that path. The raw reply
		/// JSON is returned in either case.
		/// </summary>
		public string SessionCitizenOpen(string nationalNumber,string sFile2Save,string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}

			sURL = GetFullURL(sURL,"/auth/session/citizen/open");

			string json=""; 
			json = "{\"cpartySessionId\":\"";
			json = json + m_SessionCpartyMessage.info.sessionId;
			json = json + "\",\"nationalNumber\":";
			json = json + JsonConvert.ToString(nationalNumber);
			json = json + "}";
			
			PrepareWebClient("application/json");		
			m_Client.Encoding=System.Text.Encoding.UTF8;
			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			string result;
			result =  WebClientUploadString(sURL,json);

			// Cleared before parsing, so a failed open leaves no citizen session cached.
			m_SessionCitizenMessage=null;

			if (result!="ERROR") 
			{
				m_SessionCitizenMessage=JsonConvert.DeserializeObject<CSalamatSessionCitizenMessage>(result);

				if ((m_SessionCitizenMessage!=null)&&(sFile2Save!=null)&&(sFile2Save!="")) 
				{
					if (m_SessionCitizenMessage.info.memberImage!=null) 
					{
						try 
						{
							string s64;
							s64=m_SessionCitizenMessage.info.memberImage;

							int iPos;
							// The image is a data URI; decoding starts just past the "base64,"
							// marker. If the marker is missing, IndexOf gives -1 and decoding
							// starts at index 6 of the raw string.
							iPos=s64.IndexOf("base64,")+7; //base64 is 6 bytes and ',' is one bytes
							byte[] bb=System.Convert.FromBase64String(s64.Substring(iPos));
							using (MemoryStream ms = new MemoryStream(bb, 0, bb.Length)) 
							{
								// Any decoding or save failure lands in the empty catch below, so
								// the image is simply not written and the reply is still returned.
								Bitmap bitmap=new Bitmap(ms, true);
								bitmap.Save(sFile2Save);
								bitmap.Dispose();
								System.GC.Collect();
							}
						}
						catch 
						{
						}
					}
				}
				return result;
			}
			else 
			{
				return WebClientGetLastError();
			}
		}
		/// <summary>
		/// Always posts to the default OTP path under m_BaseURL and needs m_SessionCpartyMessage
		/// already set by the first login step. A successful parse sets m_SessionCpartyOtpMessage,
		/// which SessionCpartyOpen tests for null.
		/// </summary>
		public string SessionCpartyOtpCheck(string otp) 
		{
			string sURL = GetFullURL("","/auth/session/cparty/otp/check");

			string json=""; 
			json = "{\"cpartySessionId\":\"";
			json = json + m_SessionCpartyMessage.info.sessionId;
			json = json + "\",\"otp\":";
			// The OTP goes into the body unquoted, so it must be numeric text to form valid JSON.
			json = json + otp ;
			json = json + "}";
			
			PrepareWebClient("application/json");		
			m_Client.Encoding=System.Text.Encoding.UTF8;
			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 
			
			string result;
			result=  WebClientUploadString(sURL,json);

			m_SessionCpartyOtpMessage=null;

			if (result!="ERROR") 
			{
				m_SessionCpartyOtpMessage=JsonConvert.DeserializeObject<CSalamatSessionCpartyOtpMessage>(result);
				return result;
			}
			else 
			{
				return WebClientGetLastError();
			}

		
		}
		/// <summary>
		/// Restores a saved token reply and returns the token string; "ERROR" clears the cached
		/// token and is returned unchanged.
		/// </summary>
		public string TokenSet(string sTokenJSON) 
		{
			m_TokenMsg=null;
			if (sTokenJSON!="ERROR") 
			{
				m_TokenMsg = JsonConvert.DeserializeObject<CSalamatTokenMessage>(sTokenJSON);
				return m_TokenMsg.info.token;
			}
			else 
			{
				return sTokenJSON;
			}

		}

		/// <summary>
		/// Requests a token with only the Content-type header, since no token exists yet. On
		/// success it returns the token string, not the reply JSON; on failure it returns the
		/// server error body and leaves m_TokenMsg null.
		/// </summary>
		public string TokenFetch(string sURL) 
		{
			sURL = GetFullURL(sURL,"/auth/token/fetch");

			string json=""; 
			json = "{\"terminalId\":";
			// terminalId is inserted without quotes, so it must be numeric text to produce valid
			// JSON.
			json = json + this.m_terminalId;
			json = json + ",\"username\":";
			json = json + JsonConvert.ToString(this.m_username);
			json = json + ",\"password\":";
			json = json + JsonConvert.ToString(this.m_password);
			json = json + "}";
			
			PrepareWebClient("application/json");

			string result;
			result =  WebClientUploadString(sURL,json);

			m_TokenMsg=null;

			if (result!="ERROR") 
			{
				m_TokenMsg = JsonConvert.DeserializeObject<CSalamatTokenMessage>(result);

				return GetToken();
			}
			else 
			{
				return WebClientGetLastError();
			}
		}
		/// <summary>
		/// An empty result is still sent as the "token" header by the request methods.
		/// </summary>
		public string GetToken() 
		{
			if (m_TokenMsg==null) {return "";}
			if (m_TokenMsg.info.token==null) {return "";}
			return m_TokenMsg.info.token;
		}

		public string GetTokenJSON() 
		{
			return JsonConvert.SerializeObject(m_TokenMsg);
		}


		/// <summary>
		/// Fetches a prescription by print code within a citizen session and caches it for the
		/// GetCurPrescription* getters; returns the raw reply or the error body.
		/// </summary>
		public string PrescriptionFetchPrintcode(
			string citizenSessionId,
			string printCode,
			string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}

			sURL = GetFullURL(sURL,"/prescription/fetch/printcode");

			string json=""; 
			json = "{\"cpartySessionId\":\"";
			json = json + m_SessionCpartyMessage.info.sessionId;
			json = json + "\",\"citizenSessionId\":\"";
			json = json + citizenSessionId;
			json = json + "\",\"printCode\":\"";
			json = json + printCode;
			json = json + "\"}";
			
			PrepareWebClient("application/json");

			m_Client.Encoding=System.Text.Encoding.UTF8;
			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			string result;
			result =  WebClientUploadString(sURL,json);

			// Cleared first so the getters report an empty prescription after a failed fetch.
			m_CurPrescriptionMessage=null;


			if (result!="ERROR") 
			{
				m_CurPrescriptionMessage = JsonConvert.DeserializeObject<CSalamatPrescriptionMessage>(result);
				return result;
			}
			else 
			{
				return WebClientGetLastError();
			}


		}

		/// <summary>
		/// Number of subscription lines in the cached prescription, or 0 when nothing is cached.
		/// </summary>
		public int GetCurPrescription_Count() 
		{
			if (m_CurPrescriptionMessage==null) {return 0;}
			if (m_CurPrescriptionMessage.info==null) {return 0;}
			if (m_CurPrescriptionMessage.info.subscriptionInfos==null) {return 0;}
			return m_CurPrescriptionMessage.info.subscriptionInfos.GetLength(0);
		}

		/// <summary>
		/// Idx must lie between 0 and Count-1; this getter does no bounds check, and an
		/// out-of-range index throws.
		/// </summary>
		public string GetCurPrescription_item(int Idx) 
		{
			if (m_CurPrescriptionMessage==null) {return "";}
			if (m_CurPrescriptionMessage.info==null) {return "";}
			if (m_CurPrescriptionMessage.info.subscriptionInfos==null) {return "";}

			return JsonConvert.SerializeObject(m_CurPrescriptionMessage.info.subscriptionInfos[Idx]);
		}

		/// <summary>
		/// Sums numberOfDelivered over all deliveries of one line; for example deliveries of 2 and
		/// 1.5 give 3.5, and a line with no deliveries gives 0.
		/// </summary>
		public float GetCurPrescriptionDelivered_item(int Idx) 
		{
			float res=0;

			if (m_CurPrescriptionMessage==null) {return res;}
			if (m_CurPrescriptionMessage.info==null) {return res;}
			if (m_CurPrescriptionMessage.info.subscriptionInfos==null) {return res;}
			if (m_CurPrescriptionMessage.info.subscriptionInfos[Idx]==null) {return res;}
			if (m_CurPrescriptionMessage.info.subscriptionInfos[Idx].subscriptionDeliveredInfos==null) {return res;}
			if (m_CurPrescriptionMessage.info.subscriptionInfos[Idx].subscriptionDeliveredInfos.Length==0) {return res;}
			for(int i=0; i<m_CurPrescriptionMessage.info.subscriptionInfos[Idx].subscriptionDeliveredInfos.Length; i++) 
			{
				res=res+m_CurPrescriptionMessage.info.subscriptionInfos[Idx].subscriptionDeliveredInfos[i].numberOfDelivered;
			}
			return res;
		}

		/// <summary>
		/// Returns one field of line Idx as text, chosen by name; an unknown name returns "". Idx
		/// is not bounds-checked.
		/// </summary>
		public string GetCurPrescriptionDetailFieldIndex(int Idx,string sField) 
		{
			if (m_CurPrescriptionMessage==null) {return "";}
			if (m_CurPrescriptionMessage.info==null) {return "";}
			if (m_CurPrescriptionMessage.info.subscriptionInfos==null) {return "";}

			if (sField=="description") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].description;}
			if (sField=="numberOfRequest") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].numberOfRequest.ToString();}
			
			if (sField=="serviceDescription") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].serviceDescription;}
			if (sField=="serviceFullName") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].serviceFullName;}
			if (sField=="serviceInterfaceName") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].serviceInterfaceName;}
			if (sField=="serviceGenericCode") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].serviceGenericCode;}
			if (sField=="serviceNationalNumber") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].serviceNationalNumber;}
			if (sField=="serviceShortName") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].serviceShortName;}
			
			if (sField=="countOfReference") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].countOfReference.ToString();}
			
			// A null activeFrom falls through every later test and ends in the final return "".
			if (sField=="activeFrom") {if (m_CurPrescriptionMessage.info.subscriptionInfos[Idx].activeFrom!=null) {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].activeFrom.ToString();}}

			if (sField=="typeId") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].typeId.ToString();}

			if (sField=="ihioBasePrice") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].ihioBasePrice.ToString();}
			if (sField=="shape") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].shape;}

			if (sField=="consumptionInstruction") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].consumptionInstruction;}
			if (sField=="consumption") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].consumption;}
			if (sField=="consumptionSNOMEDCode") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].consumptionSNOMEDCode;}
			if (sField=="numberOfPeriod") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].numberOfPeriod;}

			if (sField=="status") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].status;}

			if (sField=="checkCode") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].checkCode;}
			if (sField=="bulkId") {return m_CurPrescriptionMessage.info.subscriptionInfos[Idx].bulkId.ToString();}

			// "totalDev" is computed rather than read: the sum from
			// GetCurPrescriptionDelivered_item.
			if (sField=="totalDev") {return this.GetCurPrescriptionDelivered_item(Idx).ToString();}  

			return "";
		}

		/// <summary>
		/// Asks the service whether one item may be delivered. The request is built as a typed
		/// object, so its string values are escaped on serialization. Both request and reply are
		/// kept for the _LastestReq and _LastestRep getters, and the parsed reply is cached. The
		/// raw reply JSON is what PrescriptionDeliverPrepareAddDetail and the CheckRes_* helpers
		/// expect as input.
		/// </summary>
		public string SubscriptionCheckDeliver(string	citizenSessionId		,
			string	trackingCode			,
			float	count					,
			string	nationalNumberIRC		,
			string	type					,
			string	description			,
			string	consumption			,
			string	consumptionInstruction	,
			double	numberOfPeriod			,
			bool	isOutOfPrescription		,
			string	referenceCheckCode		,
			string OtherCheckCodes		,
			string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}
			sURL = GetFullURL(sURL,"/subscription/check/deliver");

			string []OtherCheckCodeList=null;

			// Other check codes arrive as one comma-separated string: "A,B" becomes two
			// otherServices entries with checkCode A and B, and "A,,B" gives three, the middle one
			// with an empty check code.
			if ((OtherCheckCodes!=null)&&(OtherCheckCodes!=""))
			{
				OtherCheckCodeList= OtherCheckCodes.Split(',');
			}



			CSalamatSubscriptionCheckDeliverParam json=new CSalamatSubscriptionCheckDeliverParam();
			 
			json.cpartySessionId  =		 m_SessionCpartyMessage.info.sessionId;
			json.citizenSessionId =		 citizenSessionId;
			json.trackingCode     =		 trackingCode;
			json.subInfoWrapper   =		 new CSalamatSubscriptionCheckDeliverParamSubInfoWrapper();
			 
			json.subInfoWrapper.service					=new CSalamatSubscriptionCheckDeliverParamSubInfoWrapperService();
			// Starts as a zero-length array, so the body always carries an otherServices list,
			// empty when no other codes are given.
			json.subInfoWrapper.otherServices			=new CSalamatSubscriptionCheckDeliverParamSubInfoWrapperOtherService[0];

			//++++++++++++++++++Other+++++++++++++++++++
			if ((OtherCheckCodeList!=null)&&(OtherCheckCodeList.Length!=0))
			{
				json.subInfoWrapper.otherServices			=new CSalamatSubscriptionCheckDeliverParamSubInfoWrapperOtherService[OtherCheckCodeList.Length];
				for (int i=0;i<OtherCheckCodeList.Length;i++) 
				{
					json.subInfoWrapper.otherServices[i]			=new CSalamatSubscriptionCheckDeliverParamSubInfoWrapperOtherService();
					json.subInfoWrapper.otherServices[i].checkCode=OtherCheckCodeList[i];
				}
			}
			//-=-=-=-=-=-=-=-=-=Other=-=-=-=-=-=-=-=-=-=-=-=

			//++++++++++++++++++++Service++++++++++++++++++++++
			json.subInfoWrapper.service.count				=		count					;
			json.subInfoWrapper.service.nationalNumber		=		nationalNumberIRC		;
			json.subInfoWrapper.service.type					=		type					;
			json.subInfoWrapper.service.description			=		description				;
			json.subInfoWrapper.service.consumption			=		consumption				;
			json.subInfoWrapper.service.consumptionInstruction=		consumptionInstruction	;
			// The body carries numberOfPeriod as float, so the double argument is narrowed here.
			json.subInfoWrapper.service.numberOfPeriod		=		(float) numberOfPeriod			;
			json.subInfoWrapper.service.isOutOfPrescription		=		isOutOfPrescription	;
			json.subInfoWrapper.service.referenceCheckCode	=		referenceCheckCode		;
			//-=-=-=-=-=-=-=-=-=-=-=-=-=-Service-=-=-=-=-=-=-=-=-=-=-=-=

			m_LastestCheckDeliverReq =JsonConvert.SerializeObject(json);

			PrepareWebClient("application/json");

			m_Client.Encoding=System.Text.Encoding.UTF8;
			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			m_LastestCheckDeliverRep =  this.WebClientUploadString(sURL,m_LastestCheckDeliverReq);

			m_CurSubscriptionCheckDeliverMessage=null;

			if (m_LastestCheckDeliverRep!="ERROR") 
			{
				m_CurSubscriptionCheckDeliverMessage = JsonConvert.DeserializeObject<CSalamatSubscriptionCheckDeliverMessage>(m_LastestCheckDeliverRep);
				return m_LastestCheckDeliverRep;
			}
			else 
			{
				// On failure the stored reply becomes the server error body, so
				// SubscriptionCheckDeliver_LastestRep never shows "ERROR".
				m_LastestCheckDeliverRep= WebClientGetLastError();
				return m_LastestCheckDeliverRep;
			}
		}

		public string SubscriptionCheckDeliver_LastestReq() {return m_LastestCheckDeliverReq; }
		public string SubscriptionCheckDeliver_LastestRep() {return m_LastestCheckDeliverRep; }	

		/// <summary>
		/// The CheckRes_* helpers parse the reply string they are given rather than the cached
		/// message, so any saved reply can be inspected. Each returns "" when the needed part is
		/// missing.
		/// </summary>
		public string CheckRes_Calculated(string sSubscriptionCheckDeliverMessage)
		{
			CSalamatSubscriptionCheckDeliverMessage CurSubscriptionCheckDeliverMessage;
			CurSubscriptionCheckDeliverMessage=JsonConvert.DeserializeObject<CSalamatSubscriptionCheckDeliverMessage>(sSubscriptionCheckDeliverMessage);

			if (CurSubscriptionCheckDeliverMessage==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.priceInfo==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.priceInfo.calculated==null) {return "";}
			return 	 	JsonConvert.SerializeObject(CurSubscriptionCheckDeliverMessage.info.priceInfo.calculated);
		}


		public string CheckRes_TariffInfo(string sSubscriptionCheckDeliverMessage)
		{
			CSalamatSubscriptionCheckDeliverMessage CurSubscriptionCheckDeliverMessage;
			CurSubscriptionCheckDeliverMessage=JsonConvert.DeserializeObject<CSalamatSubscriptionCheckDeliverMessage>(sSubscriptionCheckDeliverMessage);

			if (CurSubscriptionCheckDeliverMessage==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.priceInfo==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.priceInfo.tariffInfo==null) {return "";}
			return 	 	JsonConvert.SerializeObject(CurSubscriptionCheckDeliverMessage.info.priceInfo.tariffInfo);
		}

		/// <summary>
		/// Each message becomes a "[type]text" line preceded by a newline; unlike
		/// SessionCpartyAccessNodes the result is not trimmed, so it starts with a newline.
		/// </summary>
		public string CheckRes_SnakeMessages(string sSubscriptionCheckDeliverMessage) 
		{
			CSalamatSubscriptionCheckDeliverMessage CurSubscriptionCheckDeliverMessage;
			CurSubscriptionCheckDeliverMessage=JsonConvert.DeserializeObject<CSalamatSubscriptionCheckDeliverMessage>(sSubscriptionCheckDeliverMessage);

			if (CurSubscriptionCheckDeliverMessage==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.message==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.message.snackMessage==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.message.snackMessage.Length==0) {return "";}

			string res;
			res="";

			for(int i=0;i<CurSubscriptionCheckDeliverMessage.info.message.snackMessage.Length;i++) 
			{
				res = res + Environment.NewLine + "[" + CurSubscriptionCheckDeliverMessage.info.message.snackMessage[i].type + "]" + CurSubscriptionCheckDeliverMessage.info.message.snackMessage[i].text;
			}

			return res;
		}
		public string CheckRes_InfoMessages(string sSubscriptionCheckDeliverMessage) 
		{
			CSalamatSubscriptionCheckDeliverMessage CurSubscriptionCheckDeliverMessage;
			CurSubscriptionCheckDeliverMessage=JsonConvert.DeserializeObject<CSalamatSubscriptionCheckDeliverMessage>(sSubscriptionCheckDeliverMessage);

			if (CurSubscriptionCheckDeliverMessage==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.message==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.message.infoMessage==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.message.infoMessage.Length==0) {return "";}

			string res;
			res="";

			for(int i=0;i<CurSubscriptionCheckDeliverMessage.info.message.infoMessage.Length;i++) 
			{
				res = res + Environment.NewLine + "[" + CurSubscriptionCheckDeliverMessage.info.message.infoMessage[i].type + "]" + CurSubscriptionCheckDeliverMessage.info.message.infoMessage[i].text;
			}
			return res;
		}

		public string CheckRes_PriceInfoMessages(string sSubscriptionCheckDeliverMessage) 
		{
			CSalamatSubscriptionCheckDeliverMessage CurSubscriptionCheckDeliverMessage;
			CurSubscriptionCheckDeliverMessage=JsonConvert.DeserializeObject<CSalamatSubscriptionCheckDeliverMessage>(sSubscriptionCheckDeliverMessage);

			if (CurSubscriptionCheckDeliverMessage==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.priceInfo==null) {return "";}
			return 	 	JsonConvert.SerializeObject(CurSubscriptionCheckDeliverMessage.info.priceInfo);
		}

		/// <summary>
		/// info.isAllowed is converted with ToString without a null check, unlike hasContract
		/// below.
		/// </summary>
		public string CheckRes_IsAllowed(string sSubscriptionCheckDeliverMessage) 
		{
			CSalamatSubscriptionCheckDeliverMessage CurSubscriptionCheckDeliverMessage;
			CurSubscriptionCheckDeliverMessage=JsonConvert.DeserializeObject<CSalamatSubscriptionCheckDeliverMessage>(sSubscriptionCheckDeliverMessage);

			if (CurSubscriptionCheckDeliverMessage==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info==null) {return "";}
			return 	 	CurSubscriptionCheckDeliverMessage.info.isAllowed.ToString();
		}

		public string CheckRes_HasContract(string sSubscriptionCheckDeliverMessage) 
		{
			CSalamatSubscriptionCheckDeliverMessage CurSubscriptionCheckDeliverMessage;
			CurSubscriptionCheckDeliverMessage=JsonConvert.DeserializeObject<CSalamatSubscriptionCheckDeliverMessage>(sSubscriptionCheckDeliverMessage);

			if (CurSubscriptionCheckDeliverMessage==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info.hasContract==null) {return "";}
			return 	 	CurSubscriptionCheckDeliverMessage.info.hasContract.ToString();
		}

		public string CheckRes_ShouldSendToEsalat(string sSubscriptionCheckDeliverMessage) 
		{
			CSalamatSubscriptionCheckDeliverMessage CurSubscriptionCheckDeliverMessage;
			CurSubscriptionCheckDeliverMessage=JsonConvert.DeserializeObject<CSalamatSubscriptionCheckDeliverMessage>(sSubscriptionCheckDeliverMessage);

			if (CurSubscriptionCheckDeliverMessage==null) {return "";}
			if (CurSubscriptionCheckDeliverMessage.info==null) {return "";}
			return 	 	CurSubscriptionCheckDeliverMessage.info.shouldSendToEsalat.ToString();
		}

		/// <summary>
		/// Asks for the price of a check code at a given base price. The body is serialized from a
		/// typed object, so every value is escaped; the parsed reply is cached and the raw reply is
		/// returned.
		/// </summary>
		public string SubscriptionCheckDeliverPrice(	string citizenSessionId,
			string trackingCode,
			string checkCode,
			int basePrice,
			string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}
			sURL = GetFullURL(sURL,"/subscription/check/deliver/price");

			string json;
			json = JsonConvert.SerializeObject(new CSalamatSubscriptionCheckDeliverPriceParam()
			{
				cpartySessionId	= m_SessionCpartyMessage.info.sessionId ,
				checkCode			= checkCode						,
				citizenSessionId	= citizenSessionId				,
				trackingCode		= trackingCode					,
				basePrice			= basePrice						
			});

			PrepareWebClient("application/json");
			m_Client.Encoding=System.Text.Encoding.UTF8;
			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			string result;
			result =  WebClientUploadString(sURL,json);

			m_CurSubscriptionCheckDeliverPriceMessage=null;

			if (result!="ERROR") 
			{
				m_CurSubscriptionCheckDeliverPriceMessage = JsonConvert.DeserializeObject<CSalamatSubscriptionCheckDeliverPriceMessage>(result);
				return result;
			}
			else 
			{
				return WebClientGetLastError();
			}
		}

		/// <summary>
		/// Posts a reactivation for a check code and uId. On success it returns only the serialized
		/// info part of the reply, not the whole reply. It shares
		/// m_CurSubscriptionInqueryUidMessage with SubscriptionInqueryUid.
		/// </summary>
		public string SubscriptionReactiveUid(string citizenSessionId,string checkCode,int count,string uId,string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}
			sURL = GetFullURL(sURL,"/subscription/reactive/uid");

			PrepareWebClient("application/json");

			m_Client.Encoding=System.Text.Encoding.UTF8;
			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			string json;
			// count is written as a bare number; the other values are placed between quotes
			// without escaping.
			json ="{\"cpartySessionId\":\""	+ m_SessionCpartyMessage.info.sessionId + "\"" + 
				",\"citizenSessionId\":\""	+ citizenSessionId + "\"" + 
				",\"checkCode\":\""			+ checkCode + "\"" + 
				",\"count\":"				+ count.ToString() + 
				",\"uId\":\""				+ uId + "\"}";

			
			string result;
			result =  WebClientUploadString(sURL,json);

			m_CurSubscriptionInqueryUidMessage=null;

			if (result!="ERROR") 
			{
				m_CurSubscriptionInqueryUidMessage = JsonConvert.DeserializeObject<CSalamatSubscriptionInqueryUidMessage>(result);
				return JsonConvert.SerializeObject(m_CurSubscriptionInqueryUidMessage.info);
			}
			else 
			{
				return WebClientGetLastError();
			}
		}

		/// <summary>
		/// Same request shape and return rule as SubscriptionReactiveUid, sent to the inquiry path.
		/// </summary>
		public string SubscriptionInqueryUid(string citizenSessionId,string checkCode,int count,string uId,string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}
			sURL = GetFullURL(sURL,"/subscription/inquery/uid");

			PrepareWebClient("application/json");

			m_Client.Encoding=System.Text.Encoding.UTF8;
			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			string json;
			json ="{\"cpartySessionId\":\""+ m_SessionCpartyMessage.info.sessionId + "\"" + 
				 ",\"citizenSessionId\":\""+ citizenSessionId + "\"" + 
				 ",\"checkCode\":\""+ checkCode + "\"" + 
				 ",\"count\":"+ count.ToString() + 
				 ",\"uId\":\""+ uId + "\"}";

			string result;
			result =  WebClientUploadString(sURL,json);

			m_CurSubscriptionInqueryUidMessage=null;

			if (result!="ERROR") 
			{
				m_CurSubscriptionInqueryUidMessage = JsonConvert.DeserializeObject<CSalamatSubscriptionInqueryUidMessage>(result);
				return JsonConvert.SerializeObject(m_CurSubscriptionInqueryUidMessage.info);
			}
			else 
			{
				return WebClientGetLastError();
			}
		}

		
		/// <summary>
		/// Starts a new delivery with items empty subscription slots. Every slot from 0 to items-1
		/// should be filled by PrescriptionDeliverPrepareAddDetail before PrescriptionDeliver, or
		/// the unfilled slots serialize as null.
		/// </summary>
		public string PrescriptionDeliverPrepare(int items)
		{
			m_SendPres=null;
			System.GC.Collect();
			m_SendPres=new  CSalamatPrescriptionDeliverParam();
			m_SendPres.subscriptions=new CSalamatSubscriptions[items];
			return JsonConvert.SerializeObject(m_SendPres);
		}

		/// <summary>
		/// Fills slot index with the checkCode taken from a SubscriptionCheckDeliver reply and with
		/// optional uId and count pairs. It returns the whole delivery request as JSON so far.
		/// index must be within the size given to PrescriptionDeliverPrepare.
		/// </summary>
		public string PrescriptionDeliverPrepareAddDetail(int index,string sSubscriptionCheckDeliverMessage, string uIds, string counts)
		{
			CSalamatSubscriptionCheckDeliverMessage CurSubscriptionCheckDeliverMessage;

			CurSubscriptionCheckDeliverMessage=JsonConvert.DeserializeObject<CSalamatSubscriptionCheckDeliverMessage>(sSubscriptionCheckDeliverMessage);

			m_SendPres.subscriptions[index]=new  CSalamatSubscriptions();
			m_SendPres.subscriptions[index].checkCode=CurSubscriptionCheckDeliverMessage.info.checkCode;
			
			m_SendPres.subscriptions[index].uIds=new CSalamatSubscriptionsInqueryUid[0];
			// When uIds is given, counts must be given too, because it is split as a list running
			// parallel to the uIds.
			if (uIds!=null) 
			{
				string[] uIdList;
				uIdList= uIds.Split(',');

				string[] qtyList;
				qtyList= counts.Split(',');

				m_SendPres.subscriptions[index].uIds=new CSalamatSubscriptionsInqueryUid[uIdList.Length];

				for(int i=0;i<uIdList.Length;i++) 
				{
					// Empty uId entries are skipped and their slots left null, to be removed
					// below.
					if (uIdList[i]!="") 
					{
						m_SendPres.subscriptions[index].uIds[i]=new CSalamatSubscriptionsInqueryUid();

						m_SendPres.subscriptions[index].uIds[i].uId=uIdList[i];
						// The "0" prefix turns an empty or missing count into 0 and leaves digits
						// unchanged: "5" becomes "05", which is 5. A count with non-digit text
						// makes Convert throw a FormatException. For example uIds "U1,,U2" with
						// counts "3,,4" yields U1 with 3 and U2 with 4.
						m_SendPres.subscriptions[index].uIds[i].count=Convert.ToInt32("0" + (i<qtyList.Length ? qtyList[i] : ""));
					}
				}
				// Removes the null slots left by empty uIds, so the array holds only real entries.
				m_SendPres.subscriptions[index].uIds=Array.FindAll(m_SendPres.subscriptions[index].uIds,u => u!=null);
			}

			return JsonConvert.SerializeObject(m_SendPres);
		}


		/// <summary>
		/// Completes m_SendPres with the session ids and print code and posts it.
		/// PrescriptionDeliverPrepare must have run first, since m_SendPres is used here without a
		/// null check. The object is kept after sending so PrescriptionDeliver_LatestSend returns
		/// exactly what was sent.
		/// </summary>
		public string PrescriptionDeliver(
			string citizenSessionId,
			string printCode,
			string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}
			sURL = GetFullURL(sURL,"/prescription/deliver/confirm");

			PrepareWebClient("application/json");

			m_Client.Encoding=System.Text.Encoding.UTF8;
			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			m_SendPres.cpartySessionId		=	m_SessionCpartyMessage.info.sessionId;
			m_SendPres.citizenSessionId	=	citizenSessionId;
			m_SendPres.printCode			=	printCode;

			string json1;
			json1=JsonConvert.SerializeObject(m_SendPres);


			string result;
			result =  WebClientUploadString(sURL,json1);

			// Cleared first so a failed delivery leaves no earlier reply cached.
			m_SendPresMessage=null;

			if (result!="ERROR") 
			{
				m_SendPresMessage = JsonConvert.DeserializeObject<CSalamatPrescriptionDeliverMessage>(result);
				return result;
			}
			else 
			{
				return WebClientGetLastError();
			}
		}


		public string PrescriptionDeliver_LatestSend()
		{
			return JsonConvert.SerializeObject(m_SendPres);
		}

		/// <summary>
		/// Builds "[type]text" lines, each preceded by a newline, from a delivery reply passed in;
		/// an empty message array gives "".
		/// </summary>
		public string PrescriptionDeliver_SnakeMessages(string SendPresMessageJSON) 
		{
			CSalamatPrescriptionDeliverMessage SendPresMessage;
			SendPresMessage= JsonConvert.DeserializeObject<CSalamatPrescriptionDeliverMessage>(SendPresMessageJSON);

			if (SendPresMessage==null) {return "";}
			if (SendPresMessage.info==null) {return "";}
			if (SendPresMessage.info.message==null) {return "";}
			if (SendPresMessage.info.message.snackMessage==null) {return "";}

			string res;
			res="";
			for(int i=0;i<SendPresMessage.info.message.snackMessage.Length;i++) 
			{
				res=res + Environment.NewLine + "[" +	SendPresMessage.info.message.snackMessage[i].type + "]" + SendPresMessage.info.message.snackMessage[i].text;
			}

			return res;
		}
		public string PrescriptionDeliver_InfoMessages(string SendPresMessageJSON) 
		{
			CSalamatPrescriptionDeliverMessage SendPresMessage;
			SendPresMessage= JsonConvert.DeserializeObject<CSalamatPrescriptionDeliverMessage>(SendPresMessageJSON);

			if (SendPresMessage==null) {return "";}
			if (SendPresMessage.info==null) {return "";}
			if (SendPresMessage.info.message==null) {return "";}
			if (SendPresMessage.info.message.infoMessage==null) {return "";}

			string res;
			res="";
			for(int i=0;i<SendPresMessage.info.message.infoMessage.Length;i++) 
			{
				res=res + Environment.NewLine + "[" +	SendPresMessage.info.message.infoMessage[i].type + "]" + SendPresMessage.info.message.infoMessage[i].text;
			}

			return res;
		}

		

		/// <summary>
		/// Deletes a delivered item by check code and returns the raw reply or the error body;
		/// nothing is cached.
		/// </summary>
		public string PrescriptionDeliveredDelete(
			string checkCode,
			string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}
			sURL = GetFullURL(sURL,"/prescription/delivered/delete");

			PrepareWebClient("application/json");

			m_Client.Encoding=System.Text.Encoding.UTF8;

			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			string json1;
			json1 = "{\"cpartySessionId\":\"" + this.m_SessionCpartyMessage.info.sessionId +"\"" +
				",\"checkCode\":\"" + checkCode + "\"}";

			string result;
			result =  WebClientUploadString(sURL,json1);
			if (result!="ERROR") 
			{
				return result;
			}
			else 
			{
				return WebClientGetLastError();
			}
		}

		/// <summary>
		/// Searches products by generic code and caches the result list for
		/// ProductSearchIrcGeneric_Count and _Item.
		/// </summary>
		public string ProductSearchIrcGeneric(
			string citizenSessionId,
			string genCode,
			string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}
			sURL = GetFullURL(sURL,"/product/search/irc/generic");

			PrepareWebClient("application/json");

			m_Client.Encoding=System.Text.Encoding.UTF8;

			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			string json1;
			json1 = "{\"cpartySessionId\":\"" + this.m_SessionCpartyMessage.info.sessionId +"\"" +
				",\"citizenSessionId\":\"" + citizenSessionId + "\"" + 
				",\"genCode\":\"" + genCode + "\"}";

			string result;
			result =  WebClientUploadString(sURL,json1);

			m_CurSalamatProductSearchIrcGenericMessage=null;

			if (result!="ERROR") 
			{
				m_CurSalamatProductSearchIrcGenericMessage = JsonConvert.DeserializeObject<CSalamatProductSearchIrcGenericMessage>(result);
				return result;
			}
			else 
			{
				return WebClientGetLastError();
			}
		}
		public int ProductSearchIrcGeneric_Count() 
		{
			if (m_CurSalamatProductSearchIrcGenericMessage==null) {return 0;}
			if (m_CurSalamatProductSearchIrcGenericMessage.info==null) {return 0;}
			return m_CurSalamatProductSearchIrcGenericMessage.info.Length;
		}
		/// <summary>
		/// Indexes past the end return "", but a negative idx is not checked and throws.
		/// </summary>
		public string ProductSearchIrcGeneric_Item( int idx) 
		{
			if (m_CurSalamatProductSearchIrcGenericMessage==null) {return "";}
			if (m_CurSalamatProductSearchIrcGenericMessage.info==null) {return "";}
			if (idx>=m_CurSalamatProductSearchIrcGenericMessage.info.Length) {return "";}
			return 	 	JsonConvert.SerializeObject(m_CurSalamatProductSearchIrcGenericMessage.info[idx]);
		}




		/// <summary>
		/// Searches delivered records for a national number over a date range. index and count are
		/// sent as bare numbers and the dates as quoted, unescaped text. The list is cached for
		/// SamadDeliveredSearch_Count and _Item.
		/// </summary>
		public string SamadDeliveredSearch(string nationalNumber,string fromDate,string toDate,int index,int count, string sURL)
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}
			sURL = GetFullURL(sURL,"/samad/delivered/search");

			PrepareWebClient("application/json");

			m_Client.Encoding=System.Text.Encoding.UTF8;

			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			string json1;
			json1 = "{"+
				"\"cpartySessionId\":\"" + this.m_SessionCpartyMessage.info.sessionId+"\"" +
				",\"nationalNumber\":" + JsonConvert.ToString(nationalNumber) +
				",\"fromDate\":\"" + fromDate+"\"" +
				",\"toDate\":\"" + toDate+"\"" +
				",\"index\":" + index.ToString() +
				",\"count\":" + count.ToString() +
				"}";

			string result;
			result =  WebClientUploadString(sURL,json1);

			m_CurSalamatSamadDeliveredSearchMessage=null;

			if (result!="ERROR") 
			{
				m_CurSalamatSamadDeliveredSearchMessage = JsonConvert.DeserializeObject<CSalamatSamadDeliveredSearchMessage>(result);
				return result;
			}
			else 
			{
				return WebClientGetLastError();
			}
		}
		public int SamadDeliveredSearch_Count() 
		{
			if (m_CurSalamatSamadDeliveredSearchMessage==null) {return 0;}
			if (m_CurSalamatSamadDeliveredSearchMessage.info==null) {return 0;}
			return m_CurSalamatSamadDeliveredSearchMessage.info.Length;
		}
		public string SamadDeliveredSearch_Item( int idx) 
		{
			if (m_CurSalamatSamadDeliveredSearchMessage==null) {return "";}
			if (m_CurSalamatSamadDeliveredSearchMessage.info==null) {return "";}
			if (idx>=m_CurSalamatSamadDeliveredSearchMessage.info.Length) {return "";}
			return 	 	JsonConvert.SerializeObject(m_CurSalamatSamadDeliveredSearchMessage.info[idx]);
		}




		/// <summary>
		/// Quick product search; only searchClause is escaped through JsonConvert.ToString. Up to
		/// maxResultCount is sent as a bare number, and the list is cached for the _Count and _Item
		/// getters.
		/// </summary>
		public string ProductSearchQuickCombination(
			string citizenSessionId,
			string searchClause,
			string productType,
			int maxResultCount,
			string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}

			sURL = GetFullURL(sURL,"/product/search/quick/combination");

			PrepareWebClient("application/json");

			m_Client.Encoding=System.Text.Encoding.UTF8;

			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 
	
			string json1;
			json1 = "{"+
				"\"cpartySessionId\":\"" + this.m_SessionCpartyMessage.info.sessionId+"\"" +
				",\"citizenSessionId\":\""	+ citizenSessionId + "\"" + 
				",\"searchClause\":"	+ JsonConvert.ToString(searchClause) + 
				",\"productType\":\""	+ productType + "\""+
				",\"maxResultCount\":"	+ maxResultCount.ToString() + 
				"}";


			string result;
			result =  WebClientUploadString(sURL,json1);

			m_CurSalamatProductSearchQuickCombinationMessage=null;

			if (result!="ERROR") 
			{
				m_CurSalamatProductSearchQuickCombinationMessage = JsonConvert.DeserializeObject<CSalamatProductSearchQuickCombinationMessage>(result);
				return result;
			}
			else 
			{
				return WebClientGetLastError();
			}
		}
		public int ProductSearchQuickCombination_Count() 
		{
			if (m_CurSalamatProductSearchQuickCombinationMessage==null) {return 0;}
			if (m_CurSalamatProductSearchQuickCombinationMessage.info==null) {return 0;}
			return m_CurSalamatProductSearchQuickCombinationMessage.info.Length;
		}
		public string ProductSearchQuickCombination_Item( int idx) 
		{
			if (m_CurSalamatProductSearchQuickCombinationMessage==null) {return "";}
			if (m_CurSalamatProductSearchQuickCombinationMessage.info==null) {return "";}
			if (idx>=m_CurSalamatProductSearchQuickCombinationMessage.info.Length) {return "";}
			return 	 	JsonConvert.SerializeObject(m_CurSalamatProductSearchQuickCombinationMessage.info[idx]);
		}



		/// <summary>
		/// Requests a printout for a check code and, when sFile2Save is given, writes the base64
		/// info.print bytes to that file. The raw reply JSON is returned either way.
		/// </summary>
		public string PrintDeliver(string checkCode,string sFile2Save,string sURL) 
		{
			if (m_SessionCpartyMessage==null) {string sOpen=this.SessionCpartyOpen(""); if (m_SessionCpartyMessage==null) {return sOpen;}}

			sURL = GetFullURL(sURL,"/print/deliver");

			PrepareWebClient("application/json");

			m_Client.Encoding=System.Text.Encoding.UTF8;

			WebClientAddHeader("terminalId",m_terminalId); 
			WebClientAddHeader("token",GetToken()); 
			WebClientAddHeader("clientIPAddress",m_ClientIPAddress); 
			WebClientAddHeader("clientAgentInfo",m_ClientAgentInfo); 

			string json1;
			json1 = "{\"cpartySessionId\":\"" + this.m_SessionCpartyMessage.info.sessionId +"\"" +
				",\"checkCode\":\"" + checkCode + "\"}";

			string result;
			result =  WebClientUploadString(sURL,json1);

			CSalamatPrintDeliverMessage result1;
			result1=null;

			if (result!="ERROR") 
			{
				result1 = JsonConvert.DeserializeObject<CSalamatPrintDeliverMessage>(result);
	
				if ((result1!=null)&&(sFile2Save!=null)&&(sFile2Save!="")) 
				{
					byte[] bb=System.Convert.FromBase64String(result1.info.print);
					// FileMode.CreateNew throws an IOException when the file already exists, and
					// nothing here catches it, so the caller receives the exception instead of the
					// reply.
					BinaryWriter bwnew = new BinaryWriter(File.Open(sFile2Save, FileMode.CreateNew));
					bwnew.Write(bb);
					bwnew.Flush();
					bwnew.Close();
				}
				return result;
			}
			else 
			{
				return WebClientGetLastError();
			}
		}

	}
}
