using SetupHelperDll;
using VideoMediaElementCore;

namespace CmsSetupUI
{
    /// <summary>
    /// Rights of a CMS login (CmsSetupCtl.control_auth / cms_control_auth), on the ACC_AUTH bits that the other
    /// pages test: changing the configuration (0x200, 0x400) enables an Apply button.
    /// </summary>
    class CMS_Main
    {
        public enum CMS_AUTH
        {
            SetBasicConfig = ACC_AUTH.ACC_LOCAL_CHANGE_CONFIG,
            ManageStorage = ACC_AUTH.ACC_REMOTE_CHANGE_CONFIG
        }
    }

    /// <summary>Authorisation of a local-database login: OFF (0) when no rights are checked.</summary>
    enum _AUTH_NVR
    {
        OFF = 0
    }

    /// <summary>Source types handed to MediaElementCore.set_source: a live stream from the NVR's streaming port.</summary>
    enum StreamUsage
    {
        HTTP_STREAMING = (int)SourceType.REMOTE_LIVE
    }

    /// <summary>DDNS enable code of network.cgi: 0 disabled, otherwise the provider index plus one.</summary>
    enum ddns_enable
    {
        Disable = 0,
        SolrevexDDNS = 1
    }
}
