/* Stand-in library: printouts (pr_*). A printout context holds numbered lines in code page 1250,
 * built from the terminal's read-back data, report, batch or analysis at the moment of the call.
 * Labels come from a phrase table indexed by pr_Dictionary (src/Enums.cs). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "stub.h"

enum { pr_ok, pr_error, pr_noMoreLines };
enum { SIZE_NORMAL, SIZE_SMALL, SIZE_BIG };
enum { LINE_TEXT, LINE_PICTURE };
enum { PIC_NONE, PIC_LOGO, PIC_BARCODE, PIC_QRCODE };
enum { FONT_NORMAL, FONT_BOLD };
enum { PHRASE_SALE, PHRASE_CASHBACK, PHRASE_PREAUTH, PHRASE_COMPLETION, PHRASE_REFUND, PHRASE_REVERSAL,
       PHRASE_EVOUCHER, PHRASE_TRANSACTION, PHRASE_AMOUNT, PHRASE_CARD, PHRASE_NUMBER, PHRASE_DATE,
       PHRASE_AUTH_CODE, PHRASE_TID, PHRASE_MID, PHRASE_SIGNATURE, PHRASE_SIGNATURE_VERIFIED,
       PHRASE_PIN_VERIFIED, PHRASE_MERCHANT_COPY, PHRASE_CUSTOMER_COPY, PHRASE_ACCEPTED, PHRASE_REFUSED,
       PHRASE_TOTAL, PHRASE_BATCH, PHRASE_EXCHANGE_RATE, PHRASE_MARKUP, PHRASE_NONFISCAL, PHRASE_COUNT };
enum { FISCAL_AMOUNT, FISCAL_CARD, FISCAL_NUMBER, FISCAL_DATE, FISCAL_COUNT };
enum { KIND_CLOSING = 1, KIND_DCC, KIND_SUMMARY, KIND_ANALYSIS };

typedef struct {
  uint32_t lineNumber;
  char text[65];
  int32_t size, background, lineType, picType, fontType;
} pr_Line;

typedef struct { uint32_t lineId, lineLen; } EcrFiscalFormatLine;

typedef struct pr_ctx {
  pr_Line *lines;
  size_t n, next;
  unsigned len[3];
  int started;
  char logo[128], barcode[128], qrcode[256];
} pr_ctx;

static const char *defaults[PHRASE_COUNT] = {
  "SPRZEDAŻ", "SPRZEDAŻ Z WYPŁATĄ", "PREAUTORYZACJA", "DOKOŃCZENIE", "ZWROT", "ANULOWANIE",
  "E-VOUCHER", "TRANSAKCJA", "KWOTA", "KARTA", "NR TRANSAKCJI", "DATA", "KOD AUTORYZACJI",
  "TERMINAL", "AKCEPTANT", "PODPIS KLIENTA", "PODPIS ZWERYFIKOWANY", "PIN ZWERYFIKOWANY",
  "KOPIA DLA AKCEPTANTA", "KOPIA DLA KLIENTA", "ZAAKCEPTOWANA", "ODRZUCONA", "RAZEM", "PACZKA",
  "KURS", "MARŻA", "WYDRUK NIEFISKALNY",
};
static char *phrases[PHRASE_COUNT];
static char *languagePath;
static int hideAddress, signatureVerified;
static EcrFiscalFormatLine fiscal[FISCAL_COUNT] = { { 1, 0 }, { 2, 0 }, { 3, 0 }, { 4, 0 } };

static const char *phrase(int id)
{
  return phrases[id] ? phrases[id] : defaults[id];
}

static void set_phrase(int id, const char *text)
{
  free(phrases[id]);
  phrases[id] = strdup(text);
}

static void reset(pr_ctx *p)
{
  free(p->lines);
  p->lines = NULL;
  p->n = p->next = 0;
  p->started = 0;
  p->logo[0] = p->barcode[0] = p->qrcode[0] = 0;
}

static void add(pr_ctx *p, const char *utf8, int size, int font, int bg, int pic)
{
  char text[1024];
  to_cp1250(utf8, text, sizeof text);
  if (strlen(text) > p->len[size]) text[p->len[size]] = 0;
  p->lines = realloc(p->lines, (p->n + 1) * sizeof(pr_Line));
  pr_Line *l = &p->lines[p->n++];
  memset(l, 0, sizeof *l);
  l->lineNumber = (uint32_t)p->n;
  strcpy(l->text, text);
  l->size = size;
  l->fontType = font;
  l->background = bg;
  l->lineType = pic ? LINE_PICTURE : LINE_TEXT;
  l->picType = pic;
}

/* Cuts UTF-8 text to chars characters. */
static void cut_chars(char *utf8, size_t chars)
{
  for (char *c = utf8; *c; c++)
    if ((*c & 0xC0) != 0x80 && chars-- == 0) {
      *c = 0;
      return;
    }
}

