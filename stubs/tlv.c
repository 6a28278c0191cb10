/* Stand-in library: the BER-TLV store (tlv_* and the TLV names of TlvStorage). The terminal keeps
 * its request and read-back data in the same stores (stub.h). */
#include <stdlib.h>
#include <string.h>
#include "stub.h"

static size_t tag_size(unsigned tag)
{
  return tag > 0xFFFF ? 3 : tag > 0xFF ? 2 : 1;
}

tlv_item *tlv_find(tlv_store *st, unsigned tag)
{
  for (size_t i = 0; i < st->n; i++)
    if (st->items[i].tag == tag) return &st->items[i];
  return NULL;
}

/* Adds (force 0) or overwrites (force 1) a tag. */
tlv_result tlv_put(tlv_store *st, unsigned tag, const void *val, size_t len, int force)
{
  if (!st || tag == 0 || (!val && len)) return TLV_INVALID;
  tlv_item *it = tlv_find(st, tag);
  if (it && !force) return TLV_ALREADY_PRESENT;
  unsigned char *copy = malloc(len + 1);
  if (len) memcpy(copy, val, len);
  copy[len] = 0;
  if (!it) {
    if (st->n == st->cap) {
      st->cap = st->cap ? st->cap * 2 : 16;
      st->items = realloc(st->items, st->cap * sizeof(tlv_item));
    }
    it = &st->items[st->n++];
    it->tag = tag;
  } else {
    free(it->val);
  }
  it->val = copy;
  it->len = len;
  return TLV_OK;
}

void tlv_clear(tlv_store *st)
{
  for (size_t i = 0; i < st->n; i++) free(st->items[i].val);
  free(st->items);
  memset(st, 0, sizeof *st);
}

/* Reads one TLV at buf[*pos]; returns 0 when the bytes are no TLV. */
int tlv_next(const unsigned char *buf, size_t len, size_t *pos, unsigned *tag,
             const unsigned char **val, size_t *vlen)
{
  size_t p = *pos;
  if (p >= len) return 0;
  unsigned t = buf[p++];
  if ((t & 0x1F) == 0x1F) {
    do {
      if (p >= len || t > 0xFFFF) return 0;
      t = (t << 8) | buf[p];
    } while (buf[p++] & 0x80);
  }
  if (p >= len) return 0;
  size_t l = buf[p++];
  if (l & 0x80) {
    size_t n = l & 0x7F;
    if (n < 1 || n > 2 || p + n > len) return 0;
    for (l = 0; n--; ) l = (l << 8) | buf[p++];
  }
  if (l > len - p) return 0;
  *tag = t;
  *val = buf + p;
  *vlen = l;
  *pos = p + l;
  return 1;
}

/* Writes one TLV to out (when out is not NULL); returns its size. */
size_t tlv_encode(unsigned tag, const unsigned char *val, size_t len, unsigned char *out)
{
  size_t ts = tag_size(tag), ls = len < 0x80 ? 1 : len < 0x100 ? 2 : 3;
  if (out) {
    for (size_t i = 0; i < ts; i++) *out++ = (unsigned char)(tag >> (8 * (ts - 1 - i)));
    if (ls == 2) *out++ = 0x81;
    if (ls == 3) { *out++ = 0x82; *out++ = (unsigned char)(len >> 8); }
    *out++ = (unsigned char)len;
    memcpy(out, val, len);
  }
  return ts + ls + len;
}

size_t tlv_size(tlv_store *st)
{
  size_t total = 0;
  for (size_t i = 0; i < st->n; i++) total += tlv_encode(st->items[i].tag, NULL, st->items[i].len, NULL);
  return total;
}

tlv_result tlv_write(tlv_store *st, unsigned char *out, size_t *len)
{
  if (!st || !out || !len) return TLV_INVALID;
  size_t total = tlv_size(st);
  if (total > *len) return TLV_BUFFER_OVERFLOW;
  for (size_t i = 0; i < st->n; i++)
    out += tlv_encode(st->items[i].tag, st->items[i].val, st->items[i].len, out);
  *len = total;
  return TLV_OK;
}

/* The store's TLV bytes in a new buffer (the caller frees it). */
unsigned char *tlv_bytes(tlv_store *st, size_t *len)
{
  *len = tlv_size(st);
  unsigned char *bytes = malloc(*len + 1);
  tlv_write(st, bytes, len);
  return bytes;
}

