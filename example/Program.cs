// What a caller writes: Example.exe LIBRARY URL..., against a stand-in started from the README.
using System;

static class Program
{
    static void Main(string[] args)
    {
        switch (args[0])
        {
            case "jalnorex": JalnoRex(args[1]); break;
            case "quatenor": QuateNor(args[1]); break;
        }
    }

    /// <summary>Signs in, opens a patient, fetches a prescription and prints its items.</summary>
    static void JalnoRex(string url)
    {
        JalnoRex.JalnoRexDLL lib = new JalnoRex.JalnoRexDLL();
        lib.SetParameters(url, "1001", "term1", "secret1", "pharm1", "pass1", "127.0.0.1", "example");
        lib.SessionCpartyOpen("");
        lib.SessionCitizenOpen("0012345678", "", "");
        lib.PrescriptionFetchPrintcode(lib.GetSessionCitizenID(), "P100", "");
        for (int i = 0; i < lib.GetCurPrescription_Count(); i++)
            Console.WriteLine(lib.GetCurPrescriptionDetailFieldIndex(i, "serviceFullName") + " x " + lib.GetCurPrescriptionDetailFieldIndex(i, "numberOfRequest"));
    }

    /// <summary>Gets a token, lists a patient's prescriptions and the drugs of the first one.</summary>
    static void QuateNor(string url)
    {
        QuateNor.QuateNorDLL lib = new QuateNor.QuateNorDLL();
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
