/*
 * Declares the enumerations used across the ECR library: status and result codes, serial-link
 * settings, transaction and terminal states, TLV tag identifiers and printout formatting options.
 * Most members take implicit values that count up from the previous explicit one, so inserting or
 * reordering a member shifts every later value. Several enums start at 1 or leave gaps, and many
 * TlvTag names share a number, so turning a raw number back into a name is not always one-to-one.
 */
using System;
using System.Xml.Serialization;

namespace EcrLibrary
{
    /// <summary>
    /// ECR_OK is 0 and the other codes take 1 through 9 in declaration order, e.g. ECR_TIMEOUT is 3
    /// and ECR_NO_TERMINAL_DATA is 9.
    /// </summary>
    public enum ecr_status
    {
        ECR_OK = 0,
        ECR_FAIL,
        ECR_CANCEL,
        ECR_TIMEOUT,
        ECR_ARGUMENT_INVALID,
        ECR_DATA_MISSING,
        ECR_UNINITIALIZED,
        ECR_UNSUPPORTED,
        ECR_LOGGING_FAIL,
        ECR_NO_TERMINAL_DATA
    }

    /// <summary>
    /// Values are positions, not rates: SERIAL_COM_BR_9600 is 0 and SERIAL_COM_BR_115200 is 5, so
    /// the number cannot be used as the baud rate itself.
    /// </summary>
    [Serializable]
    public enum comm_SerialBaudrate
    {
        SERIAL_COM_BR_9600 = 0,
        SERIAL_COM_BR_19200,
        SERIAL_COM_BR_38400,
        SERIAL_COM_BR_56000,
        SERIAL_COM_BR_57600,
        SERIAL_COM_BR_115200
    }

    /// <summary>
    /// Positions 0 to 3 in declaration order, e.g. SERIAL_COM_7N1 is 3.
    /// </summary>
    [Serializable]
    public enum comm_SerialDataMode
    {
        SERIAL_COM_8N1 = 0,
        SERIAL_COM_7E1,
        SERIAL_COM_7O1,
        SERIAL_COM_7N1
    }

    /// <summary>
    /// Both members are 0, so they are one value: a test against either matches both, and turning 0
    /// into text yields only one of the two names.
    /// </summary>
    public enum ecr_communicationProtocol
    {
        PROTOCOL_ESERVICE = 0,
        PROTOCOL_MCX = 0
    }

    public enum ecr_HandlingTerminalRequestsMode
    {
        REQUESTS_HANDLE_ALL = 0,
        REQUESTS_HANDLE_NONE,
        REQUESTS_HANDLE_CHOSEN_BY_TERMINAL
    }

    public enum ecr_GuiExtensionMessageType
    {
        MESSAGE_TYPE_REFUSE = 0,
        MESSAGE_TYPE_ACCEPT,
        MESSAGE_TYPE_UNKNOWN
    }

    public enum ecr_GuiExtensionMessageMode
    {
        MESSAGE_MODE_SPECIFIED_TIME = 0,
        MESSAGE_MODE_SHORTENABLE_BY_BUTTON,
        MESSAGE_MODE_UNKNOWN
    }

    public enum ecr_GuiExtensionDisplayedMessageIndex {
        MESSAGE_INDEX_INVALID_CODE = 0,
        MESSAGE_INDEX_CODE_OK,
        MESSAGE_INDEX_UNKNOWN
    }

    /// <summary>
    /// Starts at 1, so the zero default of a field of this type matches no member;
    /// INPUT_TYPE_UNKNOWN is 2.
    /// </summary>
    public enum ecr_GuiExtensionInputType
    {
        INPUT_TYPE_TEXT_NUMERIC = 1,
        INPUT_TYPE_UNKNOWN
    }
    public enum ecr_GuiExtensionInputMaskingMode {
        INPUT_MASKING_MODE_OVERT = 0, 
        INPUT_MASKING_MODE_MASKED, 
        INPUT_MASKING_MODE_UNKNOWN
    } 
    /// <summary>
    /// Also starts at 1: TEXT_INDEX_ENTER_CODE is 3, TEXT_INDEX_UNKNOWN is 4, and 0 has no name.
    /// </summary>
    public enum ecr_GuiExtensionDisplayedTextIndex
    {
        TEXT_INDEX_ENTER_PIN_FOR_LOYALITY_CARD = 1,
        TEXT_AUTHORIZATION_CODE_FOR_PARCEL,
        TEXT_INDEX_ENTER_CODE,
        TEXT_INDEX_UNKNOWN
    }

