using Newtonsoft.Json.Linq;
namespace Stubs { public class DrugStub : StubServer { public DrugStub() : base(null) {} protected override JToken Refusal(string why) { return why; } } }
