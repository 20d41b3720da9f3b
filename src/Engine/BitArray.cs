/*
 * Holds three small utilities: an empty attribute for marking enum fields as flags, a PID
 * controller driven by serializable gains, and a packed bit array that stores eight booleans per
 * byte. PID.Update adds proportional, integral and derivative terms and keeps the error sum and
 * last input between calls. Reset sets those values before a new run. BitArray offers per-bit
 * indexing plus raw byte copies to and from external buffers, each returning the number of bytes
 * moved.
 */
using System;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Has no members; only its presence on a field matters.
    /// </summary>
    public class EnumFlagsAttribute : PropertyAttribute
    {
    }

    [System.Serializable]
    public class PIDData
    {
        public float Kp = 0;
        public float Ki = 0;
        public float Kd = 0;
    }

    public class PID
    {
        #region Private Fields

        /// <summary>
        /// Only the reference is stored and the gains are read on each Update, so editing the
        /// shared PIDData changes later outputs.
        /// </summary>
        private PIDData m_data;
        private float m_errSum = 0;
        private float m_lastInput = 0;
        private float m_output = 0;

        #endregion Private Fields

        #region Public Constructors

        public PID( PIDData data )
        {
            m_data = data;

            m_errSum = 0;
        }

        #endregion Public Constructors

        #region Private Properties

        private float Output
        {
            get { return m_output; }
        }

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Setting m_lastInput to value means the first derivative after a reset measures change
        /// from value. Without this, a jump from a stale input would appear as a large derivative.
        /// </summary>
        public void Reset( float value )
        {
            m_errSum = 0;
            m_output = value;
            m_lastInput = value;
        }

        /// <summary>
        /// Worked example with Kp 1, Ki 0.5, Kd 0, input 2, target 5 and timeStep 0.1: error 3,
        /// proportional 3, errSum 0.3, integral 0.15, output 3.15.
        /// </summary>
        public float Update( float input, float target, float timeStep )
        {
            float error = target - input;

            float proportional = error * m_data.Kp;

            float integral = 0;
            float derivative = 0;
            float errSum = 0;

            // The error is accumulated as rectangles of width timeStep. The sum has no limit.
            errSum = m_errSum + ( timeStep * error );

            integral = m_data.Ki * errSum;

            // A zero timeStep skips the derivative, and because timeStep * error is then 0 the
            // error sum is unchanged too.
            if ( timeStep != 0 )
            {
                // The derivative uses the change in input rather than in error, so a jump in
                // target adds no derivative term. For example, with Kd 2 and input moving from 1
                // to 1.5 over 0.5, the rate is 1 and the derivative is -2.
                float rateError = ( input - m_lastInput) / timeStep;

                derivative = -m_data.Kd * rateError;
            }

            // Remember for next loop
            m_errSum = errSum;
            // Stored even when timeStep is 0, so the next derivative is measured from this input.
            m_lastInput = input;

            // Calculate PID output signal
            m_output = proportional + integral + derivative;

            return m_output;
        }

        #endregion Public Methods
    }

    public class BitArray
    {
        #region Private Fields

        private int m_length;
        private byte[] m_byteArray;

        #endregion Private Fields

        #region Public Constructors

        public BitArray(int length)
        {
            m_length = length;

            // ByteArray rounds up to the nearest 8. Makes enough storage space in byte array to store everything
            int arraySize = (length + 7) / 8;

            // For length 10, (10 + 7) / 8 gives 2 bytes. Length 0 gives an empty array.
            m_byteArray = new byte[arraySize];
        }

        #endregion Public Constructors

        #region Public Properties

        public int Length
        {
            get { return m_length; }
        }

        public int ByteArraySize
        {
            get { return m_byteArray.Length; }
        }

        #endregion Public Properties

        #region Public Indexers

        // Bitwise shifts and storage is used to set and get values
        public bool this[int index]
        {
            // index >> 3 picks the byte and index & 7 picks the bit. For example, index 10 reads
            // byte 1 with mask 4. Indexes are not checked against Length, only against the byte
            // array's bounds.
            get
            {
                return ( m_byteArray[index >> 3] & ( 1 << ( index & 7 ) ) ) != 0;
            }
            set
            {
                if ( value == true )
                {
                    m_byteArray[index >> 3] = (byte) ( m_byteArray[index >> 3] | ( 1 << ( index & 7 ) ) );
                }
                else
                {
                    // ANDing with the inverted mask clears just that bit and keeps the other
                    // seven.
                    m_byteArray[index >> 3] = (byte) ( m_byteArray[index >> 3] & ~( 1 << ( index & 7 ) ) );
                }
            }
        }

        #endregion Public Indexers

        #region Public Methods

        public int CopyTo( byte[] byteArray, int startIndex)
        {
            // Copies the whole backing array, including unused bits of the last byte. The
            // destination must have ByteArraySize bytes free from startIndex. The count returned
            // lets callers advance their offset.
            System.Buffer.BlockCopy( m_byteArray, 0, byteArray, startIndex, m_byteArray.Length );

            return m_byteArray.Length;
        }

        public int CopyFrom( byte[] byteArray, int startIndex)
        {
            // Reads exactly ByteArraySize bytes starting at startIndex and overwrites every stored
            // bit.
            System.Buffer.BlockCopy( byteArray, startIndex, m_byteArray, 0, m_byteArray.Length );

            return m_byteArray.Length;
        }

        public void Clear()
        {
            Array.Clear( m_byteArray, 0, m_byteArray.Length );
        }

       
        #endregion Public Methods
    }
}
