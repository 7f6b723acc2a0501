/*
 * Holds the Newtonsoft.Json shapes for the requests RendaRen sends and the replies it reads, plus
 * two classes that describe one HTTP exchange. Each reply class holds an array under data, and its
 * element type is either a small typed class or object. Each request class nests an array of
 * per-item models inside a top-level Param class. Typed fields are what RendaRen reads directly,
 * while object elements and the others dictionaries carry everything else. Keys missing from the
 * JSON leave fields at their defaults: null for strings and arrays, zero for numbers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RendaRen
{
    /// <summary>
    /// Field names in these classes are the JSON keys. Every reply carries its payload under "data".
    /// An element that RendaRen only hands back as JSON text is typed object, so it passes through
    /// whole; a class that RendaRen both reads and hands back keeps the keys it does not name in
    /// others.
    /// </summary>
    class CTokenResultData
    {
        public string accessToken;
        public string sessionId;
        public string requestId;
    }
    //------------------------------------------------------------------
    class CTokenResult
    {
        /// <summary>
        /// data is an array even for a single token, so the token fields live in its entries, not
        /// at the top level. A reply without data leaves this field null rather than an empty
        /// array.
        /// </summary>
        public CTokenResultData[] data;
    }
    //------------------------------------------------------------------
    class COTPResultData
    {
        public string requestId;
    }
    //------------------------------------------------------------------
    class COTPResult
    {
        public COTPResultData[] data;
    }
    //------------------------------------------------------------------
    class CCapchaReqResultData
    {
        /// <summary>
        /// The picture as plain base64, without a "data:" prefix.
        /// </summary>
        public string captcha;
    }
    //------------------------------------------------------------------
    class CCapchaReqResult
    {
        public CCapchaReqResultData[] data;
    }
    //------------------------------------------------------------------
    class CEligibleResultDiseases
    {
        public string diseasesCode;
        public string diseasesDesc;
        public string diseasesValidDate;
        /// <summary>
        /// With JsonExtensionData, each key of a disease entry other than the three named ones is
        /// collected into others while reading and written back at the same level while writing. An
        /// entry therefore survives a read-and-write round trip intact.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> others;
    }
    //------------------------------------------------------------------
    class CEligibleResultData
    {
        public string memberImage;
        /// <summary>
        /// Unlike the untyped lists elsewhere, diseases is typed so its code, description and
        /// validity date can be read, while any extra keys ride along in others.
        /// </summary>
        public CEligibleResultDiseases[] diseases;
    }
    //------------------------------------------------------------------
    class CEligibleResult
    {
        public CEligibleResultData[] data;
    }
    //------------------------------------------------------------------
    class CtechnicalManagerList
    {
        /// <summary>
        /// Newtonsoft reads elements typed object as JSON token objects, so each entry keeps its
        /// full structure and serializes back unchanged.
        /// </summary>
        public object[] data;
    }
    //------------------------------------------------------------------
    class CPrescribeItemsListDetail
    {
        /// <summary>
        /// Each detail entry's inner detailList is untyped. The outer list in
        /// CPrescribeItemsListData uses the same key but holds these typed detail entries, so the
        /// two levels differ only by nesting.
        /// </summary>
        public object[] detailList;
        [JsonExtensionData]
        public IDictionary<string, JToken> others;
    }
    //------------------------------------------------------------------
    class CPrescribeItemsListData
    {
        public CPrescribeItemsListDetail[] detailList;
        [JsonExtensionData]
        public IDictionary<string, JToken> others;
    }
    //------------------------------------------------------------------
    class CPrescribeItemsList
    {
        public CPrescribeItemsListData[] data;
    }
    //------------------------------------------------------------------
    class CRQML_RegisterInitialPrescription
    {
        public string prescribeServiceUuid;
        public string terminology;
        public int type;
        public string code;
        public int count;
        public int prescribeCount;
        public string consumption;
        public string consumptionInstruction;
        public string description;
        public int bulkId;
        public int emergency;
        public int orderType;
        /// <summary>
        /// otc is a string in this item but an int in CRQML_RegisterInitialPaperPrescription, so
        /// the JSON value is written quoted here and as a bare number there.
        /// </summary>
        public string otc;
        public long deliveredDate;
    }
    //------------------------------------------------------------------
    class CRegisterInitialPrescriptionParam
    {
        public string nationalNumber;
        public string trackingCode;
        public string nomedicalSystem;
        /// <summary>
        /// medicalSystemType is a string here and an int in CRegisterInitialPaperPrescriptionParam,
        /// while noTechnicalManagerType is an int in both.
        /// </summary>
        public string medicalSystemType;
        public string noTechnicalManager;
        public int noTechnicalManagerType;
        public string mobile;
        /// <summary>
        /// Newtonsoft's default settings write a null array as JSON null, so leaving this unset
        /// sends an explicit null list rather than omitting the key.
        /// </summary>
        public CRQML_RegisterInitialPrescription[] serviceRequestModelList;
    }
    //------------------------------------------------------------------
    class CMessageModel
    {
        public string message;
        [JsonExtensionData]
        public IDictionary<string, JToken> others;
    }
    //------------------------------------------------------------------
    class CSRML_RegisterInitialPrescription
    {
        /// <summary>
        /// Each response model names only its messages, and the rest of the model is kept in
        /// others.
        /// </summary>
        public CMessageModel[] messageModelList;
        [JsonExtensionData]
        public IDictionary<string, JToken> others;
    }
    //------------------------------------------------------------------
    class CRegisterInitialPrescriptionResultData
    {
        public CSRML_RegisterInitialPrescription[] serviceResponseModelList;
    }
    //------------------------------------------------------------------
    class CRegisterInitialPrescriptionResult
    {
        public CRegisterInitialPrescriptionResultData[] data;
    }
    //------------------------------------------------------------------
    class CRQML_RegisterInitialPaperPrescription
    {
        /// <summary>
        /// The paper item has no prescribeServiceUuid or terminology, and its otc is numeric.
        /// </summary>
        public int type;
        public string code;
        public int count;
        public int prescribeCount;
        public string consumption;
        public string consumptionInstruction;
        public string description;
        public int bulkId;
        public int emergency;
        public int orderType;
        public int otc;
        public long deliveredDate;
    }
    //------------------------------------------------------------------
    class CRegisterInitialPaperPrescriptionParam
    {
        public string nationalNumber;
        public string nomedicalSystem;
        public int medicalSystemType;
        public string noTechnicalManager;
        public int noTechnicalManagerType;
        public string mobile;
        /// <summary>
        /// prescribeDate and specialty appear only on the paper request, while the electronic
        /// request carries trackingCode instead.
        /// </summary>
        public long prescribeDate;
        public int specialty;
        public CRQML_RegisterInitialPaperPrescription[] serviceRequestModelList;
    }
    //------------------------------------------------------------------
    class CSRML_RegisterInitialPaperPrescription : CSRML_RegisterInitialPrescription
    {
    }
    //------------------------------------------------------------------
    class CRegisterInitialPaperPrescriptionResultData
    {
        /// <summary>
        /// CSRML_RegisterInitialPaperPrescription adds nothing to its base, so a paper reply is
        /// parsed exactly like an initial-prescription reply, messages and extra keys included.
        /// </summary>
        public CSRML_RegisterInitialPaperPrescription[] serviceResponseModelList;
    }
    //------------------------------------------------------------------
    class CRegisterInitialPaperPrescriptionResult
    {
        public CRegisterInitialPaperPrescriptionResultData[] data;
    }
    //------------------------------------------------------------------
    class CconfirmPrescriptionPresentationResult
    {
        /// <summary>
        /// The confirmation reply's entries are untyped and pass through whole.
        /// </summary>
        public object[] data;
    }
    //------------------------------------------------------------------
    class CprintPresentationResult
    {
        /// <summary>
        /// The document as base64.
        /// </summary>
        public string[] data;
    }
    //------------------------------------------------------------------
    class CconvertByTerminologyResult
    {
        public object[] data;
    }
    //------------------------------------------------------------------
    class CRQML_editPrescriptionParam
    {
        public string prescribeServiceUuid;
        public string terminology;
        public string code;
        public int count;
        public int prescribeCount;
        /// <summary>
        /// commitmentCount is a double, the only fractional count among the item models, so a value
        /// such as 1.5 is kept as is.
        /// </summary>
        public double commitmentCount;
        public string consumption;
        public string consumptionInstruction;
        public string description;
        public int bulkId;
        public int otc;
        public int emergency;
        public int type;
        public int orderType;
        public long deliveredDate;
    }
    //------------------------------------------------------------------
    class CeditPrescriptionParam
    {
        /// <summary>
        /// The edit request names the prescription by prescriptionUuid and referringCode and lists
        /// the changed items in editServiceRequestModels.
        /// </summary>
        public string referringCode;
        public string prescriptionUuid;
        public CRQML_editPrescriptionParam[] editServiceRequestModels;
    }
    //------------------------------------------------------------------
    class CeditPrescriptionResultData
    {
        /// <summary>
        /// Unlike the register replies, the edit reply's response models are left untyped.
        /// </summary>
        public object[] serviceResponseModelList;
    }
    //------------------------------------------------------------------
    class CeditPrescriptionResult
    {
        public CeditPrescriptionResultData[] data;
    }
    //------------------------------------------------------------------
    class CServiceListData
    {
        /// <summary>
        /// CServiceListData is shared by both service-list replies, so a change to it alters how
        /// both are parsed.
        /// </summary>
        public object[] detailList;
    }
    //------------------------------------------------------------------
    class CgetAllServiceListByTypeResult
    {
        public CServiceListData[] data;
    }
    //------------------------------------------------------------------
    class CgetAllUnPrescribedServiceListByTypeResult
    {
        public CServiceListData[] data;
    }
    //------------------------------------------------------------------
    class CgetServiceByTypeAndCodeResult
    {
        public object[] data;
    }
    //------------------------------------------------------------------
    class CgetAllConsumptionListByShapeResult
    {
        public object[] data;
    }
    //------------------------------------------------------------------
    class CgetPrescriptionHaveDocumentFileData
    {
        /// <summary>
        /// Only prescriptionList is named, and its entries are untyped. Any other key of each data
        /// entry is kept in others.
        /// </summary>
        public object[] prescriptionList;
        [JsonExtensionData]
        public IDictionary<string, JToken> others;
    }
    //------------------------------------------------------------------
    class CgetPrescriptionHaveDocumentFileResult
    {
        public CgetPrescriptionHaveDocumentFileData[] data;
    }
    //------------------------------------------------------------------
    class CgetSpecialityListByNameData
    {
        /// <summary>
        /// Each data entry carries its specialties as untyped elements under specialtyList.
        /// </summary>
        public object[] specialtyList;
    }
    //------------------------------------------------------------------
    class CgetSpecialityListByName
    {
        public CgetSpecialityListByNameData[] data;
    }
    //------------------------------------------------------------------
    class CgetHistoryPresentation
    {
        public object[] data;
    }
    //------------------------------------------------------------------
    class CgetSubHistoryPresentation
    {
        public object[] data;
    }
    //------------------------------------------------------------------
    class CcenterDoctorListResult
    {
        public object[] data;
    }
    //------------------------------------------------------------------
    class CWraperParam
    {
        /// <summary>
        /// Keys and values sit in parallel arrays: entry i of HederKey pairs with entry i of HederVal,
        /// and likewise for QueryKey and QueryVal.
        /// </summary>
        public string[] HederKey;
        public string[] HederVal;
        public string[] QueryKey;
        public string[] QueryVal;
        public string sURL;
        public string ContentType;
        public string sJson;
        public string sAction;
    }
    //------------------------------------------------------------------
    class CWraperResult
    {
        /// <summary>
        /// ErrorCode 0 with the reply in sResult, or the HTTP status with "ERROR" in sResult and the
        /// reply's body in sError.
        /// </summary>
        public int ErrorCode;
        /// <summary>
        /// A nonzero ErrorCode means sResult holds "ERROR" rather than reply text, so ErrorCode
        /// must be checked before sResult is parsed as a reply.
        /// </summary>
        public string sResult;
        public string sError;
    }
}
