using System;
using Xamarin.Essentials;

namespace AgriIot.Lib.Phone
{
    public class CallPhone
    {
        /// <summary>
        /// 拨打电话
        /// </summary>
        /// <param name="number"></param>
        public static void PlacePhoneCall(string number)
        {
            // Every failure is swallowed, so the caller gets no sign that the dialer did not open.
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException anEx)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException e)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }
        }
    }
}
