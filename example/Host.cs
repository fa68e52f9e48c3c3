using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Conversion.Classic.Converters;
using NationalInstruments.Conversion.Classic.Heap;
using NationalInstruments.Conversion.Classic.Runner;
using NationalInstruments.DataTypes;
using NationalInstruments.Ivi.LabVIEW.Common;
using NationalInstruments.SourceModel;

/// <summary>
/// The host editor's part: finds the plug-in's transformers through MEF and runs them as its
/// classic-to-modern conversion runner does, into one modern VI.
/// </summary>
public sealed class Host
{
    public Host()
    {
        CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(UdrClassValidation).Assembly));
        Transformers = container.GetExportedValues<IBasicObjectConversionTransformer>().ToList();
        WireTransformers = container.GetExportedValues<IWireCoercionTransformer>().ToList();
    }

    public List<IBasicObjectConversionTransformer> Transformers { get; }

    public List<IWireCoercionTransformer> WireTransformers { get; }

    public BasicObjectConversionContext Context { get; } = new BasicObjectConversionContext();

    /// <summary>
    /// The first transformer that claims the object converts it and any other that claimed it is
    /// skipped. Returns the converter's dependencies, or null when none claims the object.
    /// </summary>
    public async Task<List<FileDependency>> ConvertAsync(BasicObject obj)
    {
        List<IBasicObjectConversionTransformer> claimed = Transformers.Where(t => t.ShouldTransform(obj)).ToList();
        if (claimed.Count == 0)
        {
            return null;
        }
        List<FileDependency> dependencies = claimed[0].ObjectDependencies(obj).ToList();
        await claimed[0].TransformAsync(obj, Context);
        foreach (IBasicObjectConversionTransformer other in claimed.Skip(1))
        {
            other.Skipped(obj, Context, TransformSkipReason.AnotherTransformerChosen);
        }
        return dependencies;
    }

    /// <summary>
    /// Lets each wire transformer coerce the sinks it asks for, and wires the source's converted
    /// terminal into each end it returns.
    /// </summary>
    public async Task ConvertWireAsync(Signal signal)
    {
        Diagram diagram = Context.VirtualInstrument.Diagram;
        ClassicConverter types = Context.ClassicConverter;
        types.TryGetConvertedWireTerminalType(signal.Source, out NIType sourceType);
        foreach (IWireCoercionTransformer transformer in WireTransformers)
        {
            List<Terminal> sinks = signal.Sinks.Where(sink => types.TryGetConvertedWireTerminalType(sink, out NIType sinkType) &&
                transformer.ShouldInsertCoercion(signal.Source.Controller.Type, sink.Controller.Type, sourceType, sinkType)).ToList();
            if (sinks.Count == 0)
            {
                continue;
            }
            await transformer.HandleConversionPhase(Context, signal, sinks, default);
            foreach (IWiringEnd end in transformer.HandleWiringPhase(Context, signal, sinks, diagram, default))
            {
                diagram.WireWithin(Context.TerminalMapping.GetTerminal(signal.Source), end);
            }
        }
    }
}
