using System;

namespace socketplugin {
    /// <summary>
    /// Growable byte buffer with one cursor c shared by reads and writes, and b as the high-water
    /// length.
    /// </summary>
    public class BufferData {
        private byte[] array;
        private int b;
        private int c;
        private byte paritybit;
        private byte readparitybit;

        public BufferData() {
            array = new byte[0];
            c = 0;
        }

        public BufferData(byte[] abyte0) {
            array = abyte0;
            c = 0;
            b = abyte0.Length;
        }

        public void writeByte(byte byte0) {
            // No bounds growth here; callers must call ensureAvail first or this throws
            // IndexOutOfRangeException.
            array[c++] = byte0;
            // Running XOR of every byte written since the last resetParityBit.
            paritybit ^= byte0;
            a();
        }

        public void resetParityBit() {
            paritybit = 0;
        }

        public byte getPatityBit() {
            return paritybit;
        }

        /// <summary>
        /// Keeps b at the furthest position ever written, so rewinding with setPosition never
        /// shrinks the length.
        /// </summary>
        private void a() {
            if (c > b) {
                b = c;
            }
        }

        /// <summary>
        /// Grows to exactly c + ii, with no spare room, so each write that runs past the end
        /// reallocates.
        /// </summary>
        public void ensureAvail(int ii) {
            int d = c + ii;
            if (d > array.Length) {
                byte[] e = new byte[d];
                // Copies only the first b bytes, which is everything written so far.
                Array.Copy(array, 0, e, 0, b);
                array = e;
            }
        }

        public void writeBytes(byte[] abyte0, int i, int j) {
            Array.Copy(abyte0, i, array, c, j);
            c += j;
            a();
        }

        public byte readByte() {
            byte d = array[c++];
            readparitybit ^= d;
            return d;
        }

        public void resetReadParityBit() {
            readparitybit = 0;
        }

        public byte getReadPatityBit() {
            return readparitybit;
        }

        /// <summary>
        /// Throws if fewer than i bytes remain after c; a negative i throws from the array
        /// allocation.
        /// </summary>
        public byte[] readBytes(int i) {
            byte[] d = new byte[i];
            Array.Copy(array, c, d, 0, i);
            c += i;

            return d;
        }

        public byte[] getData() {
            return array;
        }

        public int getLength() {
            return b;
        }

        public int getPosition() {
            return c;
        }

        public void setPosition(int i) {
            c = i;
        }

        public int getCapacity() {
            return array.Length;
        }
    }
}
