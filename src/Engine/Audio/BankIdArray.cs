/*
 * Serializable array of BankId values, sized at construction, built on ExtendedArray.
 */
using System;

namespace Engine.Audio
{
    [Serializable]
    public class BankIdArray : ExtendedArray<BankId>
    {
        public BankIdArray(int size)
            : base(size)
        {

        }
    }
}
