/*
 * Declares the native callback signatures of libeService_integration.dll and the extern setters
 * that register managed handlers with it, so the library can report logs and terminal status and
 * ask the cashier questions during an operation. Most text arguments go through the
 * Win1250Marshaler custom marshaler. Selection requests are registered differently: the static
 * constructor registers a private adapter once, and cb_setSelectionRequest only swaps the managed
 * handler that the adapter forwards to. Delegates passed to the other setters become native
 * function pointers, so the caller has to keep each one referenced for as long as native code may
 * call it.
 */
using System;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    public class Callbacks
    {
        /// <summary>
        /// Sequential ANSI layout mirrors the native struct field by field, so reordering or
        /// retyping a field shifts every later offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct UserProvidedData
        {
            /// <summary>
            /// ByValTStr embeds a fixed 257-character buffer in the struct itself, which leaves
            /// room for at most 256 characters plus the terminating null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string userData;
            /// <summary>
            /// UIntPtr is pointer-sized, so each of these two fields is 4 bytes in a 32-bit process
            /// and 8 bytes in a 64-bit one, and the struct size changes with the process bitness.
            /// </summary>
            public UIntPtr maxLen;
            public UIntPtr minLen;
        }

        /// <summary>
        /// Native code passes a function of this shape into a GetUserData handler, which can call
        /// it to test one character at a time.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool cb_isCharacterAllowed(char character);


        /// <summary>
        /// The runtime resolves Win1250Marshaler from this full type-name string, so renaming or
        /// moving that class breaks marshalling for every callback that names it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void HandleDevLog(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String log);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void HandleCommLog(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String log);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void HandleBusLog(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String log);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void HandleStatusChange(ecr_terminalStatus terminalStatus);

        /// <summary>
        /// The bool result is returned to native code using the default four-byte BOOL marshalling
        /// for delegates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SignatureRequest(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String prompt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool CopyRequest(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String prompt);

        /// <summary>
        /// SizeParamIndex = 1 makes the marshaler read choicesNum as the array length. These
        /// strings use default ANSI LPStr decoding, not Win1250Marshaler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool CurrencyRequest(
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)]
            string[] choices,
            uint choicesNum, out uint userChoice);

        /// <summary>
        /// This is the signature native code actually calls for selections. Choices arrive as raw
        /// pointers so that innerSelectionRequest can decode each one with Win1250Marshaler itself.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool InnerSelectionRequest(
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysInt, SizeParamIndex = 1)]
            IntPtr[] choices,
            uint choicesNum, out uint userChoice,
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String text);

        /// <summary>
        /// This managed-only counterpart has no calling-convention attribute because it is only
        /// invoked from innerSelectionRequest and is never handed to native code.
        /// </summary>
        public delegate bool SelectionRequest(
            [In]
            String[] choices,
            uint choicesNum, out uint userChoice,
            String text);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool WaitForCard(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String prompt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void WaitForCardRemoval(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String prompt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool WaitForPin(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String prompt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ShowOkScreen(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String text);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool ShowYesNoScreen(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String text);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ShowPromptScreen(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String text);

        /// <summary>
        /// The struct is passed by reference and copied back after the handler returns, so whatever
        /// the handler writes into userData.userData is what native code reads.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetCashbackAmount(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String prompt, ref UserProvidedData userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetAuthorizationCode(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String prompt, ref UserProvidedData userData);

        /// <summary>
        /// Native code supplies isAllowed on each call, and the handler can query it for every
        /// character while collecting input.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetUserData(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String text, ref UserProvidedData userData,
            cb_isCharacterAllowed isAllowed);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetAmount(
            [MarshalAs(UnmanagedType.CustomMarshaler,
                MarshalType = "EcrLibrary.Win1250Marshaler")]
            String text, ref UserProvidedData userData);

        /// <summary>
        /// Each setter hands the delegate to native code as a function pointer, and the delegate
        /// object must stay reachable or a later callback may reach a collected delegate.
        /// </summary>
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setHandleDevLog(
            HandleDevLog callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setHandleCommLog(
            HandleCommLog callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setHandleBusLog(
            HandleBusLog callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setHandleStatusChange(
            HandleStatusChange callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setSignatureRequest(
            SignatureRequest callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setCopyRequest(
            CopyRequest callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setCurrencyRequest(
            CurrencyRequest callback);

        /// <summary>
        /// This setter is private because the selection adapter is registered once in the static
        /// constructor; callers use cb_setSelectionRequest instead.
        /// </summary>
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void cb_setSelectRequest(
            InnerSelectionRequest callback);

        /// <summary>
        /// The static constructor runs before the first use of any static member of Callbacks,
        /// including the extern setters, so the selection adapter is registered before anything
        /// else goes through this class.
        /// </summary>
        static Callbacks()
        {
            // The delegate is stored in a static field before registration so the garbage
            // collector cannot reclaim it while native code holds its function pointer.
            innerSelectionRequestDelegate = innerSelectionRequest;
            cb_setSelectRequest(innerSelectionRequestDelegate);
        }

        /// <summary>
        /// Decodes every choice pointer from Windows-1250 and forwards the strings to the
        /// registered handler. If no handler has been set, the first choice is taken, as the
        /// terminal does when it asks no one.
        /// </summary>
        private static bool innerSelectionRequest([In] IntPtr[] choices, uint choicesNum, out uint userChoice, string text)
        {
            // The array gets one managed string per native pointer. A choicesNum of 0 gives an
            // empty array and skips the loop.
            string[] strChoices = new string[choicesNum];
            for (int i = 0; i < choicesNum; i++)
            {
                // The marshaler is called by hand here because the array holds raw pointers, which
                // the attribute-based string conversion cannot reach. The empty string is passed
                // as its cookie.
                ICustomMarshaler marshaler = Win1250Marshaler.GetInstance(string.Empty);
                strChoices[i] = (string)marshaler.MarshalNativeToManaged(choices[i]);
            }
            // userChoice must be assigned before the short-circuit below, because the no-handler
            // branch calls nothing that would set it.
            userChoice = 0;
            // For example, a handler that sets userChoice to 2 and returns false sends false and 2
            // back to native code. With no handler, native code receives true and 0.
            return selectionRequest == null || selectionRequest(strChoices, choicesNum, out userChoice, text);
        }

        /// <summary>
        /// This only replaces the managed target, because native code keeps calling
        /// innerSelectionRequest. A later call overwrites the earlier handler, and passing null
        /// restores the true-with-choice-0 answer.
        /// </summary>
        public static void cb_setSelectionRequest(SelectionRequest callback)
        {
            selectionRequest = callback;
        }

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setWaitForCard(
            WaitForCard callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setWaitForCardRemoval(
            WaitForCardRemoval callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setWaitForPin(
            WaitForPin callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setShowOkScreen(
            ShowOkScreen callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setShowYesNoScreen(
            ShowYesNoScreen callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setShowPromptScreen(
            ShowPromptScreen callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setGetCashbackAmount(
            GetCashbackAmount callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setGetAuthorizationCode(
            GetAuthorizationCode callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setGetUserData(
            GetUserData callback);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cb_setGetAmount(
            GetAmount callback);

        /// <summary>
        /// This strong reference keeps the registered adapter delegate alive for the rest of the
        /// process.
        /// </summary>
        private static InnerSelectionRequest innerSelectionRequestDelegate;
        /// <summary>
        /// The current handler is read on every selection callback and stays null until
        /// cb_setSelectionRequest sets it.
        /// </summary>
        private static SelectionRequest selectionRequest;
    }
}
