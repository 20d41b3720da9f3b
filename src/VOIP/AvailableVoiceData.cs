/*
 * Carries a voice buffer plus its size, sample rate, sample bits and compression flag.
 */
using System;

namespace VOIP
{
    public struct AvailableVoiceData
    {
        public byte[] Data;
        public UInt32 DataSize;
        public UInt32 SampleRate;
        public UInt32 SampleBits;
        public bool Compressed;
    }
}
