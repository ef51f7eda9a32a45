/*
 * Buffers received bytes and extracts fixed-size commands from them in one of three framing modes
 * selected by the command's Type. CopyDataToBuffer appends at m_buffSize. IsCommandInBuffer
 * searches from m_buffPosition and, on success, leaves it at the command's first byte.
 * CopyDataToDataOut then copies the payload and moves past the command, relying on the position a
 * successful search set, so the calls must come in that order. When no full command is present,
 * the analyzers shift the unconsumed bytes to index 0 to await more data, or drop them all.
 */
using System;

namespace I2C_ScriptEngine
{
    /// <summary>
    /// NOT_SYNC takes the next cmdSize bytes as they are, HALF_SYNC first looks for Header, and
    /// FULL_SYNC also requires Tail at the command's end.
    /// </summary>
    public enum RX8_CMD_TYPE
    {
       NOT_SYNC    = 0,
       HALF_SYNC   = 1,
       FULL_SYNC   = 2,
    };


    public class CommandProcessorRX8
    {
        private const int m_buffInitSize = 16384;

        /// <summary>
        /// Next unconsumed byte; consumed bytes before it are only reclaimed when data is shifted
        /// to the front or both indices reset.
        /// </summary>
        private int m_buffPosition;
        /// <summary>
        /// End of valid data, where the next append writes.
        /// </summary>
        private int m_buffSize;
        private Byte[] buffer;

        public CommandProcessorRX8()
        {
            m_buffPosition = 0;
            m_buffSize = 0;
            buffer = new Byte[m_buffInitSize];
        }

