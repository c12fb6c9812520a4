/*
 * Computes a table-driven CRC over a byte range, one table lookup per byte, for Pod's packet
 * framing. PackPacket stores the value's two low bytes after the end marker, and TransactMx
 * recomputes it over a received answer and compares. The 256-entry lookup table is static and
 * filled once by the static constructor, before any member of the class is used. The singleton
 * instance therefore holds no state of its own. Every call reads the same table and keeps its
 * running value in locals, so concurrent callers do not disturb each other.
 */
using System.Threading;

namespace Cyravia
{
	public class Crc
    {
		/// <summary>
		/// Lock object for GetCrc; Monitor locks on this string reference.
		/// </summary>
		private static string singletonMutex_ = "Crc_Mutex";
		private static Crc instance_ = null;
		/// <summary>
		/// Indexed by the low byte of (data XOR crc), so it needs all 256 entries. Every entry fits
		/// in 16 bits, and the crc starts at 0, so a result never exceeds 0xFFFF; the two bytes Pod
		/// stores hold the whole value.
		/// </summary>
		private static uint[] crctbl = new uint[256];

		/// <summary>
		/// Lazily creates the single instance under the lock, so threads racing on the first call
		/// all receive the same object.
		/// </summary>
		public static Crc GetCrc()
		{
			Monitor.Enter(singletonMutex_);
			try
			{
				if (instance_ == null)
				{
					instance_ = new Crc();
				}
				return instance_;
			}
			finally
			{
				// In finally so the lock is released even when the constructor throws.
				Monitor.Exit(singletonMutex_);
			}
		}

		/// <summary>
		/// Folds bytes startIndex to startIndex+length-1 into a crc that starts at 0 and returns
		/// it. No range checks are made: a range running past the buffer throws
		/// IndexOutOfRangeException, and a length of 0 or less skips the loop and returns 0.
		/// </summary>
		public uint calculate_crc(byte[] buffer, int startIndex, int length)
        {
            uint crc = 0;
            // Exclusive end; PackPacket passes bufsize-2 so the two CRC bytes themselves are left
            // out.
            int endIndex = startIndex + length;
 
            for (int i= startIndex; i < endIndex; i++)
            {
                byte data = buffer[i];
                // The low byte of crc XOR the data byte picks the entry, and the crc shifted right
                // by 8 is folded in. Worked example for bytes 01 00: first crctbl[1]=0xc0c1 ^ 0 =
                // 0xc0c1; then index 0xc1=193 gives 0x90c1 ^ 0x00c0 = 0x9001.
                crc = crctbl[(data ^ crc) & 0xff] ^ (crc >> 8);
            }
                    
            return( crc );
	    }

		/// <summary>
		/// The same single-byte step as the loop in calculate_crc. Starting from init_crc's 0 and
		/// applying it to each byte in turn yields calculate_crc's result.
		/// </summary>
		private uint update_crc(uint crc, byte data)
		{
			crc = crctbl[(data ^ crc) & 0xff] ^ (crc >> 8);
			return crc;
		}

		/// <summary>
		/// The starting value, matching the 0 that calculate_crc begins with.
		/// </summary>
		private uint init_crc()
		{
			return 0;
		}

