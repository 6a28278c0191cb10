/*
 * Tests the TLV store by itself. Tags are added, read, found, replaced and removed, and the store
 * is written to a byte buffer and parsed back into a second store. Results are checked for
 * duplicates, absent tags, too-small buffers, an invalid tag and corrupted input; a corrupted
 * buffer leaves the earlier contents in place.
 */
using System.Linq;
using System.Text;
using EcrLibrary;
using Xunit;
using static EcrLibrary.TlvStorage.TlvResult;

namespace EcrLibrary.Tests
{
    public class TlvStorageTests
    {
        /// <summary>
        /// Reads into 512 bytes and returns just the len bytes written, so that whole values can be
        /// compared.
        /// </summary>
        static byte[] Read(TlvStorage store, TlvTag tag)
        {
            byte[] buffer = new byte[512];
            uint len;
            Assert.Equal(TLV_RESULT_OK, store.readTag(tag, buffer, out len));
            return buffer.Take((int)len).ToArray();
        }

        [Fact]
        public void TagsOfOneTwoAndThreeBytesGoThroughTheStoreAndItsBuffer()
        {
            var store = new TlvStorage();
            byte[] amount = Encoding.ASCII.GetBytes("1250");
            byte[] tvr = { 0x00, 0x80, 0x00, 0x00, 0x01 };
            // 300 bytes whose values run 0..255 and then 0..43, since the cast to byte wraps.
            byte[] longValue = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            Assert.Equal(TLV_RESULT_OK, store.addTag(TlvTag.TAG_AMOUNT, amount, (uint)amount.Length));
            Assert.Equal(TLV_RESULT_OK, store.addTag(TlvTag.TAG_TVR, tvr, (uint)tvr.Length));
            Assert.Equal(TLV_RESULT_OK, store.addTag(TlvTag.TAG_TRANSACTION_ID, longValue, 300));
            Assert.Equal(TLV_RESULT_OK, store.addTagStr(TlvTag.TAG_TRANSACTION_TITLE, "Zamówienie 7"));
            Assert.Equal(amount, Read(store, TlvTag.TAG_AMOUNT));
            Assert.Equal(tvr, Read(store, TlvTag.TAG_TVR));
            Assert.Equal(longValue, Read(store, TlvTag.TAG_TRANSACTION_ID));
            var title = new StringBuilder(64);
            Assert.Equal(TLV_RESULT_OK, store.readTagStr(TlvTag.TAG_TRANSACTION_TITLE, title));
            Assert.Equal("Zamówienie 7", title.ToString());
            Assert.Equal(TLV_RESULT_OK, store.findTag(TlvTag.TAG_TVR));

            byte[] buffer = new byte[1024];
            uint size;
            Assert.Equal(TLV_RESULT_OK, store.readBuffer(buffer, out size));
            // The amount was added first, and the serialized buffer starts with its bytes 0x9F
            // 0x02 followed by its length, 4.
            Assert.Equal(new byte[] { 0x9F, 0x02, 0x04 }, buffer.Take(3).ToArray());
            var copy = new TlvStorage();
            Assert.Equal(TLV_RESULT_OK, copy.setBuffer(buffer, size));
            Assert.Equal(longValue, Read(copy, TlvTag.TAG_TRANSACTION_ID));
            Assert.Equal(tvr, Read(copy, TlvTag.TAG_TVR));

            Assert.Equal(TLV_RESULT_OK, store.removeTag(TlvTag.TAG_TVR));
            Assert.Equal(TLV_RESULT_MISSING, store.findTag(TlvTag.TAG_TVR));
            Assert.Equal(TLV_RESULT_OK, store.clear());
            Assert.Equal(TLV_RESULT_MISSING, store.findTag(TlvTag.TAG_AMOUNT));
        }

        [Fact]
        public void PresentMissingOverflowAndCorruptedAreTold()
        {
            var store = new TlvStorage();
            byte[] one = { 1 }, two = { 2, 2 };
            Assert.Equal(TLV_RESULT_OK, store.addTag(TlvTag.TAG_AMOUNT, one, 1));
            // addTag refuses a tag that is already held, while forceAddTag overwrites it with the
            // new value.
            Assert.Equal(TLV_RESULT_ALREADY_PRESENT, store.addTag(TlvTag.TAG_AMOUNT, two, 2));
            Assert.Equal(TLV_RESULT_OK, store.forceAddTag(TlvTag.TAG_AMOUNT, two, 2));
            Assert.Equal(two, Read(store, TlvTag.TAG_AMOUNT));
            // replaceTag only works on a tag the store already holds.
            Assert.Equal(TLV_RESULT_MISSING, store.replaceTag(TlvTag.TAG_TVR, one, 1));
            Assert.Equal(TLV_RESULT_OK, store.replaceTag(TlvTag.TAG_AMOUNT, one, 1));
            Assert.Equal(one, Read(store, TlvTag.TAG_AMOUNT));
            Assert.Equal(TLV_RESULT_MISSING, store.removeTag(TlvTag.TAG_TVR));
            uint len;
            // An empty destination gives BUFFER_OVERFLOW instead of a partial read.
            Assert.Equal(TLV_RESULT_BUFFER_OVERFLOW, store.readTag(TlvTag.TAG_AMOUNT, new byte[0], out len));
            Assert.Equal(TLV_RESULT_INVALID, store.addTag(TlvTag.TAG_INVALID, one, 1));

            // a length longer than the bytes that follow, and a tag cut off after its first byte
            Assert.Equal(TLV_RESULT_CORRUPTED, store.setBuffer(new byte[] { 0x95, 0x05, 0x00 }, 3));
            Assert.Equal(TLV_RESULT_CORRUPTED, store.addBuffer(new byte[] { 0x9F }, 1));
            // The amount is still one after both corrupted inputs, so a failed parse does not
            // clear or change the store.
            Assert.Equal(one, Read(store, TlvTag.TAG_AMOUNT));
            // An encoded amount tag with a one-byte value of 7. addBuffer treats it as a
            // duplicate, and forceAddBuffer replaces the held value.
            byte[] held = { 0x9F, 0x02, 0x01, 0x07 };
            Assert.Equal(TLV_RESULT_ALREADY_PRESENT, store.addBuffer(held, 4));
            Assert.Equal(TLV_RESULT_OK, store.forceAddBuffer(held, 4));
            Assert.Equal(new byte[] { 7 }, Read(store, TlvTag.TAG_AMOUNT));
        }
    }
}
