/*
 * Declares the plain data classes that Newtonsoft.Json maps to and from JSON request and response
 * bodies, plus ITaminInterface, a contract whose members pass only strings, ints, a bool and a
 * long. Most response classes share one envelope: a status, arrays of CError and CWarning, and a
 * resultClass payload whose type differs per class. Request classes nest arrays of drug or detail
 * items under head data. The interface pairs Prepare methods that take a count with Set or Add
 * methods that take an index, and pairs Count getters with indexed getters. Collections therefore
 * cross the interface one item at a time.
 */
using Newtonsoft;
using Newtonsoft.Json;
using System.Web;

namespace QuateNor
{
    /// <summary>
    /// Item type of the errors or problems arrays in the response envelopes, with both code and
    /// message held as strings.
    /// </summary>
    class CError
    {
        public string ErrorCode;
        public string ErrorMessage;
    }
    /// <summary>
    /// Item type of every warnings array below, shaped like CError.
    /// </summary>
    class CWarning
    {
        public string WarningCode;
        public string WarningMessage;
    }
    /// <summary>
    /// One detail line, used as the item type of DetailOfPressQuery.resultClass. TotalNumber and
    /// AvailableCount are strings, so callers must parse them before doing arithmetic.
    /// </summary>
    class CEprescDetailsTO
    {
        public string HeadId;
        public CDrug DrugInfo;
        public string TotalNumber;
        public string AvailableCount;
        public string DrugInstruction;
    };

    /// <summary>
    /// Item type of CPresHeadQuery.resultClass. Field names mix camelCase and PascalCase. On
    /// deserialization Json.NET still binds them, because it falls back to case-insensitive name
    /// matching.
    /// </summary>
    class CEprescHead
    {
        public string comments;
        public string custName;
        public string docId;
        public string docSpec;
        public string doctorFirstName;
        public string doctorLastName;
        public string doctorFullName;
        public string HeadEprscId;
        public string prescDate;
        public string IsSpecialPatient;
        public string patientFirstName;
        public string patientLastName;
        public string RegStatus;
    };

    /// <summary>
    /// Its status is an int, while most other envelopes here use a string. A JSON status that
    /// Json.NET cannot convert to a whole number makes deserialization of this class fail.
    /// </summary>
    class CPresHeadQuery
    {
        public int status;
        public CError[] errors;
        public CWarning[] warnings;
        public CEprescHead[] resultClass;
    }

    /// <summary>
    /// Shared drug shape, used by CDrugListQuery.resultClass, by CEprescDetailsTO.DrugInfo and by
    /// the outgoing CDrugPrescRequest_C.drugsList. Every field is a string, prices and counts
    /// included.
    /// </summary>
    class CDrug
    {
        public string DrugCode;
        public string DrugName;
        public string DrugForm;
        public string RequestedCount;
        public string MaxDrugPrice;
        public string PhaDrugPrice;
        public string InsuranceStatus;
        public string IsInDoctorSpecialty;
        public string RequiresBarcodeInquiry;
        public string NeededToHaveFile;
        public string HospitalDrug;
        public string MaxAge;
        public string MaxCount;
        public string OtpNeeded;
        public string GovsubsidyPrice;
    };
    /// <summary>
    /// Its status is a string, so Json.NET accepts either a JSON number or text for it.
    /// </summary>
    class DetailOfPressQuery
    {
        public string status;
        public CError[] errors;
        public CWarning[] warnings;
        public CEprescDetailsTO[] resultClass;
    }

    class CBarcodeRequest
    {
        public string Count;
        public string DrugCode;
        public string Identifier;
    }
    /// <summary>
    /// Serializes as an object holding a nested Barcode object next to HeadId, not as a flat set of
    /// fields.
    /// </summary>
    class CBarcodeTO
    {
        public CBarcodeRequest Barcode;
        public string HeadId;
    }
    //'========================
    //'Output data from Post_Eprescription
    //'========================
    class CDrugEprescDetailsResponse
    {
        public string DrugCode;
        public string Franshiz;
        /// <summary>
        /// RequestedCount is the only int in this class; the prices and amounts beside it are
        /// strings.
        /// </summary>
        public int RequestedCount;
        public string UnitItemPrice;
        public string UnitPhaItemPrice;
        public string ItemIsnotePatient;
        public string ItemsubsidyPrice;
        public string Withoutfranshiz;
        public string SumIsnotePatient;
        public string SupportAmount;
    }
    /// <summary>
    /// Used as CPostPrescQuery.resultClass, a single object rather than an array, with its per-drug
    /// lines carried in Details.
    /// </summary>
    class CDrugEPrescResponse
    {
        public string CustServiceName;
        public string CustServiceType;
        public string IsNotePatient;
        public string PhaRequestPrice;
        public string RegDate;
        public string RequestId;
        public string RequestPrice;
        public string TemporarySubmittingCode;
        public CDrugEprescDetailsResponse[] Details;
    }

