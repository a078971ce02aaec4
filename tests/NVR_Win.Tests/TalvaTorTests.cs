using TalvaTor;
using Xunit;

namespace NVR_Win.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void device_password_encrypts_to_the_stored_form_and_decrypts_back()
        {
            SolrevexVideoCrypto crypto = new SolrevexVideoCrypto();
            string enc = crypto.ap_encrypt("1234");
            Assert.Equal("ED1C5C9AD63669E52DCA4A3BBFF5FA2B" + new string('0', 32), enc);
            Assert.Equal("1234", new SolrevexVideoCrypto().ap_decrypt(enc + ":" + enc));
        }
    }
}