    /// <summary>
    /// Numbered from 0 in declaration order, e.g. TRANS_REVERSAL is 5, TRANS_PREAUTH_CANCEL is 14
    /// and TRANS_UNKNOWN is 15.
    /// </summary>
    public enum ecr_transactionType
    {
        TRANS_SALE = 0,
        TRANS_CASHBACK,
        TRANS_PREAUTH,
        TRANS_COMPLETION,
        TRANS_REFUND,
        TRANS_REVERSAL,
        TRANS_GIFT_ACTIVATION,
        TRANS_GIFT_BALANCE,
        TRANS_RECONCILE,
        TRANS_TEST_CONNECTION,
        TRANS_TMS,
        TRANS_GIFT_TOPUP,
        TRANS_EV_SALE,
        TRANS_PREAUTH_TOPUP,
        TRANS_PREAUTH_CANCEL,
        TRANS_UNKNOWN
    }

    /// <summary>
    /// Values 1, 4 and 8 are separate bits that can be OR-ed together, e.g. REPORT_FLAG_RESET with
    /// REPORT_FLAG_ENTRY_ID gives 9; without the Flags attribute such a combination prints as the
    /// number 9 rather than as names.
    /// </summary>
    public enum ecr_reportFlag
    {
        REPORT_FLAG_NONE = 0,
        REPORT_FLAG_RESET = 1,
        REPORT_FLAG_MULTICURRENCY = 4,
        REPORT_FLAG_ENTRY_ID = 8
    }

    /// <summary>
    /// Values run 0 to 2 and then jump to 7, so 3 to 6 have no name and print as plain digits.
    /// </summary>
    public enum ecr_transactionResult
    {
        RESULT_TRANS_ACCEPTED = 0,
        RESULT_TRANS_REFUSED,
        RESULT_NO_CONNECTION,
        RESULT_TRANS_INTERRUPTED_BY_USER = 7
    }

    public enum AuthorizationType
    {
        AUTH_UNKNOWN = 0,
        AUTH_ONLINE = 1,
        AUTH_OFFLINE = 2,
        AUTH_REFERRAL = 3
    }

    /// <summary>
    /// No explicit values: AUTH_METHOD_UNKNOWN is 0 and AUTH_METHOD_CDCVM is 6.
    /// </summary>
    public enum AuthorizationMethod
    {
        AUTH_METHOD_UNKNOWN,
        AUTH_METHOD_PIN,
        AUTH_METHOD_SIGN,
        AUTH_METHOD_PIN_SIGN,
        AUTH_METHOD_NO_CVM,
        AUTH_METHOD_NO_CVM_SIGNATURE_ON_FILE,
        AUTH_METHOD_CDCVM
    }

    /// <summary>
    /// Numbered 0 to 21 in declaration order, e.g. STATUS_BUSY is 8, STATUS_TRAN_ACCEPTED is 16 and
    /// STATUS_UNKNOWN is 21.
    /// </summary>
    public enum ecr_terminalStatus
    {
        STATUS_READY_FOR_NEW_TRAN = 0,
        STATUS_WAITING_FOR_CARD,
        STATUS_WAITING_FOR_PIN,
        STATUS_WAITING_FOR_EMV_CHOICE,
        STATUS_WAITING_FOR_HOST,
        STATUS_WAITING_FOR_SINGATURE,
        STATUS_WAITING_FOR_TRAN_END,
        STATUS_WAITING_FOR_CARD_REMOVAL,
        STATUS_BUSY,
        STATUS_IN_PROGRESS,
        STATUS_WAITING_FOR_COPY,
        STATUS_WAITING_FOR_AUTH_CODE,
        STATUS_WAITING_FOR_USER_ACTION,
        STATUS_BATCH_COMPLETED,
        STATUS_SELECTING_CURRENCY,
        STATUS_WAITING_FOR_CASHBACK,
        STATUS_TRAN_ACCEPTED,
        STATUS_WAITING_FOR_AMOUNT,
        STATUS_WAITING_FOR_SELECTION,
        STATUS_APP_ERROR,
        STATUS_RECON_NEEDED,
        STATUS_UNKNOWN
    }

