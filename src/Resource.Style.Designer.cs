#pragma warning disable 1591

namespace FendeVex
{
	public partial class Resource
	{
		
		public partial class Style
		{
			
			/// <summary>
			/// Static constructor runs before first access to Style, refreshing identifiers once.
			/// </summary>
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// Private constructor prevents instantiation; the class only groups identifiers.
			/// </summary>
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
