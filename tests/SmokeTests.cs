using Xunit;
public class SmokeTests { [Fact] public void Runs() { Assert.NotNull(Welririx.Core.ServerApplication.CreateInstance("Welririx.CDR.TradeLicense.TradeFeeVoidApplet")); } }
