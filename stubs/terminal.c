/* Stand-in library: the context (ecr_*) and the terminal it drives, a device stand-in with a fixed
 * configuration: TID, MID, address, currency PLN, a rate table, a test card with two applications
 * (and the code payment as a third), a fleet product table and version strings. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "stub.h"

static const char *TID = "10020034", *MID = "000000123456789";
const char *terminalAddress[3] = { "Sklep Żółty Kot", "ul. Złota 12", "00-120 Łódź" };
static const unsigned MARKUP = 350; /* 3.50 % */
static const currency currencies[] = {
  { 985, "PLN", 10000 }, { 978, "EUR", 42950 }, { 840, "USD", 39810 }, { 826, "GBP", 50120 },
  { 203, "CZK", 1712 },
};
/* AuthorizationMethod: 1 PIN, 2 signature, 4 no CVM; CardReaderType: 3 ICC, 1 manual */
const application apps[] = {
  { "VISA CREDIT", "A0000000031010", "VISA", "476173******0119", "************0119", "2812", 1, 1, 3 },
  { "MASTERCARD DEBIT", "A0000000041010", "MASTERCARD", "541333******4111", "************4111", "2709", 2, 2, 3 },
  { "BLIK", NULL, "BLIK", NULL, NULL, NULL, 3, 4, 1 },
};
enum { APP_BLIK = 2 };
static const char *fleetProducts[][2] = { { "10", "Olej napędowy" }, { "20", "Benzyna 95" }, { "30", "LPG" } };
static const unsigned long long OFFLINE_LIMIT = 100000; /* the card's offline spending limit */

const currency *currency_by_code(int code)
{
  for (size_t i = 0; i < sizeof currencies / sizeof *currencies; i++)
    if (currencies[i].code == code) return &currencies[i];
  return NULL;
}

const currency *find_currency(const char *codeOrLabel)
{
  for (size_t i = 0; i < sizeof currencies / sizeof *currencies; i++)
    if (!strcmp(currencies[i].label, codeOrLabel) || atoi(codeOrLabel) == currencies[i].code)
      return &currencies[i];
  return NULL;
}

void put_s(tlv_store *st, unsigned tag, const char *text)
{
  tlv_put(st, tag, text, strlen(text), 1);
}

void put_u(tlv_store *st, unsigned tag, unsigned long long value)
{
  char text[24];
  snprintf(text, sizeof text, "%llu", value);
  put_s(st, tag, text);
}

const char *get_s(tlv_store *st, unsigned tag)
{
  tlv_item *it = tlv_find(st, tag);
  return it ? (const char *)it->val : NULL;
}

int get_u(tlv_store *st, unsigned tag, unsigned long long *value)
{
  const char *s = get_s(st, tag);
  if (s) *value = strtoull(s, NULL, 10);
  return s != NULL;
}

static int is_digits(const char *s)
{
  if (!s || !*s) return 0;
  for (; *s; s++)
    if (*s < '0' || *s > '9') return 0;
  return 1;
}

void set_status(ecr_ctx *ctx, int status)
{
  ctx->status = status;
  if (cb.statusChange) cb.statusChange(status);
}

void today(char *date, char *time_)
{
  time_t now = time(NULL);
  struct tm tm;
  localtime_r(&now, &tm);
  strftime(date, 11, "%Y-%m-%d", &tm);
  strftime(time_, 9, "%H:%M:%S", &tm);
}

void format_amount(long long minor, char *out)
{
  unsigned long long a = minor < 0 ? -minor : minor;
  sprintf(out, "%s%llu.%02llu", minor < 0 ? "-" : "", a / 100, a % 100);
}

static unsigned long long hash(const char *text)
{
  unsigned long long h = 1469598103934665603ULL;
  for (; *text; text++) h = (h ^ (unsigned char)*text) * 1099511628211ULL;
  return h;
}

static char *hex(const unsigned char *bytes, size_t len)
{
  char *out = malloc(2 * len + 1);
  for (size_t i = 0; i < len; i++) sprintf(out + 2 * i, "%02X", bytes[i]);
  out[2 * len] = 0;
  return out;
}

static void log_tlv(const char *what, tlv_store *st)
{
  size_t len;
  unsigned char *bytes = tlv_bytes(st, &len);
  char *text = hex(bytes, len);
  log_line(cb.commLog, "%s %s", what, text);
  free(text);
  free(bytes);
}

void cursor_clear(cursor *c)
{
  for (size_t i = 0; i < c->n; i++) tlv_clear(&c->rows[i]);
  free(c->rows);
  tlv_clear(&c->total);
  memset(c, 0, sizeof *c);
}

tlv_store *cursor_add(cursor *c)
{
  c->rows = realloc(c->rows, (c->n + 1) * sizeof(tlv_store));
  memset(&c->rows[c->n], 0, sizeof(tlv_store));
  return &c->rows[c->n++];
}

/*** Lifecycle and link ***/

EXPORT const char *ecr_getVersion(void)
{
  return "1.0.0-stand-in";
}

EXPORT int ecr_initialize(ecr_ctx **handle)
{
  *handle = calloc(1, sizeof(ecr_ctx));
  if (!*handle) return ECR_FAIL;
  (*handle)->mode = -1;
  return ECR_OK;
}

EXPORT void ecr_cleanup(ecr_ctx **handle)
{
  ecr_ctx *ctx = *handle;
  if (ctx) {
    tlv_clear(&ctx->req);
    tlv_clear(&ctx->data);
    tlv_clear(&ctx->last);
    cursor_clear(&ctx->report);
    cursor_clear(&ctx->closed);
    cursor_clear(&ctx->dcc);
    cursor_clear(&ctx->analysis);
    free(ctx->batch);
    free(ctx);
  }
  *handle = NULL;
}

EXPORT void ecr_setProtocol(ecr_ctx *ctx, int protocol)
{
}

EXPORT int ecr_setTcpIpLink(ecr_ctx *ctx, const char *ip, unsigned short port, uint32_t timeout)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ip || !*ip || port == 0 || strlen(ip) >= sizeof ctx->linkName) return ECR_ARGUMENT_INVALID;
  strcpy(ctx->linkName, ip);
  ctx->port = port;
  ctx->link = 1;
  return ECR_OK;
}

EXPORT int ecr_setSerialLink(ecr_ctx *ctx, const char *port, int mode, int baud, uint32_t timeout)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!port || !*port || strlen(port) >= sizeof ctx->linkName) return ECR_ARGUMENT_INVALID;
  strcpy(ctx->linkName, port);
  ctx->port = 0;
  ctx->link = 2;
  return ECR_OK;
}

EXPORT int ecr_closeConnection(ecr_ctx *ctx)
{
  if (!ctx) return ECR_UNINITIALIZED;
  ctx->link = 0;
  return ECR_OK;
}

/*** Setters: the request ***/

static int set_text(ecr_ctx *ctx, unsigned tag, const char *text)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!text) return ECR_ARGUMENT_INVALID;
  put_s(&ctx->req, tag, text);
  return ECR_OK;
}

static int set_digits(ecr_ctx *ctx, unsigned tag, const char *text)
{
  if (ctx && !is_digits(text)) return ECR_ARGUMENT_INVALID;
  return set_text(ctx, tag, text);
}

static int set_number(ecr_ctx *ctx, unsigned tag, unsigned long long value)
{
  if (!ctx) return ECR_UNINITIALIZED;
  put_u(&ctx->req, tag, value);
  return ECR_OK;
}

static int set_flag(ecr_ctx *ctx, unsigned flag, bool32 on)
{
  unsigned long long flags = 0;
  if (!ctx) return ECR_UNINITIALIZED;
  get_u(&ctx->req, TAG_TRANSACTION_REPORT_FLAGS, &flags);
  return set_number(ctx, TAG_TRANSACTION_REPORT_FLAGS, on ? flags | flag : flags & ~flag);
}

/* Appends bytes to the value of a list tag, wrapped in item (0: as they are). */
static void append(tlv_store *st, unsigned list, unsigned item, const unsigned char *value, size_t len)
{
  tlv_item *it = tlv_find(st, list);
  size_t old = it ? it->len : 0, add = item ? tlv_encode(item, NULL, len, NULL) : len;
  unsigned char *joined = malloc(old + add);
  if (old) memcpy(joined, it->val, old);
  if (item) tlv_encode(item, value, len, joined + old);
  else memcpy(joined + old, value, len);
  tlv_put(st, list, joined, old + add, 1);
  free(joined);
}

/* Appends TLV bytes to a list tag of the request. */
static int add_to_list(ecr_ctx *ctx, unsigned list, unsigned item, const unsigned char *value, uint32_t len)
{
  size_t pos = 0, vlen;
  unsigned tag;
  const unsigned char *v;
  if (!ctx) return ECR_UNINITIALIZED;
  if (!value || !len) return ECR_ARGUMENT_INVALID;
  while (pos < len)
    if (!tlv_next(value, len, &pos, &tag, &v, &vlen)) return ECR_ARGUMENT_INVALID;
  append(&ctx->req, list, item, value, len);
  return ECR_OK;
}

EXPORT int ecr_setCashRegisterId(ecr_ctx *ctx, const unsigned char *id, size_t len)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if ((!id && len) || len >= sizeof ctx->cashRegisterId) return ECR_ARGUMENT_INVALID;
  memcpy(ctx->cashRegisterId, id, len);
  ctx->cashRegisterId[len] = 0;
  return ECR_OK;
}

EXPORT int ecr_setTransactionType(ecr_ctx *ctx, int type)
{
  if (type < TRANS_SALE || type > TRANS_PREAUTH_CANCEL) return ECR_ARGUMENT_INVALID;
  return set_number(ctx, TAG_TRANSACTION_TYPE, type);
}

EXPORT int ecr_setTransactionAmount(ecr_ctx *ctx, const char *amount) { return set_digits(ctx, TAG_AMOUNT, amount); }
EXPORT int ecr_setTransactionTitle(ecr_ctx *ctx, const char *title) { return set_text(ctx, TAG_TRANSACTION_TITLE, title); }
EXPORT int ecr_setNumberOfTransactionToComplete(ecr_ctx *ctx, const char *n) { return set_digits(ctx, TAG_TRANSACTION_TO_COMPLETE, n); }
EXPORT int ecr_setNumberOfTransactionToReverse(ecr_ctx *ctx, const char *n) { return set_digits(ctx, TAG_TRANSACTION_TO_REVERSE, n); }
EXPORT int ecr_setTransactionBlikCode(ecr_ctx *ctx, const char *code) { return set_text(ctx, TAG_IN_BLIK_ENTERED_CODE, code); }
EXPORT int ecr_setEvoucherOperationType(ecr_ctx *ctx, uint32_t opType) { return set_number(ctx, TAG_EV_OPERATION_TYPE, opType); }
EXPORT int ecr_setEvoucherEan(ecr_ctx *ctx, const char *ean) { return set_digits(ctx, TAG_EV_EAN, ean); }
EXPORT int ecr_setAdditionalPrintoutData(ecr_ctx *ctx, const char *data) { return set_text(ctx, TAG_IN_ADDITIONAL_PRINTOUT_DATA, data); }
EXPORT int ecr_setTransactionVariableSymbol(ecr_ctx *ctx, const char *s) { return set_text(ctx, TAG_IN_VARIABLE_SYMBOL, s); }
EXPORT int ecr_setTransactionSpecificSymbol(ecr_ctx *ctx, const char *s) { return set_text(ctx, TAG_IN_SPECIFIC_SYMBOL, s); }
EXPORT int ecr_setCashierLanguage(ecr_ctx *ctx, const char *language) { return set_text(ctx, TAG_IN_CASHIER_LANGUAGE, language); }
EXPORT int ecr_setCardholderLanguage(ecr_ctx *ctx, const char *language) { return set_text(ctx, TAG_IN_CARDHOLDER_LANGUAGE, language); }
EXPORT int ecr_setSendSupportedLanguagesEnabled(ecr_ctx *ctx) { return set_number(ctx, TAG_IN_SUPPORTED_LANGUAGES, 1); }
EXPORT int ecr_setTransactionTokenGenerationEnabled(ecr_ctx *ctx) { return set_number(ctx, TAG_IN_REQUEST_TOKEN, 1); }
EXPORT int ecr_setTransactionReferenceNumberGenerationEnabled(ecr_ctx *ctx) { return set_number(ctx, TAG_TRANSACTION_REFERENCE_NUMBER, 1); }
EXPORT int ecr_setTransactionId(ecr_ctx *ctx, uint32_t id) { return set_number(ctx, TAG_TRANSACTION_ID, id); }
EXPORT int ecr_setCardsetId(ecr_ctx *ctx, uint32_t id) { return set_number(ctx, TAG_CARDSET_ID, id); }
EXPORT int ecr_setCurrencyId(ecr_ctx *ctx, uint32_t id) { return set_number(ctx, TAG_CURRENCY_ID, id); }
EXPORT int ecr_setResetReport(ecr_ctx *ctx, bool32 on) { return set_flag(ctx, REPORT_FLAG_RESET, on); }
EXPORT int ecr_setMulticurrencyReport(ecr_ctx *ctx, bool32 on) { return set_flag(ctx, REPORT_FLAG_MULTICURRENCY, on); }
EXPORT int ecr_setEntryIdReport(ecr_ctx *ctx, bool32 on) { return set_flag(ctx, REPORT_FLAG_ENTRY_ID, on); }
EXPORT int ecr_setTerminalIndex(ecr_ctx *ctx, unsigned char index) { return set_number(ctx, TAG_TERMINAL_INDEX, index); }
EXPORT int ecr_setRelatedAuthorizationCode(ecr_ctx *ctx, const char *code) { return set_text(ctx, TAG_RELATED_AUTHORIZATION_CODE, code); }

EXPORT int ecr_setTransactionCurrency(ecr_ctx *ctx, const char *currency)
{
  if (ctx && (!currency || !find_currency(currency))) return ECR_ARGUMENT_INVALID;
  return set_text(ctx, TAG_IN_TRANSACTION_CURRENCY, currency);
}

EXPORT int ecr_setHandleTerminalRequests(ecr_ctx *ctx, int mode)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (mode < REQUESTS_HANDLE_ALL || mode > REQUESTS_HANDLE_CHOSEN_BY_TERMINAL) return ECR_ARGUMENT_INVALID;
  ctx->mode = mode;
  return ECR_OK;
}