    /// <summary>
    /// BATCH_ERROR is 3 and BATCH_UNKNOWN is 4.
    /// </summary>
    public enum ecr_batchStatus
    {
        BATCH_SUCCESS = 0,
        BATCH_SUCCESS_INCOMPLETED_PREAUTH,
        BATCH_SUCCESS_CONNECT_TO_TMS,
        BATCH_ERROR,
        BATCH_UNKNOWN
    }

    /// <summary>
    /// READER_ICC is 3; the contactless reader takes 0, the zero default.
    /// </summary>
    public enum CardReaderType
    {
        READER_CTLS = 0,
        READER_MANUAL,
        READER_MAGSTRIPE,
        READER_ICC,
        READER_UNKNOWN
    }

    public enum EmvCryptogramType
    {
        CRYPT_AAC = 0,
        CRYPT_TC,
        CRYPT_ARQC,
        CRYPT_UNKNOWN
    }


    /// <summary>
    /// Holds one-, two- and three-byte tag numbers in an int, e.g. 0x50, 0x9F06 and 0x9FD201. Many
    /// names share a number because a tag is reused in different messages or inside different
    /// constructed tags, so the enclosing context, not the value alone, gives the meaning; a switch
    /// over TlvTag cannot hold two same-valued names as separate cases.
    /// </summary>
    public enum TlvTag
    {
        TAG_INVALID = 0,

        TAG_AID = 0x9F06,
        TAG_APP_LABEL = 0x50,
        TAG_APP_PREFERRED_NAME = 0x9F12,
        TAG_AMOUNT = 0x9F02,
        TAG_TRANSACTION_TYPE = 0x9c,
        TAG_AUTHORIZATION_CODE = 0x89,
        TAG_MID = 0x9F16,
        TAG_CARD_NUMBER = 0x5A,
        TAG_TRANSACTION_DATE = 0x9A,
        TAG_TRANSACTION_TIME = 0x9F21,
        TAG_ATC = 0x9F36,
        TAG_AC = 0x9F26,
        TAG_TVR = 0x95,
        TAG_TSI = 0x9B,
        TAG_TRANSACTION_CURRENCY = 0x5F2A,
        TAG_TERMINAL_CURRENCY = 0x5F3C,
        TAG_AMOUNT_IN_TERMINAL_CURRENCY = 0x9F3A,
        TAG_CASHBACK_AMOUNT = 0x9F03,
        TAG_VLP_LIMIT = 0x9f79,
        TAG_CURRENCY_EXPONENT = 0x5f36,
        TAG_TID = 0x9f1c,

        /// <summary>
        /// The TAG_IN_ tags lie between 0xdf01 and 0xdF0B and share those numbers with the BLIK,
        /// card and cardset tags below, e.g. TAG_IN_REQUEST_TOKEN equals TAG_BLIK_REFERENCE_CODE
        /// and TAG_IN_TRANSACTION_CURRENCY equals TAG_ADDITIONAL_CARDSET_VALUE_3.
        /// </summary>
        TAG_IN_REQUEST_TOKEN = 0xdf01,
        TAG_IN_BLIK_ENTERED_CODE = 0xdf02,
        TAG_IN_ADDITIONAL_PRINTOUT_DATA = 0xdf03,
        TAG_IN_VARIABLE_SYMBOL = 0xdf06,
        TAG_IN_SPECIFIC_SYMBOL = 0xdF07,
        TAG_IN_TRANSACTION_CURRENCY = 0xdF08,
        TAG_IN_SUPPORTED_LANGUAGES = 0xdF09,
        TAG_IN_CASHIER_LANGUAGE = 0xdF0A,
        TAG_IN_CARDHOLDER_LANGUAGE = 0xdF0B,

