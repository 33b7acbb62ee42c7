/*
 * Writes one field of each kind into a DataBuffer and reads them back with a DataReader, and
 * checks that reads beyond the data or past an unterminated string throw.
 */
using System;
using SkyChatLibrary.MBNCSUtil;
using Xunit;

namespace SkyChatLibrary.Tests
{
    public class DataBufferTests
    {
        [Fact]
        public void FieldsWrittenAreReadBackInOrder()
        {
            DataBuffer db = new DataBuffer();
            db.InsertByte(0x17);
            db.InsertInt16(-2);
            db.InsertInt32(-123456789);
            db.InsertCString("héllo wörld");
            db.InsertInt64(0x123456789ABCL);
            db.InsertNTString("abcd€Ω");
            db.InsertByte(9);

            DataReader dr = new DataReader(db.GetData());
            Assert.Equal(0x17, dr.ReadByte());
            // -2 written as 16 bits is 0xFFFE, and this assertion expects ReadInt16 to give it
            // back without sign extension.
            Assert.Equal(0xFFFE, dr.ReadInt16());
            Assert.Equal(-123456789, dr.ReadInt32());
            Assert.Equal("héllo wörld", dr.ReadCString());
            Assert.Equal(0x123456789ABCL, dr.ReadInt64());
            Assert.Equal("abcd€Ω", dr.ReadNTString());
            Assert.Equal(9, dr.ReadByte());
            // The reader ends exactly at the buffer's byte count, so no field wrote padding or an
            // extra byte.
            Assert.Equal((uint)dr.Position, db.Count);
        }

        [Fact]
        public void ReadingPastTheEndOrAnUnterminatedStringThrows()
        {
            // Three bytes are one short of an Int32, and the second string has no terminating
            // zero; Assert.Throws demands the exact type Exception, not a subclass.
            Assert.Throws<Exception>(() => new DataReader(new byte[] { 1, 2, 3 }).ReadInt32());
            Assert.Throws<Exception>(() => new DataReader(new byte[] { (byte)'a', (byte)'b' }).ReadCString());
        }
    }
}