        /// <summary>
        /// Succeeds when cmdSize bytes remain from m_buffPosition, otherwise shifts the remainder
        /// to index 0. The ref parameters share the fields' names, so writes here update the
        /// processor's own indices.
        /// </summary>
        private Boolean AnalyzeNotSyncCommand(CommandInfoRX8 cmdInfo, ref Byte[] buff, ref Int32 m_buffPosition, ref Int32 m_buffSize)
        {
            if ((m_buffPosition + cmdInfo.cmdSize) > m_buffSize)
            {
                Int32 i = m_buffSize - m_buffPosition;
                Int32 k = 0;
                Int32 j;
                for (j = m_buffPosition; k < i; j++)
                {
                    buff[k] = buff[j];
                    k++;
                }
                m_buffPosition = 0;
                m_buffSize = k;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Succeeds only when the whole Header is found and the full command fits, leaving
        /// m_buffPosition at the header.
        /// </summary>
        private Boolean AnalyzeHalfSyncCommand(CommandInfoRX8 cmdInfo, ref Byte[] buff, ref Int32 m_buffPosition, ref Int32 m_buffSize)
        {
            Int32 i;
            Int32 j;
            Int32 matchedHeaderBytes;
            Int32 headerStart;

            matchedHeaderBytes = 0;
            j = 0;
            headerStart = 0;

            for (i = m_buffPosition; i < m_buffSize; i++)
            {
                if (buff[i] == cmdInfo.Header[j++])
                {
                    headerStart = i;
                    matchedHeaderBytes++;
                }
                else
                {
                    if (matchedHeaderBytes > 0)
                    {
                        // After a partial match fails, the search restarts at the byte after the
                        // partial match's first byte.
                        i -= matchedHeaderBytes;
                    }
                    j = 0;
                    matchedHeaderBytes = 0;
                }

                if (matchedHeaderBytes == cmdInfo.Header.Length)
                {
                    break;
                }
            }

            // headerStart held the last matched index, so this gives the first; a two-byte header
            // matched at 5 and 6 gives 6 + 1 - 2 = 5.
            headerStart = headerStart + 1 - matchedHeaderBytes;

            if (matchedHeaderBytes == cmdInfo.Header.Length && (headerStart + cmdInfo.cmdSize <= m_buffSize))
            {
                m_buffPosition = headerStart;
                return true;
            }
            // A header cut off at the buffer end, or a full header whose command is still
            // incomplete, is kept by shifting the bytes from headerStart to index 0.
            if (((matchedHeaderBytes < cmdInfo.Header.Length && matchedHeaderBytes > 0)) ||
                (matchedHeaderBytes == cmdInfo.Header.Length && (headerStart + cmdInfo.Header.Length == m_buffSize)) ||
                (matchedHeaderBytes == cmdInfo.Header.Length && (headerStart + cmdInfo.cmdSize > m_buffSize)))
            {
                j = 0;
                for (i = headerStart; i < m_buffSize; i++)
                {
                    buff[j] = buff[i];
                    j++;
                }
                m_buffPosition = 0;
                m_buffSize = j;
                return false;
            }
            // No header bytes are pending at the end of the scan, so all buffered data is dropped.
            m_buffPosition = m_buffSize = 0;
            return false;
        }

        /// <summary>
        /// After each header found, Tail must sit at headerStart + cmdSize - Tail.Length; a header
        /// whose tail fails is skipped.
        /// </summary>
        private Boolean AnalyzeFullSyncCommand(CommandInfoRX8 cmdInfo, ref Byte[] buff, ref Int32 m_buffPosition, ref Int32 m_buffSize)
        {
            Int32 i;
            Int32 j;
            Int32 matchIndex;
            Int32 matchedHeaderBytes;
            Int32 matchedTailBytes;
            Int32 headerStart;
            Int32 tailStart;

            headerStart = 0;
            tailStart = 0;
            matchedHeaderBytes = 0;
            matchedTailBytes = 0;

            for (i = m_buffPosition; i < m_buffSize; i++)
            {
                matchedHeaderBytes = 0;
                j = i;
                matchIndex = 0;

                for (; j < m_buffSize; j++)
                {
                    if (buff[j] == cmdInfo.Header[matchIndex++])
                    {
                        headerStart = j;
                        matchedHeaderBytes++;
                    }
                    else
                    {
                        if (matchedHeaderBytes > 0)
                        {
                            j -= matchedHeaderBytes;
                        }
                        matchIndex = 0;
                        matchedHeaderBytes = 0;
                    }

                    if (matchedHeaderBytes == cmdInfo.Header.Length)
                    {
                        break;
                    }
                }

                headerStart = headerStart + 1 - matchedHeaderBytes;

                // Keep and wait when the header is incomplete or the tail region starts at or past
                // m_buffSize; with the header at 10, cmdSize 8 and Tail length 2, the tail starts
                // at 16, so m_buffSize 16 waits.
                if (((matchedHeaderBytes < cmdInfo.Header.Length && matchedHeaderBytes > 0)) ||
                    (matchedHeaderBytes == cmdInfo.Header.Length && (headerStart + cmdInfo.Header.Length == m_buffSize)) ||
                    (matchedHeaderBytes == cmdInfo.Header.Length && (headerStart + cmdInfo.cmdSize - cmdInfo.Tail.Length >= m_buffSize)))
                {
                    int k = 0;
                    int l = 0;
                    for (k = headerStart; k < m_buffSize; k++)
                    {
                        buff[l] = buff[k];
                        l++;
                    }
                    m_buffPosition = 0;
                    m_buffSize = l;
                    return false;
                }
                if (matchedHeaderBytes != cmdInfo.Header.Length)
                {
                    m_buffPosition = m_buffSize = 0;
                    return false;
                }

                matchedTailBytes = 0;

                j = headerStart + cmdInfo.cmdSize - cmdInfo.Tail.Length;
                matchIndex = 0;
                for (; j < m_buffSize; j++)
                {
                    if (buff[j] != cmdInfo.Tail[matchIndex++])
                    {
                        break;
                    }
                    tailStart = j;
                    matchedTailBytes++;

                    if (matchedTailBytes == cmdInfo.Tail.Length)
                    {
                        break;
                    }
                }

                tailStart = tailStart + 1 - matchedTailBytes;

                // A tail matched partially up to the buffer end may still complete, so the command
                // is kept for more data.
                if (((matchedTailBytes > 0 && matchedTailBytes < cmdInfo.Tail.Length)) && ((headerStart + cmdInfo.cmdSize - cmdInfo.Tail.Length + matchedTailBytes) == m_buffSize))
                {
                    int k = 0;
                    int l = 0;
                    for (k = headerStart; k < m_buffSize; k++)
                    {
                        buff[l] = buff[k];
                        l++;
                    }
                    m_buffPosition = 0;
                    m_buffSize = l;
                    return false;
                }
                if (matchedTailBytes == cmdInfo.Tail.Length && ((tailStart + cmdInfo.Tail.Length) <= m_buffSize))
                {
                    m_buffPosition = headerStart;
                    return true;
                }
                // The loop's i++ then resumes the search at headerStart + Header.Length, just
                // after this header.
                if (matchedTailBytes != cmdInfo.Tail.Length)
                {
                    i = headerStart + cmdInfo.Header.Length - 1;
                }
            }
            m_buffPosition = m_buffSize = 0;
            return false;
        }

        /// <summary>
        /// Resets the indices only; the array contents stay.
        /// </summary>
        public void InitProcessor()
        {
            m_buffPosition = m_buffSize = 0;
        }

        /// <summary>
        /// Payload length is cmdSize minus Header and Tail lengths, read just after the header:
        /// cmdSize 10, Header 2 and Tail 1 copy 7 bytes from m_buffPosition + 2. dataOut must hold
        /// that many bytes.
        /// </summary>
        public void CopyDataToDataOut(ref CommandInfoRX8 cmdInfo)
        {
            int i;
            int j;
            int k;

            i = cmdInfo.cmdSize - cmdInfo.Header.Length - cmdInfo.Tail.Length;
            k = 0;
            j = m_buffPosition + cmdInfo.Header.Length;

            while (k < i)
            {
                cmdInfo.dataOut[k] = buffer[j];
                k++;
                j++;
            }

            m_buffPosition += cmdInfo.cmdSize;

            // Once all data is consumed both indices return to 0, so later appends start at the
            // front.
            if (m_buffPosition == m_buffSize)
            {
                m_buffPosition = m_buffSize = 0;
            }
        }

        public Boolean IsCommandInBuffer(CommandInfoRX8 cmdInfo)
        {
            Boolean isCommandInBuffer = false;

            // Counts bytes from index 0, not from m_buffPosition; the analyzers check the
            // remaining span themselves.
            if (m_buffSize < cmdInfo.cmdSize)
            {
                return false;
            }

            switch (cmdInfo.Type)
            {
                case RX8_CMD_TYPE.NOT_SYNC:
                    isCommandInBuffer = AnalyzeNotSyncCommand(cmdInfo, ref buffer, ref m_buffPosition, ref m_buffSize);
                    break;
                case RX8_CMD_TYPE.HALF_SYNC:
                    isCommandInBuffer = AnalyzeHalfSyncCommand(cmdInfo, ref buffer, ref m_buffPosition, ref m_buffSize);
                    break;

                case RX8_CMD_TYPE.FULL_SYNC:
                    isCommandInBuffer = AnalyzeFullSyncCommand(cmdInfo, ref buffer, ref m_buffPosition, ref m_buffSize);
                    break;
            }

            return isCommandInBuffer;
        }

        /// <summary>
        /// Copies only up to capacity, dropping the rest and returning false: m_buffSize 16000 and
        /// 500 bytes copies 384.
        /// </summary>
        public Boolean CopyDataToBuffer(Byte[] data)
        {
            Boolean copy = true;
            Int32 dataToCopy = 0;

            if ((data.Length + m_buffSize) > m_buffInitSize)
            {
                dataToCopy = m_buffInitSize - m_buffSize;
                copy = false;
            }
            else
            {
                dataToCopy = data.Length;
            }

            for (int i = 0; i < dataToCopy; i++)
            {
                buffer[m_buffSize + i] = data[i];
            }

            m_buffSize += dataToCopy;

            return copy;
        }
    }
}
