namespace SetupHelperDll {
	internal class CONST_DEFS {
		public const int MAX_STREAM_OPT_NUM = 2;
		public const int	MAX_MODEL_NUM = 16384;
	}

	// Result of CGIRequest.GetResponse (failures are -1 and -1024).
	public enum Error_Code {
		SOLREVEX_NO_ERROR = 0,
	}
}
