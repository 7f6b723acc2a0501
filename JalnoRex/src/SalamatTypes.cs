/*
 * Holds the plain data classes for calls to the service: public fields with no behaviour, nested
 * to mirror request and response payloads. Responses share one envelope of resCode, resMessage and
 * an info payload whose type varies per call. The Param classes carry request data keyed by
 * cpartySessionId and citizenSessionId. A prescription reads down three levels, from header to
 * detail items to delivered records, and an item check returns a result holding messages and price
 * data. CWraperParam and CWraperResult describe a generic request and its outcome.
 */
using System;

namespace JalnoRex
{
  class CSalamatTokenInfo
  {
    public String token;
    public int ttl;
    public String dto;
  }
  //------------------------------------------------------------------
  class CSalamatTokenMessage
  {
    /// <summary>
    /// resCode, resMessage and info make up the envelope that every *Message class here repeats;
    /// only the type of info changes. Because resCode is an int, it reads 0 when a payload leaves
    /// it out, so a missing code looks the same as a real 0. info stays null in that case and must
    /// be checked before use.
    /// </summary>
    public int resCode;
    public String resMessage;
    public CSalamatTokenInfo info;
  }
  //------------------------------------------------------------------
  class CSalamatContractingPartyLicense
  {
    public String name;
    public String noMedicalSystem;
  }
  //------------------------------------------------------------------
  class CSalamatSessionCpartyInfo
  {
    public String sessionId;
    /// <summary>
    /// Like every array field in these classes, this stays null until filled, so callers must test
    /// for null before iterating accessNodes, additionalProperties or contractingPartyLicense.
    /// </summary>
    public String[] accessNodes;
    public String[] additionalProperties;
    public CSalamatContractingPartyLicense[] contractingPartyLicense;
    public String userId;
    public String fullName;
    public String gender;
    public String cellPhone;
    /// <summary>
    /// isTwoStep is held as a String, not a bool, so any test on it compares text and depends on
    /// how the value is spelled.
    /// </summary>
    public String isTwoStep;
    public String partnerName;
    public String partnerNN;
    public String cPartyNN;
    public String partnerId;
    public String cPartyId;
  }
  //------------------------------------------------------------------
  class CSalamatSessionCpartyMessage
  {
    public int resCode;
    public String resMessage;
    public CSalamatSessionCpartyInfo info;
  }
  //------------------------------------------------------------------
  class CSalamatSessionCpartyOtpMessage
  {
    /// <summary>
    /// Has the same fields and info type as CSalamatSessionCpartyMessage, so an OTP check result
    /// carries a full cparty session record, not only a status.
    /// </summary>
    public int resCode;
    public String resMessage;
    public CSalamatSessionCpartyInfo info;
  }
  //-----------------------------------------------------------------
  class CSalamatMessageDetail
  {
    public String text;
    public String type;
  }
  //------------------------------------------------------------------
  class CSalamatMessage
  {
    /// <summary>
    /// CSalamatMessage is shared by the item-check result and the delivery result. Each entry is a
    /// text/type pair, and either array may be null, which is not the same as empty.
    /// </summary>
    public CSalamatMessageDetail[] snackMessage;
    public CSalamatMessageDetail[] infoMessage;
  }
  //------------------------------------------------------------------
  class CSalamatSessionCitizenInfo
  {
    public bool isCovered;
    public int coverageReferenceInternalOwnerId;
    public int age;
    public String birthDate;
    public int countOfFamilyMember;
    public String gender;
    public String geoInfo;
    public String lastName;
    public String lifeStatus;
    public String name;
    public String memberImage;
    public String productName;
    public String registrationStatus;
    public String relationType;
    public String responsibleFullName;
    public String responsibleNN;
    public String zipCode;
    public String nationalNumber;
    public String accountValidto;
    public String issuerType;
    public int productId;
    public String cellPhoneNumber;
    public String citizenSessionId;
    public String familyPhysician;
  }
  //------------------------------------------------------------------
  class CSalamatSessionCitizenMessage
  {
    public int resCode;
    public String resMessage;
    public CSalamatSessionCitizenInfo info;
  }
  //------------------------------------------------------------------
  class CSalamatsubscriptionDeliveredInfos
  {
    public String checkCode;
    public String description;
    public float numberOfDelivered;
    public String consumption;
    public String serviceGenericCode;
    public String serviceDescription;
    public String serviceFullName;
    public String serviceInterfaceName;
    public String serviceNationalNumber;
    public String serviceShortName;
    public int ihioBasePrice;
    /// <summary>
    /// numberOfPeriod is a String here and in CSalamatPrescriptionDetailInfo, a float in the check
    /// request's service wrapper and a double on the interface. A value read from a prescription
    /// therefore needs parsing before it can be sent back.
    /// </summary>
    public String numberOfPeriod;
    public String consumptionInstruction;
    public String shape;
    public String delivery;
    public String deliverDate;
    public String consumptionSNOMEDCode;
  }

