using System;

public enum DebugLevel
{
	/// <summary>
	/// Each level is a single bit (1, 2, 4 … 32), so levels can be combined with | into a mask.
	/// </summary>
	None = 1,
	Error = 1 << 1,
	Wraning = 1 << 2,
	Exception = 1 << 3,
	Debug = 1 << 4,
	Info = 1 << 5,
}
