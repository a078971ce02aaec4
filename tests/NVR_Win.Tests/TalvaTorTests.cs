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
            // The stored form is 32 hex digits followed by 32 zeros.
            Assert.Equal("ED1C5C9AD63669E52DCA4A3BBFF5FA2B" + new string('0', 32), enc);
            // Decryption takes the encrypted text twice, joined by ':', and returns the plain
            // password.
            Assert.Equal("1234", new SolrevexVideoCrypto().ap_decrypt(enc + ":" + enc));
        }

        [Fact]
        public void a_password_too_long_for_the_block_with_its_suffix_encrypts_to_empty()
        {
            SolrevexVideoCrypto crypto = new SolrevexVideoCrypto();
            // Thirty characters is too long, so the result is an empty string and not an
            // exception.
            Assert.Equal(string.Empty, crypto.ap_encrypt(new string('a', 30)));
        }

        [Fact]
        public void passwords_encrypted_on_several_threads_at_once_all_get_the_stored_form()
        {
            string expected = new SolrevexVideoCrypto().ap_encrypt("1234");
            // Each task writes only its own slot, so no two threads share a write. The |= keeps a
            // single mismatch once it is seen.
            bool[] wrong = new bool[8];
            System.Threading.Tasks.Parallel.For(0, 8, t =>
            {
                for (int n = 0; n < 2000; n++)
                    wrong[t] |= new SolrevexVideoCrypto().ap_encrypt("1234") != expected;
            });
            Assert.DoesNotContain(true, wrong);
        }
    }
}

namespace NVR_Win.Tests
{
    public class CGIRequestTests
    {
        [Fact]
        public void login_posts_the_form_loads_the_reply_and_probes_marker_files()
        {
            Stubs.NvrStandIn dev = Stubs.NvrStandIn.Start();
            try
            {
                SolrevexVideoCGIRequest cgi = new SolrevexVideoCGIRequest("127.0.0.1", dev.HttpPort, "admin", "1234", "login.cgi");
                cgi.set_cgi_param("name", "admin");
                cgi.set_cgi_param("passwd", "1234");
                Assert.Equal(0, cgi.GetResponse(10));
                Assert.Equal("name=admin&passwd=1234", dev.last_body("login.cgi"));
                Assert.Equal("0", cgi.xml_doc.SelectSingleNode("/LoginInfo/errno").InnerText);
                Assert.NotEmpty(cgi.xml_doc.SelectSingleNode("/LoginInfo/sskey").InnerText);

                string root = "http://127.0.0.1:" + dev.HttpPort;
                Assert.True(SolrevexVideoCGIRequest.RemoteFileExists(root + "/.popuptalk"));
                Assert.False(SolrevexVideoCGIRequest.RemoteFileExists(root + "/.license"));
            }
            finally
            {
                dev.Stop();
            }
        }

        [Fact]
        public void a_refused_connection_is_a_failure()
        {
            // Nothing listens on loopback port 1, so GetResponse returns -1 within its 2 limit.
            SolrevexVideoCGIRequest cgi = new SolrevexVideoCGIRequest("127.0.0.1", 1, "admin", "1234", "login.cgi");
            cgi.set_cgi_param("name", "admin");
            Assert.Equal(-1, cgi.GetResponse(2));
        }

        [Fact]
        public void a_request_with_no_parameters_set_is_sent_and_a_refused_connection_gives_minus_one()
        {
            // Even with no parameters set, the request is still attempted, and the refused
            // connection gives -1.
            SolrevexVideoCGIRequest cgi = new SolrevexVideoCGIRequest("127.0.0.1", 1, "admin", "1234", "login.cgi");
            Assert.Equal(-1, cgi.GetResponse(2));
        }
    }
}
