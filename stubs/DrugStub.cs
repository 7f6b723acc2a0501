// STAND-IN: not the real social-security drug service. A small server on 127.0.0.1 that answers the
// paths QuateNorDLL builds for a URL other than the service's own host, plus /api/Epresc/GetPrescDetails
// of its own for prescription details, computing each answer from the request and its state, which
// starts from drug.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class DrugStub : StubServer
    {
        /// <summary>The last drug code the stand-in "sent" to a patient's mobile.</summary>
        public string LastOtp;

        HashSet<string> m_Tokens = new HashSet<string>();
        Dictionary<string, string> m_Otps = new Dictionary<string, string>();
        Dictionary<string, JObject> m_Pending = new Dictionary<string, JObject>();
        Dictionary<string, JObject> m_Submissions = new Dictionary<string, JObject>();

        public DrugStub() : base("drug.json")
        {
            Routes["/api/acl/authenticate"] = Authenticate;
            Routes["/api/Epresc/GetHeadPrescs"] = r => HeadPrescs(Auth(r));
            Routes["/api/Epresc/GetPrescDetails"] = r => Details(Auth(r));
            Routes["/api/DeserveInfo/PatientInfo"] = r => PatientInfo(Auth(r));
            Routes["/api/BaseinfoData/GetDrugAmount"] = r => Envelope(Auth(r) == null ? null : Data["amounts"]);
            Routes["/api/BaseinfoData/GetDrugInstruction"] = r => Envelope(Auth(r) == null ? null : Data["instructions"]);
            Routes["/api/BaseinfoData/GetDrugList"] = r => Envelope(Auth(r) == null ? null : Data["drugs"]);
            Routes["/api/BaseinfoData/PreCheckElectronicPresc"] = r => PreCheck(Auth(r));
            Routes["/api/DrugStore/PostPresc"] = r => PostPresc(Auth(r));
            Routes["/api/DrugStore/PostPrescWithWarnings"] = r => PostWithWarnings(Auth(r));
            Routes["/api/DrugStore/RemovePresc"] = r => RemovePresc(Auth(r));
            Routes["/api/DrugStore/PostDrugOtp"] = r => PostDrugOtp(Auth(r));
            Routes["/api/Epresc/PostReferedPresc"] = r => Refer(Auth(r));
            Routes["/api/Epresc/PostNonElectronicPresc"] = r => NonElectronic(Auth(r));
            Routes["/api/Barcode/Inquiry"] = r => BarcodeInquiry(Auth(r));
            Routes["/api/Barcode/Reactivation"] = r => BarcodeReactivation(Auth(r));
        }

        protected override JToken Refusal(string why)
        {
            return Envelope(null, Problems(why));
        }

        static JArray Problems(params string[] messages)
        {
            return new JArray(messages.Select((m, i) => new JObject { ["ErrorCode"] = (i + 1).ToString(), ["ErrorMessage"] = m }));
        }

        static JArray Warnings(IEnumerable<string> messages)
        {
            return new JArray(messages.Select((m, i) => new JObject { ["WarningCode"] = (i + 1).ToString(), ["WarningMessage"] = m }));
        }

        /// <summary>The reply shape of every path: status, errors, warnings, resultClass.</summary>
        static JObject Envelope(JToken result, JArray errors = null, JArray warnings = null)
        {
            return new JObject { ["status"] = errors != null ? 400 : warnings != null ? 202 : 200, ["errors"] = errors, ["warnings"] = warnings, ["resultClass"] = result };
        }

        StubRequest Auth(StubRequest r)
        {
            if (!m_Tokens.Contains(r.Headers["Authorization"] ?? ""))
                throw Refuse(401, "token is not valid");
            return r;
        }

        JToken Authenticate(StubRequest r)
        {
            JObject user = Find(Data["users"], "username", r.Field("username"));
            if (user == null || (string)user["password"] != r.Field("password")
                || (string)Data["client"]["id"] != r.Field("SoftwareClientID") || (string)Data["client"]["secret"] != r.Field("SoftwareClientSecret"))
                throw Refuse(401, "user or software client is wrong");
            string token = Guid.NewGuid().ToString("N");
            m_Tokens.Add(token);
            return token;
        }

        JObject Patient(string natCode)
        {
            return Find(Data["patients"], "natCode", natCode);
        }

        JObject Drug(string code)
        {
            return Find(Data["drugs"], "DrugCode", code);
        }

        JObject Head(string headId)
        {
            JObject head = Find(Data["prescriptions"], "headId", headId);
            if (head == null)
                throw new StubError(200, Envelope(null, Problems("prescription " + headId + " is not known")));
            return head;
        }

        static int Left(JObject drug)
        {
            return (int)drug["count"] - ((int?)drug["delivered"] ?? 0);
        }

        JToken HeadPrescs(StubRequest r)
        {
            JObject patient = Patient(r.Query["Nationalcode"]);
            if (patient == null)
                return Envelope(null, Problems("patient " + r.Query["Nationalcode"] + " is not known"));
            string tracking = r.Query["TrackingCode"];
            return Envelope(new JArray(Data["prescriptions"]
                .Where(h => (string)h["natCode"] == (string)patient["natCode"] && (tracking == null || (string)h["trackingCode"] == tracking))
                .Select(h =>
                {
                    JObject doctor = Find(Data["doctors"], "docId", (string)h["docId"]);
                    return new JObject
                    {
                        ["HeadEprscId"] = h["headId"],
                        ["prescDate"] = h["prescDate"],
                        ["docId"] = h["docId"],
                        ["docSpec"] = doctor["spec"],
                        ["doctorFirstName"] = doctor["firstName"],
                        ["doctorLastName"] = doctor["lastName"],
                        ["doctorFullName"] = doctor["firstName"] + " " + doctor["lastName"],
                        ["patientFirstName"] = patient["firstName"],
                        ["patientLastName"] = patient["lastName"],
                        ["comments"] = h["referReason"],
                        ["RegStatus"] = h["referReason"] != null ? "referred" : h["drugs"].All(d => Left((JObject)d) == 0) ? "delivered" : "open"
                    };
                })));
        }

        JObject Detail(JObject head, JObject d)
        {
            JObject drug = (JObject)Drug((string)d["drugCode"]).DeepClone();
            drug["RequestedCount"] = d["count"];
            return new JObject
            {
                ["HeadId"] = head["headId"],
                ["DrugInfo"] = drug,
                ["TotalNumber"] = d["count"],
                ["AvailableCount"] = Left(d),
                ["DrugInstruction"] = d["instruction"]
            };
        }

        JToken Details(StubRequest r)
        {
            JObject head = Head(r.Query["HeadPrescId"]);
            return Envelope(new JArray(head["drugs"].Select(d => Detail(head, (JObject)d))));
        }

        JToken PatientInfo(StubRequest r)
        {
            JObject patient = Patient(r.Query["natCode"]);
            if (patient == null)
                return Envelope(null, Problems("patient " + r.Query["natCode"] + " is not known"));
            return Envelope(new JObject { ["BirthDate"] = patient["birthDate"], ["FirstName"] = patient["firstName"], ["LastName"] = patient["lastName"], ["HasHealthDeserve"] = patient["hasHealthDeserve"] });
        }

        /// <summary>Checks requested drugs as a whole against the prescription and the drug list: each drug's lines together.</summary>
        void Check(JObject head, IEnumerable<JObject> requested, Func<JObject, string> code, Func<JObject, string> count, Func<JObject, string> price,
            Func<JObject, IEnumerable<string>> barcodes, List<string> errors, List<string> warnings)
        {
            foreach (IGrouping<string, JObject> lines in requested.GroupBy(code))
            {
                JObject d = Find(head["drugs"], "drugCode", lines.Key);
                JObject drug = Drug(lines.Key);
                if (d == null || drug == null)
                {
                    errors.Add("drug " + lines.Key + " is not in the prescription");
                    continue;
                }
                int total = lines.Sum(q => int.Parse(count(q)));
                if (total > Left(d))
                    errors.Add("count " + total + " of " + lines.Key + " is over what is left (" + Left(d) + ")");
                foreach (JObject q in lines.Where(q => decimal.Parse(price(q)) > decimal.Parse((string)drug["MaxDrugPrice"])))
                    warnings.Add("price " + price(q) + " of " + lines.Key + " is over the maximum " + drug["MaxDrugPrice"]);
                int reserved = lines.SelectMany(q => barcodes(q) ?? new string[0]).Distinct().Count(b =>
                {
                    JObject bc = Find(Data["barcodes"], "barcode", b);
                    return bc != null && bc["used"] == null && (string)bc["drugCode"] == lines.Key && (string)bc["headId"] == (string)head["headId"];
                });
                if ((string)drug["RequiresBarcodeInquiry"] == "1" && reserved < total)
                    errors.Add("barcode missing for " + lines.Key);
            }
            foreach (string b in requested.SelectMany(q => barcodes(q) ?? new string[0]).Distinct())
                if (Find(Data["barcodes"], "barcode", b) == null)
                    errors.Add("barcode " + b + " is not known");
        }

        /// <summary>Checks a submission's lines, with the barcodes it gives for all of them.</summary>
        void CheckSubmission(JObject head, IEnumerable<JObject> drugs, IEnumerable<string> barcodes, List<string> errors, List<string> warnings)
        {
            Check(head, drugs, q => (string)q["DrugCode"], q => (string)q["RequestedCount"], q => (string)q["PhaDrugPrice"], q => barcodes, errors, warnings);
        }

        JToken PreCheck(StubRequest r)
        {
            JObject head = Find(Data["prescriptions"], "headId", r.Field("electronicPrescHead"));
            JObject patient = head == null ? new JObject() : Patient((string)head["natCode"]);
            List<string> errors = new List<string>(), warnings = new List<string>();
            if (head == null)
                errors.Add("prescription " + r.Field("electronicPrescHead") + " is not known");
            else
            {
                if ((string)patient["natCode"] != r.Field("patientNatCode"))
                    errors.Add("prescription is not of patient " + r.Field("patientNatCode"));
                Check(head, r.Body["drugsList"].OfType<JObject>(), q => (string)q["drugCode"], q => (string)q["requestedCount"], q => (string)q["phaDrugPrice"],
                    q => q["barcodesList"] is JArray ? q["barcodesList"].Select(b => (string)b) : null, errors, warnings);
            }
            return new JObject
            {
                ["problems"] = Problems(errors.ToArray()),
                ["warnings"] = Warnings(warnings),
                ["hasError"] = errors.Count > 0 ? "true" : "false",
                ["status"] = 200,
                ["family"] = patient["lastName"],
                ["reason"] = string.Join("; ", errors)
            };
        }

        JToken PostPresc(StubRequest r)
        {
            JObject head = Head(r.Field("ElectronicPrescHead"));
            List<string> errors = new List<string>(), warnings = new List<string>();
            List<JObject> drugs = r.Body["drugsList"].OfType<JObject>().ToList();
            IEnumerable<string> barcodes = r.Body["BarcodesList"] is JArray ? r.Body["BarcodesList"].Select(b => (string)b) : null;
            CheckSubmission(head, drugs, barcodes, errors, warnings);
            string otp;
            if (drugs.Any(q => Drug((string)q["DrugCode"]) != null && (string)Drug((string)q["DrugCode"])["OtpNeeded"] == "1")
                && (!m_Otps.TryGetValue((string)head["headId"], out otp) || otp != r.Field("OtpCode")))
                errors.Add("patient code is wrong");
            if (errors.Count > 0)
                return Envelope(null, Problems(errors.ToArray()), warnings.Count > 0 ? Warnings(warnings) : null);
            JObject submission = new JObject { ["head"] = head["headId"], ["drugs"] = new JArray(drugs), ["barcodes"] = new JArray(barcodes ?? new string[0]) };
            if (warnings.Count > 0)
            {
                string temp = Rnd.Next(100000000, 999999999).ToString();
                m_Pending[temp] = submission;
                return Envelope(new JObject { ["TemporarySubmittingCode"] = temp }, null, Warnings(warnings));
            }
            return Envelope(Commit(submission));
        }

        /// <summary>Keeps a submission: prices each drug and lowers what is left on the prescription.</summary>
        JObject Commit(JObject submission)
        {
            JObject head = Head((string)submission["head"]);
            JObject patient = Patient((string)head["natCode"]);
            decimal share = (decimal)Data["insuranceShare"], total = 0, pharmacyTotal = 0, support = 0;
            JArray details = new JArray();
            foreach (JObject q in submission["drugs"])
            {
                JObject drug = Drug((string)q["DrugCode"]);
                int count = int.Parse((string)q["RequestedCount"]);
                decimal pharmacyPrice = decimal.Parse((string)q["PhaDrugPrice"]);
                decimal unit = Math.Min(pharmacyPrice, decimal.Parse((string)drug["MaxDrugPrice"]));
                decimal sum = unit * count, paid = (string)drug["InsuranceStatus"] == "0" ? 0 : Math.Round(sum * share);
                total += sum;
                pharmacyTotal += pharmacyPrice * count;
                support += paid;
                JObject d = Find(head["drugs"], "drugCode", (string)q["DrugCode"]);
                d["delivered"] = ((int?)d["delivered"] ?? 0) + count;
                details.Add(new JObject
                {
                    ["DrugCode"] = drug["DrugCode"],
                    ["RequestedCount"] = count,
                    ["UnitItemPrice"] = unit.ToString(),
                    ["UnitPhaItemPrice"] = pharmacyPrice.ToString(),
                    ["Withoutfranshiz"] = sum.ToString(),
                    ["SupportAmount"] = paid.ToString(),
                    ["Franshiz"] = (sum - paid).ToString(),
                    ["SumIsnotePatient"] = paid.ToString()
                });
            }
            foreach (string b in submission["barcodes"])
                Find(Data["barcodes"], "barcode", b)["used"] = true;
            string requestId = NewId("R");
            m_Submissions[requestId] = submission;
            return new JObject
            {
                ["RequestId"] = requestId,
                ["CustServiceName"] = patient["firstName"] + " " + patient["lastName"],
                ["RegDate"] = Today(),
                ["RequestPrice"] = total.ToString(),
                ["PhaRequestPrice"] = pharmacyTotal.ToString(),
                ["IsNotePatient"] = support.ToString(),
                ["Details"] = details
            };
        }

        JToken PostWithWarnings(StubRequest r)
        {
            JObject submission;
            string temp = r.Field("TemporarySubmittingCode");
            if (!m_Pending.TryGetValue(temp, out submission))
                return Envelope(null, Problems("temporary submitting code " + temp + " is not known"));
            List<string> errors = new List<string>();
            CheckSubmission(Head((string)submission["head"]), submission["drugs"].OfType<JObject>(), submission["barcodes"].Select(b => (string)b), errors, new List<string>());
            if (errors.Count > 0)
                return Envelope(null, Problems(errors.ToArray()));
            m_Pending.Remove(temp);
            return Envelope(Commit(submission));
        }

        JToken RemovePresc(StubRequest r)
        {
            JObject submission;
            string id = r.Field("RequestId");
            if (!m_Submissions.TryGetValue(id, out submission))
                return Envelope(null, Problems("submission " + id + " is not known"));
            JObject head = Head((string)submission["head"]);
            foreach (JObject q in submission["drugs"])
            {
                JObject d = Find(head["drugs"], "drugCode", (string)q["DrugCode"]);
                d["delivered"] = (int)d["delivered"] - int.Parse((string)q["RequestedCount"]);
            }
            m_Submissions.Remove(id);
            return Envelope(new JObject { ["RequestId"] = id, ["Removed"] = true });
        }

        JToken PostDrugOtp(StubRequest r)
        {
            JObject head = Head(r.Field("HeadId"));
            if ((string)Patient((string)head["natCode"])["mobile"] != r.Field("PatientMobile"))
                return Envelope(null, Problems("mobile " + r.Field("PatientMobile") + " is not the patient's"));
            m_Otps[(string)head["headId"]] = LastOtp = NewCode();
            Console.WriteLine("drug: code " + LastOtp + " sent to " + r.Field("PatientMobile"));
            return Envelope("code sent to " + r.Field("PatientMobile"));
        }

        JToken Refer(StubRequest r)
        {
            JObject head = Head(r.Field("HeadId"));
            head["referReason"] = r.Field("ReferReason");
            return Envelope(new JObject { ["HeadId"] = head["headId"], ["ReferReason"] = head["referReason"] });
        }

        JToken NonElectronic(StubRequest r)
        {
            JObject h = (JObject)r.Body["NonElectronicPrescHead"];
            List<string> errors = new List<string>(), warnings = new List<string>();
            if (Patient((string)h["PatientId"]) == null)
                errors.Add("patient " + h["PatientId"] + " is not known");
            if (Find(Data["doctors"], "docId", (string)h["DocId"]) == null)
                errors.Add("doctor " + h["DocId"] + " is not known");
            List<JObject> lines = r.Body["NonElectronicPrescDetList"].OfType<JObject>().ToList();
            foreach (JObject q in lines)
            {
                JObject drug = Drug((string)q["DrugCode"]);
                if (drug == null)
                    errors.Add("drug " + q["DrugCode"] + " is not known");
                else if (int.Parse((string)q["SrvQty"]) > int.Parse((string)drug["MaxCount"]))
                    warnings.Add("count " + q["SrvQty"] + " of " + q["DrugCode"] + " is over the maximum " + drug["MaxCount"]);
            }
            JArray warned = warnings.Count > 0 ? Warnings(warnings) : null;
            if (errors.Count > 0)
                return Envelope(null, Problems(errors.ToArray()), warned);
            JObject head = new JObject
            {
                ["headId"] = NewId("N"),
                ["natCode"] = h["PatientId"],
                ["docId"] = h["DocId"],
                ["prescDate"] = h["PrescDate"],
                ["drugs"] = new JArray(lines.Select(q => new JObject
                {
                    ["drugCode"] = q["DrugCode"],
                    ["count"] = int.Parse((string)q["SrvQty"]),
                    ["instruction"] = (string)(Find(Data["instructions"], "Code", (string)q["DrugInstId"]) ?? new JObject())["Desc"]
                }))
            };
            ((JArray)Data["prescriptions"]).Add(head);
            return Envelope(new JArray(head["drugs"].Select(d => Detail(head, (JObject)d))), null, warned);
        }

        JToken BarcodeInquiry(StubRequest r)
        {
            JObject head = Head(r.Field("HeadId"));
            JObject bc = Find(Data["barcodes"], "barcode", r.Field("Barcode.Identifier"));
            if (bc == null || (string)bc["drugCode"] != r.Field("Barcode.DrugCode"))
                return Envelope(null, Problems("barcode " + r.Field("Barcode.Identifier") + " is not known for " + r.Field("Barcode.DrugCode")));
            if (bc["headId"] != null && (string)bc["headId"] != (string)head["headId"])
                return Envelope(null, Problems("barcode " + bc["barcode"] + " is not free"));
            bc["headId"] = head["headId"];
            return Envelope(new JObject { ["Identifier"] = bc["barcode"], ["DrugCode"] = bc["drugCode"], ["HeadId"] = head["headId"], ["Status"] = "reserved" });
        }

        JToken BarcodeReactivation(StubRequest r)
        {
            JObject head = Head(r.Query["prescriptionId"]);
            List<JObject> held = Data["barcodes"].OfType<JObject>().Where(b => (string)b["headId"] == (string)head["headId"]).ToList();
            foreach (JObject b in held)
            {
                b.Remove("headId");
                b.Remove("used");
            }
            return Envelope(new JObject { ["prescriptionId"] = head["headId"], ["Freed"] = held.Count });
        }
    }
}
