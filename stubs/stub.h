/* Stand-in for the native ECR integration library and the payment terminal behind it.
 * It is not the real library: a plain in-process replacement, written from EcrLibrary's imports,
 * that lets the wrapper's code run here (see README.md and ../shared/STAND-IN.md). The link is
 * recorded, not opened; the "terminal" is a fixed configuration and a few tables in terminal.c. */
#ifndef ECR_STUB_H
#define ECR_STUB_H

#include <stddef.h>
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

typedef int32_t bool32; /* C# bool marshals as a 4-byte int */

enum { ECR_OK, ECR_FAIL, ECR_CANCEL, ECR_TIMEOUT, ECR_ARGUMENT_INVALID, ECR_DATA_MISSING,
       ECR_UNINITIALIZED, ECR_UNSUPPORTED, ECR_LOGGING_FAIL, ECR_NO_TERMINAL_DATA };

/* TLV store: values are kept with one extra 0 byte, so text values are C strings too. */
typedef enum { TLV_OK, TLV_INVALID, TLV_MISSING, TLV_ALREADY_PRESENT, TLV_CORRUPTED,
               TLV_BUFFER_OVERFLOW } tlv_result;
typedef struct { unsigned tag; size_t len; unsigned char *val; } tlv_item;
typedef struct { tlv_item *items; size_t n, cap; } tlv_store;

tlv_item *tlv_find(tlv_store *st, unsigned tag);
tlv_result tlv_put(tlv_store *st, unsigned tag, const void *val, size_t len, int force);
void tlv_clear(tlv_store *st);
int tlv_next(const unsigned char *buf, size_t len, size_t *pos, unsigned *tag,
             const unsigned char **val, size_t *vlen);
size_t tlv_encode(unsigned tag, const unsigned char *val, size_t len, unsigned char *out);
size_t tlv_size(tlv_store *st);
tlv_result tlv_write(tlv_store *st, unsigned char *out, size_t *len);
unsigned char *tlv_bytes(tlv_store *st, size_t *len);
tlv_result tlv_parse(tlv_store *st, const unsigned char *buf, size_t len, int force);


