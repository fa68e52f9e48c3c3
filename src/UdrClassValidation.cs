using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Ivi.LabVIEW.Common
{
    /// <summary>
    /// Tells IVI user-defined refnum types apart: an IVI refnum's qualified name starts with
    /// "IVIRefnum", and the last name of an IVI class starts with "Ivi" while a specific driver's
    /// does not.
    /// </summary>
    public static class UdrClassValidation
    {
        public static bool IsIviClass(NIType type)
        {
            return IsIviRefnum(type) && type.GetTypeDefinitionQualifiedName().Last.StartsWith("Ivi");
        }

        public static bool IsIviSpecific(NIType type)
        {
            return IsIviRefnum(type) && !type.GetTypeDefinitionQualifiedName().Last.StartsWith("Ivi");
        }

        /// <summary>
        /// A specific driver implements a class when its refnum type names that class among the
        /// classes it implements.
        /// </summary>
        public static bool IsSpecificImplementsClass(NIType classType, NIType specificType)
        {
            return specificType.ImplementedClasses.Contains(classType.GetTypeDefinitionQualifiedName().Last);
        }

        private static bool IsIviRefnum(NIType type)
        {
            QualifiedName name = type.GetTypeDefinitionQualifiedName();
            return !name.IsEmpty && name.First == "IVIRefnum";
        }
    }
}
