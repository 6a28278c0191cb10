/*
 * Wraps a native printout context that the constructor creates and the finalizer releases.
 * Instance methods pass that context to native calls that set line lengths and read prepared lines
 * and e-voucher data. Static methods take no context, so they act on settings held by the native
 * library for all handlers at once, such as dictionary phrases, the language file path, fiscal
 * line formats and address hiding. A subclass fills the context with its own native prepare call.
 * After that, getNumberOfLines and getNextLine read it, and getNextLine converts each native
 * pr_Line into an EcrPrintoutLine with decoded text.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    public abstract class PrintoutHandler
    {
        /// <summary>
        /// Starts as a zero pointer and is overwritten through the constructor's out parameter;
        /// every instance call below hands it to native code.
        /// </summary>
        protected IntPtr printoutCtx = new IntPtr();

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_initPrintoutCtx(out IntPtr printoutCtx);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void pr_cleanPrintoutCtx(ref IntPtr printoutCtx);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_setNormalLineLen(IntPtr printoutCtx, uint lineLen);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_setSmallLineLen(IntPtr printoutCtx, uint lineLen);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_setBigLineLen(IntPtr printoutCtx, uint lineLen);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void pr_setDictionaryPhrase(pr_Dictionary phrase, string text);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_setupDictionary(pr_Dictionary[] phrases, uint phrasesCount, string[] texts, uint textsCount);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void pr_setLanguageFilesDefaultPath(string path);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_setupDictionaryFromFile(string filename);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void pr_setFiscalFormatLine(pr_FiscalFormatId field, EcrFiscalFormatLine line);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void pr_setHidingAddress(bool hideAddress);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void pr_setUsingSignatureVerifiedLine(bool useSignatureVerifiedLine);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint pr_getNumberOfLines(IntPtr printoutCtx);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_getNextLine(IntPtr printoutCtx, ref pr_Line line);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_getEvoucherLogo(IntPtr printoutCtx, StringBuilder filename);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_getEvoucherBarcode(IntPtr printoutCtx, StringBuilder barcode);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_getEvoucherQrcode(IntPtr printoutCtx, StringBuilder qrcode);

        public PrintoutHandler()
        {
            // Runs before any subclass constructor body, so the context already exists when
            // preparePrintout can be called; the pr_Result of creation is discarded.
            pr_initPrintoutCtx(out printoutCtx);
        }

        ~PrintoutHandler()
        {
            // Runs only when the garbage collector finalizes the object, so the native context
            // lives until then; no other member here releases it.
            pr_cleanPrintoutCtx(ref printoutCtx);
        }

        /// <summary>
        /// Unlike the static setters below, the three line-length setters take this handler's
        /// context, so they apply per handler.
        /// </summary>
        public pr_Result setNormalLineLen(uint lineLen)
        {
            return pr_setNormalLineLen(printoutCtx, lineLen);
        }

        public pr_Result setSmallLineLen(uint lineLen)
        {
            return pr_setSmallLineLen(printoutCtx, lineLen);
        }

        public pr_Result setBigLineLen(uint lineLen)
        {
            return pr_setBigLineLen(printoutCtx, lineLen);
        }

        public static void setDictionaryPhrase(pr_Dictionary phrase, string text)
        {
            pr_setDictionaryPhrase(phrase, text);
        }

        public static pr_Result setupDictionary(pr_Dictionary[] phrases, string[] texts)
        {
            // Both counts come from each array's Length, so a null array throws
            // NullReferenceException before native code runs. The two counts are passed separately
            // and are not compared with each other.
            return pr_setupDictionary(phrases, (uint)phrases.Length, texts, (uint)texts.Length);
        }

        public static void setLanguageFilesDefaultPath(string path)
        {
            pr_setLanguageFilesDefaultPath(path);
        }

        public static pr_Result setupDictionaryFromFile(string filename)
        {
            return pr_setupDictionaryFromFile(filename);
        }

        public static void setFiscalFormatLine(pr_FiscalFormatId field, EcrFiscalFormatLine line)
        {
            pr_setFiscalFormatLine(field, line);
        }

        public static void setHidingAddress(bool hideAddress)
        {
            pr_setHidingAddress(hideAddress);
        }

        public static void setUsingSignatureVerifiedLine(bool useSignatureVerifiedLine)
        {
            pr_setUsingSignatureVerifiedLine(useSignatureVerifiedLine);
        }

        public uint getNumberOfLines()
        {
            return pr_getNumberOfLines(printoutCtx);
        }

        public pr_Result getNextLine(out EcrPrintoutLine line)
        {
            pr_Line prLine = new pr_Line();
            // The 65-byte text buffer is allocated before the call, so the native side has storage
            // for the line text in prLine, which is passed by reference.
            prLine.text = new byte[65];

            pr_Result result = pr_getNextLine(printoutCtx, ref prLine);

            // The output line is built whatever result holds, so on a failing result its fields
            // are whatever the native call left in prLine.
            line = new EcrPrintoutLine();
            line.lineNumber = prLine.lineNumber;
            // Code page 1250 decodes the text up to its terminating zero.
            int textLength = Array.IndexOf(prLine.text, (byte)0);
            // For bytes 'O','K',0,… IndexOf returns 2 and "OK" is decoded; with no zero byte, all
            // 65 bytes are decoded. On .NET Core and later, GetEncoding(1250) throws unless a
            // code-page encoding provider has been registered.
            line.text = Encoding.GetEncoding(1250).GetString(prLine.text, 0, textLength < 0 ? prLine.text.Length : textLength);
            line.size = prLine.size;
            line.fontType = prLine.fontType;
            line.background = prLine.background;
            line.lineType = prLine.lineType;
            line.picType = prLine.picType;

            return result;
        }

        public pr_Result getEvoucherLogo(StringBuilder filename)
        {
            // The StringBuilder's capacity sets the size of the buffer marshalled to native code.
            // Callers must give it enough capacity before this call and before the barcode and QR
            // code calls.
            return pr_getEvoucherLogo(printoutCtx, filename);
        }

        public pr_Result getEvoucherBarcode(StringBuilder barcode)
        {
            return pr_getEvoucherBarcode(printoutCtx, barcode);
        }

        public pr_Result getEvoucherQrcode(StringBuilder qrcode)
        {
            return pr_getEvoucherQrcode(printoutCtx, qrcode);
        }
    }
}
