/*
 * Returns the main bundle's localized string for the given key.
 */
using AppKit;
using Foundation;

namespace Pha_Mac
{
	public static class Extensions
	{
		public static string tr (this string translate)
		{
			return NSBundle.MainBundle.GetLocalizedString (translate);
		}
	}
}
