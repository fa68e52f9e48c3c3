/*
 * Replaces each primitive whose id is 0x1FA7 with an IviDeleteSessionNode placed at the same
 * bounds and given the same label. The primitive's first terminal is mapped to the node's first
 * terminal, and the transform completes synchronously. A skip throws instead of leaving the
 * primitive in place.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Conversion.Classic.Converters;
using NationalInstruments.Conversion.Classic.Heap;
using NationalInstruments.Core;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel.Emitters;

namespace NationalInstruments.Ivi.LabVIEW.Conversion
{
    [Export(typeof(IBasicObjectConversionTransformer))]
    public class IviDeleteSessionPrimitiveConversionTransformer : SingleTypeConversionTransformer<Primitive>
    {
        protected override bool ShouldTransformOfT(Primitive obj)
        {
            return (int)obj.PrimitiveId == 0x1FA7;
        }

        protected override Task TransformOfTAsync(Primitive obj, BasicObjectConversionContext context)
        {
            IviDeleteSessionNode modernNode = context.VirtualInstrument.CreateNode<IviDeleteSessionNode>();
            context.VirtualInstrument.AddNode(modernNode, obj.Bounds, obj.Label);

            // Only terminal 0 is mapped; any other terminals of the primitive get no mapping.
            context.TerminalMapping.CreateTerminalMapping(obj.Terminals[0], modernNode.Terminals.ElementAt(0));

            return AsyncHelpers.CompletedTask;
        }

        protected override void SkippedOfT(Primitive obj, BasicObjectConversionContext context, TransformSkipReason reason)
        {
            // Throwing here turns a skip of a matching primitive into a failure instead of silent
            // omission.
            throw new InvalidOperationException("There should not be two different converters for IVI primitive node.");
        }
    }
}
