/*
 * Holds a product's store data and derives price and currencySymbol from formattedPrice.
 */
namespace TordeRel.InAppStore
{
    public class InAppStoreProductInfo
    {
        public string title;
        public string description;
        public string formattedPrice;
        public double price;
        public string currencySymbol;
        public string currencyCode;
        public double netRevenue;

        public void SetPriceAndCurrencySymbolFromFormattedPrice(DefaultProductInfoPriceAnalyser analyser)
        {
            // Both outputs are overwritten: "$0.99" gives 0.99 and "$", and a null formattedPrice
            // gives 0 and "".
            analyser.Analyse(formattedPrice, out price, out currencySymbol);
        }
    }
}
