/* Stand-in library: the handlers registered through Callbacks. */
#include "stub.h"

typedef bool32 (*select_cb)(char **choices, uint32_t n, uint32_t *choice, const char *text);
static select_cb selectRequest;

EXPORT void cb_setSelectRequest(select_cb callback)
{
  selectRequest = callback;
}
