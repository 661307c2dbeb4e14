/*
 * Holds two string constants naming the product and its maker.
 */
namespace Valdero
{
    public static class ProductInfo
    {
        public const string ProductName = "Valdero";
        public const string CompanyName = "Zalsanor";
    }
}
