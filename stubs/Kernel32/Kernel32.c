/* Stand-in for the Windows kernel's power requests (kernel32's SetThreadExecutionState), which the
   game calls to keep the machine and the display awake while the store client runs. Nothing
   sleeps here: it keeps the state it is given and hands back the one before, as the kernel does. */

#define ES_CONTINUOUS 0x80000000u

static unsigned int s_executionState = ES_CONTINUOUS;

unsigned int SetThreadExecutionState(unsigned int esFlags)
{
    unsigned int previous = s_executionState;
    s_executionState = esFlags;
    return previous;
}
