// Stand-in for CodeStage Anti-Cheat Toolkit's obscured types: values kept XOR-ed with a per-value key in memory.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		private static int s_NextKey = 0x5A3C91;
		private int m_Key;
		private int m_Hidden;

		public ObscuredInt(int value)
		{
			m_Key = s_NextKey = s_NextKey * 1103515245 + 12345;
			m_Hidden = value ^ m_Key;
		}

		public int GetDecrypted() { return m_Hidden ^ m_Key; }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.GetDecrypted(); }
		public static ObscuredInt operator ++(ObscuredInt value) { return value.GetDecrypted() + 1; }
		public static ObscuredInt operator --(ObscuredInt value) { return value.GetDecrypted() - 1; }
		public override string ToString() { return GetDecrypted().ToString(); }
		public override bool Equals(object obj) { return obj is ObscuredInt o && o.GetDecrypted() == GetDecrypted(); }
		public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
	}

	public struct ObscuredBool
	{
		private byte m_Key;
		private byte m_Hidden;

		public ObscuredBool(bool value)
		{
			m_Key = (byte)(System.Environment.TickCount | 1);
			m_Hidden = (byte)((value ? 1 : 0) ^ m_Key);
		}

		public bool GetDecrypted() { return (m_Hidden ^ m_Key) == 1; }

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return value.GetDecrypted(); }
		public override string ToString() { return GetDecrypted().ToString(); }
	}
}
