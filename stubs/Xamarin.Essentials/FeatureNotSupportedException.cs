// Stands in for Xamarin.Essentials.FeatureNotSupportedException, which the app catches around Essentials calls.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
