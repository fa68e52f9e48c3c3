// Stand-in of the host editor's API (the host is not available): what a converted object depends on.
using NationalInstruments.Core;

namespace NationalInstruments.Conversion.Classic.Runner
{
    public record FileDependency(string Name);

    public record QualifiedNameDependencyIdentifier(QualifiedName Name);

    /// <summary>
    /// A dependency that must be converted by the given phase, for the given use.
    /// </summary>
    public record ScheduledDependency(QualifiedNameDependencyIdentifier Identifier, ConversionPhase Phase, DependencyTargetUsage Usage)
        : FileDependency(Identifier.Name.ToString());

    public enum ConversionPhase
    {
        NodeInsertion
    }

    public enum DependencyTargetUsage
    {
        Private
    }
}