  //------------------------------------------------------------------
  class CSalamatPrescriptionDetailInfo
  {
    public String description;
    public float numberOfRequest;
    public String serviceDescription;
    public String serviceFullName;
    public String serviceInterfaceName;
    public String serviceGenericCode;
    public String serviceNationalNumber;
    public String serviceShortName;
    public int countOfReference;
    public int typeId;
    public int ihioBasePrice;
    public String activeFrom;
    public String shape;
    public String consumption;
    public String consumptionInstruction;
    public String consumptionSNOMEDCode;
    public String numberOfPeriod;
    public String status;
    public String checkCode;
    public int bulkId;
    /// <summary>
    /// Each detail item lists its earlier deliveries here, and each header lists its detail items
    /// in subscriptionInfos. This gives header, item and delivery as the three levels of one
    /// prescription.
    /// </summary>
    public CSalamatsubscriptionDeliveredInfos[] subscriptionDeliveredInfos;
  }

  //------------------------------------------------------------------
  class CSalamatPrescriptionHeaderInfo
  {
    public String creationDate;
    public String partnerName;
    public String partnerPhone;
    public String contractPartyName;
    public int noMedicalSystem;
    public String licenseName;
    public String samadCode;
    public int typeId;
    public CSalamatPrescriptionDetailInfo[] subscriptionInfos;
  }

  //------------------------------------------------------------------
  class CSalamatPrescriptionMessage
  {
    public int resCode;
    public String resMessage;
    public CSalamatPrescriptionHeaderInfo info;
  }

  //------------------------------------------------------------------
  class CSalamatSubscriptionCheckDeliverMessage
  {
    public int resCode;
    public String resMessage;
    /// <summary>
    /// The same CSalamatSubscriptionCheckDeliver type is the info of both the check response and
    /// the price response, so code that reads one can read the other.
    /// </summary>
    public CSalamatSubscriptionCheckDeliver info;
  }

