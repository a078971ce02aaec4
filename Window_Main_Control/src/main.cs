/*
 * Declares the stages of an export exchange, from init through the sent and acknowledged requests
 * to receiving and finishing, and the object kinds numbered from 1.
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
    enum ExportStage
    {
        EXPORT_INIT,
        EXPORT_TRY_REQ_SENT,
        EXPORT_TRY_REQ_ACKED,
        EXPORT_DO_REQ_SENT,
        EXPORT_DO_REQ_ACKED,
        EXPORT_DO_RECEIVING,
        EXPORT_DO_RECEIVING_TAG,
        EXPORT_DO_FINISHED
    }

    public enum OBJ_TYPE
    {
        OBJ_CAM = 1,
        OBJ_NVR,
        OBJ_DEVICE,
        OBJ_DIN,
        OBJ_DOUT,
        OBJ_MAP,
        /// <summary>
        /// Equals 7, one past OBJ_MAP (6), because counting starts at OBJ_CAM = 1.
        /// </summary>
        N_OBJ_TYPE
    }
}
