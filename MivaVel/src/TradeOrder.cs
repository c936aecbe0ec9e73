/*
 * Holds one order and its price arithmetic in points, where one point is a relative price change
 * of 1/100000. The constructor opens at the ask for a buy or the bid for a sell. UpdateProfit then
 * re-prices the order from each tick, the check methods test the stop and take levels against
 * those prices, and CloseOrder fixes the final price. A ClosePrice of zero means the order is
 * still open.
 */
using System;
using TradeClient;

namespace MivaVel
{
    class TradeOrder
    {
        /// <summary>
        /// Profits and spreads are relative changes scaled by PriceScale. PriceFactor is its
        /// inverse and turns points back into a ratio.
        /// </summary>
        private const int PriceScale = 100000;
        private const double PriceFactor = 1E-5;

        internal DateTime RunTime;
        internal string Identity;
        internal string Symbol;
        internal int Quantity;
        internal bool ForBuy;
        internal double OpenPrice;
        internal double ClosePrice;
        internal double OpenSpread;
        internal double CloseSpread;
        internal DateTime OpenTime;
        internal DateTime CloseTime;
        internal double CurrPrice;
        internal double CurrStopPrice;
        internal double CurrProfit;
        internal double CurrStopProfit;
        internal double StopLoss;
        internal double TakeProfit;
        internal string OpenReason;
        internal string CloseReason;
        internal string Comment;

        internal static double CalcProfit(double val1, double val2, bool forbuy)
        {
            if (forbuy)
                return CalcNormProfit(val1, val2);
            else
                return CalcInvProfit(val1, val2);
        }

        /// <summary>
        /// Points gained from val1 to val2 when a higher price is better. For example, 1.2000 to
        /// 1.2012 gives 1.001 × 100000 - 100000 = 100. A val1 of zero or less gives 0.
        /// </summary>
        internal static double CalcNormProfit(double val1, double val2)
        {
            if (val1 <=0)
                return 0;
            return (((val2 / val1) * PriceScale) - PriceScale);
        }

        /// <summary>
        /// Sell-side mirror: points gained when val2 is below val1, measured against val2. A val2
        /// of zero or less gives 0.
        /// </summary>
        internal static double CalcInvProfit(double val1, double val2)
        {
            if (val2 <= 0)
                return 0;
            return (((val1 / val2) * PriceScale) - PriceScale);
        }

        /// <summary>
        /// Inverse of CalcNormProfit: Increase(1.2, 100) = 1.2 × 1.001 = 1.2012.
        /// </summary>
        internal static double Increase(double val, double pp)
        {
            double mul = 1 + pp * PriceFactor;
            return (val * mul);
        }

        /// <summary>
        /// Dividing by the same factor makes this the inverse of CalcInvProfit, so
        /// CalcInvProfit(val, Decrease(val, pp)) returns pp.
        /// </summary>
        internal static double Decrease(double val, double pp)
        {
            double mul = 1 + pp * PriceFactor;
            return (val / mul);
        }

        internal TradeOrder()
        {
        }

        internal TradeOrder(string ordid, DateTime tm, ClientComm.PriceDataRow tick, bool buy)
        {
            Identity = ordid;
            ForBuy = buy;
            OpenTime = tm;
            // OpenSpread is the ask-bid gap in points. For example, bid 1.2000 and ask 1.2002 give
            // about 16.7.
            if (ForBuy)
            {
                OpenPrice = tick.AskPrice;
                OpenSpread = CalcNormProfit(tick.BidPrice, OpenPrice);
            }
            else
            {
                OpenPrice = tick.BidPrice;
                OpenSpread = CalcInvProfit(tick.AskPrice, OpenPrice);
            }
            CloseTime = DateTime.MinValue;
            ClosePrice = 0;
            CloseSpread = 0;

            UpdateProfit(tick);
        }

        /// <summary>
        /// A negative stop and a positive take are point distances from OpenPrice, and any other
        /// value leaves that level as it was. For a sell, Decrease by the negative stop raises the
        /// price, and Increase by -take lowers it.
        /// </summary>
        internal void SetStopTake(int stop, int take)
        {
            if (ForBuy)
            {
                if (stop < 0)
                    StopLoss = Decrease(OpenPrice, -stop);
                if (take > 0)
                    TakeProfit = Increase(OpenPrice, take);
            }
            else
            {
                if (stop < 0)
                    StopLoss = Decrease(OpenPrice, stop);
                if (take > 0)
                    TakeProfit = Increase(OpenPrice, -take);
            }
            StopLoss = Math.Round(StopLoss, 7);
            TakeProfit = Math.Round(TakeProfit, 7);
        }

        internal bool CheckHitStopLoss()
        {
            bool result = false;
            if (ClosePrice == 0 && StopLoss != 0)
            {
                if (ForBuy)
                {
                    // CurrStopPrice is the ask for a buy and the bid for a sell, as set by
                    // UpdateProfit.
                    if (CurrStopPrice < StopLoss)
                        result = true;
                }
                else
                {
                    if (CurrStopPrice > StopLoss)
                        result = true;
                }
            }
            return result;
        }

        internal bool CheckHitTakeProfit()
        {
            bool result = false;
            if (ClosePrice == 0 && TakeProfit != 0)
            {
                if (ForBuy)
                {
                    if (CurrPrice > TakeProfit)
                        result = true;
                }
                else
                {
                    if (CurrPrice < TakeProfit)
                        result = true;
                }
            }
            return result;
        }

        internal void CloseOrder(DateTime tm, ClientComm.PriceDataRow tick)
        {
            if (ClosePrice == 0)
            {
                UpdateProfit(tick);
                CloseTime = tm;
                // Only the first call takes effect. The close price is the latest CurrPrice, which
                // is the bid for a buy or the ask for a sell.
                ClosePrice = CurrPrice;
            }
        }

        internal double UpdateProfit(ClientComm.PriceDataRow tick)
        {
            if (ClosePrice == 0)
            {
                if (ForBuy)
                {
                    CurrPrice = tick.BidPrice;
                    CurrStopPrice = tick.AskPrice;
                }
                else
                {
                    CurrPrice = tick.AskPrice;
                    CurrStopPrice = tick.BidPrice;
                }
            }
            else
            {
                // A closed order keeps its ClosePrice, but CloseSpread below still reads the tick,
                // so tick is needed in both states.
                CurrPrice = ClosePrice;
            }

            if (ForBuy)
            {
                CurrProfit = CalcNormProfit(OpenPrice, CurrPrice);
                CurrStopProfit = CalcNormProfit(OpenPrice, CurrStopPrice);
                CloseSpread = CalcNormProfit(CurrPrice, tick.AskPrice);
            }
            else
            {
                CurrProfit = CalcInvProfit(OpenPrice, CurrPrice);
                CurrStopProfit = CalcInvProfit(OpenPrice, CurrStopPrice);
                CloseSpread = CalcInvProfit(CurrPrice, tick.BidPrice);
            }

            return CurrProfit;
        }

        internal double CalcAccountProfit(int decdigits)
        {
            // For example, 100 points on quantity 10000 give 100 × 10000 × 1E-5 = 10, rounded to
            // decdigits.
            return Math.Round(CurrProfit * Quantity * PriceFactor, decdigits);
        }
    }
}
