using Newtonsoft.Json.Linq;
namespace Stubs { public class GatewayStub : StubServer { public GatewayStub() : base(null) {} protected override JToken Refusal(string why) { return why; } } }
