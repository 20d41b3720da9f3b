/// <summary>
/// One callback message: its callback type, the sending GameObject, and an info payload typed as
/// object that receivers must cast.
/// </summary>
public struct AkEventCallbackMsg
{
    public AkCallbackType type;
    public UnityEngine.GameObject sender;
    public object info;
}
