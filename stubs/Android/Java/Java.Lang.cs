// Stands in for Java.Lang.Object of Mono.Android: the base of the Java-side classes (Context, BroadcastReceiver),
// disposable as the head's overrides of Dispose(bool) expect.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