static void text(pr_ctx *p, const char *utf8)
{
  add(p, utf8, SIZE_NORMAL, FONT_NORMAL, 0, PIC_NONE);
}

/* "LABEL: value" */
static void pair(pr_ctx *p, int id, const char *value)
{
  char line[512];
  snprintf(line, sizeof line, "%s: %s", phrase(id), value);
  text(p, line);
}

static void money(tlv_store *d, unsigned tag, char *out)
{
  const char *amount = get_s(d, tag);
  unsigned long long code = 985;
  get_u(d, TAG_TRANSACTION_CURRENCY, &code);
  const currency *c = tag == TAG_AMOUNT_IN_TERMINAL_CURRENCY ? NULL : currency_by_code((int)code);
  format_amount(amount ? strtoll(amount, NULL, 10) : 0, out);
  strcat(out, c ? " " : " PLN");
  if (c) strcat(out, c->label);
}

static const char *or_empty(const char *s)
{
  return s ? s : "";
}

static int type_phrase(tlv_store *d)
{
  unsigned long long type = 99;
  get_u(d, TAG_TRANSACTION_TYPE, &type);
  switch (type) {
  case TRANS_SALE: return PHRASE_SALE;
  case TRANS_CASHBACK: return PHRASE_CASHBACK;
  case TRANS_PREAUTH: return PHRASE_PREAUTH;
  case TRANS_COMPLETION: return PHRASE_COMPLETION;
  case TRANS_REFUND: return PHRASE_REFUND;
  case TRANS_REVERSAL: return PHRASE_REVERSAL;
  case TRANS_EV_SALE: return PHRASE_EVOUCHER;
  default: return PHRASE_TRANSACTION;
  }
}

static void header(pr_ctx *p, tlv_store *d)
{
  for (int i = 0; i < 3 && !hideAddress; i++) text(p, terminalAddress[i]);
  pair(p, PHRASE_TID, or_empty(get_s(d, TAG_TID)));
  pair(p, PHRASE_MID, or_empty(get_s(d, TAG_MID)));
}

static void card(tlv_store *d, bool32 customer, char *out)
{
  sprintf(out, "%s %s", or_empty(get_s(d, TAG_CARDSET_NAME)),
          or_empty(get_s(d, customer ? TAG_MASKED_PAN_FOR_CUSTOMER : TAG_MASKED_PAN)));
}

static void date(tlv_store *d, char *out)
{
  sprintf(out, "%s %s", or_empty(get_s(d, TAG_TRANSACTION_DATE)), or_empty(get_s(d, TAG_TRANSACTION_TIME)));
}

static void copy_line(pr_ctx *p, bool32 customer)
{
  add(p, phrase(customer ? PHRASE_CUSTOMER_COPY : PHRASE_MERCHANT_COPY), SIZE_SMALL, FONT_NORMAL, 0, PIC_NONE);
}

EXPORT int pr_initPrintoutCtx(pr_ctx **ctx)
{
  *ctx = calloc(1, sizeof(pr_ctx));
  if (!*ctx) return pr_error;
  (*ctx)->len[SIZE_NORMAL] = 40;
  (*ctx)->len[SIZE_SMALL] = 56;
  (*ctx)->len[SIZE_BIG] = 20;
  return pr_ok;
}

EXPORT void pr_cleanPrintoutCtx(pr_ctx **ctx)
{
  if (*ctx) reset(*ctx);
  free(*ctx);
  *ctx = NULL;
}

static int set_len(pr_ctx *p, int size, uint32_t len)
{
  if (!p || len == 0 || len > 64) return pr_error;
  p->len[size] = len;
  return pr_ok;
}

EXPORT int pr_setNormalLineLen(pr_ctx *p, uint32_t len) { return set_len(p, SIZE_NORMAL, len); }
EXPORT int pr_setSmallLineLen(pr_ctx *p, uint32_t len) { return set_len(p, SIZE_SMALL, len); }
EXPORT int pr_setBigLineLen(pr_ctx *p, uint32_t len) { return set_len(p, SIZE_BIG, len); }