EXPORT int ecr_setTag(ecr_ctx *ctx, unsigned tag, const unsigned char *value, size_t len)
{
  if (!ctx) return ECR_UNINITIALIZED;
  return tlv_put(&ctx->req, tag, value, len, 1) == TLV_OK ? ECR_OK : ECR_ARGUMENT_INVALID;
}

EXPORT int ecr_setTagToEmpty(ecr_ctx *ctx, unsigned tag)
{
  return ecr_setTag(ctx, tag, (const unsigned char *)"", 0);
}

EXPORT int ecr_addFleetCardProductData(ecr_ctx *ctx, const unsigned char *value, uint32_t len)
{
  return add_to_list(ctx, TAG_CONSTRUCTED_FLEET_LIST, TAG_CONSTRUCTED_FLEET_ITEM, value, len);
}

EXPORT int ecr_addMSPData(ecr_ctx *ctx, const unsigned char *value, uint32_t len)
{
  return add_to_list(ctx, TAG_CONSTRUCTED_MSP_LIST, 0, value, len);
}

/*** The terminal runs the request ***/

static int needs_card(unsigned long long type)
{
  return type == TRANS_SALE || type == TRANS_CASHBACK || type == TRANS_PREAUTH || type == TRANS_REFUND ||
         type == TRANS_PREAUTH_TOPUP || type == TRANS_GIFT_ACTIVATION || type == TRANS_GIFT_BALANCE ||
         type == TRANS_GIFT_TOPUP;
}

static int needs_amount(unsigned long long type)
{
  return type == TRANS_SALE || type == TRANS_CASHBACK || type == TRANS_PREAUTH || type == TRANS_REFUND ||
         type == TRANS_COMPLETION || type == TRANS_PREAUTH_TOPUP || type == TRANS_GIFT_ACTIVATION ||
         type == TRANS_GIFT_TOPUP;
}

static booking *find_booking(ecr_ctx *ctx, const char *number)
{
  for (size_t i = 0; i < ctx->nbatch; i++)
    if (ctx->batch[i].number == strtoul(number, NULL, 10)) return &ctx->batch[i];
  return NULL;
}

void copy_store(tlv_store *dst, tlv_store *src)
{
  tlv_clear(dst);
  for (size_t i = 0; i < src->n; i++) tlv_put(dst, src->items[i].tag, src->items[i].val, src->items[i].len, 1);
}

/* Puts a store's TLV bytes as the value of tag. */
static void put_store(tlv_store *dst, unsigned tag, tlv_store *src)
{
  size_t len;
  unsigned char *bytes = tlv_bytes(src, &len);
  tlv_put(dst, tag, bytes, len, 1);
  free(bytes);
}

static int fail(ecr_ctx *ctx, int status)
{
  set_status(ctx, STATUS_READY_FOR_NEW_TRAN);
  return status;
}

static void put_dcc(tlv_store *d, const currency *cur, unsigned long long amount)
{
  char text[256], a[32], t[32], rate[16], markup[16];
  unsigned long long term = (amount * cur->rate * (10000 + MARKUP) + 50000000) / 100000000;
  put_u(d, TAG_AMOUNT_IN_TERMINAL_CURRENCY, term);
  sprintf(rate, "%u.%04u", cur->rate / 10000, cur->rate % 10000);
  sprintf(markup, "%u.%02u", MARKUP / 100, MARKUP % 100);
  format_amount(amount, a);
  format_amount(term, t);
  put_s(d, TAG_EXCHANGE_RATE, rate);
  put_s(d, TAG_MARKUP, markup);
  snprintf(text, sizeof text, "Marża %s%% ponad kurs referencyjny", markup);
  put_s(d, TAG_MARKUP_TEXT, text);
  snprintf(text, sizeof text, "1 %s = %s PLN + %s%%", cur->label, rate, markup);
  put_s(d, TAG_MARKUP_INFO, text);
  snprintf(text, sizeof text, "Kurs referencyjny %s/PLN %s", cur->label, rate);
  put_s(d, TAG_DCC_RATES_INFO, text);
  snprintf(text, sizeof text, "%s %s = %s PLN", a, cur->label, t);
  put_s(d, TAG_DCC_TEXT_1, text);
  snprintf(text, sizeof text, "Kurs %s PLN, marża %s%%", rate, markup);
  put_s(d, TAG_DCC_TEXT_2, text);
}

/* Fleet card: the card's fleet data and, for each sale item sent, its product name. */
static void put_fleet(tlv_store *d, tlv_item *list, const application *a, const char *mileage)
{
  tlv_store data = {0}, item = {0}, out = {0};
  size_t pos = 0, vlen;
  unsigned tag;
  const unsigned char *val;
  put_u(&data, TAG_FLEET_FLAGS, 1 | (a->cvm == 2 ? 2 : 0));
  put_s(&data, TAG_FLEET_VEHICLE_NR, "0042");
  put_s(&data, TAG_FLEET_DRIVER_NR, "0007");
  if (*mileage) put_s(&data, TAG_FLEET_MILEAGE, mileage);
  put_store(d, TAG_CONSTRUCTED_OUT_FLEET_DATA, &data);
  tlv_put(d, TAG_CONSTRUCTED_FLEET_LIST, "", 0, 1);
  while (tlv_next(list->val, list->len, &pos, &tag, &val, &vlen)) {
    const char *code, *name = NULL;
    tlv_parse(&item, val, vlen, 1);
    code = get_s(&item, TAG_FLEET_ITEM_PRODUCT_CODE);
    for (size_t i = 0; code && i < sizeof fleetProducts / sizeof *fleetProducts; i++)
      if (!strcmp(fleetProducts[i][0], code)) name = fleetProducts[i][1];
    put_u(&out, TAG_FLEET_FLAGS, name != NULL);
    if (name) put_s(&out, TAG_FLEET_PRODUCT_NAMES, name);
    size_t size;
    unsigned char *bytes = tlv_bytes(&out, &size);
    append(d, TAG_CONSTRUCTED_FLEET_LIST, TAG_CONSTRUCTED_FLEET_ITEM, bytes, size);
    free(bytes);
    tlv_clear(&item);
    tlv_clear(&out);
  }
  tlv_clear(&data);
}

static void book(ecr_ctx *ctx, unsigned long long type, booking *orig, int app, const currency *cur, int dcc)
{
  tlv_store *d = &ctx->data;
  unsigned long long amount = 0, cashback = 0, term;
  get_u(d, TAG_AMOUNT, &amount);
  get_u(d, TAG_CASHBACK_AMOUNT, &cashback);
  if (type == TRANS_REVERSAL) {
    memmove(orig, orig + 1, (size_t)(ctx->batch + --ctx->nbatch - orig) * sizeof(booking));
    return;
  }
  if (type == TRANS_PREAUTH_TOPUP) orig->amount += amount;
  if (type == TRANS_PREAUTH_CANCEL || type == TRANS_COMPLETION) orig->open = 0;
  if (type != TRANS_SALE && type != TRANS_CASHBACK && type != TRANS_REFUND && type != TRANS_PREAUTH &&
      type != TRANS_COMPLETION && !(type == TRANS_EV_SALE && amount)) return;
  ctx->batch = realloc(ctx->batch, (ctx->nbatch + 1) * sizeof(booking));
  booking *b = &ctx->batch[ctx->nbatch++];
  memset(b, 0, sizeof *b);
  b->number = ctx->seq;
  b->type = (int)type;
  b->amount = (long long)(amount + cashback) * (type == TRANS_REFUND ? -1 : 1);
  b->termAmount = dcc && get_u(d, TAG_AMOUNT_IN_TERMINAL_CURRENCY, &term) ? (long long)term * (type == TRANS_REFUND ? -1 : 1) : b->amount;
  b->currency = cur->code;
  b->app = app;
  b->dcc = dcc;
  b->open = type == TRANS_PREAUTH;
  snprintf(b->date, sizeof b->date, "%s", get_s(d, TAG_TRANSACTION_DATE));
  snprintf(b->time, sizeof b->time, "%s", get_s(d, TAG_TRANSACTION_TIME));
  snprintf(b->auth, sizeof b->auth, "%s", get_s(d, TAG_AUTHORIZATION_CODE));
}

