/*
 * Holds the constants the viewer shares: two file paths beside the executable, the HTML page its
 * browser control loads, and the text used when an error is logged or reported.
 */
namespace OutlookViewer
{
    using System.Windows.Forms;

    public class Global
    {
        /// <summary>
        /// Both paths are built from the folder the executable started from, so the settings file
        /// and the error log sit beside the program.
        /// </summary>
        public static readonly string CONFIG_PATH = Application.StartupPath + "\\Settings.config";
        public static readonly string LOG_PATH = Application.StartupPath + "\\Error.log";
        /// <summary>
        /// This is a page with no margins holding one ActiveX object sized to fill it. The object
        /// is given a folder name and the MAPI namespace as parameters. The form assigns this page
        /// as its browser's document text.
        /// </summary>
        public const string OUTLOOK_HTML = "<html>"
                                   + "<head></head>"
                                   + "<body leftmargin=\"0\" topmargin=\"0\">"
                                   + "<object classid=\"clsid:0006F063-0000-0000-C000-000000000046\"" 
                                   + " id=\"OBJECT1\" codebase=\"http://activex.microsoft.com/activex/controls/office/outlctlx.CAB#ver=9,0,0,3203\" width=\"100%\" height=\"100%\">"
                                   + "<param name=\"Folder\" value=\"メモ\">"
                                   + "<param name=\"Namespace\" value=\"MAPI\">"
                                   + "<param name=\"Restriction\" value=\"\">"
                                   + "<param name=\"DeferUpdate\" value=\"0\">"
                                   + "</object>"
                                   + "</body>";

        public const string ERROR_MESSAGE = "予期せぬエラーが発生しました。\nエラーが改善されない場合はサポートへお問い合わせください。"; 

        public const string SOFTWARE_NAME = "OutlookMemoViewer";

        /// <summary>
        /// The form's log writer appends the timestamp directly after this header, with no
        /// separator.
        /// </summary>
        public const string LOG_HEADER = "■" + SOFTWARE_NAME + " ErrorLog:";
    }
}