EXPORT void pr_setDictionaryPhrase(int id, const char *text_)
{
  if (id >= 0 && id < PHRASE_COUNT && text_) set_phrase(id, text_);
}

EXPORT int pr_setupDictionary(const int *ids, uint32_t idsCount, const char **texts, uint32_t textsCount)
{
  if (!ids || !texts || idsCount != textsCount) return pr_error;
  for (uint32_t i = 0; i < idsCount; i++)
    if (ids[i] < 0 || ids[i] >= PHRASE_COUNT || !texts[i]) return pr_error;
  for (uint32_t i = 0; i < idsCount; i++) set_phrase(ids[i], texts[i]);
  return pr_ok;
}

EXPORT void pr_setLanguageFilesDefaultPath(const char *path)
{
  free(languagePath);
  languagePath = path ? strdup(path) : NULL;
}

/* Lines "id=text"; a relative name is under the path set by pr_setLanguageFilesDefaultPath. */
EXPORT int pr_setupDictionaryFromFile(const char *filename)
{
  char path[4096], line[1024];
  if (!filename) return pr_error;
  if (filename[0] != '/' && languagePath) snprintf(path, sizeof path, "%s/%s", languagePath, filename);
  else snprintf(path, sizeof path, "%s", filename);
  FILE *f = fopen(path, "r");
  if (!f) return pr_error;
  while (fgets(line, sizeof line, f)) {
    char *eq = strchr(line, '=');
    line[strcspn(line, "\r\n")] = 0;
    if (eq && eq < line + strlen(line)) {
      int id = atoi(line);
      if (id >= 0 && id < PHRASE_COUNT) set_phrase(id, eq + 1);
    }
  }
  fclose(f);
  return pr_ok;
}

EXPORT void pr_setFiscalFormatLine(int field, EcrFiscalFormatLine line)
{
  if (field >= 0 && field < FISCAL_COUNT) fiscal[field] = line;
}

EXPORT void pr_setHidingAddress(bool32 hide) { hideAddress = hide != 0; }
EXPORT void pr_setUsingSignatureVerifiedLine(bool32 use) { signatureVerified = use != 0; }

EXPORT uint32_t pr_getNumberOfLines(pr_ctx *p)
{
  return p ? (uint32_t)p->n : 0;
}

EXPORT int pr_getNextLine(pr_ctx *p, pr_Line *line)
{
  if (!p || !line || p->next >= p->n) return pr_noMoreLines;
  *line = p->lines[p->next++];
  return pr_ok;
}

static int get_text(const char *value, char *out)
{
  if (!out || !*value) return pr_error;
  strcpy(out, value);
  return pr_ok;
}

EXPORT int pr_getEvoucherLogo(pr_ctx *p, char *out) { return p ? get_text(p->logo, out) : pr_error; }
EXPORT int pr_getEvoucherBarcode(pr_ctx *p, char *out) { return p ? get_text(p->barcode, out) : pr_error; }
EXPORT int pr_getEvoucherQrcode(pr_ctx *p, char *out) { return p ? get_text(p->qrcode, out) : pr_error; }

/*** Transaction printouts ***/

