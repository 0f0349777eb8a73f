namespace MivoLin.MultiMedia.OSDServices
{
    public class BitBuffer
    {

        private byte[] data;
        private int nibble_offset;
        private int index;
        private bool byteAligned=true;
        private int twoBitOffset = 0;
        public BitBuffer (byte[] data)
        {
            this.data = data;
            nibble_offset = 0;
            index = 0;
            byteAligned = true;
        }


        public bool IsByteAligned()
        {
            return byteAligned && twoBitOffset == 0;
        }

        public bool HasMoreData()
        {
            
            // True only while at least two bytes remain from index. The last byte is never
            // reported as available, which keeps an unaligned GetByte within bounds.
            if (data.Length > index+1)
            {
                return true;
            }
            return false;
        }

        public int GetByte()
        {
           
            
            int value=0;
            if (byteAligned)
            {
                //nibble called before this call, we are fine directly copying
                value = data[index++];
                
            }
            else
            {
                //data is not byte aligned, we have to read the last nibble of the
                //first byte, and the first nibble of the second byte and shift the nibbles
                //around
                value = (data[index] & 0x0f) << 4 | ((data[index + 1] & 0xf0) >> 4);
                index++;
            }
            return value;
        }

        public int GetNibble()
        {
            
            int value = 0;
            if (byteAligned)
            {
                // Nibbles are read high first. The low nibble read then moves on to the next byte.
                value = (data[index] & 0xf0)>>4;
                byteAligned = false;
            }
            else
            {
                value = data[index] & 0x0f;
                index++;
                byteAligned = true;
                
            }
            return value;
        }

        public int GetTwoBits()
        {
            // The high pair of the current nibble first; the low pair then moves on to the next nibble.
            int nibble = byteAligned ? (data[index] & 0xf0) >> 4 : data[index] & 0x0f;
            int value = twoBitOffset == 0 ? nibble >> 2 : nibble & 0x3;
            twoBitOffset ^= 1;
            if (twoBitOffset == 0)
            {
                GetNibble();
            }
            return value;
        }
 

    }
}
