using System;
using System.Drawing;
using Torrimex.Navsuite.SingletonManagement;
using Torrimex.Navsuite.UICanvas;


namespace Torrimex.Navsuite.SharedUI.RangeBearing
{
	[System.Reflection.Obfuscation(Feature="renaming")]
	public enum RangeBearingColorEnum
	{
		/// <summary>
		/// TextFg and Point share value 0, so both return the same pen and brush.
		/// </summary>
		TextFg = 0,
		Point = 0,
		Line = 1,
		PathLine = 2,
		RangeCircle = 3,
	}

	/// <summary>
	/// Palette resources for RangeBearingUI
	/// </summary>
	public class RangeBearingResources : IDisposable
	{
		


		//Creates instance of class.
		static RangeBearingResources()
		{
			SingletonRegistry.SetInstantiationState(
				System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.NON_LAZY);
			_Instance = new RangeBearingResources();
			SingletonRegistry.SetInstantiationState(
				System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.INITIALISED);
		}//static RangeBearingResources()


		#region Private and protected properties

		private static RangeBearingResources _Instance;
		private bool _Disposed = false;
		BrushSet _BrushSet;
		PenSet _PenSet;
		#endregion




		#region Public properties

		public static RangeBearingResources Instance
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return _Instance;
			}
		}//Instance

		#endregion



		#region Constructors, destructors and clone methods

		private RangeBearingResources()
		{
			// One brush is created, so only value 0 is a valid index for GetSharedBrush.
			int[] brushEnumeratorList = { 116 };
			_BrushSet = new BrushSet(brushEnumeratorList);

			// Pen order matches the enum values 0 to 3: text, line, path line, range circle.
			int[] penEnumeratorList = { 112, 113, 114, 117 };
			_PenSet = new PenSet (penEnumeratorList );
			SetPalette();
		}

		#endregion //Constructors, destructors and clone methods



		#region Implementation of IDispose

		/// <summary>
		/// Return the palette brush, in the correct sharing mode.
		/// </summary>
		public Brush GetSharedBrush(RangeBearingColorEnum e)
		{
			return _BrushSet[(int) e];
		}//GetSharedBrush


		/// <summary>
		/// Return the palette pen, in the correct sharing mode.
		/// </summary>
		public Pen GetSharedPen(RangeBearingColorEnum e)
		{
			return _PenSet[(int) e];
		}//GetSharedPen


		/// <summary>
		/// Recreates pens and brushes, e.g. after a palette change.
		/// </summary>
		public void SetPalette()
		{
			_PenSet.CreatePens();
			_BrushSet.CreateBrushes();
			// Text, line and path pens are widened to 2; the range circle pen keeps the width it
			// was created with.
			_PenSet[0].Width = 2;
			_PenSet[1].Width = 2;
			_PenSet[2].Width = 2;
			// The path pen is dashed so earlier legs look different from the live line.
			_PenSet[2].DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
		}//SetPalette


		/// <summary>
		/// Disposes the resources and suppresses finalization.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}//Dispose()

			
		/// <summary>
		/// It is the responsibility of the class to dispose of it's own resources.
		/// </summary>
		private void Dispose(bool appCall)
		{
			if (!_Disposed)
			{
				// The registry is marked disposed even when called from a finalizer, while the pen
				// and brush sets are released only when Dispose is called directly.
				SingletonRegistry.SetInstantiationState(
					System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.DISPOSED);

				if (appCall) 
				{
					_BrushSet.Dispose();
					_PenSet.Dispose();
					
					_BrushSet = null;
					_PenSet = null;
				}

				_Disposed = true;
			}

		}//Dispose(bool appCall)
		#endregion //Implementation of IDispose

	}//class RangeBearingResources
}