/* Parses a whole buffer and adds (force 0) or overwrites (force 1) its tags. */
tlv_result tlv_parse(tlv_store *st, const unsigned char *buf, size_t len, int force)
{
  if (!st || !buf) return TLV_INVALID;
  size_t pos = 0, vlen;
  unsigned tag;
  const unsigned char *val;
  while (pos < len)
    if (!tlv_next(buf, len, &pos, &tag, &val, &vlen)) return TLV_CORRUPTED;
  for (pos = 0; pos < len; ) {
    tlv_next(buf, len, &pos, &tag, &val, &vlen);
    tlv_result r = tlv_put(st, tag, val, vlen, force);
    if (r != TLV_OK) return r;
  }
  return TLV_OK;
}

EXPORT void tlv_init(tlv_store **store)
{
  *store = calloc(1, sizeof(tlv_store));
}

EXPORT void tlv_clean(tlv_store **store)
{
  if (*store) tlv_clear(*store);
  free(*store);
  *store = NULL;
}

EXPORT tlv_result addTag(tlv_store *st, unsigned tag, const unsigned char *val, size_t len)
{
  return tlv_put(st, tag, val, len, 0);
}

EXPORT tlv_result addTagStr(tlv_store *st, unsigned tag, const char *val)
{
  return val ? tlv_put(st, tag, val, strlen(val), 0) : TLV_INVALID;
}

EXPORT tlv_result forceAddTag(tlv_store *st, unsigned tag, const unsigned char *val, size_t len)
{
  return tlv_put(st, tag, val, len, 1);
}

EXPORT tlv_result replaceTag(tlv_store *st, unsigned tag, const unsigned char *val, size_t len)
{
  if (!st || tag == 0) return TLV_INVALID;
  if (!tlv_find(st, tag)) return TLV_MISSING;
  return tlv_put(st, tag, val, len, 1);
}

EXPORT tlv_result readTag(tlv_store *st, unsigned tag, unsigned char *val, size_t *len)
{
  if (!st || tag == 0 || !val || !len) return TLV_INVALID;
  tlv_item *it = tlv_find(st, tag);
  if (!it) return TLV_MISSING;
  if (it->len > *len) return TLV_BUFFER_OVERFLOW;
  memcpy(val, it->val, it->len);
  *len = it->len;
  return TLV_OK;
}

EXPORT tlv_result readTagStr(tlv_store *st, unsigned tag, char *val)
{
  if (!st || tag == 0 || !val) return TLV_INVALID;
  tlv_item *it = tlv_find(st, tag);
  if (!it) return TLV_MISSING;
  memcpy(val, it->val, it->len + 1);
  return TLV_OK;
}

EXPORT tlv_result removeTag(tlv_store *st, unsigned tag)
{
  if (!st || tag == 0) return TLV_INVALID;
  tlv_item *it = tlv_find(st, tag);
  if (!it) return TLV_MISSING;
  free(it->val);
  *it = st->items[--st->n];
  return TLV_OK;
}

EXPORT tlv_result findTag(tlv_store *st, unsigned tag)
{
  if (!st || tag == 0) return TLV_INVALID;
  return tlv_find(st, tag) ? TLV_OK : TLV_MISSING;
}

EXPORT tlv_result setBuffer(tlv_store *st, const unsigned char *buf, size_t len)
{
  if (!st || !buf) return TLV_INVALID;
  tlv_store parsed = {0};
  tlv_result r = tlv_parse(&parsed, buf, len, 0);
  if (r != TLV_OK) { tlv_clear(&parsed); return r; }
  tlv_clear(st);
  *st = parsed;
  return TLV_OK;
}

EXPORT tlv_result addBuffer(tlv_store *st, const unsigned char *buf, size_t len)
{
  return tlv_parse(st, buf, len, 0);
}

EXPORT tlv_result forceAddBuffer(tlv_store *st, const unsigned char *buf, size_t len)
{
  return tlv_parse(st, buf, len, 1);
}

EXPORT tlv_result readBuffer(tlv_store *st, unsigned char *buf, size_t *len)
{
  return tlv_write(st, buf, len);
}

EXPORT tlv_result clearStore(tlv_store *st)
{
  if (!st) return TLV_INVALID;
  tlv_clear(st);
  return TLV_OK;
}
