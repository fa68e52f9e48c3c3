/*
 * Replaces each primitive whose id is 0x1FA6 with an IviNewSessionNode placed at the same bounds
 * and given the same label. The primitive's first four terminals are remapped onto the new node in
 * a reversed order that leaves a gap. The work is synchronous, and a skip throws.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Conversion.Classic.Converters;
using NationalInstruments.Conversion.Classic.Heap;
using NationalInstruments.Conversion.Classic.Runner;
using NationalInstruments.Conversion.Classic.Types;
using NationalInstruments.Core;
using NationalInstruments.Ivi.LabVIEW.Common;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel.Emitters;
using NationalInstruments.MocCommon.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.Ivi.LabVIEW.Conversion
{
    [Export(typeof(IBasicObjectConversionTransformer))]
    public class IviNewSessionPrimitiveConversionTransformer : SingleTypeConversionTransformer<Primitive>
    {
        protected override bool ShouldTransformOfT(Primitive obj)
        {
            return (int)obj.PrimitiveId == 0x1FA6;
        }

        protected override Task TransformOfTAsync(Primitive obj, BasicObjectConversionContext context)
        {
            IviNewSessionNode modernNode = context.VirtualInstrument.CreateNode<IviNewSessionNode>();
            context.VirtualInstrument.AddNode(modernNode, obj.Bounds, obj.Label);

            // Old terminals 0, 1, 2 and 3 map to new terminals 4, 3, 2 and 0, so new terminal 1
            // receives no mapping. A primitive with fewer than four terminals makes the indexing
            // throw.
            context.TerminalMapping.CreateTerminalMapping(obj.Terminals[0], modernNode.Terminals.ElementAt(4));
            context.TerminalMapping.CreateTerminalMapping(obj.Terminals[1], modernNode.Terminals.ElementAt(3));
            context.TerminalMapping.CreateTerminalMapping(obj.Terminals[2], modernNode.Terminals.ElementAt(2));
            context.TerminalMapping.CreateTerminalMapping(obj.Terminals[3], modernNode.Terminals.ElementAt(0));

            return AsyncHelpers.CompletedTask;
        }

        /// <summary>
        /// A skipped matching primitive is reported as an error, not passed to another converter.
        /// </summary>
        protected override void SkippedOfT(Primitive obj, BasicObjectConversionContext context, TransformSkipReason reason)
        {
            throw new InvalidOperationException("There should not be two different converters for IVI primitive node.");
        }
    }
}
