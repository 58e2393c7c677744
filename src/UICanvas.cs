/*
 * Projects globe points onto a control: latitude is scaled linearly and longitude is shrunk by the
 * cosine of the centre latitude. Shapes are painted in the order added, into the Graphics of the
 * current paint. Each mouse event goes to the handlers in order until one returns true. A handler
 * that claims a press as sticky then gets all moves as left-button drags, and the next press as
 * its MouseUp. Around this sit helpers for arrow heads, cursor features, segment clipping,
 * numbered palette colours, and pen or brush sets rebuilt from that palette.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Navsuite.Geo;


namespace Torrimex.Navsuite.UICanvas
{
	/// <summary>Takes the mouse events that its canvas hands on; true when it handled one.</summary>
	public abstract class InteractionHandler
	{
		Canvas _Canvas;

		public Canvas Canvas { get { return _Canvas; } set { _Canvas = value; } }

		/// <summary>
		/// Returning true claims the press and stops later handlers from seeing it. Setting sticky
		/// as well keeps the pointer for this handler until the next press.
		/// </summary>
		public abstract bool MouseDown(object sender, MouseEventArgs e, ref bool sticky);
		public abstract bool MouseUp(object sender, MouseEventArgs e);
		public abstract bool MouseMove(object sender, MouseEventArgs e);
	}

	public interface IShape
	{
		void Draw(IGlobeContext g);
		bool Contains(IGlobeContext g, GlobePoint p);
	}

	public interface IGlobeContext
	{
		Pen Pen { get; set; }
		Brush Brush { get; set; }
		ArrowParam Arrow { get; set; }
		Graphics Graphics { get; }
		Font Font { get; }
		Point ToDev(GlobePoint p);
		GlobePoint ToGlobe(Point p);
		void DrawCircle(GlobePoint centre, int radius);
		void DrawCircle(GlobePoint centre, GlobePoint onCircle);
		void DrawLine(GlobePoint p1, GlobePoint p2);
	}

	/// <summary>An arrow head in pen widths: base at length from the tip along the line, width to each side, middle drawn in by inset.</summary>
	public class ArrowParam
	{
		float _Length;
		float _Width;
		float _Inset;

		public ArrowParam(float length, float width, float inset)
		{
			_Length = length;
			_Width = width;
			_Inset = inset;
		}

		/// <summary>
		/// Points are placed in pen widths from the tip, along the from-to-tip direction and across
		/// it. For from (0,0), tip (10,0), pen 2 and ArrowParam(4, 2, 0.5), the polygon is (10,0),
		/// (18,4), (14,0), (18,-4).
		/// </summary>
		public PointF[] Head(Point from, Point tip, float penWidth)
		{
			double angle = Math.Atan2(tip.Y - from.Y, tip.X - from.X);
			float dx = (float) Math.Cos(angle) * penWidth, dy = (float) Math.Sin(angle) * penWidth;
			Func<float, float, PointF> at = (along, across) => new PointF(tip.X + dx * along - dy * across, tip.Y + dy * along + dx * across);
			return new PointF[] { tip, at(_Length, _Width), at(_Length * (1 - _Inset), 0), at(_Length, -_Width) };
		}
	}

	/// <summary>The chart view: its shapes around Centre on a plain background, equirectangular; mouse events go to its handlers.</summary>
	public class Canvas : Control, IGlobeContext
	{
		/// <summary>
		/// On this model one degree of latitude is 111120 m, the same as in GlobeCalc.
		/// </summary>
		const double MetersPerDegree = 1852 * 60;
		GlobePoint _Centre;
		double _MetersPerPixel = 10;
		ArrayList _Shapes = new ArrayList();
		ArrayList _Handlers = new ArrayList();
		/// <summary>
		/// This is the handler that holds the pointer between presses. _SkipUp swallows one
		/// release, so a press that starts or ends a sticky hold has no separate MouseUp.
		/// </summary>
		InteractionHandler _Sticky;
		bool _SkipUp;
		/// <summary>
		/// This is set only while OnPaint runs, so the Draw methods work only from inside a shape's
		/// Draw.
		/// </summary>
		Graphics _Graphics;
		Pen _Pen;
		Brush _Brush;
		ArrowParam _Arrow;

		public Canvas()
		{
			BackColor = Color.White;
			DoubleBuffered = true;
		}

		public GlobePoint Centre { get { return _Centre; } set { _Centre = value; } }
		public double MetersPerPixel { get { return _MetersPerPixel; } set { _MetersPerPixel = value; } }
		public Pen Pen { get { return _Pen; } set { _Pen = value; } }
		public Brush Brush { get { return _Brush; } set { _Brush = value; } }
		public ArrowParam Arrow { get { return _Arrow; } set { _Arrow = value; } }
		public Graphics Graphics { get { return _Graphics; } }
		/// <summary>
		/// At 20 m per pixel this is 111120 / 20 = 5556 px per degree.
		/// </summary>
		double PixelsPerDegree { get { return MetersPerDegree / _MetersPerPixel; } }
		double CosLat { get { return Math.Cos(_Centre.Lat * Math.PI / 180); } }

		public void AddShape(IShape shape) { _Shapes.Add(shape); }
		public void AddHandler(InteractionHandler handler) { handler.Canvas = this; _Handlers.Add(handler); }
		public void Redraw() { Invalidate(); }
		public void SetCursor(Cursor cursor) { Cursor = cursor; }
		public IGlobeContext GetContext() { return this; }

		/// <summary>
		/// Pixel offsets are rounded to whole pixels. With centre (60, 10), 400×400 and 20 m/px,
		/// the point (60 + 1/60, 10 + 1/30) is 92.6 px up and 92.6 px right, which lands on (293,
		/// 107).
		/// </summary>
		public Point ToDev(GlobePoint p)
		{
			return new Point(Width / 2 + (int) Math.Round((p.Lon - _Centre.Lon) * CosLat * PixelsPerDegree),
				Height / 2 - (int) Math.Round((p.Lat - _Centre.Lat) * PixelsPerDegree));
		}

		/// <summary>
		/// This is the unrounded inverse of ToDev. Any pixel ToDev produced therefore maps back to
		/// a point that ToDev sends to the same pixel.
		/// </summary>
		public GlobePoint ToGlobe(Point p)
		{
			return new GlobePoint(_Centre.Lat - (p.Y - Height / 2) / PixelsPerDegree, _Centre.Lon + (p.X - Width / 2) / (CosLat * PixelsPerDegree));
		}

		static double DevDistance(Point a, Point b)
		{
			double dx = a.X - b.X, dy = a.Y - b.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// The test uses straight-line pixel distance, and a point exactly on the radius counts as
		/// inside.
		/// </summary>
		public bool InCircle(GlobePoint g, int radius, Point p) { return DevDistance(ToDev(g), p) <= radius; }

		public void DrawCircle(GlobePoint centre, int radius)
		{
			Point c = ToDev(centre);
			_Graphics.DrawEllipse(_Pen, c.X - radius, c.Y - radius, 2 * radius, 2 * radius);
		}

		public void DrawCircle(GlobePoint centre, GlobePoint onCircle)
		{
			// The radius is the pixel distance between the two projected points, rounded, so the
			// circle passes through onCircle as drawn.
			DrawCircle(centre, (int) Math.Round(DevDistance(ToDev(centre), ToDev(onCircle))));
		}

		public void DrawLine(GlobePoint p1, GlobePoint p2)
		{
			Point a = ToDev(p1);
			Point b = ToDev(p2);
			_Graphics.DrawLine(_Pen, a, b);
			// The head is drawn only when arrows are set and the projected ends differ. A
			// zero-length line gives atan2(0, 0), which has no real direction. The head takes the
			// pen's colour in a brush that is disposed after each fill.
			if (_Arrow != null && a != b)
				using (Brush head = new SolidBrush(_Pen.Color))
					_Graphics.FillPolygon(head, _Arrow.Head(a, b, _Pen.Width));
		}

		/// <summary>
		/// Returns the earliest-added shape that contains the point, or null when none does.
		/// </summary>
		public IShape FindFirst(GlobePoint g)
		{
			foreach (IShape shape in _Shapes)
				if (shape.Contains(this, g))
					return shape;
			return null;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			_Graphics = e.Graphics;
			foreach (IShape shape in _Shapes)
				shape.Draw(this);
			_Graphics = null;
		}

		// A sticky handler keeps the pointer: moves reach it as drags, the next click as its MouseUp.
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// A press during a sticky hold ends it by handing this press to the holder as MouseUp,
			// and the release that follows is swallowed.
			if (_Sticky != null)
			{
				_Sticky.MouseUp(this, e);
				_Sticky = null;
				_SkipUp = true;
			}
			else
				foreach (InteractionHandler handler in _Handlers)
				{
					bool sticky = false;
					if (handler.MouseDown(this, e, ref sticky))
					{
						// A sticky claim also skips this press's own release, so the handler keeps
						// the pointer until the next press.
						_Sticky = sticky ? handler : null;
						_SkipUp = sticky;
						break;
					}
				}
			// Subscribers to MouseDown run after the handlers and see their new state.
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (_SkipUp)
				_SkipUp = false;
			else
				foreach (InteractionHandler handler in _Handlers)
					if (handler.MouseUp(this, e))
						break;
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (_Sticky != null)
				_Sticky.MouseMove(this, new MouseEventArgs(MouseButtons.Left, 0, e.X, e.Y, 0));
			else
				foreach (InteractionHandler handler in _Handlers)
					if (handler.MouseMove(this, e))
						break;
			base.OnMouseMove(e);
		}
	}

	[Flags]
	public enum CursorFeature
	{
		None = 0,
		Down = 1,
	}

	/// <summary>The chart's cursors and what the pointing device can do (a mouse by default).</summary>
	public class CursorManager
	{
		static CursorManager _Instance = new CursorManager();
		CursorFeature _Features = CursorFeature.Down;

		public static CursorManager Instance { get { return _Instance; } }
		public Cursor MeasureCursor { get { return Cursors.Cross; } }
		public Cursor ViewCursor { get { return Cursors.Default; } }
		public CursorFeature Features { get { return _Features; } set { _Features = value; } }
		/// <summary>
		/// This is true unless every bit of the feature is set. With Features None, Down gives (0
		/// &amp; 1) != 1, so it is true. Asking for None always gives false.
		/// </summary>
		public bool MissingFeature(CursorFeature feature) { return (_Features & feature) != feature; }
	}

	/// <summary>Clips line segments to a rectangle (Liang-Barsky).</summary>
	public class Clipper
	{
		int[] _Bounds;

		public Clipper(int x0, int y0, int x1, int y1) { _Bounds = new int[] { x0, y0, x1, y1 }; }

		/// <summary>
		/// This is the Liang–Barsky method: for each of left, right, top and bottom, q/p bounds the
		/// segment parameter t. For (50,50)–(150,70) inside 0..100, the right side gives t1 =
		/// 50/100, so p2 becomes (100, 60).
		/// </summary>
		public bool Clip2D(ref Point p1, ref Point p2)
		{
			double t0 = 0, t1 = 1, dx = p2.X - p1.X, dy = p2.Y - p1.Y;
			double[] p = { -dx, dx, -dy, dy };
			double[] q = { p1.X - _Bounds[0], _Bounds[2] - p1.X, p1.Y - _Bounds[1], _Bounds[3] - p1.Y };
			for (int i = 0; i < 4; i++)
			{
				// A segment parallel to one side and outside it, such as x = 150 against right
				// bound 100, is rejected at once.
				if (p[i] == 0 && q[i] < 0)
					return false;
				if (p[i] < 0)
					t0 = Math.Max(t0, q[i] / p[i]);
				else if (p[i] > 0)
					t1 = Math.Min(t1, q[i] / p[i]);
			}
			if (t0 > t1)
				return false;
			// The start point is kept because p1 is overwritten before p2 is worked out from it.
			Point a = p1;
			p1 = new Point((int) Math.Round(a.X + t0 * dx), (int) Math.Round(a.Y + t0 * dy));
			p2 = new Point((int) Math.Round(a.X + t1 * dx), (int) Math.Round(a.Y + t1 * dy));
			return true;
		}
	}

	/// <summary>The colour of each palette number in use; a program may change one.</summary>
	public static class Palette
	{
		/// <summary>
		/// A number not in this table unboxes null and throws when read.
		/// </summary>
		static Hashtable _Colors = new Hashtable { { 112, Color.Black }, { 113, Color.Red }, { 114, Color.Blue }, { 116, Color.Black }, { 117, Color.Green } };

		public static Color GetColor(int number) { return (Color) _Colors[number]; }
		public static void SetColor(int number, Color color) { _Colors[number] = color; }
	}

	/// <summary>A pen or brush for each of its palette numbers, made anew on each Create.</summary>
	public class PaletteSet<T> : IDisposable where T : class, IDisposable
	{
		int[] _Colors;
		T[] _Items;

		protected PaletteSet(int[] colors)
		{
			_Colors = colors;
			_Items = new T[colors.Length];
		}

		/// <summary>
		/// The index is a position in the set's colour array, not a palette number.
		/// </summary>
		public T this[int index] { get { return _Items[index]; } }

		/// <summary>
		/// Old items are disposed first. Each new item takes the palette colour current at this
		/// call, so later palette changes reach it only through another Create.
		/// </summary>
		protected void Create(Func<Color, T> make)
		{
			Dispose();
			for (int i = 0; i < _Colors.Length; i++)
				_Items[i] = make(Palette.GetColor(_Colors[i]));
		}

		/// <summary>
		/// Disposed items stay in the array until the next Create replaces them. A pen taken from
		/// the set earlier is disposed too.
		/// </summary>
		public void Dispose()
		{
			foreach (T item in _Items)
				if (item != null)
					item.Dispose();
		}
	}

	public class PenSet : PaletteSet<Pen>
	{
		public PenSet(int[] colors) : base(colors) { }
		public void CreatePens() { Create(color => new Pen(color)); }
	}

	public class BrushSet : PaletteSet<Brush>
	{
		public BrushSet(int[] colors) : base(colors) { }
		public void CreateBrushes() { Create(color => new SolidBrush(color)); }
	}
}