EXPORT int pr_prepareTransactionPrintout(pr_ctx *p, ecr_ctx *e, bool32 customer)
{
  char value[512];
  unsigned long long method = 0, result = 1;
  if (!p || !e || !tlv_find(&e->data, TAG_TRANSACTION_NUMBER)) return pr_error;
  tlv_store *d = &e->data;
  reset(p);
  header(p, d);
  add(p, phrase(type_phrase(d)), SIZE_BIG, FONT_BOLD, 0, PIC_NONE);
  date(d, value);
  pair(p, PHRASE_DATE, value);
  card(d, customer, value);
  pair(p, PHRASE_CARD, value);
  if (get_s(d, TAG_AID)) {
    snprintf(value, sizeof value, "AID: %s", get_s(d, TAG_AID));
    text(p, value);
  }
  pair(p, PHRASE_NUMBER, get_s(d, TAG_TRANSACTION_NUMBER));
  money(d, TAG_AMOUNT, value);
  add(p, phrase(PHRASE_AMOUNT), SIZE_NORMAL, FONT_BOLD, 0, PIC_NONE);
  add(p, value, SIZE_BIG, FONT_BOLD, 0, PIC_NONE);
  if (get_s(d, TAG_CASHBACK_AMOUNT)) {
    money(d, TAG_CASHBACK_AMOUNT, value);
    pair(p, PHRASE_CASHBACK, value);
  }
  if (get_s(d, TAG_EXCHANGE_RATE)) {
    pair(p, PHRASE_EXCHANGE_RATE, get_s(d, TAG_EXCHANGE_RATE));
    pair(p, PHRASE_MARKUP, get_s(d, TAG_MARKUP));
    text(p, get_s(d, TAG_DCC_TEXT_1));
    text(p, get_s(d, TAG_DCC_TEXT_2));
  }
  if (get_s(d, TAG_AUTHORIZATION_CODE)) pair(p, PHRASE_AUTH_CODE, get_s(d, TAG_AUTHORIZATION_CODE));
  get_u(d, TAG_TRANSACTION_RETURN_CODE, &result);
  add(p, phrase(result == RESULT_TRANS_ACCEPTED ? PHRASE_ACCEPTED : PHRASE_REFUSED), SIZE_NORMAL, FONT_BOLD, 1, PIC_NONE);
  if (get_s(d, TAG_ADDITIONAL_PRINTOUT_DATA_FROM_ECR)) text(p, get_s(d, TAG_ADDITIONAL_PRINTOUT_DATA_FROM_ECR));
  get_u(d, TAG_AUTHORIZATION_METHOD, &method);
  if (method == 1) text(p, phrase(PHRASE_PIN_VERIFIED));
  if (method == 2 && !customer && signatureVerified) text(p, phrase(PHRASE_SIGNATURE_VERIFIED));
  if (method == 2 && !customer && !signatureVerified) {
    text(p, "........................................");
    text(p, phrase(PHRASE_SIGNATURE));
  }
  copy_line(p, customer);
  return pr_ok;
}

/* The fields at the lines and lengths set by pr_setFiscalFormatLine, then the copy line. */
EXPORT int pr_prepareTransactionFiscalPrintout(pr_ctx *p, ecr_ctx *e, bool32 customer)
{
  char values[FISCAL_COUNT][512], line[1024];
  unsigned last = 0;
  if (!p || !e || !tlv_find(&e->data, TAG_TRANSACTION_NUMBER)) return pr_error;
  tlv_store *d = &e->data;
  static const int labels[FISCAL_COUNT] = { PHRASE_AMOUNT, PHRASE_CARD, PHRASE_NUMBER, PHRASE_DATE };
  reset(p);
  money(d, TAG_AMOUNT, values[FISCAL_AMOUNT]);
  card(d, customer, values[FISCAL_CARD]);
  strcpy(values[FISCAL_NUMBER], get_s(d, TAG_TRANSACTION_NUMBER));
  date(d, values[FISCAL_DATE]);
  for (int i = 0; i < FISCAL_COUNT; i++)
    if (fiscal[i].lineId > last) last = fiscal[i].lineId;
  for (unsigned l = 1; l <= last; l++) {
    line[0] = 0;
    for (int i = 0; i < FISCAL_COUNT; i++) {
      if (fiscal[i].lineId != l) continue;
      char field[600];
      unsigned len = fiscal[i].lineLen ? fiscal[i].lineLen : p->len[SIZE_NORMAL];
      snprintf(field, sizeof field, "%.200s: %.300s", phrase(labels[i]), values[i]);
      cut_chars(field, len);
      if (*line) strcat(line, " ");
      strcat(line, field);
    }
    text(p, line);
  }
  text(p, phrase(PHRASE_NONFISCAL));
  copy_line(p, customer);
  return pr_ok;
}

