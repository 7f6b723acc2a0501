using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using JalnoRex;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;

public class JalnoRexTests : IDisposable
{
    /// <summary>
    /// Start(0) makes StubServer pick a free loopback port, and Start returns the same object, so
    /// the cast holds; because the instance is new for every test, deliveries and unit ids never
    /// carry over between tests.
    /// </summary>
    readonly ErxStub m_Stub = (ErxStub)new ErxStub().Start(0);
    /// <summary>
    /// This is a national number the stub knows; tests use 999 when they want the unknown-patient
    /// refusal.
    /// </summary>
    const string Patient = "0012345678";

    public void Dispose()
    {
        m_Stub.Stop();
    }

    /// <summary>
    /// The stub's Url ends in a slash, which is trimmed because the client is given a base address.
    /// With the defaults (terminal 1001, term1, secret1, pharm1, pass1) the tests get a token and
    /// sessions; tests pass other values to provoke refusals.
    /// </summary>
    JalnoRexDLL Lib(string pharmacy = "pharm1", string password = "pass1", string terminalPassword = "secret1")
    {
        JalnoRexDLL lib = new JalnoRexDLL();
        lib.SetParameters(m_Stub.Url.TrimEnd('/'), "1001", "term1", terminalPassword, pharmacy, password, "127.0.0.1", "tests");
        return lib;
    }

