/* Stand-in library: the terminal's batch, reports and analyses. Each is a cursor of rows (TLV
 * stores) and a total; the next-entry calls load a row into the read-back data. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "stub.h"

static void put_i(tlv_store *st, unsigned tag, long long value)
{
  char text[24];
  snprintf(text, sizeof text, "%lld", value);
  put_s(st, tag, text);
}

static long long get_i(tlv_store *st, unsigned tag)
{
  const char *s = get_s(st, tag);
  return s ? strtoll(s, NULL, 10) : 0;
}

static void booking_row(tlv_store *row, const booking *b)
{
  put_u(row, TAG_TRANSACTION_NUMBER, b->number);
  put_u(row, TAG_TRANSACTION_TYPE, b->type);
  put_u(row, TAG_AMOUNT, b->amount < 0 ? -b->amount : b->amount);
  put_u(row, TAG_TRANSACTION_CURRENCY, b->currency);
  if (b->dcc) put_u(row, TAG_AMOUNT_IN_TERMINAL_CURRENCY, b->termAmount);
  put_s(row, TAG_CARDSET_NAME, apps[b->app].cardset);
  put_s(row, TAG_TRANSACTION_DATE, b->date);
  put_s(row, TAG_TRANSACTION_TIME, b->time);
  put_s(row, TAG_AUTHORIZATION_CODE, b->auth);
}

/* Booked payments only: preauthorizations hold an amount but are not in the sums. */
static int counted(const booking *b)
{
  return b->type != TRANS_PREAUTH;
}

/* Empties the batch; open preauthorizations stay for their completion. */
static void empty_batch(ecr_ctx *ctx)
{
  size_t kept = 0;
  for (size_t i = 0; i < ctx->nbatch; i++)
    if (ctx->batch[i].type == TRANS_PREAUTH && ctx->batch[i].open) ctx->batch[kept++] = ctx->batch[i];
  ctx->nbatch = kept;
}

static int start(ecr_ctx *ctx, cursor *c)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->link) return ECR_FAIL;
  cursor_clear(c);
  c->made = 1;
  return ECR_OK;
}

/* Writes the total (in PLN) and consumes the request. */
static int finish(ecr_ctx *ctx, cursor *c, unsigned count, long long sum)
{
  put_u(&c->total, TAG_BATCH_TRANSACTION_COUNT, count);
  put_i(&c->total, TAG_TOTAL_AMOUNT_SUM, sum);
  put_u(&c->total, TAG_TRANSACTION_CURRENCY, 985);
  tlv_clear(&ctx->data);
  tlv_clear(&ctx->req);
  return (int)(ctx->lastReturnCode = ECR_OK);
}

static int next_row(ecr_ctx *ctx, cursor *c)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!c->made || c->next >= c->n) return ECR_DATA_MISSING;
  copy_store(&ctx->data, &c->rows[c->next++]);
  return ECR_OK;
}

static int total(ecr_ctx *ctx, cursor *c)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!c->made) return ECR_DATA_MISSING;
  copy_store(&ctx->data, &c->total);
  return ECR_OK;
}

int reconcile(ecr_ctx *ctx)
{
  char date[11], time_[9];
  long long sum = 0;
  unsigned count = 0;
  int open = 0;
  cursor *c = &ctx->closed;
  cursor_clear(c);
  c->made = 1;
  for (size_t i = 0; i < ctx->nbatch; i++) {
    if (counted(&ctx->batch[i])) {
      booking_row(cursor_add(c), &ctx->batch[i]);
      sum += ctx->batch[i].termAmount;
      count++;
    }
    open |= ctx->batch[i].type == TRANS_PREAUTH && ctx->batch[i].open;
  }
  today(date, time_);
  put_u(&c->total, TAG_BATCH_NUMBER, ++ctx->batchNo);
  put_s(&c->total, TAG_BATCH_DATE, date);
  put_s(&c->total, TAG_BATCH_TIME, time_);
  put_u(&c->total, TAG_BATCH_TRANSACTION_COUNT, count);
  put_i(&c->total, TAG_TOTAL_AMOUNT_SUM, sum);
  put_u(&c->total, TAG_BATCH_STATUS, open ? BATCH_SUCCESS_INCOMPLETED_PREAUTH : BATCH_SUCCESS);
  empty_batch(ctx);
  copy_store(&ctx->data, &c->total);
  put_u(&ctx->data, TAG_TRANSACTION_TYPE, TRANS_RECONCILE);
  put_u(&ctx->data, TAG_TRANSACTION_RETURN_CODE, RESULT_TRANS_ACCEPTED);
  log_line(cb.devLog, "Batch %u closed: %u transactions", ctx->batchNo, count);
  set_status(ctx, STATUS_BATCH_COMPLETED);
  copy_store(&ctx->last, &ctx->data);
  ctx->haveLast = 1;
  tlv_clear(&ctx->req);
  set_status(ctx, STATUS_READY_FOR_NEW_TRAN);
  return ECR_OK;
}

