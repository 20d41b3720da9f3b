using Engine;
#if SN_TARGET_PS4_FINAL
using Engine.Platform.PS4;
#elif MM_USE_XB1
using Engine.Platform.XB1;
#endif

namespace XB1
{
	public class XB1UsersModule : GameModule
	{
		public XB1UsersModule() { }
	}
}
