using System;

namespace socketplugin {
    /// <summary>
    /// Growable byte buffer with one cursor, position, shared by reads and writes, and length as the
    /// high-water mark.
    /// </summary>
    public class BufferData {
        private byte[] array;
        private int length;
        private int position;
        private byte paritybit;
        private byte readparitybit;

        public BufferData() {
            array = new byte[0];
            position = 0;
        }

        public BufferData(byte[] data) {
            array = data;
            position = 0;
            length = data.Length;
        }

        public void writeByte(byte value) {
            // No bounds growth here; callers must call ensureAvail first or this throws
            // IndexOutOfRangeException.
            array[position++] = value;
            // Running XOR of every byte written since the last resetParityBit.
            paritybit ^= value;
            updateLength();
        }

        public void resetParityBit() {
            paritybit = 0;
        }

        public byte getPatityBit() {
            return paritybit;
        }

        /// <summary>
        /// Keeps length at the furthest position ever written, so rewinding with setPosition never
        /// shrinks the length.
        /// </summary>
        private void updateLength() {
            if (position > length) {
                length = position;
            }
        }

        /// <summary>
        /// Grows to exactly position + count, with no spare room, so each write that runs past the
        /// end reallocates.
        /// </summary>
        public void ensureAvail(int count) {
            int needed = position + count;
            if (needed > array.Length) {
                byte[] grown = new byte[needed];
                // Copies only the first length bytes, which is everything written so far.
                Array.Copy(array, 0, grown, 0, length);
                array = grown;
            }
        }

        public void writeBytes(byte[] data, int offset, int count) {
            Array.Copy(data, offset, array, position, count);
            position += count;
            updateLength();
        }

        public byte readByte() {
            byte value = array[position++];
            readparitybit ^= value;
            return value;
        }

        public void resetReadParityBit() {
            readparitybit = 0;
        }

        public byte getReadPatityBit() {
            return readparitybit;
        }

        /// <summary>
        /// Throws if fewer than count bytes remain after position; a negative count throws from the
        /// array allocation.
        /// </summary>
        public byte[] readBytes(int count) {
            byte[] data = new byte[count];
            Array.Copy(array, position, data, 0, count);
            position += count;

            return data;
        }

        public byte[] getData() {
            return array;
        }

        public int getLength() {
            return length;
        }

        public int getPosition() {
            return position;
        }

        public void setPosition(int position) {
            this.position = position;
        }

        public int getCapacity() {
            return array.Length;
        }
    }
}
