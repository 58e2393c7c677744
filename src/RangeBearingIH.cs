/*
 * Measures range and bearing on a globe canvas by way of a rubberband line whose two ends are set
 * with the left mouse button and snapped to the vessel position or to a shape that has a position.
 * Outside pivot mode, each press records the line's start in a history list, and each release adds
 * the leg's length to a running total, so legs can be chained into a cumulative measurement. In
 * pivot mode the start is pinned to the vessel position, and Draw refreshes it on every paint.
 * Reset rebuilds the line at the vessel position and clears the history; disabling the handler
 * calls it.
 */
using System;
using System.Collections;
using System.Drawing;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.UICanvas;


namespace Torrimex.Navsuite.SharedUI.RangeBearing
{

	public class RangeBearingIH : InteractionHandler, IShape
	{
		const int SmallCircleRadius = 7;
		const int CircleRadius = 10;
		const int TouchRadius = 12;

		GlobeLine _Rubberband;
		bool _Pivot;
		bool _RangeCircle;
		bool _ShowHistory;
		ArrayList _History;
		/// <summary>
		/// Sum of the leg lengths added on left release since the last ResetHistory; Dist adds the
		/// live leg to it while dragging.
		/// </summary>
		Distance _HistoryDist;
		bool _Moving;
		bool _Enabled;
		/// <summary>
		/// Flipped by each press outside the end's touch circle: false means the next press starts
		/// a new measurement, and true means the start is fixed and the next press sets only the
		/// end.
		/// </summary>
		bool _FirstPointSet;
		Point _Down;

		public string TypeName { get { return "RangeBearingIH"; } }
		public RangeBearingIH()
		{
			Reset();
		}

		public bool Enabled
		{
			get { return _Enabled; }
			set
			{
				_Enabled = value;
				if (!value)
					Reset();
			}
		}

		void Redraw() { if (Canvas != null) Canvas.Redraw(); }
		public bool Pivot
		{
			get { return _Pivot; }
			set
			{
				_Pivot = value;
				ResetHistory();
				Redraw();
			}
		}

		public bool RangeCircle
		{
			get { return _RangeCircle; }
			set
			{
				_RangeCircle = value;
				Redraw();
			}
		}

		public bool ShowHistory
		{
			get { return _ShowHistory; }
			set
			{
				_ShowHistory = value;
				Redraw();
			}
		}

		ArrayList GetHistory()
		{
			if (_History == null)
				_History = new ArrayList();
			return _History;
		}

