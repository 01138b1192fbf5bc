internal static class ProductInfoFactory
{
    /// <summary>
    /// Creates product information for the HTTP component.
    /// </summary>
    public static ProductInfo CreateProductInfo()
    {
        return new ProductInfo(ValidationFlags.Flag18, "Http", 7244, "2019 R4", ".NET 4.0-4.8", ReadMode.WantsInteractiveCredentials);
    }
}
