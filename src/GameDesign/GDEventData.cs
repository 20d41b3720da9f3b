/*
 * Struct holding one game design event: its type, its context, and three payload values, zeroed by
 * the constructor for the sender to set.
 */
namespace GameDesign
{
    /// <summary>
    /// Event data.
    /// </summary>
    public struct GDEventData
    {
        public GDEventType Type;

        /// <summary>
        /// Unset payload slots stay zero.
        /// </summary>
        public int EnumValue;
        public int IntValue;
        public float FloatValue;

        public GDContext Context;

        /// <summary>
        /// Constructor.
        /// </summary>
        public GDEventData(GDEventType type, ref GDContext context)
        {
            Type = type;
            EnumValue = 0;
            IntValue = 0;
            FloatValue = 0f;

            Context = context;
        }
    }
}
