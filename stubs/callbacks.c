/* Stand-in library: the handlers registered through Callbacks, and how the terminal calls them.
 * Texts go to the handlers as code page 1250 bytes, which Win1250Marshaler decodes. */
#include <iconv.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include "stub.h"

struct callbacks cb;

void to_cp1250(const char *utf8, char *out, size_t cap)
{
  iconv_t cd = iconv_open("CP1250//TRANSLIT", "UTF-8");
  char *in = (char *)utf8, *o = out;
  size_t inLeft = strlen(utf8), outLeft = cap - 1;
  if (cd == (iconv_t)-1 || iconv(cd, &in, &inLeft, &o, &outLeft) == (size_t)-1) {
    strncpy(out, utf8, cap - 1); /* not UTF-8: passed on as it is */
    o = out + strnlen(out, cap - 1);
  }
  *o = 0;
  if (cd != (iconv_t)-1) iconv_close(cd);
}

void tell(text_cb f, const char *utf8)
{
  char text[1024];
  if (!f) return;
  to_cp1250(utf8, text, sizeof text);
  f(text);
}

void log_line(text_cb f, const char *fmt, ...)
{
  char line[4096];
  va_list ap;
  va_start(ap, fmt);
  vsnprintf(line, sizeof line, fmt, ap);
  va_end(ap);
  tell(f, line);
}

int ask_yes(yes_cb f, const char *utf8)
{
  char text[1024];
  if (!f) return 1;
  to_cp1250(utf8, text, sizeof text);
  return f(text) != 0;
}

static int digits_only(char c)
{
  return c >= '0' && c <= '9';
}

static bool32 is_digit_allowed(char c)
{
  return digits_only(c);
}

static int within_bounds(UserProvidedData *d, int digitsOnly)
{
  size_t len = strnlen(d->userData, sizeof d->userData);
  if (len < d->minLen || len > d->maxLen) return 0;
  for (size_t i = 0; digitsOnly && i < len; i++)
    if (!digits_only(d->userData[i])) return 0;
  return 1;
}

/* Asks through f, or through the user data handler (with its character filter) when f is NULL and
 * userData is set. */
static int ask(data_cb f, int userData, const char *utf8, size_t minLen, size_t maxLen,
               int digitsOnly, char *answer)
{
  char text[1024];
  UserProvidedData d;
  if (!f && !userData) return -1;
  memset(&d, 0, sizeof d);
  d.minLen = minLen;
  d.maxLen = maxLen;
  to_cp1250(utf8, text, sizeof text);
  if (f) f(text, &d);
  else cb.userData(text, &d, is_digit_allowed);
  d.userData[sizeof d.userData - 1] = 0;
  if (!within_bounds(&d, digitsOnly)) return 0;
  strcpy(answer, d.userData);
  return 1;
}

int ask_data(data_cb f, const char *utf8, size_t minLen, size_t maxLen, int digitsOnly, char *answer)
{
  return f ? ask(f, 0, utf8, minLen, maxLen, digitsOnly, answer) : -1;
}

int ask_user_data(const char *utf8, size_t minLen, size_t maxLen, char *answer)
{
  return cb.userData ? ask(NULL, 1, utf8, minLen, maxLen, 1, answer) : -1;
}

int ask_select(char **choicesUtf8, uint32_t n, const char *utf8, uint32_t *choice)
{
  char texts[8][256], *choices[8], text[1024];
  if (!cb.select) return 1;
  for (uint32_t i = 0; i < n && i < 8; i++) {
    to_cp1250(choicesUtf8[i], texts[i], sizeof texts[i]);
    choices[i] = texts[i];
  }
  to_cp1250(utf8, text, sizeof text);
  *choice = 0;
  return cb.select(choices, n, choice, text) != 0 && *choice < n;
}

EXPORT void cb_setHandleDevLog(text_cb callback) { cb.devLog = callback; }
EXPORT void cb_setHandleCommLog(text_cb callback) { cb.commLog = callback; }
EXPORT void cb_setHandleBusLog(text_cb callback) { cb.busLog = callback; }
EXPORT void cb_setHandleStatusChange(void (*callback)(int)) { cb.statusChange = callback; }
EXPORT void cb_setSignatureRequest(yes_cb callback) { cb.signature = callback; }
EXPORT void cb_setCopyRequest(yes_cb callback) { cb.copy = callback; }
EXPORT void cb_setCurrencyRequest(bool32 (*callback)(const char **, uint32_t, uint32_t *)) { cb.currency = callback; }
EXPORT void cb_setSelectRequest(bool32 (*callback)(char **, uint32_t, uint32_t *, const char *)) { cb.select = callback; }
EXPORT void cb_setWaitForCard(yes_cb callback) { cb.waitForCard = callback; }
EXPORT void cb_setWaitForCardRemoval(text_cb callback) { cb.cardRemoval = callback; }
EXPORT void cb_setWaitForPin(yes_cb callback) { cb.waitForPin = callback; }
EXPORT void cb_setShowOkScreen(text_cb callback) { cb.okScreen = callback; }
EXPORT void cb_setShowYesNoScreen(yes_cb callback) { cb.yesNo = callback; }
EXPORT void cb_setShowPromptScreen(text_cb callback) { cb.promptScreen = callback; }
EXPORT void cb_setGetCashbackAmount(data_cb callback) { cb.cashback = callback; }
EXPORT void cb_setGetAuthorizationCode(data_cb callback) { cb.authCode = callback; }
EXPORT void cb_setGetUserData(userdata_cb callback) { cb.userData = callback; }
EXPORT void cb_setGetAmount(data_cb callback) { cb.amount = callback; }
