/*
 * Holds latitude/longitude points and works out great-circle course and distance on a sphere
 * scaled so that one arc minute is 1852 m. GlobeLine keeps two end points and asks the calculator
 * for its bearing and length on each call. It draws through the context's DrawLine, so it follows
 * that method's projection and arrow setting.
 */
using System;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.UICanvas;


namespace Torrimex.Navsuite.Geo
{
	/// <summary>A point on the globe: latitude and longitude in degrees.</summary>
	public struct GlobePoint
	{
		double _Lat;
		double _Lon;

		public GlobePoint(double lat, double lon)
		{
			_Lat = lat;
			_Lon = lon;
		}

		public double Lat { get { return _Lat; } }
		public double Lon { get { return _Lon; } }

		/// <summary>
		/// Each coordinate is rounded to the given number of decimals before comparing, so at
		/// precision 3, 54.3204 and 54.3196 both become 54.320 and count as equal.
		/// </summary>
		public bool Equals(GlobePoint p, int precision)
		{
			return Math.Round(_Lat, precision) == Math.Round(p._Lat, precision) && Math.Round(_Lon, precision) == Math.Round(p._Lon, precision);
		}
	}

	public interface IPosition
	{
		GlobePoint Position { get; }
	}

	public enum Curve
	{
		Shortest,
	}

	public interface IGlobeCalc
	{
		Angle Course(GlobePoint from, GlobePoint to);
		Distance Distance(GlobePoint from, GlobePoint to);
	}

	/// <summary>Great-circle course and distance on a sphere where one minute of arc is one nautical mile.</summary>
	public class GlobeCalc : IGlobeCalc
	{
		/// <summary>
		/// 111120 m per degree times 180/π gives about 6,366,707 m, so one minute of arc spans
		/// exactly 1852 m.
		/// </summary>
		const double EarthRadius = 1852 * 60 * 180 / Math.PI;

		/// <summary>
		/// The curve argument is ignored, and each call returns a new calculator.
		/// </summary>
		public static IGlobeCalc Instance(Curve curve) { return new GlobeCalc(); }
		static double Rad(double deg) { return deg * Math.PI / 180; }

		public Angle Course(GlobePoint from, GlobePoint to)
		{
			double f1 = Rad(from.Lat), f2 = Rad(to.Lat), dl = Rad(to.Lon - from.Lon);
			// The initial great-circle course comes from atan2 and is left unwrapped in (-180,
			// 180]. Due west is -90, and 60°N 0°E to 60°N 10°E gives about 85.667.
			return new Angle(Math.Atan2(Math.Sin(dl) * Math.Cos(f2),
				Math.Cos(f1) * Math.Sin(f2) - Math.Sin(f1) * Math.Cos(f2) * Math.Cos(dl)) * 180 / Math.PI);
		}

		public Distance Distance(GlobePoint from, GlobePoint to)
		{
			// This is the haversine term, from 0 to 1, and the distance is 2R·asin(√a). The two
			// 60°N points ten degrees apart give about 555,070.86 m.
			double a = Math.Pow(Math.Sin(Rad(to.Lat - from.Lat) / 2), 2)
				+ Math.Cos(Rad(from.Lat)) * Math.Cos(Rad(to.Lat)) * Math.Pow(Math.Sin(Rad(to.Lon - from.Lon) / 2), 2);
			return new Distance(2 * EarthRadius * Math.Asin(Math.Sqrt(a)));
		}
	}

	/// <summary>The great-circle line from Position to Position2.</summary>
	public class GlobeLine
	{
		GlobePoint _Position;
		GlobePoint _Position2;

		public GlobeLine(GlobePoint p1, GlobePoint p2)
		{
			_Position = p1;
			_Position2 = p2;
		}

		public GlobePoint Position { get { return _Position; } set { _Position = value; } }
		public GlobePoint Position2 { get { return _Position2; } set { _Position2 = value; } }
		public Angle Bearing { get { return GlobeCalc.Instance(Curve.Shortest).Course(_Position, _Position2); } }
		public Distance Length() { return GlobeCalc.Instance(Curve.Shortest).Distance(_Position, _Position2); }

		public void Draw(IGlobeContext g) { g.DrawLine(_Position, _Position2); }
	}
}
