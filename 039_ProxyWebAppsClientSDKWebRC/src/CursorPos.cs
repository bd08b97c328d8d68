/*
 * Holds an X, Y coordinate with a same-as-master flag, set only through the constructor, and
 * compares positions field by field so that all three values must match.
 */
using System;

namespace Proxy.WebApps.ClientSDK.WebRC
{
	public struct CursorPos
	{
		public CursorPos(int x, int y, bool flagSameAsMaster)
		{
			X = x;
			Y = y;
			FlagSameAsMaster = flagSameAsMaster;
		}

		public int X
		{ get; private set; }
		public int Y
		{ get; private set; }
		public bool FlagSameAsMaster
		{ get; private set; }

		public override bool Equals(object obj)
		{
			// Null or an object of any other type falls through to false.
			if (obj is CursorPos)
			{
				var cp = (CursorPos)obj;
				return ((X == cp.X) && (Y == cp.Y) && (FlagSameAsMaster == cp.FlagSameAsMaster));
			}

			return false;
		}

		public override int GetHashCode()
		{
			// Builds a tuple of the same three fields that Equals compares, so equal positions
			// give equal hashes.
			return (Tuple.Create<int, int, bool>(X, Y, FlagSameAsMaster).GetHashCode());
		}

		public static bool operator==(CursorPos left, CursorPos right)
		{
			return ((left.X == right.X) && (left.Y == right.Y) && (left.FlagSameAsMaster == right.FlagSameAsMaster));
		}

		public static bool operator!=(CursorPos left, CursorPos right)
		{
			return (!(left == right));
		}
	}
}
