/*
 * Checks that LicenseEncryption hides a Unix timestamp under a machine id. Decrypting with the
 * same id gives the timestamp back, while another id or a malformed string gives zero or less
 * instead of a value.
 */
using Quabevia.Licensing.Platform.SystemInfo;
using Xunit;

namespace Quabevia.Licensing.Tests.Platform;

public class LicenseEncryptionTests
{
    [Fact]
    public void TimestampComesBackOnlyOnTheMachineThatHidIt()
    {
        var now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var encrypted = LicenseEncryption.Encrypt(now, "machine-A");

        Assert.Equal(now, LicenseEncryption.Decrypt(encrypted, "machine-A"));
        Assert.DoesNotContain(now.ToString(), encrypted);
        Assert.True(LicenseEncryption.Decrypt(encrypted, "machine-B") <= 0);
        Assert.True(LicenseEncryption.Decrypt("not a stamp", "machine-A") <= 0);
    }
}
