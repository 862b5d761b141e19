using System;
using System.Globalization;
using System.Threading;

namespace Dralevio.Common;

/// <summary>
/// Client code will look like
/// using(new CultureContext(CultureInfo.GetCultureInfo("en-US"))
/// {
///     // perform conversions with en-US culture
/// }
/// 
/// after executing this code culture will be be restored
/// </summary>
public class CultureContext : IDisposable
{
	private Thread thread;
	private CultureInfo prevCulture;
	private CultureInfo prevUICulture;

	public CultureContext( CultureInfo culture )
	{
		thread = Thread.CurrentThread;
		prevCulture = thread.CurrentCulture;
		prevUICulture = thread.CurrentUICulture;

		if( culture == null )
			return;

		if( culture.LCID != prevCulture.LCID )
			thread.CurrentCulture = culture;
		if( culture.LCID != prevUICulture.LCID )
			thread.CurrentUICulture = culture;
	}
	public CultureContext( int lcid )
	{
		thread = Thread.CurrentThread;
		prevCulture = thread.CurrentCulture;
		prevUICulture = thread.CurrentUICulture;

		if( lcid <= 0 )
			return;

		if( lcid != prevCulture.LCID )
			thread.CurrentCulture = new CultureInfo( lcid );
		if( lcid != prevUICulture.LCID )
			thread.CurrentUICulture = thread.CurrentCulture;
	}

	#region IDisposable Members

	/// <summary>
	/// Resets culture to the original values.
	/// <see cref="IDisposable"/>
	/// </summary>
	public void Dispose()
	{
		if( thread.CurrentCulture != prevCulture )
			thread.CurrentCulture = prevCulture;
		if( thread.CurrentUICulture != prevUICulture )
			thread.CurrentUICulture = prevUICulture;

		GC.SuppressFinalize( this );
	}

	#endregion
}
