// Stand-in for MathCore's code annotations (package not served here): markers with no behaviour.
namespace MathCore.Annotations;

[AttributeUsage(AttributeTargets.All)] public sealed class CanBeNullAttribute : Attribute { }

[AttributeUsage(AttributeTargets.All)] public sealed class NotNullAttribute : Attribute { }

[AttributeUsage(AttributeTargets.All)] public sealed class ItemCanBeNullAttribute : Attribute { }

[AttributeUsage(AttributeTargets.All)] public sealed class ItemNotNullAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Method)] public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute { }
