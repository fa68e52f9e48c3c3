// Stand-in of the host editor's API (the host is not available): modern data types.
using System.Collections.Generic;
using NationalInstruments.Core;

namespace NationalInstruments.DataTypes
{
    /// <summary>
    /// A modern type named by its type definition; two types are equal when they name the same
    /// definition. A user-defined refnum type also lists the classes it implements, as the host
    /// gives them.
    /// </summary>
    public sealed class NIType
    {
        private readonly QualifiedName _name;

        public NIType(QualifiedName name, params string[] implementedClasses)
        {
            _name = name;
            ImplementedClasses = implementedClasses;
        }

        public IReadOnlyList<string> ImplementedClasses { get; }

        public QualifiedName GetTypeDefinitionQualifiedName() => _name;

        /// <summary>
        /// The default value of a refnum type is the null refnum.
        /// </summary>
        public object CreateDefaultValue() => null;

        public override bool Equals(object obj) => obj is NIType other && other._name.Equals(_name);

        public override int GetHashCode() => _name.GetHashCode();

        public override string ToString() => _name.ToString();
    }

    public enum RefnumOrTag
    {
        Refnum
    }
}
