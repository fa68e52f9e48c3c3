// Stand-in of the host editor's API (the host is not available): classic data types.
using NationalInstruments.Core;

namespace NationalInstruments.Conversion.Classic.Types
{
    public abstract record BaseType;

    public sealed record Int32Type : BaseType;

    public sealed record UInt32Type : BaseType;

    public sealed record ClusterType(params BaseType[] Elements) : BaseType;

    public interface IQualifiedNameType
    {
        QualifiedName TypeQualifiedName { get; }
    }

    public record ExternalRefnumType(QualifiedName TypeQualifiedName) : BaseType, IQualifiedNameType;

    public sealed record IVIRefnumType(QualifiedName TypeQualifiedName) : ExternalRefnumType(TypeQualifiedName);
}
