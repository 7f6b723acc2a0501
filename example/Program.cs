// What a caller writes: Example.exe LIBRARY URL..., against a stand-in started from the README.
using System;

static class Program
{
    static void Main(string[] args)
    {
        switch (args[0])
        {
            case "jalnorex": JalnoRex(args[1]); break;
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
}
