/*
 * Opens a window holding a chart canvas with three marks and a range-and-bearing tool, which is
 * both painted as a shape and given the canvas's mouse events. A one-second timer moves own ship's
 * mark and the shared voyage fix together, then repaints. After each mouse release, the tool's
 * reading goes into the bottom label. Checkboxes along the top switch tool options or shared
 * settings, and each change repaints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.SharedUI.RangeBearing;
using Torrimex.Navsuite.UICanvas;


namespace Example
{
	/// <summary>A chart mark that clicks snap to.</summary>
	public class Mark : IShape, IPosition
	{
		GlobePoint _Position;

		public Mark(GlobePoint position) { _Position = position; }

		public GlobePoint Position { get { return _Position; } set { _Position = value; } }

		public void Draw(IGlobeContext g)
		{
			g.Pen = Pens.DarkOrange;
			g.DrawCircle(_Position, 5);
		}

		/// <summary>
		/// The hit test works in pixels, on a square reaching 5 px each way from the mark (the
		/// radius of its drawn circle); a mark at (100, 100) is hit at (104, 95) but not at (106,
		/// 100).
		/// </summary>
		public bool Contains(IGlobeContext g, GlobePoint p)
		{
			Point a = g.ToDev(_Position), b = g.ToDev(p);
			return Math.Abs(a.X - b.X) <= 5 && Math.Abs(a.Y - b.Y) <= 5;
		}
	}

	static class Program
	{
		[STAThread]
		static void Main()
		{
			// Own ship's fix, set here as there is no GPS; it moves on each second.
			Mark ship = new Mark(new GlobePoint(54.32, 10.15));
			SharedModuleManager.VoyageHandler.Position = ship.Position;
			Canvas canvas = new Canvas { Dock = DockStyle.Fill, Centre = new GlobePoint(54.33, 10.17), MetersPerPixel = 15 };
			RangeBearingIH tool = new RangeBearingIH();
			tool.Enabled = true;
			canvas.AddShape(ship);
			canvas.AddShape(new Mark(new GlobePoint(54.345, 10.2)));
			canvas.AddShape(new Mark(new GlobePoint(54.31, 10.21)));
			canvas.AddShape(tool);
			canvas.AddHandler(tool);
			new Timer { Interval = 1000, Enabled = true }.Tick += delegate
			{
				// The chained assignment gives the mark and the voyage fix the same new point. At
				// 54.32°N the step is about 3.3 m north and 2.6 m east, under one 15 m pixel.
				SharedModuleManager.VoyageHandler.Position = ship.Position = new GlobePoint(ship.Position.Lat + 0.00003, ship.Position.Lon + 0.00004);
				canvas.Redraw();
			};

			Label result = new Label { Dock = DockStyle.Bottom };
			// The canvas raises MouseUp only after its handlers have run, so the tool already
			// holds the finished measurement here.
			canvas.MouseUp += delegate
			{
				tool.GetRangeBearing(out bool cumulative, out Distance range, out Angle from, out Angle to);
				// DistFmt picks the metre or nautical-mile item for argument 0, below or from 1852
				// m. Bearings are wrapped to 0–359 and shown with three digits, so -90 reads 270°.
				result.Text = String.Format(NauticalFormatProvider.Instance, "Range " + NauticalFormatProvider.DistFmt(range.InMeters)
					+ ", bearing to {1:ns.Bearing.Var.Pos+u[000]}, from {2:ns.Bearing.Var.Pos+u[000]}, cumulative: {3}", range.InMeters, to.InDeg, from.InDeg, cumulative);
			};

			FlowLayoutPanel boxes = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			Action<string, bool, Action<bool>> add = (text, on, set) =>
			{
				CheckBox box = new CheckBox { Text = text, Checked = on, AutoSize = true };
				box.CheckedChanged += delegate { set(box.Checked); canvas.Redraw(); };
				boxes.Controls.Add(box);
			};
			add("Enabled", true, on => tool.Enabled = on);
			add("Pivot", false, on => tool.Pivot = on);
			add("Range circle", false, on => tool.RangeCircle = on);
			add("History", false, on => tool.ShowHistory = on);
			add("No button hold", false, on => CursorManager.Instance.Features = on ? CursorFeature.None : CursorFeature.Down);
			add("Violet line", false, on =>
			{
				// Pens are built from the palette only in SetPalette, so that call must follow the
				// colour change for it to show.
				Palette.SetColor(113, on ? Color.DarkViolet : Color.Red);
				RangeBearingResources.Instance.SetPalette();
			});

			Form form = new Form { Text = "Range and bearing", ClientSize = new Size(900, 650) };
			// The first control in the collection docks last, so the canvas fills whatever the top
			// boxes and bottom label leave.
			form.Controls.AddRange(new Control[] { canvas, boxes, result });
			Application.Run(form);
		}
	}
}
