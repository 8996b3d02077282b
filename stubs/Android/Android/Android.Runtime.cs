// Stands in for Android.Runtime.GeneratedEnumAttribute of Mono.Android, which marks bound enum parameters.
namespace Android.Runtime
{
    [System.AttributeUsage(System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : System.Attribute
    {
    }
}