  //------------------------------------------------------------------
  class CSalamatCalculatedPriceInfo
  {
    /// <summary>
    /// Price parts are float?, so a part the response leaves out stays null instead of becoming 0.
    /// Reading one as a plain float needs a null check or a default.
    /// </summary>
    public float? total;
    public float? orgAmount;
    public float? yaranehPart;
    public float? sisadDahPart;
    public float? prefExchangePrice;
    public float? insuredAmount;
    public float? totalOrgAmount;
  }
  //------------------------------------------------------------------
  class CSalamatTariffInfoPriceInfo
  {
    public float? yaranehPart;
    public float? basePrice;
    public float? maxCoveredCount;
    public float? ihioBasePrice;
    public float? orgShare;
    public float? sisadDahPart;
    public float? prefExchangePrice;
  }
  //------------------------------------------------------------------
  class CSalamatPriceInfo
  {
    public CSalamatCalculatedPriceInfo calculated;
    public CSalamatTariffInfoPriceInfo tariffInfo;
    /// <summary>
    /// resultCode and resultMessage report on the price step inside the payload and are separate
    /// from the envelope's resCode and resMessage.
    /// </summary>
    public int resultCode;
    public String resultMessage;
    /// <summary>
    /// maxCoveredCount appears three times with two types: float? here and in tariffInfo, and a
    /// plain int on CSalamatSubscriptionCheckDeliver, where it reads 0 when absent.
    /// </summary>
    public float? maxCoveredCount;
  }
  //------------------------------------------------------------------
  class CSalamatSubscriptionCheckDeliver
  {
    public string checkCode;
    /// <summary>
    /// hasContract is a String, while isAllowed and shouldSendToEsalat are bools that default to
    /// false, so the two kinds of flag are read differently.
    /// </summary>
    public string hasContract;
    public bool isAllowed;
    public bool shouldSendToEsalat;
    public int maxCoveredCount;
    public CSalamatMessage message;
    public CSalamatPriceInfo priceInfo;
  }
  //------------------------------------------------------------------
  class CSalamatSubscriptionCheckDeliverParamSubInfoWrapperService
  {
    /// <summary>
    /// count is a float, so it holds fractional quantities, while the count in
    /// CSalamatSubscriptionsInqueryUid and in the interface's uid calls is an int.
    /// </summary>
    public float count;
    public String nationalNumber;
    public String type;
    public String description;
    public String consumption;
    public String consumptionInstruction;
    public float numberOfPeriod;
    public bool isOutOfPrescription;
    public String referenceCheckCode;
  }
  //------------------------------------------------------------------
  class CSalamatSubscriptionCheckDeliverParamSubInfoWrapperOtherService
  {
    public String checkCode;
  }
  //------------------------------------------------------------------
  class CSalamatSubscriptionCheckDeliverParamSubInfoWrapper
  {
    public CSalamatSubscriptionCheckDeliverParamSubInfoWrapperService service;
    /// <summary>
    /// Holds one object per extra check code, each with only a checkCode field, while the interface
    /// passes these codes as a single OtherCheckCodes string.
    /// </summary>
    public CSalamatSubscriptionCheckDeliverParamSubInfoWrapperOtherService[] otherServices;
  }
  //------------------------------------------------------------------
  class CSalamatSubscriptionCheckDeliverParam
  {
    public String cpartySessionId;
    public String citizenSessionId;
    public String trackingCode;
    /// <summary>
    /// The check request nests as session ids and trackingCode, then subInfoWrapper, then one
    /// service plus its otherServices.
    /// </summary>
    public CSalamatSubscriptionCheckDeliverParamSubInfoWrapper subInfoWrapper;
  }
  //------------------------------------------------------------------
  class CSalamatSubscriptionCheckDeliverPriceParam
  {
    public String cpartySessionId;
    public String citizenSessionId;
    public String trackingCode;
    public String checkCode;
    /// <summary>
    /// basePrice is an int here, matching the int the interface's price call takes.
    /// </summary>
    public int basePrice;
  }
  //------------------------------------------------------------------
  class CSalamatSubscriptionCheckDeliverPriceMessage
  {
    public int resCode;
    public String resMessage;
    public CSalamatSubscriptionCheckDeliver info;
  }

  //------------------------------------------------------------------
  class CSalamatSubscriptionInqueryUid
  {
    /// <summary>
    /// Repeats resCode and resMessage inside info, so an inquiry result carries two codes that can
    /// disagree.
    /// </summary>
    public int resCode;
    public String resMessage;
  }
  //------------------------------------------------------------------
  class CSalamatSubscriptionInqueryUidMessage
  {
    public int resCode;
    public String resMessage;
    public CSalamatSubscriptionInqueryUid info;
  }
  //------------------------------------------------------------------
  class CSalamatSubscriptionsInqueryUid
  {
    public String uId;
    public int count;
  }
  //------------------------------------------------------------------
  class CSalamatSubscriptions
  {
    public String checkCode;
    /// <summary>
    /// Each subscription in a delivery names one checkCode and a list of uId/count pairs.
    /// CSalamatPrescriptionDeliverParam sends an array of these alongside the session ids and
    /// printCode.
    /// </summary>
    public CSalamatSubscriptionsInqueryUid[] uIds;
  }

