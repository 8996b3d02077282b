// Stand-in for ZXing.Net.Mobile: ZXing.Mobile.MobileBarcodeScanner, the full-screen camera scanner.
// The phone stand-in's camera sees the code the phone was given (NextCode); with none, the user backs out and Scan gives null.
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        /// <summary>The text of the code the phone's camera will see next (taken by the next scan).</summary>
        public static string NextCode { get; set; }

        public Task<Result> Scan()
        {
            var text = NextCode;
            NextCode = null;
            return Task.FromResult(text == null ? null : new Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }
}