static int run(ecr_ctx *ctx)
{
  static const unsigned mapped[][2] = {
    { TAG_IN_BLIK_ENTERED_CODE, TAG_BLIK_ENTERED_CODE },
    { TAG_IN_ADDITIONAL_PRINTOUT_DATA, TAG_ADDITIONAL_PRINTOUT_DATA_FROM_ECR },
    { TAG_IN_VARIABLE_SYMBOL, TAG_VARIABLE_SYMBOL }, { TAG_IN_SPECIFIC_SYMBOL, TAG_SPECIFIC_SYMBOL },
    { TAG_IN_CASHIER_LANGUAGE, TAG_MERCHANT_COPY_LANGUAGE },
    { TAG_IN_CARDHOLDER_LANGUAGE, TAG_CLIENT_COPY_LANGUAGE },
  };
  tlv_store *rq = &ctx->req, *d = &ctx->data;
  unsigned long long type, amount = 0;
  char answer[300], text[512], date[11], time_[9], mileage[300] = "";
  int mode = ctx->mode < 0 ? REQUESTS_HANDLE_NONE : ctx->mode;
  int ask = mode == REQUESTS_HANDLE_ALL, askMissing = mode != REQUESTS_HANDLE_NONE;
  int app = 0, hasApp, card, result = RESULT_TRANS_ACCEPTED, dcc = 0, copy = 0;
  booking *orig = NULL;
  const char *s;
  const currency *cur = currency_by_code(985);

  ctx->interrupted = 0;
  tlv_clear(d);
  if (!ctx->link) {
    log_line(cb.devLog, "No link to the terminal");
    put_u(d, TAG_TRANSACTION_RETURN_CODE, RESULT_NO_CONNECTION);
    return ECR_FAIL;
  }
  if (!get_u(rq, TAG_TRANSACTION_TYPE, &type)) return ECR_DATA_MISSING;
  log_line(cb.busLog, "link %s:%u, cash register %s: request of %zu bytes", ctx->linkName, ctx->port,
           ctx->cashRegisterId, tlv_size(rq));
  log_line(cb.devLog, "Transaction of type %llu started", type);
  set_status(ctx, STATUS_IN_PROGRESS);
  if (type == TRANS_RECONCILE) return reconcile(ctx);
  if (type == TRANS_EV_SALE && (!tlv_find(rq, TAG_EV_OPERATION_TYPE) || !tlv_find(rq, TAG_EV_EAN)))
    return fail(ctx, ECR_DATA_MISSING);

  for (size_t i = 0; i < rq->n; i++) {
    unsigned t = rq->items[i].tag;
    if (!(t >= 0xDF01 && t <= 0xDF0B) && t != 0x7F01 && t != 0x7F02)
      tlv_put(d, t, rq->items[i].val, rq->items[i].len, 1);
  }
  for (size_t i = 0; i < sizeof mapped / sizeof *mapped; i++)
    if ((s = get_s(rq, mapped[i][0]))) put_s(d, mapped[i][1], s);
  put_u(d, TAG_REVERSAL_INDICATOR, type == TRANS_REVERSAL ? 3 : 0);

  if (!tlv_find(d, TAG_AMOUNT) && needs_amount(type)) {
    if (!askMissing || !cb.amount) return fail(ctx, ECR_DATA_MISSING);
    set_status(ctx, STATUS_WAITING_FOR_AMOUNT);
    if (!ask_data(cb.amount, "Podaj kwotę transakcji", 1, 12, 1, answer)) goto refused;
    put_s(d, TAG_AMOUNT, answer);
  }
  if (type == TRANS_COMPLETION || type == TRANS_PREAUTH_TOPUP || type == TRANS_PREAUTH_CANCEL) {
    if (!(s = get_s(rq, TAG_TRANSACTION_TO_COMPLETE))) return fail(ctx, ECR_DATA_MISSING);
    orig = find_booking(ctx, s);
    if (!orig || orig->type != TRANS_PREAUTH || !orig->open) goto refused;
    put_u(d, TAG_ORIGINAL_TRANSACTION_TYPE, TRANS_PREAUTH);
    s = get_s(rq, TAG_RELATED_AUTHORIZATION_CODE);
    if (type == TRANS_COMPLETION && !s && askMissing && cb.authCode) {
      set_status(ctx, STATUS_WAITING_FOR_AUTH_CODE);
      if (!ask_data(cb.authCode, "Podaj kod autoryzacji", 6, 6, 0, answer)) goto refused;
      s = answer;
    }
    if (type == TRANS_COMPLETION && s && strcmp(s, orig->auth)) goto refused;
    if (type == TRANS_PREAUTH_CANCEL) put_u(d, TAG_AMOUNT, orig->amount);
  } else if (type == TRANS_REVERSAL) {
    if (!(s = get_s(rq, TAG_TRANSACTION_TO_REVERSE))) return fail(ctx, ECR_DATA_MISSING);
    if (!(orig = find_booking(ctx, s))) goto refused;
    put_u(d, TAG_ORIGINAL_TRANSACTION_TYPE, orig->type);
    put_u(d, TAG_AMOUNT, orig->amount < 0 ? -orig->amount : orig->amount);
  }
  get_u(d, TAG_AMOUNT, &amount);

  if (orig) cur = currency_by_code(orig->currency);
  else if ((s = get_s(rq, TAG_IN_TRANSACTION_CURRENCY))) cur = find_currency(s);
  if (cur->code != 985 && !orig) {
    dcc = 1;
    if (ask && cb.currency) {
      const char *choices[2] = { cur->label, "PLN" };
      uint32_t choice = 0;
      set_status(ctx, STATUS_SELECTING_CURRENCY);
      if (!cb.currency(choices, 2, &choice) || choice > 1) goto interrupted;
      if (choice == 1) {
        amount = (amount * cur->rate + 5000) / 10000;
        put_u(d, TAG_AMOUNT, amount);
        cur = currency_by_code(985);
        dcc = 0;
      }
    }
  }
  if (type == TRANS_CASHBACK && !tlv_find(d, TAG_CASHBACK_AMOUNT)) {
    if (!askMissing || !cb.cashback) return fail(ctx, ECR_DATA_MISSING);
    set_status(ctx, STATUS_WAITING_FOR_CASHBACK);
    if (!ask_data(cb.cashback, "Podaj kwotę wypłaty gotówki", 1, 6, 1, answer)) goto refused;
    put_s(d, TAG_CASHBACK_AMOUNT, answer);
  }

  card = needs_card(type) && !tlv_find(rq, TAG_IN_BLIK_ENTERED_CODE);
  if (needs_card(type) && !card) app = APP_BLIK;
  if (orig) app = orig->app;
  if (card) {
    set_status(ctx, STATUS_WAITING_FOR_CARD);
    if (ask && !ask_yes(cb.waitForCard, "Proszę włożyć lub zbliżyć kartę")) goto interrupted;
    if (ask) {
      char *names[2] = { (char *)apps[0].name, (char *)apps[1].name };
      uint32_t choice = 0;
      set_status(ctx, STATUS_WAITING_FOR_SELECTION);
      if (!ask_select(names, 2, "Wybierz aplikację", &choice)) goto interrupted;
      app = (int)choice;
    }
    if (apps[app].cvm == 1) {
      set_status(ctx, STATUS_WAITING_FOR_PIN);
      if (ask && !ask_yes(cb.waitForPin, "Wprowadź PIN i zatwierdź")) goto interrupted;
    }
  }
  hasApp = card || app == APP_BLIK || orig;
  if (tlv_find(rq, TAG_CONSTRUCTED_FLEET_LIST) && hasApp && ask) {
    set_status(ctx, STATUS_WAITING_FOR_USER_ACTION);
    if (!ask_user_data("Podaj przebieg pojazdu", 1, 7, mileage)) goto refused;
  }
  if (ask && amount) {
    char a[32];
    format_amount((long long)amount, a);
    snprintf(text, sizeof text, "Potwierdź kwotę: %s %s", a, cur->label);
    if (!ask_yes(cb.yesNo, text)) goto interrupted;
  }
  if (card && apps[app].cvm == 2) {
    set_status(ctx, STATUS_WAITING_FOR_SINGATURE);
    if (ask && !ask_yes(cb.signature, "Czy podpis klienta jest zgodny?")) goto interrupted;
  }

  set_status(ctx, STATUS_WAITING_FOR_HOST);
  log_tlv("request", rq);
  today(date, time_);
  put_u(d, TAG_TRANSACTION_NUMBER, ++ctx->seq);
  put_u(d, TAG_TRANSACTION_TYPE, type);
  put_s(d, TAG_TRANSACTION_DATE, date);
  put_s(d, TAG_TRANSACTION_TIME, time_);
  put_s(d, TAG_TID, TID);
  put_s(d, TAG_MID, MID);
  put_s(d, TAG_TERMINAL_ADDRESS_1, terminalAddress[0]);
  put_s(d, TAG_TERMINAL_ADDRESS_2, terminalAddress[1]);
  put_s(d, TAG_TERMINAL_ADDRESS_3, terminalAddress[2]);
  put_u(d, TAG_TERMINAL_CURRENCY, 985);
  put_u(d, TAG_TRANSACTION_CURRENCY, cur->code);
  put_s(d, TAG_CURRENCY_EXPONENT, "2");
  snprintf(text, sizeof text, "%u:%llu", ctx->seq, amount);
  snprintf(answer, sizeof answer, "%06llu", hash(text) % 1000000);
  put_s(d, TAG_AUTHORIZATION_CODE, answer);
  if (hasApp) {
    const application *a = &apps[app];
    put_s(d, TAG_CARDSET_NAME, a->cardset);
    put_s(d, TAG_APP_LABEL, a->name);
    put_u(d, TAG_USED_READER, a->reader);
    put_u(d, TAG_AUTHORIZATION_TYPE, 1);
    put_u(d, TAG_AUTHORIZATION_METHOD, a->cvm);
    if (a->aid) {
      put_u(d, TAG_ATC, ++ctx->atc);
      snprintf(text, sizeof text, "%u:%llu:%u", ctx->seq, amount, ctx->atc);
      snprintf(answer, sizeof answer, "%016llX", hash(text));
      put_s(d, TAG_AC, answer);
      put_s(d, TAG_AID, a->aid);
      put_s(d, TAG_MASKED_PAN, a->pan);
      put_s(d, TAG_MASKED_PAN_FOR_CUSTOMER, a->panForCustomer);
      put_s(d, TAG_CARD_EXPIRY_DATE, a->expiry);
      put_s(d, TAG_TVR, amount > OFFLINE_LIMIT ? "0000008000" : "0000000000");
      put_s(d, TAG_TSI, "E800");
      put_u(d, TAG_AOSA, amount < OFFLINE_LIMIT ? OFFLINE_LIMIT - amount : 0);
      if (tlv_find(rq, TAG_IN_REQUEST_TOKEN)) {
        snprintf(answer, sizeof answer, "%016llX", hash(a->pan));
        put_s(d, TAG_CARD_TOKEN, answer);
      }
    } else {
      snprintf(text, sizeof text, "%s:%u", get_s(rq, TAG_IN_BLIK_ENTERED_CODE), ctx->seq);
      put_u(d, TAG_BLIK_REFERENCE_CODE, hash(text) % 1000000000);
    }
  }
  if (tlv_find(rq, TAG_TRANSACTION_REFERENCE_NUMBER)) {
    snprintf(answer, sizeof answer, "%.4s%.2s%.2s%06u", date, date + 5, date + 8, ctx->seq);
    put_s(d, TAG_REFERENCE_NUMBER, answer);
    put_s(d, TAG_TRANSACTION_REFERENCE_NUMBER, answer);
  }
  if (dcc) put_dcc(d, cur, amount);
  if (tlv_find(rq, TAG_CONSTRUCTED_FLEET_LIST) && hasApp)
    put_fleet(d, tlv_find(rq, TAG_CONSTRUCTED_FLEET_LIST), &apps[app], mileage);
  if (tlv_find(rq, TAG_CONSTRUCTED_MSP_LIST)) {
    tlv_item *msp = tlv_find(rq, TAG_CONSTRUCTED_MSP_LIST);
    char *h = hex(msp->val, msp->len);
    put_s(d, TAG_MSP_DATA, h);
    free(h);
  }
  if (type == TRANS_EV_SALE) {
    unsigned long long opType = 0;
    get_u(rq, TAG_EV_OPERATION_TYPE, &opType);
    snprintf(text, sizeof text, "%llu:%s:%u", opType, get_s(rq, TAG_EV_EAN), ctx->seq);
    put_u(d, TAG_EV_OP_ID, ctx->seq);
    snprintf(answer, sizeof answer, "%010llu", hash(text) % 10000000000ULL);
    put_s(d, TAG_EV_COUPON_SERIAL_NUMBER, answer);
    snprintf(answer, sizeof answer, "%012llu", (hash(text) >> 8) % 1000000000000ULL);
    put_s(d, TAG_EV_COUPON_CODE, answer);
    snprintf(text, sizeof text, "%s%s", get_s(rq, TAG_EV_EAN), answer);
    put_s(d, TAG_EV_BARCODE, text);
  }
  log_tlv("answer", d);
  goto done;

refused:
  result = RESULT_TRANS_REFUSED;
done:
  card = needs_card(type) && !tlv_find(rq, TAG_IN_BLIK_ENTERED_CODE);
  put_u(d, TAG_TRANSACTION_RETURN_CODE, result);
  put_u(d, TAG_EMV_CRYPTOGRAM_TYPE, result == RESULT_TRANS_ACCEPTED ? 1 : 0);
  if (ask && cb.copy) {
    set_status(ctx, STATUS_WAITING_FOR_COPY);
    copy = ask_yes(cb.copy, "Wydrukować kopię dla klienta?");
  }
  put_u(d, TAG_PRINTING_INDICATOR, copy);
  if (ask) tell(cb.okScreen, result == RESULT_TRANS_ACCEPTED ? "Transakcja zaakceptowana" : "Transakcja odrzucona");
  if (ask) tell(cb.promptScreen, "Dziękujemy, zapraszamy ponownie");
  if (card) {
    set_status(ctx, STATUS_WAITING_FOR_CARD_REMOVAL);
    if (ask) tell(cb.cardRemoval, "Proszę wyjąć kartę");
  }
  if (result == RESULT_TRANS_ACCEPTED) book(ctx, type, orig, app, cur, dcc);
  log_line(cb.devLog, "Transaction finished with result %d", result);
  copy_store(&ctx->last, d);
  ctx->haveLast = 1;
  tlv_clear(rq);
  set_status(ctx, STATUS_READY_FOR_NEW_TRAN);
  return ECR_OK;

interrupted:
  put_u(d, TAG_TRANSACTION_RETURN_CODE, RESULT_TRANS_INTERRUPTED_BY_USER);
  log_line(cb.devLog, "Transaction interrupted by the user");
  ctx->interrupted = 1;
  set_status(ctx, STATUS_WAITING_FOR_USER_ACTION);
  return ECR_CANCEL;
}

