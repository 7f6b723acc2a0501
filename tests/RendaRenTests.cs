/*
 * Tests the prescription gateway client against a local stub gateway, covering sign-in by
 * password, captcha and SMS code, token reuse and refresh, eligibility, registration and edits,
 * barcodes, documents, lookups and call diagnostics. Each test builds a client with Lib, usually
 * signs in through SignedIn, calls one operation, then reads the parsed reply through that
 * operation's accessors. When the client shows a captcha or code dialog, the handlers queued with
 * Person.Answers fill it in, using the code the stub last issued. xUnit makes a new class instance
 * for every test, so each test gets its own stub, and Dispose stops it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;
using Gateway = RendaRen.RendaRen;

public class RendaRenTests : IDisposable
{
    /// <summary>
    /// Start's result is cast back to GatewayStub so that Url, LastCaptcha and LastOtp can be read.
    /// Tests use these to point the client at the stub and to type in the codes a person would see.
    /// </summary>
    readonly GatewayStub m_Stub = (GatewayStub)new GatewayStub().Start(0);
    /// <summary>
    /// The patient the stub knows; "999" serves as the unknown patient in the failure cases.
    /// </summary>
    const string Patient = "3312345678";

    public void Dispose()
    {
        // Runs after every test, including those that already stopped the stub themselves.
        m_Stub.Stop();
    }

    /// <summary>
    /// The default account signs in without a captcha, while "user2"/"pass2" is the account the
    /// tests expect to be challenged. The optional arguments let a test try a wrong password, a
    /// short mobile number or a password that needs escaping.
    /// </summary>
    Gateway Lib(string user = "user1", string password = "pass1", string mobile = "09125555555")
    {
        Gateway lib = new Gateway();
        lib.SetParameters(m_Stub.Url, user, password, mobile, 7, "client1", "client-secret", "ws1");
        return lib;
    }

    Gateway SignedIn()
    {
        Gateway lib = Lib();
        // No dialog handler is queued here, so this helper is only usable with an account the stub
        // signs in directly.
        lib.Auth_login("");
        return lib;
    }

    static string Temp(string ext)
    {
        // The "N" format gives 32 hex digits without hyphens, so the name is unique; the files are
        // not deleted afterwards.
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
    }

    /// <summary>Registers three of S1 and two of S2 (one is left) of K100; returns the reply.</summary>
    static string Register(Gateway lib)
    {
        // Two slots are prepared, and Add2List fills them by index 0 and 1.
        lib.registerInitialPrescription_Prepare(2);
        // S1 asks for 3 where 4 are left, which leaves 1 once it is accepted.
        lib.registerInitialPrescription_Add2List(0, "S1", "IRC", 1, "C10", 3, 4, "1", "10", "", 1, 0, 1, "0", 0);
        // S2 asks for 2 where only 1 is left, so the reply carries a refusal for index 1.
        lib.registerInitialPrescription_Add2List(1, "S2", "IRC", 1, "C20", 2, 1, "1", "10", "", 0, 0, 1, "0", 0);
        return lib.registerInitialPrescription("", Patient, "K100", "M100", "1", "T500", 1, "09127777777");
    }

    static int Remaining(Gateway lib, int item)
    {
        // Re-fetches the list first, so the detail index refers to the current state, and the
        // accessors afterwards see this fresh list.
        lib.getPrescribeItemsList("", Patient, "K100", "1", "1");
        // The int cast of the JToken throws if "remaining" is missing or not a number, which fails
        // the test.
        return (int)JObject.Parse(lib.getPrescribeItemsList_GetDetailItem(item))["remaining"];
    }

    [Fact]
    public void SignInIssuesATokenThatCanBeSetAgain()
    {
        Gateway lib = Lib();
        string reply = lib.Auth_login("");
        // A token of 32 characters, with session and request ids that carry fixed prefixes, is
        // what the stub issues.
        Assert.Equal(32, lib.GetCurAccessToken().Length);
        Assert.StartsWith("SE", lib.GetCurTokenSessionId());
        Assert.StartsWith("RQ", lib.GetCurTokenRequestId());
        Gateway other = Lib();
        // The raw login reply is enough to give a second client the same token without signing it
        // in; 1 means it was taken.
        Assert.Equal(1, other.SetTokenInfo(reply));
        Assert.Equal(lib.GetCurAccessToken(), other.GetCurAccessToken());
        // Text that cannot be parsed returns 0 instead of throwing.
        Assert.Equal(0, other.SetTokenInfo("not json"));
        Gateway wrong = Lib(password: "bad");
        // A failed call returns the literal "ERROR", and the reason is read from
        // WebClientGetLastError.
        Assert.Equal("ERROR", wrong.Auth_login(""));
        Assert.Contains("username, password or cid is wrong", wrong.WebClientGetLastError());
        // A password with a quote and a backslash still signs in, so the client must escape them
        // in the request body.
        Gateway quoted = Lib("user3", "pa\"ss\\3");
        quoted.Auth_login("");
        Assert.Equal(32, quoted.GetCurAccessToken().Length);
    }

    [Fact]
    public void CaptchaSignInTakesTheCodeOfTheNewPicture()
    {
        Gateway lib = Lib("user2", "pass2");
        string first = null;
        bool shown = false;
        // The first handler records the captcha shown, checks the picture box has an image and
        // presses Retry. The second types the stub's code and presses OK; the lambda is read late,
        // so it gets the code of the new picture.
        Person.Answers(f => { first = m_Stub.LastCaptcha; shown = ((PictureBox)f.Controls["pictureBox1"]).Image != null; Person.Press(DialogResult.Retry)(f); },
            Person.Press(DialogResult.OK, "VerifyCaptchaTx", () => m_Stub.LastCaptcha));
        lib.Auth_login("");
        Assert.True(shown);
        // Proves that Retry made the stub issue a different captcha.
        Assert.NotEqual(first, m_Stub.LastCaptcha);
        Assert.Equal(32, lib.GetCurAccessToken().Length);
    }

    [Fact]
    public void WrongCaptchaCodeIsRefused()
    {
        Gateway lib = Lib("user2", "pass2");
        // "1" is a code the stub refuses.
        Person.Answers(Person.Press(DialogResult.OK, "VerifyCaptchaTx", () => "1"));
        Assert.Equal("ERROR", lib.Auth_login(""));
        Assert.Contains("captcha code is wrong", lib.WebClientGetLastError());
        // After the failed sign-in the token is the empty string, not null.
        Assert.Equal("", lib.GetCurAccessToken());
    }

    [Fact]
    public void CaptchaThatCannotBeFetchedAgainEndsTheSignIn()
    {
        Gateway lib = Lib("user2", "pass2");
        // The stub is stopped before Retry, so the new picture cannot be fetched and sign-in
        // returns ERROR; Dispose stops it a second time.
        Person.Answers(f => { m_Stub.Stop(); Person.Press(DialogResult.Retry)(f); });
        Assert.Equal("ERROR", lib.Auth_login(""));
    }

    [Fact]
    public void SignInBySmsCode()
    {
        Gateway lib = Lib();
        // The handler reads the stub's latest one-time code when the dialog appears.
        Person.Answers(Person.Press(DialogResult.OK, "OtpCodeTx", () => m_Stub.LastOtp));
        lib.Auth_SendOtp("");
        Assert.Equal(32, lib.GetCurAccessToken().Length);
        // A mobile number that is too short fails at the sending step.
        Assert.Equal("ERROR", Lib(mobile: "0912").Auth_SendOtp(""));
    }

    [Fact]
    public void FreshTokenReplacesTheOldOne()
    {
        Gateway lib = SignedIn();
        string old = lib.GetCurAccessToken();
        // A refresh gives a new token, and the call that follows proves the stub accepts it.
        lib.Auth_GetToken("");
        Assert.NotEqual(old, lib.GetCurAccessToken());
        lib.technicalManagerList("");
        Assert.Equal(1, lib.technicalManagerListRes_GetDataCount());
        // This account never signed in during the test, so there is no token to refresh.
        Gateway none = Lib("user2", "pass2");
        Assert.Equal("ERROR", none.Auth_GetToken(""));
        Assert.Contains("user holds no token", none.WebClientGetLastError());
    }

    [Fact]
    public void CaptchaOnASignedInCallIsAnsweredThenCallsGoOn()
    {
        Gateway lib = Lib("user2", "pass2");
        Person.Answers(Person.Press(DialogResult.OK, "VerifyCaptchaTx", () => m_Stub.LastCaptcha));
        lib.Auth_login("");
        // These two calls pass without a dialog; the stub challenges the third call.
        lib.Eligible("", Patient);
        lib.Eligible("", Patient);
        // Handlers are queued before that third call: Retry for one new picture, then OK with its
        // code.
        Person.Answers(Person.Press(DialogResult.Retry), Person.Press(DialogResult.OK, "VerifyCaptchaTx", () => m_Stub.LastCaptcha));
        // Once the captcha is answered, the interrupted call still returns the eligibility data.
        Assert.Contains("Diabetes", lib.Eligible("", Patient));
        // The client keeps the last captcha, so it can be queried and saved; the stub's picture is
        // 120 pixels wide.
        Assert.Equal(1, lib.IsCapchaResult());
        Assert.Equal(1, lib.SaveCapchaResultImage(Temp(".png")));
        Assert.Equal(120, lib.GetCapchaResultImage().Width);
        lib.Eligible("", Patient);
        Assert.Equal(2, lib.Eligible_GetDiseasesCount());
        // The stub is stopped while the captcha dialog is open, so the refetch fails and the call
        // ends in ERROR.
        Person.Answers(f => { m_Stub.Stop(); Person.Press(DialogResult.Retry)(f); });
        Assert.Equal("ERROR", lib.Eligible("", Patient));
    }

    [Fact]
    public void EligibilityGivesDiseasesAndPhoto()
    {
        Gateway lib = SignedIn();
        lib.Eligible("", Patient);
        Assert.Equal(2, lib.Eligible_GetDiseasesCount());
        // Each description joins the disease name, its code in brackets and the expiry after " -".
        Assert.Equal("Diabetes (E11) -2027-01-01", lib.Eligible_GetDiseasesItemDes(0));
        // AllDes joins every item's description with the separator given.
        Assert.Equal("Diabetes (E11) -2027-01-01; Hypertension (I10) -2027-06-01", lib.Eligible_GetDiseasesAllDes("; "));
        Assert.Contains("\"diseasesCode\":\"I10\"", lib.Eligible_GetDiseasesItem(1));
        Assert.Equal(1, lib.SaveEligibleResultImage(Temp(".png")));
        Assert.Equal(40, lib.GetEligibleResultImage().Height);
        Assert.Contains("\"hid\":\"HID", lib.eligibleHid("", Patient, "09127777777"));
        Assert.Equal("ERROR", lib.eligibleHid("", Patient, "0912"));
        // After a failed call the disease count drops to 0, so the accessors reflect the latest
        // call, not an earlier success.
        Assert.Equal("ERROR", lib.Eligible("", "999"));
        Assert.Contains("patient 999 is not known", lib.WebClientGetLastError());
        Assert.Equal(0, lib.Eligible_GetDiseasesCount());
    }

    [Fact]
    public void TechnicalManagers()
    {
        Gateway lib = SignedIn();
        lib.technicalManagerList("");
        Assert.Equal(1, lib.technicalManagerListRes_GetDataCount());
        Assert.Contains("T500", lib.technicalManagerListRes_GetDataItem(0));
    }

    [Fact]
    public void PrescribedItemsWithTheirBulks()
    {
        Gateway lib = SignedIn();
        // Must run first: Remaining loads the list that the following accessors read.
        Assert.Equal(4, Remaining(lib, 0));
        Assert.Contains("\"prescriptionUuid\":\"PU100\"", lib.getPrescribeItemsList_GetData());
        Assert.Equal(2, lib.getPrescribeItemsList_GetDetailCount());
        Assert.Contains("\"prescribeServiceUuid\":\"S1\"", lib.getPrescribeItemsList_GetDetailItem(0));
        Assert.Equal(2, lib.getPrescribeItemsList_DetailItem_GetBulkCount(0));
        // Bulks are returned as compact JSON, one per index.
        Assert.Equal("{\"bulkId\":2,\"count\":2}", lib.getPrescribeItemsList_DetailItem_GetBulkData(0, 1));
    }

    [Fact]
    public void RegistrationAnswersPerItemAndKeepsTheAccepted()
    {
        Gateway lib = SignedIn();
        Register(lib);
        Assert.Equal(2, lib.registerInitialPrescriptionRes_GetDataCount());
        // An item's messages are joined with the separator given; one message gives just its text.
        Assert.Equal("accepted", lib.registerInitialPrescriptionRes_GetDataItemMessages(0, "|"));
        Assert.Contains("\"prescribeServiceUuid\":\"S1\"", lib.registerInitialPrescriptionRes_GetDataItem(0));
        Assert.Equal(1, lib.registerInitialPrescriptionRes_GetDataItemMessageCount(1));
        Assert.Equal("{\"message\":\"count 2 is over what is left (1)\"}", lib.registerInitialPrescriptionRes_GetDataItemMessageItem(1, 0));
        // 4 left minus 3 registered leaves 1.
        Assert.Equal(1, Remaining(lib, 0));
    }

    [Fact]
    public void PaperRegistrationChecksTheServices()
    {
        Gateway lib = SignedIn();
        lib.registerInitialPaperPrescription_Prepare(2);
        // C30 is a service the stub knows, while C99 is not, so only the first is accepted.
        lib.registerInitialPaperPrescription_Add2List(0, 1, "C30", 2, 3, "1", "10", "", 0, 0, 1, 1, 0);
        lib.registerInitialPaperPrescription_Add2List(1, 1, "C99", 1, 1, "1", "10", "", 0, 0, 1, 1, 0);
        lib.registerInitialPaperPrescription("", Patient, "M100", 1, "T500", 1, "09127777777", 0, 1);
        Assert.Equal(2, lib.registerInitialPaperPrescriptionRes_GetDataCount());
        Assert.Contains("\"code\":\"C30\"", lib.registerInitialPaperPrescriptionRes_GetDataItem(0));
        Assert.Equal("accepted", lib.registerInitialPaperPrescriptionRes_GetDataItemMessages(0, "|"));
        Assert.Equal("service C99 is not known", lib.registerInitialPaperPrescriptionRes_GetDataItemMessages(1, "|"));
    }

    [Fact]
    public void PresentationIsConfirmed()
    {
        Gateway lib = SignedIn();
        Register(lib);
        lib.confirmPrescriptionPresentation("", Patient, "PU100", "REF1");
        Assert.Equal(1, lib.confirmPrescriptionPresentation_GetDataCount());
        Assert.Contains("\"status\":\"confirmed\"", lib.confirmPrescriptionPresentation_GetDataItem(0));
        // An unknown prescription uuid fails the confirmation.
        Assert.Equal("ERROR", lib.confirmPrescriptionPresentation("", Patient, "PU999", "REF1"));
    }

    [Fact]
    public void DeletedPresentationGivesBackWhatWasLeft()
    {
        Gateway lib = SignedIn();
        Register(lib);
        // Deleting the registration returns the 3 taken, so 1 plus 3 gives 4 again.
        Assert.Contains("\"deleted\":1", lib.deletePrescription("", Patient, "K100"));
        Assert.Equal(4, Remaining(lib, 0));
        // Nothing is left to delete on the second try.
        Assert.Equal("ERROR", lib.deletePrescription("", Patient, "K100"));
    }

    [Fact]
    public void BarcodeIsReservedAndFreed()
    {
        Gateway lib = SignedIn();
        // The presentation uuid is read from the first item of Register's raw reply.
        string presentation = (string)JObject.Parse(Register(lib))["data"][0]["presentationUuid"];
        Assert.Contains("reserved", lib.inquiryAuthenticity("", "C10", "BC1", "1", Patient, presentation));
        // A barcode that is already reserved cannot be reserved again.
        Assert.Equal("ERROR", lib.inquiryAuthenticity("", "C10", "BC1", "1", Patient, presentation));
        Assert.Contains("is not free", lib.WebClientGetLastError());
        Assert.Contains("\"status\":\"free\"", lib.deleteAuthenticity("", "BC1", "S1"));
        // The barcode is reserved again so that the second delete form has something to free.
        lib.inquiryAuthenticity("", "C10", "BC1", "1", Patient, presentation);
        Assert.Contains("\"status\":\"free\"", lib.deleteAuthenticity2("", "C10", "BC1", "1", Patient, presentation, "S1"));
        // Freeing a barcode that is already free fails.
        Assert.Equal("ERROR", lib.deleteAuthenticity("", "BC1", "S1"));
    }

    [Fact]
    public void CodeIsConvertedBetweenTerminologies()
    {
        Gateway lib = SignedIn();
        lib.convertByTerminology("", "C10", "IRC", "GTIN");
        Assert.Equal(1, lib.convertByTerminologyRes_GetDataCount());
        Assert.Equal("{\"code\":\"6260000000010\",\"terminology\":\"GTIN\"}", lib.convertByTerminologyRes_GetDataItem(0));
    }

    [Fact]
    public void PrintedPresentationIsWrittenToTheFile()
    {
        Gateway lib = SignedIn();
        Register(lib);
        string file = Temp(".txt");
        lib.printPresentation("", Patient, "K100", "1", file);
        // The printed file lists each item as code "x" count.
        Assert.Contains("C10 x 3", File.ReadAllText(file));
    }

    [Fact]
    public void EditChangesTheCountWithinWhatIsLeft()
    {
        Gateway lib = SignedIn();
        Register(lib);
        // One slot is prepared, and SetItem later overwrites slot 0 again without a new Prepare.
        lib.editPrescription_Prepare(1);
        lib.editPrescription_SetItem(0, "S1", "IRC", "C10", 4, 0, 4, "1", "10", "", 1, 0, 0, 1, 1, 0);
        lib.editPrescription("", "REF1", "PU100");
        Assert.Equal(1, lib.editPrescriptionRes_GetDataCount());
        Assert.Contains("\"accepted\":true", lib.editPrescriptionRes_GetDataItem(0));
        // 3 already registered plus 1 left gives 4 available, so setting 4 leaves 0.
        Assert.Equal(0, Remaining(lib, 0));
        lib.editPrescription_SetItem(0, "S1", "IRC", "C10", 5, 0, 4, "1", "10", "", 1, 0, 0, 1, 1, 0);
        lib.editPrescription("", "REF1", "PU100");
        // With 4 now on the prescription and 0 left, 4 is available, so 5 is refused.
        Assert.Contains("count 5 is over what is left (4)", lib.editPrescriptionRes_GetDataItem(0));
    }

    [Fact]
    public void ServiceListsByTypePageAndCode()
    {
        Gateway lib = SignedIn();
        lib.getAllServiceListByType("", 1, "1");
        Assert.Equal(1, lib.getAllServiceListByTypeRes_GetDataCount());
        Assert.Contains("C30", lib.getAllServiceListByTypeRes_GetDataItem(0));
        lib.getServiceByTypeAndCode("", "C20", "1");
        Assert.Equal(1, lib.getServiceByTypeAndCodeRes_GetDataCount());
        Assert.Contains("Losartan", lib.getServiceByTypeAndCodeRes_GetDataItem(0));
        // The first argument is a page or type selector, which differs from the typed list above.
        lib.getAllUnPrescribedServiceListByType("", 0, "1");
        Assert.Equal(1, lib.getAllUnPrescribedServiceListByTypeRes_GetDataCount());
        Assert.Contains("Vitamin C", lib.getAllUnPrescribedServiceListByTypeRes_GetDataItem(0));
    }

    [Fact]
    public void ConsumptionsByShape()
    {
        Gateway lib = SignedIn();
        lib.getAllConsumptionListByShape("", "TAB");
        Assert.Equal(1, lib.getAllConsumptionListByShapeRes_GetDataCount());
        Assert.Contains("Oral", lib.getAllConsumptionListByShapeRes_GetDataItem(0));
        lib.getAllConsumptionInstructionListByShape("", "TAB");
        // Index 1 is the second instruction for the same shape.
        Assert.Equal(2, lib.getAllConsumptionInstructionListByShapeRes_GetDataCount());
        Assert.Contains("Before sleep", lib.getAllConsumptionInstructionListByShapeRes_GetDataItem(1));
    }

    [Fact]
    public void DocumentsAreUploadedListedAndDeleted()
    {
        Gateway lib = SignedIn();
        string file = Temp(".txt");
        File.WriteAllText(file, "scan");
        // The file holds "scan", so the reported size is 4 bytes.
        Assert.Contains("\"size\":4", lib.uploadMultiple("", "PU100", "lab result", "S1", 3, file));
        // Empty date bounds list every prescription that has documents.
        lib.getPrescriptionHaveDocumentFile("", Patient, "", "");
        Assert.Equal(1, lib.getPrescriptionHaveDocumentFileRes_GetDataCount());
        Assert.Contains("\"trackingCode\":\"K100\"", lib.getPrescriptionHaveDocumentFileRes_GetDataItem(0));
        Assert.Equal(1, lib.getPrescriptionHaveDocumentFileRes_DtlGetDataCount(0));
        Assert.Contains(Path.GetFileName(file), lib.getPrescriptionHaveDocumentFileRes_DtlGetDataItem(0, 0));
        Assert.Contains("\"removed\":1", lib.deleteUploadedDocumentFile("", "PU100", "S1"));
        lib.getPrescriptionHaveDocumentFile("", Patient, "", "");
        // Once its only file is removed, the prescription no longer appears in the list.
        Assert.Equal(0, lib.getPrescriptionHaveDocumentFileRes_GetDataCount());
        // Quotes and a line break must survive the upload and the list reply unchanged.
        string description = "says \"urgent\"" + Environment.NewLine + "page 2";
        lib.uploadMultiple("", "PU100", description, "S1", 3, file);
        lib.getPrescriptionHaveDocumentFile("", Patient, "", "");
        Assert.Equal(description, (string)JObject.Parse(lib.getPrescriptionHaveDocumentFileRes_DtlGetDataItem(0, 0))["description"]);
    }

    [Fact]
    public void DoctorsAndSpecialities()
    {
        Gateway lib = SignedIn();
        Assert.Contains("Jafari", lib.inquiryDoctor("", "M100", "1"));
        Assert.Equal("ERROR", lib.inquiryDoctor("", "M999", "1"));
        // The search term matches two specialities, and the second is the cardiology one.
        lib.getSpecialityListByName("", "internal", 0);
        Assert.Equal(2, lib.getSpecialityListByNameRes_GetDataCount());
        Assert.Contains("Internal cardiology", lib.getSpecialityListByNameRes_GetDataItem(1));
        lib.centerDoctorList("");
        Assert.Equal(1, lib.centerDoctorListRes_GetDataCount());
        Assert.Contains("M100", lib.centerDoctorListRes_GetDataItem(0));
    }

    [Fact]
    public void HistoryListsPresentationsAndTheirItems()
    {
        Gateway lib = SignedIn();
        string presentation = (string)JObject.Parse(Register(lib))["data"][0]["presentationUuid"];
        lib.getHistoryPresentation("", Patient, "", "");
        Assert.Equal(1, lib.getHistoryPresentationRes_GetDataCount());
        Assert.Contains(presentation, lib.getHistoryPresentationRes_GetDataItem(0));
        // A range that holds no presentation gives an empty list.
        lib.getHistoryPresentation("", Patient, "2000-01-01", "2000-12-31");
        Assert.Equal(0, lib.getHistoryPresentationRes_GetDataCount());
        lib.getSubHistoryPresentation("", Patient, presentation);
        Assert.Equal(1, lib.getSubHistoryPresentationRes_GetDataCount());
        Assert.Contains("\"count\":3", lib.getSubHistoryPresentationRes_GetDataItem(0));
        Assert.Equal("ERROR", lib.getSubHistoryPresentation("", Patient, "PR999"));
        // A failed sub-history call clears the list, and asking for item 0 then gives "" instead
        // of throwing.
        Assert.Equal(0, lib.getSubHistoryPresentationRes_GetDataCount());
        Assert.Equal("", lib.getSubHistoryPresentationRes_GetDataItem(0));
    }

    [Fact]
    public void DiagnosticsKeepTheLastCall()
    {
        Gateway lib = SignedIn();
        string reply = lib.Eligible("", Patient);
        // The URL is the stub base plus the route, so the test relies on Url ending in a slash.
        Assert.Equal(m_Stub.Url + "v1/eligible", lib.GetLastWebURL());
        Assert.Contains(Patient, lib.GetLastWebJSON());
        Assert.Equal(reply, lib.GetLastWebResult());
        // The curl text carries the bearer header with the token now in use.
        Assert.Contains("-H \"Authorization: bearer " + lib.GetCurAccessToken() + "\"", lib.GetLastCurl());
    }

    [Fact]
    public void CallsThroughTheWrapperGiveTheSameResult()
    {
        // A second stub plays the wrapper that the client posts its calls to once SetWraperConfig
        // is on.
        WrapperStub wrapper = (WrapperStub)new WrapperStub().Start(0);
        Gateway lib = Lib();
        lib.SetWraperConfig(true, wrapper.Url + "api/WraperAPIUploadString");
        lib.Auth_login("");
        lib.Eligible("", Patient);
        Assert.Equal("Diabetes (E11) -2027-01-01", lib.Eligible_GetDiseasesItemDes(0));
        // A successful call through the wrapper leaves no error text.
        Assert.Equal("", lib.WebClientGetLastError());
        // Gateway errors still reach WebClientGetLastError when they pass through the wrapper.
        Assert.Equal("ERROR", lib.Eligible("", "999"));
        Assert.Contains("patient 999 is not known", lib.WebClientGetLastError());
        wrapper.Stop();
        // With the wrapper stopped, calls fail even though the gateway stub still runs.
        Assert.Equal("ERROR", lib.Eligible("", Patient));
    }
}