		/// <summary>
		/// Runs once, before the first use of any member, and assigns all 256 indexes 0 to 255
		/// explicitly. No other code writes the table afterwards.
		/// </summary>
		static Crc()
		{
			crctbl[0] = 0x0000;

			crctbl[1] = 0xc0c1;
			crctbl[2] = 0xc181;
			crctbl[3] = 0x0140;

			crctbl[4] = 0xc301;
			crctbl[5] = 0x03c0;
			crctbl[6] = 0x0280;
			crctbl[7] = 0xc241;

			crctbl[8] = 0xc601;
			crctbl[9] = 0x06c0;
            
            crctbl[10] = 0x0780;
			crctbl[11] = 0xc741;

			crctbl[12] = 0x0500;
			crctbl[13] = 0xc5c1;
			crctbl[14] = 0xc481;
			crctbl[15] = 0x0440;

			crctbl[16] = 0xcc01;
			crctbl[17] = 0x0cc0;

			crctbl[18] = 0x0d80;
			crctbl[19] = 0xcd41;

		    crctbl[20] = 0x0f00;
			crctbl[21] = 0xcfc1;
			crctbl[22] = 0xce81;
			crctbl[23] = 0x0e40;

			crctbl[24] = 0x0a00;
			crctbl[25] = 0xcac1;
			crctbl[26] = 0xcb81;
			crctbl[27] = 0x0b40;

			crctbl[28] = 0xc901;
			crctbl[29] = 0x09c0;

			crctbl[30] = 0x0880;
			crctbl[31] = 0xc841;

			crctbl[32] = 0xd801;
			crctbl[33] = 0x18c0;
			crctbl[34] = 0x1980;

			crctbl[35] = 0xd941;

			crctbl[36] = 0x1b00;
			crctbl[37] = 0xdbc1;
			crctbl[38] = 0xda81;
			crctbl[39] = 0x1a40;

			crctbl[40] = 0x1e00;
			crctbl[41] = 0xdec1;
			crctbl[42] = 0xdf81;
			crctbl[43] = 0x1f40;

			crctbl[44] = 0xdd01;
			crctbl[45] = 0x1dc0;
			crctbl[46] = 0x1c80;
			crctbl[47] = 0xdc41;

			crctbl[48] = 0x1400;
			crctbl[49] = 0xd4c1;
			crctbl[50] = 0xd581;
			crctbl[51] = 0x1540;

			crctbl[52] = 0xd701;
			crctbl[53] = 0x17c0;
			crctbl[54] = 0x1680;
			crctbl[55] = 0xd641;

			crctbl[56] = 0xd201;
			crctbl[57] = 0x12c0;
			crctbl[58] = 0x1380;
			crctbl[59] = 0xd341;

			crctbl[60] = 0x1100;
			crctbl[61] = 0xd1c1;
			crctbl[62] = 0xd081;
			crctbl[63] = 0x1040;

			crctbl[64] = 0xf001;
			crctbl[65] = 0x30c0;
			crctbl[66] = 0x3180;
			crctbl[67] = 0xf141;

			crctbl[68] = 0x3300;
			crctbl[69] = 0xf3c1;
			crctbl[70] = 0xf281;
			crctbl[71] = 0x3240;

			crctbl[72] = 0x3600;
			crctbl[73] = 0xf6c1;
			crctbl[74] = 0xf781;
			crctbl[75] = 0x3740;

			crctbl[76] = 0xf501;
			crctbl[77] = 0x35c0;
			crctbl[78] = 0x3480;
			crctbl[79] = 0xf441;

			crctbl[80] = 0x3c00;
			crctbl[81] = 0xfcc1;
			crctbl[82] = 0xfd81;
			crctbl[83] = 0x3d40;

			crctbl[84] = 0xff01;
			crctbl[85] = 0x3fc0;
			crctbl[86] = 0x3e80;
			crctbl[87] = 0xfe41;

			crctbl[88] = 0xfa01;
			crctbl[89] = 0x3ac0;
			crctbl[90] = 0x3b80;
			crctbl[91] = 0xfb41;

			crctbl[92] = 0x3900;
			crctbl[93] = 0xf9c1;
			crctbl[94] = 0xf881;
			crctbl[95] = 0x3840;

			crctbl[96] = 0x2800;
			crctbl[97] = 0xe8c1;
			crctbl[98] = 0xe981;
			crctbl[99] = 0x2940;

			crctbl[100] = 0xeb01;
			crctbl[101] = 0x2bc0;
			crctbl[102] = 0x2a80;
			crctbl[103] = 0xea41;

			crctbl[104] = 0xee01;
			crctbl[105] = 0x2ec0;
			crctbl[106] = 0x2f80;
			crctbl[107] = 0xef41;

			crctbl[108] = 0x2d00;
			crctbl[109] = 0xedc1;
			crctbl[110] = 0xec81;
			crctbl[111] = 0x2c40;

			crctbl[112] = 0xe401;
			crctbl[113] = 0x24c0;
			crctbl[114] = 0x2580;
			crctbl[115] = 0xe541;

			crctbl[116] = 0x2700;
			crctbl[117] = 0xe7c1;
			crctbl[118] = 0xe681;
			crctbl[119] = 0x2640;

			crctbl[120] = 0x2200;
			crctbl[121] = 0xe2c1;
			crctbl[122] = 0xe381;
			crctbl[123] = 0x2340;

			crctbl[124] = 0xe101;
			crctbl[125] = 0x21c0;
			crctbl[126] = 0x2080;
			crctbl[127] = 0xe041;

			crctbl[128] = 0xa001;
			crctbl[129] = 0x60c0;
			crctbl[130] = 0x6180;
			crctbl[131] = 0xa141;

			crctbl[132] = 0x6300;
			crctbl[133] = 0xa3c1;
			crctbl[134] = 0xa281;
			crctbl[135] = 0x6240;

			crctbl[136] = 0x6600;
			crctbl[137] = 0xa6c1;
			crctbl[138] = 0xa781;
			crctbl[139] = 0x6740;

			crctbl[140] = 0xa501;
			crctbl[141] = 0x65c0;
			crctbl[142] = 0x6480;
			crctbl[143] = 0xa441;

			crctbl[144] = 0x6c00;
			crctbl[145] = 0xacc1;
			crctbl[146] = 0xad81;
			crctbl[147] = 0x6d40;

			crctbl[148] = 0xaf01;
			crctbl[149] = 0x6fc0;
			crctbl[150] = 0x6e80;
			crctbl[151] = 0xae41;

			crctbl[152] = 0xaa01;
			crctbl[153] = 0x6ac0;
			crctbl[154] = 0x6b80;
			crctbl[155] = 0xab41;

			crctbl[156] = 0x6900;
			crctbl[157] = 0xa9c1;
			crctbl[158] = 0xa881;
			crctbl[159] = 0x6840;

			crctbl[160] = 0x7800;
			crctbl[161] = 0xb8c1;
			crctbl[162] = 0xb981;
			crctbl[163] = 0x7940;

			crctbl[164] = 0xbb01;
			crctbl[165] = 0x7bc0;
			crctbl[166] = 0x7a80;
			crctbl[167] = 0xba41;

			crctbl[168] = 0xbe01;
			crctbl[169] = 0x7ec0;
			crctbl[170] = 0x7f80;
			crctbl[171] = 0xbf41;

			crctbl[172] = 0x7d00;
			crctbl[173] = 0xbdc1;
			crctbl[174] = 0xbc81;
			crctbl[175] = 0x7c40;

			crctbl[176] = 0xb401;
			crctbl[177] = 0x74c0;
			crctbl[178] = 0x7580;
			crctbl[179] = 0xb541;

			crctbl[180] = 0x7700;
			crctbl[181] = 0xb7c1;
			crctbl[182] = 0xb681;
			crctbl[183] = 0x7640;

			crctbl[184] = 0x7200;
			crctbl[185] = 0xb2c1;
			crctbl[186] = 0xb381;
			crctbl[187] = 0x7340;

			crctbl[188] = 0xb101;
			crctbl[189] = 0x71c0;
			crctbl[190] = 0x7080;
			crctbl[191] = 0xb041;

			crctbl[192] = 0x5000;
			crctbl[193] = 0x90c1;
			crctbl[194] = 0x9181;
			crctbl[195] = 0x5140;

			crctbl[196] = 0x9301;
			crctbl[197] = 0x53c0;
			crctbl[198] = 0x5280;
			crctbl[199] = 0x9241;

			crctbl[200] = 0x9601;
			crctbl[201] = 0x56c0;
			crctbl[202] = 0x5780;
			crctbl[203] = 0x9741;

			crctbl[204] = 0x5500;
			crctbl[205] = 0x95c1;
			crctbl[206] = 0x9481;
			crctbl[207] = 0x5440;

			crctbl[208] = 0x9c01;
			crctbl[209] = 0x5cc0;
			crctbl[210] = 0x5d80;
			crctbl[211] = 0x9d41;

			crctbl[212] = 0x5f00;
			crctbl[213] = 0x9fc1;
			crctbl[214] = 0x9e81;
			crctbl[215] = 0x5e40;

			crctbl[216] = 0x5a00;
			crctbl[217] = 0x9ac1;
			crctbl[218] = 0x9b81;
			crctbl[219] = 0x5b40;

			crctbl[220] = 0x9901;
			crctbl[221] = 0x59c0;
			crctbl[222] = 0x5880;
			crctbl[223] = 0x9841;

			crctbl[224] = 0x8801;
			crctbl[225] = 0x48c0;
			crctbl[226] = 0x4980;
			crctbl[227] = 0x8941;

			crctbl[228] = 0x4b00;
			crctbl[229] = 0x8bc1;
			crctbl[230] = 0x8a81;
			crctbl[231] = 0x4a40;

			crctbl[232] = 0x4e00;
			crctbl[233] = 0x8ec1;
			crctbl[234] = 0x8f81;
			crctbl[235] = 0x4f40;

			crctbl[236] = 0x8d01;
			crctbl[237] = 0x4dc0;
			crctbl[238] = 0x4c80;
			crctbl[239] = 0x8c41;

			crctbl[240] = 0x4400;
			crctbl[241] = 0x84c1;
			crctbl[242] = 0x8581;
			crctbl[243] = 0x4540;

			crctbl[244] = 0x8701;
			crctbl[245] = 0x47c0;
			crctbl[246] = 0x4680;
			crctbl[247] = 0x8641;

			crctbl[248] = 0x8201;
			crctbl[249] = 0x42c0;
			crctbl[250] = 0x4380;
			crctbl[251] = 0x8341;

			crctbl[252] = 0x4100;
			crctbl[253] = 0x81c1;
			crctbl[254] = 0x8081;
			crctbl[255] = 0x4040;
		}
	}
}
