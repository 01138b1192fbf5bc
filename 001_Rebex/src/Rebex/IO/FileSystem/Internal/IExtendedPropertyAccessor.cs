/*
 * Gets and sets typed values stored under string keys on a given object.
 */
namespace Rebex.IO.FileSystem.Internal
{
	internal interface IExtendedPropertyAccessor
	{
		T GetPropertyValue<T>(object obj, string key);

		void SetPropertyValue<T>(object obj, string key, T value);
	}
}