EXPORT int ecr_startTransaction(ecr_ctx *ctx)
{
  if (!ctx) return ECR_UNINITIALIZED;
  return (int)(ctx->lastReturnCode = run(ctx));
}

EXPORT int ecr_startEvoucherTransaction(ecr_ctx *ctx)
{
  if (!ctx) return ECR_UNINITIALIZED;
  put_u(&ctx->req, TAG_TRANSACTION_TYPE, TRANS_EV_SALE);
  return (int)(ctx->lastReturnCode = run(ctx));
}

EXPORT int ecr_continueTransaction(ecr_ctx *ctx)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->interrupted) return (int)(ctx->lastReturnCode = ECR_FAIL);
  return (int)(ctx->lastReturnCode = run(ctx));
}

EXPORT int ecr_cancelTransaction(ecr_ctx *ctx)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->interrupted) return (int)(ctx->lastReturnCode = ECR_FAIL);
  ctx->interrupted = 0;
  tlv_clear(&ctx->req);
  log_line(cb.devLog, "Transaction cancelled");
  set_status(ctx, STATUS_READY_FOR_NEW_TRAN);
  return (int)(ctx->lastReturnCode = ECR_OK);
}

EXPORT int ecr_getLastTransactionData(ecr_ctx *ctx)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->haveLast) return ECR_DATA_MISSING;
  copy_store(&ctx->data, &ctx->last);
  return ECR_OK;
}