		public override bool MouseDown(object sender, System.Windows.Forms.MouseEventArgs e, ref bool sticky)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				Canvas.SetCursor(CursorManager.Instance.MeasureCursor);
				Point p = _Down = new Point(e.X, e.Y);
				if (_Pivot)
				{
					// Pivot presses record no history and leave _FirstPointSet alone.
					_Rubberband.Position = SharedModuleManager.VoyageHandler.Position;
					_Rubberband.Position2 = Snap(p);
				}
				else
				{
					// A press near the current end continues from it: the old end becomes the new
					// start, so the next leg chains onto the previous one.
					if (Canvas.InCircle(_Rubberband.Position2, TouchRadius, p))
					{
						_Rubberband.Position = _Rubberband.Position2;
						sticky = CursorManager.Instance.MissingFeature(CursorFeature.Down);
					}
					else
					{
						sticky = false;
						GlobePoint g = Snap(p);
						if (!_FirstPointSet)
						{
							ResetHistory();
							_Rubberband.Position = g;
						}
						_Rubberband.Position2 = g;
						// Trace: the first press sets both ends to g and the flag becomes true;
						// the second press moves only the end and the flag becomes false again.
						_FirstPointSet = !_FirstPointSet;
					}
					// Keep history
					ArrayList history = GetHistory();
					// Compares against the last recorded point with Equals(…,4) so that repeated
					// presses at the same start add no duplicate vertex.
					if (history.Count == 0 || !((GlobePoint) history[history.Count-1]).Equals(_Rubberband.Position,4))
						history.Add(_Rubberband.Position);
				}
			}
			Redraw();
			return true;
		}

		public override bool MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button != System.Windows.Forms.MouseButtons.Left)
				return false;
			Canvas.SetCursor(CursorManager.Instance.ViewCursor);
			Point p = new Point(e.X, e.Y);
			GlobePoint g = Snap(p);

			if (_FirstPointSet)
			{
				int dx = p.X - _Down.X;
				int dy = p.Y - _Down.Y;
				// Restart measure with a single click
				if (dx*dx + dy*dy <= 10*10)
				{
					ResetHistory();
					_Rubberband.Position = g;
					_FirstPointSet = true;
					_Moving = false;
				}
			}

			// End of drag - change state
			if (_Moving)
				_FirstPointSet = false;

			_Moving = false;
			_Rubberband.Position2 = g;
			
			if (!_Pivot)
				_HistoryDist += _Rubberband.Length();
			Redraw();
			return true;
		}

		void ResetHistory()
		{
			_HistoryDist = Distance.Zero;
			_History = null;
		}

		public GlobePoint Snap(Point p)
		{
			// Snap to nearest position
			GlobePoint pos = SharedModuleManager.VoyageHandler.Position;
			if (Canvas.InCircle(pos, TouchRadius, p))
				return pos;

			// Falls back to the first shape found at the pointer and uses its position if it
			// implements IPosition.
			IShape s = Canvas.FindFirst(Canvas.GetContext().ToGlobe(p));
			if (s is IPosition)
				return ((IPosition) s).Position;

			return Canvas.GetContext().ToGlobe(p);
		}

		public override bool MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Canvas.SetCursor(CursorManager.Instance.MeasureCursor);
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				// The end is not snapped while dragging; only MouseUp snaps the final end.
				_Rubberband.Position2 = Canvas.GetContext().ToGlobe(new Point(e.X, e.Y));
				_Moving = true;
				Redraw();
			}
			return false;
		}

		public void GetRangeBearing(out bool cumulative, out Distance range,
			out Angle bearingFrom, out Angle bearingTo)
		{
			range = Dist();
			cumulative = IsCumulative();
			// bearingTo is the course from start to end and bearingFrom the reverse course, both
			// along the shortest curve.
			IGlobeCalc gcalc = GlobeCalc.Instance(Curve.Shortest);
			bearingTo = gcalc.Course(_Rubberband.Position, _Rubberband.Position2);
			bearingFrom = gcalc.Course(_Rubberband.Position2, _Rubberband.Position);
		}

		bool IsCumulative()
		{
			// Cumulative once more than one start point has been recorded.
			return _History != null && _History.Count > 1;
		}

		public void Reset()
		{
			GlobePoint pos = SharedModuleManager.VoyageHandler.Position;
			_Rubberband = new GlobeLine(pos,pos);
			ResetHistory();
			_Moving = false;
			_FirstPointSet = false;

			if (Canvas != null)
				Redraw();
		}

		public void Draw(IGlobeContext g)
		{
			if (_Enabled)
			{
				// Keeps the start on the vessel as it moves between redraws.
				if (_Pivot)
					_Rubberband.Position = SharedModuleManager.VoyageHandler.Position;

				if (_RangeCircle)
					DrawRangeCircle(g);

				if (_ShowHistory && !_Pivot)
					DrawHistory(g);

				DrawRubberband(g);
				DrawNodes(g);
				g.Brush = RangeBearingResources.Instance.GetSharedBrush(RangeBearingColorEnum.TextFg);
				DrawLabel(g);
			}
		}

		public bool Contains(IGlobeContext g, GlobePoint p)
		{
			return false;
		}

		public void	OnRemove()
		{
		}

		public string Label
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public void Move(GlobePoint pos)
		{
		}

		void DrawRubberband(IGlobeContext g)
		{
			g.Pen = RangeBearingResources.Instance.GetSharedPen(RangeBearingColorEnum.Line);
			g.Brush = null;
			g.Arrow = new ArrowParam(-4,2.5f,0.2f);
			_Rubberband.Draw(g);
			g.Arrow = null;
		}

		void DrawNodes(IGlobeContext g)
		{
			g.Pen = RangeBearingResources.Instance.GetSharedPen(RangeBearingColorEnum.TextFg);
			g.Brush = null;
			g.DrawCircle(_Rubberband.Position, CircleRadius);
			g.DrawCircle(_Rubberband.Position2, CircleRadius);
			g.DrawCircle(_Rubberband.Position2, SmallCircleRadius);
		}

		void DrawLabel(IGlobeContext g)
		{
			Distance d = Dist();
			// With three recorded points the prefix is "(1..3)" on its own line.
			string prefix = IsCumulative() ? "(1.." + _History.Count + ")\n" : "";
			double dm = d.InMeters;
			double dd = _Rubberband.Bearing.InDeg;
			string s = prefix + String.Format(NauticalFormatProvider.Instance,
				NauticalFormatProvider.DistFmt(dm) + "\n{1:ns.Bearing.Var.Pos+u[000]}", dm, dd);

			IGlobeContext c = Canvas.GetContext();
			Point p1 = c.ToDev(_Rubberband.Position);
			Point p2 = c.ToDev(_Rubberband.Position2);
			
			Clipper clip = new Clipper(0,0, Canvas.Width, Canvas.Height);
			// The label goes at the midpoint of the part of the line inside the canvas, and is
			// drawn only when Clip2D returns true.
			if (clip.Clip2D(ref p1, ref p2))
			{
				Point p = new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
				g.Graphics.DrawString(s, g.Font, g.Brush, p.X, p.Y);
			}
		}

		/// <summary>
		/// Pivot mode gives the current line length; while dragging, the completed total plus the
		/// live leg; otherwise the completed total alone.
		/// </summary>
		Distance Dist()
		{
			if (_Pivot)
				return _Rubberband.Length();

			if (_Moving)
				return _HistoryDist + _Rubberband.Length();

			return _HistoryDist;
		}

		void DrawRangeCircle(IGlobeContext g)
		{
			g.Pen = RangeBearingResources.Instance.GetSharedPen(RangeBearingColorEnum.RangeCircle);
			g.Brush = null;
			g.DrawCircle(_Rubberband.Position, _Rubberband.Position2);
		}

		void DrawHistory(IGlobeContext g)
		{
			g.Pen = RangeBearingResources.Instance.GetSharedPen(RangeBearingColorEnum.PathLine);
			g.Brush = null;
			ArrayList history = GetHistory();
			// Fewer than two recorded points form no segment.
			if (history.Count < 2)
				return;

			GlobePoint p1 = (GlobePoint) history[0];
			// Draws each consecutive pair of history points as one line.
			for (int i = 1; i < history.Count; i++)
			{
				GlobePoint p2 = (GlobePoint) history[i];
				new GlobeLine(p1, p2).Draw(g);
				p1 = p2;
			}
		}
	}
}
