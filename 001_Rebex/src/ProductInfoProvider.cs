/// <summary>
/// Returns a new ProductInfo built from fixed values on each call.
/// </summary>
internal static class ProductInfoProvider
{
	public static ProductInfo CreateProductInfo()
	{
		return new ProductInfo(ValidationFlags.fenn, "Common", 7244, "2019 R4", ".NET 4.0-4.8", ReadMode.vexb);
	}
}
