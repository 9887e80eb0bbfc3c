using DalleVel;
using Xunit;
using ZalneTec.ErrorHandling;
using ZalneTec.LicenseManagement;

namespace BackEnd.Tests;

// Error codes and their text, the regcode format and URL matching in ZalneTec.
public class ZalneTecTests
{
    [Fact]
    public void ErrorCodesMapToTheirNamesAndAnExceptionBecomesSrEException()
    {
        var err = new SrxErrorInfo();
        Assert.Equal(7003, err.SetLastError(GarratroActivationResult.MapActivationResultToSRError(2211)));
        Assert.Equal("SR_E_LICENSE_BADACTCODE", err.ErrorStr);
        err.SetLastError(GarratroActivationResult.MapActivationResultToSRError(4242));
        Assert.Equal("SR_E_LICENSE_ACTIVATION_FAILED", err.ErrorStr);
        err.SetLastError(4242);
        Assert.Equal("", err.ErrorStr);

        var ex = new IOException("disk gone");
        err.SetErrors(ex);
        Assert.Equal(GarratroErrorCodes.SR_E_EXCEPTION, err.ErrorCode);
        Assert.Equal("SR_E_EXCEPTION", err.ErrorStr);
        Assert.Equal((uint)ex.HResult, err.SubErrorCode);
        Assert.Equal("disk gone", err.SubErrorStr);

        err.SetErrors(new Bradeto.Common.GarratroException(10030, "not found"));
        Assert.Equal(10030, err.ErrorCode);
        Assert.Equal("not found", err.ErrorStr);
        Assert.Equal(0u, err.SubErrorCode);
        Assert.Equal("", err.SubErrorStr);
    }

    [Fact]
    public void TrialCodeParsesBackAndCodesAfterVersion25AreRefused()
    {
        var trial = new SrxRegCodeInfo(SrxRegCodeInfo.GenTrial(5));
        Assert.True(trial.IsValid);
        Assert.True(trial.IsTrial);
        Assert.Equal(5, trial.ProductId);
        Assert.Equal(1, trial.LicenseId);
        Assert.Equal(19, trial.ProgVerMaj);
        Assert.Equal(DateTime.Now.Date, trial.RegistrationDate);
        Assert.Equal(DateTime.Now.Date.AddMonths(1), trial.ExpirationDate);
        Assert.Equal(10, SrxRegCodeInfo.GetTrialLength(5));

        var date = new DateTime(2024, 3, 9);
        Assert.True(new SrxRegCodeInfo(SrxRegCodeInfo.GenerateRegCode(5, 2500, 'N', 10, date, 12, 7)).IsValid);
        Assert.False(new SrxRegCodeInfo(SrxRegCodeInfo.GenerateRegCode(5, 2600, 'N', 10, date, 12, 7)).IsValid);
        Assert.False(new SrxRegCodeInfo(SrxRegCodeInfo.GenerateRegCode(5, 2500, 'N', 11, date, 12, 7)).IsValid);
    }

    [Theory]
    [InlineData("/dav/a b/", "http://Host:80/dav/a%20b", true)]
    [InlineData("https://host/dav/dir/", "https://HOST/dav/dir", true)]
    [InlineData("http://host/dav/dir/", "http://other/dav/dir/", false)]
    [InlineData("/dav/dir", "http://host/dav/dir2/", false)]
    [InlineData("/dav/Dir/", "/dav/dir/", false)]
    public void UrlsMatchOnSiteAndUnescapedPath(string a, string b, bool same)
    {
        Assert.Equal(same, SRUrl.UrlsMatch(a, b));
    }
}
