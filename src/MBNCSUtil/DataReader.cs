#region Using Statements
using System;
using System.Text;
#endregion

namespace SkyChatLibrary.MBNCSUtil
{
    /// <summary>
    /// Reads sequentially from Position. A failed read throws and leaves Position where it was.
    /// </summary>
    public class DataReader
    {
        //Constructor
        public DataReader(byte[] data)
        {
            this.Position = 0;
            this.BUFFER = data;
        }

        //Position
        public int Position { get; set; }

        //Buffer
        public byte[] BUFFER { get; set; }
        
        /// <summary>
        /// Reads 1 byte
        /// </summary>
        /// <returns>Byte read</returns>
        public byte ReadByte()
        {
            if ((BUFFER.Length - Position) >= 1)
            {
                byte result = BUFFER[Position];
                Position++;
                return result;
            }
            else throw new Exception("Buffer too small");
        }
        /// <summary>
        /// Reads a WAR3 style string.
        /// </summary>
        /// <returns>that string</returns>
        public string ReadCString()
        {
            for (int i = Position; i < BUFFER.Length; i++)
            {
                // Stops at the first zero byte, so a terminator sitting at Position yields an
                // empty string. The bytes are decoded as UTF-8 to match InsertCString.
                if (BUFFER[i] == '\0')
                {
                    byte[] temp = new byte[(i - Position)];
                    for (int x = Position; x < i; x++) temp[(x - Position)] = BUFFER[x];
                    Position = (i + 1);
                    return Encoding.UTF8.GetString(temp);
                }
            }
            throw new Exception("No trailing string terminator found.");
        }
        /// <summary>
        /// Reads a 16bit integer.
        /// </summary>
        /// <returns>Integer read.</returns>
        public int ReadInt16()
        {
            if ((BUFFER.Length - Position) >= 2)
            {
                Position += 2;
                // Little-endian, so bytes 34 12 give 0x1234. The result is always in 0..65535: a
                // value written as -1 reads back as 65535.
                return (0x00FF & BUFFER[(Position - 2)]) +
                       (0xFF00 & (BUFFER[(Position - 1)] << 8));
            }
            else throw new Exception("Buffer too Small");
        }
        /// <summary>
        /// Reads a 32bit integer.
        /// </summary>
        /// <returns>Integer read.</returns>
        public Int32 ReadInt32()
        {


            if ((BUFFER.Length - Position) >= 4)
            {
                Position += 4;
                // The top mask needs an unchecked cast because 0xFF000000 is a uint literal. With
                // it, FF FF FF FF reads as -1.
                return (0x000000FF & BUFFER[(Position - 4)]) +
                       (0x0000FF00 & (BUFFER[(Position - 3)] << 8)) +
                       (0x00FF0000 & (BUFFER[(Position - 2)] << 16)) +
                       (unchecked((Int32)0xFF000000) & (BUFFER[(Position - 1)] << 24));
            }
            else throw new Exception("Buffer too Small");
        }
        /// <summary>
        /// Reads a 64bit integer.
        /// </summary>
        /// <returns>Integer read.</returns>
        public Int64 ReadInt64()
        {
            if ((BUFFER.Length - Position) >= 8)
            {
                Int64 result = 0;
                for (int i = 0; i < 8; i++)
                    result |= (Int64)BUFFER[Position + i] << (8 * i);
                Position += 8;
                return result;
            }
            else throw new Exception("Buffer too Small");

        }
        /// <summary>
        /// Reads a S2W style string
        /// </summary>
        /// <returns></returns>
        public string ReadNTString()
        {

            StringBuilder NTString = new StringBuilder();
            for (int i = this.Position; i < BUFFER.Length; i += 2)
            {
                // A lone trailing byte cannot form a code unit, so the read fails.
                if (i + 1 >= BUFFER.Length)
                    throw new Exception("No Trailing NT String Terminator found");

                // The terminator counts only at an even offset from Position. Surrogate pairs come
                // through as two separate chars.
                if ((BUFFER[i] == 0x00) && (BUFFER[i + 1] == 0x00))
                {
                    this.Position = i + 2;
                    return NTString.ToString();
                }
                else
                    NTString.Append((char)(BUFFER[i] | (BUFFER[i + 1] << 8)));
            }
            throw new Exception("No Trailing NT String Terminator found");
        }
    }
}
