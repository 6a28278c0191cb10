/* Stand-in library: printout contexts (pr_*). */
#include <stdlib.h>
#include "stub.h"

typedef struct pr_ctx {
  int unused;
} pr_ctx;

EXPORT int pr_initPrintoutCtx(pr_ctx **ctx)
{
  *ctx = calloc(1, sizeof(pr_ctx));
  return *ctx ? 0 : 1;
}

EXPORT void pr_cleanPrintoutCtx(pr_ctx **ctx)
{
  free(*ctx);
  *ctx = NULL;
}
