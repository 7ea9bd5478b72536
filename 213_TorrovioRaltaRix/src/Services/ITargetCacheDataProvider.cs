/*
 * Declares a cache that is fed JSON data and read per uri. Properties can be named by enum or by
 * string, and blank strings are allowed by default.
 */
namespace Torrovio.RaltaRix.Services
{
    public enum TargetCachePropertyNames
	{
		uri,

		torrovioId,

		xrayGuid,

		tagName,

		title,

		urlPath,

		host
	}

	public interface ITargetCacheDataProvider
	{
		bool ProcessCacheData( string cacheDataJson);

		bool TryGetCachedValue<T>( string uri, TargetCachePropertyNames propertyName,
			out T propertyValue, bool allowBlankString = true);

		bool TryGetCachedValue<T>( string uri, string propertyName,
			out T propertyValue, bool allowBlankString = true);
	}
}
