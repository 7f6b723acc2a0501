// STAND-IN: not the real electronic services gateway. A small server on 127.0.0.1 that answers the
// paths RendaRen calls (auth/..., gateway/verifyCaptcha, v1/..., v2/...), computing each answer from the
// request and its state, which starts from gateway.json. Every reply carries its payload under "data".
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class GatewayStub : StubServer
    {
        /// <summary>The last captcha code drawn, and the last SMS code the stand-in "sent".</summary>
        public string LastCaptcha, LastOtp;

        Dictionary<string, JObject> m_Challenges = new Dictionary<string, JObject>();
        Dictionary<string, JObject> m_Tokens = new Dictionary<string, JObject>();
        Dictionary<string, JObject> m_Otps = new Dictionary<string, JObject>();
        List<JObject> m_Presentations = new List<JObject>();
        List<JObject> m_Documents = new List<JObject>();

        public GatewayStub() : base("gateway.json")
        {
            Routes["/auth/login"] = Login;
            Routes["/auth/getCaptcha"] = r => Challenge(Challenge(r.Field("sessionId")));
            Routes["/auth/confirm"] = AuthConfirm;
            Routes["/auth/getToken"] = GetToken;
            Routes["/auth/send-otp"] = SendOtp;
            Routes["/auth/verify-otp"] = VerifyOtp;
            Routes["/gateway/verifyCaptcha"] = VerifyCaptcha;
            var api = new Dictionary<string, Func<StubRequest, JToken>>
            {
                ["v1/eligible"] = Eligible,
                ["v1/eligibleHid"] = EligibleHid,
                ["v1/technicalManagerList"] = r => Data["technicalManagers"],
                ["v1/centerDoctorList"] = r => Data["doctors"],
                ["v1/inquiryDoctor"] = InquiryDoctor,
                ["v1/getSpecialityListByName"] = r => Page(r, "specialtyList", Data["specialities"].Where(s => ((string)s["name"]).ToLower().Contains(r.Field("name").ToLower()))),
                ["v1/convertByTerminology"] = r => new JArray(Data["terminology"].Where(t => (string)t["code"] == r.Field("code") && (string)t["source"] == r.Field("source") && (string)t["target"] == r.Field("target"))
                    .Select(t => new JObject { ["code"] = t["targetCode"], ["terminology"] = t["target"] })),
                ["v1/getPrescribeItemsList"] = PrescribeItems,
                ["v1/registerInitialPrescription"] = r => Register(r, false),
                ["v1/registerInitialPaperPrescription"] = r => Register(r, true),
                ["v1/confirmPrescriptionPresentation"] = Confirm,
                ["v1/editPrescription"] = Edit,
                ["v1/deletePrescription"] = Delete,
                ["v1/getHistoryPresentation"] = r => new JArray(Presentations(r).Select(p => new JObject { ["presentationUuid"] = p["presentationUuid"], ["trackingCode"] = p["trackingCode"], ["date"] = p["date"], ["status"] = p["status"] })),
                ["v1/getSubHistoryPresentation"] = r => Presentation(r.Field("presentationUuid"))["items"],
                ["v1/printPresentation"] = Print,
                ["v1/inquiryAuthenticity"] = InquiryAuthenticity,
                ["v2/deleteAuthenticity"] = DeleteAuthenticity,
                ["v2/uploadMultiple"] = Upload,
                ["v2/getPrescriptionHaveDocumentFile"] = Documents,
                ["v2/deleteUploadedDocumentFile"] = DeleteDocument,
                ["v2/getAllServiceListByType"] = r => Page(r, "detailList", Services(r.Field("type"))),
                ["v2/getAllUnPrescribedServiceListByType"] = r => Page(r, "detailList", Services(r.Field("type")).Where(s => (bool)s["otc"])),
                ["v2/getServiceByTypeAndCode"] = r => new JArray(Services(r.Field("type")).Where(s => (string)s["code"] == r.Field("nationalNumber"))),
                ["v2/getAllConsumptionListByShape"] = r => new JArray(Data["consumptions"].Where(c => (string)c["shape"] == r.Field("shape"))),
                ["v2/getAllConsumptionInstructionListByShape"] = r => new JArray(Data["instructions"].Where(c => (string)c["shape"] == r.Field("shape")))
            };
            foreach (var a in api)
            {
                Func<StubRequest, JToken> handler = a.Value;
                Routes["/" + a.Key] = r => Reply(handler(Signed(r)));
            }
        }

        protected override JToken Refusal(string why)
        {
            return new JObject { ["data"] = null, ["message"] = why };
        }

        static JObject Reply(JToken data)
        {
            return new JObject { ["data"] = data is JArray ? data : new JArray(data) };
        }

        JObject User(StubRequest r, bool password)
        {
            if (Find(Data["clients"], "clientId", r.Headers["CLIENTID"]) == null
                || (string)Find(Data["clients"], "clientId", r.Headers["CLIENTID"])["clientSecret"] != r.Headers["clientSecret"])
                throw Refuse(401, "client id or secret is wrong");
            JObject user = Find(Data["users"], "username", r.Field("username"));
            if (user == null || (string)user["cid"] != r.Field("cid") || (password && (string)user["password"] != r.Field("password")))
                throw Refuse(401, "username, password or cid is wrong");
            return user;
        }

        JObject Issue(JObject user, string sessionId, string requestId)
        {
            string token = Guid.NewGuid().ToString("N");
            m_Tokens[token] = new JObject { ["user"] = user["username"], ["sessionId"] = sessionId ?? NewId("SE"), ["requestId"] = requestId ?? NewId("RQ"), ["calls"] = 0 };
            return Reply(new JObject { ["accessToken"] = token, ["sessionId"] = m_Tokens[token]["sessionId"], ["requestId"] = m_Tokens[token]["requestId"] });
        }

        /// <summary>Draws a new captcha code for a pending challenge, as a real PNG.</summary>
        JObject Challenge(JObject pending)
        {
            pending["code"] = LastCaptcha = NewCode();
            return Reply(new JObject { ["captcha"] = Png(LastCaptcha), ["sessionId"] = pending["sessionId"], ["requestId"] = pending["requestId"] });
        }

        JObject Challenge(string sessionId)
        {
            JObject pending;
            if (!m_Challenges.TryGetValue(sessionId ?? "", out pending))
                throw Refuse(404, "no captcha is pending for this session");
            return pending;
        }

        JToken Login(StubRequest r)
        {
            JObject user = User(r, true);
            if (!(bool)user["captcha"])
                return Issue(user, null, null);
            JObject pending = new JObject { ["user"] = user["username"], ["sessionId"] = NewId("SE"), ["requestId"] = NewId("RQ") };
            m_Challenges[(string)pending["sessionId"]] = pending;
            return Challenge(pending);
        }

        JToken AuthConfirm(StubRequest r)
        {
            JObject pending = Challenge(r.Field("sessionId"));
            if ((string)pending["code"] != r.Field("answer") || (string)pending["requestId"] != r.Headers["requestId"])
                throw Refuse(400, "captcha code is wrong");
            m_Challenges.Remove((string)pending["sessionId"]);
            return Issue(Find(Data["users"], "username", (string)pending["user"]), (string)pending["sessionId"], (string)pending["requestId"]);
        }

        JToken GetToken(StubRequest r)
        {
            JObject user = User(r, false);
            string held = m_Tokens.Keys.FirstOrDefault(t => (string)m_Tokens[t]["user"] == (string)user["username"]);
            if (held == null)
                throw Refuse(401, "user holds no token");
            m_Tokens.Remove(held);
            return Issue(user, null, null);
        }

        JToken SendOtp(StubRequest r)
        {
            JObject user = User(r, false);
            if ((string)user["mobile"] != r.Field("mobile"))
                throw Refuse(400, "mobile is not the user's");
            string requestId = NewId("RQ");
            m_Otps[requestId] = new JObject { ["user"] = user["username"], ["code"] = LastOtp = NewCode() };
            Console.WriteLine("gateway: code " + LastOtp + " sent to " + user["mobile"]);
            return Reply(new JObject { ["requestId"] = requestId });
        }

        JToken VerifyOtp(StubRequest r)
        {
            JObject otp;
            if (!m_Otps.TryGetValue(r.Headers["requestId"] ?? "", out otp) || (string)otp["code"] != r.Field("answer"))
                throw Refuse(400, "SMS code is wrong");
            m_Otps.Remove(r.Headers["requestId"]);
            return Issue(Find(Data["users"], "username", (string)otp["user"]), null, r.Headers["requestId"]);
        }

        JObject Token(StubRequest r)
        {
            string auth = r.Headers["Authorization"] ?? "";
            JObject token;
            if (!auth.StartsWith("bearer ") || !m_Tokens.TryGetValue(auth.Substring(7), out token))
                throw Refuse(401, "token is not valid");
            return token;
        }

        /// <summary>A signed-in call; after the user's number of calls it asks for a captcha until one is verified.</summary>
        StubRequest Signed(StubRequest r)
        {
            JObject token = Token(r);
            int limit = (int)Find(Data["users"], "username", (string)token["user"])["callsBeforeCaptcha"];
            token["calls"] = (int)token["calls"] + 1;
            if (limit > 0 && (int)token["calls"] > limit)
            {
                if (!m_Challenges.ContainsKey((string)token["sessionId"]))
                    m_Challenges[(string)token["sessionId"]] = new JObject { ["user"] = token["user"], ["sessionId"] = token["sessionId"], ["requestId"] = token["requestId"] };
                JObject challenge = Challenge(m_Challenges[(string)token["sessionId"]]);
                challenge["message"] = "captcha needed";
                throw new StubError(403, challenge);
            }
            return r;
        }

        JToken VerifyCaptcha(StubRequest r)
        {
            JObject token = Token(r);
            JObject pending = Challenge((string)token["sessionId"]);
            if ((string)pending["code"] != r.Field("answer"))
                throw Refuse(400, "captcha code is wrong");
            m_Challenges.Remove((string)token["sessionId"]);
            token["calls"] = 0;
            return Reply(new JObject { ["message"] = "captcha verified" });
        }

        JObject Patient(string nationalNumber)
        {
            JObject patient = Find(Data["patients"], "nationalNumber", nationalNumber);
            if (patient == null)
                throw Refuse(404, "patient " + nationalNumber + " is not known");
            return patient;
        }

        JToken Eligible(StubRequest r)
        {
            JObject patient = Patient(r.Field("nationalNumber"));
            return new JObject
            {
                ["nationalNumber"] = patient["nationalNumber"],
                ["name"] = patient["name"],
                ["lastName"] = patient["lastName"],
                ["memberImage"] = Png((string)patient["name"]),
                ["diseases"] = patient["diseases"]
            };
        }

        JToken EligibleHid(StubRequest r)
        {
            JObject patient = Patient(r.Field("nationalNumber"));
            if ((string)patient["mobile"] != r.Field("mobile"))
                throw Refuse(400, "mobile is not the patient's");
            return new JObject { ["nationalNumber"] = patient["nationalNumber"], ["hid"] = NewId("HID") };
        }

        JToken InquiryDoctor(StubRequest r)
        {
            JObject doctor = Find(Data["doctors"], "nomedicalSystem", r.Field("nomedicalSystem"));
            if (doctor == null || (string)doctor["medicalSystemType"] != r.Field("medicalSystemType"))
                throw Refuse(404, "doctor " + r.Field("nomedicalSystem") + " is not known");
            return doctor;
        }

        IEnumerable<JToken> Services(string type)
        {
            return Data["services"].Where(s => (string)s["type"] == type);
        }

        JObject Page(StubRequest r, string listName, IEnumerable<JToken> all)
        {
            int size = (int)Data["pageSize"], page = int.Parse(r.Field("pageNumber"));
            return new JObject { ["pageNumber"] = page, ["totalCount"] = all.Count(), [listName] = new JArray(all.Skip(page * size).Take(size)) };
        }

        JObject Prescription(string nationalNumber, string trackingCode)
        {
            JObject presc = Data["prescriptions"].OfType<JObject>().FirstOrDefault(p => (string)p["trackingCode"] == trackingCode && (string)p["nationalNumber"] == nationalNumber);
            if (presc == null)
                throw Refuse(404, "prescription " + trackingCode + " is not known for " + nationalNumber);
            return presc;
        }

        static int Left(JObject item)
        {
            return (int)item["count"] - ((int?)item["used"] ?? 0);
        }

        JToken PrescribeItems(StubRequest r)
        {
            JObject presc = Prescription(r.Field("nationalNumber"), r.Field("trackingCode"));
            string type = r.Field("type");
            return new JObject
            {
                ["trackingCode"] = presc["trackingCode"],
                ["prescriptionUuid"] = presc["prescriptionUuid"],
                ["detailList"] = new JArray(presc["items"].Where(i => type == "" || (string)i["type"] == type).Select(i => new JObject
                {
                    ["prescribeServiceUuid"] = i["prescribeServiceUuid"],
                    ["code"] = i["code"],
                    ["terminology"] = i["terminology"],
                    ["type"] = i["type"],
                    ["count"] = i["count"],
                    ["remaining"] = Left((JObject)i),
                    ["detailList"] = i["bulks"]
                }))
            };
        }

        static JObject Response(JObject entry, string message)
        {
            JObject response = (JObject)entry.DeepClone();
            response["accepted"] = message == null;
            response["messageModelList"] = new JArray(new JObject { ["message"] = message ?? "accepted" });
            return response;
        }

        /// <summary>Checks each requested item (known service, count within what is left) and keeps a presentation of the accepted ones.</summary>
        JToken Register(StubRequest r, bool paper)
        {
            JObject patient = Patient(r.Field("nationalNumber"));
            JObject presc = paper ? null : Prescription(r.Field("nationalNumber"), r.Field("trackingCode"));
            JArray responses = new JArray(), accepted = new JArray();
            foreach (JObject model in r.Body["serviceRequestModelList"].OfType<JObject>())
            {
                JObject item = paper ? null : Find(presc["items"], "prescribeServiceUuid", (string)model["prescribeServiceUuid"]);
                JToken service = Services((string)model["type"]).FirstOrDefault(s => (string)s["code"] == (string)model["code"]);
                int count = (int)model["count"], left = paper ? (int)model["prescribeCount"] : item == null ? 0 : Left(item);
                string message = (paper ? service == null : item == null) ? "service " + model["code"] + " is not known"
                    : count <= 0 || count > left ? "count " + count + " is over what is left (" + left + ")" : null;
                JObject entry = new JObject { ["prescribeServiceUuid"] = item != null ? item["prescribeServiceUuid"] : paper ? NewId("PS") : model["prescribeServiceUuid"], ["code"] = model["code"], ["count"] = count };
                if (message == null && item != null)
                    item["used"] = ((int?)item["used"] ?? 0) + count;
                if (message == null)
                    accepted.Add(entry);
                responses.Add(Response(entry, message));
            }
            JToken uuid = null;
            if (accepted.Count > 0)
            {
                uuid = NewId("PR");
                m_Presentations.Add(new JObject
                {
                    ["presentationUuid"] = uuid,
                    ["prescriptionUuid"] = paper ? uuid : presc["prescriptionUuid"],
                    ["trackingCode"] = paper ? NewId("PP") : (string)presc["trackingCode"],
                    ["nationalNumber"] = patient["nationalNumber"],
                    ["date"] = Today(),
                    ["status"] = "initial",
                    ["items"] = accepted
                });
            }
            return new JObject { ["presentationUuid"] = uuid, ["serviceResponseModelList"] = responses };
        }

        JObject Presentation(string uuid)
        {
            JObject p = m_Presentations.LastOrDefault(x => (string)x["presentationUuid"] == uuid || (string)x["prescriptionUuid"] == uuid);
            if (p == null)
                throw Refuse(404, "presentation " + uuid + " is not known");
            return p;
        }

        IEnumerable<JObject> Presentations(StubRequest r)
        {
            string from = r.Field("fromDate"), to = r.Field("toDate");
            return m_Presentations.Where(p => (string)p["nationalNumber"] == r.Field("nationalNumber")
                && string.CompareOrdinal((string)p["date"], from) >= 0 && (to == "" || string.CompareOrdinal((string)p["date"], to) <= 0));
        }

        JObject PrescriptionItem(JObject presentation, string uuid)
        {
            JObject presc = Find(Data["prescriptions"], "prescriptionUuid", (string)presentation["prescriptionUuid"]);
            return presc == null ? null : Find(presc["items"], "prescribeServiceUuid", uuid);
        }

        JToken Confirm(StubRequest r)
        {
            JObject p = Presentation(r.Field("prescriptionUuid"));
            p["status"] = "confirmed";
            p["referringCode"] = r.Field("referringCode");
            return new JObject { ["presentationUuid"] = p["presentationUuid"], ["trackingCode"] = p["trackingCode"], ["status"] = p["status"] };
        }

        JToken Edit(StubRequest r)
        {
            JObject p = Presentation(r.Field("prescriptionUuid"));
            JArray responses = new JArray();
            foreach (JObject model in r.Body["editServiceRequestModels"].OfType<JObject>())
            {
                JObject kept = Find(p["items"], "prescribeServiceUuid", (string)model["prescribeServiceUuid"]);
                JObject item = kept == null ? null : PrescriptionItem(p, (string)kept["prescribeServiceUuid"]);
                int count = (int)model["count"], left = kept == null ? 0 : (int)kept["count"] + (item == null ? 0 : Left(item));
                string message = kept == null ? "service " + model["prescribeServiceUuid"] + " is not in this presentation"
                    : count <= 0 || count > left ? "count " + count + " is over what is left (" + left + ")" : null;
                if (message == null)
                {
                    if (item != null)
                        item["used"] = (int)item["used"] - (int)kept["count"] + count;
                    kept["count"] = count;
                }
                responses.Add(Response(new JObject { ["prescribeServiceUuid"] = model["prescribeServiceUuid"], ["code"] = model["code"], ["count"] = count }, message));
            }
            return new JObject { ["serviceResponseModelList"] = responses };
        }

        JToken Delete(StubRequest r)
        {
            List<JObject> gone = m_Presentations.Where(p => (string)p["trackingCode"] == r.Field("trackingCode") && (string)p["nationalNumber"] == r.Field("nationalNumber")).ToList();
            if (gone.Count == 0)
                throw Refuse(404, "no presentation of " + r.Field("trackingCode"));
            foreach (JObject p in gone)
            {
                foreach (JObject kept in p["items"])
                {
                    JObject item = PrescriptionItem(p, (string)kept["prescribeServiceUuid"]);
                    if (item != null)
                        item["used"] = (int)item["used"] - (int)kept["count"];
                }
                foreach (JObject b in Data["barcodes"].Where(b => (string)b["presentationUuid"] == (string)p["presentationUuid"]))
                    b.Remove("presentationUuid");
                m_Presentations.Remove(p);
            }
            return new JObject { ["trackingCode"] = r.Field("trackingCode"), ["deleted"] = gone.Count };
        }

        JToken Print(StubRequest r)
        {
            JObject p = m_Presentations.LastOrDefault(x => (string)x["trackingCode"] == r.Field("trackingCode") && (string)x["nationalNumber"] == r.Field("nationalNumber"));
            if (p == null)
                throw Refuse(404, "no presentation of " + r.Field("trackingCode"));
            return Document(new[] { "Presentation " + p["presentationUuid"] + " (" + r.Field("tajvizType") + ")", "Tracking code: " + p["trackingCode"],
                "Patient: " + p["nationalNumber"], "Status: " + p["status"] }.Concat(p["items"].Select(i => i["code"] + " x " + i["count"])).ToArray());
        }

        JToken InquiryAuthenticity(StubRequest r)
        {
            JObject p = Presentation(r.Field("presentationUuid"));
            JObject b = Find(Data["barcodes"], "barcode", r.Field("barcode"));
            if (b == null || (string)b["code"] != r.Field("code"))
                throw Refuse(400, "barcode " + r.Field("barcode") + " is not known for " + r.Field("code"));
            if (b["presentationUuid"] != null)
                throw Refuse(400, "barcode " + r.Field("barcode") + " is not free");
            b["presentationUuid"] = p["presentationUuid"];
            return new JObject { ["barcode"] = b["barcode"], ["code"] = b["code"], ["status"] = "reserved" };
        }

        JToken DeleteAuthenticity(StubRequest r)
        {
            JObject b = Find(Data["barcodes"], "barcode", r.Field("barcode"));
            if (b == null || b["presentationUuid"] == null)
                throw Refuse(400, "barcode " + r.Field("barcode") + " is not reserved");
            b.Remove("presentationUuid");
            return new JObject { ["barcode"] = b["barcode"], ["status"] = "free" };
        }

        JToken Upload(StubRequest r)
        {
            JObject detail = (JObject)r.Body["fileDetailModel"];
            string uuid = (string)detail["prescriptionUuid"];
            JObject presc = Find(Data["prescriptions"], "prescriptionUuid", uuid) ?? Presentation(uuid);
            JObject doc = new JObject
            {
                ["prescriptionUuid"] = uuid,
                ["prescribeServiceUuid"] = detail["prescribeServiceUuid"],
                ["fileName"] = detail["fileName"][0],
                ["description"] = detail["description"],
                ["documentTypeCode"] = detail["documentTypeCode"],
                ["size"] = Convert.FromBase64String((string)r.Body["multipartFile"][0]).Length,
                ["date"] = Today(),
                ["nationalNumber"] = presc["nationalNumber"],
                ["trackingCode"] = presc["trackingCode"]
            };
            m_Documents.Add(doc);
            return doc;
        }

        JToken Documents(StubRequest r)
        {
            string from = r.Field("fromDate"), to = r.Field("toDate");
            return new JArray(m_Documents.Where(d => (string)d["nationalNumber"] == r.Field("nationalNumber")
                    && string.CompareOrdinal((string)d["date"], from) >= 0 && (to == "" || string.CompareOrdinal((string)d["date"], to) <= 0))
                .GroupBy(d => (string)d["prescriptionUuid"])
                .Select(g => new JObject { ["prescriptionUuid"] = g.Key, ["trackingCode"] = g.First()["trackingCode"], ["prescriptionList"] = new JArray(g) }));
        }

        JToken DeleteDocument(StubRequest r)
        {
            int removed = m_Documents.RemoveAll(d => (string)d["prescriptionUuid"] == r.Field("prescriptionUuid") && (string)d["prescribeServiceUuid"] == r.Field("prescribeServiceUuid"));
            if (removed == 0)
                throw Refuse(404, "no document for " + r.Field("prescribeServiceUuid"));
            return new JObject { ["removed"] = removed };
        }
    }
}