        TAG_BLIK_REFERENCE_CODE = 0xdf01,
        TAG_BLIK_ENTERED_CODE = 0xdf02,
        TAG_CARD_TOKEN = 0xdf03,
        TAG_EMV_CRYPTOGRAM_TYPE = 0xdf04,
        TAG_CARD_EXPIRY_DATE = 0xdf05,

        TAG_ADDITIONAL_CARDSET_VALUE_1 = 0xdF06,
        TAG_ADDITIONAL_CARDSET_VALUE_2 = 0xdF07,
        TAG_ADDITIONAL_CARDSET_VALUE_3 = 0xdF08,
        TAG_ADDITIONAL_CARDSET_VALUE_4 = 0xdF09,
        TAG_ADDITIONAL_CARDSET_VALUE_5 = 0xdF0A,
        TAG_ADDITIONAL_TRANSACTION_FLAG = 0xdF0B,
        TAG_MASKED_PAN_FOR_CUSTOMER = 0xdF0C,

        TAG_ERZSEBET_VOUCHER_TYPE = 0xdF0d,
        TAG_ADDITIONAL_PRINTOUT_DATA_FROM_ECR = 0xdF11,
        TAG_AMOUNT_OF_TIP = 0xdF12,
        TAG_REFERENCE_NUMBER = 0xdF13,

        /// <summary>
        /// Implicit values follow on: TAG_MARKUP_TEXT is 0xdF15 and TAG_MARKUP_INFO 0xdF16, and
        /// after 0xdf1A come 0xdf1B, 0xdf1C, 0xdf1D and TAG_CARDSET_NAME at 0xdf1E.
        /// </summary>
        TAG_MARKUP = 0xdF14,
        TAG_MARKUP_TEXT,
        TAG_MARKUP_INFO,
        TAG_DCC_RATES_INFO = 0xdF17,
        /// <summary>
        /// These are 0xdF18 and 0xdF19, numbers distinct from TAG_IN_VARIABLE_SYMBOL at 0xdf06 and
        /// TAG_IN_SPECIFIC_SYMBOL at 0xdF07.
        /// </summary>
        TAG_VARIABLE_SYMBOL,
        TAG_SPECIFIC_SYMBOL,
        TAG_MERCHANT_COPY_LANGUAGE = 0xdf1A,
        TAG_CLIENT_COPY_LANGUAGE,
        TAG_MSP_DATA,

        TAG_MUTLIMCC_DATA,
        TAG_CARDSET_NAME,

        TAG_TRANSACTION_ID = 0x9FD201,
        TAG_TOTAL_AMOUNT_SUM = 0x9FD202,
        TAG_BATCH_TRANSACTION_COUNT = 0x9FD203,
        TAG_BATCH_STATUS = 0x9FD204,
        TAG_ACQUIER_IDENTIFIER = 0x9FD205,
        TAG_BATCH_NUMBER = 0x9FD206,
        TAG_BATCH_DATE = 0x9FD207,
        TAG_BATCH_TIME = 0x9FD208,
        TAG_ACTIVATION_SEQUENCE_NUMBER = 0x9FD209,
        TAG_CASHIER_IDENTIFIER = 0x9FD20a,
        TAG_EVOUCHER_INFO = 0x9FD20b,

        /// <summary>
        /// Both names are 0x9fd221, so either one reads and writes the same tag.
        /// </summary>
        TAG_RESET_REPORT = 0x9fd221,
        TAG_TRANSACTION_REPORT_FLAGS = 0x9fd221,
        TAG_CARDSET_ID = 0x9fd222,
        TAG_SEQUENCE_NUMBER_FIRST_TRANSACTION = 0x9fd223,
        TAG_SEQUENCE_NUMBER_LAST_TRANSACTION = 0x9fd224,
        TAG_CURRENCY_ID = 0x9fd225,