  //------------------------------------------------------------------
  class CSalamatPrescriptionDeliverParam
  {
    public String cpartySessionId;
    public String citizenSessionId;
    public String printCode;
    public CSalamatSubscriptions[] subscriptions;
  }
  //------------------------------------------------------------------
  class CSalamatPrescriptionDeliverRes
  {
    public int sequenceNumber;
    public String checkCode;
    public CSalamatMessage message;
  }
  //------------------------------------------------------------------
  class CSalamatPrescriptionDeliverMessage
  {
    public int resCode;
    public String resMessage;
    public CSalamatPrescriptionDeliverRes info;
  }
  //------------------------------------------------------------------
  class CSalamatProductSearchIrcGenericState
  {
    public bool isCovered;
    public String shape;
  }
  //------------------------------------------------------------------
  class CSalamatProductSearchIrcGeneric
  {
    public bool isDefault;
    public String fullName;
    public String shortName;
    public String nationalNumber;
    public String interfaceName;
    public String description;
    public int basePrice;
    public CSalamatProductSearchIrcGenericState state;
  }
  //------------------------------------------------------------------
  class CSalamatProductSearchIrcGenericMessage
  {
    public int resCode;
    public String resMessage;
    public CSalamatProductSearchIrcGeneric[] info;
  }
  //------------------------------------------------------------------
  class CSalamatSamadDeliveredSearch
  {
    public int rowNum;
    public String prescriptionType;
    public String deliveredDate;
    public String nationalNumber;
    public String productName;
    public int sequenceNumber;
    public String picture;
    public String samadStatus;
    public String checkCode;
    public String dto;
    public String gender;
    public String name;
    public String lastName;
    public int age;
    public String relationType;
    public String validTo;
    public String trackingCode;
  }
  //------------------------------------------------------------------
  class CSalamatSamadDeliveredSearchMessage
  {
    public int resCode;
    public String resMessage;
    public CSalamatSamadDeliveredSearch[] info;
  }

  //------------------------------------------------------------------
  class CSalamatProductSearchQuickCombination
  {
    public String fullName;
    public String shortName;
    public String nationalNumber;
    public String genericCode;
    public String interfaceName;
    public String description;
    public int NORepeat;
    /// <summary>
    /// Reuses CSalamatProductSearchIrcGenericState, so both product searches report isCovered and
    /// shape in the same form.
    /// </summary>
    public CSalamatProductSearchIrcGenericState state;
  }
  //------------------------------------------------------------------
  class CSalamatProductSearchQuickCombinationMessage
  {
    public int resCode;
    public String resMessage;
    public CSalamatProductSearchQuickCombination[] info;
  }
  //------------------------------------------------------------------
  class CSalamatPrintDeliver
  {
    public String print;
  }
  //------------------------------------------------------------------
  class CSalamatPrintDeliverMessage
  {
    public int resCode;
    public String resMessage;
    public CSalamatPrintDeliver info;
  }

  //------------------------------------------------------------------
  class CWraperParam
  {
    /// <summary>
    /// Headers and query values are kept as separate key and value arrays, not a dictionary.
    /// Entries at the same index belong together, so each pair of arrays has to stay the same
    /// length and order.
    /// </summary>
    public String[] HederKey;
    public String[] HederVal;
    public String[] QueryKey;
    public String[] QueryVal;
    public String sURL;
    public String ContentType;
    public String sJson;
    public String sAction;
  }
  class CWraperResult
  {
    /// <summary>
    /// ErrorCode is an int that reads 0 when absent, and sResult carries the result as a string.
    /// </summary>
    public int ErrorCode;
    public String sResult;
  }
}
