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
tlv_result tlv_parse(tlv_store *st, const unsigned char *buf, size_t len, int force);

#endif