EXPORT int ecr_getLastReturnCode(ecr_ctx *ctx, uint32_t *code)
{
  if (!ctx) return ECR_UNINITIALIZED;
  *code = ctx->lastReturnCode;
  return ECR_OK;
}

/*** Readers: the read-back data ***/

static int read_text(ecr_ctx *ctx, unsigned tag, char *out)
{
  if (!ctx) return ECR_UNINITIALIZED;
  const char *s = get_s(&ctx->data, tag);
  if (!s) return ECR_DATA_MISSING;
  strcpy(out, s);
  return ECR_OK;
}

static int read_number(ecr_ctx *ctx, unsigned tag, unsigned long long *value)
{
  if (!ctx) return ECR_UNINITIALIZED;
  return get_u(&ctx->data, tag, value) ? ECR_OK : ECR_DATA_MISSING;
}

static int read_int(ecr_ctx *ctx, unsigned tag, int32_t *out)
{
  unsigned long long v;
  int r = read_number(ctx, tag, &v);
  if (r == ECR_OK) *out = (int32_t)v;
  return r;
}

static int read_bit(ecr_ctx *ctx, unsigned tag, unsigned bit, bool32 *out)
{
  unsigned long long v;
  int r = read_number(ctx, tag, &v);
  if (r == ECR_OK) *out = (v & bit) != 0;
  return r;
}

/* Copies a value into a caller's buffer of *len bytes (code page 1250 when text is 1). */
int read_bytes(const char *value, size_t vlen, unsigned char *out, size_t *len, int text)
{
  char converted[1024];
  if (!value) return ECR_DATA_MISSING;
  if (text) {
    to_cp1250(value, converted, sizeof converted);
    value = converted;
    vlen = strlen(converted);
  }
  if (!out || !len || vlen > *len) return ECR_ARGUMENT_INVALID;
  memcpy(out, value, vlen);
  *len = vlen;
  return ECR_OK;
}

static int read_label(ecr_ctx *ctx, unsigned tag, char *out)
{
  unsigned long long code;
  int r = read_number(ctx, tag, &code);
  if (r != ECR_OK) return r;
  const currency *c = currency_by_code((int)code);
  if (!c) return ECR_DATA_MISSING;
  strcpy(out, c->label);
  return ECR_OK;
}

#define TEXT_READER(name, tag) EXPORT int name(ecr_ctx *ctx, char *out) { return read_text(ctx, tag, out); }
#define INT_READER(name, tag) EXPORT int name(ecr_ctx *ctx, int32_t *out) { return read_int(ctx, tag, out); }

