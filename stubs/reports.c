/* Stand-in library: the batch, reports and analyses of the terminal. */
#include "stub.h"

int reconcile(ecr_ctx *ctx)
{
  return ECR_UNSUPPORTED;
}
