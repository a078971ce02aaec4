using System.Collections.Generic;
using Window_Main_Control;
using Xunit;

namespace NVR_Win.Tests
{
    public class MainControlTests
    {
        [Fact]
        public void device_list_sorts_by_type_then_address()
        {
            List<DevList> list = new List<DevList>
            {
                new DevList { type = 2, addr = "nvr-a" },
                new DevList { type = 0, addr = "cam-b" },
                new DevList { type = 0, addr = null },
                new DevList { type = 0, addr = "cam-a" },
            };
            list.Sort();
            Assert.Equal(new string[] { null, "cam-a", "cam-b", "nvr-a" }, list.ConvertAll(d => d.addr).ToArray());
        }

        // page_login reads history.txt lines "name:addr:[s]port:user:lang:pass"; an "s" port comes in as -1 plus the SSL port.
        [Fact]
        public void history_entry_with_an_ssl_port_turns_ssl_on_and_an_unnamed_one_shows_its_address()
        {
            NvrHistory ssl = new NvrHistory("home", "nvr-a", -1, 443, "admin", "en-US", "x");
            Assert.Equal(1, ssl.useSSL);
            Assert.Equal(443, ssl.nvrSSLPort);

            NvrHistory plain = new NvrHistory("", "nvr-a", 80, "admin", "en-US", "x");
            Assert.Equal(0, plain.useSSL);
            Assert.Equal("nvr-a", plain.nvrName);
        }
    }
}