    /// <summary>
    /// A fresh GUID name on every call keeps tests from writing to or reading each other's output
    /// files.
    /// </summary>
    static string Temp(string ext)
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
    }

    /// <summary>Signs in and opens the patient; returns the patient's session id.</summary>
    static string Open(JalnoRexDLL lib)
    {
        // Most tests call this without SessionCpartyOpen first, so the tests expect the patient
        // open to sign the pharmacy in when needed; the empty path asks for no photo file.
        lib.SessionCitizenOpen(Patient, "", "");
        return lib.GetSessionCitizenID();
    }

    static string Check(JalnoRexDLL lib, string citizen, float count)
    {
        // This asks for count units of IRC1 under item T100. With 3 left in the stub's data, 2 is
        // allowed and 4 is not; the raw reply is returned for the CheckRes_ helpers.
        return lib.SubscriptionCheckDeliver(citizen, "T100", count, "IRC1", "drug", "", "", "", 1, false, "", "", "");
    }

    static string CheckCode(string reply)
    {
        // Reads info.checkCode; on a refusal reply without an info object the indexing hits null
        // and throws.
        return (string)JObject.Parse(reply)["info"]["checkCode"];
    }

    /// <summary>Checks two of IRC1 and delivers them with unit id U1; returns the check code.</summary>
    static string Deliver(JalnoRexDLL lib, string citizen)
    {
        // PrescriptionDeliverPrepare(1) must come before index 0 is filled. The detail gets the
        // whole check reply, not just its code, with U1 as the unit id.
        string check = Check(lib, citizen, 2);
        lib.PrescriptionDeliverPrepare(1);
        lib.PrescriptionDeliverPrepareAddDetail(0, check, "U1", "1");
        // Afterwards 2 of IRC1's 3 are delivered and U1 is in use, which
        // ConfirmOverWhatIsLeftIsRefused and the delete and search tests rely on.
        lib.PrescriptionDeliver(citizen, "P100", "");
        return CheckCode(check);
    }

    [Fact]
    public void TokenIsFetchedAndCanBeSetAgain()
    {
        JalnoRexDLL lib = Lib();
        string token = lib.TokenFetch("");
        // The stub hands out 32-character tokens; passing GetTokenJSON to a fresh client through
        // TokenSet must give the same token back without a new fetch.
        Assert.Equal(32, token.Length);
        Assert.Equal(token, lib.GetToken());
        Assert.Equal(token, Lib().TokenSet(lib.GetTokenJSON()));
    }

    [Fact]
    public void WrongTerminalPasswordGetsNoToken()
    {
        JalnoRexDLL lib = Lib(terminalPassword: "bad");
        // A refused fetch returns the refusal text and leaves the token empty, and a later
        // pharmacy session open reports the same refusal.
        Assert.Contains("terminal, username or password is wrong", lib.TokenFetch(""));
        Assert.Equal("", lib.GetToken());
        Assert.Contains("terminal, username or password is wrong", lib.SessionCpartyOpen(""));
    }

    [Fact]
    public void PharmacySessionCarriesThePharmacyData()
    {
        JalnoRexDLL lib = Lib();
        lib.SessionCpartyOpen("");
        Assert.StartsWith("CS", lib.GetSessionCpartyID());
        // The access nodes are joined with Environment.NewLine, so the expected text is built the
        // same way.
        Assert.Equal("deliver" + Environment.NewLine + "search", lib.SessionCpartyAccessNodes());
        Assert.Equal("night-shift", lib.SessionCpartyAdditionalProperties());
        Assert.Equal("دکتر رضایی:11111", lib.SessionCpartyPartyLicenses());
        JalnoRexDLL other = Lib();
        // A second client given this session JSON must report the same session id, so one sign-in
        // can be shared between clients.
        Assert.Equal(lib.GetSessionCpartyID(), other.SetSessionCpartyJSON(lib.GetSessionCpartyJSON()));
        Assert.Contains("wrong", Lib(password: "bad").SessionCpartyOpen(""));
    }

    [Fact]
    public void TwoStepSignInTakesTheSentCode()
    {
        // pharm2 is the pharmacy whose sign-in needs a second step with a sent code.
        JalnoRexDLL lib = Lib("pharm2", "pass2");
        // This scripts the answer to the code prompt. The lambda reads LastOtp only when the
        // prompt is answered, which is after SessionCpartyOpen has made the stub send the code;
        // reading it at this point would be too early.
        Person.Answers(Person.Press(DialogResult.OK, "OtpCodeTx", () => m_Stub.LastOtp));
        string reply = lib.SessionCpartyOpen("");
        Assert.Contains("تایید احراز هویت دو مرحله ای", reply);
        // The reply to the two-step sign-in is itself session JSON that another client accepts.
        Assert.Equal(lib.GetSessionCpartyID(), Lib("pharm2", "pass2").SetSessionCpartyJSON(reply));
        Assert.StartsWith("CZ", Open(lib));
    }

    [Theory]
    [InlineData(DialogResult.OK)]
    [InlineData(DialogResult.Cancel)]
    public void WrongOrCancelledTwoStepCodeLeavesTheSessionClosed(DialogResult button)
    {
        JalnoRexDLL lib = Lib("pharm2", "pass2");
        // Both a wrong code confirmed with OK and a cancel must leave the pharmacy session closed,
        // and a later patient open then reports that instead of signing in by itself.
        Person.Answers(Person.Press(button, "OtpCodeTx", () => "1"));
        Assert.Contains("خطا در احراز هویت دو مرحله ای", lib.SessionCpartyOpen(""));
        Assert.Contains("pharmacy session is not open", lib.SessionCitizenOpen(Patient, "", ""));
        // Sending the real code afterwards through SessionCpartyOtpCheck completes the sign-in,
        // and the patient session then opens.
        lib.SessionCpartyOtpCheck(m_Stub.LastOtp);
        Assert.StartsWith("CZ", Open(lib));
    }

    [Fact]
    public void PatientSessionSavesThePhoto()
    {
        JalnoRexDLL lib = Lib();
        string file = Temp(".png");
        lib.SessionCitizenOpen(Patient, file, "");
        // The saved photo is expected to be 120 pixels wide, the width of the bitmap
        // StubServer.Png draws.
        using (Image photo = Image.FromFile(file))
            Assert.Equal(120, photo.Width);
        Assert.StartsWith("CZ", lib.GetSessionCitizenID());
        Assert.Equal(lib.GetSessionCitizenID(), Lib().SetSessionCitizenJSON(lib.GetSessionCitizenJSON()));
        // An unknown national number returns the refusal and clears the patient session id held
        // from the earlier open.
        Assert.Contains("national number is not known", lib.SessionCitizenOpen("999", "", ""));
        Assert.Equal("", lib.GetSessionCitizenID());
        Assert.Contains("pharmacy username or password is wrong", Lib(password: "bad").SessionCitizenOpen(Patient, "", ""));
    }

    [Fact]
    public void CellphoneChangeIsKept()
    {
        JalnoRexDLL lib = Lib();
        // The change goes through the open patient session and must persist in the stub's memory,
        // so reopening the patient returns the new number.
        lib.CitizenCellphoneChange(Open(lib), "09129999999", "");
        Assert.Contains("09129999999", lib.SessionCitizenOpen(Patient, "", ""));
    }

    [Fact]
    public void PrescriptionByPrintCodeListsItsItems()
    {
        JalnoRexDLL lib = Lib();
        lib.PrescriptionFetchPrintcode(Open(lib), "P100", "");
        // P100 holds two items; the first is IRC1 with 3 requested and none delivered yet.
        Assert.Equal(2, lib.GetCurPrescription_Count());
        Assert.Contains("\"serviceNationalNumber\":\"IRC1\"", lib.GetCurPrescription_item(0));
        Assert.Equal("3", lib.GetCurPrescriptionDetailFieldIndex(0, "numberOfRequest"));
        Assert.Equal(0, lib.GetCurPrescriptionDelivered_item(0));
        Assert.Contains("not known", lib.PrescriptionFetchPrintcode(lib.GetSessionCitizenID(), "P999", ""));
    }

    [Fact]
    public void CheckDeliverPricesAnAllowedItem()
    {
        JalnoRexDLL lib = Lib();
        string reply = Check(lib, Open(lib), 2);
        // The client keeps the last check request and reply: the kept reply equals the returned
        // one, and the request names IRC1.
        Assert.Equal(reply, lib.SubscriptionCheckDeliver_LastestRep());
        Assert.Contains("\"nationalNumber\":\"IRC1\"", lib.SubscriptionCheckDeliver_LastestReq());
        // IsAllowed and ShouldSendToEsalat come back as True/False while HasContract comes back as
        // true, so comparisons must match each field's casing.
        Assert.Equal("True", lib.CheckRes_IsAllowed(reply));
        Assert.Equal("true", lib.CheckRes_HasContract(reply));
        Assert.Equal("False", lib.CheckRes_ShouldSendToEsalat(reply));
        // Base price 12000 times count 2 gives the total of 24000, and orgAmount 16800 is 70% of
        // that.
        Assert.Contains("\"total\":24000.0,\"orgAmount\":16800.0", lib.CheckRes_Calculated(reply));
        Assert.Contains("\"basePrice\":12000.0", lib.CheckRes_TariffInfo(reply));
        Assert.Contains("\"resultMessage\":\"priced\"", lib.CheckRes_PriceInfoMessages(reply));
        // Info messages carry an [INFO] prefix and refusal reasons an [ERROR] prefix; an allowed
        // check leaves the snake messages empty.
        Assert.Contains("[INFO]allowed: 2 of 3 left", lib.CheckRes_InfoMessages(reply));
        Assert.Equal("", lib.CheckRes_SnakeMessages(reply));
    }

    [Fact]
    public void ItemOverWhatIsLeftIsNotAllowed()
    {
        JalnoRexDLL lib = Lib();
        string reply = Check(lib, Open(lib), 4);
        Assert.Equal("False", lib.CheckRes_IsAllowed(reply));
        // A count of 4 against the 3 left is not allowed, and the reason appears among the snake
        // messages.
        Assert.Contains("[ERROR]count 4 is over what is left (3)", lib.CheckRes_SnakeMessages(reply));
    }

    [Fact]
    public void RefusedCheckHandsBackTheReason()
    {
        JalnoRexDLL lib = Lib();
        string reply = lib.SubscriptionCheckDeliver(Open(lib), "T100", 1, "IRC9", "drug", "", "", "", 1, false, "", "", "");
        // An unknown product makes the call return the refusal text instead of a check, and that
        // text is still kept as the latest reply.
        Assert.Contains("product IRC9 is not known", reply);
        Assert.Equal(reply, lib.SubscriptionCheckDeliver_LastestRep());
        // A wrong pharmacy password is refused before any patient is needed, so an empty citizen
        // id is enough here.
        Assert.Contains("pharmacy username or password is wrong", Check(Lib(password: "bad"), "", 1));
    }

    [Fact]
    public void CheckIsPricedAgainWithTheBasePriceGiven()
    {
        JalnoRexDLL lib = Lib();
        string citizen = Open(lib);
        // This reprices an existing check by its code: a base price of 15000 times count 2 gives a
        // total of 30000.
        string reply = lib.SubscriptionCheckDeliverPrice(citizen, "T100", CheckCode(Check(lib, citizen, 2)), 15000, "");
        Assert.Contains("\"total\":30000.0", lib.CheckRes_Calculated(reply));
    }

    [Fact]
    public void UnitIdIsLookedUpAndReactivated()
    {
        JalnoRexDLL lib = Lib();
        string citizen = Open(lib);
        string check = CheckCode(Check(lib, citizen, 1));
        // In the stub's data U2 starts free and U3 starts in use, and U9 is unknown. Reactivating
        // U3 frees it. The first reply is compared whole, so its field order and spacing matter.
        Assert.Equal("{\"resCode\":0,\"resMessage\":\"unit id is free\"}", lib.SubscriptionInqueryUid(citizen, check, 1, "U2", ""));
        Assert.Contains("unit id is used", lib.SubscriptionInqueryUid(citizen, check, 1, "U3", ""));
        Assert.Contains("unit id reactivated", lib.SubscriptionReactiveUid(citizen, check, 1, "U3", ""));
        Assert.Contains("unit id is free", lib.SubscriptionInqueryUid(citizen, check, 1, "U3", ""));
        Assert.Contains("not known", lib.SubscriptionInqueryUid(citizen, check, 1, "U9", ""));
    }

    [Fact]
    public void DeliveryIsConfirmedAndShowsInThePrescription()
    {
        JalnoRexDLL lib = Lib();
        string citizen = Open(lib);
        string check = Check(lib, citizen, 2);
        lib.PrescriptionDeliverPrepare(1);
        lib.PrescriptionDeliverPrepareAddDetail(0, check, "U1", "1");
        string reply = lib.PrescriptionDeliver(citizen, "P100", "");
        // The first delivery of P100 gets sequence number 1.
        Assert.Contains("\"sequenceNumber\":1", reply);
        Assert.Contains("[INFO]delivered " + CheckCode(check), lib.PrescriptionDeliver_InfoMessages(reply));
        Assert.Equal("", lib.PrescriptionDeliver_SnakeMessages(reply));
        // The last delivery sent is kept, and it carries the unit id U1.
        Assert.Contains("\"uId\":\"U1\"", lib.PrescriptionDeliver_LatestSend());
        lib.PrescriptionFetchPrintcode(citizen, "P100", "");
        // After the delivery the item's totalDev is 2 and U1 counts as used.
        Assert.Equal("2", lib.GetCurPrescriptionDetailFieldIndex(0, "totalDev"));
        Assert.Contains("unit id is used", lib.SubscriptionInqueryUid(citizen, CheckCode(check), 1, "U1", ""));
        // Delivering again without a new prepare resends the same check, which must be refused.
        Assert.Contains("can't be delivered", lib.PrescriptionDeliver(citizen, "P100", ""));
    }

    [Fact]
    public void ConfirmOverWhatIsLeftIsRefused()
    {
        JalnoRexDLL lib = Lib();
        string citizen = Open(lib);
        // This check of 2 is made while 3 are left. Deliver then uses 2, so at confirm time only 1
        // is left; the confirm must check the count again, and its refusal leaves totalDev at 2.
        string second = Check(lib, citizen, 2);
        Deliver(lib, citizen);
        lib.PrescriptionDeliverPrepare(1);
        lib.PrescriptionDeliverPrepareAddDetail(0, second, "U2", "1");
        Assert.Contains("count 2 of IRC1 is over what is left (1)", lib.PrescriptionDeliver(citizen, "P100", ""));
        lib.PrescriptionFetchPrintcode(citizen, "P100", "");
        Assert.Equal("2", lib.GetCurPrescriptionDetailFieldIndex(0, "totalDev"));
    }

    [Fact]
    public void DeletedDeliveryIsTakenBack()
    {
        JalnoRexDLL lib = Lib();
        string citizen = Open(lib);
        string check = Deliver(lib, citizen);
        // Deleting by check code sets item 0's delivered count back to 0; deleting the same code
        // again finds no delivery.
        lib.PrescriptionDeliveredDelete(check, "");
        lib.PrescriptionFetchPrintcode(citizen, "P100", "");
        Assert.Equal(0, lib.GetCurPrescriptionDelivered_item(0));
        Assert.Contains("no delivery", lib.PrescriptionDeliveredDelete(check, ""));
    }

    [Fact]
    public void PastDeliveriesAreFoundByPatientAndDate()
    {
        JalnoRexDLL lib = Lib();
        string check = Deliver(lib, Open(lib));
        // Empty from and to dates set no date limit, so the one delivery is found; the range in an
        // earlier year finds none.
        lib.SamadDeliveredSearch(Patient, "", "", 0, 10, "");
        Assert.Equal(1, lib.SamadDeliveredSearch_Count());
        Assert.Contains("\"checkCode\":\"" + check + "\"", lib.SamadDeliveredSearch_Item(0));
        lib.SamadDeliveredSearch(Patient, "2000-01-01", "2000-12-31", 0, 10, "");
        Assert.Equal(0, lib.SamadDeliveredSearch_Count());
    }

    [Fact]
    public void ProductsOfAGenericCode()
    {
        JalnoRexDLL lib = Lib();
        // G10 maps to two products; the second is IRC3, with its state as a nested object.
        lib.ProductSearchIrcGeneric(Open(lib), "G10", "");
        Assert.Equal(2, lib.ProductSearchIrcGeneric_Count());
        Assert.Contains("\"nationalNumber\":\"IRC3\"", lib.ProductSearchIrcGeneric_Item(1));
        Assert.Contains("\"state\":{\"isCovered\":true,\"shape\":\"SUSP\"}", lib.ProductSearchIrcGeneric_Item(1));
    }

    [Fact]
    public void QuickSearchHonoursTheMaximum()
    {
        JalnoRexDLL lib = Lib();
        string citizen = Open(lib);
        // The maximum caps the list: 2 matches with a maximum of 5, 1 with a maximum of 1, and
        // AMOXI 500 comes first.
        lib.ProductSearchQuickCombination(citizen, "amoxi", "drug", 5, "");
        Assert.Equal(2, lib.ProductSearchQuickCombination_Count());
        lib.ProductSearchQuickCombination(citizen, "amoxi", "drug", 1, "");
        Assert.Equal(1, lib.ProductSearchQuickCombination_Count());
        Assert.Contains("AMOXI 500", lib.ProductSearchQuickCombination_Item(0));
    }

    [Fact]
    public void PrintedDeliveryIsWrittenToTheFile()
    {
        JalnoRexDLL lib = Lib();
        string check = Deliver(lib, Open(lib));
        string file = Temp(".txt");
        // This writes the printed delivery for that check into the given file, which must contain
        // the check code.
        lib.PrintDeliver(check, file, "");
        Assert.Contains("Check code: " + check, File.ReadAllText(file));
    }

    [Fact]
    public void RawCallsKeepTheLastCallAndTheErrorBody()
    {
        JalnoRexDLL lib = Lib();
        // The slash at the end of the stub's Url joins it to the path. The body uses Lib's default
        // terminal and credentials, so the raw upload returns a token.
        string url = m_Stub.Url + "auth/token/fetch";
        lib.PrepareWebClient("application/json");
        string reply = lib.WebClientUploadString(url, "{\"terminalId\":1001,\"username\":\"term1\",\"password\":\"secret1\"}");
        Assert.Contains("\"token\"", reply);
        Assert.Equal(url, lib.GetLastWebURL());
        Assert.Contains("term1", lib.GetLastWebJSON());
        Assert.Equal(reply, lib.GetLastWebResult());
        // An unknown path gets StubServer's 404 refusal. The raw download returns ERROR, and the
        // refusal body's reason is kept as the last error.
        Assert.Equal("ERROR", lib.WebClientDownloaString(m_Stub.Url + "nowhere"));
        Assert.Contains("unknown path", lib.WebClientGetLastError());
    }

    [Fact]
    public void CallsThroughTheWrapperGiveTheSameResult()
    {
        // A second server on a free port relays calls to the erx stub; it serves only loopback
        // addresses, and the stub's URL is one.
        WrapperStub wrapper = (WrapperStub)new WrapperStub().Start(0);
        JalnoRexDLL lib = Lib();
        lib.SetWraperConfig(true, wrapper.Url + "api/WraperAPIUploadString");
        lib.PrescriptionFetchPrintcode(Open(lib), "P100", "");
        // The relayed fetch must give the same numberOfRequest as a direct call.
        Assert.Equal("3", lib.GetCurPrescriptionDetailFieldIndex(0, "numberOfRequest"));
        JalnoRexDLL refused = Lib(terminalPassword: "bad");
        refused.SetWraperConfig(true, wrapper.Url + "api/WraperAPIUploadString");
        // Through the wrapper a refused fetch returns an empty token, and the last web result is
        // the wrapper's ERROR rather than the refusal text a direct call returns.
        Assert.Equal("", refused.TokenFetch(""));
        Assert.Equal("ERROR", refused.GetLastWebResult());
        wrapper.Stop();
    }
}
