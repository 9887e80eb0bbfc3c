using WelvoNor;
using Xunit;

namespace BackEnd.Tests;

// The licence file and encrypted site settings go through CryptoUtils.
public class LicenceFileCryptoTests
{
    [Fact]
    public void EncryptedTextDecryptsBackAndDiffersEachTime()
    {
        var crypto = new CryptoUtils();
        var a = crypto.Encrypt("{\"RegCode\":\"x\"}");
        var b = crypto.Encrypt("{\"RegCode\":\"x\"}");
        Assert.NotEqual(a, b);
        Assert.Equal("{\"RegCode\":\"x\"}", crypto.Decrypt(a));
        Assert.Equal("", crypto.Encrypt(null));
    }
}
