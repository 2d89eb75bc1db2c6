/*
 * Computes 16-bit CRCs with polynomial 0x1021, most significant bit first, using a 256-entry table
 * built in the constructor. ComputeChecksum starts from the initial value on each call.
 * ComputeFileChecksum keeps a running value across calls so a file can be fed in chunks, and
 * initCrc restarts that value.
 */
using System;

namespace kPacketRead
{
    public class KCRC
    {
        private UInt16 file_crc;

        private UInt16 poly = 0x1021;
        private UInt16[] crc_table = new UInt16[256];
        private UInt16 initialValue = 0;

        public KCRC(int initValue)
        {
            this.initialValue = (UInt16)initValue;

            // table의 crc 계산
            for (int i = 0; i < 256; i++)
            {
                int j;
                UInt16 remainder = 0;
                // Each entry is the remainder of byte i placed in the high bits. For i = 1 the set
                // bit reaches bit 15 on the eighth step, so crc_table[1] = 0x1021.
                UInt16 dividen = (UInt16)(i << 8);

                for (j = 0; j < 8; j++)
                {
                    if (((remainder ^ dividen) & 0x8000) != 0)
                    {
                        remainder = (UInt16)(((remainder << 1) ^ poly));
                    }
                    else
                    {
                        remainder <<= 1;
                    }
                    dividen <<= 1;
                }
                crc_table[i] = remainder;
            }

            this.file_crc = initialValue;
        }

        public void initCrc()
        {
            this.file_crc = initialValue;
        }


        public int ComputeChecksum(byte[] bytes)
        {
            int j;
            UInt16 rem;

            rem = initialValue;
            for (j = 0; j < bytes.Length; j++)
            {
                // The high byte of the running CRC XORed with the input byte selects the table
                // entry. The cast truncates the shifted value back to 16 bits.
                UInt16 data = (UInt16)((rem >> 8) ^ bytes[j]);
                rem = (UInt16)((rem << 8) ^ crc_table[data]);
            }
            Console.WriteLine(" " + bytes.Length / 1024 + "Kb" + " OK");
            return rem;
        }

        public UInt16 ComputeFileChecksum(byte[] bytes)
        {
            int j;

            for (j = 0; j < bytes.Length; j++)
            {
                file_crc = (UInt16)((file_crc << 8) ^ crc_table[(file_crc >> 8) ^ bytes[j]]);
            }
            return this.file_crc;
        }

    }
}
