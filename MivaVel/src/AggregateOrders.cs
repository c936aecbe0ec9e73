/*
 * Aggregates a set of trade orders against one price tick into buy-side and sell-side totals and a
 * signed net position. From those it derives per-unit averages, an average open price and, in the
 * Zen10 model, break-even, global stop-loss and global take-profit levels, and then decides
 * whether the position must be closed or blocked. The calls must run in order: Recalculate stores
 * the tick and resets totals, AddOrder or AddOrders accumulate, FinishRecalc derives, and
 * CheckNeedClose compares. An instance built from another one keeps a link to it and re-reads its
 * global stop and take levels on every reset.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using TradeClient;

using MivaVel.Properties;

namespace MivaVel
{
    internal class AggregateOrders
    {
        /// <summary>
        /// Source instance given to the copy constructor, or null for a primary instance;
        /// CopyFromState reads its global stop and take levels each time values are cleared.
        /// </summary>
        private readonly AggregateOrders FromThis;
        private readonly AccountPopup UserAccount;
        private readonly TradingControlWin TradingCtrl;
        internal readonly MainWin.ModelTypes CurrentModel;
        /// <summary>
        /// Tick stored by Recalculate and read by AddOrder (profit update), FinishRecalc (trigger
        /// check) and CheckNeedClose (stop and take hit tests).
        /// </summary>
        private ClientComm.PriceDataRow CurTick;

        /// <summary>
        /// Signed sums: buys add and sells subtract, so NetOpenValue / NetQuantity gives
        /// AvgOpenPrice. Example: buy 2 at 1.10 and sell 1 at 1.20 gives 2 - 1 = 1 and 2.20 - 1.20
        /// = 1.00, so the average is 1.00 on the buy side.
        /// </summary>
        private double NetQuantity;
        private double NetOpenValue;

        /// <summary>
        /// Quantity-weighted sums of each order's CurrStopProfit, read only to derive
        /// TotOpenPpStopProfit.
        /// </summary>
        private double BuyStopProfit;
        private double SellStopProfit;

        internal int BuyCount;
        internal int SellCount;
        /// <summary>
        /// Earliest open time on each side; DateTime.MaxValue means that side has no open order.
        /// </summary>
        internal DateTime BuyOpenAt;
        internal DateTime SellOpenAt;
        internal int BuyQuantity;
        internal int SellQuantity;
        /// <summary>
        /// Quantity-weighted sums of open prices, not averages.
        /// </summary>
        internal double BuyPrice;
        internal double SellPrice;
        internal double BuySpread;
        internal double SellSpread;
        internal double BuyProfit;
        internal double SellProfit;
        internal double BuyDepositProfit;
        internal double SellDepositProfit;
        internal double AvgOpenPrice;
        internal bool AvgOpenIsBuy;
        /// <summary>
        /// Per-unit values set by FinishRecalc by dividing the side sums by OpenQuantity;
        /// TotOpenDepProfit is a plain sum of account-currency profits and is not divided.
        /// </summary>
        internal double TotOpenSpread;
        internal double TotOpenPpProfit;
        internal double TotOpenPpStopProfit;
        internal double TotOpenDepProfit;
        /// <summary>
        /// A value of 0.0 means no level is set; the matching message names the rule that last set
        /// the level.
        /// </summary>
        internal double CurrStopLoss;
        internal double CurrTakeProfit;
        internal string CurrStopMessage;
        internal string CurrTakeMessage;
        internal double BreakEvenPrice;
        /// <summary>
        /// Price levels that ClearValues does not reset, so they survive Recalculate; FinishRecalc
        /// zeroes them only when nothing is open. The Value fields hold the rounded CalcProfit
        /// between the average open price and each level.
        /// </summary>
        internal double GlobalStopLoss;
        internal double GlobalTakeProfit;
        internal int GlobalStopLossValue;
        internal int GlobalTakeProfitValue;
        internal bool BreakEvenActive;
        internal bool GlobalStopActive;
        internal bool GlobalTakeActive;
        /// <summary>
        /// Reset by Recalculate but not by ClearValues; only closed orders add to it.
        /// </summary>
        internal double ClosedSpread;
        internal double CurrentEquity;
        internal double CurrentMargin;

        /// <summary>
        /// Per-order thresholds, multiplied by OpenOrders in CheckNeedClose. They are 0.0 by
        /// default and copied by the copy constructor.
        /// </summary>
        internal double OpenThresholdProfit;
        internal double CloseThresholdProfit;
        internal bool BreakEvenTriggerHit;
        internal double BreakEvenTriggerPrice;

        /// <summary>
        /// Result of CheckNeedClose: 0 none, 3 open-mode block, 1 close, 2 margin call. The last
        /// check that matches sets the code, title and message.
        /// </summary>
        internal int NeedClose;
        internal string NeedCloseTitle;
        internal string NeedCloseMessage;


        internal AggregateOrders(AccountPopup account, MainWin.ModelTypes model, TradingControlWin tradewin)
        {
            FromThis = null;
            UserAccount = account;
            CurrentModel = model;
            TradingCtrl = tradewin;
            OpenThresholdProfit = 0.0;
            CloseThresholdProfit = 0.0;
            ClearValues();
        }


        /// <summary>
        /// Copies the references and thresholds but not the totals. ClearValues then runs
        /// CopyFromState, so this instance starts with the source's global stop and take levels.
        /// </summary>
        internal AggregateOrders(AggregateOrders other)
        {
            FromThis = other;
            UserAccount = other.UserAccount;
            CurrentModel = other.CurrentModel;
            TradingCtrl = other.TradingCtrl;
            OpenThresholdProfit = other.OpenThresholdProfit;
            CloseThresholdProfit = other.CloseThresholdProfit;
            ClearValues();
        }


        private void CopyFromState()
        {
            if (FromThis != null)
            {
                GlobalStopLoss = FromThis.GlobalStopLoss;
                GlobalTakeProfit = FromThis.GlobalTakeProfit;
            }
        }


        /// <summary>
        /// Must run before AddOrder, which prices open orders from CurTick. ClosedSpread is reset
        /// here because ClearValues leaves it alone.
        /// </summary>
        internal void Recalculate(ClientComm.PriceDataRow tick)
        {
            CurTick = tick;
            ClearValues();
            ClosedSpread = 0.0;
        }


        /// <summary>
        /// Resets every accumulator but not the global levels, the Value fields or the Active
        /// flags. Equity and margin start at the current deposit, so they hold a usable value even
        /// before FinishRecalc runs.
        /// </summary>
        internal void ClearValues()
        {
            BuyCount = 0;
            SellCount = 0;
            BuyOpenAt = DateTime.MaxValue;
            SellOpenAt = DateTime.MaxValue;
            BuyPrice = 0.0;
            SellPrice = 0.0;
            BuyQuantity = 0;
            SellQuantity = 0;
            BuySpread = 0.0;
            SellSpread = 0.0;
            BuyProfit = 0.0;
            SellProfit = 0.0;
            BuyStopProfit = 0.0;
            SellStopProfit = 0.0;
            BuyDepositProfit = 0.0;
            SellDepositProfit = 0.0;
            NetQuantity = 0.0;
            NetOpenValue = 0.0;
            AvgOpenPrice = 0.0;
            AvgOpenIsBuy = true;
            TotOpenSpread = 0.0;
            TotOpenPpProfit = 0.0;
            TotOpenPpStopProfit = 0.0;
            TotOpenDepProfit = 0.0;
            BreakEvenPrice = 0.0;
            BreakEvenTriggerHit = false;
            BreakEvenTriggerPrice = 0.0;
            CurrStopLoss = 0.0;
            CurrTakeProfit = 0.0;
            CurrStopMessage = null;
            CurrTakeMessage = null;
            CurrentMargin = CurrentEquity = UserAccount.CurrentDeposit;
            // Runs last so that a copied instance's global levels override its own.
            CopyFromState();
        }


        /// <summary>
        /// A brkevenval of int.MinValue means the break-even setting from TradingCtrl is used; any
        /// other value overrides it.
        /// </summary>
        internal void FinishRecalc(int brkevenval)
        {
            if (OpenQuantity > 0)
            {
                // Example: buy 2 with BuyProfit 20 and sell 1 with SellProfit -5 gives
                // TotOpenPpProfit (20 - 5) / 3 = 5.
                TotOpenSpread = (BuySpread + SellSpread) / OpenQuantity;
                TotOpenPpProfit = (BuyProfit + SellProfit) / OpenQuantity;
                TotOpenPpStopProfit = (BuyStopProfit + SellStopProfit) / OpenQuantity;

                // A fully hedged position (NetQuantity 0) skips this block, which avoids division
                // by zero and leaves AvgOpenPrice at 0.0 with AvgOpenIsBuy true.
                if (NetQuantity != 0.0 && NetOpenValue != 0.0)
                {
                    AvgOpenPrice = NetOpenValue / NetQuantity;
                    AvgOpenIsBuy = NetQuantity > 0.0;

                    if (CurrentModel == MainWin.ModelTypes.Zen10)
                    {
                        int breakeven = TradingCtrl.GetBreakEven(out BreakEvenActive);
                        if (brkevenval != int.MinValue)
                            breakeven = brkevenval;

                        bool needChange = false;

                        if (AvgOpenIsBuy)
                        {
                            BreakEvenPrice = TradeOrder.Increase(AvgOpenPrice, breakeven);
                            // On the buy side the break-even price replaces the current stop only
                            // when none is set or when it is higher; on the sell side it must be
                            // lower.
                            if (BreakEvenActive && (CurrStopLoss == 0.0 || BreakEvenPrice > CurrStopLoss))
                                needChange = true;
                        }
                        else
                        {
                            BreakEvenPrice = TradeOrder.Decrease(AvgOpenPrice, breakeven);
                            if (BreakEvenActive && (CurrStopLoss == 0.0 || BreakEvenPrice < CurrStopLoss))
                                needChange = true;
                        }

                        if (needChange)
                        {
                            CurrStopLoss = BreakEvenPrice;
                            CurrStopMessage = ResourceSupport.DecodeStr(Resources.OrderClose_BreakEvenStop);
                        }

                        // Reuses breakeven for the trigger distance and needChange for the
                        // trigger's enabled flag. Buy positions compare the bid price and sell
                        // positions compare the ask price.
                        breakeven = TradingCtrl.GetBreakEvenTrigger(out needChange);
                        if (AvgOpenIsBuy)
                        {
                            BreakEvenTriggerPrice = TradeOrder.Increase(AvgOpenPrice, breakeven);
                            if (needChange && CurTick.BidPrice >= BreakEvenTriggerPrice)
                                BreakEvenTriggerHit = true;
                        }
                        else
                        {
                            BreakEvenTriggerPrice = TradeOrder.Decrease(AvgOpenPrice, breakeven);
                            if (needChange && CurTick.AskPrice <= BreakEvenTriggerPrice)
                                BreakEvenTriggerHit = true;
                        }

                        int globstop = TradingCtrl.GetGlobalStopLoss(out GlobalStopActive);
                        // The level is computed from the control only while it is 0.0, then kept.
                        // A changed control value takes effect only after the level is reset,
                        // either when open quantity reaches zero or by direct assignment.
                        if (GlobalStopLoss == 0.0)
                            GlobalStopLoss = CalculateNewGlobalStopLoss(globstop);
                        double tempstop = GlobalStopLoss;

                        // Floor(x + 0.5) rounds half up. Example: 12.5 gives 13 and -12.5 gives
                        // -12.
                        GlobalStopLossValue = (int)Math.Floor(TradeOrder.CalcProfit(AvgOpenPrice, tempstop, AvgOpenIsBuy) + 0.5);

                        needChange = false;
                        // When active, the global stop replaces the current stop under the same
                        // rule as break-even: higher for buy and lower for sell, or when no stop
                        // is set.
                        if (GlobalStopActive)
                        {
                            if (AvgOpenIsBuy)
                            {
                                if (CurrStopLoss == 0.0 || tempstop > CurrStopLoss)
                                    needChange = true;
                            }
                            else
                            {
                                if (CurrStopLoss == 0.0 || tempstop < CurrStopLoss)
                                    needChange = true;
                            }
                            if (needChange)
                            {
                                CurrStopLoss = tempstop;
                                CurrStopMessage = ResourceSupport.DecodeStr(Resources.OrderClose_GlobalStopLoss);
                            }
                        }

                        int globtake = TradingCtrl.GetGlobalTakeProfit(out GlobalTakeActive);
                        if (GlobalTakeProfit == 0.0)
                            GlobalTakeProfit = CalculateNewGlobalTakeProfit(globtake);
                        double temptake = GlobalTakeProfit;

                        GlobalTakeProfitValue = (int)Math.Floor(TradeOrder.CalcProfit(AvgOpenPrice, temptake, AvgOpenIsBuy) + 0.5);

                        needChange = false;
                        // The take level replaces the current one when none is set, or when it is
                        // lower for buy and higher for sell.
                        if (GlobalTakeActive)
                        {
                            if (AvgOpenIsBuy)
                            {
                                if (CurrTakeProfit == 0.0 || temptake < CurrTakeProfit)
                                    needChange = true;
                            }
                            else
                            {
                                if (CurrTakeProfit == 0.0 || temptake > CurrTakeProfit)
                                    needChange = true;
                            }
                            if (needChange)
                            {
                                CurrTakeProfit = temptake;
                                CurrTakeMessage = ResourceSupport.DecodeStr(Resources.OrderClose_GlobalTakeProfit);
                            }
                        }
                    }
                }
            }
            // With nothing open, the levels are cleared so the next position computes fresh ones.
            if (OpenQuantity == 0)
            {
                GlobalStopLoss = 0.0;
                GlobalTakeProfit = 0.0;
                GlobalStopLossValue = 0;
                GlobalTakeProfitValue = 0;
            }
            CurrentEquity = UserAccount.CurrentDeposit + TotOpenDepProfit;
            // Margin here is equity minus open quantity divided by leverage.
            CurrentMargin = CurrentEquity - (OpenQuantity / (double)UserAccount.Leverage);
        }


        /// <summary>
        /// checkmode 2 enables the open-mode checks and picks the open-mode messages; 1 and other
        /// values pick different close messages. The checks run in sequence and later ones
        /// overwrite earlier ones: open threshold, margin limit, close threshold, margin call, stop
        /// hit, take hit.
        /// </summary>
        internal bool CheckNeedClose(int checkmode)
        {
            NeedClose = 0;
            // The threshold scales with the order count. Example: OpenThresholdProfit -2 with 3
            // orders fails when the per-unit profit is below -6.
            if (TotOpenPpProfit < OpenThresholdProfit * OpenOrders && checkmode == 2)
            {
                NeedClose = 3;
                NeedCloseTitle = ResourceSupport.DecodeStr(Resources.OrderOpen_ThresholdTitle);
                NeedCloseMessage = ResourceSupport.DecodeStr(Resources.OrderOpen_Threshold);
            }
            if (checkmode == 2 && CurrentMargin < CurrentEquity * UserAccount.MarginLimit)
            {
                NeedClose = 3;
                NeedCloseTitle = ResourceSupport.DecodeStr(Resources.OrderOpen_MarginTitle);
                NeedCloseMessage = ResourceSupport.DecodeStr(Resources.OrderOpen_Margin);
            }
            if (TotOpenPpProfit < CloseThresholdProfit * OpenOrders && OpenOrders > 1)
            {    // OpenOrders > 1: the first open order alone would always hit the threshold
                NeedClose = 1;
                NeedCloseTitle = ResourceSupport.DecodeStr(Resources.OrderClose_ThresholdTitle);

                if (checkmode == 2)
                    NeedCloseMessage = ResourceSupport.DecodeStr(Resources.OrderOpen_CloseThreshold);
                else
                    NeedCloseMessage = ResourceSupport.DecodeStr(Resources.OrderClose_Threshold);
            }
            // Applies in every mode and overrides the threshold results above it.
            if (CurrentMargin < CurrentEquity * UserAccount.MarginCall)
            {
                NeedClose = 2;
                NeedCloseTitle = ResourceSupport.DecodeStr(Resources.OrderClose_MarginTitle);

                if (checkmode == 2)
                    NeedCloseMessage = ResourceSupport.DecodeStr(Resources.OrderOpen_Margin);
                else
                    NeedCloseMessage = ResourceSupport.DecodeStr(Resources.OrderClose_Margin);
            }

            bool stophit, takehit;
            stophit = takehit = false;

            // Buy positions test the stop against the ask price and the take against the bid
            // price; sell positions do the reverse. A level of 0.0 is never hit.
            if (AvgOpenIsBuy)
            {
                if (CurrStopLoss != 0.0 && CurTick.AskPrice <= CurrStopLoss)
                    stophit = true;
                if (CurrTakeProfit != 0.0 && CurTick.BidPrice >= CurrTakeProfit)
                    takehit = true;
            }
            else
            {
                if (CurrStopLoss != 0.0 && CurTick.BidPrice >= CurrStopLoss)
                    stophit = true;
                if (CurrTakeProfit != 0.0 && CurTick.AskPrice <= CurrTakeProfit)
                    takehit = true;
            }

            if (stophit)
            {
                NeedClose = 1;
                NeedCloseTitle = ResourceSupport.DecodeStr(Resources.OrderClose_AggregateStopTitle);
                // Without a stored rule message, the generic title doubles as the message. With
                // one, the rule message becomes the title and is formatted into a mode-specific
                // text.
                if (CurrStopMessage == null)
                    NeedCloseMessage = NeedCloseTitle;
                else
                {
                    NeedCloseTitle = CurrStopMessage;
                    if (checkmode == 2)
                        NeedCloseMessage = ResourceSupport.FormatStr(Resources.OrderOpen_AggregateStop, CurrStopMessage);
                    else if (checkmode == 1)
                        NeedCloseMessage = ResourceSupport.FormatStr(Resources.OrderClose_AggregateStopValue, CurrStopMessage);
                    else
                        NeedCloseMessage = ResourceSupport.FormatStr(Resources.OrderClose_AggregateStop, CurrStopMessage);
                }
            }

            // Checked after the stop, so when both levels are hit, the take-profit title and
            // message are the ones kept.
            if (takehit)
            {
                NeedClose = 1;
                NeedCloseTitle = ResourceSupport.DecodeStr(Resources.OrderClose_AggregateTakeTitle);
                if (CurrTakeMessage == null)
                    NeedCloseMessage = NeedCloseTitle;
                else
                {
                    NeedCloseTitle = CurrTakeMessage;
                    if (checkmode == 2)
                        NeedCloseMessage = ResourceSupport.FormatStr(Resources.OrderOpen_AggregateTake, CurrTakeMessage);
                    else if (checkmode == 1)
                        NeedCloseMessage = ResourceSupport.FormatStr(Resources.OrderClose_AggregateTakeValue, CurrTakeMessage);
                    else
                        NeedCloseMessage = ResourceSupport.FormatStr(Resources.OrderClose_AggregateTake, CurrTakeMessage);
                }
            }

            return (NeedClose > 0);
        }


        /// <summary>
        /// Places the level relative to AvgOpenPrice, using Increase for buy and Decrease for sell,
        /// so AvgOpenPrice must already be computed. The take-profit version below uses the same
        /// rule.
        /// </summary>
        internal double CalculateNewGlobalStopLoss(int newstop)
        {
            double result;
            if (AvgOpenIsBuy)
                result = TradeOrder.Increase(AvgOpenPrice, newstop);
            else
                result = TradeOrder.Decrease(AvgOpenPrice, newstop);
            return result;
        }


        internal double CalculateNewGlobalTakeProfit(int newtake)
        {
            double result;
            if (AvgOpenIsBuy)
                result = TradeOrder.Increase(AvgOpenPrice, newtake);
            else
                result = TradeOrder.Decrease(AvgOpenPrice, newtake);
            return result;
        }


        internal void AddOrders(List<TradeOrder> orders)
        {
            for (int i = 0; i < orders.Count; i++)
                AddOrder(orders[i]);
        }


        /// <summary>
        /// A ClosePrice of 0.0 marks an open order. Open orders get their profit refreshed from
        /// CurTick first, which changes the order object, and then they are summed into their side
        /// and the net totals.
        /// </summary>
        internal void AddOrder(TradeOrder ord)
        {
            if (ord.ClosePrice == 0.0)
            {
                ord.UpdateProfit(CurTick);
                double sideprofit = ord.CalcAccountProfit(UserAccount.DepositDecDigits);
                if (ord.ForBuy)
                {
                    BuyCount++;
                    BuyQuantity += ord.Quantity;
                    BuyPrice += (ord.Quantity * ord.OpenPrice);
                    BuySpread += ord.Quantity * ord.OpenSpread;
                    BuyProfit += (ord.Quantity * ord.CurrProfit);
                    BuyStopProfit += (ord.Quantity * ord.CurrStopProfit);
                    BuyDepositProfit += sideprofit;
                    if (ord.OpenTime < BuyOpenAt)
                        BuyOpenAt = ord.OpenTime;
                    NetQuantity += ord.Quantity;
                    NetOpenValue += (ord.Quantity * ord.OpenPrice);
                }
                else
                {
                    SellCount++;
                    SellQuantity += ord.Quantity;
                    SellPrice += (ord.Quantity * ord.OpenPrice);
                    SellSpread += ord.Quantity * ord.OpenSpread;
                    SellProfit += (ord.Quantity * ord.CurrProfit);
                    SellStopProfit += (ord.Quantity * ord.CurrStopProfit);
                    SellDepositProfit += sideprofit;
                    if (ord.OpenTime < SellOpenAt)
                        SellOpenAt = ord.OpenTime;
                    NetQuantity -= ord.Quantity;
                    NetOpenValue -= (ord.Quantity * ord.OpenPrice);
                }

                TotOpenDepProfit += sideprofit;
            }
            else
            {
                // Closed orders add only half their combined spreads. Example: open spread 2 and
                // close spread 3 add 2.5.
                ClosedSpread += (ord.OpenSpread + ord.CloseSpread) * 0.5;
            }
        }


        internal int OpenQuantity
        {
            get
            {
                return (BuyQuantity + SellQuantity);
            }
        }

        internal int OpenOrders
        {
            get
            {
                return (BuyCount + SellCount);
            }
        }
    }
}
