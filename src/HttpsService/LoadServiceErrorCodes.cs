/*
 * Numbers the outcomes and steps of load operations, each carrying a message identifier in its
 * Description attribute. Only NoError is 0; every other member is the base 1000 plus a fixed
 * offset, so the values run without gaps from 1000 to 1031. Besides failures, the list holds
 * progress and success reports such as BsdFileCreated and HttpsReboot.
 */
using System.ComponentModel;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    /// <summary>
    /// All availaible erroneous type identifiers. So it will be able so trace the 
    /// error resonsible module relativly well.
    /// </summary>
    public enum LoadServiceErrorCodes
    {
        [Description("")]
        NoError = 0,

        #region HTTP_WBM_LOAD

        /// <summary>
        /// The base of all nonzero codes; the others are written as offsets from it, so changing
        /// this value shifts every later code. For example, HttpsRebootFailed is 1000 + 10 = 1010.
        /// </summary>
        [Description("MsgID_Create_Bsd_File_failed")]
        BsdFileCreationFailed = 1000,

        [Description("MsgID_Bsd_Files_missing")]
        BsdFilesMissing = BsdFileCreationFailed + 1,

        [Description("MsgID_Https_Download_failed")]
        HttpsDownloadFailed = BsdFileCreationFailed + 2,

        [Description("MsgID_Overwrite_Objects")]
        OverwriteObjects = BsdFileCreationFailed + 3,

        [Description("MsgID_Transfer_File")]
        HttpsTransferFile = BsdFileCreationFailed + 4,

        [Description("MsgID_Reboot")]
        HttpsReboot = BsdFileCreationFailed + 5,

        /// <summary>
        /// 1006 reports a successful creation, not a failure, even though it sits among failure
        /// codes.
        /// </summary>
        [Description("MsgID_Bsd_File_Created")]
        BsdFileCreated = BsdFileCreationFailed + 6,

        [Description("MsgID_Reboot_Modules")]
        RebootModules = BsdFileCreationFailed + 7,

        [Description("MsgID_Reboot_Module")]
        RebootModule = BsdFileCreationFailed + 8,

        [Description("MsgID_ReInit_Module")]
        ReInitModule = BsdFileCreationFailed + 9,

        [Description("MsgID_Reboot_failed")]
        HttpsRebootFailed = BsdFileCreationFailed + 10,

        [Description("MsgID_Reboot_warning")]
        HttpsRebootWarning = BsdFileCreationFailed + 11,

        [Description("MsgID_Bsd_File_missing")]
        BsdFileMissing = BsdFileCreationFailed + 12,

        [Description("MsgID_Read_Version_failed")]
        ReadModuleVers = BsdFileCreationFailed + 13,

        [Description("MsgID_Delete_File")]
        HttpsDeleteFile = BsdFileCreationFailed + 14,

        [Description("MsgID_SetTime_Module")]
        SetTimeModule = BsdFileCreationFailed + 15,

        [Description("MsgID_OfflineOnlineDifferent")]
        OfflineOnlineDifferent = BsdFileCreationFailed + 16,

        /// <summary>
        /// 1017 and 1018 separate an invalid online user from an invalid online password.
        /// </summary>
        [Description("MsgID_InvalidOnlineUser")]
        InvalidOnlineUser = BsdFileCreationFailed + 17,

        [Description("MsgID_InvalidOnlinePassword")]
        InvalidOnlinePassword = BsdFileCreationFailed + 18,

        #endregion
        #region HTTP_Ssc_LOAD

        /// <summary>
        /// 1019: numbering continues across the region boundary rather than restarting, so each
        /// code stays unique across all regions.
        /// </summary>
        [Description("MsgID_Create_Ssc_File_failed")]
        SscFileCreationFailed = BsdFileCreationFailed + 19,

        [Description("MsgID_Ssc_File_created")]
        SscFileCreated = BsdFileCreationFailed + 20,

        #endregion
        #region HTTP_Mdx_LOAD

        [Description("MsgID_Create_Mdx_File_failed")]
        MdxFileCreationFailed = BsdFileCreationFailed + 21,

        [Description("MsgID_Mdx_File_created")]
        MdxFileCreated = BsdFileCreationFailed + 22,

        #endregion

        #region HTTP_Ssc_LOAD_ScalanceM
        /// <summary>
        /// 1023, the only code in this region.
        /// </summary>
        [Description("MsgID_Create_ScalanceM_File_failed")]
        ScalanceMFileCreated = BsdFileCreationFailed + 23,
        #endregion

        /// <summary>
        /// 1024; from here on the codes sit outside any region.
        /// </summary>
        [Description("MsgID_Accept_RemoteCertificate")]
        AcceptRemoteCertificate = BsdFileCreationFailed + 24,

        [Description("MsgID_Create_M875_File_failed")]
        M875FileCreationFailed = BsdFileCreationFailed + 25,

        [Description("MsgID_OnlineNotAllowed")]
        OnlineNotAllowed = BsdFileCreationFailed + 26,

        [Description("MsgID_Create_Ssc_File_failed_Informational")]
        SscFileCreationFailedInformational = BsdFileCreationFailed + 27,

        [Description("MsgID_SSL_Certificate_Invalid")]
        InvalidSslCertificate = BsdFileCreationFailed + 28,

        [Description("MsgID_Create_VpnProxy_Files_failed")]
        VpnProxyFileCreationFailed = BsdFileCreationFailed + 29,

        [Description("MsgID_Create_V2_Not_Supported")]
        V2NotSupported = BsdFileCreationFailed + 30,

        /// <summary>
        /// 1031 is the highest offset; a new code would take BsdFileCreationFailed + 32 to keep the
        /// sequence free of duplicates.
        /// </summary>
        [Description("MsgID_IntegrityCheckFail")]
        IntegrityCheckFail = BsdFileCreationFailed + 31
    }
}
