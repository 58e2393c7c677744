using Torrimex.Navsuite.Geo;


namespace Torrimex.Navsuite.SharedLocalModules
{
	/// <summary>Own ship's voyage data. No GPS feeds the fix here: the program sets Position.</summary>
	public class VoyageHandler
	{
		GlobePoint _Position;

		public GlobePoint Position { get { return _Position; } set { _Position = value; } }
	}

	public static class SharedModuleManager
	{
		static VoyageHandler _VoyageHandler = new VoyageHandler();

		public static VoyageHandler VoyageHandler { get { return _VoyageHandler; } }
	}
}
