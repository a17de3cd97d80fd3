/*
 * Decompresses a DEFLATE-style stream of stored and Huffman-coded blocks into plain bytes.
 * CopyStream drives a Decoder in 4096-byte chunks, and Decoder.Read pulls block headers and block
 * data on demand from a BitReader that serves input least-significant bit first. Every output byte
 * is also written into an OutputWindow, a circular history from which back-references copy earlier
 * output. A back-reference that does not fit in the caller's buffer is kept in copyLength and
 * copyDistance and is finished at the start of the next Read call. Because state persists across
 * calls, one Decoder must read one stream from start to end.
 */
using System;
using System.IO;

internal sealed class Inflater {
    /// <summary>
    /// The loop stops only when Read returns 0, which happens once the last block is finished, so a
    /// short read does not end the copy early.
    /// </summary>
    public static void CopyStream(Stream input, Stream output) {
        byte[] buffer = new byte[4096];
        Inflater.Decoder decoder = new Inflater.Decoder(input);
        int read;
        while ((read = decoder.Read(buffer, 0, buffer.Length)) > 0) {
            output.Write(buffer, 0, read);
        }
    }

    public Inflater() {
    }

    /// <summary>
    /// Holds all decoding state between Read calls: the current block type (-1 means a new header
    /// is needed), the remaining stored bytes, the active trees and any unfinished back-reference.
    /// </summary>
    public sealed class Decoder {
        private Inflater.BitReader reader;
        private HuffmanTrees trees;
        /// <summary>
        /// Set from the header's first bit; once that block is exhausted, ReadBlockHeader returns
        /// false and the decoder finishes.
        /// </summary>
        private bool isLastBlock;
        private int storedRemaining;
        private long blockStart;
        private long blockEnd;
        private bool finished;
        /// <summary>
        /// Bytes of a back-reference not yet emitted because the caller's buffer filled up;
        /// copyDistance holds its distance.
        /// </summary>
        private int copyLength;
        /// <summary>
        /// True after the end-of-block symbol in a coded block; stored blocks set it at once, so
        /// only storedRemaining governs them.
        /// </summary>
        private bool endOfBlock;
        private Inflater.OutputWindow window = new Inflater.OutputWindow(32769);
        private int blockType = -1;
        private int copyDistance = -1;

        public Decoder(Stream stream) {
            reader = new Inflater.BitReader(stream);
        }

        /// <summary>
        /// Fills buffer with up to count bytes, crossing block boundaries as needed, and returns
        /// the number written; 0 means the stream is finished or count was 0.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count) {
            if (count == 0 || finished)
                return 0;
            int total = 0;
            while (total < count) {
                // A negative blockType means the previous block gave no more data, so the next
                // header is read; when there is none, finished is set and the bytes gathered so
                // far are returned.
                while (blockType < 0 && !finished)
                    finished = !ReadBlockHeader();
                if (finished)
                    break;
                int read = ReadBlockData(buffer, offset + total, count - total);
                // Zero bytes from a block means it is exhausted, and resetting blockType makes the
                // next pass read a new header. Example: a coded block ends after 10 bytes, so the
                // next call to ReadBlockData returns 0 and the header of the following block is
                // read.
                if (read > 0)
                    total += read;
                else
                    blockType = -1;
            }
            return total;
        }

        /// <summary>
        /// Reads the 1-bit last flag and the 2-bit type, then prepares the block. Type 0 aligns to
        /// a byte and reads a 16-bit length, type 1 takes its trees from ak.ig without reading a
        /// table, and type 2 reads code lengths from the stream and builds trees from them.
        /// </summary>
        private bool ReadBlockHeader() {
            if (isLastBlock)
                return false;
            blockStart = reader.bitPosition;
            isLastBlock = reader.ReadBits(1) > 0;
            blockType = reader.ReadBits(2);
            if (blockType == 0) {
                // Stored data starts on a byte boundary, so the unread bits of the current byte
                // are dropped before the length is read.
                reader.AlignToByte();
                int length = reader.ReadBits(16) ^ 0x5DA5;
                storedRemaining = length;
                trees = null;
                // Setting endOfBlock keeps the coded-data branch of ReadBlockData from running for
                // a stored block.
                endOfBlock = true;
            } else if (blockType == 1) {
                storedRemaining = 0;
                trees = ak.ig;
                endOfBlock = false;
            } else if (blockType == 2) {
                CodeEntry[] literalCodes, distanceCodes;
                ReadDynamicHeader(reader, out literalCodes, out distanceCodes);
                storedRemaining = 0;
                trees = ak.ip(literalCodes, distanceCodes);
                endOfBlock = false;
            }
            blockEnd = reader.bitPosition;
            return true;
        }