    //'=========================
    //'Input data for Post_NonElectronicPresc
    //'=========================
    class CNonElectronicPrescHead
    {
        /// <summary>
        /// Every field is a string, PrescDate included, so the date text is sent exactly as the
        /// caller supplies it.
        /// </summary>
        public string PatientId;
        public string DocId;
        public string PatientMobile;
        public string BletSerial;
        public string PrescDate;
    }
    class CNonElectronicPrescDet
    {
        public string DrugCode;
        public string SrvQty;
        public string TimesAday;
        public string Dose;
        public string Repeat;
        public string DrugInstId;
    }

    /// <summary>
    /// ElectronicPrescHead is a plain string rather than a head object. Drugs travel as full CDrug
    /// objects and barcodes as bare strings.
    /// </summary>
    class CDrugPrescRequest_C
    {
        public string ElectronicPrescHead;
        public CDrug[] drugsList;
        public string[] BarcodesList;
        public string HashedString;
        public string OtpCode;
        public string MobileNo;
    }

    /// <summary>
    /// Combines one head and its detail array into a single request body.
    /// </summary>
    class CNonElectronicRequest
    {
        public CNonElectronicPrescHead NonElectronicPrescHead;
        public CNonElectronicPrescDet[] NonElectronicPrescDetList;
    }

    /// <summary>
    /// Code and description pair. It is the resultClass item type of both CDrugAmountQuery and
    /// CDrugInstructionQuery.
    /// </summary>
    class CBaseInfoData
    {
        public string Code;
        public string Desc;
    }
    /// <summary>
    /// HasHealthDeserve is held as a string rather than a bool, so its value must be compared as
    /// text.
    /// </summary>
    class CData
    {
        public string BirthDate;
        public string FirstName;
        public string HasHealthDeserve;
        public string LastName;
    }

    /// <summary>
    /// Same shape as CDrugInstructionQuery, but kept as a separate type.
    /// </summary>
    class CDrugAmountQuery
    {
        public string status;
        public CError[] errors;
        public CWarning[] warnings;
        public CBaseInfoData[] resultClass;
    }

    class CDrugInstructionQuery
    {
        public string status;
        public CError[] errors;
        public CWarning[] warnings;
        public CBaseInfoData[] resultClass;
    }

    /// <summary>
    /// Here resultClass is one object, not an array as in the other envelopes.
    /// </summary>
    class CPostPrescQuery
    {
        public string status;
        public CError[] errors;
        public CWarning[] warnings;
        public CDrugEPrescResponse resultClass;
    }

    class CDrugListQuery
    {
        public string status;
        public CError[] errors;
        public CWarning[] warnings;
        public CDrug[] resultClass;
    }

    /// <summary>
    /// Json.NET writes these lower-camelCase field names as they stand. The serialized keys are
    /// therefore camelCase without any naming setting.
    /// </summary>
    class CPreparePreCheckElectronicPresc
    {
        public CPreparePreCheckUserInformation userInformation;
        public string electronicPrescHead;
        public string patientNatCode;
        public string patientMobileNo;
        public CPreparePreCheck_DrugPresc[] drugsList;
    }

    class CPreparePreCheckUserInformation
    {
        public string phaId;
    }

    /// <summary>
    /// barcodesList is an array here, whereas PreCheckElectronicPresc_AddToItem in the interface
    /// takes barcodesList as a single string.
    /// </summary>
    class CPreparePreCheck_DrugPresc
    {
        public string electronicPrescDetail;
        public string drugCode;
        public string phaDrugPrice;
        public string requestedCount;
        public string[] barcodesList;
        public string drugIrc;
    }
    
