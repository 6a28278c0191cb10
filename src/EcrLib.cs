/*
 * Wraps a native ECR integration library through P/Invoke. Each extern binds a Cdecl export of
 * Config.libName, and most public static methods forward to one of them, passing the shared
 * context handle kept in ecrCtx. initialize fills that handle through an out parameter and cleanup
 * hands it back by reference; until initialize has run, wrappers that take the context pass
 * IntPtr.Zero. Most wrappers return the native ecr_status unchanged. Read results come back
 * through out parameters, caller-supplied StringBuilder buffers, or fixed byte arrays decoded with
 * code page 1250, and a set of factory methods returns new printout handler objects.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EcrLibrary
{
  /// <summary>
  /// All members are static, so the class holds at most one context at a time in ecrCtx. Every
  /// wrapper reads that same field, and none of them takes a lock, so calls made from several
  /// threads all share one handle.
  /// </summary>
  public class EcrLib
  {
    // ECR context
    internal static IntPtr ecrCtx = IntPtr.Zero;

    // ECR context functions
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern IntPtr ecr_getVersion(); 
    /// <summary>
    /// handle is an out parameter: the native function receives a pointer to the caller's variable
    /// and writes the new context into it, which here is the static ecrCtx.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_initialize(out IntPtr handle); 
    /// <summary>
    /// Passed by ref so the native cleanup gets the address of the stored handle and can overwrite
    /// it; the return type is void, so nothing about success or failure reaches managed code.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern void ecr_cleanup(ref IntPtr handle);

    // Communication settings
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern void ecr_setProtocol(IntPtr ecrCtx, ecr_communicationProtocol protocol);
    /// <summary>
    /// ip and the other string parameters in this class are marshalled as null-terminated ANSI
    /// copies, the DllImport default. port is an unsigned 16-bit value (0 to 65535) and timeout an
    /// unsigned 32-bit value.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTcpIpLink(IntPtr ecrCtx, string ip, ushort port, UInt32 timeout);
    /// <summary>
    /// mode and baud are enums and cross as their underlying integer values; port is a plain string
    /// here, not a number.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setSerialLink(IntPtr ecrCtx, string port, comm_SerialDataMode mode, comm_SerialBaudrate baud, UInt32 timeout);
    /// <summary>
    /// The id bytes go over as an array with an explicit length. UIntPtr is pointer-sized, so the
    /// length is 4 bytes in a 32-bit process and 8 bytes in a 64-bit one.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setCashRegisterId(IntPtr ecrCtx, byte[] id, UIntPtr idLen);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_closeConnection(IntPtr ecrCtx);

    // Transaction data
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTransactionType(IntPtr ecrCtx, ecr_transactionType type); 
    /// <summary>
    /// amount is a string, so the managed side does no numeric parsing or range check before it
    /// reaches the native call.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTransactionAmount(IntPtr ecrCtx, string amount); 
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTransactionTitle(IntPtr ecrCtx, string title); 
    /// <summary>
    /// As with the amount, the transaction number is sent as text and its format is not checked on
    /// the managed side.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setNumberOfTransactionToComplete(IntPtr ecrCtx, string number); 
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setNumberOfTransactionToReverse(IntPtr ecrCtx, string number); 
    /// <summary>
    /// len is passed separately from value, and nothing on the managed side ties it to
    /// value.Length.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTag(IntPtr ecrCtx, TlvTag tag, byte[] value, UIntPtr len);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTagToEmpty(IntPtr ecrCtx, TlvTag tag);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTransactionBlikCode(IntPtr ecrCtx, string blikCode);
    /// <summary>
    /// opType is a plain UInt32 rather than an enum, so any value reaches the native side
    /// unchecked.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setEvoucherOperationType(IntPtr ecrCtx, UInt32 opType);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setEvoucherEan(IntPtr ecrCtx, string ean);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setAdditionalPrintoutData(IntPtr ecrCtx, string additionalPrintoutData);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTransactionVariableSymbol(IntPtr ecrCtx, string variableSymbol);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTransactionSpecificSymbol(IntPtr ecrCtx, string specificSymbol);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTransactionCurrency(IntPtr ecrCtx, string currency);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setCashierLanguage(IntPtr ecrCtx, string language);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setCardholderLanguage(IntPtr ecrCtx, string language);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setSendSupportedLanguagesEnabled(IntPtr ecrCtx);
    /// <summary>
    /// Unlike ecr_setTag, the length here is a 32-bit UInt32 rather than a pointer-sized UIntPtr,
    /// so it stays 4 bytes in every process.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_addFleetCardProductData(IntPtr ecrCtx, byte[] value, UInt32 len);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_addMSPData(IntPtr ecrCtx, byte[] value, UInt32 len);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTransactionTokenGenerationEnabled(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTransactionReferenceNumberGenerationEnabled(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTransactionId(IntPtr ecrCtx, UInt32 transactionId); 
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setCardsetId(IntPtr ecrCtx, UInt32 cardsetId); 
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setCurrencyId(IntPtr ecrCtx, UInt32 currencyId);
    /// <summary>
    /// bool parameters and results in this class use default marshalling, which sends a 4-byte
    /// Win32 BOOL (0 or 1) unless a MarshalAs attribute says otherwise.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setResetReport(IntPtr ecrCtx, bool resetReport); 
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setMulticurrencyReport(IntPtr ecrCtx, bool multicurrencyReport);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setEntryIdReport(IntPtr ecrCtx, bool entryIdReport);
    /// <summary>
    /// terminalIndex is a single byte, so only the values 0 to 255 can be expressed.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setTerminalIndex(IntPtr ecrCtx, byte terminalIndex);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setHandleTerminalRequests(IntPtr ecrCtx, ecr_HandlingTerminalRequestsMode handleRequests);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setRelatedAuthorizationCode(IntPtr ecrCtx, string authCode);

    // Transaction read back data
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_getLastReturnCode(IntPtr ecrCtx, out UInt32 lastReturnCode); 
    /// <summary>
    /// An out enum receives whatever integer the native side writes; a value that matches no named
    /// member still lands in the variable without an error.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionResult(IntPtr ecrCtx, out ecr_transactionResult result);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionType(IntPtr ecrCtx, out ecr_transactionType type);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readOriginalTransactionType(IntPtr ecrCtx, out ecr_transactionType type);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readUsedCardReaderType(IntPtr ecrCtx, out CardReaderType type);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readAuthorizationType(IntPtr ecrCtx, out AuthorizationType type);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readAuthorizationMethod(IntPtr ecrCtx, out AuthorizationMethod method);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readEmvCryptogramType(IntPtr ecrCtx, out EmvCryptogramType type);
    /// <summary>
    /// Read-back flags use the same 4-byte BOOL marshalling, with any non-zero value becoming true.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readIfTerminalMadePrinout(IntPtr ecrCtx, out bool information);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readIfMultilanguagePrintoutIsRequired(IntPtr ecrCtx, out bool information);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readIfReversalWasManual(IntPtr ecrCtx, out bool information);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readIfTransactionWasReversal(IntPtr ecrCtx, out bool information);
    /// <summary>
    /// A StringBuilder argument gives the native call a writable character buffer sized from the
    /// builder's Capacity, and the written text is copied back on return. No length goes with it,
    /// so the builder's capacity has to cover the longest value the call can write.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionNumber(IntPtr ecrCtx, StringBuilder number);
    /// <summary>
    /// This import names CharSet.Ansi explicitly; that is also the default the other imports use,
    /// so its buffer is marshalled the same way.
    /// </summary>
    [DllImport(Config.libName, CharSet = CharSet.Ansi, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionDate(IntPtr ecrCtx, StringBuilder isoDate);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionTime(IntPtr ecrCtx, StringBuilder time);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionCryptogram(IntPtr ecrCtx, StringBuilder cryptogram);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionCounter(IntPtr ecrCtx, StringBuilder transactionCounter);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionTvr(IntPtr ecrCtx, StringBuilder tvr);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionTsi(IntPtr ecrCtx, StringBuilder tsi);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionAid(IntPtr ecrCtx, StringBuilder aid);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionCurrencyCode(IntPtr ecrCtx, out Int16 code);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTerminalCurrencyCode(IntPtr ecrCtx, out Int16 code);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionCurrencyLabel(IntPtr ecrCtx, StringBuilder label);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTerminalCurrencyLabel(IntPtr ecrCtx, StringBuilder label);
    /// <summary>
    /// With the Ansi default, an out Char is marshalled as a single byte and widened to a UTF-16
    /// char on return.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readCurrencyExponent(IntPtr ecrCtx, out Char exponent);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionAmount(IntPtr ecrCtx, StringBuilder amount);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionAmountInTerminalCurrency(IntPtr ecrCtx, StringBuilder amount);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionCashback(IntPtr ecrCtx, StringBuilder cashback);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionAmountOfTip(IntPtr ecrCtx, StringBuilder amount);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readAdditionalPrintoutData(IntPtr ecrCtx, StringBuilder data);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionMultiMCCData(IntPtr ecrCtx, StringBuilder multiMCCData);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionCardsetName(IntPtr ecrCtx, StringBuilder cardsetName);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionVariableSymbol(IntPtr ecrCtx, StringBuilder data);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionSpecificSymbol(IntPtr ecrCtx, StringBuilder data);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readMerchantCopyLanguage(IntPtr ecrCtx, StringBuilder data);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readClientCopyLanguage(IntPtr ecrCtx, StringBuilder data);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionMarkup(IntPtr ecrCtx, StringBuilder markup);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionMarkupText(IntPtr ecrCtx, StringBuilder markupText);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionMarkupInfo(IntPtr ecrCtx, StringBuilder markupInfo);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionDccRatesInfo(IntPtr ecrCtx, StringBuilder dccRatesInfo);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionExchangeRate(IntPtr ecrCtx, StringBuilder exchangeRate);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionDccText1(IntPtr ecrCtx, StringBuilder DccText1);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTransactionDccText2(IntPtr ecrCtx, StringBuilder DccText2);
    /// <summary>
    /// fleetCardDataSize is passed by ref, so the native call can read the buffer capacity from it
    /// and overwrite it with the length it reports; the public wrapper handles both directions.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readFleetCardData(IntPtr ecrCtx, TlvTag fleetCardTag, byte[] fleetCardData, ref UIntPtr fleetCardDataSize);
    /// <summary>
    /// productId goes in as an ANSI string, and the product name comes back in the StringBuilder.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readFleetCardProductName(IntPtr ecrCtx, string productId, StringBuilder data);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readIfIsFleetCardIndicator(IntPtr ecrCtx, out bool information);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readIfIsFleetCardSignature(IntPtr ecrCtx, out bool information);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readIfIsFleetCardWithoutAmountOnCustomerCopy(IntPtr ecrCtx, out bool information); 
    /// <summary>
    /// Same by-ref capacity pattern as ecr_readFleetCardData, with an extra UInt32 index argument
    /// in front.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readFleetCardProductData(IntPtr ecrCtx, UInt32 index, byte[] productData, ref UIntPtr productDataSize);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readMSPData(IntPtr ecrCtx, StringBuilder mspData);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readAosa(IntPtr ecrCtx, StringBuilder aosa);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readCardToken(IntPtr ecrCtx, StringBuilder cardToken);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readReferenceNumber(IntPtr ecrCtx, StringBuilder referenceNumber);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTag(IntPtr ecrCtx, TlvTag tag, byte[] value, ref UIntPtr len);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readResultTags(IntPtr ecrCtx, byte[] resultTags, ref UIntPtr resultTagsSize);

    // Report info
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readBatchStatus(IntPtr ecrCtx, out ecr_batchStatus batchStatus);
    /// <summary>
    /// The title arrives as raw bytes plus a length rather than through a StringBuilder, so the
    /// wrapper decodes the text itself.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readReportTitle(IntPtr ecrCtx, byte[] reportTitle, ref UIntPtr reportTitleLen); 
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readIfReportIsMulticurrency(IntPtr ecrCtx, out bool isMulticurrency); 
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readReportCurrencyNumber(IntPtr ecrCtx, out UInt32 currenciesNumber); 
    /// <summary>
    /// currencyId is pointer-sized (UIntPtr) on this import, while the public wrapper accepts a
    /// UInt32 and widens it.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readMulticurrencyReportCurrency(IntPtr ecrCtx, UIntPtr currencyId, byte[] currencyName, ref UIntPtr currencyNameLen); 
    /// <summary>
    /// Besides the name buffer, this returns a count as UInt32 and a summary amount as a signed
    /// 64-bit Int64 through out parameters.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readReportEntry(IntPtr ecrCtx, UIntPtr entryId, byte[] entryName, ref UIntPtr entryNameLen, out UInt32 transactionCount, out Int64 summaryAmount);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readMulticurrencyReportEntry(IntPtr ecrCtx, UIntPtr currencyId, UIntPtr entryId, byte[] entryName, ref UIntPtr entryNameLen, out UInt32 transactionCount, out Int64 summaryAmount);

    // Terminal info read back data
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTerminalStatus(IntPtr ecrCtx, out ecr_terminalStatus terminalStatus);
    /// <summary>
    /// Identifiers come back as bytes and a by-ref length, the same convention as the report
    /// readers.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTerminalId(IntPtr ecrCtx, byte[] tid, ref UIntPtr len);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readMerchantId(IntPtr ecrCtx, byte[] mid, ref UIntPtr len);
    /// <summary>
    /// Three independent buffer and length pairs, one for each address line. Each length is passed
    /// by ref and is handled separately by the wrapper.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTerminalAddress(IntPtr ecrCtx, byte[] line1, ref UIntPtr len1, byte[] line2, ref UIntPtr len2, byte[] line3, ref UIntPtr len3);

    // Action functions
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_startTransaction(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_startEvoucherTransaction(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_continueTransaction(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_cancelTransaction(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_getLastTransactionData(IntPtr ecrCtx); 
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_generateReport(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_getReportCardsetSummary(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_getReportTotalSummary(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_generateDccAnalysis(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_getTransactionDccAnalysisCurrencySummary(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_getTransactionDccAnalysisTotalSummary(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_generateTransactionAnalysis(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_getTransactionAnalysisDetails(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_getTransactionAnalysisSummary(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_getBatchSummary(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_getSingleTransactionFromBatch(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_getTerminalStatus(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_waitForStatusChange(IntPtr ecrCtx);
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_readTerminalInformationData(IntPtr ecrCtx);

    /// <summary>
    /// requestSize and responseSize are both pointer-sized. Only responseSize is by ref, because
    /// the wrapper uses it to carry the response capacity in and the reported length out.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_cmdExchange(IntPtr ecrCtx, byte[] request, UIntPtr requestSize, byte[] response, ref UIntPtr responseSize);

    // GUI Extension
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_guiExtensionGetInput(IntPtr ecrCtx, ecr_GuiExtensionInputType type, ecr_GuiExtensionInputMaskingMode maskingMode, ecr_GuiExtensionDisplayedTextIndex textIndex, UInt32 minimumInputLength, UInt32 maximumInputLength, UInt32 inputTimeout, string preEnteredText, StringBuilder input);
    /// <summary>
    /// Unlike ecr_guiExtensionGetInput, this call has no buffer to fill; it sends enum values and a
    /// timeout only.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_guiExtensionSetOutput(IntPtr ecrCtx, ecr_GuiExtensionDisplayedMessageIndex messageIndex, ecr_GuiExtensionMessageType messageType, UInt32 outputTimeout, ecr_GuiExtensionMessageMode messageMode);

    // Updater Extension
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_updaterExtensionGetApplicationsVersions(IntPtr ecrCtx, StringBuilder versions, UInt32 uiSize);
    /// <summary>
    /// uiSize gives the native side an explicit bound for the StringBuilder buffer, unlike most
    /// StringBuilder imports here, which carry no size.
    /// </summary>
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_updaterExtensionGetOSVersion(IntPtr ecrCtx, StringBuilder version, UInt32 uiSize);

    // Standby
    [DllImport(Config.libName, CallingConvention = Config.callingConvention)] internal static extern ecr_status ecr_setStandby(IntPtr ecrCtx, string timeout);
    
    /*** PUBLIC FUNCTIONS ***/
    public static String getVersion()
    {
      // getVersion does not use ecrCtx, so it works before initialize. PtrToStringAnsi copies the
      // native ANSI text into a new managed string and returns null if the pointer is IntPtr.Zero;
      // the native pointer itself is not released here.
      return Marshal.PtrToStringAnsi(ecr_getVersion());
    }

    public static ecr_status initialize()
    {
      // Writes straight into the static ecrCtx, so a repeated call overwrites the handle stored by
      // the previous one. The out value is assigned whatever status comes back.
      return ecr_initialize(out ecrCtx);
    }

    public static void cleanup()
    {
      // Passing ecrCtx by ref lets the native call change the stored handle itself. This wrapper
      // does not reset it to IntPtr.Zero, so afterwards the field holds whatever the native side
      // left there.
      ecr_cleanup(ref ecrCtx);
    }

    public static void setProtocol(ecr_communicationProtocol protocol)
    {
      // The native function is declared void, so the protocol choice cannot report a failure to
      // the caller.
      ecr_setProtocol(ecrCtx, protocol);
    }

    public static ecr_status setTcpIpLink(string ip, UInt16 port, UInt32 timeout)
    {
      return ecr_setTcpIpLink(ecrCtx, ip, port, timeout);
    }

    public static ecr_status setSerialLink(string port, comm_SerialDataMode mode, comm_SerialBaudrate baud, UInt32 timeout)
    {
      // mode and baud pass through as enum values, and the port string is not validated here.
      return ecr_setSerialLink(ecrCtx, port, mode, baud, timeout);
    }

    public static ecr_status closeConnection()
    {
      return ecr_closeConnection(ecrCtx);
    }

    public static ecr_status setCashRegisterId(byte[] id)
    {
      // The length comes from id.Length, so the whole array is always sent. A null id throws
      // NullReferenceException here, before any native call.
      return ecr_setCashRegisterId(ecrCtx, id, (UIntPtr)id.Length);
    }

    public static ecr_status setTransactionType(ecr_transactionType type)
    {
      // type is stored on the context; readTransactionType and readOriginalTransactionType later
      // return types through the same enum.
      return ecr_setTransactionType(ecrCtx, type);
    }

    public static ecr_status setTransactionAmount(string amount)
    {
      return ecr_setTransactionAmount(ecrCtx, amount);
    }

    public static ecr_status setTransactionTitle(string title)
    {
      return ecr_setTransactionTitle(ecrCtx, title);
    }

    public static ecr_status setNumberOfTransactionToComplete(string number)
    {
      return ecr_setNumberOfTransactionToComplete(ecrCtx, number); 
    }

    public static ecr_status setNumberOfTransactionToReverse(string number)
    {
      return ecr_setNumberOfTransactionToReverse(ecrCtx, number); 
    }

    public static ecr_status setTag(TlvTag tag, byte[] value, UInt32 len)
    {
      // len comes from the caller and is widened from UInt32 to UIntPtr; it is not read from
      // value.Length. For example, a 10-byte value with len 4 passes 4 as the length.
      return ecr_setTag(ecrCtx, tag, value, (UIntPtr)len);
    }

    public static ecr_status setTagToEmpty(TlvTag tag)
    {
      return ecr_setTagToEmpty(ecrCtx, tag);
    }

    public static ecr_status setTransactionBlikCode(string blikCode)
    {
      // blikCode stays a string all the way, so leading zeros are kept exactly as given.
      return ecr_setTransactionBlikCode(ecrCtx, blikCode);
    }

    public static ecr_status setEvoucherOperationType(UInt32 opType)
    {
      return ecr_setEvoucherOperationType(ecrCtx, opType);
    }

    public static ecr_status setEvoucherEan(string ean)
    {
      return ecr_setEvoucherEan(ecrCtx, ean);
    }

    public static ecr_status setAdditionalPrintoutData(string additionalPrintoutData)
    {
      return ecr_setAdditionalPrintoutData(ecrCtx, additionalPrintoutData);
    }

    public static ecr_status setTransactionVariableSymbol(string variableSymbol)
    {
      return ecr_setTransactionVariableSymbol(ecrCtx, variableSymbol);
    }

    public static ecr_status setTransactionSpecificSymbol(string specificSymbol)
    {
      return ecr_setTransactionSpecificSymbol(ecrCtx, specificSymbol);
    }

    public static ecr_status setTransactionCurrency(string currency)
    {
      return ecr_setTransactionCurrency(ecrCtx, currency);
    }

    public static ecr_status setCashierLanguage(string language)
    {
      return ecr_setCashierLanguage(ecrCtx, language);
    }

    public static ecr_status setCardholderLanguage(string language)
    {
      return ecr_setCardholderLanguage(ecrCtx, language);
    }
    public static ecr_status setSendSupportedLanguagesEnabled()
    {
      return ecr_setSendSupportedLanguagesEnabled(ecrCtx);
    }

    public static ecr_status addFleetCardProductData(byte[] value, UInt32 len)
    {
      // len goes through unchanged as a UInt32, matching the import, and is again independent of
      // value.Length.
      return ecr_addFleetCardProductData(ecrCtx, value, len);
    }

    public static ecr_status addMSPData(byte[] value, UInt32 len)
    {
      return ecr_addMSPData(ecrCtx, value, len);
    }

    public static ecr_status setTransactionTokenGenerationEnabled()
    {
      return ecr_setTransactionTokenGenerationEnabled(ecrCtx);
    }

    public static ecr_status setTransactionReferenceNumberGenerationEnabled()
    {
      return ecr_setTransactionReferenceNumberGenerationEnabled(ecrCtx);
    }

    public static ecr_status setTransactionId(UInt32 transactionId)
    {
      // The transaction, cardset and currency id setters take UInt32 values and pass them through
      // unchanged.
      return ecr_setTransactionId(ecrCtx, transactionId);
    }

    public static ecr_status setCardsetId(UInt32 cardsetId)
    {
      return ecr_setCardsetId(ecrCtx, cardsetId);
    }

    public static ecr_status setCurrencyId(UInt32 currencyId)
    {
      return ecr_setCurrencyId(ecrCtx, currencyId);
    }

    public static ecr_status setResetReport(bool resetReport)
    {
      return ecr_setResetReport(ecrCtx, resetReport);
    }

    public static ecr_status setMulticurrencyReport(bool multicurrencyReport)
    {
      return ecr_setMulticurrencyReport(ecrCtx, multicurrencyReport); 
    }

    public static ecr_status setEntryIdReport(bool entryIdReport)
    {
      return ecr_setEntryIdReport(ecrCtx, entryIdReport);
    }

    public static ecr_status setTerminalIndex(byte terminalIndex)
    {
      return ecr_setTerminalIndex(ecrCtx, terminalIndex);
    }

    public static ecr_status setHandleTerminalRequests(ecr_HandlingTerminalRequestsMode handleRequests)
    {
      return ecr_setHandleTerminalRequests(ecrCtx, handleRequests);
    }

    public static ecr_status setRelatedAuthorizationCode(string authCode)
    {
      return ecr_setRelatedAuthorizationCode(ecrCtx, authCode);
    }

    public static ecr_status getLastReturnCode(out UInt32 lastReturnCode)
    {
      // lastReturnCode is filled separately from the returned ecr_status, so the two values can be
      // checked independently.
      return ecr_getLastReturnCode(ecrCtx, out lastReturnCode);
    }

    public static ecr_status readTransactionResult(out ecr_transactionResult result)
    {
      // The returned ecr_status and the out result are separate values, so both need checking.
      return ecr_readTransactionResult(ecrCtx, out result);
    }

    public static ecr_status readTransactionType(out ecr_transactionType type)
    {
      return ecr_readTransactionType(ecrCtx, out type);
    }

    public static ecr_status readOriginalTransactionType(out ecr_transactionType type)
    {
      return ecr_readOriginalTransactionType(ecrCtx, out type);
    }

    public static ecr_status readUsedCardReaderType(out CardReaderType type)
    {
      return ecr_readUsedCardReaderType(ecrCtx, out type);
    }

    public static ecr_status readAuthorizationType(out AuthorizationType type)
    {
      return ecr_readAuthorizationType(ecrCtx, out type);
    }

    public static ecr_status readAuthorizationMethod(out AuthorizationMethod method)
    {
      return ecr_readAuthorizationMethod(ecrCtx, out method);
    }

    public static ecr_status readEmvCryptogramType(out EmvCryptogramType type)
    {
      return ecr_readEmvCryptogramType(ecrCtx, out type);
    }

    public static ecr_status readIfTerminalMadePrinout(out bool information)
    {
      return ecr_readIfTerminalMadePrinout(ecrCtx, out information);
    }

	public static ecr_status readIfMultilanguagePrintoutIsRequired(out bool information)
    {
      return ecr_readIfMultilanguagePrintoutIsRequired(ecrCtx, out information);
    }

    public static ecr_status readIfReversalWasManual(out bool information)
    {
      return ecr_readIfReversalWasManual(ecrCtx, out information);
    }

    public static ecr_status readIfTransactionWasReversal(out bool information)
    {
      return ecr_readIfTransactionWasReversal(ecrCtx, out information);
    }

    public static ecr_status readTransactionNumber(StringBuilder number)
    {
      return ecr_readTransactionNumber(ecrCtx, number);
    }

    public static ecr_status readTransactionDate(StringBuilder isoDate)
    {
      return ecr_readTransactionDate(ecrCtx, isoDate);
    }

    public static ecr_status readTransactionTime(StringBuilder time)
    {
      return ecr_readTransactionTime(ecrCtx, time);
    }

    public static ecr_status readTransactionCryptogram(StringBuilder cryptogram)
    {
      return ecr_readTransactionCryptogram(ecrCtx, cryptogram);
    }

    public static ecr_status readTransactionCounter(StringBuilder transactionCounter)
    {
      return ecr_readTransactionCounter(ecrCtx, transactionCounter);
    }

    public static ecr_status readTransactionTvr(StringBuilder tvr)
    {
      return ecr_readTransactionTvr(ecrCtx, tvr);
    }

    public static ecr_status readTransactionTsi(StringBuilder tsi)
    {
      return ecr_readTransactionTsi(ecrCtx, tsi);
    }

    public static ecr_status readTransactionAid(StringBuilder aid)
    {
      return ecr_readTransactionAid(ecrCtx, aid);
    }

    public static ecr_status readTransactionCurrencyCode(out Int16 code)
    {
      // code is a signed 16-bit value, so a native value above 32767 would come back negative.
      return ecr_readTransactionCurrencyCode(ecrCtx, out code);
    }

    public static ecr_status readTerminalCurrencyCode(out Int16 code)
    {
      return ecr_readTerminalCurrencyCode(ecrCtx, out code);
    }

    public static ecr_status readTransactionCurrencyLabel(StringBuilder label)
    {
      return ecr_readTransactionCurrencyLabel(ecrCtx, label);
    }

    public static ecr_status readTerminalCurrencyLabel(StringBuilder label)
    {
      return ecr_readTerminalCurrencyLabel(ecrCtx, label);
    }

    public static ecr_status readCurrencyExponent(StringBuilder exponent)
    {
      Char tmpExponent;
      // Unlike the other readers, the exponent is read as a single Char into a local first, not
      // straight into the caller's buffer.
      ecr_status result = ecr_readCurrencyExponent(ecrCtx, out tmpExponent);
      // The char is appended, so any text already in the builder stays. An empty builder and a
      // native '2' give "2", while a builder holding "x" becomes "x2". The append runs whatever
      // status came back.
      exponent.Append(tmpExponent);
      return result;
    }

    public static ecr_status readTransactionAmount(StringBuilder amount)
    {
      return ecr_readTransactionAmount(ecrCtx, amount);
    }

    public static ecr_status readTransactionAmountInTerminalCurrency(StringBuilder amount)
    {
      return ecr_readTransactionAmountInTerminalCurrency(ecrCtx, amount);
    }

    public static ecr_status readTransactionCashback(StringBuilder cashback)
    {
      return ecr_readTransactionCashback(ecrCtx, cashback);
    }

    public static ecr_status readTransactionAmountOfTip(StringBuilder amount)
    {
      return ecr_readTransactionAmountOfTip(ecrCtx, amount);
    }

    public static ecr_status readAdditionalPrintoutData(StringBuilder data)
    {
      return ecr_readAdditionalPrintoutData(ecrCtx, data);
    }

    public static ecr_status readTransactionMultiMCCData(StringBuilder multiMCCData)
    {
      return ecr_readTransactionMultiMCCData(ecrCtx, multiMCCData);
    }

    public static ecr_status readTransactionCardsetName(StringBuilder cardsetName)
    {
      return ecr_readTransactionCardsetName(ecrCtx, cardsetName);
    }

    public static ecr_status readTransactionVariableSymbol(StringBuilder data)
    {
      return ecr_readTransactionVariableSymbol(ecrCtx, data);
    }

    public static ecr_status readTransactionSpecificSymbol(StringBuilder data)
    {
      return ecr_readTransactionSpecificSymbol(ecrCtx, data);
    }

    public static ecr_status readMerchantCopyLanguage(StringBuilder data)
    {
      return ecr_readMerchantCopyLanguage(ecrCtx, data);
    }

    public static ecr_status readClientCopyLanguage(StringBuilder data)
    {
      return ecr_readClientCopyLanguage(ecrCtx, data);
    }

    public static ecr_status readTransactionMarkup(StringBuilder markup)
    {
      return ecr_readTransactionMarkup(ecrCtx, markup);
    }

    public static ecr_status readTransactionMarkupText(StringBuilder markupText)
    {
      return ecr_readTransactionMarkupText(ecrCtx, markupText);
    }

    public static ecr_status readTransactionMarkupInfo(StringBuilder markupInfo)
    {
      return ecr_readTransactionMarkupInfo(ecrCtx, markupInfo);
    }

    public static ecr_status readTransactionDccRatesInfo(StringBuilder dccRatesInfo)
    {
      return ecr_readTransactionDccRatesInfo(ecrCtx, dccRatesInfo);
    }

    public static ecr_status readTransactionExchangeRate(StringBuilder exchangeRate)
    {
      return ecr_readTransactionExchangeRate(ecrCtx, exchangeRate);
    }

    public static ecr_status readTransactionDccText1(StringBuilder DccText1)
    {
      return ecr_readTransactionDccText1(ecrCtx, DccText1);
    }

    public static ecr_status readTransactionDccText2(StringBuilder DccText2)
    {
      return ecr_readTransactionDccText2(ecrCtx, DccText2);
    }

    public static ecr_status readFleetCardData(TlvTag fleetCardTag, byte[] fleetCardData, out UInt32 fleetCardDataSize)
    {
      // Seeds the in/out size with the array's full length, for example 128 for a 128-byte buffer.
      // After the call dataSize holds the length the native side reported.
      UIntPtr dataSize = (UIntPtr)fleetCardData.Length;
      ecr_status tmpResult = ecr_readFleetCardData(ecrCtx, fleetCardTag, fleetCardData, ref dataSize);
      // The reported size is narrowed to UInt32 and assigned whatever the status in tmpResult
      // says.
      fleetCardDataSize = (UInt32)dataSize;
      return tmpResult;
    }

    public static ecr_status readFleetCardProductName(string productId, StringBuilder data)
    {
      return ecr_readFleetCardProductName(ecrCtx, productId, data);
    }

    public static ecr_status readIfIsFleetCardIndicator(out bool information)
    {
      return ecr_readIfIsFleetCardIndicator(ecrCtx, out information);
    }

    public static ecr_status readIfIsFleetCardSignature(out bool information)
    {
      return ecr_readIfIsFleetCardSignature(ecrCtx, out information);
    }

    public static ecr_status readIfIsFleetCardWithoutAmountOnCustomerCopy(out bool information)
    {
      return ecr_readIfIsFleetCardWithoutAmountOnCustomerCopy(ecrCtx, out information);
    }

    public static ecr_status readFleetCardProductData(UInt32 index, byte[] productData, out UInt32 productDataSize)
    {
      // Same capacity-in, length-out pattern as readFleetCardData, with index passed straight
      // through.
      UIntPtr dataSize = (UIntPtr)productData.Length;
      ecr_status tmpResult = ecr_readFleetCardProductData(ecrCtx, index, productData, ref dataSize);
      productDataSize = (UInt32)dataSize;
      return tmpResult;
    }

    public static ecr_status readMSPData(StringBuilder mspData)
    {
      return ecr_readMSPData(ecrCtx, mspData);
    }

    public static ecr_status readAosa(StringBuilder aosa)
    {
      return ecr_readAosa(ecrCtx, aosa);
    }

    public static ecr_status readCardToken(StringBuilder cardToken)
    {
      return ecr_readCardToken(ecrCtx, cardToken);
    }

    public static ecr_status readReferenceNumber(StringBuilder referenceNumber)
    {
      return ecr_readReferenceNumber(ecrCtx, referenceNumber);
    }

    public static ecr_status readTag(TlvTag tag, byte[] value, out UInt32 len)
    {
      // tmpSize starts as value.Length, so unlike setTag the capacity here always comes from the
      // array and not from a caller-supplied length; len then receives the reported size.
      UIntPtr tmpSize = (UIntPtr)value.Length;
      ecr_status tmpResult = ecr_readTag(ecrCtx, tag, value, ref tmpSize);
      len = (UInt32)tmpSize;
      return tmpResult;
    }

    public static ecr_status readResultTags(byte[] resultTags, out UInt32 resultTagsSize)
    {
      // Same convention as readTag: the array length goes in and the reported size comes back out
      // as a UInt32.
      UIntPtr dataSize = (UIntPtr)resultTags.Length;
      ecr_status tmpResult = ecr_readResultTags(ecrCtx, resultTags, ref dataSize);
      resultTagsSize = (UInt32)dataSize;
      return tmpResult;
    }

    public static ecr_status readBatchStatus(out ecr_batchStatus batchStatus)
    {
      return ecr_readBatchStatus(ecrCtx, out batchStatus);
    }

    public static ecr_status readReportTitle(StringBuilder reportTitle)
    {
      // A fixed 256-byte scratch buffer, with its length sent as the capacity.
      byte[] tmpBuffer = new byte[256];
      UIntPtr tmpBufferLen = (UIntPtr)tmpBuffer.Length;
      ecr_status result = ecr_readReportTitle(ecrCtx, tmpBuffer, ref tmpBufferLen);
      // Only the reported number of bytes is decoded, using code page 1250, and the text is
      // appended to reportTitle rather than replacing it; a reported length of 9 decodes bytes 0
      // to 8. The inner UInt32 cast narrows the pointer-sized length and the Int32 cast gives the
      // count GetString takes. A reported length over 256 makes GetString throw
      // ArgumentOutOfRangeException. On .NET Core and later, code page 1250 is only available
      // after CodePagesEncodingProvider has been registered.
      reportTitle.Append(Encoding.GetEncoding(1250).GetString(tmpBuffer, 0, (Int32)(UInt32)tmpBufferLen));
      return result;
    }

    public static ecr_status readIfReportIsMulticurrency(out bool isMulticurrency)
    {
      return ecr_readIfReportIsMulticurrency(ecrCtx, out isMulticurrency); 
    }

    public static ecr_status readReportCurrencyNumber(out UInt32 currenciesNumber)
    {
      return ecr_readReportCurrencyNumber(ecrCtx, out currenciesNumber); 
    }

    public static ecr_status readMulticurrencyReportCurrency(UInt32 currencyId, out string currencyName)
    {
      // Same 256-byte buffer as readReportTitle; currencyId is widened to UIntPtr for the import.
      byte[] tmpBuffer = new byte[256];
      UIntPtr tmpBufferLen = (UIntPtr)tmpBuffer.Length;
      ecr_status result = ecr_readMulticurrencyReportCurrency(ecrCtx, (UIntPtr)currencyId, tmpBuffer, ref tmpBufferLen);
      // Assigned rather than appended, so currencyName is always a new string built from the
      // reported byte count.
      currencyName = Encoding.GetEncoding(1250).GetString(tmpBuffer, 0, (Int32)(UInt32)tmpBufferLen);
      return result; 
    }

    public static ecr_status readReportEntry(UInt32 entryId, out string entryName, out UInt32 transactionCount, out Int64 summaryAmount)
    {
      byte[] tmpBuffer = new byte[256];
      UIntPtr tmpBufferLen = (UIntPtr)tmpBuffer.Length;
      // transactionCount and summaryAmount go straight to the import's out parameters; only the
      // name passes through the byte buffer.
      ecr_status result = ecr_readReportEntry(ecrCtx, (UIntPtr)entryId, tmpBuffer, ref tmpBufferLen, out transactionCount, out summaryAmount);
      // Decoded with code page 1250 from the reported length, as in readReportTitle.
      entryName = Encoding.GetEncoding(1250).GetString(tmpBuffer, 0, (Int32)(UInt32)tmpBufferLen);
      return result;
    }

    /// <summary>
    /// This method has the same name as the extern import, but the parameter lists differ (UInt32
    /// ids and an out string here, an IntPtr context and UIntPtr ids there). The call below passes
    /// ecrCtx first, so it binds to the import and not back to this method.
    /// </summary>
    public static ecr_status ecr_readMulticurrencyReportEntry(UInt32 currencyId, UInt32 entryId, out string entryName, out UInt32 transactionCount, out Int64 summaryAmount)
    {
      byte[] tmpBuffer = new byte[256];
      UIntPtr tmpBufferLen = (UIntPtr)tmpBuffer.Length;
      ecr_status result = ecr_readMulticurrencyReportEntry(ecrCtx, (UIntPtr)currencyId, (UIntPtr)entryId, tmpBuffer, ref tmpBufferLen, out transactionCount, out summaryAmount);
      entryName = Encoding.GetEncoding(1250).GetString(tmpBuffer, 0, (Int32)(UInt32)tmpBufferLen);
      return result;
    }

    public static ecr_status readTerminalStatus(out ecr_terminalStatus terminalStatus)
    {
      return ecr_readTerminalStatus(ecrCtx, out terminalStatus);
    }

    public static ecr_status readTerminalId(out string tid)
    {
      // Terminal and merchant ids use a 64-byte buffer instead of 256, so a reported length above
      // 64 makes GetString throw.
      byte[] tmpBuffer = new byte[64];
      UIntPtr tmpBufferLen = (UIntPtr)tmpBuffer.Length;
      ecr_status result = ecr_readTerminalId(ecrCtx, tmpBuffer, ref tmpBufferLen);
      tid = Encoding.GetEncoding(1250).GetString(tmpBuffer, 0, (Int32)(UInt32)tmpBufferLen);
      return result;
    }

    public static ecr_status readMerchantId(out string mid)
    {
      byte[] tmpBuffer = new byte[64];
      UIntPtr tmpBufferLen = (UIntPtr)tmpBuffer.Length;
      ecr_status result = ecr_readMerchantId(ecrCtx, tmpBuffer, ref tmpBufferLen);
      mid = Encoding.GetEncoding(1250).GetString(tmpBuffer, 0, (Int32)(UInt32)tmpBufferLen);
      return result;
    }

    public static ecr_status readTerminalAddress(out string line1, out string line2, out string line3)
    {
      // Each address line gets its own 256-byte buffer and length, so one empty line does not
      // affect the others; a reported length of 0 decodes to an empty string.
      byte[] tmpBuffer1 = new byte[256], tmpBuffer2 = new byte[256], tmpBuffer3 = new byte[256];
      UIntPtr bufferLen1 = (UIntPtr)tmpBuffer1.Length;
      UIntPtr bufferLen2 = (UIntPtr)tmpBuffer2.Length;
      UIntPtr bufferLen3 = (UIntPtr)tmpBuffer3.Length;
      ecr_status result = ecr_readTerminalAddress(ecrCtx, tmpBuffer1, ref bufferLen1, tmpBuffer2, ref bufferLen2, tmpBuffer3, ref bufferLen3);
      // All three lines are decoded after the single native call, whatever status it returned.
      line1 = Encoding.GetEncoding(1250).GetString(tmpBuffer1, 0, (Int32)(UInt32)bufferLen1);
      line2 = Encoding.GetEncoding(1250).GetString(tmpBuffer2, 0, (Int32)(UInt32)bufferLen2);
      line3 = Encoding.GetEncoding(1250).GetString(tmpBuffer3, 0, (Int32)(UInt32)bufferLen3);
      return result;
    }

    public static SimplePrintoutHandler getTransactionMerchantPrintoutHandler()
    {
      // Each factory call constructs a new handler object and nothing is cached, so two calls
      // return two distinct instances.
      return new TransactionMerchantPrintout();
    }

    public static SimplePrintoutHandler getTransactionCustomerPrintoutHandler()
    {
      return new TransactionCustomerPrintout();
    }

    public static SimplePrintoutHandler getEvoucherMerchantPrintoutHandler()
    {
      return new EvoucherMerchantPrintout();
    }

    public static SimplePrintoutHandler getEvoucherCustomerPrintoutHandler()
    {
      return new EvoucherCustomerPrintout();
    }

    public static SimplePrintoutHandler getShortSummaryPrintoutHandler()
    {
      return new ShortSummaryPrintout();
    }

    public static SimplePrintoutHandler getShortTransactionAnalysisPrintoutHandler()
    {
      return new ShortTransactionAnalysisPrintout();
    }

    /// <summary>
    /// The closing-day, DCC, full summary and full analysis handlers are typed as
    /// ExtendedPrintoutHandler, while the transaction, e-voucher and short handlers above are
    /// SimplePrintoutHandler.
    /// </summary>
    public static ExtendedPrintoutHandler getClosingDayPrintoutHandler()
    {
      return new ClosingDayPrintout();
    }

    public static ExtendedPrintoutHandler getDccAnalysisPrintoutHandler()
    {
      return new DccAnalysisPrintout();
    }

    public static ExtendedPrintoutHandler getFullSummaryPrintoutHandler()
    {
      return new FullSummaryPrintout();
    }

    public static ExtendedPrintoutHandler getFullTransactionAnalysisPrintoutHandler()
    {
      return new FullTransactionAnalysisPrintout();
    }

    /// <summary>
    /// The fiscal variants follow the same split between SimplePrintoutHandler and
    /// ExtendedPrintoutHandler as the non-fiscal ones.
    /// </summary>
    public static SimplePrintoutHandler getTransactionMerchantFiscalPrintoutHandler()
    {
      return new TransactionMerchantFiscalPrintout();
    }

    public static SimplePrintoutHandler getTransactionCustomerFiscalPrintoutHandler()
    {
      return new TransactionCustomerFiscalPrintout();
    }

    public static SimplePrintoutHandler getShortSummaryFiscalPrintoutHandler()
    {
      return new ShortSummaryFiscalPrintout();
    }

    public static SimplePrintoutHandler getShortTransactionAnalysisFiscalPrintoutHandler()
    {
      return new ShortTransactionAnalysisFiscalPrintout();
    }

    public static ExtendedPrintoutHandler getClosingDayFiscalPrintoutHandler()
    {
      return new ClosingDayFiscalPrintout();
    }

    public static ExtendedPrintoutHandler getDccAnalysisFiscalPrintoutHandler()
    {
      return new DccAnalysisFiscalPrintout();
    }

    public static ExtendedPrintoutHandler getFullSummaryFiscalPrintoutHandler()
    {
      return new FullSummaryFiscalPrintout();
    }

    public static ExtendedPrintoutHandler getFullTransactionAnalysisFiscalPrintoutHandler()
    {
      return new FullTransactionAnalysisFiscalPrintout();
    }

    public static ecr_status startTransaction()
    {
      // Takes no arguments. This wrapper and the action wrappers after it pass nothing but the
      // context, so any input they use has to come from earlier calls on that context.
      return ecr_startTransaction(ecrCtx);
    }

    public static ecr_status startEvoucherTransaction()
    {
      return ecr_startEvoucherTransaction(ecrCtx);
    }

    public static ecr_status continueTransaction()
    {
      return ecr_continueTransaction(ecrCtx);
    }

    public static ecr_status cancelTransaction()
    {
      return ecr_cancelTransaction(ecrCtx);
    }

    public static ecr_status getLastTransactionData()
    {
      return ecr_getLastTransactionData(ecrCtx);
    }

    public static ecr_status generateReport()
    {
      return ecr_generateReport(ecrCtx);
    }

    public static ecr_status getReportCardsetSummary()
    {
      return ecr_getReportCardsetSummary(ecrCtx);
    }

    public static ecr_status getReportTotalSummary()
    {
      return ecr_getReportTotalSummary(ecrCtx);
    }

    public static ecr_status generateDccAnalysis()
    {
      return ecr_generateDccAnalysis(ecrCtx);
    }

    public static ecr_status getTransactionDccAnalysisCurrencySummary()
    {
      return ecr_getTransactionDccAnalysisCurrencySummary(ecrCtx);
    }

    public static ecr_status getTransactionDccAnalysisTotalSummary()
    {
      return ecr_getTransactionDccAnalysisTotalSummary(ecrCtx); 
    }

    public static ecr_status generateTransactionAnalysis()
    {
      return ecr_generateTransactionAnalysis(ecrCtx);
    }

    public static ecr_status getTransactionAnalysisDetails()
    {
      return ecr_getTransactionAnalysisDetails(ecrCtx);
    }

    public static ecr_status getTransactionAnalysisSummary()
    {
      return ecr_getTransactionAnalysisSummary(ecrCtx);
    }

    public static ecr_status getBatchSummary()
    {
      return ecr_getBatchSummary(ecrCtx);
    }

    public static ecr_status getSingleTransactionFromBatch()
    {
      return ecr_getSingleTransactionFromBatch(ecrCtx);
    }

    public static ecr_status getTerminalStatus()
    {
      return ecr_getTerminalStatus(ecrCtx);
    }

    public static ecr_status waitForStatusChange()
    {
      // Adds no timeout or callback of its own around the native call, so it returns when the
      // native function does.
      return ecr_waitForStatusChange(ecrCtx);
    }

    public static ecr_status readTerminalInformationData()
    {
      return ecr_readTerminalInformationData(ecrCtx);
    }

    public static ecr_status cmdExchange(byte[] request, UInt32 requestSize, byte[] response, out UInt32 responseSize)
    {
      // The response capacity is taken from response.Length, so the whole array is offered to the
      // native call.
      UIntPtr tmpresponseSize = (UIntPtr)response.Length;
      // Only the first requestSize bytes of the array are sent.
      ecr_status result = ecr_cmdExchange(ecrCtx, request, (UIntPtr)requestSize, response, ref tmpresponseSize);
      // Narrows the reported response length to UInt32 for the caller.
      responseSize = (UInt32)tmpresponseSize;
      return result;
    }

    public static ecr_status guiExtensionGetInput(ecr_GuiExtensionInputType type, ecr_GuiExtensionInputMaskingMode maskingMode, ecr_GuiExtensionDisplayedTextIndex textIndex, UInt32 minimumInputLength, UInt32 maximumInputLength, UInt32 inputTimeout, string preEnteredText, StringBuilder input)
    {
      // preEnteredText goes in as an ANSI string and the entered text comes back in input. No
      // capacity is passed, so input's Capacity is the only bound on the write, separate from
      // maximumInputLength.
      return ecr_guiExtensionGetInput(ecrCtx, type, maskingMode, textIndex, minimumInputLength, maximumInputLength, inputTimeout, preEnteredText, input);
    }

    public static ecr_status guiExtensionSetOutput(ecr_GuiExtensionDisplayedMessageIndex messageIndex, ecr_GuiExtensionMessageType messageType, UInt32 outputTimeout, ecr_GuiExtensionMessageMode messageMode)
    {
      // All arguments pass straight through; outputTimeout is an unsigned 32-bit value.
      return ecr_guiExtensionSetOutput(ecrCtx, messageIndex, messageType, outputTimeout, messageMode);
    }

    public static ecr_status updaterExtensionGetApplicationsVersions(StringBuilder versions)
    {
      // versions.Capacity is passed as the size, so a builder created with new StringBuilder(512)
      // reports 512. The builder's current Length plays no part, so capacity has to be set before
      // the call.
      return ecr_updaterExtensionGetApplicationsVersions(ecrCtx, versions, (UInt32)versions.Capacity);
    }

    public static ecr_status updaterExtensionGetOSVersion(StringBuilder version)
    {
      // Uses the same capacity-as-size convention as updaterExtensionGetApplicationsVersions.
      return ecr_updaterExtensionGetOSVersion(ecrCtx, version, (UInt32)version.Capacity);
    }

    public static ecr_status setStandby(string timeout)
    {
      // timeout is sent as a string, so its format is not checked here.
      return ecr_setStandby(ecrCtx, timeout);
    }
  }
}
