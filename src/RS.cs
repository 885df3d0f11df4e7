#region Using Directives

using System.Globalization;
using System.Resources;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// Reads the library's messages from the resources embedded in the assembly.
	/// </summary>
	internal static class RS
	{
		#region Private Fields

		private static readonly ResourceManager _resourceManager = new ResourceManager( "MivoTix.Compression.Resources", typeof( RS ).Assembly );

		#endregion

		#region Internal Methods

		/// <summary>Gets the message stored under a name, in the current UI culture</summary>
		/// <param name="name">The name of the message, such as "Zip OpenFail"</param>
		internal static string GetResourceString( string name )
		{
			return _resourceManager.GetString( name, CultureInfo.CurrentUICulture );
		}

		#endregion
	}
}
