/*
 * Declares the pixel formats, the request codes and the system-type codes. Request codes keep
 * explicit gaps (0, 8 to 10, 18) before the export requests that count up from 128. System types
 * count from 0 to 9, and one alias shares value 5.
 */
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using MapCtl;
using GMapCtl;
using SetupHelperDll;
using SetupUIDll;
using LanriVik;
using CmsSetupUI;
using CTimeLine;

namespace Window_Main_Control
{
    enum VideoFmt
    {
        VIDEO_RGB565,
        VIDEO_BGR565,
        VIDEO_RGB24
    };

    enum ReqType
    {
        REQ_UNDEF = 0,
        REQ_LOGIN = 8,
        REQ_LOGOUT = 9,
        REQ_SETUP = 10,
        REQ_SETUP_FORCE = 18,
        REQ_TRY_EXPORT = 128,
        /// <summary>
        /// From here on the values are implicit, so REQ_EXPORT_WM_ATTR is 136, and inserting a
        /// member renumbers every request after it.
        /// </summary>
        REQ_DO_EXPORT,
        REQ_ABORT,
        REQ_TRY_EXPORTU,
        REQ_DO_EXPORTU,
        REQ_GET_TAGDATA,
        REQ_TRY_EXPORT_ADV,
        REQ_TRY_EXPORT_ADVU,
        REQ_EXPORT_WM_ATTR
    }

    enum SysType
    {
        /// <summary>
        /// With implicit numbering, TYPE_NVR_FENSARA_STANDALONE is 5 and TYPE_CMS_PRO is 9;
        /// reordering members changes these codes.
        /// </summary>
        TYPE_NVR = 0,
        TYPE_DVR_ZENLARIO,
        TYPE_HYB_ZENLARIO,
        TYPE_DVR_LANBELIO,
        TYPE_HYB_LANBELIO,
        TYPE_NVR_FENSARA_STANDALONE,
        TYPE_NVR_SOLRALIO_MOBILE,
        TYPE_DVR_RENRALIO,
        TYPE_CMS_FREE,
        TYPE_CMS_PRO,
        // The pages' other name for the standalone NVR model (INV5100 family, systype 5).
        TYPE_NVR_IPUX_STANDALONE = TYPE_NVR_FENSARA_STANDALONE
    }
}