/* The TlvTag values that the stand-in uses (src/Enums.cs). */
enum {
  TAG_AID = 0x9F06, TAG_APP_LABEL = 0x50, TAG_AMOUNT = 0x9F02, TAG_TRANSACTION_TYPE = 0x9C,
  TAG_AUTHORIZATION_CODE = 0x89, TAG_MID = 0x9F16, TAG_TRANSACTION_DATE = 0x9A,
  TAG_TRANSACTION_TIME = 0x9F21, TAG_ATC = 0x9F36, TAG_AC = 0x9F26, TAG_TVR = 0x95, TAG_TSI = 0x9B,
  TAG_TRANSACTION_CURRENCY = 0x5F2A, TAG_TERMINAL_CURRENCY = 0x5F3C,
  TAG_AMOUNT_IN_TERMINAL_CURRENCY = 0x9F3A, TAG_CASHBACK_AMOUNT = 0x9F03,
  TAG_CURRENCY_EXPONENT = 0x5F36, TAG_TID = 0x9F1C, TAG_AOSA = 0x9F5D,
  TAG_IN_REQUEST_TOKEN = 0xDF01, TAG_IN_BLIK_ENTERED_CODE = 0xDF02,
  TAG_IN_ADDITIONAL_PRINTOUT_DATA = 0xDF03, TAG_IN_VARIABLE_SYMBOL = 0xDF06,
  TAG_IN_SPECIFIC_SYMBOL = 0xDF07, TAG_IN_TRANSACTION_CURRENCY = 0xDF08,
  TAG_IN_SUPPORTED_LANGUAGES = 0xDF09, TAG_IN_CASHIER_LANGUAGE = 0xDF0A,
  TAG_IN_CARDHOLDER_LANGUAGE = 0xDF0B,
  TAG_BLIK_REFERENCE_CODE = 0xDF01, TAG_BLIK_ENTERED_CODE = 0xDF02, TAG_CARD_TOKEN = 0xDF03,
  TAG_EMV_CRYPTOGRAM_TYPE = 0xDF04, TAG_CARD_EXPIRY_DATE = 0xDF05, TAG_MASKED_PAN_FOR_CUSTOMER = 0xDF0C,
  TAG_ADDITIONAL_PRINTOUT_DATA_FROM_ECR = 0xDF11, TAG_AMOUNT_OF_TIP = 0xDF12,
  TAG_REFERENCE_NUMBER = 0xDF13, TAG_MARKUP = 0xDF14, TAG_MARKUP_TEXT = 0xDF15,
  TAG_MARKUP_INFO = 0xDF16, TAG_DCC_RATES_INFO = 0xDF17, TAG_VARIABLE_SYMBOL = 0xDF18,
  TAG_SPECIFIC_SYMBOL = 0xDF19, TAG_MERCHANT_COPY_LANGUAGE = 0xDF1A,
  TAG_CLIENT_COPY_LANGUAGE = 0xDF1B, TAG_MSP_DATA = 0xDF1C, TAG_CARDSET_NAME = 0xDF1E,
  TAG_TRANSACTION_ID = 0x9FD201, TAG_TOTAL_AMOUNT_SUM = 0x9FD202,
  TAG_BATCH_TRANSACTION_COUNT = 0x9FD203, TAG_BATCH_STATUS = 0x9FD204, TAG_BATCH_NUMBER = 0x9FD206,
  TAG_BATCH_DATE = 0x9FD207, TAG_BATCH_TIME = 0x9FD208, TAG_TRANSACTION_REPORT_FLAGS = 0x9FD221,
  TAG_CARDSET_ID = 0x9FD222, TAG_CURRENCY_ID = 0x9FD225, TAG_TRANSACTION_NUMBER = 0x9FD401,
  TAG_USED_READER = 0x9FD403, TAG_AUTHORIZATION_TYPE = 0x9FD405,
  TAG_TRANSACTION_REFERENCE_NUMBER = 0x9FD406, TAG_TRANSACTION_TITLE = 0x9FD407,
  TAG_EXCHANGE_RATE = 0x9FD408, TAG_DCC_TEXT_1 = 0x9FD409, TAG_DCC_TEXT_2 = 0x9FD40A,
  TAG_TRANSACTION_RETURN_CODE = 0x9FD40B, TAG_TRANSACTION_TO_COMPLETE = 0x9FD40C,
  TAG_TRANSACTION_TO_REVERSE = 0x9FD40D, TAG_REVERSAL_INDICATOR = 0x9FD40E,
  TAG_MASKED_PAN = 0x9FD450, TAG_AUTHORIZATION_METHOD = 0x9FD451,
  TAG_TERMINAL_ADDRESS_1 = 0x9FCD31, TAG_TERMINAL_ADDRESS_2 = 0x9FCD32,
  TAG_TERMINAL_ADDRESS_3 = 0x9FCD33, TAG_TERMINAL_INDEX = 0x9FCD69,
  TAG_ORIGINAL_TRANSACTION_TYPE = 0x9FD601, TAG_PRINTING_INDICATOR = 0x9FD801,
  TAG_RELATED_AUTHORIZATION_CODE = 0x9FD901,
  TAG_EV_OPERATION_TYPE = 0x9FE001, TAG_EV_EAN = 0x9FE002, TAG_EV_OP_ID = 0x9FE003,
  TAG_EV_COUPON_SERIAL_NUMBER = 0x9FE019, TAG_EV_COUPON_CODE = 0x9FE01B, TAG_EV_BARCODE = 0x9FE01E,
  TAG_FLEET_ITEM_PRODUCT_CODE = 0xDF02, TAG_FLEET_FLAGS = 0xDF01, TAG_FLEET_PRODUCT_NAMES = 0xDF02,
  TAG_FLEET_VEHICLE_NR = 0xDF03, TAG_FLEET_DRIVER_NR = 0xDF04, TAG_FLEET_MILEAGE = 0xDF05,
  TAG_CONSTRUCTED_FLEET_LIST = 0x7F01, TAG_CONSTRUCTED_FLEET_ITEM = 0x7F01,
  TAG_CONSTRUCTED_OUT_FLEET_DATA = 0x7F02, TAG_CONSTRUCTED_MSP_LIST = 0x7F02
};

enum { TRANS_SALE, TRANS_CASHBACK, TRANS_PREAUTH, TRANS_COMPLETION, TRANS_REFUND, TRANS_REVERSAL,
       TRANS_GIFT_ACTIVATION, TRANS_GIFT_BALANCE, TRANS_RECONCILE, TRANS_TEST_CONNECTION, TRANS_TMS,
       TRANS_GIFT_TOPUP, TRANS_EV_SALE, TRANS_PREAUTH_TOPUP, TRANS_PREAUTH_CANCEL };
enum { REQUESTS_HANDLE_ALL, REQUESTS_HANDLE_NONE, REQUESTS_HANDLE_CHOSEN_BY_TERMINAL };
enum { RESULT_TRANS_ACCEPTED, RESULT_TRANS_REFUSED, RESULT_NO_CONNECTION,
       RESULT_TRANS_INTERRUPTED_BY_USER = 7 };