TEXT_READER(ecr_readTransactionNumber, TAG_TRANSACTION_NUMBER)
TEXT_READER(ecr_readTransactionDate, TAG_TRANSACTION_DATE)
TEXT_READER(ecr_readTransactionTime, TAG_TRANSACTION_TIME)
TEXT_READER(ecr_readTransactionCryptogram, TAG_AC)
TEXT_READER(ecr_readTransactionCounter, TAG_ATC)
TEXT_READER(ecr_readTransactionTvr, TAG_TVR)
TEXT_READER(ecr_readTransactionTsi, TAG_TSI)
TEXT_READER(ecr_readTransactionAid, TAG_AID)
TEXT_READER(ecr_readTransactionAmount, TAG_AMOUNT)
TEXT_READER(ecr_readTransactionAmountInTerminalCurrency, TAG_AMOUNT_IN_TERMINAL_CURRENCY)
TEXT_READER(ecr_readTransactionCashback, TAG_CASHBACK_AMOUNT)
TEXT_READER(ecr_readTransactionAmountOfTip, TAG_AMOUNT_OF_TIP)
TEXT_READER(ecr_readAdditionalPrintoutData, TAG_ADDITIONAL_PRINTOUT_DATA_FROM_ECR)
TEXT_READER(ecr_readTransactionMultiMCCData, 0xDF1D)
TEXT_READER(ecr_readTransactionCardsetName, TAG_CARDSET_NAME)
TEXT_READER(ecr_readTransactionVariableSymbol, TAG_VARIABLE_SYMBOL)
TEXT_READER(ecr_readTransactionSpecificSymbol, TAG_SPECIFIC_SYMBOL)
TEXT_READER(ecr_readMerchantCopyLanguage, TAG_MERCHANT_COPY_LANGUAGE)
TEXT_READER(ecr_readClientCopyLanguage, TAG_CLIENT_COPY_LANGUAGE)
TEXT_READER(ecr_readTransactionMarkup, TAG_MARKUP)
TEXT_READER(ecr_readTransactionMarkupText, TAG_MARKUP_TEXT)
TEXT_READER(ecr_readTransactionMarkupInfo, TAG_MARKUP_INFO)
TEXT_READER(ecr_readTransactionDccRatesInfo, TAG_DCC_RATES_INFO)
TEXT_READER(ecr_readTransactionExchangeRate, TAG_EXCHANGE_RATE)
TEXT_READER(ecr_readTransactionDccText1, TAG_DCC_TEXT_1)
TEXT_READER(ecr_readTransactionDccText2, TAG_DCC_TEXT_2)
TEXT_READER(ecr_readMSPData, TAG_MSP_DATA)
TEXT_READER(ecr_readAosa, TAG_AOSA)
TEXT_READER(ecr_readCardToken, TAG_CARD_TOKEN)
TEXT_READER(ecr_readReferenceNumber, TAG_REFERENCE_NUMBER)
INT_READER(ecr_readTransactionResult, TAG_TRANSACTION_RETURN_CODE)
INT_READER(ecr_readTransactionType, TAG_TRANSACTION_TYPE)
INT_READER(ecr_readOriginalTransactionType, TAG_ORIGINAL_TRANSACTION_TYPE)
INT_READER(ecr_readUsedCardReaderType, TAG_USED_READER)
INT_READER(ecr_readAuthorizationType, TAG_AUTHORIZATION_TYPE)
INT_READER(ecr_readAuthorizationMethod, TAG_AUTHORIZATION_METHOD)
INT_READER(ecr_readEmvCryptogramType, TAG_EMV_CRYPTOGRAM_TYPE)
INT_READER(ecr_readBatchStatus, TAG_BATCH_STATUS)

EXPORT int ecr_readTransactionCurrencyLabel(ecr_ctx *ctx, char *out) { return read_label(ctx, TAG_TRANSACTION_CURRENCY, out); }
EXPORT int ecr_readTerminalCurrencyLabel(ecr_ctx *ctx, char *out) { return read_label(ctx, TAG_TERMINAL_CURRENCY, out); }
EXPORT int ecr_readIfTerminalMadePrinout(ecr_ctx *ctx, bool32 *out) { return read_bit(ctx, TAG_PRINTING_INDICATOR, 1, out); }
EXPORT int ecr_readIfTransactionWasReversal(ecr_ctx *ctx, bool32 *out) { return read_bit(ctx, TAG_REVERSAL_INDICATOR, 1, out); }
EXPORT int ecr_readIfReversalWasManual(ecr_ctx *ctx, bool32 *out) { return read_bit(ctx, TAG_REVERSAL_INDICATOR, 2, out); }

static int read_currency_code(ecr_ctx *ctx, unsigned tag, int16_t *out)
{
  unsigned long long v;
  int r = read_number(ctx, tag, &v);
  if (r == ECR_OK) *out = (int16_t)v;
  return r;
}

EXPORT int ecr_readTransactionCurrencyCode(ecr_ctx *ctx, int16_t *out) { return read_currency_code(ctx, TAG_TRANSACTION_CURRENCY, out); }
EXPORT int ecr_readTerminalCurrencyCode(ecr_ctx *ctx, int16_t *out) { return read_currency_code(ctx, TAG_TERMINAL_CURRENCY, out); }

EXPORT int ecr_readCurrencyExponent(ecr_ctx *ctx, char *exponent)
{
  if (!ctx) return ECR_UNINITIALIZED;
  const char *s = get_s(&ctx->data, TAG_CURRENCY_EXPONENT);
  if (!s) return ECR_DATA_MISSING;
  *exponent = s[0];
  return ECR_OK;
}

EXPORT int ecr_readIfMultilanguagePrintoutIsRequired(ecr_ctx *ctx, bool32 *out)
{
  if (!ctx) return ECR_UNINITIALIZED;
  const char *merchant = get_s(&ctx->data, TAG_MERCHANT_COPY_LANGUAGE), *client = get_s(&ctx->data, TAG_CLIENT_COPY_LANGUAGE);
  if (!merchant && !client) return ECR_DATA_MISSING;
  *out = !merchant || !client || strcmp(merchant, client) != 0;
  return ECR_OK;
}

EXPORT int ecr_readTag(ecr_ctx *ctx, unsigned tag, unsigned char *value, size_t *len)
{
  if (!ctx) return ECR_UNINITIALIZED;
  tlv_item *it = tlv_find(&ctx->data, tag);
  return read_bytes(it ? (const char *)it->val : NULL, it ? it->len : 0, value, len, 0);
}

EXPORT int ecr_readResultTags(ecr_ctx *ctx, unsigned char *buffer, size_t *len)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->data.n) return ECR_DATA_MISSING;
  return tlv_write(&ctx->data, buffer, len) == TLV_OK ? ECR_OK : ECR_ARGUMENT_INVALID;
}

/* Fleet card readers: the fleet data (0x7F02) and the product items (0x7F01) of the read-back. */
static int fleet_data(ecr_ctx *ctx, tlv_store *out)
{
  if (!ctx) return ECR_UNINITIALIZED;
  tlv_item *it = tlv_find(&ctx->data, TAG_CONSTRUCTED_OUT_FLEET_DATA);
  if (!it) return ECR_DATA_MISSING;
  tlv_parse(out, it->val, it->len, 1);
  return ECR_OK;
}

EXPORT int ecr_readFleetCardData(ecr_ctx *ctx, unsigned tag, unsigned char *value, size_t *len)
{
  tlv_store data = {0};
  int r = fleet_data(ctx, &data);
  if (r == ECR_OK) {
    tlv_item *it = tlv_find(&data, tag);
    r = read_bytes(it ? (const char *)it->val : NULL, it ? it->len : 0, value, len, 0);
  }
  tlv_clear(&data);
  return r;
}

static int fleet_flag(ecr_ctx *ctx, unsigned bit, bool32 *out)
{
  tlv_store data = {0};
  unsigned long long flags = 0;
  int r = fleet_data(ctx, &data);
  if (r == ECR_OK) {
    get_u(&data, TAG_FLEET_FLAGS, &flags);
    *out = (flags & bit) != 0;
  }
  tlv_clear(&data);
  return r;
}

EXPORT int ecr_readIfIsFleetCardIndicator(ecr_ctx *ctx, bool32 *out) { return fleet_flag(ctx, 1, out); }
EXPORT int ecr_readIfIsFleetCardSignature(ecr_ctx *ctx, bool32 *out) { return fleet_flag(ctx, 2, out); }
EXPORT int ecr_readIfIsFleetCardWithoutAmountOnCustomerCopy(ecr_ctx *ctx, bool32 *out) { return fleet_flag(ctx, 4, out); }

/* The index-th product item of the read-back (from 0), or NULL. */
static int fleet_product(ecr_ctx *ctx, uint32_t index, const unsigned char **val, size_t *vlen)
{
  tlv_item *list = tlv_find(&ctx->data, TAG_CONSTRUCTED_FLEET_LIST);
  size_t pos = 0;
  unsigned tag;
  for (uint32_t i = 0; list && tlv_next(list->val, list->len, &pos, &tag, val, vlen); i++)
    if (i == index) return 1;
  return 0;
}

