namespace TradeClient
{
	/// <summary>
	/// Error codes used in comms and for user displays.
	/// </summary>
	public enum ErrorCodes
	{
		/// <summary>
		/// No error.
		/// </summary>
		None = 0,

		/// <summary>
		/// Generic failure.
		/// </summary>
		Failed = -1,

		/// <summary>
		/// A broken request was made.
		/// </summary>
		BrokenReq = -2,

		/// <summary>
		/// A database insertion failed.
		/// </summary>
		InsertFail = -3,

		/// <summary>
		/// Could not open the database.
		/// </summary>
		OpenDatabaseFail = -4,

		/// <summary>
		/// No connection to the server.
		/// </summary>
		NoConnection = -5,

		/// <summary>
		/// Invalid parameters.
		/// </summary>
		Invalid = -6,

		/// <summary>
		/// Too many simultaneous connections.
		/// </summary>
		TooMany = -7,

		/// <summary>
		/// Not yet implemented.
		/// </summary>
		NotImplemented = -8,

		/// <summary>
		/// Database timeout.
		/// </summary>
		DatabaseTimeout = -9,

		/// <summary>
		/// A broken response was sent.
		/// </summary>
		BrokenResponse = -10,

		/// <summary>
		/// There was a problem with the Huffman table.
		/// </summary>
		HuffmanTable = -11,

		/// <summary>
		/// There was a protocol failure with the Huffman values.
		/// </summary>
		HuffmanValues = -12,

		/// <summary>
		/// Limit to number of transactions was reached.
		/// </summary>
		LimitReached = -13,

		/// <summary>
		/// Unsupported version was specified.
		/// </summary>
		Unsupported = -14,
	};
	
	/// <summary>
	/// How critical a log message is and thus what should be done about it.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// Not important at all.
		/// </summary>
		Unimportant = 0,

		/// <summary>
		/// Something low priority but that still may want looking at in the long run.
		/// </summary>
		Low = 1,

		/// <summary>
		/// A general issue with some detail.
		/// </summary>
		Medium = 2,

		/// <summary>
		/// A failure, but local to the original report, not normally something that a user can fix.
		/// </summary>
		High = 3,

		/// <summary>
		/// This failure means something cannot be done, i.e. a calculation for example.
		/// </summary>
		Severe = 4,

		/// <summary>
		/// Affects the global state of the system, sits and waits on the screen until a user fixes some problem.
		/// </summary>
		Critical = 5
	};
	
	/// <summary>
	/// Available comms versions.
	/// </summary>
	public enum CommsVersion
	{
		/// <summary>
		/// No value.
		/// </summary>
		None = 0,

		/// <summary>
		/// Initial implementation of the comms layer.
		/// </summary>
		Version_1_0 = 1000,

		/// <summary>
		/// Release of compatibility with version 1.
		/// </summary>
		Version_1_1 = 1001,

		/// <summary>
		/// Dates switched to UTC.
		/// </summary>
		Version_2_0 = 2000,

		/// <summary>
		/// Minimum version to use.
		/// </summary>
		Version_2_1 = 2001,

		/// <summary>
		/// Number of digits converted for prices.
		/// </summary>
		Version_3_0 = 3000,

		/// <summary>
		/// Release of compatibility with version 3.
		/// </summary>
		Version_3_1 = 3001,

		/// <summary>
		/// Support for multiple digits per symbol.
		/// </summary>
		Version_4_0 = 4000,

		/// <summary>
		/// Current version.
		/// </summary>
		Version_4_1 = 4001,


		/// <summary>
		/// Minimum version.
		/// </summary>
		Minimum = Version_2_1,

		/// <summary>
		/// Maximum version.
		/// </summary>
		Maximum = Version_4_1
	}
	
	/// <summary>
	/// Broadcast message types.
	/// </summary>
	[System.Flags]
	public enum BroadcastTypes
	{
		/// <summary>
		/// No broadcasts (e.g. just transactions).
		/// </summary>
		None = 0x0000,

		/// <summary>
		/// Live candle data for charting.
		/// </summary>
		CandleData = 0x0001,

		/// <summary>
		/// Broadcast symbol price (1 minute updates).
		/// </summary>
		SymbolPrices = 0x0004,

		/// <summary>
		/// Individual broadcast price ticks.
		/// </summary>
		SymbolTicks = 0x0008,

		/// <summary>
		/// Broadcast changed in symbol open/closed status.
		/// </summary>
		SymbolStatus = 0x0010,

		/// <summary>
		/// Alert of changes to the market configuration.
		/// </summary>
		MarketGroupChanged = 0x0020,

		/// <summary>
		/// Request the server to keep alive candles and send them every 10s.
		/// </summary>
		RequestLiveCandles = 0x4000,
	};
}
