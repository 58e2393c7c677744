/*
 * xUnit tests. JobTests drive a 400×400 canvas at 20 m/px centred on own ship by calling the
 * canvas's protected mouse overrides through reflection. They then read the tool's measurement,
 * rounded to 0.1, and count pixels of one colour in a rendered bitmap. RuleTests check the
 * great-circle values, label formats, segment clipping and the projection round trip directly.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using Example;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.SharedUI.RangeBearing;
using Torrimex.Navsuite.UICanvas;
using Xunit;

namespace Tests
{
	// 20 m a pixel; own ship at 0°N 0°E is at (200, 200).
	public class JobTests
	{
		static readonly GlobePoint Ship = new GlobePoint(0, 0);
		RangeBearingIH _Tool;
		/// <summary>
		/// At the equator 100 px is 2000 m in either direction, and the ship sits at pixel (200,
		/// 200).
		/// </summary>
		Canvas _Canvas = new Canvas { Size = new Size(400, 400), Centre = Ship, MetersPerPixel = 20 };

		public JobTests()
		{
			// The voyage handler is a shared static and one test moves it, so each test sets the
			// position again.
			SharedModuleManager.VoyageHandler.Position = Ship;
			_Tool = new RangeBearingIH { Enabled = true };
			_Canvas.AddShape(_Tool);
			_Canvas.AddHandler(_Tool);
		}

		/// <summary>
		/// Reflection is needed because OnMouseDown, OnMouseUp and OnMouseMove are protected. Each
		/// event is sent with one click.
		/// </summary>
		void Mouse(string what, int x, int y, MouseButtons button = MouseButtons.Left)
		{
			typeof(Canvas).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(_Canvas, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
		}

		void Click(int x, int y)
		{
			Mouse("Down", x, y);
			Mouse("Up", x, y);
		}

		/// <summary>
		/// Two clicks make a 2000 m leg north. Pressing on its end node and releasing 200 px west
		/// adds a 4000 m leg, for 6000 m in total.
		/// </summary>
		void TwoLegs()
		{
			Click(300, 200);
			Click(300, 100);
			Mouse("Down", 300, 100);
			Mouse("Move", 200, 100);
			Mouse("Up", 100, 100);
		}

		(double range, double to, double from, bool cumulative) Measure()
		{
			_Tool.GetRangeBearing(out bool cumulative, out Distance range, out Angle from, out Angle to);
			return (Math.Round(range.InMeters, 1), Math.Round(to.InDeg, 1), Math.Round(from.InDeg, 1), cumulative);
		}

		int Count(Color color, int x0, int y0, int x1, int y1)
		{
			Bitmap bitmap = new Bitmap(400, 400);
			_Canvas.DrawToBitmap(bitmap, new Rectangle(0, 0, 400, 400));
			int n = 0;
			for (int x = x0; x <= x1; x++)
				for (int y = y0; y <= y1; y++)
					if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
						n++;
			return n;
		}

		[Fact]
		public void MeasureDrawsLineNodesAndLabel()
		{
			Click(300, 200);
			Click(300, 100);
			Mouse("Up", 100, 100, MouseButtons.Right);
			// A right-button release leaves the reading unchanged: the leg runs north, and the
			// back bearing is 180.
			Assert.Equal((2000, 0, 180, false), Measure());
			Assert.InRange(Count(Color.Red, 299, 120, 301, 180), 100, 200);
			Assert.InRange(Count(Color.Black, 309, 95, 311, 105), 1, 50);
			// At least 20 pixels in the 56×31 box right of the line must be non-white.
			Assert.InRange(Count(Color.White, 305, 150, 360, 180), 0, 56 * 31 - 20);
		}

		[Fact]
		public void DragFromEndNodeAddsLegAndClickAwayStartsAnew()
		{
			TwoLegs();
			Assert.Equal((6000, -90, 90, true), Measure());
			Click(350, 350);
			// A click away from the nodes starts a new measurement with nothing measured.
			Assert.Equal((0, 0, 0, false), Measure());
		}

		[Fact]
		public void HistoryIsDashedAndPivotClearsIt()
		{
			TwoLegs();
			_Tool.ShowHistory = true;
			// A dashed line leaves only part of the 71-pixel column blue.
			Assert.InRange(Count(Color.Blue, 300, 115, 300, 185), 30, 65);
			_Tool.Pivot = true;
			Assert.Equal(0, Count(Color.Blue, 299, 115, 301, 185));
			_Tool.Pivot = false;
			Assert.Equal(0, Measure().range);
		}

		[Fact]
		public void PivotMeasuresFromOwnShipAsItMoves()
		{
			_Tool.Pivot = true;
			Click(300, 200);
			Click(300, 300);
			// With Pivot, the range runs from the ship to (300, 300), 100 px each way: 2000·√2 is
			// about 2828.4 m, course 135.
			Assert.Equal((2828.4, 135, -45, false), Measure());
			SharedModuleManager.VoyageHandler.Position = _Canvas.GetContext().ToGlobe(new Point(300, 250));
			// This renders the canvas, after which the range should follow the moved ship: 50 px
			// is 1000 m.
			Count(Color.Red, 0, 0, 0, 0);
			Assert.Equal(1000, Measure().range);
		}

		[Fact]
		public void RangeCircleGoesThroughTheEndPoint()
		{
			_Tool.RangeCircle = true;
			Click(300, 200);
			Click(300, 100);
			// The circle is centred on the leg's start at (300, 200) with a radius of 100 px, so
			// it crosses (300, 300).
			Assert.InRange(Count(Color.Green, 299, 298, 301, 302), 1, 15);
		}

		[Fact]
		public void ClicksSnapToOwnShipAndToShapesWithAPosition()
		{
			Mark mark = new Mark(new GlobePoint(0.01, -0.01));
			_Canvas.AddShape(mark);
			Point p = _Canvas.GetContext().ToDev(mark.Position);
			// Both presses land within a few pixels of the mark and of the ship. The range matches
			// the exact ship-to-mark distance only if both ends snapped.
			Mouse("Down", p.X + 3, p.Y - 2);
			Mouse("Up", 208, 205);
			Assert.Equal(Math.Round(GlobeCalc.Instance(Curve.Shortest).Distance(Ship, mark.Position).InMeters, 1), Measure().range);
		}

		[Fact]
		public void EnabledOffHidesAndOnLeavesNoOldTotal()
		{
			TwoLegs();
			_Tool.Enabled = false;
			// Black is counted over the whole canvas, so a disabled tool must draw nothing.
			Assert.Equal(0, Count(Color.Black, 0, 0, 399, 399));
			_Tool.Enabled = true;
			Assert.Equal((0, 0, 0, false), Measure());
		}

		[Fact]
		public void WithoutButtonHoldTheEndNodeIsPickedUpAndDropped()
		{
			// Without the Down feature, the third click picks up the end node and the later click
			// drops it. The shared setting is restored afterwards.
			CursorManager.Instance.Features = CursorFeature.None;
			Click(300, 200);
			Click(300, 100);
			Click(300, 100);
			Mouse("Move", 200, 100, MouseButtons.None);
			Click(100, 100);
			CursorManager.Instance.Features = CursorFeature.Down;
			Assert.Equal((6000, -90, 90, true), Measure());
		}

		[Fact]
		public void PaletteChangeMakesThePensAnewAndDisposeReleasesThem()
		{
			RangeBearingResources resources = RangeBearingResources.Instance;
			Palette.SetColor(114, Color.DarkViolet);
			resources.SetPalette();
			Palette.SetColor(114, Color.Blue);
			Pen pen = resources.GetSharedPen(RangeBearingColorEnum.PathLine);
			// The pen keeps the colour read at SetPalette time, even though the palette has since
			// changed back.
			Assert.Equal((Color.DarkViolet.ToArgb(), 2f, DashStyle.Dash), (pen.Color.ToArgb(), pen.Width, pen.DashStyle));
			resources.SetPalette();
			// A separate instance made through the non-public constructor is disposed, leaving the
			// shared one intact. Reading a disposed pen's width then throws.
			resources = (RangeBearingResources) Activator.CreateInstance(typeof(RangeBearingResources), true);
			pen = resources.GetSharedPen(RangeBearingColorEnum.Line);
			resources.Dispose();
			Assert.Throws<ArgumentException>(() => pen.Width);
		}
	}

	public class RuleTests
	{
		[Fact]
		public void GreatCircleCourseAndDistance()
		{
			IGlobeCalc calc = GlobeCalc.Instance(Curve.Shortest);
			GlobePoint a = new GlobePoint(60, 0), b = new GlobePoint(60, 10);
			Assert.Equal(85.667, calc.Course(a, b).InDeg, 3);
			Assert.Equal(555070.86, calc.Distance(a, b).InMeters, 2);
		}

		[Fact]
		public void LabelFormats()
		{
			Func<string, double, string> format = (f, v) => String.Format(NauticalFormatProvider.Instance, f, v, v);
			Assert.Equal("1235 m", format(NauticalFormatProvider.DistFmt(1234.6), 1234.6));
			Assert.Equal("3.42 NM", format(NauticalFormatProvider.DistFmt(6334), 6334));
			Assert.Equal("270°", format("{1:ns.Bearing.Var.Pos+u[000]}", -90));
			Assert.Equal("072°", format("{1:ns.Bearing.Var.Pos+u[000]}", 72.4));
		}

		[Fact]
		public void ClipperKeepsInsideCutsCrossingAndRejectsOutside()
		{
			Clipper clip = new Clipper(0, 0, 100, 100);
			Point[] p = { new Point(10, 10), new Point(90, 50), new Point(50, 50), new Point(150, 70), new Point(150, 0), new Point(120, 100) };
			// The first segment lies inside and stays as it is. The second is cut where it leaves
			// at x = 100.
			Assert.True(clip.Clip2D(ref p[0], ref p[1]) && clip.Clip2D(ref p[2], ref p[3]));
			Assert.Equal(new[] { new Point(10, 10), new Point(90, 50), new Point(50, 50), new Point(100, 60) }, new[] { p[0], p[1], p[2], p[3] });
			// A segment wholly right of the box is rejected. So is the vertical segment at x =
			// 150, through the parallel case.
			Assert.False(clip.Clip2D(ref p[4], ref p[5]));
			p[5].X = 150;
			Assert.False(clip.Clip2D(ref p[4], ref p[5]));
		}

		[Fact]
		public void ProjectionScalesLongitudeByLatitudeAndInverts()
		{
			IGlobeContext context = new Canvas { Size = new Size(400, 400), Centre = new GlobePoint(60, 10), MetersPerPixel = 20 }.GetContext();
			// ToDev, then ToGlobe, then ToDev must land on the same pixel.
			Assert.Equal(new Point(293, 107), context.ToDev(context.ToGlobe(context.ToDev(new GlobePoint(60 + 1 / 60.0, 10 + 1 / 30.0)))));
		}
	}
}
