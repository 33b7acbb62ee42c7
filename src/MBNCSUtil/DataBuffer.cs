#region Using Statements
using System;
using System.Collections.Generic;
using System.Text;
#endregion

namespace SkyChatLibrary.MBNCSUtil
{
    /// <summary>
    /// Collects outgoing packet bytes in insertion order. Every integer is written little-endian,
    /// lowest byte first.
    /// </summary>
    public class DataBuffer
    {
        //Constructor
        public DataBuffer()
        {
            
        }

        //Buffer List
        private List<Byte> Buffer = new List<Byte>();
        
        //Get bytes from buffer
        public byte[] GetData()
        {
            // ToArray copies, so later inserts do not alter an array already returned.
            return Buffer.ToArray();
        }
        //Get buffer length
        public uint Count { get { return (uint)Buffer.Count; } }
        //Insert bytes to list
        public void Insert(byte[] data)
        {
            foreach (byte b in data)
                Buffer.Add(b);
        }
        /// <summary>
        /// Inserts a WAR3 style string into the buffer.
        /// </summary>
        /// <param name="str">String to Insert.</param>
        public void InsertCString(string str)
        {
            byte[] temp = Encoding.UTF8.GetBytes(str);
            // Resizing adds one zero byte as terminator, so "abc" becomes 61 62 63 00. A '\0'
            // inside str would end the string early for ReadCString.
            Array.Resize(ref temp, (temp.Length + 1));
            Insert(temp);

        }
        /// <summary>
        /// Inserts a byte into the buffer.
        /// </summary>
        /// <param name="data">Byte to insert.</param>
        public void InsertByte(byte data)
        {
  
            byte[] temp = new byte[1];
            temp[0] = data;
            Insert(temp);
        }
        /// <summary>
        /// Inserts a 16bit integer into the buffer.
        /// </summary>
        /// <param name="data">Integer to insert.</param>
        public void InsertInt16(int data)
        {

            byte[] temp = new byte[2];
            for (int i = 0; i < 2; i++)
                temp[i] = (byte)(data >> (8 * i));
            Insert(temp);
        }
        /// <summary>
        /// Inserts a 32bit integer into the buffer.
        /// </summary>
        /// <param name="data">Integer to insert.</param>
        public void InsertInt32(Int32 data)
        {
   
            byte[] temp = new byte[4];
            for (int i = 0; i < 4; i++)
                temp[i] = (byte)(data >> (8 * i));
            Insert(temp);
        }
        /// <summary>
        /// Inserts a 64bit integer into the buffer.
        /// </summary>
        /// <param name="data">Integer to insert.</param>
        public void InsertInt64(Int64 data)
        {
    
            byte[] temp = new byte[8];
            for (int i = 0; i < 8; i++)
                temp[i] = (byte)(data >> (8 * i));
             Insert(temp);
        }

        public void InsertNTString(string data)
        {
            // UTF-16 little-endian code units followed by two zero bytes, so "ab" becomes 61 00 62
            // 00 00 00.
            byte[] nt = Encoding.Unicode.GetBytes(data);
            byte[] tmp = new byte[2];
            Insert(nt);
            Insert(tmp);
            
        }

    }
}
