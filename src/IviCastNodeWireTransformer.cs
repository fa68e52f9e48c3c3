/*
 * Inserts a downcast node on wires whose source converts to an IVI class type and whose sinks
 * convert to an IVI specific type that implements that class. ShouldInsertCoercion decides this
 * for each wire from the converted types. HandleConversionPhase does no work. HandleWiringPhase
 * groups the sinks by converted type and builds one downcast node per group. Each node's first
 * output goes, with the group's wiring ends, to AddAndWireCoercingNode, and a default-valued
 * constant of the group's type feeds its second input. The nodes' first inputs are returned as
 * wiring ends for the caller.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Conversion.Classic.Converters;
using NationalInstruments.Conversion.Classic.Heap;
using NationalInstruments.Conversion.Classic.Types;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Ivi.LabVIEW.Common;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel;
using NationalInstruments.MocCommon.SourceModel;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Ivi.LabVIEW.Conversion
{
    [Export(typeof(IWireCoercionTransformer))]
    public class IviCastNodeWireTransformer : IWireCoercionTransformer
    {
        public bool ShouldInsertCoercion(
            BaseType originalSourceType, 
            BaseType originalSinkType,
            NIType convertedSourceType, 
            NIType convertedSinkType)
        {
            // All three checks run on the converted types only; the original classic types passed
            // in are not consulted.
            if (UdrClassValidation.IsIviClass(convertedSourceType) &&
                UdrClassValidation.IsIviSpecific(convertedSinkType) &&
                UdrClassValidation.IsSpecificImplementsClass(convertedSourceType, convertedSinkType))
            {
                return true;
            }
            return false;
        }

        public Task HandleConversionPhase(
            BasicObjectConversionContext context,
            Signal signal,
            IEnumerable<Terminal> sinksToCoerce,
            SMPoint position)
        {
            // Nothing is built here; the downcast nodes are created only in the wiring phase,
            // which is the phase that receives the target diagram.
            return AsyncHelpers.CompletedTask;
        }

        public IEnumerable<IWiringEnd> HandleWiringPhase(
            BasicObjectConversionContext context,
            Signal signal,
            IEnumerable<Terminal> sinksToCoerce,
            Diagram diagram,
            SMPoint position)
        {
            // Sinks that need the same specific type share one downcast node; for example, sinks
            // converting to A, A and B yield two nodes, one of them driving two sinks.
            Dictionary<NIType, List<IWiringEnd>> coercingTypeToWiringEnds = new Dictionary<NIType, List<IWiringEnd>>();

            foreach (Terminal terminal in sinksToCoerce)
            {
                IWiringEnd wiringEnd = context.TerminalMapping.GetTerminal(terminal);
                NIType convertedTerminalType;
                // A sink whose converted type cannot be found joins no group and gets no downcast.
                if (context.ClassicConverter.TryGetConvertedWireTerminalType(terminal, out convertedTerminalType))
                {
                    if (coercingTypeToWiringEnds.ContainsKey(convertedTerminalType))
                    {
                        coercingTypeToWiringEnds[convertedTerminalType].Add(wiringEnd);
                    }
                    else
                    {
                        coercingTypeToWiringEnds.Add(convertedTerminalType, new List<IWiringEnd>() { wiringEnd });
                    }
                }
            }

            List<IWiringEnd> coercionOutputsWiringEnds = new List<IWiringEnd>();

            foreach (NIType convertedTerminalType in coercingTypeToWiringEnds.Keys)
            {
                Node newDowncastNode = IviDowncastNode.Create(ElementCreateInfo.ForNew);
                WireCoercionTransformerHelpers.AddAndWireCoercingNode(
                    newDowncastNode,
                    diagram,
                    position,
                    newDowncastNode.OutputTerminals.First(),
                    coercingTypeToWiringEnds[convertedTerminalType]);

                // A constant with the default value of the group's type is created for the
                // downcast's second input, so each node's constant matches the type its own sinks
                // expect.
                Literal newConstant = LiteralHelpers.CreateConstant(diagram, convertedTerminalType, convertedTerminalType.CreateDefaultValue());

                diagram.WireWithin(
                    newConstant.Terminals.OfType<WireableTerminal>().ElementAt(0),
                    newDowncastNode.InputTerminals.ElementAt(1));

                // One wiring end is returned per distinct type, so an empty or fully unresolved
                // sink list returns an empty list.
                coercionOutputsWiringEnds.Add(newDowncastNode.InputTerminals.First());
            }
            return coercionOutputsWiringEnds;
        }
    }
}