EXPORT int pr_prepareEvoucherPrintout(pr_ctx *p, ecr_ctx *e, bool32 customer)
{
  char value[512];
  unsigned long long opType = 0;
  if (!p || !e || !tlv_find(&e->data, TAG_EV_COUPON_CODE)) return pr_error;
  tlv_store *d = &e->data;
  reset(p);
  get_u(d, TAG_EV_OPERATION_TYPE, &opType);
  snprintf(p->logo, sizeof p->logo, "evoucher_%llu.bmp", opType);
  snprintf(p->barcode, sizeof p->barcode, "%s", get_s(d, TAG_EV_BARCODE));
  snprintf(p->qrcode, sizeof p->qrcode, "EV|%s|%s|%s", or_empty(get_s(d, TAG_EV_EAN)),
           get_s(d, TAG_EV_COUPON_CODE), or_empty(get_s(d, TAG_EV_COUPON_SERIAL_NUMBER)));
  add(p, p->logo, SIZE_NORMAL, FONT_NORMAL, 0, PIC_LOGO);
  header(p, d);
  add(p, phrase(PHRASE_EVOUCHER), SIZE_BIG, FONT_BOLD, 0, PIC_NONE);
  date(d, value);
  pair(p, PHRASE_DATE, value);
  pair(p, PHRASE_NUMBER, get_s(d, TAG_TRANSACTION_NUMBER));
  text(p, get_s(d, TAG_EV_EAN) ? get_s(d, TAG_EV_EAN) : "");
  if (get_s(d, TAG_AMOUNT)) {
    money(d, TAG_AMOUNT, value);
    pair(p, PHRASE_AMOUNT, value);
  }
  add(p, get_s(d, TAG_EV_COUPON_CODE), SIZE_BIG, FONT_BOLD, 0, PIC_NONE);
  add(p, p->barcode, SIZE_NORMAL, FONT_NORMAL, 0, PIC_BARCODE);
  add(p, p->qrcode, SIZE_NORMAL, FONT_NORMAL, 0, PIC_QRCODE);
  copy_line(p, customer);
  return pr_ok;
}

/*** Report printouts: a header, an entry per row, a total ***/

static cursor *kind_cursor(ecr_ctx *e, int kind)
{
  return kind == KIND_CLOSING ? &e->closed : kind == KIND_DCC ? &e->dcc : kind == KIND_SUMMARY ? &e->report : &e->analysis;
}

static int start(pr_ctx *p, ecr_ctx *e, int kind, int fiscalForm)
{
  char value[256];
  if (!p || !e || !kind_cursor(e, kind)->made) return pr_error;
  tlv_store *total = &kind_cursor(e, kind)->total;
  reset(p);
  p->started = kind;
  if (fiscalForm) text(p, phrase(PHRASE_NONFISCAL));
  if (kind == KIND_CLOSING) {
    pair(p, PHRASE_BATCH, get_s(total, TAG_BATCH_NUMBER));
    snprintf(value, sizeof value, "%s %s", get_s(total, TAG_BATCH_DATE), get_s(total, TAG_BATCH_TIME));
    pair(p, PHRASE_DATE, value);
  }
  add(p, kind == KIND_CLOSING ? "ZAMKNIĘCIE DNIA" : kind == KIND_DCC ? "ANALIZA DCC" :
         kind == KIND_SUMMARY ? e->reportTitle : "ANALIZA TRANSAKCJI", SIZE_BIG, FONT_BOLD, 0, PIC_NONE);
  return pr_ok;
}

/* "NAME count sum" of a sum row, or of a total (named by the TOTAL phrase). */
static void sum_line(pr_ctx *p, const char *name, tlv_store *d)
{
  char line[512], amount[160], inPln[64];
  money(d, TAG_TOTAL_AMOUNT_SUM, amount);
  if (get_s(d, TAG_AMOUNT_IN_TERMINAL_CURRENCY)) {
    money(d, TAG_AMOUNT_IN_TERMINAL_CURRENCY, inPln);
    strcat(strcat(strcat(amount, " ("), inPln), ")");
  }
  snprintf(line, sizeof line, "%s %s %s", name ? name : phrase(PHRASE_TOTAL),
           or_empty(get_s(d, TAG_BATCH_TRANSACTION_COUNT)), amount);
  text(p, line);
}

/* One row: a transaction (closing day, analysis) or a sum (summary, DCC), or their total. */
static int entry(pr_ctx *p, int kind, tlv_store *d)
{
  char line[512], amount[64];
  if (!p || p->started != kind) return pr_error;
  if (kind == KIND_CLOSING || kind == KIND_ANALYSIS) {
    if (!get_s(d, TAG_TRANSACTION_NUMBER)) return pr_error;
    money(d, TAG_AMOUNT, amount);
    snprintf(line, sizeof line, "%s %s %s %s", get_s(d, TAG_TRANSACTION_NUMBER), phrase(type_phrase(d)),
             or_empty(get_s(d, TAG_CARDSET_NAME)), amount);
    text(p, line);
    return pr_ok;
  }
  if (!get_s(d, TAG_BATCH_TRANSACTION_COUNT)) return pr_error;
  unsigned long long code = 985;
  get_u(d, TAG_TRANSACTION_CURRENCY, &code);
  sum_line(p, kind == KIND_SUMMARY ? get_s(d, TAG_CARDSET_NAME)
              : get_s(d, TAG_AMOUNT_IN_TERMINAL_CURRENCY) ? currency_by_code((int)code)->label : NULL, d);
  return pr_ok;
}

