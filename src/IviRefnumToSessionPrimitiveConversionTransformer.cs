/*
 * Replaces the primitive whose id is 0x902 with an IviRefnumToSessionNode, but only when its
 * second input is wired. The type behind that input must be a qualified-name refnum whose first
 * part is IVIRefnum and whose last part is neither niusrp nor nisync. The new node keeps the
 * primitive's bounds and label, and the four terminals are mapped in reverse order. A skip throws.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Conversion.Classic.Converters;
using NationalInstruments.Conversion.Classic.Heap;
using NationalInstruments.Conversion.Classic.Types;
using NationalInstruments.Core;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel.Emitters;

namespace NationalInstruments.Ivi.LabVIEW.Conversion
{
    [Export(typeof(IBasicObjectConversionTransformer))]
    public class IviRefnumToSessionPrimitiveConversionTransformer : SingleTypeConversionTransformer<Primitive>
    {
        protected override bool ShouldTransformOfT(Primitive obj)
        {
            // Input 1 must have a signal before its controller's type is read; unwired primitives
            // are never transformed.
            if ((int)obj.PrimitiveId == 0x902 && obj.InputTerminals.ElementAt(1).OwnerSignal != null)
            {
                // Types that do not expose a qualified name fall through to false.
                BaseType refnumType = obj.InputTerminals.ElementAt(1).Controller.Type;

                if (refnumType is IQualifiedNameType qualifiedNameType)
                {
                    QualifiedName refnumName = qualifiedNameType.TypeQualifiedName;
                    // The first part is compared case-sensitively, while both exclusions ignore
                    // case, so a last part of NISync is excluded just like nisync.
                    if (refnumName.First == "IVIRefnum" && 
                        !refnumName.Last.Equals("niusrp", StringComparison.OrdinalIgnoreCase) &&
                        !refnumName.Last.Equals("nisync", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected override Task TransformOfTAsync(Primitive obj, BasicObjectConversionContext context)
        {
            IviRefnumToSessionNode modernNode = context.VirtualInstrument.CreateNode<IviRefnumToSessionNode>();
            context.VirtualInstrument.AddNode(modernNode, obj.Bounds, obj.Label);

            // Terminals 0 to 3 map to 3, 2, 1 and 0, a full reversal; a primitive with fewer than
            // four terminals makes the indexing throw.
            context.TerminalMapping.CreateTerminalMapping(obj.Terminals[0], modernNode.Terminals.ElementAt(3));
            context.TerminalMapping.CreateTerminalMapping(obj.Terminals[1], modernNode.Terminals.ElementAt(2));
            context.TerminalMapping.CreateTerminalMapping(obj.Terminals[2], modernNode.Terminals.ElementAt(1));
            context.TerminalMapping.CreateTerminalMapping(obj.Terminals[3], modernNode.Terminals.ElementAt(0));

            return AsyncHelpers.CompletedTask;
        }

        protected override void SkippedOfT(Primitive obj, BasicObjectConversionContext context, TransformSkipReason reason)
        {
            // Skipping a primitive this transformer accepts is treated as an error.
            throw new InvalidOperationException("There should not be two different converters for IVI primitive node.");
        }
    }
}