EXPORT int ecr_getBatchSummary(ecr_ctx *ctx)
{
  if (ctx) ctx->closed.next = 0;
  return total(ctx, ctx ? &ctx->closed : NULL);
}

EXPORT int ecr_getSingleTransactionFromBatch(ecr_ctx *ctx) { return next_row(ctx, ctx ? &ctx->closed : NULL); }

/*** Summary report: by cardset, or by currency then cardset ***/

EXPORT int ecr_generateReport(ecr_ctx *ctx)
{
  unsigned long long flags = 0, cardsetId = 0, currencyId = 0;
  long long sum = 0;
  unsigned count = 0;
  char name[128];
  int r = start(ctx, ctx ? &ctx->report : NULL);
  if (r != ECR_OK) return r;
  cursor *c = &ctx->report;
  get_u(&ctx->req, TAG_TRANSACTION_REPORT_FLAGS, &flags);
  int byCardset = get_u(&ctx->req, TAG_CARDSET_ID, &cardsetId);
  int byCurrency = get_u(&ctx->req, TAG_CURRENCY_ID, &currencyId);
  ctx->reportMulti = (flags & REPORT_FLAG_MULTICURRENCY) != 0;
  ctx->nReportCurrencies = 0;
  snprintf(ctx->reportTitle, sizeof ctx->reportTitle, "%s%s",
           flags & REPORT_FLAG_RESET ? "Raport zerujący" : "Raport bieżący",
           ctx->reportMulti ? " wielowalutowy" : "");
  for (size_t i = 0; i < ctx->nbatch; i++) {
    const booking *b = &ctx->batch[i];
    const application *a = &apps[b->app];
    int cur = ctx->reportMulti ? b->currency : 985;
    if (!counted(b) || (byCardset && a->cardsetId != cardsetId) || (byCurrency && b->currency != (int)currencyId))
      continue;
    size_t k = 0;
    while (k < ctx->nReportCurrencies && ctx->reportCurrencies[k] != cur) k++;
    if (k == ctx->nReportCurrencies && k < 8) ctx->reportCurrencies[ctx->nReportCurrencies++] = cur;
    tlv_store *row = NULL;
    for (size_t j = 0; j < c->n && !row; j++) {
      unsigned long long rc, rs;
      get_u(&c->rows[j], TAG_TRANSACTION_CURRENCY, &rc);
      get_u(&c->rows[j], TAG_CARDSET_ID, &rs);
      if ((int)rc == cur && rs == a->cardsetId) row = &c->rows[j];
    }
    if (!row) {
      row = cursor_add(c);
      put_u(row, TAG_TRANSACTION_CURRENCY, cur);
      put_u(row, TAG_CARDSET_ID, a->cardsetId);
      if (flags & REPORT_FLAG_ENTRY_ID) snprintf(name, sizeof name, "%u %s", a->cardsetId, a->cardset);
      else snprintf(name, sizeof name, "%s", a->cardset);
      put_s(row, TAG_CARDSET_NAME, name);
    }
    long long amount = ctx->reportMulti ? b->amount : b->termAmount;
    put_u(row, TAG_BATCH_TRANSACTION_COUNT, (unsigned long long)get_i(row, TAG_BATCH_TRANSACTION_COUNT) + 1);
    put_i(row, TAG_TOTAL_AMOUNT_SUM, get_i(row, TAG_TOTAL_AMOUNT_SUM) + amount);
    sum += b->termAmount;
    count++;
  }
  if (flags & REPORT_FLAG_RESET) empty_batch(ctx);
  return finish(ctx, c, count, sum);
}

EXPORT int ecr_getReportCardsetSummary(ecr_ctx *ctx) { return next_row(ctx, ctx ? &ctx->report : NULL); }
EXPORT int ecr_getReportTotalSummary(ecr_ctx *ctx) { return total(ctx, ctx ? &ctx->report : NULL); }

EXPORT int ecr_readReportTitle(ecr_ctx *ctx, unsigned char *title, size_t *len)
{
  if (!ctx) return ECR_UNINITIALIZED;
  return read_bytes(ctx->report.made ? ctx->reportTitle : NULL, 0, title, len, 1);
}

EXPORT int ecr_readIfReportIsMulticurrency(ecr_ctx *ctx, bool32 *multi)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->report.made) return ECR_DATA_MISSING;
  *multi = ctx->reportMulti;
  return ECR_OK;
}

EXPORT int ecr_readReportCurrencyNumber(ecr_ctx *ctx, uint32_t *number)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->report.made) return ECR_DATA_MISSING;
  *number = (uint32_t)ctx->nReportCurrencies;
  return ECR_OK;
}

