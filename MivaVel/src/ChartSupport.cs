/*
 * Renders a candlestick price chart into a new bitmap on each call and then swaps that bitmap into
 * a PictureBox. Draw maps prices to pixels from the stored HighestVal/LowestVal range. It then
 * layers profit-band lines, bid/ask lines, a vertical grid, stop and take levels, candles, moving
 * averages, order lines and profit labels, and finally the symbol text and clock. DrawMessage
 * instead shows up to three centred lines of text. Every render runs PrepareSurface first and
 * CompleteRender last, because they create and release the Graphics that all drawing methods
 * share. The candle and order lists are held by reference from the constructor, so a later change
 * the caller makes to them appears on the next Draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace MivaVel
{
    class ChartSupport
    {
        /// <summary>
        /// Set by each Draw call. DrawStopTakeLines and DrawProfitLines read it, so they only work
        /// once Draw has supplied it.
        /// </summary>
        private AggregateOrders DataControl;
        private AccountPopup UserAccount;
        private PictureBox Chart;
        /// <summary>
        /// Number of candle slots across the chart. The candle at CurrentCandle takes the last slot
        /// on the right.
        /// </summary>
        private int CandlesInView;
        private List<CandleData> CandleList;
        private List<TradeOrder> OrdersList;

        /// <summary>
        /// List index of the right-most candle shown. Candles, order lines and moving averages all
        /// convert list indexes to slots relative to it.
        /// </summary>
        private int CurrentCandle;

        /// <summary>
        /// Bitmap and Graphics of the frame being drawn. PrepareSurface creates both, and
        /// CompleteRender disposes the Graphics and hands the bitmap to the PictureBox.
        /// </summary>
        private Bitmap BitImage;
        private Graphics Surf;
        private int Width;
        private int Height;
        /// <summary>
        /// ScaleY, OffsetY and BaseY turn a price into a pixel row in CalcPositionY. Draw sets them
        /// so that LowestVal lands on BaseY and HighestVal lands on the top border.
        /// </summary>
        private double ScaleY;
        private double OffsetY;
        private int BaseY;
        /// <summary>
        /// Kept fractional because each slot's x is computed as idx * CandleWid and only truncated
        /// after that.
        /// </summary>
        private double CandleWid;

        private Font SmallFont;
        private Font MediumFont;
        private Font LargeFont;

        /// <summary>
        /// Price range of the vertical scale. It is internal so the owner can seed it, and Draw
        /// eases it towards each frame's extremes.
        /// </summary>
        internal double HighestVal;
        internal double LowestVal;
        /// <summary>
        /// Multiplier used by CalculateBandSize: a candidate step is tested over 0.75 ×
        /// ProfitBandCount steps on each side of the mid price.
        /// </summary>
        internal int ProfitBandCount;
        /// <summary>
        /// One entry per moving average, indexed like CandleData.MALength. DrawMovAvgLines reads
        /// both arrays without checks, so they need at least that many entries before Draw.
        /// </summary>
        internal int[] MAOffsets;
        internal Color[] MAColours;

        private Color BackgroundColour;
        private Color CandleRisingColour;
        private Color CandleFallingColour;
        private Color BidAskLineColour;
        private Color TradeBuyColour;
        private Color TradeSellColour;
        private Color TradeTextColour;
        private Color OverlayTextColour;
        private Color OverlayBackColour;
        private Color ProfitLineColour;
        private Color StopLineColour;
        private Color TakeLineColour;
        private Color DarkStopLineColour;
        private Color DarkTakeLineColour;

        internal ChartSupport(AccountPopup account, PictureBox chartview, int numcandles, List<CandleData> candles, List<TradeOrder> orders)
        {
            UserAccount = account;
            Chart = chartview;
            CandlesInView = numcandles;
            CandleList = candles;
            OrdersList = orders;

            // Starting with the range inverted keeps Draw's HighestVal > LowestVal test false, so
            // no prices are drawn until the owner sets a real range. Draw's own smoothing runs
            // only inside that test, so it cannot start the range itself.
            HighestVal = int.MinValue;
            LowestVal = int.MaxValue;
            ProfitBandCount = 100;

            SmallFont = new Font("Tahoma", 10, FontStyle.Regular, GraphicsUnit.Point);
            MediumFont = new Font("Tahoma", 12, FontStyle.Regular, GraphicsUnit.Point);
            LargeFont = new Font("Tahoma", 20, FontStyle.Regular, GraphicsUnit.Point);

            BackgroundColour = Color.Black;
            ProfitLineColour = Color.DarkGray;
            CandleRisingColour = Color.Green;
            CandleFallingColour = Color.Firebrick;
            BidAskLineColour = Color.White;
            TradeBuyColour = Color.LimeGreen;
            TradeSellColour = Color.Red;
            TradeTextColour = Color.LightYellow;
            OverlayTextColour = Color.White;
            // Background colour at alpha 128, so the text backings in DrawInformation only half
            // cover the chart beneath them.
            OverlayBackColour = Color.FromArgb(128, BackgroundColour);
            TakeLineColour = Color.LimeGreen;
            StopLineColour = Color.Red;
            DarkTakeLineColour = Color.Green;
            DarkStopLineColour = Color.DarkRed;
        }

        /// <summary>
        /// Replaces the chart with up to three lines of large text, centred horizontally at 3/8,
        /// 4/8 and 5/8 of the height. A null line leaves its row empty. For example, Height 400
        /// puts the lines at y 150, 200 and 250.
        /// </summary>
        internal void DrawMessage(string line1, string line2, string line3)
        {
            PrepareSurface();

            Brush testbrush = new SolidBrush(OverlayTextColour);
            StringFormat strfmt = new StringFormat();
            strfmt.LineAlignment = StringAlignment.Center;
            strfmt.Alignment = StringAlignment.Center;
            if (line1 != null)
                Surf.DrawString(line1, LargeFont, testbrush, Width / 2, Height * 3 / 8, strfmt);
            if (line2 != null)
                Surf.DrawString(line2, LargeFont, testbrush, Width / 2, Height * 4 / 8, strfmt);
            if (line3 != null)
                Surf.DrawString(line3, LargeFont, testbrush, Width / 2, Height * 5 / 8, strfmt);
            strfmt.Dispose();
            testbrush.Dispose();

            CompleteRender();
        }

        /// <summary>
        /// candleidx is the list index of the right-most candle, and firstidx is the candle whose
        /// slot gets the solid grid line. An ask or bid of zero or less skips the bid/ask lines.
        /// </summary>
        internal void Draw(AggregateOrders aggregator, int candleidx,
            int firstidx, double ask, double bid, string symbolmsg, DateTime tm)
        {
            DataControl = aggregator;

            PrepareSurface();

            CurrentCandle = candleidx;

            if (HighestVal > LowestVal)
            {
                // 5% of the height is kept clear above and below. For example, with Height 400 and
                // a range of 1.1000–1.1200, the border is 20, ScaleY = 360 / 0.02 = 18000 and
                // BaseY is 380, so 1.1100 maps to row 200.
                int vertborder = (int)(0.05 * Height);
                ScaleY = (Height - vertborder * 2) / (HighestVal - LowestVal);
                OffsetY = LowestVal;
                BaseY = Height - vertborder;

                // The band step is chosen from the mid price once per frame. The same step is
                // reused for the labels drawn after the candles, so lines and labels line up.
                int band = CalculateBandSize((ask + bid) * 0.5);
                // Profit lines go first so that everything else is drawn over them. Their labels
                // follow at the end, with fortxt true.
                DrawProfitLines(ask, bid, band, false);

                if (ask > 0 && bid > 0)
                {
                    Pen testpen = new Pen(BidAskLineColour);
                    testpen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
                    int testy = CalcPositionY(ask);
                    Surf.DrawLine(testpen, 0, testy, Width, testy);
                    testy = CalcPositionY(bid);
                    Surf.DrawLine(testpen, 0, testy, Width, testy);

                    testpen.Dispose();
                }

                // Room for a five-digit label is reserved at the right edge, where
                // DrawProfitLinesDir right-aligns its band numbers.
                SizeF strsz = Surf.MeasureString("12345", SmallFont);
                CandleWid = (Width - strsz.Width) / (double)CandlesInView;
                double highest = double.MinValue;
                double lowest = double.MaxValue;

                int testx;
                Pen profpen = new Pen(ProfitLineColour);
                profpen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                // This is the slot of candle firstidx, and lines repeat every 12 slots to the
                // right: the first is solid and the rest are dashed. The do-while always draws the
                // first line, even off-screen. For example, 60 slots, firstidx 0 and CurrentCandle
                // 100 give slot -41, so lines at -41, -29, -17 and -5 fall left of the chart and
                // the first visible one is at slot 7.
                testx = CandlesInView + firstidx - CurrentCandle - 1;
                do
                {
                    int linex = (int)(testx * CandleWid) - 1;
                    Surf.DrawLine(profpen, linex, 0, linex, Height);
                    profpen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    testx += 12;
                } while (testx < CandlesInView);
                profpen.Dispose();

                DrawStopTakeLines();

                CandleData candledata;
                double testval;

                int idx;
                // Slot idx shows list entry CurrentCandle - CandlesInView + idx + 1, and entries
                // before the list start leave their slots blank. For example, 60 slots and
                // CurrentCandle 100 show candles 41 to 100.
                for (idx = 0; idx < CandlesInView; idx++)
                {
                    testx = CurrentCandle - CandlesInView + idx + 1;
                    if (testx >= 0)
                    {
                        candledata = CandleList[testx];
                        DrawCandle(candledata, (int)(idx * CandleWid), (int)CandleWid);

                        // Only priced candles feed this frame's extremes. Those extremes cover
                        // each candle's high and low and every one of its moving-average values.
                        if (candledata.Close > 0)
                        {
                            if (candledata.High > highest)
                                highest = candledata.High;
                            if (candledata.Low < lowest)
                                lowest = candledata.Low;

                            // testx is reused here as the moving-average index. The outer loop
                            // recomputes it from idx on each pass.
                            for (testx = 0; testx < candledata.MovAvgs.Length; testx++)
                            {
                                testval = candledata.MovAvgs[testx];
                                if (testval > highest)
                                    highest = testval;
                                if (testval < lowest)
                                    lowest = testval;
                            }
                        }
                    }
                }

                // Moving averages and order lines are drawn over the candles, and the profit
                // labels come last so that no line covers them.
                DrawMovAvgLines();

                DrawTradeLines();
                DrawProfitLines(ask, bid, band, true);

                // The stored range moves 1/30 of the way towards this frame's extremes each
                // render, so the vertical scale drifts smoothly instead of jumping. E.g. 100 and
                // new high 130 gives 101. A frame with no prices leaves it as it is.
                if (highest >= lowest)
                {
                    HighestVal = (HighestVal * 29 + highest) / 30.0;
                    LowestVal = (LowestVal * 29 + lowest) / 30.0;
                }
            }

            // The symbol text and clock are drawn even when no valid range exists yet.
            DrawInformation(symbolmsg, tm);

            CompleteRender();
        }

        /// <summary>
        /// Reads the current client size, clamped to at least 4×4 pixels so that a collapsed box
        /// still yields a valid bitmap, and starts a new bitmap filled with the background colour.
        /// Every drawing method uses the Width and Height set here until the next call.
        /// </summary>
        private void PrepareSurface()
        {
            Width = Chart.ClientSize.Width;
            Height = Chart.ClientSize.Height;
            if (Width < 4)
                Width = 4;
            if (Height < 4)
                Height = 4;

            BitImage = new Bitmap(Width, Height, PixelFormat.Format32bppRgb);
            Surf = Graphics.FromImage(BitImage);
            Brush testbrush = new SolidBrush(BackgroundColour);
            Surf.FillRectangle(testbrush, 0, 0, Width, Height);
            testbrush.Dispose();
        }

        /// <summary>
        /// Releases the frame's Graphics, then gives the bitmap to the PictureBox. The new image is
        /// assigned before the old one is disposed, so the box never points at a disposed image.
        /// </summary>
        private void CompleteRender()
        {
            Surf.Dispose();

            Image oldimage = Chart.Image;
            Chart.Image = BitImage;

            if (oldimage != null)
                oldimage.Dispose();
        }

        /// <summary>
        /// Draws nothing for a candle whose Close is zero or less. The wick runs from High to Low
        /// at the slot centre, and the body spans wid/3 on each side of it. For example, wid 10 at
        /// xpos 0 gives centre 5 and a body from 2 to 8, which is 7 pixels wide.
        /// </summary>
        private void DrawCandle(CandleData candle, int xpos, int wid)
        {
            if (candle.Close > 0)
            {
                SolidBrush bodybrush;
                Pen bodypen;
                int centrex = xpos + (wid / 2);
                int leftx = centrex - (wid / 3);
                int rightx = centrex + (wid / 3);
                int top;
                int bottom;
                int body1;
                int body2;

                top = CalcPositionY(candle.High);
                bottom = CalcPositionY(candle.Low);
                // Close equal to Open counts as falling. body1 is always the higher price and
                // therefore the smaller row, so the height body2 - body1 + 1 is at least one
                // pixel, even for a flat candle.
                if (candle.Close > candle.Open)
                {
                    bodypen = new Pen(CandleRisingColour);
                    bodybrush = new SolidBrush(CandleRisingColour);
                    body1 = CalcPositionY(candle.Close);
                    body2 = CalcPositionY(candle.Open);
                }
                else
                {
                    bodypen = new Pen(CandleFallingColour);
                    bodybrush = new SolidBrush(CandleFallingColour);
                    body1 = CalcPositionY(candle.Open);
                    body2 = CalcPositionY(candle.Close);
                }
                Surf.DrawLine(bodypen, centrex, top, centrex, bottom);
                Surf.FillRectangle(bodybrush, leftx, body1, rightx - leftx + 1, body2 - body1 + 1);
                bodybrush.Dispose();
                bodypen.Dispose();
            }
        }

        /// <summary>
        /// For every order, open or closed, draws a 3-pixel line from its open candle and price to
        /// its close candle (or CurrentCandle while open) at CurrPrice. At the midpoint it writes
        /// the profit in points to one decimal, followed by the account-currency amount rounded to
        /// the deposit's decimal digits.
        /// </summary>
        private void DrawTradeLines()
        {
            Pen buypen = new Pen(TradeBuyColour, 3);
            Pen sellpen = new Pen(TradeSellColour, 3);

            TradeOrder thisorder;
            CandleData testdata;
            int idx;
            int startidx;
            int endidx;
            int startx;
            int endx;
            int starty;
            int endy;
            string profdesc;

            SolidBrush texbr = new SolidBrush(TradeTextColour);
            StringFormat strfmt = new StringFormat();
            strfmt.LineAlignment = StringAlignment.Center;
            strfmt.Alignment = StringAlignment.Center;

            // List index of the candle in slot 0, used to turn list indexes into x positions.
            startidx = CurrentCandle - CandlesInView + 1;
            for (idx = 0; idx < OrdersList.Count; idx++)
            {
                thisorder = OrdersList[idx];

                testdata = new CandleData(0, thisorder.OpenTime);
                // BinarySearch relies on CandleList being in time order under CandleData's
                // comparison. A miss returns the complement of the insertion point, and ~r - 1
                // picks the candle just before that point. For example, r = -6 gives 5 - 1 = 4.
                startx = CandleList.BinarySearch(testdata);
                if (startx < 0)
                    startx = ~startx - 1;

                // A non-zero ClosePrice marks a closed order. Open orders run up to the current
                // candle.
                if (thisorder.ClosePrice != 0)
                {
                    testdata = new CandleData(0, thisorder.CloseTime);
                    endx = CandleList.BinarySearch(testdata);
                    if (endx < 0)
                        endx = ~endx - 1;
                }
                else
                    endx = CurrentCandle;

                // Converts list indexes to the x centre of their slots. Candles outside the view
                // give positions outside the bitmap, and GDI+ clips those parts of the line.
                startx = (int)((startx - startidx) * CandleWid + (CandleWid * 0.5));
                endx = (int)((endx - startidx) * CandleWid + (CandleWid * 0.5));
                starty = CalcPositionY(thisorder.OpenPrice);
                endy = CalcPositionY(thisorder.CurrPrice);

                if (thisorder.ForBuy)
                    Surf.DrawLine(buypen, startx, starty, endx, endy);
                else
                    Surf.DrawLine(sellpen, startx, starty, endx, endy);

                profdesc = thisorder.CurrProfit.ToString(@"F1") + @" ("
                    + UserAccount.FormatForCurrency(thisorder.CalcAccountProfit(UserAccount.DepositDecDigits), true) + @")";
                // >> 1 halves each sum, which centres the label on the line.
                Surf.DrawString(profdesc, SmallFont, texbr, (startx + endx) >> 1, (starty + endy) >> 1, strfmt);
            }

            buypen.Dispose();
            sellpen.Dispose();

            strfmt.Dispose();
            texbr.Dispose();
        }

        /// <summary>
        /// Draws full-width lines for the global stop, take and break-even levels held by
        /// DataControl. Each is bright and solid when its flag is active, and dark and dashed when
        /// it is not. A level of zero is skipped. Afterwards it draws stop and take lines for each
        /// open order.
        /// </summary>
        private void DrawStopTakeLines()
        {
            Pen stoppen;
            Pen takepen;
            Pen closestoppen;
            if (DataControl.GlobalStopActive)
            {
                stoppen = new Pen(StopLineColour, 1);
                stoppen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            }
            else
            {
                stoppen = new Pen(DarkStopLineColour, 1);
                stoppen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
            }

            if (DataControl.GlobalTakeActive)
            {
                takepen = new Pen(TakeLineColour, 1);
                takepen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            }
            else
            {
                takepen = new Pen(DarkTakeLineColour, 1);
                takepen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
            }

            if (DataControl.BreakEvenActive)
            {
                closestoppen = new Pen(StopLineColour, 1);
                closestoppen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            }
            else
            {
                closestoppen = new Pen(DarkStopLineColour, 1);
                closestoppen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            }

            int testy;
            // The break-even line is drawn only for the Zen10 model, and only when a price is set.
            if (DataControl.CurrentModel == MainWin.ModelTypes.Zen10
                && DataControl.BreakEvenPrice != 0)
            {
                testy = CalcPositionY(DataControl.BreakEvenPrice);
                if (DataControl.AvgOpenIsBuy)
                    Surf.DrawLine(closestoppen, 0, testy, Width, testy);
                else
                    Surf.DrawLine(closestoppen, 0, testy, Width, testy);
            }

            if (DataControl.GlobalStopLoss != 0)
            {
                testy = CalcPositionY(DataControl.GlobalStopLoss);
                if (DataControl.AvgOpenIsBuy)
                    Surf.DrawLine(stoppen, 0, testy, Width, testy);
                else
                    Surf.DrawLine(stoppen, 0, testy, Width, testy);
            }

            if (DataControl.GlobalTakeProfit != 0)
            {
                testy = CalcPositionY(DataControl.GlobalTakeProfit);
                if (DataControl.AvgOpenIsBuy)
                    Surf.DrawLine(takepen, 0, testy, Width, testy);
                else
                    Surf.DrawLine(takepen, 0, testy, Width, testy);
            }

            stoppen.Dispose();
            takepen.Dispose();
            closestoppen.Dispose();

            // Per-order levels use new bright, solid pens whatever the global flags are.
            stoppen = new Pen(StopLineColour, 1);
            stoppen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            takepen = new Pen(TakeLineColour, 1);
            takepen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

            int idx;
            TradeOrder thisorder;
            for (idx = 0; idx < OrdersList.Count; idx++)
            {
                thisorder = OrdersList[idx];

                // Closed orders, those with a non-zero ClosePrice, get no level lines.
                if (thisorder.ClosePrice == 0)
                {
                    if (thisorder.StopLoss != 0)
                    {
                        testy = CalcPositionY(thisorder.StopLoss);
                        Surf.DrawLine(stoppen, 0, testy, Width, testy);
                    }

                    if (thisorder.TakeProfit != 0)
                    {
                        testy = CalcPositionY(thisorder.TakeProfit);
                        Surf.DrawLine(takepen, 0, testy, Width, testy);
                    }
                }
            }

            takepen.Dispose();
            stoppen.Dispose();
        }

        /// <summary>
        /// For each moving average, joins one point per slot at the slot centre, shifted right by
        /// MAOffsets[movidx] slots. For example, with offset 3, 60 slots and CurrentCandle 100, the
        /// last slot plots candle 97's average. A line needs at least two points to be drawn.
        /// </summary>
        private void DrawMovAvgLines()
        {
            Pen movepen;
            List<Point> points;
            int movidx;
            int idx;
            int testidx;
            CandleData testdata;
            double testval;

            for (movidx = 0; movidx < CandleData.MALength.Length; movidx++)
            {
                points = new List<Point>();
                for (idx = 0; idx < CandlesInView; idx++)
                {
                    // Slots whose shifted index falls outside the list get no point, and a slot
                    // with no average yet holds the level of the point before it, if any.
                    testidx = CurrentCandle - CandlesInView + idx + 1 - MAOffsets[movidx];
                    if (testidx >= 0 && testidx < CandleList.Count)
                    {
                        testdata = CandleList[testidx];
                        testval = testdata.MovAvgs[movidx];
                        if (testval != 0 && testdata.Close > 0)
                            points.Add(new Point((int)(idx * CandleWid + (CandleWid * 0.5)), CalcPositionY(testval)));
                        else if (points.Count > 0)
                            points.Add(new Point((int)(idx * CandleWid + (CandleWid * 0.5)), points[points.Count - 1].Y));
                    }
                }

                if (points.Count > 1)
                {
                    movepen = new Pen(MAColours[movidx], 1);
                    Surf.DrawLines(movepen, points.ToArray());
                    movepen.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the first step in the table whose span of 0.75 × ProfitBandCount steps above and
        /// below price is at least the chart height in pixels. If no step reaches that height, it
        /// returns the last one tried, 10000. With ProfitBandCount 100, step 1 tests ±75 points,
        /// which is about ±0.075% of price.
        /// </summary>
        private int CalculateBandSize(double price)
        {
            int[] band = new int[]{1, 5, 10, 25, 50, 100, 250, 500, 1000, 2500, 5000, 10000};

            int idx = 0;
            int bandsz;
            do
            {
                double maxval = TradeOrder.Increase(price, band[idx] * ProfitBandCount * 0.75);
                double minval = TradeOrder.Decrease(price, band[idx] * ProfitBandCount * 0.75);
                // Pixel height between the two prices. Rows grow downward, so the lower price
                // gives the larger row.
                bandsz = CalcPositionY(minval) - CalcPositionY(maxval);
                idx++;
            } while (idx < band.Length && bandsz < Height);
            idx--;

            return band[idx];
        }

        /// <summary>
        /// With no open quantity, draws bands above the ask on the buy side and below the bid on
        /// the sell side. With open orders, it draws bands both ways from DataControl.AvgOpenPrice
        /// in the AvgOpenIsBuy direction. Draw calls it twice: lines first, then labels with
        /// fortxt.
        /// </summary>
        private void DrawProfitLines(double ask, double bid, int bandsz, bool fortxt)
        {
            Pen pen = new Pen(ProfitLineColour);
            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            Brush brush = new SolidBrush(ProfitLineColour);

            int volume = 0;
            int idx;
            TradeOrder thisorder;
            for (idx = 0; idx < OrdersList.Count; idx++)
            {
                thisorder = OrdersList[idx];
                if (thisorder.ClosePrice == 0)
                {
                    volume += thisorder.Quantity;
                }
            }

            if (volume == 0)
            {
                DrawProfitLinesDir(pen, brush, ask, false, bandsz, true, fortxt);
                DrawProfitLinesDir(pen, brush, bid, false, bandsz, false, fortxt);
            }
            else
            {
                DrawProfitLinesDir(pen, brush, DataControl.AvgOpenPrice, true,
                    bandsz, DataControl.AvgOpenIsBuy, fortxt);
            }

            pen.Dispose();
            brush.Dispose();
        }

        /// <summary>
        /// Steps bnd by bandsz points from price. statval lies on the gaining side for the
        /// direction (above price for a buy, below for a sell) and testval mirrors it on the other
        /// side. In text mode it right-aligns the numbers at the chart edge, positive ones above
        /// their row and negative ones below; otherwise it draws dotted lines. For example, a buy
        /// at 1.2000 with bandsz 10 first gives 1.20012, labelled 10, and when bothdir also
        /// 1.19988, labelled -10.
        /// </summary>
        private void DrawProfitLinesDir(Pen pen, Brush brush, double price, bool bothdir,
            int bandsz, bool forbuy, bool fortxt)
        {
            StringFormat strfmt_pos = null;
            StringFormat strfmt_neg = null;
            if (fortxt)
            {
                strfmt_pos = new StringFormat();
                strfmt_pos.Alignment = StringAlignment.Far;
                strfmt_pos.LineAlignment = StringAlignment.Far;
                strfmt_neg = new StringFormat();
                strfmt_neg.Alignment = StringAlignment.Far;
                strfmt_neg.LineAlignment = StringAlignment.Near;
            }

            // Single-direction bands start one step out, so no zero line is drawn at the ask or
            // bid.
            int bnd = 0;
            if (!bothdir)
                bnd = bandsz;
            double testval;
            double statval;

            do
            {
                if (forbuy)
                {
                    statval = TradeOrder.Increase(price, bnd);
                    testval = TradeOrder.Increase(price, -bnd);
                }
                else
                {
                    statval = TradeOrder.Decrease(price, bnd);
                    testval = TradeOrder.Decrease(price, -bnd);
                }

                int statpos = CalcPositionY(statval);
                int testpos = CalcPositionY(testval);
                // At zero both prices equal price, so one line is enough. In text mode the 0 label
                // goes above it.
                if (bnd == 0)
                {
                    if (fortxt)
                        Surf.DrawString(bnd.ToString(), SmallFont, brush, Width, statpos, strfmt_pos);
                    else
                        Surf.DrawLine(pen, 0, testpos, Width, testpos);
                }
                else
                {
                    if (fortxt)
                        Surf.DrawString(bnd.ToString(), SmallFont, brush, Width, statpos, strfmt_pos);
                    else
                        Surf.DrawLine(pen, 0, statpos, Width, statpos);
                    if (bothdir)
                    {
                        if (fortxt)
                            Surf.DrawString((-bnd).ToString(), SmallFont, brush, Width, testpos, strfmt_neg);
                        else
                            Surf.DrawLine(pen, 0, testpos, Width, testpos);
                    }
                }

                bnd += bandsz;

                // Stops once both sides have reached past the top and bottom edges, and in any
                // case after at most 100 steps.
                if (Math.Min(statpos, testpos) <= 0 && Math.Max(statpos, testpos) >= Height)
                    break;
            } while (bnd < bandsz * 100);

            // The formats exist only in text mode, so they are released only then.
            if (fortxt)
            {
                strfmt_pos.Dispose();
                strfmt_neg.Dispose();
            }
        }

        /// <summary>
        /// Writes msg at the top left and the time as HH:mm:ss at the top right, each over a
        /// half-transparent box sized by MeasureString. A null msg, or a time equal to
        /// DateTime.MinValue, is skipped.
        /// </summary>
        private void DrawInformation(string msg, DateTime curtm)
        {
            string tmdesc = curtm.ToString(@"HH:mm:ss");

            SizeF strsz;
            SolidBrush brush = new SolidBrush(OverlayTextColour);
            StringFormat strfmt = new StringFormat();
            strfmt.LineAlignment = StringAlignment.Near;
            SolidBrush brush2 = new SolidBrush(OverlayBackColour);
            if (msg != null)
            {
                strfmt.Alignment = StringAlignment.Near;
                strsz = Surf.MeasureString(msg, MediumFont);
                Surf.FillRectangle(brush2, 0, 0, strsz.Width, strsz.Height);
                Surf.DrawString(msg, MediumFont, brush, 0, 0, strfmt);
            }

            if (curtm > DateTime.MinValue)
            {
                strfmt.Alignment = StringAlignment.Far;
                strsz = Surf.MeasureString(tmdesc, MediumFont);
                Surf.FillRectangle(brush2, Width - strsz.Width, 0, strsz.Width, strsz.Height);
                Surf.DrawString(tmdesc, MediumFont, brush, Width, 0, strfmt);
            }

            brush.Dispose();
            brush2.Dispose();
            strfmt.Dispose();
        }

        /// <summary>
        /// Higher prices give smaller rows. For example, with ScaleY 18000, OffsetY 1.1 and BaseY
        /// 380, the price 1.1100 gives -180 + 380 = 200. The cast truncates toward zero before
        /// BaseY is added.
        /// </summary>
        private int CalcPositionY(double val)
        {
            return (int)((OffsetY - val) * ScaleY) + BaseY;
        }
    }
}
