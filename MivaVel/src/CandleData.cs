/*
 * Builds one OHLC candle from bid/ask ticks and keeps running moving averages, each advanced from
 * the previous candle in a shared list. Candles are ordered and compared by time. The static MA
 * settings must be set before any candle is created, because each candle sizes its arrays from
 * them.
 */
using System;
using System.Collections.Generic;
using TradeClient;

namespace MivaVel
{
	//* Class to represent the OHLC data of one candle
	
	class CandleData : IComparer<CandleData>, IComparable<CandleData>
	{
		internal static void SetMALengths(Int32[] lengths, Boolean[] emas)
		{
			MALength = lengths;
			MAIsEma = emas;
		}
		internal static Int32[] MALength = new Int32[0];	// The moving avg lengths for MAs we are interested in
		internal static Boolean[] MAIsEma = new Boolean[0];	// true for an EMA

		internal readonly Int64 Index;
		internal readonly DateTime Time;
		internal Double Open, Close, High, Low;
		internal Double[] MovAvgs;
		private Double[] MovAvgPrice;

		internal CandleData(Int64 idx, DateTime basetm)
		{
			Index = idx;
			Time = basetm;
			Open = Double.NaN;
			MovAvgs = new Double[MALength.Length];
			MovAvgPrice = new Double[MALength.Length];
		}

		internal void NextTick(ClientComm.PriceDataRow tick)
		{
			if (tick.AskPrice > 0.0 && tick.BidPrice > 0.0)
			{
				// Uses the mid price: for example, ask 1.2002 and bid 1.2000 give 1.2001. Open
				// stays NaN until the first tick where both prices are positive.
				Close = (tick.AskPrice + tick.BidPrice) * 0.5;
				if (Double.IsNaN(Open))
				{
					Open = Close;
					High = Close;
					Low = Close;
				}
				else
				{
					if (Close > High) High = Close;
					if (Close < Low) Low = Close;
				}
			}
		}

		internal void CalculateMovAvgs(List<CandleData> candles, Int32 prvidx, Double price)
		{
			Int32 i, n;
			Double m;
			for (i = 0; i < MALength.Length; i++)
			{
				if (prvidx < 0)
				{
					// With no previous candle, the average starts at this price, counted as a full
					// window of it.
					MovAvgs[i] = price;
					MovAvgPrice[i] = price / MALength[i];
				}
				else if (MAIsEma[i])
				{
					m = candles[prvidx].MovAvgs[i];
					// For example, length 9 gives k = 0.2, so a previous average of 100 and a
					// price of 110 give 102.
					Double k = 2.0 / (1+MALength[i]);
					MovAvgs[i] = m + (price - m) * k;
				}
				else
				{
					// The simple average is a running sum of price/length shares: it drops the
					// share from length-1 candles back (clamped to candle 0) and adds this one.
					// For length 3 and prices 10, 20, 30, 40, this gives 10, 13.33, 20, 30.
					n = prvidx - MALength[i] + 1;
					if (n < 0) n = 0;
					m = candles[prvidx].MovAvgs[i] - candles[n].MovAvgPrice[i];
					MovAvgPrice[i] = price / MALength[i];
					MovAvgs[i] = m + MovAvgPrice[i];
				}
			}
		}

		public Int32 Compare(CandleData c1, CandleData c2)
		{
			return DateTime.Compare(c1.Time, c2.Time);
		}

		public Int32 CompareTo(CandleData other)
		{
			return DateTime.Compare(Time, other.Time);
		}
	}
}
