// Stands in for Android.Runtime of Mono.Android: GeneratedEnumAttribute, which marks bound enum parameters, and
// ResourceDesignerAttribute, which names the app's generated Resource class.
namespace Android.Runtime
{
    [System.AttributeUsage(System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : System.Attribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : System.Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }
}