EXPORT int ecr_readMulticurrencyReportCurrency(ecr_ctx *ctx, size_t currencyId, unsigned char *name, size_t *len)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->report.made || currencyId >= ctx->nReportCurrencies) return ECR_DATA_MISSING;
  return read_bytes(currency_by_code(ctx->reportCurrencies[currencyId])->label, 0, name, len, 1);
}

/* The entryId-th row of the report, of one currency (currencyId) or of all (currencyId -1). */
static int report_entry(ecr_ctx *ctx, size_t currencyId, size_t entryId, unsigned char *name, size_t *len,
                        uint32_t *count, int64_t *sum)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!ctx->report.made || (currencyId != (size_t)-1 && currencyId >= ctx->nReportCurrencies)) return ECR_DATA_MISSING;
  for (size_t i = 0; i < ctx->report.n; i++) {
    tlv_store *row = &ctx->report.rows[i];
    if (currencyId != (size_t)-1 && get_i(row, TAG_TRANSACTION_CURRENCY) != ctx->reportCurrencies[currencyId]) continue;
    if (entryId-- > 0) continue;
    *count = (uint32_t)get_i(row, TAG_BATCH_TRANSACTION_COUNT);
    *sum = get_i(row, TAG_TOTAL_AMOUNT_SUM);
    return read_bytes(get_s(row, TAG_CARDSET_NAME), 0, name, len, 1);
  }
  return ECR_DATA_MISSING;
}

EXPORT int ecr_readReportEntry(ecr_ctx *ctx, size_t entryId, unsigned char *name, size_t *len, uint32_t *count, int64_t *sum)
{
  return report_entry(ctx, (size_t)-1, entryId, name, len, count, sum);
}

EXPORT int ecr_readMulticurrencyReportEntry(ecr_ctx *ctx, size_t currencyId, size_t entryId, unsigned char *name,
                                            size_t *len, uint32_t *count, int64_t *sum)
{
  return report_entry(ctx, currencyId, entryId, name, len, count, sum);
}

/*** DCC analysis: converted payments by currency ***/

EXPORT int ecr_generateDccAnalysis(ecr_ctx *ctx)
{
  long long sum = 0;
  unsigned count = 0;
  int r = start(ctx, ctx ? &ctx->dcc : NULL);
  if (r != ECR_OK) return r;
  cursor *c = &ctx->dcc;
  for (size_t i = 0; i < ctx->nbatch; i++) {
    const booking *b = &ctx->batch[i];
    if (!counted(b) || !b->dcc) continue;
    tlv_store *row = NULL;
    for (size_t j = 0; j < c->n && !row; j++)
      if (get_i(&c->rows[j], TAG_TRANSACTION_CURRENCY) == b->currency) row = &c->rows[j];
    if (!row) {
      row = cursor_add(c);
      put_u(row, TAG_TRANSACTION_CURRENCY, b->currency);
    }
    put_i(row, TAG_BATCH_TRANSACTION_COUNT, get_i(row, TAG_BATCH_TRANSACTION_COUNT) + 1);
    put_i(row, TAG_TOTAL_AMOUNT_SUM, get_i(row, TAG_TOTAL_AMOUNT_SUM) + b->amount);
    put_i(row, TAG_AMOUNT_IN_TERMINAL_CURRENCY, get_i(row, TAG_AMOUNT_IN_TERMINAL_CURRENCY) + b->termAmount);
    sum += b->termAmount;
    count++;
  }
  return finish(ctx, c, count, sum);
}

EXPORT int ecr_getTransactionDccAnalysisCurrencySummary(ecr_ctx *ctx) { return next_row(ctx, ctx ? &ctx->dcc : NULL); }
EXPORT int ecr_getTransactionDccAnalysisTotalSummary(ecr_ctx *ctx) { return total(ctx, ctx ? &ctx->dcc : NULL); }

/*** Transaction analysis: the batch's transactions ***/

EXPORT int ecr_generateTransactionAnalysis(ecr_ctx *ctx)
{
  long long sum = 0;
  unsigned count = 0;
  int r = start(ctx, ctx ? &ctx->analysis : NULL);
  if (r != ECR_OK) return r;
  cursor *c = &ctx->analysis;
  for (size_t i = 0; i < ctx->nbatch; i++) {
    if (!counted(&ctx->batch[i])) continue;
    booking_row(cursor_add(c), &ctx->batch[i]);
    sum += ctx->batch[i].termAmount;
    count++;
  }
  return finish(ctx, c, count, sum);
}

EXPORT int ecr_getTransactionAnalysisDetails(ecr_ctx *ctx) { return next_row(ctx, ctx ? &ctx->analysis : NULL); }
EXPORT int ecr_getTransactionAnalysisSummary(ecr_ctx *ctx) { return total(ctx, ctx ? &ctx->analysis : NULL); }