    /// <summary>
    /// The error array is named problems rather than errors. hasError is a string while status is
    /// an int.
    /// </summary>
    class CPreparePreCheckElectronicPrescResult
    {
        public CError[] problems;
        public CWarning[] warnings;
        public string hasError;
        public int status;
        public string family;
        public string reason;
    }


    /// <summary>
    /// Same problems, warnings, hasError and status layout as
    /// CPreparePreCheckElectronicPrescResult, with the payload placed in data instead of
    /// resultClass.
    /// </summary>
    class CDrugPrescAsnadResult 
    {
        public CDrugPrescAsnadData data;
        public CError[] problems;
        public CWarning[] warnings;
        public string hasError;
        public int status;
    };

    class CDrugPrescAsnadData
    {
        /// <summary>
        /// Field names are all lower case, and refeR_REASON has irregular casing. They bind to JSON
        /// keys of any casing through Json.NET's case-insensitive fallback.
        /// </summary>
        public string headeprscid;
        public string prescdate;
        public string docid;
        public string docspec;
        public string doctorFullName;
        public string patientfirstname;
        public string patientlastname;
        public string custname;
        public string comments;
        public string refeR_REASON;
        public string electronicflag;
        public string clinicdoc;
        public CDrugPrescAsnadDataDetail[] finalDetailsPresc;
    };

    class CDrugPrescAsnadDataDetail
    {
        /// <summary>
        /// detailId is an int, while the counts that follow it are strings.
        /// </summary>
        public int detailId;
        public string drugCode;
        public string drugName;
        public string drugForm;
        public string insuranceStatus;
        public string requiresBarcodeInquiry;
        public string hospitalDrug;
        public string maxAge;
        public string prescribedCount;
        public string remainingCount;
        public string drugInstruction;
    }


    /// <summary>
    /// Headers and query parameters are held as separate key arrays and value arrays rather than as
    /// a map.
    /// </summary>
    class CWraperParam
    {
        public string[] HederKey;
        public string[] HederVal;

        public string[] QueryKey;
        public string[] QueryVal;

        public string sURL;
        public string ContentType;
        public string sJson;
        public string sAction;
    };

    /// <summary>
    /// Pairs an int ErrorCode with the result text.
    /// </summary>
    class CWraperResult
    {
        public int ErrorCode;
        public string sResult;
    };

