using System.Diagnostics;
using Bradeto.Common;
using Bradeto.Common.LicenseManagement;
using Newtonsoft.Json;
using Xunit;

namespace BackEnd.Tests;

// The licence rules of 004: the trial the program creates, refused codes, and activation.
public class BradetoCommonTests
{
    [Fact]
    public void GeneratedTrialParsesBackAsValidTrialOfProduct5Version26()
    {
        var rci = new GarratroRegCodeInfo(GarratroRegCodeInfo.GenTrial(5, 26));

        Assert.True(rci.IsValid);
        Assert.True(rci.IsTrial());
        Assert.Equal(5, rci.ProductId);
        Assert.Equal(26, rci.ProgVerMaj);
        Assert.False(rci.IsActivated);
        Assert.False(rci.LicenseIsExpired());
        Assert.InRange(rci.LicenseDaysRemaining(), 1, 10);
    }

    [Theory]
    [InlineData("not a registration code")]
    [InlineData("")]
    public void GarbageCodeIsInvalid(string code)
    {
        Assert.False(new GarratroRegCodeInfo(code).IsValid);
    }

    [Theory]
    [InlineData(0, '6')]  // serial digit
    [InlineData(1, '4')]  // product without a catalog entry
    [InlineData(6, 'X')]  // sale type
    public void TamperedTrialCodeIsInvalid(int index, char c)
    {
        var code = GarratroRegCodeInfo.GenTrial(5, 26).ToCharArray();
        code[index] = c;

        Assert.False(new GarratroRegCodeInfo(new string(code)).IsValid);
    }

    [Fact]
    public void TrialKeepsLicenceValidAcrossSaveAndLoad()
    {
        var lm = new GarratroLicenseManagement(5);
        Assert.True(lm.AddRegCode(GarratroRegCodeInfo.GenTrial(5, 26), false));

        var json = JsonConvert.SerializeObject(lm, SrxConst.JSON_SERIALIZER_SETTING);
        var loaded = JsonConvert.DeserializeObject<GarratroLicenseManagement>(json, SrxConst.JSON_DESERIALIZER_SETTINGS)!;
        loaded.SetProductId(5);
        loaded.ProcessRegCodes();

        Assert.True(loaded.LicenseIsValid);
        Assert.True(loaded.LicenseIsTrial);
        Assert.InRange(loaded.TrialDaysRemaining, 1, 10);
        Assert.NotNull(loaded.GetTrialRegCode());
    }

    [Fact]
    public void ExpiredTrialLeavesLicenceInvalid()
    {
        // a product 5, version 26 trial registered on 1 Jan 2020 (layout as GenTrial writes it)
        var regData = int.Parse("01010120").ToString("X7");
        var s = $"55A28T001{regData}0000010000";
        var code = $"{s[..2]}-{s[2..8]}-{s[8..16]}-{s[16..22]}-{s[22..]}";
        Assert.True(new GarratroRegCodeInfo(code).IsTrial());

        var lm = new GarratroLicenseManagement(5);
        lm.AddRegCode(code, false);

        Assert.False(lm.LicenseIsValid);
        Assert.Equal(0, lm.TrialDaysRemaining);
    }

    [Fact]
    public void ActivationIsRefusedAndOnlyTheTrialCounts()
    {
        var lm = new GarratroLicenseManagement(5);
        var trial = GarratroRegCodeInfo.GenTrial(5, 26);
        lm.AddRegCode(trial, false);

        // the licensing service can't be reached from here, so registering is refused at once
        var sw = Stopwatch.StartNew();
        Assert.False(lm.RegisterProduct(trial));
        Assert.True(sw.Elapsed < TimeSpan.FromSeconds(60));
        lm.ProcessRegCodes();

        Assert.All(lm.RegCodeList, x => Assert.False(x.IsActivated));
        Assert.True(lm.LicenseIsTrial);
    }
}