        TAG_TRANSACTION_NUMBER = 0x9Fd401,
        TAG_SERVER_ERROR_MESSAGE = 0x9fd402,
        TAG_USED_READER = 0x9fd403,
        TAG_AUTHORIZATION_MESSAGE_NUMBER = 0x9Fd404,
        TAG_AUTHORIZATION_TYPE = 0x9fd405,
        TAG_TRANSACTION_REFERENCE_NUMBER = 0x9fd406,
        TAG_TRANSACTION_TITLE = 0x9fd407,
        TAG_EXCHANGE_RATE = 0x9fd408,
        TAG_DCC_TEXT_1 = 0x9fd409,
        TAG_DCC_TEXT_2 = 0x9fd40a,
        TAG_TRANSACTION_RETURN_CODE = 0x9fd40b,
        TAG_TRANSACTION_TO_COMPLETE = 0x9fd40c,
        TAG_TRANSACTION_TO_REVERSE = 0x9fd40d,
        TAG_REVERSAL_INDICATOR = 0x9fd40e,

        TAG_MASKED_PAN = 0x9FD450,

        TAG_AUTHORIZATION_METHOD = 0x9FD451,

        TAG_HANDLE_REQUESTS = 0x9FCD01,
        /// <summary>
        /// Implicitly 0x9FCD02, one past TAG_HANDLE_REQUESTS.
        /// </summary>
        TAG_CONTINUE_PREVIOUS_TRANSACTION,

        TAG_TERMINAL_ADDRESS_1 = 0x9fcd31,
        TAG_TERMINAL_ADDRESS_2 = 0x9fcd32,
        TAG_TERMINAL_ADDRESS_3 = 0x9fcd33,
        TAG_PROMPT_ID = 0x9FCD50,
        TAG_PROMPT_MIN_ENTRY_LEN = 0x9FCD51,
        TAG_PROMPT_MAX_ENTRY_LEN = 0x9FCD52,
        TAG_PROMPT_ALLOWED_CHARACTERS = 0x9FCD53,
        TAG_PROMPT_SPECIAL_CHARACTERS = 0x9FCD54,
        TAG_PROMPT_TEXT = 0x9FCD55,
        TAG_TERMINAL_INDEX = 0x9FCD69,

        TAG_ORIGINAL_TRANSACTION_TYPE = 0x9FD601,
        TAG_PRINTING_INDICATOR = 0x9FD801,
        TAG_RELATED_AUTHORIZATION_CODE = 0x9FD901,
        TAG_MULTICURRENCY_REPORT_CARDSET_NAME = 0x9FDA01,

        TAG_EV_OPERATION_TYPE = 0x9fe001,
        TAG_EV_EAN = 0x9fe002,
        TAG_EV_OP_ID = 0x9fe003,
        TAG_EV_ECR_TRANSACTION_TYPE = 0x9fe013,
        TAG_EV_TERMINAL_PRINTING_INDICATOR = 0x9fe014,
        TAG_EV_OPERATOR_NAME = 0x9fe015,
        TAG_EV_COUPONS_VALUE_LABEL = 0x9fe016,
        TAG_EV_SYSTEM_MESSAGES = 0x9fe017,
        TAG_EV_COUPON_TYPE_ID = 0x9fe018,
        TAG_EV_COUPON_SERIAL_NUMBER = 0x9fe019,
        TAG_EV_COUPON_VALUE = 0x9fe01a,
        TAG_EV_COUPON_CODE = 0x9fe01b,
        TAG_EV_COUPON_PARAM1 = 0x9fe01c,
        TAG_EV_COUPON_PARAM2 = 0x9fe01d, 
        TAG_EV_BARCODE = 0x9fe01e,
        TAG_EV_COUPON_PARAM4 = 0x9fe01f,
        TAG_EV_COUPON_PARAM5 = 0x9fe021,
        TAG_EV_SELL_TYPE = 0x9fe022,
        TAG_EV_COPY_INDICATOR = 0x9fe023,
        TAG_EV_STAN = 0x9fe024,
        TAG_EV_TRX_DATE_TIME = 0x9fe025,
        TAG_EV_LOGIN_MODE = 0x9fe026,
        TAG_EV_CASHIER_LOGIN = 0x9fe027,
        TAG_EV_OPERATOR_ID = 0x9fe028,
        TAG_EV_PAYMENT_MODE = 0x9fe029,
        TAG_EV_COUPON_CONFIRMATION = 0x9fe02a,
        TAG_EV_OP_TEMPLATE = 0x9fe02b,

