// Stand-in for MathCore (package not served here): the PublicAPI code annotation that the container
// library's files use; a marker with no behaviour.
namespace MathCore.Annotations;

[AttributeUsage(AttributeTargets.All)] public sealed class PublicAPIAttribute : Attribute { }