    /// <summary>
    /// Every member exchanges strings and ints, apart from the bool in SetWraperConfig and the long
    /// in PostPrescWithWarnings, so no class declared above crosses this interface.
    /// </summary>
    public interface ITaminInterface
    {
        string SendJSON(string sURL, string sContentType, string sMethod, string sJSON);
        /// <returns>result</returns>
        string GetToken(string sURL, string sUsername, string sPassword, string sSoftwareClientID, string sSoftwareClientSecret);
        /// <summary>
        /// GetHeadPrescs2 differs from this only by the extra TrackingCode argument.
        /// </summary>
        string GetHeadPrescs(string sURL, string sNationalCode);
        string GetHeadPrescs2(string sURL, string sNationalCode, string TrackingCode);
        /// <summary>
        /// This count and GetHeadPrescsDetailJSON take no URL, unlike the fetch methods above.
        /// </summary>
        int GetHeadPrescsCount();
        string GetHeadPrescsDetailJSON(int Idx);
        string GetDetailsOfPrescJSON(string sURL, string HeadPrescId);
        int GetDetailsOfCurPrescCount();
        string GetDetailsOfCurPrescJSON(int Idx);
        string PrepareWebClient(string Content_Type);
        string AddWebClientHeader(string sHeader, string sValue);
        string AddWebClientQueryString(string sName, string sValue);
        string WebClientDownloadString(string sURL);
        string WebClientUploadString(string sURL, string sData);
        string GetDeserveInfo_PatientInfo(string sURL, string sNationalCode);
        string GetDrugAmountJSON(string sURL);
        int GetDrugAmountCount(string sURL);
        string GetDrugAmountItemCode(int Idx);
        string GetDrugAmountItemDesc(int Idx);
        string GetDrugInstructionJSON(string sURL);
        int GetDrugInstructionCount(string sURL);
        string GetDrugInstructionItemCode(int Idx);
        string GetDrugInstructionItemDesc(int Idx);
        string GetDrugList(string sURL);
        string GetDrugListItem(int Idx);
        int GetDrugListCount();
        /// <summary>
        /// DetailCount is passed up front, and SetDetail4EPresc4Send then addresses items by Idx.
        /// </summary>
        string PrepareEPresc4Send(string ElectronicPrescHead, string BarcodesList, string HashedString, string OtpCode, int DetailCount, string MobileNo);
        string SetDetail4EPresc4Send(int Idx, string DrugCode, string DrugName, string DrugForm, string RequestedCount, string MaxDrugPrice,
                                        string PhaDrugPrice, string InsuranceStatus, string IsInDoctorSpecialty, string RequiresBarcodeInquiry,
                                        string NeededToHaveFile, string HospitalDrug, string MaxAge, string MaxCount);
        string PostEPresc(string sURL);
        string GetAllErrorsOfPostEPrescResponse();
        string GetPostEPrescResponseJSON();
        int GetPostEPressResponseItemsCount();
        string GetPostEPressResponseItemJSON(int Idx);
        /// <summary>
        /// TemporarySubmittingCode is a long here, whereas CDrugEPrescResponse carries
        /// TemporarySubmittingCode as a string.
        /// </summary>
        string PostPrescWithWarnings(string sURL, long TemporarySubmittingCode);
        string GetAllErrorsOfPostPrescWithWarningsResponse();
        string GetPrescWithWarningsResponseJSON();
        string PostReferedPresc(string sURL, string HeadId, string ReferReason);
        /// <summary>
        /// Like PrepareEPresc4Send, this takes the number of detail items, which
        /// SetDetail4NonElectronicPresc then addresses by Idx.
        /// </summary>
        string PrepareNonElectronicPresc(string PatientId, string DocId, string PatientMobile, string BletSerial, string PrescDate, int DetailCount);
        string SetDetail4NonElectronicPresc(int Idx, string DrugCode, string SrvQty, string TimesAday, string Dose, string Repeat, string DrugInstId);
        string PostNonElectronicPresc(string sURL);
        int GetDetailsOfNonElectronicResponseCount();
        string GetDetailsOfNonElectronicResponseJSON(int Idx);
        int GetErrorOfNonElectronicResponseCount();
        string GetErrorOfNonElectronicResponseJSON(int Idx);
        int GetWarningOfNonElectronicResponseCount();
        string GetWarningOfNonElectronicResponseJSON(int Idx);
        string GetAllErrorsOfNonElectronicResponse();
        string GetLastError();
        string GetStatusOfNonElectronicResponse();
        string GetHeadIDOfNonElectronicResponse();
        string BarcodeInquiry(string sURL, string DrugCode, string Count, string Identifier, string HeadId);
        string Barcode_Reactivation(string sURL, string prescriptionId);
        string RemovePresc(string sURL, string RequestId);
        string PostDrugOtp(string sURL, string PatientMobile, string HeadId);
        string GetLastUploadString();
        //------ PreCheckElectronicPresc-------
        //Add or set
        string PreCheckElectronicPresc_AddToItem(int Idx, string electronicPrescDetail, string drugCode, string phaDrugPrice,  string requestedCount, string barcodesList, string drugIrc);
        //Prepare
        string PreCheckElectronicPresc_Prepare(string phaId, string electronicPrescHead, string patientNatCode, string patientMobileNo, int drugsListCount);
        string PreCheckElectronicPrescResult_GetWarningItem(int Idx);
        /// <summary>
        /// sDeliminator is the separator argument passed in by the caller.
        /// </summary>
        string PreCheckElectronicPrescResult_GetAllErrorWarnings(string sDeliminator);
        string PreCheckElectronicPresc(string sURL);
        //---------------------------------------
        //Get/Set
        string TokenURL
        {
            // TokenURL is a read-write string property, like the three properties after it.
            get;
            set;
        }
        string ServiceURL
        {
            get;
            set;
        }
        string CommonURL
        {
            get;
            set;
        }
        string Token
        {
            get;
            set;
        }
        /// <summary>
        /// The only member taking a bool. It returns an int rather than the string most other
        /// members return.
        /// </summary>
        int SetWraperConfig(bool UseWraper, string sWraperURL);
    }//ITaminInterface
}
