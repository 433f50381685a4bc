/*
 * Data record for an unlock code: its code, type, value, unlock time and activation flag.
 */
using System;

namespace FreeTheFruit.Core
{
	public class UnlockCode
	{
		public UnlockCode ()
		{
		}

		public UnlockCodes Code { get; set; }
		public UnlockCodeTypes CodeType { get; set; }
		public string CodeValue { get; set; }
		public DateTime Unlocked { get; set; }
		public bool IsActivated { get; set; }
	}
}