static int summary(pr_ctx *p, ecr_ctx *e, int kind)
{
  if (!p || !e || p->started != kind) return pr_error;
  sum_line(p, NULL, &kind_cursor(e, kind)->total);
  return pr_ok;
}

static int finish(pr_ctx *p, ecr_ctx *e, int kind)
{
  if (!p || !e || p->started != kind) return pr_error;
  if (kind == KIND_CLOSING && summary(p, e, kind) != pr_ok) return pr_error;
  p->started = 0;
  return pr_ok;
}

static int short_printout(pr_ctx *p, ecr_ctx *e, int kind, int fiscalForm)
{
  if (start(p, e, kind, fiscalForm) != pr_ok) return pr_error;
  cursor *c = kind_cursor(e, kind);
  for (size_t i = 0; i < c->n; i++) entry(p, kind, &c->rows[i]);
  summary(p, e, kind);
  p->started = 0;
  return pr_ok;
}

EXPORT int pr_prepareShortSummary(pr_ctx *p, ecr_ctx *e) { return short_printout(p, e, KIND_SUMMARY, 0); }
EXPORT int pr_prepareFiscalShortSummary(pr_ctx *p, ecr_ctx *e) { return short_printout(p, e, KIND_SUMMARY, 1); }
EXPORT int pr_prepareShortTransactionAnalysis(pr_ctx *p, ecr_ctx *e) { return short_printout(p, e, KIND_ANALYSIS, 0); }
EXPORT int pr_prepareFiscalShortTransactionAnalysis(pr_ctx *p, ecr_ctx *e) { return short_printout(p, e, KIND_ANALYSIS, 1); }

#define EXTENDED(start_, add_, finish_, kind, fiscalForm) \
  EXPORT int start_(pr_ctx *p, ecr_ctx *e) { return start(p, e, kind, fiscalForm); } \
  EXPORT int add_(pr_ctx *p, ecr_ctx *e) { return e ? entry(p, kind, &e->data) : pr_error; } \
  EXPORT int finish_(pr_ctx *p, ecr_ctx *e) { return finish(p, e, kind); }

EXTENDED(pr_startClosingDay, pr_addClosingDayTransaction, pr_finishClosingDay, KIND_CLOSING, 0)
EXTENDED(pr_startFiscalClosingDay, pr_addFiscalClosingDayTransaction, pr_finishFiscalClosingDay, KIND_CLOSING, 1)
EXTENDED(pr_startDccAnalysis, pr_addDccAnalysisEntry, pr_finishDccAnalysis, KIND_DCC, 0)
EXTENDED(pr_startFiscalDccAnalysis, pr_addFiscalDccAnalysisEntry, pr_finishFiscalDccAnalysis, KIND_DCC, 1)
EXTENDED(pr_startFullSummary, pr_addFullSummaryEntry, pr_finishFullSummary, KIND_SUMMARY, 0)
EXTENDED(pr_startFiscalFullSummary, pr_addFiscalFullSummaryEntry, pr_finishFiscalFullSummary, KIND_SUMMARY, 1)
EXTENDED(pr_startTransactionAnalysis, pr_addFullTransactionAnalysisEntry, pr_finishTransactionAnalysis, KIND_ANALYSIS, 0)
EXTENDED(pr_startFiscalTransactionAnalysis, pr_addFiscalFullTransactionAnalysisEntry, pr_finishFiscalTransactionAnalysis, KIND_ANALYSIS, 1)

EXPORT int pr_addFullTransactionAnalysisSummary(pr_ctx *p, ecr_ctx *e) { return summary(p, e, KIND_ANALYSIS); }
EXPORT int pr_addFiscalFullTransactionAnalysisSummary(pr_ctx *p, ecr_ctx *e) { return summary(p, e, KIND_ANALYSIS); }
