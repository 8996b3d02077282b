// Stands in for Xamarin.Essentials.PhoneDialer: the stand-in phone has no dialer; each number opened is kept
// in Opened so the phone can show it.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static readonly List<string> Opened = new List<string>();

        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            // Unlike Essentials on a device with no dialer, this stub never throws
            // FeatureNotSupportedException.
            lock (Opened) Opened.Add(number);
        }
    }
}
