/// <summary>
/// Connection kinds; Direct is 0 and the three send kinds take the single-bit values 1, 2 and 4.
/// </summary>
public enum AkConnectionType : int
{
    ConnectionType_Direct = 0,
    ConnectionType_GameDefSend = 1,
    ConnectionType_UserDefSend = 2,
    ConnectionType_CrossDeviceSend = 4,
}
