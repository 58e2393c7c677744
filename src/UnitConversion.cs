/*
 * Wraps metres and degrees in small value types and formats them for labels through a custom
 * formatter used with String.Format. Items whose format starts with "ns." are scaled, wrapped and
 * suffixed by its own rules. Any other item, or one with no format, is formatted with the
 * invariant culture.
 */
using System;
using System.Globalization;


namespace Torrimex.Navsuite.Common.UnitConversion
{
	public struct Distance
	{
		public static readonly Distance Zero = new Distance(0);
		double _Meters;

		public Distance(double meters) { _Meters = meters; }
		public double InMeters { get { return _Meters; } }

		public static Distance operator +(Distance a, Distance b)
		{
			return new Distance(a._Meters + b._Meters);
		}
	}

	public struct Angle
	{
		double _Deg;

		public Angle(double deg) { _Deg = deg; }
		public double InDeg { get { return _Deg; } }
	}

	/// <summary>Formats "ns." items: Dist.m, Dist.NM or Bearing (Pos+ wraps it, Var: true as no variation is known), u: unit, [number format].</summary>
	public class NauticalFormatProvider : IFormatProvider, ICustomFormatter
	{
		const double NauticalMile = 1852;
		static NauticalFormatProvider _Instance = new NauticalFormatProvider();

		public static NauticalFormatProvider Instance { get { return _Instance; } }

		public static string DistFmt(double meters)
		{
			// This returns a format string, not text, so the caller must pass metres as argument
			// 0. For example, 1234.6 gives "1235 m" and 6334 gives "3.42 NM".
			return meters < NauticalMile ? "{0:ns.Dist.mu[0]}" : "{0:ns.Dist.NMu[0.00]}";
		}

		/// <summary>
		/// Handing String.Format this object as its ICustomFormatter sends every item through
		/// Format.
		/// </summary>
		public object GetFormat(Type formatType) { return formatType == typeof(ICustomFormatter) ? this : null; }

		public string Format(string format, object arg, IFormatProvider formatProvider)
		{
			// Items without a format, such as the {3} flag, arrive here and print with invariant
			// culture; true becomes "True".
			if (format == null || !format.StartsWith("ns."))
				return String.Format(CultureInfo.InvariantCulture, "{0:" + format + "}", arg);

			// An "ns." format must end in [number format]: the spec is what comes before '[', and
			// the bracket text without the final ']' is the numeric format.
			int open = format.IndexOf('[');
			string spec = format.Substring(0, open);
			double value = Convert.ToDouble(arg, CultureInfo.InvariantCulture);
			string unit = spec.StartsWith("ns.Dist.NM") ? " NM" : spec.StartsWith("ns.Dist.") ? " m" : "°";
			if (unit == " NM")
				value /= NauticalMile;
			if (spec.Contains("Pos+"))
				value = (value % 360 + 360) % 360;
			// With "000", 72.4 prints as "072", and a spec ending in u appends the unit, giving
			// "072°".
			return value.ToString(format.Substring(open + 1, format.Length - open - 2), CultureInfo.InvariantCulture)
				+ (spec.EndsWith("u") ? unit : "");
		}
	}
}