        /// <summary>
        /// Returns how many bytes were placed from offset on; returns 0 once the stored count is
        /// spent or the end-of-block symbol has been seen.
        /// </summary>
        private int ReadBlockData(byte[] buffer, int offset, int count) {
            int start = offset;
            if (blockType == 0) {
                if (storedRemaining > 0) {
                    int n = Math.Min(count, storedRemaining);
                    reader.ReadBytes(buffer, offset, n);
                    window.Write(buffer, offset, n);
                    offset += n;
                    storedRemaining -= n;
                }
            } else if (!endOfBlock) {
                // A back-reference left over from the previous call is finished before any new
                // symbol is decoded, so output stays in order.
                if (copyLength > 0)
                    CopyPending(buffer, ref offset, ref count);
                while (count > 0) {
                    int symbol = DecodeSymbol(reader, trees.LiteralTree);
                    // Symbol 256 ends the block; bytes already placed are still returned, and the
                    // next call returns 0.
                    endOfBlock = symbol == 256;
                    if (endOfBlock)
                        break;
                    // Symbols below 256 are literal bytes, while 257 to 285 start a back-reference
                    // whose length and distance are decoded next.
                    if (symbol < 256) {
                        buffer[offset++] = (byte)symbol;
                        window.Write((byte)symbol);
                        count--;
                    } else if (symbol <= 285) {
                        int length = DecodeLength(reader, symbol);
                        int distance = DecodeDistance(reader, trees.DistanceTree);
                        copyDistance = distance;
                        copyLength = length;
                        // CopyPending may emit only part of the match when count runs out; the
                        // remainder stays in copyLength for the next call.
                        CopyPending(buffer, ref offset, ref count);
                    }
                }
            }
            blockEnd = reader.bitPosition;
            return offset - start;
        }

        /// <summary>
        /// Emits min(copyLength, count) bytes of the match. Only min(length, distance) bytes exist
        /// behind the write position, so when the match is longer than its distance the fetched
        /// block is repeated, and each piece is written back to the window. Example: the window
        /// ends in A B with distance 2 and length 5, so data is AB, the loop emits AB twice and the
        /// final copy emits A, giving ABABA.
        /// </summary>
        private void CopyPending(byte[] buffer, ref int offset, ref int count) {
            int length = Math.Min(copyLength, count);
            byte[] data = window.CopyMatch(copyDistance, Math.Min(length, copyDistance));
            // The counters are reduced up front because the loop below consumes length as it goes.
            count -= length;
            copyLength -= length;
            while (length > data.Length) {
                Array.Copy(data, 0, buffer, offset, data.Length);
                offset += data.Length;
                length -= data.Length;
                window.Write(data, 0, data.Length);
            }
            Array.Copy(data, 0, buffer, offset, length);
            offset += length;
            window.Write(data, 0, length);
        }