enum { STATUS_READY_FOR_NEW_TRAN, STATUS_WAITING_FOR_CARD, STATUS_WAITING_FOR_PIN,
       STATUS_WAITING_FOR_EMV_CHOICE, STATUS_WAITING_FOR_HOST, STATUS_WAITING_FOR_SINGATURE,
       STATUS_WAITING_FOR_TRAN_END, STATUS_WAITING_FOR_CARD_REMOVAL, STATUS_BUSY, STATUS_IN_PROGRESS,
       STATUS_WAITING_FOR_COPY, STATUS_WAITING_FOR_AUTH_CODE, STATUS_WAITING_FOR_USER_ACTION,
       STATUS_BATCH_COMPLETED, STATUS_SELECTING_CURRENCY, STATUS_WAITING_FOR_CASHBACK,
       STATUS_TRAN_ACCEPTED, STATUS_WAITING_FOR_AMOUNT, STATUS_WAITING_FOR_SELECTION };
enum { REPORT_FLAG_RESET = 1, REPORT_FLAG_MULTICURRENCY = 4, REPORT_FLAG_ENTRY_ID = 8 };
enum { BATCH_SUCCESS, BATCH_SUCCESS_INCOMPLETED_PREAUTH };

/* The terminal's fixed configuration (terminal.c). */
typedef struct { int code; const char *label; unsigned rate; /* PLN for one unit, x 10^4 */ } currency;
typedef struct {
  const char *name, *aid, *cardset, *pan, *panForCustomer, *expiry;
  unsigned cardsetId;
  int cvm, reader; /* AuthorizationMethod, CardReaderType */
} application;
extern const application apps[];
extern const char *terminalAddress[3];
const currency *find_currency(const char *codeOrLabel);
const currency *currency_by_code(int code);

/* The context: request, read-back data, link, mode, status, batch and the data being read. */
typedef struct {
  unsigned number;
  int type, currency, app, dcc, open;
  long long amount, termAmount;
  char date[11], time[9], auth[8];
} booking;
typedef struct { tlv_store *rows; size_t n, next; tlv_store total; int made; } cursor;
typedef struct ecr_ctx {
  tlv_store req, data, last;
  int link;
  char linkName[128], cashRegisterId[64];
  unsigned port;
  int mode, status, known, interrupted, haveLast;
  uint32_t lastReturnCode;
  unsigned seq, atc, batchNo;
  booking *batch;
  size_t nbatch;
  cursor report, closed, dcc, analysis;
  int reportCurrencies[8];
  size_t nReportCurrencies;
  int reportMulti;
  char reportTitle[128];
} ecr_ctx;

/* Small helpers (terminal.c). */
void put_s(tlv_store *st, unsigned tag, const char *text);
void put_u(tlv_store *st, unsigned tag, unsigned long long value);
const char *get_s(tlv_store *st, unsigned tag);
int get_u(tlv_store *st, unsigned tag, unsigned long long *value);
void set_status(ecr_ctx *ctx, int status);
void cursor_clear(cursor *c);
tlv_store *cursor_add(cursor *c);
void today(char *date, char *time);
void copy_store(tlv_store *dst, tlv_store *src);
int read_bytes(const char *value, size_t vlen, unsigned char *out, size_t *len, int text);
void format_amount(long long minor, char *out);

/* Callbacks (callbacks.c): texts go out as code page 1250. A handler not registered is skipped:
 * ask_yes answers yes, ask_data -1; ask_data answers 0 for an answer outside the bounds, and the
 * selection answers no (0) for a choice past the last. */
typedef struct { char userData[257]; size_t maxLen; size_t minLen; } UserProvidedData;
typedef void (*text_cb)(const char *text);
typedef bool32 (*yes_cb)(const char *text);
typedef void (*data_cb)(const char *text, UserProvidedData *data);
typedef bool32 (*allowed_cb)(char c);
typedef void (*userdata_cb)(const char *text, UserProvidedData *data, allowed_cb isAllowed);
struct callbacks {
  text_cb devLog, commLog, busLog, cardRemoval, okScreen, promptScreen;
  void (*statusChange)(int status);
  yes_cb signature, copy, waitForCard, waitForPin, yesNo;
  bool32 (*currency)(const char **choices, uint32_t n, uint32_t *choice);
  bool32 (*select)(char **choices, uint32_t n, uint32_t *choice, const char *text);
  data_cb cashback, authCode, amount;
  userdata_cb userData;
};
extern struct callbacks cb;
void to_cp1250(const char *utf8, char *out, size_t cap);
void log_line(text_cb f, const char *fmt, ...);
void tell(text_cb f, const char *utf8);
int ask_yes(yes_cb f, const char *utf8);
int ask_data(data_cb f, const char *utf8, size_t minLen, size_t maxLen, int digitsOnly, char *answer);
int ask_user_data(const char *utf8, size_t minLen, size_t maxLen, char *answer);
int ask_select(char **choicesUtf8, uint32_t n, const char *utf8, uint32_t *choice);

/* Reports (reports.c) */
int reconcile(ecr_ctx *ctx);

#endif
