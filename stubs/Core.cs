// Stand-in of the host editor's API (the host is not available): core values.
using System;
using System.Threading.Tasks;

namespace NationalInstruments.Core
{
    /// <summary>
    /// A name made of parts, such as IVIRefnum:IviDmm; names are equal when their parts are.
    /// </summary>
    public readonly struct QualifiedName : IEquatable<QualifiedName>
    {
        private readonly string[] _names;

        public QualifiedName(params string[] names)
        {
            _names = names;
        }

        public bool IsEmpty => _names == null || _names.Length == 0;

        public string First => _names[0];

        public string Last => _names[^1];

        public bool Equals(QualifiedName other) => ToString() == other.ToString();

        public override bool Equals(object obj) => obj is QualifiedName other && Equals(other);

        public override int GetHashCode() => ToString().GetHashCode();

        public override string ToString() => string.Join(":", _names ?? Array.Empty<string>());
    }

    public readonly record struct SMPoint(double X, double Y);

    public readonly record struct SMRect(double Left, double Top, double Width, double Height);

    public static class AsyncHelpers
    {
        public static Task CompletedTask => Task.CompletedTask;
    }
}
