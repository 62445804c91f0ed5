/*
 * Lists media types as enum members whose Description attribute holds the type/subtype text
 * followed by a semicolon; the member name is only an identifier and does not spell out the media
 * type. IHttpsCommunicationData exposes a List of these through its MimeTypes property. Members
 * carry no explicit values, so each is numbered by its position from 0, and inserting or
 * reordering entries changes the number of every later member.
 */
using System.ComponentModel;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    /// <summary>
    /// The standard transfer protocol specifies the connection type for establishing connection to a certain server.
    /// It's being carried out by the handling objekt of the member BaseDevices attached to standard object system.
    /// For every necessary transmission a pre opened connection will be applied when using the corresponding process.
    /// Whether such a process isn't existing or it's occupied by someone else a new connection with the end device will be carried out.
    /// An additional protocol to the standard TCP and UDP must support the transmitting data. Regarding to the complete specification 
    /// of the exchanged data the corresponding MIME type has to send [RFC1521, RFC1522].
    /// When processing any answer, it's having to observe any wrong use of character sets. Although it's necessary to utilise any received 
    /// character correctly regarding to ISO-8859-1 instead of the usual US-ASCII.
    /// Also MIME-Parts with a praticular Content Type MIME will be accepted and processed. 
    /// The forwarding of the data will - in connection with the needed message header - take place in the body of a POST requirement. The accepting HTTP-HOST systemhas to check firstly if this POST requirement is carried out.
    /// </summary>
    public enum MimeType
    {
        /// <summary>
        /// Acad is value 0, the default of any unassigned MimeType field, so a field left at its
        /// default reads as application/acad rather than as no type.
        /// </summary>
        [Description("application/acad;")]
        Acad,

        [Description("application/applefile;")]
        AppleFile,

        [Description("application/astound;")]
        AsTound,

        [Description("application/dsptype;")]
        DspType,

        [Description("application/dxf;")]
        Dxf,

        [Description("application/futuresplash;")]
        FutureSplash,

        /// <summary>
        /// Gzip (value 6) and Zip (62) are both compressed archive types; Gzip sits among the plain
        /// application entries, before the x- prefixed ones.
        /// </summary>
        [Description("application/gzip;")]
        Gzip,

        [Description("application/listenup;")]
        ListenUp,

        [Description("application/mac-binhex40;")]
        MacBinHex40,

        [Description("application/mbedlet;")]
        MbedLet,

        [Description("application/mif;")]
        Mif,

        [Description("application/msexcel;")]
        MsExcel,

        [Description("application/mshelp;")]
        MsHelp,

        [Description("application/mspowerpoint;")]
        MsPowerpoint,

        [Description("application/msword;")]
        MsWord,

        /// <summary>
        /// Value 15; the description is the generic binary type, spelled application/octet-stream,
        /// while the member name is OctedStream.
        /// </summary>
        [Description("application/octet-stream;")]
        OctedStream,

        [Description("application/oda;")]
        Oda,

        [Description("application/pdf;")]
        Pdf,

        [Description("application/postscript;")]
        PostScript,

        [Description("application/rtc;")]
        Rtc,

        /// <summary>
        /// Value 20. Its subtype is written with a capital R; media type names compare
        /// case-insensitively, so it matches application/rtf, but an ordinal string comparison
        /// against lowercase text would not.
        /// </summary>
        [Description("application/Rtf;")]
        Rtf,

        [Description("application/studiom;")]
        Studiom,

        [Description("application/toolbook;")]
        ToolBook,

        [Description("application/vocaltec-media-desc;")]
        VocaltecMediaDesc,

        [Description("application/vocaltec-media-file;")]
        VocaltecMediaFile,

        [Description("application/xhtml+xml;")]
        XhtmlXml,

        /// <summary>
        /// Xml (value 26) and TextXml (value 124) both describe XML, under application and text
        /// respectively; they are separate members and do not compare equal.
        /// </summary>
        [Description("application/xml;")]
        Xml,

        [Description("application/x-bcpio;")]
        Xbcpio,

        [Description("application/x-compress;")]
        Xcompress,

        [Description("application/x-cpio;")]
        Xcpio,

        [Description("application/x-csh;")]
        Xcsh,

        [Description("application/x-director;")]
        Xdirector,

        [Description("application/x-dvi;")]
        Xdvi,

        [Description("application/x-envoy;")]
        Xenvoy,

        [Description("application/x-gtar;")]
        Xgtar,

        [Description("application/x-hdf;")]
        Xhdf,

        [Description("application/x-httpd-php;")]
        XhttpdPhp,

        [Description("application/x-javascript;")]
        Xjavascript,

        [Description("application/x-latex;")]
        Xlatex,

        [Description("application/x-macbinary;")]
        XmacBinary,

        [Description("application/x-mif;")]
        Xmif,

        [Description("application/x-netcdf;")]
        XnetCdf,

        [Description("application/x-nschat;")]
        XnsChat,

        [Description("application/x-sh;")]
        Xsh,

        [Description("application/x-shar;")]
        Xshar,

        [Description("application/x-shockwave-flash;")]
        XshockwaveFlash,

        [Description("application/x-sprite;")]
        Xsprite,

        [Description("application/x-stuffit;")]
        Xstuffit,

        [Description("application/x-supercard;")]
        XsuperCard,

        [Description("application/x-sv4cpio;")]
        Xsv4cpio,

        [Description("application/x-sv4crc;")]
        Xsv4crc,

        [Description("application/x-tar;")]
        Xtar,

        [Description("application/x-tcl;")]
        Xtcl,

        [Description("application/x-tex;")]
        Xtex,

        [Description("application/x-texinfo;")]
        Xtexinfo,

        [Description("application/x-troff;")]
        Xtroff,

        [Description("application/x-troff-man;")]
        XtroffMan,

        [Description("application/x-troff-me;")]
        XtroffMe,

        [Description("application/x-troff-ms;")]
        XtroffMs,

        [Description("application/x-ustar;")]
        Xustar,

        [Description("application/x-wais-source;")]
        XwaisSource,

        /// <summary>
        /// Value 61, the body format of an HTML form post with name-value pairs; the trailing
        /// semicolon is part of the stored text, so a header value built from it ends in a
        /// semicolon unless trimmed.
        /// </summary>
        [Description("application/x-www-form-urlencoded;")]
        XwwwFormUrlEncoded,

        [Description("application/zip;")]
        Zip,

        /// <summary>
        /// Audio types run from AudioBasic (63) through Wav (74); entries are grouped by top-level
        /// type in file order.
        /// </summary>
        [Description("audio/basic;")]
        AudioBasic,

        [Description("audio/echospeech;")]
        EchoSpeech,

        [Description("audio/tsplayer;")]
        TsPlayer,

        [Description("audio/voxware;")]
        VoxWare,

        [Description("audio/x-aiff;")]
        Aiff,

        [Description("audio/x-dspeeh;")]
        Dspeeh,

        [Description("audio/x-midi;")]
        Xmidi,

        /// <summary>
        /// AudioMpeg (70) and VideoMpeg (129) share the mpeg subtype; the audio one is stored with
        /// an x- prefix.
        /// </summary>
        [Description("audio/x-mpeg;")]
        AudioMpeg,

        [Description("audio/x-pn-realaudio;")]
        PnRealAudio,

        [Description("audio/x-pn-realaudio-plugin;")]
        PnRealAudioPlugin,

        [Description("audio/x-qt-stream;")]
        QtStream,

        [Description("audio/x-wav;")]
        Wav,

        /// <summary>
        /// Dwf (75) is the single member under the drawing top-level type.
        /// </summary>
        [Description("drawing/x-dwf;")]
        Dwf,

        /// <summary>
        /// Image types run from CisCod (76) to XxPixmap (95).
        /// </summary>
        [Description("image/cis-cod;")]
        CisCod,

        [Description("image/cmu-raster;")]
        CmuRaster,

        [Description("image/fif;")]
        Fif,

        [Description("image/gif;")]
        Gif,

        [Description("image/ief;")]
        Ief,

        [Description("image/jpeg;")]
        Jpeg,

        [Description("image/png;")]
        Png,

        [Description("image/tiff;")]
        Tiff,

        [Description("image/vasa;")]
        Vasa,

        [Description("image/vnd.wap.wbmp;")]
        VndWapWbmp,

        [Description("image/x-freehand;")]
        Xfreehand,

        [Description("image/x-icon;")]
        XIcon,

        [Description("image/x-portable-anymap;")]
        XportableAnymap,

        [Description("image/x-portable-bitmap;")]
        XportableBitmap,

        [Description("image/x-portable-graymap;")]
        XportableGraymap,

        [Description("image/x-portable-pixmap;")]
        XportablePixmap,

        [Description("image/x-rgb;")]
        Xrgb,

        [Description("image/x-windowdump;")]
        XwindowDump,

        [Description("image/x-xbitmap;")]
        XxBitmap,

        [Description("image/x-xpixmap;")]
        XxPixmap,

        /// <summary>
        /// Message types run from ExternalBody (96) to MessageRfc822 (100); four of their subtypes
        /// repeat the word message, as stored.
        /// </summary>
        [Description("message/external-body;")]
        ExternalBody,

        [Description("message/message-http;")]
        MessageHttp,

        [Description("message/message-news;")]
        MessageNews,

        [Description("message/message-partial;")]
        MessagePartial,

        [Description("message/message-rfc822;")]
        MessageRfc822,

        /// <summary>
        /// ModelVrml (101) and XVrml (136) both describe VRML, under different top-level types.
        /// </summary>
        [Description("model/vrml;")]
        ModelVrml,

        /// <summary>
        /// Multipart types occupy values 102 to 112.
        /// </summary>
        [Description("multipart/alternative;")]
        MultipartAlternative,

        [Description("multipart/byteranges;")]
        MultipartByteRanges,

        [Description("multipart/digest;")]
        MultipartDigest,

        [Description("multipart/encrypted;")]
        MultipartEncrypted,

        /// <summary>
        /// Value 106, the type for form posts that carry file parts; a complete header also needs a
        /// boundary parameter, which this text does not contain.
        /// </summary>
        [Description("multipart/form-data;")]
        MultipartFormData,

        [Description("multipart/mixed;")]
        MultipartMixed,

        [Description("multipart/parallel;")]
        MutlipartParallel,

        [Description("multipart/related;")]
        MutlipartRelated,

        [Description("multipart/report;")]
        MutlipartReport,

        [Description("multipart/signed;")]
        MutlipartSigned,

        [Description("multipart/voice-message;")]
        MutlipartVoiceMessage,

        /// <summary>
        /// Text types begin here at 113 and run to Xspeech at 128, with one exception below.
        /// </summary>
        [Description("text/comma-separated-values;")]
        CommaSeparatedValues,

        [Description("text/css;")]
        Css,

        [Description("text/html;")]
        Html,

        [Description("text/javascript;")]
        JavaScript,

        /// <summary>
        /// PlainText (117) carries no charset parameter; a charset would have to be appended after
        /// the stored semicolon.
        /// </summary>
        [Description("text/plain;")]
        PlainText,

        [Description("text/richtext;")]
        RichText,

        [Description("text/rtf;")]
        RtfText,

        [Description("text/tab-separated-values;")]
        TabSeparatedValues,

        [Description("text/vnd.wap.wml;")]
        VndWapWml,

        /// <summary>
        /// Value 122 sits inside the text group, but its top-level type is application, so taking a
        /// contiguous range of values as the text types would include it.
        /// </summary>
        [Description("application/vnd.wap.wmlc;")]
        VndWapWmlc,

        [Description("text/vnd.wap.wmlscript;")]
        VndWapWmlScript,

        [Description("text/xml;")]
        TextXml,

        [Description("text/xml-external-parsed-entity;")]
        XmlExternalParsedEntity,

        [Description("text/x-setext;")]
        XseText,

        [Description("text/x-sgml;")]
        Xsgml,

        [Description("text/x-speech;")]
        Xspeech,

        /// <summary>
        /// Video types run from VideoMpeg (129) to XsgiMovie (133).
        /// </summary>
        [Description("video/mpeg;")]
        VideoMpeg,

        [Description("video/quicktime;")]
        Quicktime,

        [Description("video/vnd.vivo;")]
        VndVivo,

        [Description("video/x-msvideo;")]
        XmsVideo,

        [Description("video/x-sgi-movie;")]
        XsgiMovie,

        /// <summary>
        /// WorkbookFormulaOne (134) is the only member under the workbook top-level type.
        /// </summary>
        [Description("workbook/formulaone;")]
        WorkbookFormulaOne,

        /// <summary>
        /// X3dmf and XVrml use the x-world top-level type; XVrml (136) is the last member, so the
        /// enum has 137 values.
        /// </summary>
        [Description("x-world/x-3dmf;")]
        X3dmf,

        [Description("x-world/x-vrml;")]
        XVrml
    }
}
