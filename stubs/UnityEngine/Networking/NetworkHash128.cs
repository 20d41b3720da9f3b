// Stand-in for the engine's UnityEngine.Networking.NetworkHash128: the 128-bit asset id that
// names a spawnable prefab on every peer.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkHash128 : IEquatable<NetworkHash128>
    {
        public byte i0, i1, i2, i3, i4, i5, i6, i7, i8, i9, i10, i11, i12, i13, i14, i15;

        public bool IsValid()
        {
            return (i0 | i1 | i2 | i3 | i4 | i5 | i6 | i7 | i8 | i9 | i10 | i11 | i12 | i13 | i14 | i15) != 0;
        }

        internal byte this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return i0; case 1: return i1; case 2: return i2; case 3: return i3;
                    case 4: return i4; case 5: return i5; case 6: return i6; case 7: return i7;
                    case 8: return i8; case 9: return i9; case 10: return i10; case 11: return i11;
                    case 12: return i12; case 13: return i13; case 14: return i14; case 15: return i15;
                    default: throw new IndexOutOfRangeException("Invalid NetworkHash128 index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: i0 = value; break; case 1: i1 = value; break; case 2: i2 = value; break; case 3: i3 = value; break;
                    case 4: i4 = value; break; case 5: i5 = value; break; case 6: i6 = value; break; case 7: i7 = value; break;
                    case 8: i8 = value; break; case 9: i9 = value; break; case 10: i10 = value; break; case 11: i11 = value; break;
                    case 12: i12 = value; break; case 13: i13 = value; break; case 14: i14 = value; break; case 15: i15 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid NetworkHash128 index!");
                }
            }
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder(32);
            for (int i = 0; i < 16; i++)
                text.Append(this[i].ToString("x2"));
            return text.ToString();
        }

        public bool Equals(NetworkHash128 other)
        {
            for (int i = 0; i < 16; i++)
            {
                if (this[i] != other[i])
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkHash128 && Equals((NetworkHash128)obj);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < 16; i++)
                hash = hash * 31 + this[i];
            return hash;
        }
    }
}
