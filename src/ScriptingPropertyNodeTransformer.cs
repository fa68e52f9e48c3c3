/*
 * Converts property nodes when the object-manager type and the reference-in type are both
 * IVIRefnum refnums whose last parts differ, and the reference type's last part starts with Ivi. A
 * downcast is inserted in front of the converted node's instance input. The standard property-node
 * conversion builds the new node first. A downcast node is then added, its second input fed by a
 * default constant of a user-defined refnum type built from the instance input's type-definition
 * name. The original reference input is remapped onto the downcast's first input, and the downcast
 * output is wired into the instance input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Conversion.Classic.Converters;
using NationalInstruments.Conversion.Classic.Heap;
using NationalInstruments.Conversion.Classic.Runner;
using NationalInstruments.Conversion.Classic.Types;
using NationalInstruments.DataTypes;
using NationalInstruments.Ivi.LabVIEW.Common;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel.Emitters;
using NationalInstruments.MocCommon.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.VI.SourceModel;

namespace NationalInstruments.Ivi.LabVIEW.Conversion
{
    [Export(typeof(IBasicObjectConversionTransformer))]
    public class ScriptingPropertyNodeTransformer : SingleTypeConversionTransformer<PropNode>
    {
        /// <summary>
        /// This field is overwritten with the instance type's last part on every ShouldTransformOfT
        /// call that reaches both type checks, and is shared by all nodes this instance checks.
        /// </summary>
        string _className;

        protected override bool ShouldTransformOfT(PropNode obj)
        {
            if (obj.ObjectManagerID is IVIRefnumType instanceType)
            {
                if (obj.ReferenceInType is IVIRefnumType refnumType)
                {
                    string instanceRefnumTypeFirst = instanceType.TypeQualifiedName.First;
                    string instanceRefnumTypeLast = instanceType.TypeQualifiedName.Last;
                    _className = instanceRefnumTypeLast;
                    string refnumTypeFirst = refnumType.TypeQualifiedName.First;
                    string refnumTypeLast = refnumType.TypeQualifiedName.Last;

                    // Both first parts must equal IVIRefnum exactly, and the reference type's last
                    // part must start with Ivi. The difference test ignores case, so last parts
                    // IviX and ivix count as the same type and the node is not converted.
                    return instanceRefnumTypeFirst.Equals("IVIRefnum") && 
                           refnumTypeFirst.Equals("IVIRefnum") && 
                           refnumTypeLast.StartsWith("Ivi") && 
                           !instanceRefnumTypeLast.Equals(refnumTypeLast, StringComparison.OrdinalIgnoreCase);
                }
            }

            return false;
        }

        public override IEnumerable<FileDependency> ObjectDependencies(BasicObject obj)
        {
            // The cast assumes the object manager type is an IVIRefnumType, which
            // ShouldTransformOfT requires of accepted nodes; the dependency is scheduled for the
            // node-insertion phase.
            ExternalRefnumType refnumType = (IVIRefnumType)((PropNode)obj).ObjectManagerID;

            return new ScheduledDependency[]
            {
                new ScheduledDependency(
                    new QualifiedNameDependencyIdentifier(refnumType.TypeQualifiedName),
                    ConversionPhase.NodeInsertion,
                    DependencyTargetUsage.Private)
            };
        }

        protected override async Task TransformOfTAsync(PropNode obj, BasicObjectConversionContext context)
        {
            // Only the first converted node is used; if the conversion yields none, nothing is
            // added.
            PropertyNode modernNode = (await obj.ConvertPropertyNode(context)).FirstOrDefault();
            if (modernNode != null)
            {
                var owningDiagram = modernNode.OwningDiagram;
                var instanceInTerminal = modernNode.InstanceInTerminal;
                var instanceInNIType = instanceInTerminal.DataType;

                // The downcast target is derived from the converted instance input's
                // type-definition name, not from the original node's refnum types.
                var instanceTypeQualifiedName = instanceInNIType.GetTypeDefinitionQualifiedName();

                var newDowncastNode = IviDowncastNode.Create(ElementCreateInfo.ForNew);
                owningDiagram.AddNode(newDowncastNode);

                // The refnum type is built from that name with the Ivi argument, and its default
                // value serves as the constant for the downcast's second input.
                var userDefinedRefnumType = UdrProjectExtensions.CreateUserDefinedRefnumType(instanceTypeQualifiedName, @"Ivi", NationalInstruments.DataTypes.RefnumOrTag.Refnum);
                var handleLiteral = LiteralHelpers.CreateConstant(owningDiagram, userDefinedRefnumType, userDefinedRefnumType.CreateDefaultValue());

                owningDiagram.WireWithin(
                    handleLiteral.Terminals.OfType<WireableTerminal>().ElementAt(0),
                    newDowncastNode.InputTerminals.ElementAt(1));

                // The incoming wire of the original reference input is remapped to the downcast's
                // first input instead of the property node's instance input.
                context.TerminalMapping.CreateTerminalMapping(
                    obj.ReferenceInTerminal,
                    newDowncastNode.InputTerminals.ElementAt(0));

                // Wiring the downcast output into the instance input completes the chain from the
                // reference, through the downcast, to the property node.
                owningDiagram.WireWithin(
                    newDowncastNode.OutputTerminals.ElementAt(0),
                    instanceInTerminal);
            }
        }
    }
}
