using Xunit;
public class SmokeTest { [Fact] public void Builds() { Assert.NotNull(new JalnoRex.JalnoRexDLL()); } }