        /// <summary>
        /// Decodes and discards up to count bytes in 1024-byte chunks; returns true only if all
        /// count bytes were there before the stream ended.
        /// </summary>
        public bool Skip(int count) {
            byte[] buffer = new byte[1024];
            int read;
            while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0) {
                count -= read;
            }
            return count <= 0;
        }

        /// <summary>
        /// Decodes and discards everything left until Read reports the end.
        /// </summary>
        public void SkipToEnd() {
            byte[] buffer = new byte[1024];
            while (Read(buffer, 0, 1024) > 0) {
            }
        }

        /// <summary>
        /// Walks from the root one bit at a time, 1 to Right and 0 to Left, until a leaf gives the
        /// symbol.
        /// </summary>
        private static int DecodeSymbol(Inflater.BitReader reader, HuffmanNode node) {
            while (node != null && !node.IsLeaf) {
                int bit = reader.ReadBits(1);
                node = bit > 0 ? node.Right : node.Left;
            }
            return node.Symbol;
        }

        /// <summary>
        /// The base and extra-bit count for the symbol come back through out parameters; when extra
        /// bits are nonzero, that many bits follow in the stream and are added to the base.
        /// </summary>
        private static int DecodeLength(Inflater.BitReader reader, int symbol) {
            int baseValue, extraBits;
            ak.ip(symbol, out baseValue, out extraBits);
            if (extraBits > 0)
                return baseValue + reader.ReadBits(extraBits);
            return baseValue;
        }

        /// <summary>
        /// The distance symbol is decoded with the distance tree, and its base and extra-bit count
        /// are looked up by symbol in ak.ik and ak.il.
        /// </summary>
        private static int DecodeDistance(Inflater.BitReader reader, HuffmanNode tree) {
            int symbol = DecodeSymbol(reader, tree);
            int baseValue = ak.ik[symbol];
            int extraBits = ak.il[symbol];
            if (extraBits > 0)
                return baseValue + reader.ReadBits(extraBits);
            return baseValue;
        }

        /// <summary>
        /// Reads the counts (literals 257 to 288, distances 1 to 32, code-length codes 4 to 19),
        /// then the 3-bit lengths of the code-length alphabet in the order given by ak.ih; entries
        /// that are not read stay 0. One decoded length sequence is shared: the first literalCount
        /// values go to the literal codes and the rest go to the distance codes.
        /// </summary>
        private void ReadDynamicHeader(Inflater.BitReader reader, out CodeEntry[] literalCodes, out CodeEntry[] distanceCodes) {
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = ak.ih;
            int[] codeLengths = new int[19];
            for (int i = 0; i < codeLengthCount; i++)
                codeLengths[order[i]] = reader.ReadBits(3);
            CodeEntry[] codeLengthCodes = ak.ip(codeLengths);
            HuffmanNode codeLengthTree = ak.mv(codeLengthCodes);
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
            literalCodes = new CodeEntry[literalCount];
            for (int i = 0; i < literalCount; i++)
                literalCodes[i].Code = lengths[i];
            ak.ip(literalCodes);
            distanceCodes = new CodeEntry[distanceCount];
            for (int i = 0; i < distanceCount; i++)
                distanceCodes[i].Code = lengths[i + literalCount];
            ak.ip(distanceCodes);
        }

        /// <summary>
        /// Decodes count code lengths with a run-length scheme: 0 to 15 are lengths, 16 repeats the
        /// previous length 3 to 6 times, and 17 and 18 leave runs of 3 to 10 and 11 to 138 zeros.
        /// Skipped slots stay 0 because a new int array starts zeroed.
        /// </summary>
        private static int[] ReadCodeLengths(Inflater.BitReader reader, HuffmanNode tree, int count) {
            int[] lengths = new int[count];
            int i = 0;
            while (i < count) {
                int symbol = DecodeSymbol(reader, tree);
                if (symbol < 16) {
                    lengths[i] = symbol;
                } else if (symbol == 16) {
                    int repeat = reader.ReadBits(2) + 3;
                    for (int j = 0; j < repeat; j++)
                        lengths[i + j] = lengths[i - 1];
                    // Advancing by repeat - 1 here plus the shared i++ below moves past exactly
                    // repeat entries. Example: symbol 18 with extra bits 0 skips 11 slots.
                    i += repeat - 1;
                } else if (symbol == 17) {
                    int repeat = reader.ReadBits(3) + 3;
                    i += repeat - 1;
                } else if (symbol == 18) {
                    int repeat = reader.ReadBits(7) + 11;
                    i += repeat - 1;
                }
                i++;
            }
            return lengths;
        }
    }

    /// <summary>
    /// Serves bits least-significant first from a 32-bit buffer: bitsInBuffer counts the loaded
    /// bits, bufferOffset counts those already consumed, and bitPosition counts every bit handed
    /// out or skipped.
    /// </summary>
    private sealed class BitReader {
        private uint bitBuffer;
        private int bufferOffset;
        private int bitsInBuffer;
        private Stream inputStream;
        internal long bitPosition;

        internal BitReader(Stream stream) {
            inputStream = stream;
        }

        /// <summary>
        /// read bits
        /// </summary>
        internal int ReadBits(int count) {
            // Loads whole bytes above the unread bits until count bits are available, masks out
            // the low count bits, then advances the offset. Example: with an empty buffer,
            // ReadBits(3) loads one byte and returns its low 3 bits; a following ReadBits(7) needs
            // 2 more bits, so it loads a byte at shift 8 and returns bits 3 to 9.
            bitPosition += count;
            int bits = count - (bitsInBuffer - bufferOffset);
            while (bits > 0) {
                // At end of stream ReadByte returns -1, and the checked cast then throws
                // OverflowException.
                bitBuffer |= checked((uint)inputStream.ReadByte()) << bitsInBuffer;
                bitsInBuffer += 8;
                bits -= 8;
            }
            int result = (int)(bitBuffer >> bufferOffset) & ((1 << count) - 1);
            bufferOffset += count;
            // When every loaded bit is consumed, the buffer resets. Otherwise, once a whole byte
            // or more is consumed it is shifted out, which keeps bufferOffset below 8 and leaves
            // the uint room for later loads. Example: after the 7-bit read above, an offset of 10
            // is shifted out, leaving 6 bits.
            if (bitsInBuffer == bufferOffset) {
                bitsInBuffer = bufferOffset = 0;
                bitBuffer = 0;
            } else if (bufferOffset >= 8) {
                bitBuffer >>= bufferOffset;
                bitsInBuffer -= bufferOffset;
                bufferOffset = 0;
            }
            return result;
        }

        /// <summary>
        /// Drops the unread remainder of the current byte and counts it in bitPosition, so the next
        /// read starts on a byte boundary of the stream.
        /// </summary>
        internal void AlignToByte() {
            if (bitsInBuffer != bufferOffset)
                bitPosition += bitsInBuffer - bufferOffset;
            bitsInBuffer = bufferOffset = 0;
            bitBuffer = 0;
        }

        internal void ReadBytes(byte[] buffer, int offset, int length) {
            // A stream may return fewer bytes than asked, so the read is repeated until all are in.
            inputStream.ReadExactly(buffer, offset, length);
            // Keeps bitPosition in step with the bytes just read, 8 bits for each.
            bitPosition += length << 3;
        }
    }

    /// <summary>
    /// Circular buffer of the most recent output; end is the next write index and wraps to 0 at
    /// size.
    /// </summary>
    private sealed class OutputWindow {
        private byte[] window;
        private int end;
        internal int size;
        internal long totalWritten;

        internal OutputWindow(int windowSize) {
            size = windowSize;
            window = new byte[windowSize];
        }

        internal void Write(byte value) {
            window[end++] = value;
            if (end >= size)
                end = 0;
            totalWritten++;
        }

        /// <summary>
        /// Copies count bytes at end and splits them into two copies when they run past the array's
        /// end; a run of size or more keeps only its last size bytes. Example: with size 10, end 8
        /// and count 4, 2 bytes go to 8..9 and 2 to 0..1, leaving end at 2.
        /// </summary>
        internal void Write(byte[] buffer, int offset, int count) {
            totalWritten += count;
            if (count < size) {
                if (end + count > size) {
                    int first = size - end;
                    int rest = end + count - size;
                    Array.Copy(buffer, offset, window, end, first);
                    Array.Copy(buffer, offset + first, window, 0, rest);
                    end = rest;
                    return;
                }
                Array.Copy(buffer, offset, window, end, count);
                end += count;
                if (end == size)
                    end = 0;
            } else {
                Array.Copy(buffer, offset + count - size, window, 0, size);
                end = 0;
            }
        }

        /// <summary>
        /// Returns length bytes starting distance back from end. When distance exceeds end, the
        /// start lies in the wrapped part, so tail bytes come from the array's end and the rest
        /// from index 0. Example: with size 10, end 3, distance 5 and length 4, the bytes come from
        /// indices 8, 9, 0 and 1.
        /// </summary>
        internal byte[] CopyMatch(int distance, int length) {
            byte[] result = new byte[length];
            if (end < distance) {
                int tail = distance - end;
                if (tail < length) {
                    Array.Copy(window, size - tail, result, 0, tail);
                    Array.Copy(window, 0, result, tail, length - tail);
                } else {
                    Array.Copy(window, size - tail, result, 0, length);
                }
            } else {
                Array.Copy(window, end - distance, result, 0, length);
            }
            return result;
        }
    }
}
