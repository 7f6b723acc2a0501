/*
 * Declares every operation the client offers: setting credentials and endpoints, opening a
 * contracting-party session and a citizen session, fetching a token, reading a prescription by
 * print code, checking and pricing each item, and delivering, deleting, searching and printing.
 * Almost every member takes and returns String, status results included, and most calls that reach
 * the network take an sURL next to their payload. Search results are read back through matching
 * _Count and _Item(int) members, not as arrays. GetLastWebURL, GetLastWebJSON and GetLastWebResult
 * take no arguments, so they read back strings the implementation keeps between calls.
 */
using System;

namespace JalnoRex
{
    public interface ISalamatInterface
    {
        String WebClientGetLastError();
        String PrepareWebClient(String Content_Type);
        String WebClientDownloaString(String sURL);
        String WebClientUploadString(String sURL, String json);
        void SetParameters(String BaseURL, String terminalId, String username, String password, String cpartyUsername, String cpartyPassword, String ClientIPAddress, String ClientAgentInfo);
        String GetFullURL(String sSuggested, String sAdditional);
        String GetSessionCpartyJSON();
        /// <summary>
        /// Each Get/Set…JSON pair moves a whole session in or out as one string, so the cparty and
        /// citizen sessions can be stored outside the object and set back later.
        /// </summary>
        String SetSessionCpartyJSON(String sSessionCpartyJSON);
        String SessionCpartyOpen(String sURL);
        String SessionCpartyAccessNodes();
        String SessionCpartyAdditionalProperties();
        String SessionCpartyPartyLicenses();
        String GetSessionCitizenJSON();
        String SetSessionCitizenJSON(String sSetSessionCitizenJSON);
        String SessionCitizenOpen(String nationalNumber, String sFile2Save, String sURL);
        String CitizenCellphoneChange(String citizenSessionId, String newCellPhone, String sURL);
        String GetSessionCpartyID();
        String GetSessionCitizenID();
        String SessionCpartyOtpCheck(String otp);
        String TokenSet(String sTokenJSON);
        String TokenFetch(String sURL);
        string GetToken();
        String GetTokenJSON();
        String PrescriptionFetchPrintcode(String citizenSessionId, String printCode, String sURL);
        int GetCurPrescription_Count();
        String GetCurPrescription_item(int Idx);
        float GetCurPrescriptionDelivered_item(int Idx);
        string GetCurPrescriptionDetailFieldIndex(int Idx, string sField);
        /// <summary>
        /// Takes the thirteen inputs of one item check. OtherCheckCodes is one String, while
        /// CSalamatSubscriptionCheckDeliverParamSubInfoWrapper holds an array of otherServices.
        /// numberOfPeriod arrives as a double, while that wrapper's service holds a float.
        /// </summary>
        string SubscriptionCheckDeliver(String citizenSessionId, String trackingCode, float count, String nationalNumberIRC, String type, String description, String consumption, String consumptionInstruction, double numberOfPeriod, Boolean isOutOfPrescription, String referenceCheckCode, String OtherCheckCodes, String sURL);
        String SubscriptionCheckDeliver_LastestReq();
        String SubscriptionCheckDeliver_LastestRep();
        /// <summary>
        /// Each CheckRes member takes a check-deliver message string. Their names line up with the
        /// fields of CSalamatSubscriptionCheckDeliver: its message arrays, isAllowed, hasContract,
        /// shouldSendToEsalat, and priceInfo's calculated and tariffInfo.
        /// </summary>
        String CheckRes_SnakeMessages(String sSubscriptionCheckDeliverMessage);
        String CheckRes_InfoMessages(String sSubscriptionCheckDeliverMessage);
        String CheckRes_PriceInfoMessages(String sSubscriptionCheckDeliverMessage);
        String CheckRes_IsAllowed(String sSubscriptionCheckDeliverMessage);
        String CheckRes_HasContract(String sSubscriptionCheckDeliverMessage);
        String CheckRes_ShouldSendToEsalat(String sSubscriptionCheckDeliverMessage);
        String CheckRes_Calculated(String sSubscriptionCheckDeliverMessage);
        String CheckRes_TariffInfo(String sSubscriptionCheckDeliverMessage);
        String SubscriptionCheckDeliverPrice(String citizenSessionId, String trackingCode, String checkCode, int basePrice, String sURL);
        String SubscriptionInqueryUid(String citizenSessionId, String checkCode, int count, string uId, String sURL);
        String SubscriptionReactiveUid(String citizenSessionId, String checkCode, int count, string uId, String sURL);
        /// <summary>
        /// PrescriptionDeliverPrepare takes an item count, and PrescriptionDeliverPrepareAddDetail
        /// takes an Int32 index, so details are placed by position. PrescriptionDeliver itself
        /// takes only the session, print code and URL, not the items. uIds and counts arrive as
        /// single strings, while CSalamatSubscriptions holds them as an array of uId/count pairs.
        /// </summary>
        String PrescriptionDeliverPrepare(int items);
        String PrescriptionDeliverPrepareAddDetail(Int32 index, String sSubscriptionCheckDeliverMessage, String uIds, string counts);
        String PrescriptionDeliver(String citizenSessionId, String printCode, String sURL);
        String PrescriptionDeliver_SnakeMessages(String SendPresMessageJSON);
        String PrescriptionDeliver_InfoMessages(String SendPresMessageJSON);
        String PrescriptionDeliver_LatestSend();
        String ProductSearchIrcGeneric(String citizenSessionId, String genCode, String sURL);
        int ProductSearchIrcGeneric_Count();
        String ProductSearchIrcGeneric_Item(int idx);
        String PrescriptionDeliveredDelete(String checkCode, String sURL);
        String SamadDeliveredSearch(String nationalNumber, String fromDate, String toDate, int index, int count, String sURL);
        int SamadDeliveredSearch_Count();
        String SamadDeliveredSearch_Item(int idx);
        String ProductSearchQuickCombination(String citizenSessionId, String searchClause, String productType, Int32 maxResultCount, String sURL);
        int ProductSearchQuickCombination_Count();
        String ProductSearchQuickCombination_Item(int idx);
        String PrintDeliver(String checkCode, String sFile2Save, String sURL);
        String GetLastWebURL();
        String GetLastWebJSON();
        String GetLastWebResult();
        int SetWraperConfig(bool UseWraper, String sWraperURL);
    }
}
