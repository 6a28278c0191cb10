/* Stand-in library: the context and the terminal (device stand-in). */
#include <stdlib.h>
#include <string.h>
#include "stub.h"

enum { LINK_NONE, LINK_TCP, LINK_SERIAL };

typedef struct ecr_ctx {
  int link;               /* recorded, not opened */
  char linkName[128];
  unsigned port;
} ecr_ctx;

EXPORT const char *ecr_getVersion(void)
{
  return "1.0.0-stand-in";
}

EXPORT int ecr_initialize(ecr_ctx **handle)
{
  *handle = calloc(1, sizeof(ecr_ctx));
  return *handle ? ECR_OK : ECR_FAIL;
}

EXPORT void ecr_cleanup(ecr_ctx **handle)
{
  free(*handle);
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
  ctx->link = LINK_TCP;
  return ECR_OK;
}

EXPORT int ecr_setSerialLink(ecr_ctx *ctx, const char *port, int mode, int baud, uint32_t timeout)
{
  if (!ctx) return ECR_UNINITIALIZED;
  if (!port || !*port || strlen(port) >= sizeof ctx->linkName) return ECR_ARGUMENT_INVALID;
  strcpy(ctx->linkName, port);
  ctx->port = 0;
  ctx->link = LINK_SERIAL;
  return ECR_OK;
}

EXPORT int ecr_closeConnection(ecr_ctx *ctx)
{
  if (!ctx) return ECR_UNINITIALIZED;
  ctx->link = LINK_NONE;
  return ECR_OK;
}
