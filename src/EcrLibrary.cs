/*
 * Declares the line records passed between this library and native printout code. pr_Line mirrors
 * the native layout with byte text, while EcrPrintoutLine carries the same fields with text as a
 * string.
 */
namespace EcrLibrary
{
    public struct EcrPrintoutLine
    {
        public uint lineNumber;
        public string text;
        public pr_Size size;
        public pr_Background background;
        public pr_LineType lineType;
        public pr_PictureType picType;
        public pr_FontType fontType;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
    public struct pr_Line
    {
        public uint lineNumber;
        /// <summary>
        /// The text is marshaled inline as a fixed 65-byte block inside the struct, not as a
        /// pointer.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 65)]
        public byte[] text;
        public pr_Size size;
        public pr_Background background;
        public pr_LineType lineType;
        public pr_PictureType picType;
        public pr_FontType fontType;
    }

    public struct EcrFiscalFormatLine 
    {
        public uint lineId;
        public uint lineLen;
    }
}
