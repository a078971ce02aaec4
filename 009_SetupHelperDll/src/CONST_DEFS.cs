namespace SetupHelperDll {
	internal class CONST_DEFS {
		public const int MAX_STREAM_OPT_NUM = 2;
		public const int	MAX_MODEL_NUM = 16384;
	}
}
