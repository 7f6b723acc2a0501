/*
 * Runs QuateNorDLL against a DrugStub on 127.0.0.1. Lib points all three service URLs at the stub
 * and signs in. Each test then lists prescriptions, reads base data, runs prechecks, submits,
 * commits, removes and relays calls, and checks the JSON and text the client keeps. xUnit creates
 * a new class instance for every test, so each test starts with its own server on a free port,
 * with 10 of H100's first drug available, and Dispose stops the server. Submit and Available are
 * used together: submit a drug, then reread the first drug's AvailableCount to see how much was
 * taken.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;
using QuateNor;
using Stubs;
using Xunit;

public class QuateNorTests : IDisposable
{
    /// <summary>
    /// Start(0) picks a free port, and because the instance is new for every test, submissions
    /// never carry over between tests.
    /// </summary>
    readonly DrugStub m_Stub = (DrugStub)new DrugStub().Start(0);
    /// <summary>
    /// This is a national number the stub knows; 999 stands for an unknown patient in these tests.
    /// </summary>
    const string Patient = "1234567890";

    public void Dispose()
    {
        m_Stub.Stop();
    }

    QuateNorDLL Lib(string password = "pass1")
    {
        QuateNorDLL lib = new QuateNorDLL();
        // The token, service and common calls all go to this one stub, with the trailing slash
        // trimmed.
        lib.TokenURL = lib.ServiceURL = lib.CommonURL = m_Stub.Url.TrimEnd('/');
        // This signs in as pharm1. A wrong password makes GetToken throw a WebException out of
        // this helper, which TokenIsUnquotedAndKept relies on.
        lib.GetToken("", "pharm1", password, "soft1", "soft-secret");
        return lib;
    }

    static int Available(QuateNorDLL lib, string url, string headId)
    {
        // The path is appended directly, so url must end in a slash. For H100 the first drug is
        // the D10 that submissions draw on, with 10 available at the start.
        lib.GetDetailsOfPrescJSON(url + "api/Epresc/GetPrescDetails", headId);
        return (int)JObject.Parse(lib.GetDetailsOfCurPrescJSON(0))["AvailableCount"];
    }

    /// <summary>Submits one drug of a prescription; returns the reply.</summary>
    static string Submit(QuateNorDLL lib, string headId, string drug, string count, string price, string otp = "")
    {
        // This prepares one item for headId, passing otp for drugs that need a patient code. It
        // then fills index 0 with drug, count and unit price and posts; the Get...Response helpers
        // read the kept result afterwards.
        lib.PrepareEPresc4Send(headId, "", "", otp, 1, "");
        lib.SetDetail4EPresc4Send(0, drug, "", "", count, "", price, "", "", "", "", "", "", "");
        return lib.PostEPresc("");
    }

    [Fact]
    public void TokenIsUnquotedAndKept()
    {
        QuateNorDLL lib = Lib();
        // The kept token is 32 characters long.
        Assert.Equal(32, lib.Token.Length);
        Assert.Throws<WebException>(() => Lib("bad"));
    }

    [Fact]
    public void PatientsPrescriptionsAreListed()
    {
        QuateNorDLL lib = Lib();
        lib.GetHeadPrescs("", Patient);
        // The patient has two heads with H100 first; the second form, with tracking code TR200,
        // narrows the list to one.
        Assert.Equal(2, lib.GetHeadPrescsCount());
        Assert.Contains("\"HeadEprscId\":\"H100\"", lib.GetHeadPrescsDetailJSON(0));
        lib.GetHeadPrescs2("", Patient, "TR200");
        Assert.Equal(1, lib.GetHeadPrescsCount());
        Assert.Contains("\"doctorFullName\":\"Hamid Nouri\"", lib.GetHeadPrescsDetailJSON(0));
        // An unknown patient returns the refusal and clears the list kept from the previous call,
        // so the count drops to 0.
        Assert.Contains("patient 999 is not known", lib.GetHeadPrescs("", "999"));
        Assert.Equal(0, lib.GetHeadPrescsCount());
    }

    [Fact]
    public void DrugsOfAPrescription()
    {
        QuateNorDLL lib = Lib();
        // H100 has two drugs: the first has 10 available, and the second is the insulin pen.
        Assert.Equal(10, Available(lib, m_Stub.Url, "H100"));
        Assert.Equal(2, lib.GetDetailsOfCurPrescCount());
        Assert.Contains("\"DrugName\":\"Insulin Pen\"", lib.GetDetailsOfCurPrescJSON(1));
    }

    [Fact]
    public void Entitlement()
    {
        QuateNorDLL lib = Lib();
        Assert.Contains("\"HasHealthDeserve\":\"1\"", lib.GetDeserveInfo_PatientInfo("", Patient));
        Assert.Contains("is not known", lib.GetDeserveInfo_PatientInfo("", "999"));
    }

    [Fact]
    public void BaseData()
    {
        QuateNorDLL lib = Lib();
        // The base lists hold two amounts, three instructions (the second with code 20) and three
        // drugs, the third of which needs a patient code.
        Assert.Equal(2, lib.GetDrugAmountCount(""));
        Assert.Equal("Two tablets", lib.GetDrugAmountItemDesc(1));
        Assert.Equal(3, lib.GetDrugInstructionCount(""));
        Assert.Equal("20", lib.GetDrugInstructionItemCode(1));
        Assert.Equal(3, lib.GetDrugListCount());
        Assert.Contains("\"OtpNeeded\":\"1\"", lib.GetDrugListItem(2));
    }

    [Fact]
    public void PreCheckReportsProblemsAndWarnings()
    {
        QuateNorDLL lib = Lib();
        // Two items: D10 at price 1600, and D20 at count 3. The expected joined text lists D20's
        // count problem and missing barcode first, then the D10 price, which is also warning item
        // 0.
        lib.PreCheckElectronicPresc_Prepare("ph1", "H100", Patient, "", 2);
        lib.PreCheckElectronicPresc_AddToItem(0, "1", "D10", "1600", "5", "", "");
        lib.PreCheckElectronicPresc_AddToItem(1, "2", "D20", "1000", "3", "", "");
        lib.PreCheckElectronicPresc("");
        Assert.Equal("count 3 of D20 is over what is left (2)|barcode missing for D20|price 1600 of D10 is over the maximum 1500",
            lib.PreCheckElectronicPrescResult_GetAllErrorWarnings("|"));
        Assert.StartsWith("price 1600", lib.PreCheckElectronicPrescResult_GetWarningItem(0));
        // A single D10 line at 1400 is within the maximum of 1500 and draws nothing; an unknown
        // head draws a single message.
        lib.PreCheckElectronicPresc_Prepare("ph1", "H100", Patient, "", 1);
        lib.PreCheckElectronicPresc_AddToItem(0, "1", "D10", "1400", "5", "", "");
        lib.PreCheckElectronicPresc("");
        Assert.Equal("", lib.PreCheckElectronicPrescResult_GetAllErrorWarnings("|"));
        lib.PreCheckElectronicPresc_Prepare("ph1", "H999", Patient, "", 1);
        lib.PreCheckElectronicPresc_AddToItem(0, "1", "D10", "1400", "5", "", "");
        lib.PreCheckElectronicPresc("");
        Assert.Equal("prescription H999 is not known", lib.PreCheckElectronicPrescResult_GetAllErrorWarnings("|"));
    }

    [Fact]
    public void SubmissionIsPricedAndLowersWhatIsLeft()
    {
        QuateNorDLL lib = Lib();
        // Count 4 at 1400 gives 5600 without franchise, and 70% of that, 3920, is both
        // SumIsnotePatient and SupportAmount; availability falls from 10 to 6.
        Submit(lib, "H100", "D10", "4", "1400");
        Assert.Contains("\"RequestId\"", lib.GetPostEPrescResponseJSON());
        Assert.Equal("", lib.GetAllErrorsOfPostEPrescResponse());
        Assert.Equal(1, lib.GetPostEPressResponseItemsCount());
        Assert.Contains("\"Withoutfranshiz\":\"5600\",\"SumIsnotePatient\":\"3920\",\"SupportAmount\":\"3920\"", lib.GetPostEPressResponseItemJSON(0));
        Assert.Equal(6, Available(lib, m_Stub.Url, "H100"));
        // A count of 7 against the 6 left is refused, and nothing is taken.
        Submit(lib, "H100", "D10", "7", "1400");
        Assert.Equal("خطا (1): count 7 of D10 is over what is left (6)", lib.GetAllErrorsOfPostEPrescResponse());
        // Two lines of 4 for the same drug are added up to 8 and refused together, so availability
        // stays at 6 instead of one line going through.
        lib.PrepareEPresc4Send("H100", "", "", "", 2, "");
        lib.SetDetail4EPresc4Send(0, "D10", "", "", "4", "", "1400", "", "", "", "", "", "", "");
        lib.SetDetail4EPresc4Send(1, "D10", "", "", "4", "", "1400", "", "", "", "", "", "", "");
        lib.PostEPresc("");
        Assert.Equal("خطا (1): count 8 of D10 is over what is left (6)", lib.GetAllErrorsOfPostEPrescResponse());
        Assert.Equal(6, Available(lib, m_Stub.Url, "H100"));
    }

    [Fact]
    public void SubmissionWithWarningsIsCommittedByItsTemporaryCode()
    {
        QuateNorDLL lib = Lib();
        // A price of 1600 over the maximum of 1500 only draws a warning: the submission is held,
        // availability stays at 10, and its TemporarySubmittingCode is needed to commit it.
        string reply = Submit(lib, "H100", "D10", "2", "1600");
        Assert.StartsWith("هشدار (1): price 1600", lib.GetAllErrorsOfPostEPrescResponse());
        Assert.Equal(10, Available(lib, m_Stub.Url, "H100"));
        // Committing stores the unit price as 1500 and takes the 2, leaving 8; an unknown code
        // such as 1 is refused.
        lib.PostPrescWithWarnings("", (long)JObject.Parse(reply)["resultClass"]["TemporarySubmittingCode"]);
        Assert.Contains("\"UnitItemPrice\":\"1500\"", lib.GetPrescWithWarningsResponseJSON());
        Assert.Equal("", lib.GetAllErrorsOfPostPrescWithWarningsResponse());
        Assert.Equal(8, Available(lib, m_Stub.Url, "H100"));
        lib.PostPrescWithWarnings("", 1);
        Assert.Contains("is not known", lib.GetAllErrorsOfPostPrescWithWarningsResponse());
    }

    [Fact]
    public void ReferredPrescriptionShowsItsReason()
    {
        QuateNorDLL lib = Lib();
        // The reason is stored as the head's comments and read back by tracking code, TR100 for
        // H100 and TR200 for H200.
        lib.PostReferedPresc("", "H100", "needs a specialist");
        lib.GetHeadPrescs2("", Patient, "TR100");
        Assert.Contains("\"comments\":\"needs a specialist\"", lib.GetHeadPrescsDetailJSON(0));
        // Quotes in the reason must come back escaped inside the JSON string, as see
        // \"cardiology\", so the text is not inserted raw into the JSON.
        lib.PostReferedPresc("", "H200", "see \"cardiology\"");
        lib.GetHeadPrescs2("", Patient, "TR200");
        Assert.Contains("\"comments\":\"see \\\"cardiology\\\"\"", lib.GetHeadPrescsDetailJSON(0));
    }

    [Fact]
    public void PaperPrescriptionGetsAHeadIdOrErrors()
    {
        QuateNorDLL lib = Lib();
        // A valid paper prescription gets status 202 and a head id starting with N; the
        // instruction comes back as text, with one warning that names a maximum of 30.
        lib.PrepareNonElectronicPresc(Patient, "D1", "09123333333", "S1", "2026-12-10", 1);
        lib.SetDetail4NonElectronicPresc(0, "D10", "40", "3", "1", "0", "10");
        lib.PostNonElectronicPresc("");
        Assert.Equal("202", lib.GetStatusOfNonElectronicResponse());
        Assert.StartsWith("N", lib.GetHeadIDOfNonElectronicResponse());
        Assert.Contains("\"DrugInstruction\":\"Every 8 hours\"", lib.GetDetailsOfNonElectronicResponseJSON(0));
        Assert.Equal(1, lib.GetWarningOfNonElectronicResponseCount());
        Assert.Contains("over the maximum 30", lib.GetWarningOfNonElectronicResponseJSON(0));
        // An unknown doctor and an unknown drug give two errors and no details.
        lib.PrepareNonElectronicPresc(Patient, "D9", "", "S2", "2026-12-10", 1);
        lib.SetDetail4NonElectronicPresc(0, "D99", "1", "1", "1", "0", "10");
        lib.PostNonElectronicPresc("");
        Assert.Equal(2, lib.GetErrorOfNonElectronicResponseCount());
        Assert.Contains("doctor D9 is not known", lib.GetAllErrorsOfNonElectronicResponse());
        Assert.Equal(0, lib.GetDetailsOfNonElectronicResponseCount());
        lib.PrepareNonElectronicPresc(Patient, "D1", "", "S3", "2026-12-10", 1);
        // With the second field empty the post is expected to come back as a bad request.
        lib.SetDetail4NonElectronicPresc(0, "D10", "", "3", "1", "0", "10");
        Assert.Contains("bad request", lib.PostNonElectronicPresc(""));
    }

    [Fact]
    public void BarcodeIsReservedAndReactivated()
    {
        QuateNorDLL lib = Lib();
        // B1 for D20 is reserved for H100 and is then not free for H200, and with D10 it is
        // unknown. Reactivating H100 frees its one barcode, after which H200 can reserve it.
        Assert.Contains("\"Status\":\"reserved\"", lib.BarcodeInquiry("", "D20", "1", "B1", "H100"));
        Assert.Contains("is not free", lib.BarcodeInquiry("", "D20", "1", "B1", "H200"));
        Assert.Contains("is not known", lib.BarcodeInquiry("", "D10", "1", "B1", "H100"));
        Assert.Contains("\"Freed\":1", lib.Barcode_Reactivation("", "H100"));
        Assert.Contains("reserved", lib.BarcodeInquiry("", "D20", "1", "B1", "H200"));
    }

    [Fact]
    public void RemovedSubmissionGivesBackWhatWasLeft()
    {
        QuateNorDLL lib = Lib();
        // The reply's RequestId names the submission. Removing it gives the 4 back (availability
        // returns to 10), and a second removal finds nothing to remove.
        string id = (string)JObject.Parse(Submit(lib, "H100", "D10", "4", "1400"))["resultClass"]["RequestId"];
        Assert.Contains("\"Removed\":true", lib.RemovePresc("", id));
        Assert.Equal(10, Available(lib, m_Stub.Url, "H100"));
        Assert.Contains("is not known", lib.RemovePresc("", id));
    }

    [Fact]
    public void DrugNeedingACodeTakesTheSentOne()
    {
        QuateNorDLL lib = Lib();
        // The code is sent only to the patient's own phone. Code 1 is refused, and the stub's last
        // sent code, read after PostDrugOtp, lets D30 through as one item.
        Assert.Contains("is not the patient's", lib.PostDrugOtp("", "09120000000", "H200"));
        Assert.Contains("code sent", lib.PostDrugOtp("", "09123333333", "H200"));
        Submit(lib, "H200", "D30", "1", "40000", "1");
        Assert.Contains("patient code is wrong", lib.GetAllErrorsOfPostEPrescResponse());
        Submit(lib, "H200", "D30", "1", "40000", m_Stub.LastOtp);
        Assert.Equal(1, lib.GetPostEPressResponseItemsCount());
    }

    [Fact]
    public void RawCallsKeepTheLastUploadAndTheError()
    {
        QuateNorDLL lib = Lib();
        lib.PrepareWebClient("application/json");
        // The header and query string added after PrepareWebClient go with the next raw download.
        lib.AddWebClientHeader("Authorization", lib.Token);
        lib.AddWebClientQueryString("natCode", Patient);
        Assert.Contains("Reza", lib.WebClientDownloadString(m_Stub.Url + "api/DeserveInfo/PatientInfo"));
        string json = "{\"HeadId\":\"H200\",\"ReferReason\":\"raw\"}";
        Assert.Contains("\"ReferReason\":\"raw\"", lib.WebClientUploadString(m_Stub.Url + "api/Epresc/PostReferedPresc", json));
        // The last upload body is kept exactly as sent.
        Assert.Equal(json, lib.GetLastUploadString());
        // Preparing the client again drops the Authorization header, so the same upload gets a
        // 401: it returns ERROR, and the status shows in the last error.
        lib.PrepareWebClient("application/json");
        Assert.Equal("ERROR", lib.WebClientUploadString(m_Stub.Url + "api/Epresc/PostReferedPresc", json));
        Assert.Contains("401", lib.GetLastError());
        lib.Token = "bad";
        // With a bad token the library call returns the refusal text.
        Assert.Contains("token is not valid", lib.GetHeadPrescs("", Patient));
    }

    [Fact]
    public void CallsThroughTheWrapperGiveTheSameResult()
    {
        // The wrapper on a free port relays calls to the drug stub, which is on loopback and so is
        // served.
        WrapperStub wrapper = (WrapperStub)new WrapperStub().Start(0);
        QuateNorDLL lib = Lib();
        lib.SetWraperConfig(true, wrapper.Url + "api/WraperAPIUploadString");
        Submit(lib, "H100", "D10", "4", "1400");
        // The relayed submission gives the same 5600, and the direct reread shows 6 left.
        Assert.Contains("\"Withoutfranshiz\":\"5600\"", lib.GetPostEPressResponseItemJSON(0));
        Assert.Equal(6, Available(lib, m_Stub.Url, "H100"));
        lib.Token = "bad";
        // Through the wrapper a refused call returns an empty string, unlike the direct call,
        // which returns the refusal text.
        Assert.Equal("", lib.GetDeserveInfo_PatientInfo("", Patient));
        wrapper.Stop();
    }
}
