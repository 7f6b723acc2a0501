// STAND-IN: not the real e-prescription service. A small server on 127.0.0.1 that answers the paths
// JalnoRexDLL calls, computing each answer from the request and its state, which starts from erx.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class ErxStub : StubServer
    {
        /// <summary>The last two-step code the stand-in "sent" to a pharmacy's cellphone.</summary>
        public string LastOtp;

        HashSet<string> m_Tokens = new HashSet<string>();
        Dictionary<string, JObject> m_CpartySessions = new Dictionary<string, JObject>();
        Dictionary<string, bool> m_Usable = new Dictionary<string, bool>();
        Dictionary<string, JObject> m_CitizenSessions = new Dictionary<string, JObject>();
        Dictionary<string, JObject> m_Checks = new Dictionary<string, JObject>();
        List<JObject> m_Deliveries = new List<JObject>();
        int m_Sequence;

        public ErxStub() : base("erx.json")
        {
            Routes["/auth/token/fetch"] = TokenFetch;
            Routes["/auth/session/cparty/open"] = r => CpartyOpen(Auth(r));
            Routes["/auth/session/cparty/otp/check"] = r => OtpCheck(Auth(r));
            Routes["/auth/session/citizen/open"] = r => CitizenOpen(Auth(r));
            Routes["/citizen/cellphone/change"] = r => CellphoneChange(Auth(r));
            Routes["/prescription/fetch/printcode"] = r => FetchPrintcode(Auth(r));
            Routes["/subscription/check/deliver"] = r => CheckDeliver(Auth(r));
            Routes["/subscription/check/deliver/price"] = r => CheckDeliverPrice(Auth(r));
            Routes["/subscription/inquery/uid"] = r => InqueryUid(Auth(r), false);
            Routes["/subscription/reactive/uid"] = r => InqueryUid(Auth(r), true);
            Routes["/prescription/deliver/confirm"] = r => DeliverConfirm(Auth(r));
            Routes["/prescription/delivered/delete"] = r => DeliveredDelete(Auth(r));
            Routes["/samad/delivered/search"] = r => DeliveredSearch(Auth(r));
            Routes["/print/deliver"] = r => PrintDeliver(Auth(r));
            Routes["/product/search/irc/generic"] = r => SearchGeneric(Auth(r));
            Routes["/product/search/quick/combination"] = r => SearchQuick(Auth(r));
        }

        protected override JToken Refusal(string why)
        {
            return new JObject { ["resCode"] = 1, ["resMessage"] = why };
        }

        static JObject Ok(JToken info)
        {
            return new JObject { ["resCode"] = 0, ["resMessage"] = "OK", ["info"] = info };
        }

        StubRequest Auth(StubRequest r)
        {
            if (!m_Tokens.Contains(r.Headers["token"] ?? ""))
                throw Refuse(401, "token is not valid");
            return r;
        }

        JObject Cparty(StubRequest r)
        {
            string id = r.Field("cpartySessionId") ?? "";
            if (!m_CpartySessions.ContainsKey(id) || !m_Usable[id])
                throw Refuse(403, "pharmacy session is not open");
            return m_CpartySessions[id];
        }

        JObject Citizen(StubRequest r)
        {
            Cparty(r);
            JObject patient;
            if (!m_CitizenSessions.TryGetValue(r.Field("citizenSessionId") ?? "", out patient))
                throw Refuse(403, "patient session is not open");
            return patient;
        }

        JObject Product(string nationalNumber)
        {
            return Find(Data["products"], "nationalNumber", nationalNumber);
        }

        JToken TokenFetch(StubRequest r)
        {
            JObject t = Find(Data["terminals"], "terminalId", r.Field("terminalId"));
            if (t == null || (string)t["username"] != r.Field("username") || (string)t["password"] != r.Field("password"))
                throw Refuse(401, "terminal, username or password is wrong");
            string token = Guid.NewGuid().ToString("N");
            m_Tokens.Add(token);
            return Ok(new JObject { ["token"] = token, ["ttl"] = 3600, ["dto"] = Today() });
        }

        JObject CpartyInfo(string sessionId, JObject p)
        {
            return new JObject
            {
                ["sessionId"] = sessionId,
                ["accessNodes"] = p["accessNodes"],
                ["additionalProperties"] = p["additionalProperties"],
                ["contractingPartyLicense"] = p["licenses"],
                ["fullName"] = p["fullName"],
                ["cellPhone"] = p["cellPhone"],
                ["isTwoStep"] = ((bool)p["isTwoStep"]) ? "true" : "false",
                ["partnerName"] = p["partnerName"]
            };
        }

        JToken CpartyOpen(StubRequest r)
        {
            JObject p = Find(Data["pharmacies"], "cpartyUsername", r.Field("cpartyUsername"));
            if (p == null || (string)p["cpartyPassword"] != r.Field("cpartyPassword"))
                throw Refuse(401, "pharmacy username or password is wrong");
            string id = NewId("CS");
            m_CpartySessions[id] = p;
            m_Usable[id] = !(bool)p["isTwoStep"];
            if ((bool)p["isTwoStep"])
            {
                p["otp"] = LastOtp = NewCode();
                Console.WriteLine("erx: two-step code " + LastOtp + " sent to " + p["cellPhone"]);
            }
            return Ok(CpartyInfo(id, p));
        }

        JToken OtpCheck(StubRequest r)
        {
            string id = r.Field("cpartySessionId") ?? "";
            if (!m_CpartySessions.ContainsKey(id))
                throw Refuse(403, "pharmacy session is not open");
            JObject p = m_CpartySessions[id];
            if ((string)p["otp"] == null || (string)p["otp"] != r.Field("otp"))
                throw Refuse(400, "two-step code is wrong");
            p.Remove("otp");
            m_Usable[id] = true;
            return Ok(CpartyInfo(id, p));
        }

        JToken CitizenOpen(StubRequest r)
        {
            Cparty(r);
            JObject patient = Find(Data["patients"], "nationalNumber", r.Field("nationalNumber"));
            if (patient == null)
                throw Refuse(404, "national number is not known");
            string id = NewId("CZ");
            m_CitizenSessions[id] = patient;
            JObject info = new JObject { ["citizenSessionId"] = id, ["memberImage"] = "data:image/png;base64," + Png((string)patient["name"]) };
            foreach (string f in new[] { "nationalNumber", "name", "lastName", "gender", "age", "birthDate", "cellPhoneNumber", "isCovered", "productName" })
                info[f] = patient[f];
            return Ok(info);
        }

        JToken CellphoneChange(StubRequest r)
        {
            JObject patient = Citizen(r);
            patient["cellPhoneNumber"] = r.Field("newCellPhone");
            return Ok(new JObject { ["nationalNumber"] = patient["nationalNumber"], ["cellPhoneNumber"] = patient["cellPhoneNumber"] });
        }

        JObject Prescription(JObject patient, string key, string value)
        {
            JObject presc = Find(patient["prescriptions"], key, value);
            if (presc == null)
                throw Refuse(404, "prescription " + value + " is not known for this patient");
            return presc;
        }

        static float Delivered(JObject item)
        {
            return item["delivered"] == null ? 0 : item["delivered"].Sum(d => (float)d["numberOfDelivered"]);
        }

        JToken FetchPrintcode(StubRequest r)
        {
            JObject presc = Prescription(Citizen(r), "printCode", r.Field("printCode"));
            JArray items = new JArray();
            foreach (JObject item in presc["items"])
            {
                JObject product = Product((string)item["nationalNumber"]);
                items.Add(new JObject
                {
                    ["numberOfRequest"] = item["count"],
                    ["serviceNationalNumber"] = product["nationalNumber"],
                    ["serviceGenericCode"] = product["genericCode"],
                    ["serviceFullName"] = product["fullName"],
                    ["serviceShortName"] = product["shortName"],
                    ["shape"] = product["shape"],
                    ["ihioBasePrice"] = product["basePrice"],
                    ["status"] = Delivered(item) >= (float)item["count"] ? "delivered" : "open",
                    ["subscriptionDeliveredInfos"] = item["delivered"] ?? new JArray()
                });
            }
            return Ok(new JObject { ["creationDate"] = presc["creationDate"], ["samadCode"] = presc["trackingCode"], ["subscriptionInfos"] = items });
        }

        static JObject Price(JObject product, float count, float basePrice, int left)
        {
            float total = basePrice * count;
            float org = (bool)product["covered"] ? (float)Math.Round(total * (float)product["orgShare"]) : 0;
            return new JObject
            {
                ["calculated"] = new JObject { ["total"] = total, ["orgAmount"] = org, ["totalOrgAmount"] = org, ["insuredAmount"] = total - org },
                ["tariffInfo"] = new JObject { ["basePrice"] = basePrice, ["ihioBasePrice"] = product["basePrice"], ["orgShare"] = product["orgShare"], ["maxCoveredCount"] = left },
                ["resultCode"] = 0,
                ["resultMessage"] = "priced",
                ["maxCoveredCount"] = left
            };
        }

        JObject CheckReply(JObject check)
        {
            return Ok(new JObject
            {
                ["checkCode"] = check["checkCode"],
                ["hasContract"] = check["hasContract"],
                ["isAllowed"] = check["isAllowed"],
                ["shouldSendToEsalat"] = check["shouldSendToEsalat"],
                ["maxCoveredCount"] = check["left"],
                ["message"] = check["message"],
                ["priceInfo"] = Price(Product((string)check["nationalNumber"]), (float)check["count"], (float)check["basePrice"], (int)check["left"])
            });
        }

        JToken CheckDeliver(StubRequest r)
        {
            JObject patient = Citizen(r);
            JObject presc = Prescription(patient, "trackingCode", r.Field("trackingCode"));
            JObject service = (JObject)r.Body["subInfoWrapper"]["service"];
            string irc = (string)service["nationalNumber"];
            float count = (float)service["count"];
            JObject item = Find(presc["items"], "nationalNumber", irc);
            JObject product = Product(irc);
            JArray snack = new JArray(), info = new JArray();
            int left = item == null ? 0 : (int)((float)item["count"] - Delivered(item));
            if (product == null)
                throw Refuse(404, "product " + irc + " is not known");
            if (item == null)
                snack.Add(new JObject { ["type"] = "ERROR", ["text"] = irc + " is not in this prescription" });
            else if (count <= 0 || count > left)
                snack.Add(new JObject { ["type"] = "ERROR", ["text"] = "count " + count + " is over what is left (" + left + ")" });
            if (!(bool)product["covered"] || !(bool)patient["isCovered"])
                snack.Add(new JObject { ["type"] = "ERROR", ["text"] = irc + " is not covered" });
            if (snack.Count == 0)
                info.Add(new JObject { ["type"] = "INFO", ["text"] = "allowed: " + count + " of " + left + " left" });
            JObject check = new JObject
            {
                ["checkCode"] = NewId("CHK"),
                ["trackingCode"] = presc["trackingCode"],
                ["nationalNumber"] = irc,
                ["count"] = count,
                ["left"] = left,
                ["basePrice"] = product["basePrice"],
                ["isAllowed"] = snack.Count == 0,
                ["hasContract"] = Cparty(r)["hasContract"],
                ["shouldSendToEsalat"] = product["shouldSendToEsalat"],
                ["message"] = new JObject { ["snackMessage"] = snack, ["infoMessage"] = info },
                ["patient"] = patient["nationalNumber"]
            };
            m_Checks[(string)check["checkCode"]] = check;
            return CheckReply(check);
        }

        JObject Check(string checkCode)
        {
            JObject check;
            if (!m_Checks.TryGetValue(checkCode ?? "", out check))
                throw Refuse(404, "check code " + checkCode + " is not known");
            return check;
        }

        JToken CheckDeliverPrice(StubRequest r)
        {
            Citizen(r);
            JObject check = Check(r.Field("checkCode"));
            check["basePrice"] = (float)r.Body["basePrice"];
            return CheckReply(check);
        }

        JToken InqueryUid(StubRequest r, bool reactivate)
        {
            Citizen(r);
            JObject check = Check(r.Field("checkCode"));
            JObject uid = Find(Data["uids"], "uId", r.Field("uId"));
            int code;
            string text;
            if (uid == null || (string)uid["nationalNumber"] != (string)check["nationalNumber"])
            {
                code = 1; text = "unit id is not known for this product";
            }
            else if (reactivate)
            {
                code = (bool)uid["used"] ? 0 : 2;
                text = (bool)uid["used"] ? "unit id reactivated" : "unit id is not used";
                uid["used"] = false;
            }
            else
            {
                code = (bool)uid["used"] ? 2 : 0;
                text = (bool)uid["used"] ? "unit id is used" : "unit id is free";
            }
            return Ok(new JObject { ["resCode"] = code, ["resMessage"] = text });
        }

        JToken DeliverConfirm(StubRequest r)
        {
            JObject patient = Citizen(r);
            JObject presc = Prescription(patient, "printCode", r.Field("printCode"));
            List<JObject> subs = r.Body["subscriptions"].OfType<JObject>().ToList();
            if (subs.Count == 0)
                throw Refuse(400, "nothing to deliver");
            foreach (JObject sub in subs)
            {
                JObject check = Check((string)sub["checkCode"]);
                if (!(bool)check["isAllowed"] || check["delivered"] != null || (string)check["trackingCode"] != (string)presc["trackingCode"])
                    throw Refuse(400, "check " + check["checkCode"] + " can't be delivered");
                JObject item = Find(presc["items"], "nationalNumber", (string)check["nationalNumber"]);
                float left = (float)item["count"] - Delivered(item);
                float confirmed = subs.Select(s => Check((string)s["checkCode"])).Where(c => (string)c["nationalNumber"] == (string)item["nationalNumber"]).Sum(c => (float)c["count"]);
                if (confirmed > left)
                    throw Refuse(400, "count " + confirmed + " of " + item["nationalNumber"] + " is over what is left (" + left + ")");
                foreach (JObject u in sub["uIds"].OfType<JObject>())
                {
                    JObject uid = Find(Data["uids"], "uId", (string)u["uId"]);
                    if (uid == null || (bool)uid["used"] || (string)uid["nationalNumber"] != (string)check["nationalNumber"])
                        throw Refuse(400, "unit id " + u["uId"] + " is not free for " + check["nationalNumber"]);
                }
            }
            int sequence = ++m_Sequence;
            JArray info = new JArray();
            foreach (JObject sub in subs)
            {
                JObject check = m_Checks[(string)sub["checkCode"]];
                JObject product = Product((string)check["nationalNumber"]);
                List<string> uids = sub["uIds"].OfType<JObject>().Select(u => (string)u["uId"]).ToList();
                foreach (string u in uids)
                    Find(Data["uids"], "uId", u)["used"] = true;
                JObject delivered = new JObject
                {
                    ["checkCode"] = check["checkCode"],
                    ["numberOfDelivered"] = check["count"],
                    ["serviceNationalNumber"] = product["nationalNumber"],
                    ["serviceFullName"] = product["fullName"],
                    ["deliverDate"] = Today()
                };
                JObject item = Find(presc["items"], "nationalNumber", (string)check["nationalNumber"]);
                if (item["delivered"] == null)
                    item["delivered"] = new JArray();
                ((JArray)item["delivered"]).Add(delivered);
                check["delivered"] = new JObject
                {
                    ["sequenceNumber"] = sequence,
                    ["uIds"] = new JArray(uids),
                    ["deliveredDate"] = Today(),
                    ["productName"] = product["fullName"],
                    ["trackingCode"] = presc["trackingCode"]
                };
                m_Deliveries.Add(check);
                info.Add(new JObject { ["type"] = "INFO", ["text"] = "delivered " + check["checkCode"] + ": " + check["count"] + " x " + product["shortName"] });
            }
            return Ok(new JObject
            {
                ["sequenceNumber"] = sequence,
                ["checkCode"] = subs[0]["checkCode"],
                ["message"] = new JObject { ["snackMessage"] = new JArray(), ["infoMessage"] = info }
            });
        }

        JObject Delivery(string checkCode)
        {
            JObject check = m_Deliveries.FirstOrDefault(d => (string)d["checkCode"] == checkCode);
            if (check == null)
                throw Refuse(404, "no delivery with check code " + checkCode);
            return check;
        }

        JToken DeliveredDelete(StubRequest r)
        {
            Cparty(r);
            JObject check = Delivery(r.Field("checkCode"));
            JObject patient = Find(Data["patients"], "nationalNumber", (string)check["patient"]);
            JObject item = Find(Prescription(patient, "trackingCode", (string)check["trackingCode"])["items"], "nationalNumber", (string)check["nationalNumber"]);
            item["delivered"].First(d => (string)d["checkCode"] == (string)check["checkCode"]).Remove();
            foreach (string u in check["delivered"]["uIds"])
                Find(Data["uids"], "uId", u)["used"] = false;
            m_Deliveries.Remove(check);
            check.Remove("delivered");
            return Ok(new JObject { ["checkCode"] = check["checkCode"] });
        }

        JToken DeliveredSearch(StubRequest r)
        {
            Cparty(r);
            string nn = r.Field("nationalNumber"), from = r.Field("fromDate"), to = r.Field("toDate");
            var found = m_Deliveries.Where(d => (nn == "" || (string)d["patient"] == nn)
                && (from == "" || string.CompareOrdinal((string)d["delivered"]["deliveredDate"], from) >= 0)
                && (to == "" || string.CompareOrdinal((string)d["delivered"]["deliveredDate"], to) <= 0)).ToList();
            JArray list = new JArray();
            int index = (int)r.Body["index"];
            foreach (JObject d in found.Skip(index).Take((int)r.Body["count"]))
            {
                JObject patient = Find(Data["patients"], "nationalNumber", (string)d["patient"]);
                list.Add(new JObject
                {
                    ["rowNum"] = ++index,
                    ["deliveredDate"] = d["delivered"]["deliveredDate"],
                    ["nationalNumber"] = d["patient"],
                    ["productName"] = d["delivered"]["productName"],
                    ["sequenceNumber"] = d["delivered"]["sequenceNumber"],
                    ["checkCode"] = d["checkCode"],
                    ["name"] = patient["name"],
                    ["lastName"] = patient["lastName"],
                    ["trackingCode"] = d["trackingCode"]
                });
            }
            return Ok(list);
        }

        JToken PrintDeliver(StubRequest r)
        {
            Cparty(r);
            JObject d = Delivery(r.Field("checkCode"));
            return Ok(new JObject
            {
                ["print"] = Document("Delivery " + d["delivered"]["sequenceNumber"], "Check code: " + d["checkCode"],
                    "Patient: " + d["patient"], "Product: " + d["delivered"]["productName"], "Count: " + d["count"],
                    "Date: " + d["delivered"]["deliveredDate"])
            });
        }

        static JObject ProductInfo(JObject p)
        {
            return new JObject
            {
                ["fullName"] = p["fullName"],
                ["shortName"] = p["shortName"],
                ["nationalNumber"] = p["nationalNumber"],
                ["genericCode"] = p["genericCode"],
                ["basePrice"] = p["basePrice"],
                ["state"] = new JObject { ["isCovered"] = p["covered"], ["shape"] = p["shape"] }
            };
        }

        JToken SearchGeneric(StubRequest r)
        {
            Citizen(r);
            JArray list = new JArray(Data["products"].Where(p => (string)p["genericCode"] == r.Field("genCode")).Select(p => ProductInfo((JObject)p)));
            if (list.Count > 0)
                list[0]["isDefault"] = true;
            return Ok(list);
        }

        JToken SearchQuick(StubRequest r)
        {
            Citizen(r);
            string text = r.Field("searchClause").ToLower(), type = r.Field("productType");
            return Ok(new JArray(Data["products"]
                .Where(p => ((string)p["fullName"]).ToLower().Contains(text) || ((string)p["shortName"]).ToLower().Contains(text))
                .Where(p => type == "" || (string)p["type"] == type)
                .Take((int)r.Body["maxResultCount"]).Select(p => ProductInfo((JObject)p))));
        }
    }
}
