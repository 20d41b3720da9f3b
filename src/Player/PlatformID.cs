/*
 * Wraps a platform user identifier string, giving it back as text or parsed into an unsigned
 * 64-bit number.
 */
using System;

namespace Player
{
	/// <summary>
	/// A platform specific user identifier.
	/// </summary>
	public class PlatformID
	{
		public PlatformID(string value)
		{
			this.Value = value;
		}
		public string Value;

		public override string ToString()
		{
			return this.Value;
		}

		public ulong ToULong()
		{
			ulong steamId = 0;
			// A null, non-numeric or out-of-range Value makes TryParse fail, so 0 is returned.
			UInt64.TryParse(Value, out steamId);
			return steamId;
		}
	}

}
