/*
 * Describes a localization group that is either the single Common group or a Level group keyed by
 * two integers, and gives it a string key and value equality. ToString builds the key. Equals,
 * GetHashCode and == compare the integers only for Level, so Common groups with different IntParam
 * values count as equal.
 */
using UnityEngine;

namespace Pankapu
{
	[System.Serializable]
	public class LocalizationGroup {
		public enum EType
		{
			Common,
			Level,
		}

		public EType Type = EType.Common;
		public int IntParam1 = 0;
		public int IntParam2 = 0;

		public LocalizationGroup()
		{
		}

		public override string ToString()
		{
			switch (this.Type)
			{
			case EType.Common: {
				return "Common";
			}
			case EType.Level: {
				// "00" pads to two digits: chapter 3, level 7 gives "C03_L07". Values over 99 give
				// three digits.
				return "C" + this.IntParam1.ToString("00") + "_L" + this.IntParam2.ToString("00");
			}
			default: {
				throw new System.NotImplementedException();
			}
			}
		}

		public void SetTypeAsLevel(int chapter, int level)
		{
			this.Type = EType.Level;
			this.IntParam1 = chapter;
			this.IntParam2 = level;
		}

		#region eq methods

		public override bool Equals(object obj)
		{
			// A non-LocalizationGroup argument becomes null here, so the result is false.
			return this == (obj as LocalizationGroup);
		}

		public override int GetHashCode()
		{
			int hash = (int)this.Type;
			// Common skips the parameters so that equal groups always hash alike.
			if (this.Type == EType.Level) {
				hash = (hash * 397) ^ this.IntParam1;
				hash = (hash * 397) ^ this.IntParam2;
			}
			return hash;
		}

		public static bool operator == (LocalizationGroup a, LocalizationGroup b)
		{
			if (System.Object.ReferenceEquals(a, b)) {
				return true;
			}
			// The casts to object avoid calling this operator recursively.
			if (((object)a == null) || ((object)b == null)) {
				return false;
			}
			if (a.Type != b.Type) {
				return false;
			}

			switch (a.Type)
			{
			case EType.Common: {
				return true;
			}
			case EType.Level: {
				return a.IntParam1 == b.IntParam1 && a.IntParam2 == b.IntParam2;
			}
			default: {
				throw new System.NotImplementedException();
			}
			}
		}

		public static bool operator != (LocalizationGroup a, LocalizationGroup b)
		{
			return !(a == b);
		}

		#endregion
	}
}
