/// <summary>
/// Allocation kind lives in the low two bits (AkAllocMask is 3) and fixed-block mode in the value 8
/// (AkBlockMgmtMask). For example, 10 masks to AkVirtualAlloc plus fixed blocks.
/// </summary>
public enum AkMemPoolAttributes : int
{
    AkNoAlloc = 0,
    AkMalloc = 1,
    AkVirtualAlloc = 2,
    AkAllocMask = 3,
    AkFixedSizeBlocksMode = 8,
    AkBlockMgmtMask = 8,
}
