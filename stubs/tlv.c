/* Stand-in library: the BER-TLV store (tlv_* and the TLV names of TlvStorage). */
#include <stdlib.h>
#include "stub.h"

EXPORT void tlv_init(tlv_store **store)
{
  *store = calloc(1, sizeof(tlv_store));
}

EXPORT void tlv_clean(tlv_store **store)
{
  free(*store);
  *store = NULL;
}
