using System.Globalization;
using System.Linq;

namespace TordeRel.InAppStore
{
    /// <summary>
    /// Reads a store's price text such as "$0.99", "0,99 €" or "1.234,56 €" into its number and
    /// its currency symbol, the text beside the number.
    /// </summary>
    public class DefaultProductInfoPriceAnalyser
    {
        public void Analyse(string formattedPrice, out double price, out string currencySymbol)
        {
            string text = formattedPrice ?? "";
            int start = text.IndexOfAny("0123456789".ToCharArray());
            if (start < 0)
            {
                price = 0;
                currencySymbol = text.Trim();
                return;
            }
            int end = start;
            while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '.' || text[end] == ','))
                end++;
            string number = text.Substring(start, end - start).TrimEnd('.', ',');
            currencySymbol = (text.Substring(0, start) + text.Substring(start + number.Length)).Trim();

            // The last separator followed by one or two digits is the decimal point; the others group thousands.
            int separator = number.LastIndexOfAny(new[] { '.', ',' });
            int decimals = number.Length - separator - 1;
            string integerPart = number, fraction = "0";
            if (separator >= 0 && decimals <= 2)
            {
                integerPart = number.Substring(0, separator);
                fraction = number.Substring(separator + 1);
            }
            price = double.Parse(new string(integerPart.Where(char.IsDigit).ToArray()) + "." + fraction, CultureInfo.InvariantCulture);
        }
    }
}
