// What a caller writes: Example.exe LIBRARY URL [WRAPPER_URL], against a stand-in started from the README.
using System;

static class Program
{
    /// <summary>With a third argument, every call goes through the wrapper service at that URL.</summary>
    static string Wrapper;

    static void Main(string[] args)
    {
        Wrapper = args.Length > 2 ? args[2] : null;
        switch (args[0])
        {
            case "jalnorex": JalnoRex(args[1]); break;
            case "rendaren": RendaRen(args[1]); break;
            case "quatenor": QuateNor(args[1]); break;
        }
    }

    /// <summary>Signs in, opens a patient, fetches a prescription and prints its items.</summary>
    static void JalnoRex(string url)
    {
        JalnoRex.JalnoRexDLL lib = new JalnoRex.JalnoRexDLL();
        lib.SetWraperConfig(Wrapper != null, Wrapper);
        lib.SetParameters(url, "1001", "term1", "secret1", "pharm1", "pass1", "127.0.0.1", "example");
        lib.SessionCpartyOpen("");
        lib.SessionCitizenOpen("0012345678", "", "");
        lib.PrescriptionFetchPrintcode(lib.GetSessionCitizenID(), "P100", "");
        for (int i = 0; i < lib.GetCurPrescription_Count(); i++)
            Console.WriteLine(lib.GetCurPrescriptionDetailFieldIndex(i, "serviceFullName") + " x " + lib.GetCurPrescriptionDetailFieldIndex(i, "numberOfRequest"));
    }

    /// <summary>Signs in, checks a patient's eligibility and lists the items of a prescription.</summary>
    static void RendaRen(string url)
    {
        RendaRen.RendaRen lib = new RendaRen.RendaRen();
        lib.SetWraperConfig(Wrapper != null, Wrapper);
        lib.SetParameters(url, "user1", "pass1", "09125555555", 7, "client1", "client-secret", "example");
        lib.Auth_login("");
        string patient = lib.Eligible("", "3312345678");
        Console.WriteLine(Newtonsoft.Json.Linq.JObject.Parse(patient)["data"][0]["name"] + ": " + lib.Eligible_GetDiseasesAllDes(", "));
        lib.getPrescribeItemsList("", "3312345678", "K100", "1", "1");
        for (int i = 0; i < lib.getPrescribeItemsList_GetDetailCount(); i++)
            Console.WriteLine(lib.getPrescribeItemsList_GetDetailItem(i));
    }

    /// <summary>Gets a token, lists a patient's prescriptions and the drugs of the first one.</summary>
    static void QuateNor(string url)
    {
        QuateNor.QuateNorDLL lib = new QuateNor.QuateNorDLL();
        lib.SetWraperConfig(Wrapper != null, Wrapper);
        lib.TokenURL = lib.ServiceURL = lib.CommonURL = url;
        lib.GetToken("", "pharm1", "pass1", "soft1", "soft-secret");
        lib.GetHeadPrescs("", "1234567890");
        for (int i = 0; i < lib.GetHeadPrescsCount(); i++)
            Console.WriteLine(lib.GetHeadPrescsDetailJSON(i));
        string head = (string)Newtonsoft.Json.Linq.JObject.Parse(lib.GetHeadPrescsDetailJSON(0))["HeadEprscId"];
        lib.GetDetailsOfPrescJSON(url + "/api/Epresc/GetPrescDetails", head);
        for (int i = 0; i < lib.GetDetailsOfCurPrescCount(); i++)
            Console.WriteLine("  " + lib.GetDetailsOfCurPrescJSON(i));
    }
}