        /* Fleet card Constructed TLVs: */
        /* -- FLEET_CARD_SALE_ITEM -- */
        TAG_FLEET_CARD_TAG_ITEM_ID = 0xdF01,
        /// <summary>
        /// With the item ID above, the sale-item tags take 0xdF01 to 0xdF09 and overlap the
        /// TAG_IN_, BLIK, product, data and MSP groups, so they are read within the sale item
        /// constructed tag.
        /// </summary>
        TAG_FLEET_CARD_TAG_PRODUCT_CODE = 0xdF02,
        TAG_FLEET_CARD_TAG_AMOUNT = 0xdF03,
        TAG_FLEET_CARD_TAG_UNIT_MEASURE = 0xdF04,
        TAG_FLEET_CARD_TAG_UNIT_PRICE = 0xdF05,
        TAG_FLEET_CARD_TAG_QUANTITY = 0xdF06,
        TAG_FLEET_CARD_TAG_TAX_CODE = 0xdF07,
        TAG_FLEET_CARD_TAG_ECR_ITEM_ID = 0xdF08,
        TAG_FLEET_CARD_TAG_GROUP_ID = 0xdF09,
        /* -- FLEET_CARD_OUT_PRODUCT -- */
        TAG_FLEET_CARD_TAG_FLAGS = 0xdF01,
        TAG_FLEET_CARD_TAG_PRODUCT_NAMES = 0xdF02,

        /* -- FLEET_CARD_OUT_DATA -- */
        TAG_FLEET_CARD_TAG_VEHICLE_NR = 0xdF03,
        /// <summary>
        /// Numbering carries on from the product tags at 0xdF01 and 0xdF02, so among the product
        /// and data tags no two share a value up to 0xdf10.
        /// </summary>
        TAG_FLEET_CARD_TAG_DRIVER_NR = 0xdF04,
        TAG_FLEET_CARD_TAG_MILEAGE = 0xdF05,
        TAG_FLEET_CARD_TAG_CAR_REGISTRATION_NR = 0xdF06,
        TAG_FLEET_CARD_TAG_UNIT_NR = 0xdF07,
        TAG_FLEET_CARD_TAG_ADDITIONAL_DATA = 0xdF08,
        TAG_FLEET_CARD_TAG_CAR_REPLACEMENT_INDICATOR = 0xdF09,
        TAG_FLEET_CARD_TAG_CAR_DRIVER_CODE = 0xdF0A,
        TAG_FLEET_CARD_TAG_THIRD_PARTY_TID = 0xdF0B,
        TAG_FLEET_CARD_TAG_DECLINE_REASON = 0xdF0C,
        TAG_FLEET_CARD_TAG_ALLOWED_PRODUCTS = 0xdf0d,
        TAG_FLEET_CARD_TAG_NOT_ALLOWED_PRODUCTS = 0xdf0e,
        TAG_FLEET_CARD_TAG_MPK_CODE = 0xdf0f,
        TAG_FLEET_CARD_TAG_TRANSACTION_ID = 0xdf10,

        /* -- MSP -- */
        TAG_MSP_TAG_ACCOUNT_TYPE = 0xDF01,
        /// <summary>
        /// MSP tags reuse 0xDF01 to 0xDF05 inside the MSP item constructed tag.
        /// </summary>
        TAG_MSP_TAG_AMOUNT_TYPE = 0xDF02,
        TAG_MSP_TAG_AMOUNT = 0xDF03,
        TAG_MSP_TAG_LABEL = 0xDF04,
        TAG_MSP_TAG_TITLE_LIST = 0xDF05,

