/*
 * Handles the mouse on the flowchart canvas WorkSpace: a live arrow while a connection is being
 * made, dragging a block (ActionRectangle) or loop (LoopItemVerLabView) with its connector arrows
 * rebuilt on every move, rubber-band selection, and scrolling through a minimap. A connection runs
 * Start_Connect, then the move handler replaces LastStroke on each move, then Finish_Connect or
 * Cancel_Connect. A drag runs Start_Item_Drag, WorkSpace_PreviewMouseMove shifts the item, the
 * move handler redraws its arrows, and End_Item_Drag hands the new strokes to the items at the
 * other ends. Each arrow is one highlighter Stroke whose points trace the line and then two barbs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Ink;
using HidSharp;

namespace WPFPriviRel
{
    /// <summary>
    /// FlowChartContent.xaml 的交互逻辑
    /// </summary>
    public partial class FlowChartContent : Window
    {

        #region 鼠标事件处理函数

        /// <summary>
        /// 鼠标移动事件处理函数
        /// </summary>
        private void WorkSpace_MouseMove_Handler(Object sender, MouseEventArgs e)
        {
            // The flag is raised by NewRect_MouseEnter and lowered by NewRect_MouseLeave and by
            // Start_Item_Drag. While the pointer rests on a block, the connect preview keeps the
            // shape it had on the last move outside the block. A drag that begins on a block still
            // reaches the code below, because Start_Item_Drag lowers the flag. The three sections
            // that follow are the connect preview, the drag redraw and the rubber band. Each tests
            // its own flag, so more than one can run in the same call.
            if (_isOverItem)    //判断坐标是否在图形上
                return;         //如果在图形上则不进行以下操作

            #region 鼠标连接时绘制连接线

            // Set by Start_Connect and cleared by Finish_Connect and Cancel_Connect. Each move
            // throws away the previous preview and draws a fresh one, so at most one preview
            // stroke is on the canvas at a time. The preview still on the canvas when the
            // connection completes becomes the connector's own stroke.
            if (Is_Connecting)
            {
                // Null on the first move after Start_Connect, which clears it, and after
                // Finish_Connect has handed the stroke to a connector. A finished connector's
                // arrow is therefore never removed here.
                if (LastStroke != null)
                {
                    // Dropping the old preview before adding the new one keeps exactly one preview
                    // on the canvas, since the new stroke is a different object each move.
                    WorkSpace.Strokes.Remove(LastStroke);
                }
                // Pointer position relative to WorkSpace. This is the same space as the
                // InkCanvas.GetLeft/GetTop values that Start_Connect used to build StartPoint, so
                // the two can be compared directly.
                EndPoint = Mouse.GetPosition(WorkSpace);

                //判断起点与终点的位置，绘制方法不同
                if (ConnectType != 2)   //不用判断中心点
                {
                    // The longer axis picks the layout. The line leaves the source sideways only
                    // when the horizontal gap is strictly larger; otherwise it leaves upward or
                    // downward. A tie, including the pointer exactly on StartPoint, falls to the
                    // vertical branch. Example: start (148,227) and pointer (400,300) give 252
                    // against 73, so the layout is horizontal.
                    if (Math.Abs(StartPoint.X - EndPoint.X) > Math.Abs(StartPoint.Y - EndPoint.Y))      //X端距离大于Y段距离
                    {
                        // Pointer to the right of the start. Continuing the example: Line_Start is
                        // (196,227) and Line_End is (400,227). Because 73 is more than 20, the
                        // line then bends down to the pointer at (400,300).
                        if (StartPoint.X < EndPoint.X)  //起点在终点左侧
                        {
                            // The line begins a further 48 to the right of the anchor, so it
                            // starts 96 right of the block's Left.
                            Line_Start = new StylusPoint(StartPoint.X + 48, StartPoint.Y);        //线段起点
                            // Line_End copies Line_Start's Y, so the first segment is horizontal
                            // whatever the pointer's height. Only the bend added below reaches the
                            // pointer itself.
                            Line_End = new StylusPoint(EndPoint.X, Line_Start.Y);               //线段终点
                            #region 箭头绘制
                            // cor_sub repeats the corner so the vertical leg has its own starting
                            // point. cor_end_ is the pointer itself and becomes the arrow tip when
                            // the line bends.
                            StylusPoint cor_sub = Line_End;
                            StylusPoint cor_end_ = new StylusPoint(EndPoint.X, EndPoint.Y);
                            // Every point goes into one collection, so the line and its arrowhead
                            // are drawn as one polyline, in the order the points are added.
                            StylusPointCollection conPoint = new StylusPointCollection();           //连线集合
                            conPoint.Add(Line_Start);
                            conPoint.Add(Line_End);
                            // More than 20 units of vertical offset gives an L-shaped line ending
                            // at the pointer with a vertical arrowhead. Twenty or less gives a
                            // straight line ending at Line_End with a horizontal arrowhead; in
                            // that case the pointer's Y is ignored.
                            if (Math.Abs(StartPoint.Y - EndPoint.Y) > 20)
                            {
                                // The corner and the pointer extend the polyline down or up from
                                // Line_End to the tip.
                                conPoint.Add(cor_sub);
                                conPoint.Add(cor_end_);
                                // Both barbs start at the tip. The polyline goes tip, first barb,
                                // tip, second barb, which draws a V around the tip.
                                Cursor1_Start = cor_end_;
                                Cursor2_Start = cor_end_;
                                // Pointer below the start. The barbs end 6 above the tip and 3 to
                                // either side, so the head points down. With the tip at (400,300),
                                // the barbs end at (397,294) and (403,294).
                                if (EndPoint.Y > StartPoint.Y)
                                {
                                    // Only X and Y of the shared Cursor fields are written. Both
                                    // values are set in every branch, so nothing from an earlier
                                    // move carries over into the drawn points.
                                    Cursor1_End.Y = EndPoint.Y - 6;
                                    Cursor1_End.X = EndPoint.X - 3;
                                    Cursor2_End.Y = EndPoint.Y - 6;
                                    Cursor2_End.X = EndPoint.X + 3;
                                }
                                else
                                {
                                    // Pointer above the start. The barbs end 6 below the tip, so
                                    // the head points up. A tip at (400,150) gives barbs at
                                    // (397,156) and (403,156).
                                    Cursor1_End.Y = EndPoint.Y + 6;
                                    Cursor1_End.X = EndPoint.X - 3;
                                    Cursor2_End.Y = EndPoint.Y + 6;
                                    Cursor2_End.X = EndPoint.X + 3;
                                }
                            }
                            else
                            {
                                // Straight case. The tip is Line_End, and the barbs sit 6 to its
                                // left and 3 above and below, so the head points right. Example:
                                // pointer (400,235) from start (148,227) gives a line from
                                // (196,227) to (400,227), with barbs ending at (394,224) and
                                // (394,230).
                                Cursor1_Start = Line_End;
                                Cursor2_Start = Line_End;
                                Cursor1_End.Y = Line_End.Y - 3;
                                Cursor1_End.X = Line_End.X - 6;
                                Cursor2_End.Y = Line_End.Y + 3;
                                Cursor2_End.X = Line_End.X - 6;
                            }
                            // The head is appended after the line points. Appending it first would
                            // draw a segment from the last barb back to Line_Start.
                            conPoint.Add(Cursor1_Start);
                            conPoint.Add(Cursor1_End);
                            conPoint.Add(Cursor2_Start);
                            conPoint.Add(Cursor2_End);
                            #endregion
                            // This Connector only carries the stroke. What survives is LastStroke,
                            // which Finish_Connect places into the real connector.
                            Connector LastConnector = new Connector();
                            LastConnector.ConnectorStroke = new Stroke(conPoint);              //线段
                            // The stroke is 4 by 4, aqua, with the highlighter effect. Every
                            // connector stroke built in this file uses this same style.
                            LastConnector.ConnectorStroke.DrawingAttributes.Height = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Width = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                            LastConnector.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                            // The stroke becomes visible on the canvas as soon as it is added to
                            // WorkSpace.Strokes.
                            WorkSpace.Strokes.Add(LastConnector.ConnectorStroke);
                            // Remembered so that the next move, or Cancel_Connect, can remove it.
                            LastStroke = LastConnector.ConnectorStroke;
                        }
                        else    //起点在终点右侧
                        {
                            // Pointer to the left of the start, so the line leaves 48 left of the
                            // anchor. Example: start (548,227), pointer (200,260) gives Line_Start
                            // (500,227) and Line_End (200,227). Because 33 is more than 20, the
                            // line bends down to (200,260), with barbs ending at (197,254) and
                            // (203,254).
                            Line_Start = new StylusPoint(StartPoint.X - 48, StartPoint.Y);        //线段起点
                            Line_End = new StylusPoint(EndPoint.X, Line_Start.Y);               //线段终点
                            #region 箭头绘制
                            StylusPoint cor_sub = Line_End;
                            StylusPoint cor_end_ = new StylusPoint(EndPoint.X, EndPoint.Y);
                            StylusPointCollection conPoint = new StylusPointCollection();           //连线集合
                            conPoint.Add(Line_Start);
                            conPoint.Add(Line_End);
                            // The same 20-unit bend rule applies. The barbs go above or below the
                            // tip exactly as on the right-hand side.
                            if (Math.Abs(StartPoint.Y - EndPoint.Y) > 20)
                            {
                                conPoint.Add(cor_sub);
                                conPoint.Add(cor_end_);
                                Cursor1_Start = cor_end_;
                                Cursor2_Start = cor_end_;
                                // The vertical arrowhead depends only on whether the pointer is
                                // below or above the start, not on the side the line left from.
                                if (EndPoint.Y > StartPoint.Y)
                                {
                                    Cursor1_End.Y = EndPoint.Y - 6;
                                    Cursor1_End.X = EndPoint.X - 3;
                                    Cursor2_End.Y = EndPoint.Y - 6;
                                    Cursor2_End.X = EndPoint.X + 3;
                                }
                                else
                                {
                                    Cursor1_End.Y = EndPoint.Y + 6;
                                    Cursor1_End.X = EndPoint.X - 3;
                                    Cursor2_End.Y = EndPoint.Y + 6;
                                    Cursor2_End.X = EndPoint.X + 3;
                                }
                            }
                            else
                            {
                                // Straight case to the left. The barbs sit 6 to the right of
                                // Line_End, so the head points left. Line_End at (200,227) gives
                                // barbs ending at (206,224) and (206,230).
                                Cursor1_Start = Line_End;
                                Cursor2_Start = Line_End;
                                Cursor1_End.Y = Line_End.Y - 3;
                                Cursor1_End.X = Line_End.X + 6;
                                Cursor2_End.Y = Line_End.Y + 3;
                                Cursor2_End.X = Line_End.X + 6;
                            }
                            // The barb points are added in the same order as in every other
                            // branch: first barb, then second barb, each starting at the tip.
                            conPoint.Add(Cursor1_Start);
                            conPoint.Add(Cursor1_End);
                            conPoint.Add(Cursor2_Start);
                            conPoint.Add(Cursor2_End);
                            #endregion
                            Connector LastConnector = new Connector();
                            LastConnector.ConnectorStroke = new Stroke(conPoint);              //线段
                            LastConnector.ConnectorStroke.DrawingAttributes.Height = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Width = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                            LastConnector.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                            WorkSpace.Strokes.Add(LastConnector.ConnectorStroke);
                            LastStroke = LastConnector.ConnectorStroke;
                        }
                    }
                    else    //Y端距离大于X端距离
                    {
                        // A larger StartPoint.Y means the start is lower on screen than the
                        // pointer, because WPF's Y axis grows downward. The line therefore leaves
                        // 27 above the anchor and climbs to the pointer's height.
                        if (StartPoint.Y > EndPoint.Y)     //起点在终点上侧
                        {
                            // Example: start (148,427), pointer (250,200). The vertical gap of 227
                            // beats the horizontal 102, so Line_Start is (148,400) and Line_End is
                            // (148,200).
                            Line_Start = new StylusPoint(StartPoint.X, StartPoint.Y - 27);        //线段起点
                            // Line_End keeps Line_Start's X, so the first segment is vertical.
                            Line_End = new StylusPoint(Line_Start.X, EndPoint.Y);               //线段终点
                            #region 箭头绘制
                            StylusPoint cor_sub = Line_End;
                            StylusPoint cor_end_ = new StylusPoint(EndPoint.X, EndPoint.Y);
                            StylusPointCollection conPoint = new StylusPointCollection();           //连线集合
                            conPoint.Add(Line_Start);
                            conPoint.Add(Line_End);
                            // Here the bend rule uses the horizontal gap. More than 20 and the
                            // line turns sideways to the pointer; otherwise it stops at Line_End,
                            // straight above the start.
                            if (Math.Abs(StartPoint.X - EndPoint.X) > 20)
                            {
                                conPoint.Add(cor_sub);
                                conPoint.Add(cor_end_);
                                Cursor1_Start = cor_end_;
                                Cursor2_Start = cor_end_;
                                // Pointer to the right. The barbs end 6 to the left of the tip, so
                                // the head points right. In the example, the tip (250,200) gives
                                // barbs at (244,197) and (244,203).
                                if (EndPoint.X > StartPoint.X)
                                {
                                    Cursor1_End.Y = EndPoint.Y - 3;
                                    Cursor1_End.X = EndPoint.X - 6;
                                    Cursor2_End.Y = EndPoint.Y + 3;
                                    Cursor2_End.X = EndPoint.X - 6;
                                }
                                else
                                {
                                    // Pointer to the left. The barbs end 6 to the right of the
                                    // tip, so the head points left.
                                    Cursor1_End.Y = EndPoint.Y - 3;
                                    Cursor1_End.X = EndPoint.X + 6;
                                    Cursor2_End.Y = EndPoint.Y + 3;
                                    Cursor2_End.X = EndPoint.X + 6;
                                }
                            }
                            else
                            {
                                // Straight up. The barbs end 6 below Line_End and 3 to either
                                // side, so the head points up. Example: pointer (155,200) from
                                // (148,427) gives a line from (148,400) to (148,200), with barbs
                                // at (151,206) and (145,206).
                                Cursor1_Start = Line_End;
                                Cursor2_Start = Line_End;
                                Cursor1_End.Y = Line_End.Y + 6;
                                Cursor1_End.X = Line_End.X + 3;
                                Cursor2_End.Y = Line_End.Y + 6;
                                Cursor2_End.X = Line_End.X - 3;
                            }
                            conPoint.Add(Cursor1_Start);
                            conPoint.Add(Cursor1_End);
                            conPoint.Add(Cursor2_Start);
                            conPoint.Add(Cursor2_End);
                            #endregion
                            // Built the same way as in the horizontal branches; only the points
                            // differ.
                            Connector LastConnector = new Connector();
                            LastConnector.ConnectorStroke = new Stroke(conPoint);              //线段
                            LastConnector.ConnectorStroke.DrawingAttributes.Height = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Width = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                            LastConnector.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                            WorkSpace.Strokes.Add(LastConnector.ConnectorStroke);
                            LastStroke = LastConnector.ConnectorStroke;
                        }
                        else    //起点在终点下侧
                        {
                            // Pointer lower or level, so the line leaves 27 below the anchor and
                            // runs down. With the pointer exactly on StartPoint, both gaps are 0.
                            // This branch then draws from 27 below the anchor back up to the
                            // anchor's height, with a downward head.
                            Line_Start = new StylusPoint(StartPoint.X, StartPoint.Y + 27);        //线段起点
                            // Line_End is taken at the pointer's height, straight below
                            // Line_Start.
                            Line_End = new StylusPoint(Line_Start.X, EndPoint.Y);               //线段终点
                            #region 箭头绘制
                            StylusPoint cor_sub = Line_End;
                            StylusPoint cor_end_ = new StylusPoint(EndPoint.X, EndPoint.Y);
                            StylusPointCollection conPoint = new StylusPointCollection();           //连线集合
                            conPoint.Add(Line_Start);
                            conPoint.Add(Line_End);
                            // A horizontal gap over 20 makes the line bend sideways once it
                            // reaches the pointer's height.
                            if (Math.Abs(StartPoint.X - EndPoint.X) > 20)
                            {
                                conPoint.Add(cor_sub);
                                conPoint.Add(cor_end_);
                                Cursor1_Start = cor_end_;
                                Cursor2_Start = cor_end_;
                                // Same barb rule as the upward case: a right-pointing head when
                                // the pointer is to the right, a left-pointing head otherwise.
                                if (EndPoint.X > StartPoint.X)
                                {
                                    Cursor1_End.Y = EndPoint.Y - 3;
                                    Cursor1_End.X = EndPoint.X - 6;
                                    Cursor2_End.Y = EndPoint.Y + 3;
                                    Cursor2_End.X = EndPoint.X - 6;
                                }
                                else
                                {
                                    Cursor1_End.Y = EndPoint.Y - 3;
                                    Cursor1_End.X = EndPoint.X + 6;
                                    Cursor2_End.Y = EndPoint.Y + 3;
                                    Cursor2_End.X = EndPoint.X + 6;
                                }
                            }
                            else
                            {
                                // Straight down. The barbs end 6 above Line_End, so the head
                                // points down. Example: start (148,127), pointer (150,400) gives a
                                // line from (148,154) to (148,400), with barbs at (151,394) and
                                // (145,394).
                                Cursor1_Start = Line_End;
                                Cursor2_Start = Line_End;
                                Cursor1_End.Y = Line_End.Y - 6;
                                Cursor1_End.X = Line_End.X + 3;
                                Cursor2_End.Y = Line_End.Y - 6;
                                Cursor2_End.X = Line_End.X - 3;
                            }
                            conPoint.Add(Cursor1_Start);
                            conPoint.Add(Cursor1_End);
                            conPoint.Add(Cursor2_Start);
                            conPoint.Add(Cursor2_End);
                            #endregion
                            // The preview's final point order is: Line_Start, Line_End, an
                            // optional corner and tip, then four barb points.
                            Connector LastConnector = new Connector();
                            LastConnector.ConnectorStroke = new Stroke(conPoint);              //线段
                            LastConnector.ConnectorStroke.DrawingAttributes.Height = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Width = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                            LastConnector.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                            WorkSpace.Strokes.Add(LastConnector.ConnectorStroke);
                            LastStroke = LastConnector.ConnectorStroke;
                        }  
                    }
                }
                else
                {
                    // Loop source. The shapes are identical to the block case, but the line leaves
                    // 120 to the side or 100 above or below the loop's anchor. That anchor is at
                    // Left+120, Top+100; a loop at Left 0, Top 0 has its anchor at (120,100).
                    if (Math.Abs(StartPoint.X - EndPoint.X) > Math.Abs(StartPoint.Y - EndPoint.Y))      //X端距离大于Y段距离
                    {
                        if (StartPoint.X < EndPoint.X)  //起点在终点左侧
                        {
                            // Example: pointer (500,150) from anchor (120,100). The horizontal 380
                            // beats the vertical 50, giving Line_Start (240,100) and Line_End
                            // (500,100). Because 50 is more than 20, the line bends down to
                            // (500,150), with barbs at (497,144) and (503,144).
                            Line_Start = new StylusPoint(StartPoint.X + 120, StartPoint.Y);        //线段起点
                            Line_End = new StylusPoint(EndPoint.X, Line_Start.Y);               //线段终点
                            #region 箭头绘制
                            StylusPoint cor_sub = Line_End;
                            StylusPoint cor_end_ = new StylusPoint(EndPoint.X, EndPoint.Y);
                            StylusPointCollection conPoint = new StylusPointCollection();           //连线集合
                            conPoint.Add(Line_Start);
                            conPoint.Add(Line_End);
                            // The bend threshold stays 20 here, even though the loop's offsets are
                            // larger than a block's.
                            if (Math.Abs(StartPoint.Y - EndPoint.Y) > 20)
                            {
                                conPoint.Add(cor_sub);
                                conPoint.Add(cor_end_);
                                Cursor1_Start = cor_end_;
                                Cursor2_Start = cor_end_;
                                if (EndPoint.Y > StartPoint.Y)
                                {
                                    Cursor1_End.Y = EndPoint.Y - 6;
                                    Cursor1_End.X = EndPoint.X - 3;
                                    Cursor2_End.Y = EndPoint.Y - 6;
                                    Cursor2_End.X = EndPoint.X + 3;
                                }
                                else
                                {
                                    Cursor1_End.Y = EndPoint.Y + 6;
                                    Cursor1_End.X = EndPoint.X - 3;
                                    Cursor2_End.Y = EndPoint.Y + 6;
                                    Cursor2_End.X = EndPoint.X + 3;
                                }
                            }
                            else
                            {
                                // Straight case from a loop. The head points right at Line_End,
                                // and the barbs sit 6 to its left.
                                Cursor1_Start = Line_End;
                                Cursor2_Start = Line_End;
                                Cursor1_End.Y = Line_End.Y - 3;
                                Cursor1_End.X = Line_End.X - 6;
                                Cursor2_End.Y = Line_End.Y + 3;
                                Cursor2_End.X = Line_End.X - 6;
                            }
                            conPoint.Add(Cursor1_Start);
                            conPoint.Add(Cursor1_End);
                            conPoint.Add(Cursor2_Start);
                            conPoint.Add(Cursor2_End);
                            #endregion
                            Connector LastConnector = new Connector();
                            LastConnector.ConnectorStroke = new Stroke(conPoint);              //线段
                            LastConnector.ConnectorStroke.DrawingAttributes.Height = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Width = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                            LastConnector.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                            WorkSpace.Strokes.Add(LastConnector.ConnectorStroke);
                            // Recorded for removal on the next move, exactly as for a block
                            // source.
                            LastStroke = LastConnector.ConnectorStroke;
                        }
                        else    //起点在终点右侧
                        {
                            // Pointer to the left of the loop, so the line leaves 120 left of the
                            // anchor. Example: anchor (620,100), pointer (200,180) gives
                            // Line_Start (500,100) and Line_End (200,100), then a bend down to
                            // (200,180).
                            Line_Start = new StylusPoint(StartPoint.X - 120, StartPoint.Y);        //线段起点
                            Line_End = new StylusPoint(EndPoint.X, Line_Start.Y);               //线段终点
                            #region 箭头绘制
                            StylusPoint cor_sub = Line_End;
                            StylusPoint cor_end_ = new StylusPoint(EndPoint.X, EndPoint.Y);
                            StylusPointCollection conPoint = new StylusPointCollection();           //连线集合
                            conPoint.Add(Line_Start);
                            conPoint.Add(Line_End);
                            // A vertical offset of more than 20 bends the line; otherwise it stops
                            // on the loop anchor's row.
                            if (Math.Abs(StartPoint.Y - EndPoint.Y) > 20)
                            {
                                conPoint.Add(cor_sub);
                                conPoint.Add(cor_end_);
                                Cursor1_Start = cor_end_;
                                Cursor2_Start = cor_end_;
                                if (EndPoint.Y > StartPoint.Y)
                                {
                                    Cursor1_End.Y = EndPoint.Y - 6;
                                    Cursor1_End.X = EndPoint.X - 3;
                                    Cursor2_End.Y = EndPoint.Y - 6;
                                    Cursor2_End.X = EndPoint.X + 3;
                                }
                                else
                                {
                                    Cursor1_End.Y = EndPoint.Y + 6;
                                    Cursor1_End.X = EndPoint.X - 3;
                                    Cursor2_End.Y = EndPoint.Y + 6;
                                    Cursor2_End.X = EndPoint.X + 3;
                                }
                            }
                            else
                            {
                                // Straight to the left. The barbs sit 6 to the right of Line_End,
                                // so the head points left.
                                Cursor1_Start = Line_End;
                                Cursor2_Start = Line_End;
                                Cursor1_End.Y = Line_End.Y - 3;
                                Cursor1_End.X = Line_End.X + 6;
                                Cursor2_End.Y = Line_End.Y + 3;
                                Cursor2_End.X = Line_End.X + 6;
                            }
                            conPoint.Add(Cursor1_Start);
                            conPoint.Add(Cursor1_End);
                            conPoint.Add(Cursor2_Start);
                            conPoint.Add(Cursor2_End);
                            #endregion
                            Connector LastConnector = new Connector();
                            LastConnector.ConnectorStroke = new Stroke(conPoint);              //线段
                            LastConnector.ConnectorStroke.DrawingAttributes.Height = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Width = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                            LastConnector.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                            WorkSpace.Strokes.Add(LastConnector.ConnectorStroke);
                            LastStroke = LastConnector.ConnectorStroke;
                        }
                    }
                    else    //Y端距离大于X端距离
                    {
                        // Pointer higher on screen than the loop's anchor, so the line leaves 100
                        // above it.
                        if (StartPoint.Y > EndPoint.Y)     //起点在终点上侧
                        {
                            // Example: anchor (120,500), pointer (300,100). The vertical 400 beats
                            // the horizontal 180, giving Line_Start (120,400) and Line_End
                            // (120,100). Because 180 is more than 20, the line turns right to
                            // (300,100).
                            Line_Start = new StylusPoint(StartPoint.X, StartPoint.Y - 100);        //线段起点
                            Line_End = new StylusPoint(Line_Start.X, EndPoint.Y);               //线段终点
                            #region 箭头绘制
                            StylusPoint cor_sub = Line_End;
                            StylusPoint cor_end_ = new StylusPoint(EndPoint.X, EndPoint.Y);
                            StylusPointCollection conPoint = new StylusPointCollection();           //连线集合
                            conPoint.Add(Line_Start);
                            conPoint.Add(Line_End);
                            if (Math.Abs(StartPoint.X - EndPoint.X) > 20)
                            {
                                conPoint.Add(cor_sub);
                                conPoint.Add(cor_end_);
                                Cursor1_Start = cor_end_;
                                Cursor2_Start = cor_end_;
                                // The head points toward the side the line turned: right when the
                                // pointer's X is larger, left otherwise.
                                if (EndPoint.X > StartPoint.X)
                                {
                                    Cursor1_End.Y = EndPoint.Y - 3;
                                    Cursor1_End.X = EndPoint.X - 6;
                                    Cursor2_End.Y = EndPoint.Y + 3;
                                    Cursor2_End.X = EndPoint.X - 6;
                                }
                                else
                                {
                                    Cursor1_End.Y = EndPoint.Y - 3;
                                    Cursor1_End.X = EndPoint.X + 6;
                                    Cursor2_End.Y = EndPoint.Y + 3;
                                    Cursor2_End.X = EndPoint.X + 6;
                                }
                            }
                            else
                            {
                                // Straight up from a loop. The barbs end 6 below Line_End, so the
                                // head points up.
                                Cursor1_Start = Line_End;
                                Cursor2_Start = Line_End;
                                Cursor1_End.Y = Line_End.Y + 6;
                                Cursor1_End.X = Line_End.X + 3;
                                Cursor2_End.Y = Line_End.Y + 6;
                                Cursor2_End.X = Line_End.X - 3;
                            }
                            conPoint.Add(Cursor1_Start);
                            conPoint.Add(Cursor1_End);
                            conPoint.Add(Cursor2_Start);
                            conPoint.Add(Cursor2_End);
                            #endregion
                            Connector LastConnector = new Connector();
                            LastConnector.ConnectorStroke = new Stroke(conPoint);              //线段
                            LastConnector.ConnectorStroke.DrawingAttributes.Height = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Width = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                            LastConnector.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                            WorkSpace.Strokes.Add(LastConnector.ConnectorStroke);
                            LastStroke = LastConnector.ConnectorStroke;
                        }
                        else    //起点在终点下侧
                        {
                            // Pointer lower or level, so the line leaves 100 below the loop's
                            // anchor and runs down.
                            Line_Start = new StylusPoint(StartPoint.X, StartPoint.Y + 100);        //线段起点
                            Line_End = new StylusPoint(Line_Start.X, EndPoint.Y);               //线段终点
                            #region 箭头绘制
                            StylusPoint cor_sub = Line_End;
                            StylusPoint cor_end_ = new StylusPoint(EndPoint.X, EndPoint.Y);
                            StylusPointCollection conPoint = new StylusPointCollection();           //连线集合
                            conPoint.Add(Line_Start);
                            conPoint.Add(Line_End);
                            // The sideways bend again needs a horizontal gap over 20.
                            if (Math.Abs(StartPoint.X - EndPoint.X) > 20)
                            {
                                conPoint.Add(cor_sub);
                                conPoint.Add(cor_end_);
                                Cursor1_Start = cor_end_;
                                Cursor2_Start = cor_end_;
                                if (EndPoint.X > StartPoint.X)
                                {
                                    Cursor1_End.Y = EndPoint.Y - 3;
                                    Cursor1_End.X = EndPoint.X - 6;
                                    Cursor2_End.Y = EndPoint.Y + 3;
                                    Cursor2_End.X = EndPoint.X - 6;
                                }
                                else
                                {
                                    Cursor1_End.Y = EndPoint.Y - 3;
                                    Cursor1_End.X = EndPoint.X + 6;
                                    Cursor2_End.Y = EndPoint.Y + 3;
                                    Cursor2_End.X = EndPoint.X + 6;
                                }
                            }
                            else
                            {
                                // Straight down. The barbs end 6 above Line_End, so the head
                                // points down.
                                Cursor1_Start = Line_End;
                                Cursor2_Start = Line_End;
                                Cursor1_End.Y = Line_End.Y - 6;
                                Cursor1_End.X = Line_End.X + 3;
                                Cursor2_End.Y = Line_End.Y - 6;
                                Cursor2_End.X = Line_End.X - 3;
                            }
                            conPoint.Add(Cursor1_Start);
                            conPoint.Add(Cursor1_End);
                            conPoint.Add(Cursor2_Start);
                            conPoint.Add(Cursor2_End);
                            #endregion
                            Connector LastConnector = new Connector();
                            LastConnector.ConnectorStroke = new Stroke(conPoint);              //线段
                            LastConnector.ConnectorStroke.DrawingAttributes.Height = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Width = 4;
                            LastConnector.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                            LastConnector.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                            WorkSpace.Strokes.Add(LastConnector.ConnectorStroke);
                            LastStroke = LastConnector.ConnectorStroke;
                        }
                    }
                }
            }
            #endregion

            #region 鼠标移动时拖动图形

            // Set by Start_Item_Drag and cleared by End_Item_Drag. WorkSpace_PreviewMouseMove has
            // already moved MoveTarget for this move, so the anchors read below give the new
            // position. This section only rebuilds the arrows attached to the dragged item; it
            // never moves the item itself.
            if (_isDragging == true)
            {
                #region 普通子单元拖动时绘制连线

                // A block is being dragged. Start_Item_Drag received it from
                // NewRect_MouseLeftButtonDown together with InItem, so MoveTarget holds an
                // ActionRectangle.
                if (ItemMoveType == (int)MoveItemType.InItem)
                {
                    ActionRectangle move_rec = MoveTarget as ActionRectangle;
                    #region 当被移动的单元的源节点与其他节点连接
                    // Item_be_Connected marks an incoming connection. Finish_Connect sets it
                    // together with _connect_from, the connector whose Child is this block.
                    if (move_rec.Item_be_Connected == true)
                    {
                        //定义临时变量
                        StylusPoint Line_Start_, Line_End_, Cursor1_Start_, Cursor1_End_, Cursor2_Start_, Cursor2_End_;
                        // These are locals, unlike the shared Line_Start and Cursor fields that
                        // the outgoing part further down uses.
                        Line_Start_ = new StylusPoint();
                        Line_End_ = new StylusPoint();
                        Cursor1_Start_ = new StylusPoint();
                        Cursor1_End_ = new StylusPoint();
                        Cursor2_Start_ = new StylusPoint();
                        Cursor2_End_ = new StylusPoint();

                        // _Item_Connected_From is the copy taken in Start_Item_Drag, so it still
                        // holds the stroke from before the drag. This call removes that original
                        // arrow. Strokes drawn during the drag are removed through Last_Up_Stroke
                        // instead.
                        WorkSpace.Strokes.Remove(_Item_Connected_From.ConnectorStroke);
                        // Null on the first move of a drag, because Start_Item_Drag clears it.
                        if (Last_Up_Stroke != null)
                        {
                            WorkSpace.Strokes.Remove(Last_Up_Stroke);
                        }

                        //std拖动，被输入端连接
                        if (_Item_Connected_From.ConnectionType == (int)ConnectionType.PosItemSourceToPosItemSink)
                        {
                            #region std拖动，被输入端连接

                            // ConnectionType 1 joins two
                            // ActionRectangles, 2 runs from an ActionRectangle to a
                            // LoopItemVerLabView, 3 joins two LoopItemVerLabViews, and 4 runs from
                            // a LoopItemVerLabView to an ActionRectangle. A block's anchor is
                            // Left+48, Top+27, so a block at Left 100, Top 200 is anchored at
                            // (148,227).
                            ActionRectangle rec_from = _Item_Connected_From.Parent as ActionRectangle;
                            // The source block stays still, so from_point is its fixed anchor for
                            // the whole drag.
                            Point from_point = new Point(InkCanvas.GetLeft(rec_from) + 48, InkCanvas.GetTop(rec_from) + 27);
                            // to_point is the dragged block's anchor at its new place. Every
                            // branch below shifts to_point off that anchor, by 27 vertically or 48
                            // sideways, so the arrow stops short of the anchor.
                            Point to_point = new Point(InkCanvas.GetLeft(move_rec) + 48, InkCanvas.GetTop(move_rec) + 27);

                            //判断连线距离
                            if (Math.Abs(from_point.X - to_point.X) > Math.Abs(from_point.Y - to_point.Y))              //X轴方向距离长于Y轴方向
                            {
                                // Source to the left of the dragged block. Example: source anchor
                                // (148,227), dragged anchor (448,327). The horizontal 300 beats
                                // the vertical 100, so Line_Start is (196,227) and Line_End is
                                // (448,227).
                                if (from_point.X < to_point.X)      //起点在终点左侧
                                {
                                    // The line starts 48 to the right of the source's anchor, just
                                    // as in the connect preview.
                                    Line_Start_ = new StylusPoint(from_point.X + 48, from_point.Y);
                                    Line_End_ = new StylusPoint(to_point.X, Line_Start_.Y);

                                    #region 箭头绘制
                                    // cor_sub keeps the corner. cor_end_ is rebuilt below, once
                                    // to_point has been shifted.
                                    StylusPoint cor_sub = Line_End_;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // A vertical offset of more than 20 bends the line down or up
                                    // toward the block. Otherwise the line runs straight into the
                                    // block's side.
                                    if (Math.Abs(from_point.Y - to_point.Y) > 20)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            // Block below the source. The tip stops 27 above the
                                            // block's anchor and the head points down. In the
                                            // example, the tip is (448,300) and the barbs end at
                                            // (445,294) and (451,294).
                                            to_point.Y = to_point.Y - 27;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 6;
                                            Cursor1_End_.X = to_point.X - 3;
                                            Cursor2_End_.Y = to_point.Y - 6;
                                            Cursor2_End_.X = to_point.X + 3;
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                        else
                                        {
                                            // Block above the source. The tip stops 27 below the
                                            // block's anchor and the head points up. An anchor at
                                            // (448,127) gives the tip (448,154) and barbs at
                                            // (445,160) and (451,160).
                                            to_point.Y = to_point.Y + 27;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_End_.Y = to_point.Y + 6;
                                            Cursor1_End_.X = to_point.X - 3;
                                            Cursor2_End_.Y = to_point.Y + 6;
                                            Cursor2_End_.X = to_point.X + 3;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The line stops 48 left of the anchor with
                                        // a right-pointing head. Example: dragged anchor (448,237)
                                        // against source (148,227) gives Line_End (400,227), with
                                        // barbs at (394,224) and (394,230).
                                        to_point.X = to_point.X - 48;
                                        Line_End_ = new StylusPoint(to_point.X, Line_Start_.Y);
                                        Cursor1_Start_ = Line_End_;
                                        Cursor2_Start_ = Line_End_;
                                        Cursor1_End_.Y = Line_End_.Y - 3;
                                        Cursor1_End_.X = Line_End_.X - 6;
                                        Cursor2_End_.Y = Line_End_.Y + 3;
                                        Cursor2_End_.X = Line_End_.X - 6;
                                        con.Add(Line_Start_);
                                        con.Add(Line_End_);
                                        con.Add(Cursor1_Start_);
                                        con.Add(Cursor1_End_);
                                        con.Add(Cursor2_Start_);
                                        con.Add(Cursor2_End_);
                                    }
                                    #endregion

                                    // Written into the dragged block's own _connect_from, modified
                                    // in place, not into the _Item_Connected_From copy.
                                    // End_Item_Drag later passes this stroke on to the source
                                    // block's _connect_to.
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    // Kept so that the next move removes this stroke before
                                    // drawing its replacement.
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                                else
                                {
                                    // Source to the right of the dragged block, so the line leaves
                                    // 48 left of the source anchor. Example: source (548,227),
                                    // dragged (148,300) gives Line_Start (500,227) and Line_End
                                    // (148,227).
                                    Line_Start_ = new StylusPoint(from_point.X - 48, from_point.Y);
                                    Line_End_ = new StylusPoint(to_point.X, Line_Start_.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End_;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // The bend again needs a vertical offset over 20; 73 in the
                                    // example qualifies.
                                    if (Math.Abs(from_point.Y - to_point.Y) > 20)
                                    {
                                        // Block below. The tip stops 27 above its anchor and the
                                        // head points down; in the example the tip is (148,273).
                                        if (to_point.Y > from_point.Y)
                                        {
                                            to_point.Y = to_point.Y - 27;
                                            cor_sub = Line_End_;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 6;
                                            Cursor1_End_.X = to_point.X - 3;
                                            Cursor2_End_.Y = to_point.Y - 6;
                                            Cursor2_End_.X = to_point.X + 3;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                        else
                                        {
                                            // Block above. The tip stops 27 below its anchor and
                                            // the head points up.
                                            to_point.Y = to_point.Y + 27;
                                            cor_sub = Line_End_;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y + 6;
                                            Cursor1_End_.X = to_point.X - 3;
                                            Cursor2_End_.Y = to_point.Y + 6;
                                            Cursor2_End_.X = to_point.X + 3;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 48 right of the anchor with
                                        // a left-pointing head. Example: dragged anchor (148,230)
                                        // gives Line_End (196,227), with barbs at (202,224) and
                                        // (202,230).
                                        to_point.X = to_point.X + 48;
                                        Line_End_ = new StylusPoint(to_point.X, Line_Start_.Y);
                                        Cursor1_Start_ = Line_End_;
                                        Cursor2_Start_ = Line_End_;
                                        Cursor1_End_.Y = Line_End_.Y - 3;
                                        Cursor1_End_.X = Line_End_.X + 6;
                                        Cursor2_End_.Y = Line_End_.Y + 3;
                                        Cursor2_End_.X = Line_End_.X + 6;
                                        con.Add(Line_Start_);
                                        con.Add(Line_End_);
                                        con.Add(Cursor1_Start_);
                                        con.Add(Cursor1_End_);
                                        con.Add(Cursor2_Start_);
                                        con.Add(Cursor2_End_);
                                    }
                                    #endregion
                                    // As on the other side, the new stroke lives in the dragged
                                    // block's _connect_from until End_Item_Drag copies it to the
                                    // source.
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                            }
                            else    //Y轴方向长于X轴方向
                            {
                                // Source lower on screen than the dragged block. The line leaves
                                // 27 above the source anchor and climbs to the block's height.
                                // Example: source (148,427), block (248,127) give 300 against 100,
                                // so Line_Start is (148,400) and Line_End is (148,127).
                                if (from_point.Y > to_point.Y)
                                {
                                    Line_Start_ = new StylusPoint(from_point.X, from_point.Y - 27);
                                    Line_End_ = new StylusPoint(Line_Start_.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End_;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // A horizontal offset over 20 makes the line bend sideways at
                                    // the block's height. Otherwise the line stays vertical.
                                    if (Math.Abs(from_point.X - to_point.X) > 20)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            // Block to the right. The tip stops 48 left of its
                                            // anchor and the head points right. In the example,
                                            // the tip is (200,127) and the barbs end at (194,124)
                                            // and (194,130).
                                            to_point.X = to_point.X - 48;
                                            cor_sub = Line_End_;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 3;
                                            Cursor1_End_.X = to_point.X - 6;
                                            Cursor2_End_.Y = to_point.Y + 3;
                                            Cursor2_End_.X = to_point.X - 6;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                        else
                                        {
                                            // Block to the left. The tip stops 48 right of its
                                            // anchor and the head points left; an anchor at
                                            // (48,127) gives the tip (96,127).
                                            to_point.X = to_point.X + 48;
                                            cor_sub = Line_End_;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 3;
                                            Cursor1_End_.X = to_point.X + 6;
                                            Cursor2_End_.Y = to_point.Y + 3;
                                            Cursor2_End_.X = to_point.X + 6;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight above. The tip stops 27 below the
                                        // block's anchor and the head points up. Example: block
                                        // (158,127) gives Line_End (148,154), with barbs at
                                        // (151,160) and (145,160).
                                        to_point.Y = to_point.Y + 27;
                                        Line_End_ = new StylusPoint(Line_Start_.X, to_point.Y);
                                        Cursor1_Start_ = Line_End_;
                                        Cursor2_Start_ = Line_End_;
                                        Cursor1_End_.Y = Line_End_.Y + 6;
                                        Cursor1_End_.X = Line_End_.X + 3;
                                        Cursor2_End_.Y = Line_End_.Y + 6;
                                        Cursor2_End_.X = Line_End_.X - 3;
                                        con.Add(Line_Start_);
                                        con.Add(Line_End_);
                                        con.Add(Cursor1_Start_);
                                        con.Add(Cursor1_End_);
                                        con.Add(Cursor2_Start_);
                                        con.Add(Cursor2_End_);
                                    }
                                    #endregion
                                    // Replaces the arrow in the dragged block's _connect_from for
                                    // this move.
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                                else
                                {
                                    // Source higher or level. The line leaves 27 below the source
                                    // anchor and runs down. Example: source (148,127), block
                                    // (348,427) give Line_Start (148,154) and Line_End (148,427).
                                    Line_Start_ = new StylusPoint(from_point.X, from_point.Y + 27);
                                    Line_End_ = new StylusPoint(Line_Start_.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End_;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // Same sideways bend rule as the upward case: more than 20.
                                    if (Math.Abs(from_point.X - to_point.X) > 20)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            // Block to the right. In the example, the tip
                                            // (300,427) sits 48 left of the anchor and the head
                                            // points right.
                                            to_point.X = to_point.X - 48;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 3;
                                            Cursor1_End_.X = to_point.X - 6;
                                            Cursor2_End_.Y = to_point.Y + 3;
                                            Cursor2_End_.X = to_point.X - 6;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                        else
                                        {
                                            // Block to the left. The tip stops 48 right of its
                                            // anchor and the head points left.
                                            to_point.X = to_point.X + 48;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 3;
                                            Cursor1_End_.X = to_point.X + 6;
                                            Cursor2_End_.Y = to_point.Y + 3;
                                            Cursor2_End_.X = to_point.X + 6;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight below. The tip stops 27 above the anchor
                                        // and the head points down. Example: block (150,427) gives
                                        // Line_End (148,400), with barbs at (151,394) and
                                        // (145,394).
                                        to_point.Y = to_point.Y - 27;
                                        Line_End_ = new StylusPoint(Line_Start_.X, to_point.Y);
                                        Cursor1_Start_ = Line_End_;
                                        Cursor2_Start_ = Line_End_;
                                        Cursor1_End_.Y = Line_End_.Y - 6;
                                        Cursor1_End_.X = Line_End_.X + 3;
                                        Cursor2_End_.Y = Line_End_.Y - 6;
                                        Cursor2_End_.X = Line_End_.X - 3;
                                        con.Add(Line_Start_);
                                        con.Add(Line_End_);
                                        con.Add(Cursor1_Start_);
                                        con.Add(Cursor1_End_);
                                        con.Add(Cursor2_Start_);
                                        con.Add(Cursor2_End_);
                                    }

                                    #endregion
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                            }

                            #endregion
                        }
                        else if (_Item_Connected_From.ConnectionType == (int)ConnectionType.LoopItemSourceToPosItemSink)
                        {
                            #region std拖动，被输入端连接

                            // The other incoming type for a block: the source is a loop.
                            // Finish_Connect only ever gives a block as Child with type 1 or this
                            // type. The geometry matches the block-to-block case, except that the
                            // line leaves the loop's anchor 120 to the side or 100 up or down.
                            LoopItemVerLabView rec_from_loop = _Item_Connected_From.Parent as LoopItemVerLabView;
                            // Loop anchor, at 120 right of and 100 below the loop's top-left
                            // corner.
                            Point from_point = new Point(InkCanvas.GetLeft(rec_from_loop) + 120, InkCanvas.GetTop(rec_from_loop) + 100);
                            Point to_point = new Point(InkCanvas.GetLeft(move_rec) + 48, InkCanvas.GetTop(move_rec) + 27);

                            //判断连线距离
                            if (Math.Abs(from_point.X - to_point.X) > Math.Abs(from_point.Y - to_point.Y))              //X轴方向距离长于Y轴方向
                            {
                                if (from_point.X < to_point.X)      //起点在终点左侧
                                {
                                    // Loop to the left of the block. Example: loop anchor
                                    // (120,100), block anchor (448,177). The horizontal 328 beats
                                    // 77, so Line_Start is (240,100) and Line_End is (448,100).
                                    Line_Start_ = new StylusPoint(from_point.X + 120, from_point.Y);
                                    Line_End_ = new StylusPoint(to_point.X, Line_Start_.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End_;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // The example's 77 is more than 20, so the line bends. The
                                    // block end keeps the block offsets of 27 and 48.
                                    if (Math.Abs(from_point.Y - to_point.Y) > 20)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            // Block below. The tip stops 27 above its anchor, at
                                            // (448,150) in the example, and the head points down.
                                            to_point.Y = to_point.Y - 27;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 6;
                                            Cursor1_End_.X = to_point.X - 3;
                                            Cursor2_End_.Y = to_point.Y - 6;
                                            Cursor2_End_.X = to_point.X + 3;
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                        else
                                        {
                                            // Block above. The tip stops 27 below its anchor and
                                            // the head points up.
                                            to_point.Y = to_point.Y + 27;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_End_.Y = to_point.Y + 6;
                                            Cursor1_End_.X = to_point.X - 3;
                                            Cursor2_End_.Y = to_point.Y + 6;
                                            Cursor2_End_.X = to_point.X + 3;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 48 left of the block's
                                        // anchor and the head points right.
                                        to_point.X = to_point.X - 48;
                                        Line_End_ = new StylusPoint(to_point.X, Line_Start_.Y);
                                        Cursor1_Start_ = Line_End_;
                                        Cursor2_Start_ = Line_End_;
                                        Cursor1_End_.Y = Line_End_.Y - 3;
                                        Cursor1_End_.X = Line_End_.X - 6;
                                        Cursor2_End_.Y = Line_End_.Y + 3;
                                        Cursor2_End_.X = Line_End_.X - 6;
                                        con.Add(Line_Start_);
                                        con.Add(Line_End_);
                                        con.Add(Cursor1_Start_);
                                        con.Add(Cursor1_End_);
                                        con.Add(Cursor2_Start_);
                                        con.Add(Cursor2_End_);
                                    }
                                    #endregion

                                    // Stored in the dragged block's _connect_from; End_Item_Drag
                                    // copies it to the loop's _connect_to.
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                                else
                                {
                                    // Loop to the right of the block, so the line leaves 120 left
                                    // of the loop's anchor. Example: loop (620,100), block
                                    // (148,177) give Line_Start (500,100) and Line_End (148,100),
                                    // then a bend down to the tip (148,150).
                                    Line_Start_ = new StylusPoint(from_point.X - 120, from_point.Y);
                                    Line_End_ = new StylusPoint(to_point.X, Line_Start_.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End_;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // The bend threshold is 20 here, the same as for a block
                                    // source.
                                    if (Math.Abs(from_point.Y - to_point.Y) > 20)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            to_point.Y = to_point.Y - 27;
                                            cor_sub = Line_End_;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 6;
                                            Cursor1_End_.X = to_point.X - 3;
                                            Cursor2_End_.Y = to_point.Y - 6;
                                            Cursor2_End_.X = to_point.X + 3;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                        else
                                        {
                                            to_point.Y = to_point.Y + 27;
                                            cor_sub = Line_End_;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y + 6;
                                            Cursor1_End_.X = to_point.X - 3;
                                            Cursor2_End_.Y = to_point.Y + 6;
                                            Cursor2_End_.X = to_point.X + 3;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 48 right of the block's
                                        // anchor and the head points left.
                                        to_point.X = to_point.X + 48;
                                        Line_End_ = new StylusPoint(to_point.X, Line_Start_.Y);
                                        Cursor1_Start_ = Line_End_;
                                        Cursor2_Start_ = Line_End_;
                                        Cursor1_End_.Y = Line_End_.Y - 3;
                                        Cursor1_End_.X = Line_End_.X + 6;
                                        Cursor2_End_.Y = Line_End_.Y + 3;
                                        Cursor2_End_.X = Line_End_.X + 6;
                                        con.Add(Line_Start_);
                                        con.Add(Line_End_);
                                        con.Add(Cursor1_Start_);
                                        con.Add(Cursor1_End_);
                                        con.Add(Cursor2_Start_);
                                        con.Add(Cursor2_End_);
                                    }
                                    #endregion
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                            }
                            else    //Y轴方向长于X轴方向
                            {
                                if (from_point.Y > to_point.Y)
                                {
                                    // Loop lower on screen, so the line leaves 100 above the
                                    // loop's anchor. Example: loop (120,500), block (248,127) give
                                    // 373 against 128, so Line_Start is (120,400) and Line_End is
                                    // (120,127).
                                    Line_Start_ = new StylusPoint(from_point.X, from_point.Y - 100);
                                    Line_End_ = new StylusPoint(Line_Start_.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End_;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.X - to_point.X) > 20)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            // Block to the right. The tip stops 48 left of its
                                            // anchor, at (200,127) in the example, and the head
                                            // points right.
                                            to_point.X = to_point.X - 48;
                                            cor_sub = Line_End_;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 3;
                                            Cursor1_End_.X = to_point.X - 6;
                                            Cursor2_End_.Y = to_point.Y + 3;
                                            Cursor2_End_.X = to_point.X - 6;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                        else
                                        {
                                            // Block to the left. The tip stops 48 right of its
                                            // anchor and the head points left.
                                            to_point.X = to_point.X + 48;
                                            cor_sub = Line_End_;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 3;
                                            Cursor1_End_.X = to_point.X + 6;
                                            Cursor2_End_.Y = to_point.Y + 3;
                                            Cursor2_End_.X = to_point.X + 6;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight above. The tip stops 27 below the
                                        // block's anchor and the head points up.
                                        to_point.Y = to_point.Y + 27;
                                        Line_End_ = new StylusPoint(Line_Start_.X, to_point.Y);
                                        Cursor1_Start_ = Line_End_;
                                        Cursor2_Start_ = Line_End_;
                                        Cursor1_End_.Y = Line_End_.Y + 6;
                                        Cursor1_End_.X = Line_End_.X + 3;
                                        Cursor2_End_.Y = Line_End_.Y + 6;
                                        Cursor2_End_.X = Line_End_.X - 3;
                                        con.Add(Line_Start_);
                                        con.Add(Line_End_);
                                        con.Add(Cursor1_Start_);
                                        con.Add(Cursor1_End_);
                                        con.Add(Cursor2_Start_);
                                        con.Add(Cursor2_End_);
                                    }
                                    #endregion
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                                else
                                {
                                    // Loop higher or level, so the line leaves 100 below the
                                    // loop's anchor. Example: loop (120,100), block (300,527) give
                                    // Line_Start (120,200) and Line_End (120,527), then a turn
                                    // right to the tip (252,527).
                                    Line_Start_ = new StylusPoint(from_point.X, from_point.Y + 100);
                                    Line_End_ = new StylusPoint(Line_Start_.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End_;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.X - to_point.X) > 20)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            to_point.X = to_point.X - 48;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 3;
                                            Cursor1_End_.X = to_point.X - 6;
                                            Cursor2_End_.Y = to_point.Y + 3;
                                            Cursor2_End_.X = to_point.X - 6;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                        else
                                        {
                                            // Block to the left. The tip stops 48 right of its
                                            // anchor and the head points left.
                                            to_point.X = to_point.X + 48;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start_ = cor_end_;
                                            Cursor2_Start_ = cor_end_;
                                            Cursor1_End_.Y = to_point.Y - 3;
                                            Cursor1_End_.X = to_point.X + 6;
                                            Cursor2_End_.Y = to_point.Y + 3;
                                            Cursor2_End_.X = to_point.X + 6;
                                            con.Add(Line_Start_);
                                            con.Add(Line_End_);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start_);
                                            con.Add(Cursor1_End_);
                                            con.Add(Cursor2_Start_);
                                            con.Add(Cursor2_End_);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight below. The tip stops 27 above the
                                        // block's anchor and the head points down.
                                        to_point.Y = to_point.Y - 27;
                                        Line_End_ = new StylusPoint(Line_Start_.X, to_point.Y);
                                        Cursor1_Start_ = Line_End_;
                                        Cursor2_Start_ = Line_End_;
                                        Cursor1_End_.Y = Line_End_.Y - 6;
                                        Cursor1_End_.X = Line_End_.X + 3;
                                        Cursor2_End_.Y = Line_End_.Y - 6;
                                        Cursor2_End_.X = Line_End_.X - 3;
                                        con.Add(Line_Start_);
                                        con.Add(Line_End_);
                                        con.Add(Cursor1_Start_);
                                        con.Add(Cursor1_End_);
                                        con.Add(Cursor2_Start_);
                                        con.Add(Cursor2_End_);
                                    }

                                    #endregion
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                            }

                            #endregion
                        }

                    }
                    #endregion

                    #region 当被移动的单元的目标节点与其他节点连接
                    // Item_Connected marks an outgoing connection. Finish_Connect sets it together
                    // with _connect_to, whose Child is the other item. This part runs even when
                    // the incoming part above ran, so a block joined on both sides has both arrows
                    // redrawn in one move.
                    if (move_rec.Item_Connected == true)
                    {
                        //重置连线点
                        Line_Start = new StylusPoint();
                        // Together with Line_Start just above, the shared point fields are cleared
                        // here. They are the same fields the connect preview writes, and this part
                        // reuses them instead of locals.
                        Line_End = new StylusPoint();
                        Cursor1_Start = new StylusPoint();
                        Cursor1_End = new StylusPoint();
                        Cursor2_Start = new StylusPoint();
                        Cursor2_End = new StylusPoint();

                        // _Item_Connected_To is the copy taken in Start_Item_Drag. Removing its
                        // stroke takes away the pre-drag arrow; Last_Down_Stroke takes away the
                        // one drawn on the previous move.
                        WorkSpace.Strokes.Remove(_Item_Connected_To.ConnectorStroke);
                        if (Last_Down_Stroke != null)
                        {
                            WorkSpace.Strokes.Remove(Last_Down_Stroke);
                        }

                        //std拖动，被输出端连接
                        if (_Item_Connected_To.ConnectionType == (int)ConnectionType.PosItemSourceToPosItemSink)
                        {
                            #region std拖动，被输出端连接

                            // Block to block, with the dragged block now the source. from_point
                            // moves with the drag, while to_point is the child block's anchor and
                            // stays put.
                            ActionRectangle rec_to = _Item_Connected_To.Child as ActionRectangle;
                            Point to_point = new Point(InkCanvas.GetLeft(rec_to) + 48, InkCanvas.GetTop(rec_to) + 27);
                            Point from_point = new Point(InkCanvas.GetLeft(move_rec) + 48, InkCanvas.GetTop(move_rec) + 27);

                            //判断连线距离
                            if (Math.Abs(from_point.X - to_point.X) > Math.Abs(from_point.Y - to_point.Y))              //X轴方向距离长于Y轴方向
                            {
                                // The geometry matches the incoming case. The line leaves 48 to
                                // the side, or 27 up or down, from the source anchor. The tip
                                // stops 27 or 48 short of the child's anchor, and a bend needs an
                                // offset over 20.
                                if (from_point.X < to_point.X)      //起点在终点左侧
                                {
                                    // Example: dragged block (148,227), child (448,327). This
                                    // gives Line_Start (196,227) and Line_End (448,227), then a
                                    // tip at (448,300) with a downward head.
                                    Line_Start = new StylusPoint(from_point.X + 48, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.Y - to_point.Y) > 20)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            // Child below. The tip stops 27 above its anchor and
                                            // the head points down.
                                            to_point.Y = to_point.Y - 27;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            // Child above. The tip stops 27 below its anchor and
                                            // the head points up.
                                            to_point.Y = to_point.Y + 27;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 48 left of the child's
                                        // anchor and the head points right.
                                        to_point.X = to_point.X - 48;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X - 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X - 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion

                                    // Stored in the dragged block's _connect_to, modified in
                                    // place. End_Item_Drag copies it to the child's _connect_from.
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    // Kept so that the next move removes this stroke.
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                                else
                                {
                                    // Dragged block to the right of the child. Example: dragged
                                    // (348,127), child (48,327) give 300 against 200, so
                                    // Line_Start is (300,127) and Line_End is (48,127). The 200
                                    // gap bends the line down to the tip (48,300).
                                    Line_Start = new StylusPoint(from_point.X - 48, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合
                                    if (Math.Abs(from_point.Y - to_point.Y) > 20)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            to_point.Y = to_point.Y - 27;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.Y = to_point.Y + 27;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 48 right of the child's
                                        // anchor and the head points left.
                                        to_point.X = to_point.X + 48;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X + 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X + 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                            }
                            else    //Y轴方向长于X轴方向
                            {
                                // Dragged block lower, so the line leaves 27 above its anchor.
                                // Example: dragged (148,527), child (200,127) give 400 against 52,
                                // so Line_Start is (148,500) and Line_End is (148,127). Because 52
                                // is more than 20, the tip is (152,127) with a right-pointing
                                // head.
                                if (from_point.Y > to_point.Y)
                                {
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y - 27);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.X - to_point.X) > 20)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            to_point.X = to_point.X - 48;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            // Child to the left. The tip stops 48 right of its
                                            // anchor and the head points left.
                                            to_point.X = to_point.X + 48;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight above. The tip stops 27 below the
                                        // child's anchor and the head points up.
                                        to_point.Y = to_point.Y + 27;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y + 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y + 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                                else
                                {
                                    // Dragged block higher or level, so the line leaves 27 below
                                    // its anchor. Example: dragged (148,127), child (160,427). The
                                    // horizontal offset of 12 is under 20, so the line stops at
                                    // (148,400) with a downward head.
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y + 27);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.X - to_point.X) > 20)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            // Child to the right. The tip stops 48 left of its
                                            // anchor and the head points right.
                                            to_point.X = to_point.X - 48;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.X = to_point.X + 48;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight below. The tip stops 27 above the
                                        // child's anchor and the head points down.
                                        to_point.Y = to_point.Y - 27;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y - 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }

                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                            }

                            #endregion 
                        }
                        else if (_Item_Connected_To.ConnectionType == (int)ConnectionType.PosItemSourceToLoopItemSink)
                        {
                            #region std拖动，被输出端连接

                            // Block to loop. The child is a loop, so to_point uses its anchor at
                            // 120 right and 100 below, and the tip stops 100 or 120 short of it.
                            // Some branches of this type need a gap over 40 to bend and others
                            // over 20, as each condition shows.
                            LoopItemVerLabView rec_to_loop = _Item_Connected_To.Child as LoopItemVerLabView;
                            Point to_point = new Point(InkCanvas.GetLeft(rec_to_loop) + 120, InkCanvas.GetTop(rec_to_loop) + 100);
                            // from_point follows the dragged block; the loop end is fixed.
                            Point from_point = new Point(InkCanvas.GetLeft(move_rec) + 48, InkCanvas.GetTop(move_rec) + 27);

                            //判断连线距离
                            if (Math.Abs(from_point.X - to_point.X) > Math.Abs(from_point.Y - to_point.Y))              //X轴方向距离长于Y轴方向
                            {
                                // Example: dragged block (148,227), loop anchor (520,400). The
                                // horizontal 372 beats 173, so Line_Start is (196,227) and
                                // Line_End is (520,227).
                                if (from_point.X < to_point.X)      //起点在终点左侧
                                {
                                    Line_Start = new StylusPoint(from_point.X + 48, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // On this side, a bend needs more than 40 units of vertical
                                    // offset; 173 qualifies.
                                    if (Math.Abs(from_point.Y - to_point.Y) > 40)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            // Loop below. The tip stops 100 above its anchor, at
                                            // (520,300) in the example, with barbs at (517,294)
                                            // and (523,294), and the head points down.
                                            to_point.Y = to_point.Y - 100;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            // Loop above. The tip stops 100 below its anchor and
                                            // the head points up.
                                            to_point.Y = to_point.Y + 100;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level, with a vertical offset of 40 or less. The
                                        // tip stops 120 left of the loop's anchor and the head
                                        // points right. A loop anchor at (520,257) gives Line_End
                                        // (400,227).
                                        to_point.X = to_point.X - 120;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X - 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X - 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion

                                    // Stored in the dragged block's _connect_to; End_Item_Drag
                                    // copies it to the loop's _connect_from.
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                                else
                                {
                                    // Dragged block to the right of the loop, so the line leaves
                                    // 48 left of the block's anchor.
                                    Line_Start = new StylusPoint(from_point.X - 48, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合
                                    // On this side, a vertical offset over 20 already bends the
                                    // line. A 30-unit offset therefore turns here, but would run
                                    // straight in the left-hand case above.
                                    if (Math.Abs(from_point.Y - to_point.Y) > 20)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            // Loop below. The tip stops 100 above its anchor and
                                            // the head points down.
                                            to_point.Y = to_point.Y - 100;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            // Loop above. The tip stops 100 below its anchor and
                                            // the head points up.
                                            to_point.Y = to_point.Y + 100;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 120 right of the loop's
                                        // anchor and the head points left.
                                        to_point.X = to_point.X + 120;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X + 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X + 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                            }
                            else    //Y轴方向长于X轴方向
                            {
                                // Dragged block lower, so the line leaves 27 above its anchor and
                                // climbs to the loop's height. Example: block (148,627), loop
                                // (520,200) give 427 against 372, so Line_Start is (148,600) and
                                // Line_End is (148,200).
                                if (from_point.Y > to_point.Y)
                                {
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y - 27);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // A sideways bend needs more than 40 here.
                                    if (Math.Abs(from_point.X - to_point.X) > 40)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            // Loop to the right. The tip stops 120 left of its
                                            // anchor, at (400,200) in the example, and the head
                                            // points right.
                                            to_point.X = to_point.X - 120;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            // Loop to the left. The tip stops 120 right of its
                                            // anchor and the head points left.
                                            to_point.X = to_point.X + 120;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight above. The tip stops 100 below the
                                        // loop's anchor and the head points up.
                                        to_point.Y = to_point.Y + 100;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y + 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y + 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                                else
                                {
                                    // Dragged block higher or level, so the line leaves 27 below
                                    // its anchor.
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y + 27);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // Again, a sideways bend needs more than 40.
                                    if (Math.Abs(from_point.X - to_point.X) > 40)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            // Loop to the right. The tip stops 120 left of its
                                            // anchor and the head points right.
                                            to_point.X = to_point.X - 120;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            // Loop to the left. The tip stops 120 right of its
                                            // anchor and the head points left.
                                            to_point.X = to_point.X + 120;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight below. The tip stops 100 above the
                                        // loop's anchor and the head points down.
                                        to_point.Y = to_point.Y - 100;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y - 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }

                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                            }

                            #endregion
                            
                        }
                    }

                    #endregion
                }

                #endregion

                #region 大循环框拖动时绘制连线

                // A loop is being dragged. The same two passes run, incoming then outgoing, using
                // the loop's anchor at Left+120, Top+100.
                if (ItemMoveType == (int)MoveItemType.LoopItem)
                {
                    // MoveTarget came from LIVLV_MouseLeftButtonDown through Start_Item_Drag,
                    // together with LoopItem.
                    LoopItemVerLabView move_rec = MoveTarget as LoopItemVerLabView;
                    #region 当被移动的大循环框的源节点与其他节点连接
                    // Item_Be_Connected is the loop's incoming flag, set together with
                    // _connect_from by Finish_Connect. Unlike the block pass, this part writes the
                    // shared Line_Start and Cursor fields without clearing them first. Each branch
                    // sets the X and Y of every point it adds, so no coordinates carry over.
                    if (move_rec.Item_Be_Connected == true)
                    {
                        // Removes the pre-drag arrow held by the copy from Start_Item_Drag, then
                        // the arrow drawn on the previous move.
                        WorkSpace.Strokes.Remove(_Item_Connected_From.ConnectorStroke);
                        if (Last_Up_Stroke != null)
                        {
                            WorkSpace.Strokes.Remove(Last_Up_Stroke);
                        }

                        //大循环框拖动，被输入端连接
                        if (_Item_Connected_From.ConnectionType == (int)ConnectionType.PosItemSourceToLoopItemSink)
                        {
                            #region 大循环框拖动，被输入端连接

                            // Block to loop, with the dragged loop as the child. from_point is the
                            // source block's anchor and to_point is the loop's new anchor.
                            ActionRectangle rec_from = _Item_Connected_From.Parent as ActionRectangle;
                            Point from_point = new Point(InkCanvas.GetLeft(rec_from) + 48, InkCanvas.GetTop(rec_from) + 27);
                            Point to_point = new Point(InkCanvas.GetLeft(move_rec) + 120, InkCanvas.GetTop(move_rec) + 100);

                            //判断连线距离
                            if (Math.Abs(from_point.X - to_point.X) > Math.Abs(from_point.Y - to_point.Y))              //X轴方向距离长于Y轴方向
                            {
                                // Example: block (148,227), loop (520,400) give Line_Start
                                // (196,227) and Line_End (520,227).
                                if (from_point.X < to_point.X)      //起点在终点左侧
                                {
                                    Line_Start = new StylusPoint(from_point.X + 48, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // On this side, an offset over 20 bends the line; the mirrored
                                    // branch below needs more than 40.
                                    if (Math.Abs(from_point.Y - to_point.Y) > 20)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            // Loop below. The tip stops 100 above its anchor, at
                                            // (520,300) here, and the head points down.
                                            to_point.Y = to_point.Y - 100;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            // Loop above. The tip stops 100 below its anchor and
                                            // the head points up.
                                            to_point.Y = to_point.Y + 100;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 120 left of the loop's
                                        // anchor and the head points right.
                                        to_point.X = to_point.X - 120;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X - 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X - 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion

                                    // Stored in the dragged loop's _connect_from, in place;
                                    // End_Item_Drag copies it to the source block's _connect_to.
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                                else
                                {
                                    // Block to the right of the loop, so the line leaves 48 left
                                    // of the block's anchor.
                                    Line_Start = new StylusPoint(from_point.X - 48, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // A bend needs more than 40 on this side.
                                    if (Math.Abs(from_point.Y - to_point.Y) > 40)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            to_point.Y = to_point.Y - 100;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.Y = to_point.Y + 100;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 120 right of the loop's
                                        // anchor and the head points left.
                                        to_point.X = to_point.X + 120;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X + 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X + 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                            }
                            else    //Y轴方向长于X轴方向
                            {
                                // Block lower, so the line leaves 27 above the block's anchor and
                                // climbs to the loop's height.
                                if (from_point.Y > to_point.Y)
                                {
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y - 27);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // A sideways bend needs more than 40.
                                    if (Math.Abs(from_point.X - to_point.X) > 40)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            // Loop to the right. The tip stops 120 left of its
                                            // anchor and the head points right.
                                            to_point.X = to_point.X - 120;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            // Loop to the left. The tip stops 120 right of its
                                            // anchor and the head points left.
                                            to_point.X = to_point.X + 120;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight above. The tip stops 100 below the
                                        // loop's anchor and the head points up.
                                        to_point.Y = to_point.Y + 100;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y + 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y + 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                                else
                                {
                                    // Block higher or level, so the line leaves 27 below the
                                    // block's anchor.
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y + 27);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.X - to_point.X) > 40)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            to_point.X = to_point.X - 120;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.X = to_point.X + 120;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight below. The tip stops 100 above the
                                        // loop's anchor and the head points down.
                                        to_point.Y = to_point.Y - 100;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y - 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }

                                    #endregion
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                            }

                            #endregion
                        }

                        // Loop to loop. This is a separate if rather than an else if, but a
                        // connector has a single ConnectionType, so at most one of the two blocks
                        // runs.
                        if (_Item_Connected_From.ConnectionType == (int)ConnectionType.LoopItemSourceToLoopItemSink)
                        {
                            #region 大循环框拖动，被输入端连接

                            // Both ends are loops. The line leaves 120 to the side or 100 up or
                            // down, the tip stops 120 or 100 short, and every bend here needs more
                            // than 40.
                            LoopItemVerLabView rec_from_loop = _Item_Connected_From.Parent as LoopItemVerLabView;
                            Point from_point = new Point(InkCanvas.GetLeft(rec_from_loop) + 120, InkCanvas.GetTop(rec_from_loop) + 100);
                            Point to_point = new Point(InkCanvas.GetLeft(move_rec) + 120, InkCanvas.GetTop(move_rec) + 100);

                            //判断连线距离
                            if (Math.Abs(from_point.X - to_point.X) > Math.Abs(from_point.Y - to_point.Y))              //X轴方向距离长于Y轴方向
                            {
                                // Example: source loop (120,100), dragged loop anchor (620,250).
                                // The horizontal 500 beats 150, so Line_Start is (240,100) and
                                // Line_End is (620,100). Because 150 is more than 40, the tip is
                                // (620,150) with a downward head.
                                if (from_point.X < to_point.X)      //起点在终点左侧
                                {
                                    Line_Start = new StylusPoint(from_point.X + 120, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.Y - to_point.Y) > 40)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            to_point.Y = to_point.Y - 100;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            // Dragged loop above. The tip stops 100 below its
                                            // anchor and the head points up.
                                            to_point.Y = to_point.Y + 100;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. Line_End lands 120 left of the dragged
                                        // loop's anchor; an anchor at (620,130) gives (500,100),
                                        // with the head pointing right.
                                        to_point.X = to_point.X - 120;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X - 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X - 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion

                                    // Stored in the dragged loop's _connect_from; End_Item_Drag
                                    // copies it to the source loop's _connect_to.
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                                else
                                {
                                    // Source loop to the right of the dragged loop, so the line
                                    // leaves 120 left of the source's anchor.
                                    Line_Start = new StylusPoint(from_point.X - 120, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.Y - to_point.Y) > 40)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            to_point.Y = to_point.Y - 100;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.Y = to_point.Y + 100;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 120 right of the anchor and
                                        // the head points left.
                                        to_point.X = to_point.X + 120;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X + 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X + 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                            }
                            else    //Y轴方向长于X轴方向
                            {
                                // Source lower, so the line leaves 100 above its anchor.
                                if (from_point.Y > to_point.Y)
                                {
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y - 100);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.X - to_point.X) > 40)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            // Dragged loop to the right. The tip stops 120 left of
                                            // its anchor and the head points right.
                                            to_point.X = to_point.X - 120;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.X = to_point.X + 120;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight above. The tip stops 100 below the
                                        // anchor and the head points up.
                                        to_point.Y = to_point.Y + 100;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y + 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y + 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                                else
                                {
                                    // Source higher or level, so the line leaves 100 below its
                                    // anchor.
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y + 100);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.X - to_point.X) > 40)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            to_point.X = to_point.X - 120;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.X = to_point.X + 120;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight below. The tip stops 100 above the
                                        // anchor and the head points down.
                                        to_point.Y = to_point.Y - 100;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y - 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }

                                    #endregion
                                    move_rec._connect_from.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_from.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_from.ConnectorStroke);
                                    Last_Up_Stroke = move_rec._connect_from.ConnectorStroke;
                                }
                            }

                            #endregion
                        }

                    }
                    #endregion

                    #region 当被移动的大循环框的目标节点与其他节点连接
                    // Outgoing pass for the dragged loop, keyed by Item_Connected and _connect_to.
                    if (move_rec.Item_Connected == true)
                    {
                        //重置连线点
                        Line_Start = new StylusPoint();
                        // Together with Line_Start, the shared point fields are cleared before
                        // reuse, as in the block pass.
                        Line_End = new StylusPoint();
                        Cursor1_Start = new StylusPoint();
                        Cursor1_End = new StylusPoint();
                        Cursor2_Start = new StylusPoint();
                        Cursor2_End = new StylusPoint();

                        // Takes away the pre-drag arrow held by the _Item_Connected_To copy;
                        // Last_Down_Stroke covers the arrow drawn on the previous move.
                        WorkSpace.Strokes.Remove(_Item_Connected_To.ConnectorStroke);
                        if (Last_Down_Stroke != null)
                        {
                            WorkSpace.Strokes.Remove(Last_Down_Stroke);
                        }

                        // Loop to block, with the dragged loop as the source. Finish_Connect gives
                        // a loop source only this type or loop to loop.
                        if (_Item_Connected_To.ConnectionType == (int)ConnectionType.LoopItemSourceToPosItemSink)
                        {
                            #region 大循环框拖动，被输出端连接
                            ActionRectangle rec_to = _Item_Connected_To.Child as ActionRectangle;
                            Point to_point = new Point(InkCanvas.GetLeft(rec_to) + 48, InkCanvas.GetTop(rec_to) + 27);
                            // from_point follows the dragged loop; the child block stays put.
                            Point from_point = new Point(InkCanvas.GetLeft(move_rec) + 120, InkCanvas.GetTop(move_rec) + 100);

                            //判断连线距离
                            if (Math.Abs(from_point.X - to_point.X) > Math.Abs(from_point.Y - to_point.Y))              //X轴方向距离长于Y轴方向
                            {
                                // Example: loop (120,100), block (448,177). The horizontal 328
                                // beats 77, so Line_Start is (240,100) and Line_End is (448,100).
                                // Because 77 is more than 20, the tip is (448,150) with a downward
                                // head.
                                if (from_point.X < to_point.X)      //起点在终点左侧
                                {
                                    Line_Start = new StylusPoint(from_point.X + 120, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    // The sink is a block, so the bend threshold is 20 throughout
                                    // this type.
                                    if (Math.Abs(from_point.Y - to_point.Y) > 20)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            to_point.Y = to_point.Y - 27;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            // Block above. The tip stops 27 below its anchor and
                                            // the head points up.
                                            to_point.Y = to_point.Y + 27;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 48 left of the block's
                                        // anchor and the head points right.
                                        to_point.X = to_point.X - 48;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X - 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X - 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion

                                    // Stored in the dragged loop's _connect_to; End_Item_Drag
                                    // copies it to the block's _connect_from.
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                                else
                                {
                                    // Loop to the right of the block, so the line leaves 120 left
                                    // of the loop's anchor.
                                    Line_Start = new StylusPoint(from_point.X - 120, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.Y - to_point.Y) > 20)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            to_point.Y = to_point.Y - 27;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.Y = to_point.Y + 27;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 48 right of the block's
                                        // anchor and the head points left.
                                        to_point.X = to_point.X + 48;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X + 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X + 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                            }
                            else    //Y轴方向长于X轴方向
                            {
                                // Loop lower, so the line leaves 100 above its anchor.
                                if (from_point.Y > to_point.Y)
                                {
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y - 100);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.X - to_point.X) > 20)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            // Block to the right. The tip stops 48 left of its
                                            // anchor and the head points right.
                                            to_point.X = to_point.X - 48;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.X = to_point.X + 48;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight above. The tip stops 27 below the
                                        // block's anchor and the head points up.
                                        to_point.Y = to_point.Y + 27;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y + 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y + 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                                else
                                {
                                    // Loop higher or level, so the line leaves 100 below its
                                    // anchor.
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y + 100);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.X - to_point.X) > 20)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            to_point.X = to_point.X - 48;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.X = to_point.X + 48;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight below. The tip stops 27 above the
                                        // block's anchor and the head points down.
                                        to_point.Y = to_point.Y - 27;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y - 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }

                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                            }

                            #endregion
                        }
                        else if (_Item_Connected_To.ConnectionType == (int)ConnectionType.LoopItemSourceToLoopItemSink)
                        {
                            #region 大循环框拖动，被输出端连接

                            // Loop to loop, with the dragged loop as the source. Both offsets are
                            // 120 and 100, and every bend needs more than 40.
                            LoopItemVerLabView rec_to_loop = _Item_Connected_To.Child as LoopItemVerLabView;
                            Point from_point = new Point(InkCanvas.GetLeft(move_rec) + 120, InkCanvas.GetTop(move_rec) + 100);
                            Point to_point = new Point(InkCanvas.GetLeft(rec_to_loop) + 120, InkCanvas.GetTop(rec_to_loop) + 100);

                            //判断连线距离
                            if (Math.Abs(from_point.X - to_point.X) > Math.Abs(from_point.Y - to_point.Y))              //X轴方向距离长于Y轴方向
                            {
                                // Example: dragged loop (120,100), child loop (620,250) give
                                // Line_Start (240,100) and Line_End (620,100), with the tip at
                                // (620,150) and the head pointing down.
                                if (from_point.X < to_point.X)      //起点在终点左侧
                                {
                                    Line_Start = new StylusPoint(from_point.X + 120, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.Y - to_point.Y) > 40)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            to_point.Y = to_point.Y - 100;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.Y = to_point.Y + 100;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 120 left of the child's
                                        // anchor and the head points right.
                                        to_point.X = to_point.X - 120;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X - 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X - 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion

                                    // Stored in the dragged loop's _connect_to; the child loop
                                    // receives it in End_Item_Drag.
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                                else
                                {
                                    // Dragged loop to the right of the child, so the line leaves
                                    // 120 left of its anchor.
                                    Line_Start = new StylusPoint(from_point.X - 120, from_point.Y);
                                    Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.Y - to_point.Y) > 40)
                                    {
                                        if (to_point.Y > from_point.Y)
                                        {
                                            to_point.Y = to_point.Y - 100;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y - 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.Y = to_point.Y + 100;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y + 6;
                                            Cursor1_End.X = to_point.X - 3;
                                            Cursor2_End.Y = to_point.Y + 6;
                                            Cursor2_End.X = to_point.X + 3;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly level. The tip stops 120 right of the child's
                                        // anchor and the head points left.
                                        to_point.X = to_point.X + 120;
                                        Line_End = new StylusPoint(to_point.X, Line_Start.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 3;
                                        Cursor1_End.X = Line_End.X + 6;
                                        Cursor2_End.Y = Line_End.Y + 3;
                                        Cursor2_End.X = Line_End.X + 6;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                            }
                            else    //Y轴方向长于X轴方向
                            {
                                if (from_point.Y > to_point.Y)
                                {
                                    // Dragged loop lower, so the line leaves 100 above its anchor.
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y - 100);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.X - to_point.X) > 40)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            // Child to the right. The tip stops 120 left of its
                                            // anchor and the head points right.
                                            to_point.X = to_point.X - 120;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.X = to_point.X + 120;
                                            cor_sub = Line_End;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight above. The tip stops 100 below the
                                        // child's anchor and the head points up.
                                        to_point.Y = to_point.Y + 100;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y + 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y + 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }
                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                                else
                                {
                                    // Dragged loop higher or level, so the line leaves 100 below
                                    // its anchor.
                                    Line_Start = new StylusPoint(from_point.X, from_point.Y + 100);
                                    Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                    #region 箭头绘制
                                    StylusPoint cor_sub = Line_End;
                                    StylusPoint cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                    StylusPointCollection con = new StylusPointCollection();           //连线集合

                                    if (Math.Abs(from_point.X - to_point.X) > 40)
                                    {
                                        if (to_point.X > from_point.X)
                                        {
                                            to_point.X = to_point.X - 120;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X - 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X - 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                        else
                                        {
                                            to_point.X = to_point.X + 120;
                                            cor_end_ = new StylusPoint(to_point.X, to_point.Y);
                                            Cursor1_Start = cor_end_;
                                            Cursor2_Start = cor_end_;
                                            Cursor1_End.Y = to_point.Y - 3;
                                            Cursor1_End.X = to_point.X + 6;
                                            Cursor2_End.Y = to_point.Y + 3;
                                            Cursor2_End.X = to_point.X + 6;
                                            con.Add(Line_Start);
                                            con.Add(Line_End);
                                            con.Add(cor_sub);
                                            con.Add(cor_end_);
                                            con.Add(Cursor1_Start);
                                            con.Add(Cursor1_End);
                                            con.Add(Cursor2_Start);
                                            con.Add(Cursor2_End);
                                        }
                                    }
                                    else
                                    {
                                        // Nearly straight below. The tip stops 100 above the
                                        // child's anchor and the head points down.
                                        to_point.Y = to_point.Y - 100;
                                        Line_End = new StylusPoint(Line_Start.X, to_point.Y);
                                        Cursor1_Start = Line_End;
                                        Cursor2_Start = Line_End;
                                        Cursor1_End.Y = Line_End.Y - 6;
                                        Cursor1_End.X = Line_End.X + 3;
                                        Cursor2_End.Y = Line_End.Y - 6;
                                        Cursor2_End.X = Line_End.X - 3;
                                        con.Add(Line_Start);
                                        con.Add(Line_End);
                                        con.Add(Cursor1_Start);
                                        con.Add(Cursor1_End);
                                        con.Add(Cursor2_Start);
                                        con.Add(Cursor2_End);
                                    }

                                    #endregion
                                    move_rec._connect_to.ConnectorStroke = new Stroke(con);              //线段
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Height = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Width = 4;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.Color = Colors.Aqua;
                                    move_rec._connect_to.ConnectorStroke.DrawingAttributes.IsHighlighter = true;       //荧光画笔效果
                                    WorkSpace.Strokes.Add(move_rec._connect_to.ConnectorStroke);
                                    // Last_Down_Stroke now names the arrow just drawn, so the next
                                    // move can replace it.
                                    Last_Down_Stroke = move_rec._connect_to.ConnectorStroke;
                                }
                            }

                            #endregion
                        }
                    }
                    #endregion
                }

                #endregion
            }

            #endregion

            #region 鼠标拖动进行多选

            if (Is_Multi_Chosen_Start == true)   //多选性质选中
            {
                // Marks that the pointer moved after the press. WorkSpace_MouseLeftButtonUp only
                // selects when this is set, so a plain click on empty space chooses nothing.
                Is_Multi_Chosen = true;
                // Removing the rectangle before adding it keeps Choose_Rec in the grid exactly
                // once, on the first move as well as on later ones.
                Upward_Workspace_Gird.Children.Remove(Choose_Rec);
                // The size is the absolute gap, so the rectangle works in every drag direction.
                // Its top-left corner is set per quadrant below.
                Choose_Rec.Height = Math.Abs(Multi_Choose_Start_Point.Y - e.GetPosition(Upward_Workspace_Gird).Y);
                Choose_Rec.Width = Math.Abs(Multi_Choose_Start_Point.X - e.GetPosition(Upward_Workspace_Gird).X);
                // The look is reapplied on every move. It does not depend on the pointer.
                Choose_Rec.Fill = Brushes.LightBlue;
                Choose_Rec.Stroke = Brushes.Blue;
                Choose_Rec.Opacity = 0.2;
                Upward_Workspace_Gird.Children.Add(Choose_Rec);
                // Four quadrants, chosen by the sign of start minus pointer. In each,
                // Multi_Choose_Point1 becomes the top-left corner and Multi_Choose_Point2 the
                // bottom-right, which is what WorkSpace_MouseLeftButtonUp compares against. A gap
                // of exactly 0 on either axis matches none of the four, leaving the position and
                // corners as they were after the previous move.
                if ((Multi_Choose_Start_Point.X - e.GetPosition(Upward_Workspace_Gird).X) < 0 &&
                    (Multi_Choose_Start_Point.Y - e.GetPosition(Upward_Workspace_Gird).Y) < 0)
                {
                    // Pointer to the right of and below the start, so the start is the top-left
                    // corner.
                    Canvas.SetTop(Choose_Rec, Multi_Choose_Start_Point.Y);
                    Canvas.SetLeft(Choose_Rec, Multi_Choose_Start_Point.X);
                    Multi_Choose_Point1 = new Point(Multi_Choose_Start_Point.X, Multi_Choose_Start_Point.Y);
                    Multi_Choose_Point2 = new Point(e.GetPosition(Upward_Workspace_Gird).X, e.GetPosition(Upward_Workspace_Gird).Y);
                }
                else if ((Multi_Choose_Start_Point.X - e.GetPosition(Upward_Workspace_Gird).X) > 0 &&
                         (Multi_Choose_Start_Point.Y - e.GetPosition(Upward_Workspace_Gird).Y) < 0)
                {
                    // Pointer to the left and below. Example: start (50,80), pointer (20,200) give
                    // Left 20 and Top 80, corners (20,80) and (50,200), and a size of 30 by 120.
                    Canvas.SetTop(Choose_Rec, Multi_Choose_Start_Point.Y);
                    Canvas.SetLeft(Choose_Rec, e.GetPosition(Upward_Workspace_Gird).X);
                    Multi_Choose_Point1 = new Point(e.GetPosition(Upward_Workspace_Gird).X, Multi_Choose_Start_Point.Y);
                    Multi_Choose_Point2 = new Point(Multi_Choose_Start_Point.X, e.GetPosition(Upward_Workspace_Gird).Y);
                }
                else if ((Multi_Choose_Start_Point.X - e.GetPosition(Upward_Workspace_Gird).X) < 0 &&
                         (Multi_Choose_Start_Point.Y - e.GetPosition(Upward_Workspace_Gird).Y) > 0)
                {
                    // Pointer to the right and above, so the top-left corner is (start X, pointer
                    // Y).
                    Canvas.SetTop(Choose_Rec, e.GetPosition(Upward_Workspace_Gird).Y);
                    Canvas.SetLeft(Choose_Rec, Multi_Choose_Start_Point.X);
                    Multi_Choose_Point1 = new Point(Multi_Choose_Start_Point.X, e.GetPosition(Upward_Workspace_Gird).Y);
                    Multi_Choose_Point2 = new Point(e.GetPosition(Upward_Workspace_Gird).X, Multi_Choose_Start_Point.Y);
                }
                else if ((Multi_Choose_Start_Point.X - e.GetPosition(Upward_Workspace_Gird).X) > 0 &&
                         (Multi_Choose_Start_Point.Y - e.GetPosition(Upward_Workspace_Gird).Y) > 0)
                {
                    // Pointer to the left and above, so the pointer is the top-left corner and the
                    // start the bottom-right.
                    Canvas.SetTop(Choose_Rec, e.GetPosition(Upward_Workspace_Gird).Y);
                    Canvas.SetLeft(Choose_Rec, e.GetPosition(Upward_Workspace_Gird).X);
                    Multi_Choose_Point1 = new Point(e.GetPosition(Upward_Workspace_Gird).X, e.GetPosition(Upward_Workspace_Gird).Y);
                    Multi_Choose_Point2 = new Point(Multi_Choose_Start_Point.X, Multi_Choose_Start_Point.Y);
                }
            } 
            #endregion
        }

        //模块按下: 成为当前模块, 指令模块显示其按键
        private void NewRect_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Runs for any mouse button. The pressed block becomes Current_PosItem for the rest of
            // the window.
            Current_PosItem = sender as ActionRectangle;
            if (Current_PosItem.Is_Special_Item)
            {
                // Blocks with Is_Special_Item pass Item_Speed minus 200, so an Item_Speed of 205
                // selects 5. Other blocks pass -1.
                Change_Selected_Button(Current_PosItem.Item_Speed - 200);
            }
            else
            {
                Change_Selected_Button(-1);
            }
        }

        //左键按下模块: 完成或开始连线
        private void NewRect_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press that starts a connection sets Is_Connecting here, and Start_Item_Drag then
            // refuses to drag. A press that completes a connection has already cleared the flag in
            // Finish_Connect, so the same press can go on to start a drag.
            Connect_Pressed_Item(sender);
        }

        //循环体按下: 成为当前循环体, 左键完成或开始连线
        private void LIVLV_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Loops use this one handler for both jobs. Only the left button reaches the connect
            // logic, so a right press just makes the loop current.
            Current_LoopItem = sender as LoopItemVerLabView;
            if (e.ChangedButton == MouseButton.Left)
            {
                Connect_Pressed_Item(sender);
            }
        }

        /// <summary>
        /// A pending connection ends on the pressed block or loop; a connection armed from the
        /// workspace menu starts from it.
        /// </summary>
        private void Connect_Pressed_Item(object Item)
        {
            // A connection already in progress takes precedence: this press finishes it, or
            // cancels it if the sink is rejected.
            if (Is_Connecting)
            {
                Finish_Connect(Item);
            }
            else if (_toConnetct)
            {
                // _toConnetct arms the next press. Start_Connect leaves it set, while
                // Finish_Connect and Cancel_Connect clear it.
                Start_Connect(Item);
            }
        }

        //从模块或循环体开始连线; 已有输出连接则取消
        private void Start_Connect(object Source)
        {
            // At most one of the two casts gives a value. An object that is neither a block nor a
            // loop falls through to Cancel_Connect.
            ActionRectangle Rect_Source = Source as ActionRectangle;
            LoopItemVerLabView Loop_Source = Source as LoopItemVerLabView;
            // A source that already has an outgoing connection cancels instead, so through this
            // path each item keeps at most one _connect_to.
            if (Rect_Source != null && !Rect_Source.Item_Connected)
            {
                // The anchor is 48 right of and 27 below the block's top-left; a block at Left
                // 100, Top 200 gives (148,227). ConnectType 1 selects the block offsets in the
                // preview.
                StartPoint = new Point(InkCanvas.GetLeft(Rect_Source) + 48, InkCanvas.GetTop(Rect_Source) + 27);
                ConnectType = 1;
            }
            else if (Loop_Source != null && !Loop_Source.Item_Connected)
            {
                // The loop's anchor is 120 right of and 100 below its top-left. ConnectType 2
                // selects the loop offsets in the preview.
                StartPoint = new Point(InkCanvas.GetLeft(Loop_Source) + 120, InkCanvas.GetTop(Loop_Source) + 100);
                ConnectType = 2;
            }
            else
            {
                // The refusal also drops any half-drawn preview and disarms connecting.
                Cancel_Connect();
                return;
            }
            // ConnectTarget holds the source. Finish_Connect compares it with the sink and uses it
            // as Parent.
            ConnectTarget = Source;
            // Cleared so the first preview move does not remove a stroke that belongs to an
            // earlier connector.
            LastStroke = null;
            Is_Connecting = true;
            _toConnetct = true;
        }

        //连线到目标: 目标不能是源, 不能已有输入连接, 不能是起始模块
        private void Finish_Connect(object Sink)
        {
            ActionRectangle Rect_Sink = Sink as ActionRectangle;
            LoopItemVerLabView Loop_Sink = Sink as LoopItemVerLabView;
            // Rejected sinks are the source itself, a block or loop that already has an incoming
            // connection, and a block flagged Is_Start_Item. A rejection also throws away the
            // preview and disarms connecting.
            if (Sink == ConnectTarget || (Rect_Sink != null && (Rect_Sink.Item_be_Connected || Rect_Sink.Is_Start_Item)) || (Loop_Sink != null && Loop_Sink.Item_Be_Connected))
            {
                Cancel_Connect();
                return;
            }
            // Parent is the source and Child the sink, which is what the drag code and
            // End_Item_Drag read.
            Connector NewConnector = new Connector();
            NewConnector.Parent = ConnectTarget;
            NewConnector.Child = Sink;
            // The preview becomes the connector's stroke. If no preview was drawn since
            // Start_Connect, LastStroke is still null, and so is this stroke.
            NewConnector.ConnectorStroke = LastStroke;
            // Post-increment: the connector takes the current counter value, then the counter
            // advances. A counter at 5 numbers this connector 5 and the next one 6.
            NewConnector.ConnectionNumber = ItemConnectionNumber++;
            ActionRectangle Rect_Source = ConnectTarget as ActionRectangle;
            if (Rect_Source != null)
            {
                // The type comes from the pair of item kinds; the drag code picks its offsets from
                // this value.
                NewConnector.ConnectionType = Rect_Sink != null ? (int)ConnectionType.PosItemSourceToPosItemSink : (int)ConnectionType.PosItemSourceToLoopItemSink;
                // Connector is a struct, so the source and the sink each store their own copy.
                // End_Item_Drag keeps their strokes in step after a drag.
                Rect_Source._connect_to = NewConnector;
                Rect_Source.Item_Connected = true;
            }
            else
            {
                // The source is a loop whenever it is not a block, because Start_Connect only
                // accepts those two kinds.
                LoopItemVerLabView Loop_Source = ConnectTarget as LoopItemVerLabView;
                NewConnector.ConnectionType = Rect_Sink != null ? (int)ConnectionType.LoopItemSourceToPosItemSink : (int)ConnectionType.LoopItemSourceToLoopItemSink;
                Loop_Source._connect_to = NewConnector;
                Loop_Source.Item_Connected = true;
            }
            // Sink side. When the sink is not a block, Loop_Sink is the loop cast.
            if (Rect_Sink != null)
            {
                Rect_Sink._connect_from = NewConnector;
                Rect_Sink.Item_be_Connected = true;
            }
            else
            {
                Loop_Sink._connect_from = NewConnector;
                Loop_Sink.Item_Be_Connected = true;
            }
            // The preview stroke stays on the canvas as the connector's stroke.
            LastStroke = null;
            // Both flags are cleared, so the next press neither finishes nor starts a connection
            // until connecting is armed again.
            Is_Connecting = false;
            _toConnetct = false;
        }

        //取消连线, 移除预览线
        private void Cancel_Connect()
        {
            // Only a pending preview is removed. After Finish_Connect, LastStroke is null, so a
            // finished connector's stroke stays on the canvas.
            if (LastStroke != null)
            {
                WorkSpace.Strokes.Remove(LastStroke);
                LastStroke = null;
            }
            // Clearing both flags disarms connecting as well as ending a pending connection.
            Is_Connecting = false;
            _toConnetct = false;
        }

        //模块拖动开始 (双击后的按下除外)
        private void NewRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // _isDoubleClick consumes one press: that press neither drags nor leaves the flag set
            // for the next one.
            if (!_isDoubleClick)
            {
                ActionRectangle Rect_Temp = sender as ActionRectangle;
                // Passes the block's current connectors; Start_Item_Drag stores copies of them.
                Start_Item_Drag(Rect_Temp, (int)MoveItemType.InItem, Rect_Temp._connect_from, Rect_Temp._connect_to, e);
            }
            else
            {
                _isDoubleClick = false;
            }
            // Handled, so the workspace does not start a selection under the block.
            e.Handled = true;
        }

        //循环体拖动开始
        private void LIVLV_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Loops have no double-click check, so every left press tries to start a drag; only a
            // pending connection stops it.
            LoopItemVerLabView Loop_Temp = sender as LoopItemVerLabView;
            Start_Item_Drag(Loop_Temp, (int)MoveItemType.LoopItem, Loop_Temp._connect_from, Loop_Temp._connect_to, e);
            // Marking the press handled keeps WorkSpace_MouseLeftButtonDown from cancelling a
            // connection this press may just have started, and from starting a selection under the
            // loop.
            e.Handled = true;
        }

        /// <summary>
        /// Arms a drag of Item. The connectors are snapshots: WorkSpace_MouseMove_Handler removes
        /// their strokes and draws the dragged item's new ones. A press that has just started a
        /// connection does not drag.
        /// </summary>
        private void Start_Item_Drag(UIElement Item, int MoveType, Connector From, Connector To, MouseButtonEventArgs e)
        {
            // A connection is pending, so the pointer is drawing the preview, not dragging.
            if (Is_Connecting)
            {
                return;
            }
            // _isDown drives the moving in WorkSpace_PreviewMouseMove. _isDragging drives the
            // arrow redraw and End_Item_Drag's stroke hand-off.
            _isDown = true;
            _isDragging = true;
            // Drag origin in WorkSpace coordinates. WorkSpace_PreviewMouseMove moves the item by
            // the change from here and then moves the origin along.
            _startPoint = e.GetPosition(WorkSpace);
            MoveTarget = Item;
            ItemMoveType = MoveType;
            // Struct copies: they keep the strokes from before the drag, which the move handler
            // removes on each move.
            _Item_Connected_From = From;
            _Item_Connected_To = To;
            // Cleared so the first move removes nothing left from an earlier drag; those strokes
            // now belong to connectors.
            Last_Up_Stroke = null;
            Last_Down_Stroke = null;
            // The pointer is over the item it is about to drag, so NewRect_MouseEnter may have set
            // this flag. If it stayed set, the move handler would return at once and no arrow
            // would follow the item.
            _isOverItem = false;
        }

        //拖动中移动目标, 在连线重绘之前
        private void WorkSpace_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Null when nothing is being dragged; the branch below then does nothing.
            UIElement Target = MoveTarget as UIElement;
            // Every move checks the real button state, so a release that no up-handler saw still
            // ends the drag on the next move.
            if (_isDown && e.LeftButton != MouseButtonState.Pressed)
            {
                // The button came up outside the workspace.
                End_Item_Drag();
            }
            else if (_isDown && Target != null)
            {
                // Items are placed by InkCanvas.Left and Top. The change is applied as a
                // difference, so the grab point keeps its offset inside the item.
                Point Now = e.GetPosition(WorkSpace);
                double Left = InkCanvas.GetLeft(Target);
                double Top = InkCanvas.GetTop(Target);
                // NaN means no position has been set yet, and adding a difference to NaN would
                // leave it NaN.
                if (double.IsNaN(Left) || double.IsNaN(Top))
                {
                    // A block taken out of a loop without a place yet is put under the pointer.
                    InkCanvas.SetLeft(Target, Now.X - 48);
                    // Putting the top-left at the pointer minus (48,27) places the block's anchor
                    // under the pointer.
                    InkCanvas.SetTop(Target, Now.Y - 27);
                }
                else
                {
                    // Example: Left 100 and origin (150,230), with the pointer now at (160,225),
                    // give Left 110, and Top moves 5 upward.
                    InkCanvas.SetLeft(Target, Left + Now.X - _startPoint.X);
                    InkCanvas.SetTop(Target, Top + Now.Y - _startPoint.Y);
                }
                // The origin follows the pointer so that each move applies only its own change.
                _startPoint = Now;
            }
        }

        private void NewRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The workspace's own button-up handler also calls End_Item_Drag. A second call finds
            // _isDragging already false and only resets flags.
            End_Item_Drag();
        }

        private void LIVLV_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same ending as for a block. The loop's strokes are handed over by End_Item_Drag from
            // the LoopItem branch.
            End_Item_Drag();
        }

        /// <summary>
        /// Ends a drag. Connector is a struct, so the partner at the other end of each redrawn
        /// connector gets the new stroke too.
        /// </summary>
        private void End_Item_Drag()
        {
            // Skipped when no drag is active, which makes repeated calls harmless.
            if (_isDragging)
            {
                // These stay empty, with a null Parent and Child, when ItemMoveType is neither
                // kind, so the hand-off below then does nothing.
                Connector From = new Connector();
                Connector To = new Connector();
                if (ItemMoveType == (int)MoveItemType.InItem)
                {
                    // Read from the dragged item, whose connector fields the move handler updated
                    // in place with the newest strokes.
                    From = (MoveTarget as ActionRectangle)._connect_from;
                    To = (MoveTarget as ActionRectangle)._connect_to;
                }
                else if (ItemMoveType == (int)MoveItemType.LoopItem)
                {
                    From = (MoveTarget as LoopItemVerLabView)._connect_from;
                    To = (MoveTarget as LoopItemVerLabView)._connect_to;
                }
                // The item at the other end holds its own copy of this connector. It gets the
                // stroke drawn last, so both copies refer to the arrow that is on the canvas.
                if (From.Parent is ActionRectangle)
                {
                    (From.Parent as ActionRectangle)._connect_to.ConnectorStroke = From.ConnectorStroke;
                }
                else if (From.Parent is LoopItemVerLabView)
                {
                    (From.Parent as LoopItemVerLabView)._connect_to.ConnectorStroke = From.ConnectorStroke;
                }
                // Likewise for the item this one points to: its _connect_from receives the new
                // outgoing stroke.
                if (To.Child is ActionRectangle)
                {
                    (To.Child as ActionRectangle)._connect_from.ConnectorStroke = To.ConnectorStroke;
                }
                else if (To.Child is LoopItemVerLabView)
                {
                    (To.Child as LoopItemVerLabView)._connect_from.ConnectorStroke = To.ConnectorStroke;
                }
            }
            // Reset on every call, whether or not a drag was active.
            _isDown = false;
            _isDragging = false;
            _isdropping = false;
            MoveTarget = null;
            // NoItem stops both drag passes of the move handler from matching.
            ItemMoveType = (int)MoveItemType.NoItem;
        }

        /// <summary>
        /// Raising _isOverItem makes the move handler return early, which freezes the connect
        /// preview while the pointer is over a block.
        /// </summary>
        private void NewRect_MouseEnter(object sender, MouseEventArgs e)
        {
            // Over a block the connect preview stops at its edge. Not while dragging or choosing,
            // since WorkSpace_MouseMove_Handler returns early while _isOverItem is set.
            if (!_isDragging && !Is_Multi_Chosen_Start)
            {
                _isOverItem = true;
            }
        }

        private void NewRect_MouseLeave(object sender, MouseEventArgs e)
        {
            // Cleared unconditionally, so leaving a block during a drag or a selection also clears
            // it.
            _isOverItem = false;
        }

        //工作区空白处按下: 取消连线, 清除多选, 开始框选
        private void WorkSpace_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on empty space drops any pending connection first, preview included.
            Cancel_Connect();
            // Takes items from the front until the list is empty, restoring each item's look
            // before it leaves the list.
            while (Multi_Chose_Collection.Count != 0)
            {
                Set_Chosen_Look(Multi_Chose_Collection[0], false);
                Multi_Chose_Collection.RemoveAt(0);
            }
            // Both selection flags are cleared; Is_Multi_Chosen is raised again only if the
            // pointer moves.
            Is_Multi_Chosed = false;
            Is_Multi_Chosen = false;
            (WorkSpace.ContextMenu.Items[(int)ContextMenuMultiItems.ClearConnection] as MenuItem).IsEnabled = false;
            // Arms the rubber band; the move handler draws it from Multi_Choose_Start_Point.
            Is_Multi_Chosen_Start = true;
            // The start point is measured relative to Upward_Workspace_Gird, the element that
            // Choose_Rec is placed in.
            Multi_Choose_Start_Point = e.GetPosition(Upward_Workspace_Gird);
        }

        //工作区松开: 结束拖动; 框选结束, 选中框内的模块与循环体
        private void WorkSpace_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a drag released over empty workspace; it does nothing harmful when no drag is
            // active.
            End_Item_Drag();
            if (Is_Multi_Chosen_Start)
            {
                Is_Multi_Chosen_Start = false;
                // The rectangle is removed on release whether or not anything was chosen.
                Upward_Workspace_Gird.Children.Remove(Choose_Rec);
                if (Is_Multi_Chosen)
                {
                    // An item is chosen only when its whole box, from InkCanvas Left and Top plus
                    // ActualWidth and ActualHeight, lies inside the corners; partly covered items
                    // are skipped. Items without a Left or Top give NaN, fail every comparison and
                    // are never chosen. The corners were measured relative to
                    // Upward_Workspace_Gird.
                    foreach (UIElement UIE_Temp in WorkSpace.Children)
                    {
                        FrameworkElement Item = UIE_Temp as FrameworkElement;
                        double Left = InkCanvas.GetLeft(Item);
                        double Top = InkCanvas.GetTop(Item);
                        if (Left >= Multi_Choose_Point1.X && Top >= Multi_Choose_Point1.Y &&
                            Left + Item.ActualWidth <= Multi_Choose_Point2.X && Top + Item.ActualHeight <= Multi_Choose_Point2.Y)
                        {
                            // Highlighted immediately, and kept in Multi_Chose_Collection so the
                            // next press on empty space can restore its look.
                            Set_Chosen_Look(Item, true);
                            Multi_Chose_Collection.Add(Item);
                        }
                    }
                    // The ClearConnection menu entry is enabled only when at least one item was
                    // chosen.
                    if (Multi_Chose_Collection.Count != 0)
                    {
                        Is_Multi_Chosed = true;
                        (WorkSpace.ContextMenu.Items[(int)ContextMenuMultiItems.ClearConnection] as MenuItem).IsEnabled = true;
                    }
                }
            }
        }

        //多选高亮 (Menu_LoopConnectorClear_Click 清除多选时去掉)
        private void Set_Chosen_Look(UIElement Item, bool Chosen)
        {
            // DodgerBlue marks an item as chosen; Transparent clears the mark.
            Brush Look = Chosen ? Brushes.DodgerBlue : Brushes.Transparent;
            // Anything that is not a block is treated as a loop.
            if (Item is ActionRectangle)
            {
                (Item as ActionRectangle).BorderRectangle.Fill = Look;
            }
            else
            {
                (Item as LoopItemVerLabView).LayoutRoot.BorderBrush = Look;
            }
        }

        //右键菜单打开处, 添加和粘贴的位置
        private void WorkSpace_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Taken from Mouse, so it is the pointer position when the menu opens, in WorkSpace
            // coordinates.
            Menu_Point = Mouse.GetPosition(WorkSpace);
        }

        //小地图: Dragger 跟随工作区滚动 (1/20)
        private void WorkspaceViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The map scale is 1 to 20: a horizontal offset of 2000 puts Dragger at Left 100.
            Canvas.SetLeft(Dragger, WorkspaceViewer.HorizontalOffset / 20.0);
            Canvas.SetTop(Dragger, WorkspaceViewer.VerticalOffset / 20.0);
        }

        private void MiniMap_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing keeps MouseMove events coming to the minimap while the button is held,
            // even after the pointer leaves it, until MiniMap_MouseLeftButtonUp releases the
            // capture.
            Is_Dragging_Map = true;
            MiniMap.CaptureMouse();
            // The press itself scrolls, so a click without moving jumps straight to that spot.
            Scroll_To_Map_Point(e.GetPosition(MiniMap));
        }

        private void MiniMap_MouseMove(object sender, MouseEventArgs e)
        {
            // Only while the button is held after a press on the map.
            if (Is_Dragging_Map)
            {
                Scroll_To_Map_Point(e.GetPosition(MiniMap));
            }
        }

        private void MiniMap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the map drag and gives the mouse back.
            Is_Dragging_Map = false;
            MiniMap.ReleaseMouseCapture();
        }

        //工作区滚动到小地图上的点, 点在 Dragger 中心
        private void Scroll_To_Map_Point(Point Map_Point)
        {
            // The inverse of WorkspaceViewer_ScrollChanged, with the pointer at Dragger's centre.
            // Example: Dragger 40 wide and a click at X 120 give an offset of (120-20)*20 = 2000.
            // That puts Dragger at Left 100, with its centre at 120.
            WorkspaceViewer.ScrollToHorizontalOffset((Map_Point.X - Dragger.Width / 2) * 20.0);
            // The vertical offset is computed the same way, using half of Dragger's height.
            WorkspaceViewer.ScrollToVerticalOffset((Map_Point.Y - Dragger.Height / 2) * 20.0);
        }

        #endregion
    }
}
