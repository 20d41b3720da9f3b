// Stand-in for the sound middleware's AKRESULT: the result of a sound engine call.
public enum AKRESULT
{
    AK_Success = 1,
    AK_Fail = 2,
    AK_BankAlreadyLoaded = 3
}
