using System;
using System.Text;

namespace FileManagerProtocol
{
	/// <summary>
	/// contain some usefull function to manage 32bits variable
	/// </summary>
	public class Utilities
	{
		/// <summary>
		/// get the 8 lsb bits of input 16 bits variable
		/// </summary>
		/// <param name="code">input 16 bits variable</param>
		/// <returns>the 8 lsb bits of <paramref name="code">code</paramref></returns>
		public static byte GetLeastSignificantByte (UInt16 code)
		{
			byte LSB = (byte)(code & (byte)(0X00FF));
			return (LSB);
		}


		/// <summary>
		/// get the 8 msb bits of input 16 bits variable
		/// </summary>
		/// <param name="code">input 16 bits variable</param>
		/// <returns>the 8 msb bits of <paramref name="code">code</paramref></returns>
		public static byte GetMostSignificantByte (UInt16 code)
		{
			byte MSB;
            UInt16 MSBTemp = (UInt16)(code >> 8);
            MSB = (byte)(MSBTemp & (byte)(0X00FF));
			return (MSB);
		}


		/// <summary>
		/// This function provides the 16-bit equivalent of the 2 input byte
		/// </summary>
		/// <param name="byte0">most significant byte</param>
		/// <param name="byte1">least significant byte</param>
		/// <returns>16 bits variable containing the 2 byte</returns>
        public static UInt16 FromByteTo16(byte byte0, byte byte1)
		{
            // Big-endian: 0x12 and 0x34 give 0x1234. byte0 times 0x100 peaks at 0xFF00, so the
            // 16-bit product cannot overflow.
            UInt16 ret_16 = byte0;
			ret_16 *= 0X100;
			ret_16 += (byte1);
			
			return (ret_16);
		}


		/// <summary>
		/// return 32bits signed interger from 4 bytes unsigned charcater
		/// </summary>
		/// <param name="byte0">highest weight in the 32 bit variable</param>
		/// <param name="byte1">high middle weight in the 32 bit variable</param>
		/// <param name="byte2">low middle weight in the 32 bit variable</param>
		/// <param name="byte3">lowest weight in the 32 bit variable</param>
		/// <returns>The integer conversion result</returns>
		public static Int32 FromByteTo32(byte byte0, byte byte1, byte byte2, byte byte3)
		{
			// A byte0 of 0x80 or more overflows Int32 in the default unchecked context and gives a
			// negative result. Callers cast back to UInt32, which restores the bits; for example
			// 0x80,0,0,1 gives 0x80000001.
			Int32 ret_32 = (Int32)(byte0 * 0X1000000);

			ret_32 += (Int32)(byte1 * 0X10000);
			ret_32 += (Int32)(byte2 * 0X100);
			ret_32 += (Int32)(byte3);
			return (ret_32);
		}

		/// <summary>
		/// Converts a variable in a family of bytes of size 4 where byte [0] is the Msb and [3] the Lsb
		/// </summary>
		/// <param name="value">the variable to convert</param>
		/// <returns>array of size 4 corresponding to the variable value</returns>
		public static byte[] From32ToByte(Int64 value)
		{
			// Takes Int64 so both UInt32 and Int32 arguments convert implicitly. Bits above 32 are
			// dropped. 0x12345678 gives 12 34 56 78.
			byte[] data32 = new byte[4];    
			// we do not check the bounds
			data32[0] = (byte)((value & 0xFF000000) >> 24);
			data32[1] = (byte)((value & 0X00FF0000) >> 16);
			data32[2] = (byte)((value & 0X0000FF00) >> 8);
			data32[3] = (byte)((value & 0X000000FF));
			return data32;
		}
	
        public static string ConvertBytesTabToStringHex(byte[] tab)
        {
            StringBuilder str = new StringBuilder(tab.Length * 2);

            foreach (byte caracter in tab)
            {
                // Two uppercase hex digits per byte: 0x0A and 0xFF give "0AFF".
                str.Append(caracter.ToString("X2"));
            }

            return str.ToString();
        }
		
		public static string ConvertBytesTabToString(string tab)
		{
			StringBuilder str = new StringBuilder (tab.Length/2);
			
			// Reads digit pairs, so an odd trailing digit is ignored. Each pair becomes the char
			// with that code. A non-hex pair throws FormatException.
			for (int i = 0; i < tab.Length -1; i+=2)
			{
				string str2 = tab.Substring(i, 2);
				byte @byte = byte.Parse (str2, System.Globalization.NumberStyles.HexNumber);
				str.Append((char)@byte);
			}
            return str.ToString();
		}
	
	}
}