        /// <summary>
        /// 0x7F01 names the sale item list, a sale item, the output product list and an MSP item,
        /// while 0x7F02 names the output data and the MSP item list; a list and its items sharing
        /// 0x7F01 can only be told apart by nesting level.
        /// </summary>
        TAG_CONSTRUCTED_FLEET_CARD_SALE_ITEM_LIST = 0x7F01,
        TAG_CONSTRUCTED_FLEET_CARD_SALE_ITEM = 0x7F01,
        TAG_CONSTRUCTED_OUT_FLEET_CARD_PRODUCT_LIST = 0x7F01,
        TAG_CONSTRUCTED_OUT_FLEET_CARD_DATA = 0x7F02,
        TAG_CONSTRUCTED_MSP_ITEM_LIST = 0x7F02,
        TAG_CONSTRUCTED_MSP_ITEM = 0x7F01
    }

    public enum pr_Background 
    {
        BG_NONE = 0,
        BG_NEGATIVE = 1
    }

    /// <summary>
    /// pr_ok is 0, pr_error 1 and pr_noMoreLines 2.
    /// </summary>
    public enum pr_Result
    {
        pr_ok = 0,
        pr_error,
        pr_noMoreLines
    }

    /// <summary>
    /// The pr_ formatting enums are int-based fields of pr_Line, so their numbers pass to native
    /// code as they stand; SIZE_BIG is 2.
    /// </summary>
    public enum pr_Size
    {
        SIZE_NORMAL = 0,
        SIZE_SMALL,
        SIZE_BIG
    }

    public enum pr_LineType
    {
        LINE_TEXT = 0,
        LINE_PICTURE
    }

    /// <summary>
    /// PIC_QRCODE is 3; PIC_NONE at 0 is the zero default.
    /// </summary>
    public enum pr_PictureType
    {
        PIC_NONE = 0,
        PIC_LOGO,
        PIC_BARCODE,
        PIC_QRCODE
    }

    public enum pr_FontType
    {
        FONT_NORMAL = 0,
        FONT_BOLD
    }

    /// <summary>
    /// Values run from 0 in declaration order and index the native phrase table.
    /// </summary>
    public enum pr_Dictionary
    {
        PHRASE_SALE = 0,
        PHRASE_CASHBACK,
        PHRASE_PREAUTH,
        PHRASE_COMPLETION,
        PHRASE_REFUND,
        PHRASE_REVERSAL,
        PHRASE_EVOUCHER,
        PHRASE_TRANSACTION,
        PHRASE_AMOUNT,
        PHRASE_CARD,
        PHRASE_NUMBER,
        PHRASE_DATE,
        PHRASE_AUTH_CODE,
        PHRASE_TID,
        PHRASE_MID,
        PHRASE_SIGNATURE,
        PHRASE_SIGNATURE_VERIFIED,
        PHRASE_PIN_VERIFIED,
        PHRASE_MERCHANT_COPY,
        PHRASE_CUSTOMER_COPY,
        PHRASE_ACCEPTED,
        PHRASE_REFUSED,
        PHRASE_TOTAL,
        PHRASE_BATCH,
        PHRASE_EXCHANGE_RATE,
        PHRASE_MARKUP,
        /// <summary>
        /// PHRASE_NONFISCAL is 26, the last of 27 indexes; a phrase added in the middle would shift
        /// every later index.
        /// </summary>
        PHRASE_NONFISCAL
    }

    /// <summary>
    /// FISCAL_DATE is 3, in declaration order from FISCAL_AMOUNT at 0.
    /// </summary>
    public enum pr_FiscalFormatId
    {
        FISCAL_AMOUNT = 0,
        FISCAL_CARD,
        FISCAL_NUMBER,
        FISCAL_DATE
    }
}