EXPORT int ecr_readFleetCardProductData(ecr_ctx *ctx, uint32_t index, unsigned char *value, size_t *len)
{
  const unsigned char *val;
  size_t vlen;
  if (!ctx) return ECR_UNINITIALIZED;
  if (!fleet_product(ctx, index, &val, &vlen)) return ECR_DATA_MISSING;
  return read_bytes((const char *)val, vlen, value, len, 0);
}

EXPORT int ecr_readFleetCardProductName(ecr_ctx *ctx, const char *productId, char *out)
{
  const unsigned char *val;
  size_t vlen;
  const char *name = NULL;
  if (!ctx) return ECR_UNINITIALIZED;
  for (size_t i = 0; productId && i < sizeof fleetProducts / sizeof *fleetProducts; i++)
    if (!strcmp(fleetProducts[i][0], productId)) name = fleetProducts[i][1];
  for (uint32_t i = 0; name && fleet_product(ctx, i, &val, &vlen); i++) {
    tlv_store item = {0};
    tlv_parse(&item, val, vlen, 1);
    const char *sent = get_s(&item, TAG_FLEET_PRODUCT_NAMES);
    int found = sent && !strcmp(sent, name);
    tlv_clear(&item);
    if (found) {
      strcpy(out, name);
      return ECR_OK;
    }
  }
  return ECR_DATA_MISSING;
}

/*** Terminal information and status, raw exchange, screen and updater extensions, standby ***/

EXPORT int ecr_readTerminalInformationData(ecr_ctx *ctx)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->link) return ECR_FAIL;
  tlv_clear(&ctx->data);
  put_s(&ctx->data, TAG_TID, TID);
  put_s(&ctx->data, TAG_MID, MID);
  put_s(&ctx->data, TAG_TERMINAL_ADDRESS_1, terminalAddress[0]);
  put_s(&ctx->data, TAG_TERMINAL_ADDRESS_2, terminalAddress[1]);
  put_s(&ctx->data, TAG_TERMINAL_ADDRESS_3, terminalAddress[2]);
  put_u(&ctx->data, TAG_TERMINAL_CURRENCY, 985);
  put_s(&ctx->data, TAG_CURRENCY_EXPONENT, "2");
  return ECR_OK;
}

EXPORT int ecr_readTerminalId(ecr_ctx *ctx, unsigned char *tid, size_t *len)
{
  return ctx ? read_bytes(get_s(&ctx->data, TAG_TID), 0, tid, len, 1) : ECR_UNINITIALIZED;
}

EXPORT int ecr_readMerchantId(ecr_ctx *ctx, unsigned char *mid, size_t *len)
{
  return ctx ? read_bytes(get_s(&ctx->data, TAG_MID), 0, mid, len, 1) : ECR_UNINITIALIZED;
}

EXPORT int ecr_readTerminalAddress(ecr_ctx *ctx, unsigned char *line1, size_t *len1, unsigned char *line2,
                                   size_t *len2, unsigned char *line3, size_t *len3)
{
  if (!ctx) return ECR_UNINITIALIZED;
  int r = read_bytes(get_s(&ctx->data, TAG_TERMINAL_ADDRESS_1), 0, line1, len1, 1);
  if (r == ECR_OK) r = read_bytes(get_s(&ctx->data, TAG_TERMINAL_ADDRESS_2), 0, line2, len2, 1);
  if (r == ECR_OK) r = read_bytes(get_s(&ctx->data, TAG_TERMINAL_ADDRESS_3), 0, line3, len3, 1);
  return r;
}

EXPORT int ecr_getTerminalStatus(ecr_ctx *ctx)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->link) return ECR_FAIL;
  ctx->known = ctx->status;
  return ECR_OK;
}

EXPORT int ecr_readTerminalStatus(ecr_ctx *ctx, int32_t *status)
{
  if (!ctx) return ECR_UNINITIALIZED;
  *status = ctx->known;
  return ECR_OK;
}

/* No threads: the change is the one the last run left since the status was last told. */
EXPORT int ecr_waitForStatusChange(ecr_ctx *ctx)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->link) return ECR_FAIL;
  if (ctx->status == ctx->known) return ECR_TIMEOUT;
  ctx->known = ctx->status;
  return ECR_OK;
}

/* The request bytes are TLV, run like a request; the answer is the read-back data as TLV. */
EXPORT int ecr_cmdExchange(ecr_ctx *ctx, const unsigned char *request, size_t requestSize,
                           unsigned char *response, size_t *responseSize)
{
  tlv_store parsed = {0};
  if (!ctx) return ECR_UNINITIALIZED;
  if (tlv_parse(&parsed, request, requestSize, 1) != TLV_OK) {
    tlv_clear(&parsed);
    return ECR_ARGUMENT_INVALID;
  }
  tlv_clear(&ctx->req);
  ctx->req = parsed;
  int r = run(ctx);
  ctx->lastReturnCode = (uint32_t)r;
  if (tlv_write(&ctx->data, response, responseSize) != TLV_OK) return ECR_ARGUMENT_INVALID;
  return r;
}

EXPORT int ecr_guiExtensionGetInput(ecr_ctx *ctx, int type, int maskingMode, int textIndex, uint32_t minimumLength,
                                    uint32_t maximumLength, uint32_t timeout, const char *preEntered, char *input)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->link) return ECR_FAIL;
  size_t len = preEntered ? strlen(preEntered) : 0;
  if (!input || len < minimumLength || len > maximumLength) return ECR_ARGUMENT_INVALID;
  strcpy(input, preEntered ? preEntered : "");
  return ECR_OK;
}

EXPORT int ecr_guiExtensionSetOutput(ecr_ctx *ctx, int messageIndex, int messageType, uint32_t timeout, int messageMode)
{
  static const char *messages[] = { "Nieprawidłowy kod", "Kod poprawny" };
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->link) return ECR_FAIL;
  if (messageIndex < 0 || messageIndex > 1) return ECR_ARGUMENT_INVALID;
  log_line(cb.devLog, "Ekran: %s (%s, %u ms)", messages[messageIndex], messageType == 1 ? "akceptacja" : "odmowa", timeout);
  return ECR_OK;
}

static int version(ecr_ctx *ctx, const char *text, char *out, uint32_t size)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->link) return ECR_FAIL;
  if (!out || strlen(text) >= size) return ECR_ARGUMENT_INVALID;
  strcpy(out, text);
  return ECR_OK;
}

EXPORT int ecr_updaterExtensionGetApplicationsVersions(ecr_ctx *ctx, char *versions, uint32_t size)
{
  return version(ctx, "PAYMENT 3.12.0;EMV 2.4.1;CTLS 1.9.7", versions, size);
}

EXPORT int ecr_updaterExtensionGetOSVersion(ecr_ctx *ctx, char *out, uint32_t size)
{
  return version(ctx, "TERMINAL OS 9.1.4", out, size);
}

EXPORT int ecr_setStandby(ecr_ctx *ctx, const char *timeout)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!is_digits(timeout)) return ECR_ARGUMENT_INVALID;
  log_line(cb.devLog, "Standby after %s s", timeout);
  return ECR_OK;
}
