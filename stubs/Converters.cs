// Stand-in of the host editor's API (the host is not available): what the conversion
// runner asks of a transformer, and what it hands one.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Conversion.Classic.Heap;
using NationalInstruments.Conversion.Classic.Runner;
using NationalInstruments.Conversion.Classic.Types;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;
using NationalInstruments.VI.SourceModel;

namespace NationalInstruments.Conversion.Classic.Converters
{
    public interface IBasicObjectConversionTransformer
    {
        bool ShouldTransform(BasicObject obj);

        IEnumerable<FileDependency> ObjectDependencies(BasicObject obj);

        Task TransformAsync(BasicObject obj, BasicObjectConversionContext context);

        /// <summary>
        /// Called on a transformer that claimed the object when another one converts it.
        /// </summary>
        void Skipped(BasicObject obj, BasicObjectConversionContext context, TransformSkipReason reason);
    }

    /// <summary>
    /// A transformer for one kind of classic object: it claims only objects of type T.
    /// </summary>
    public abstract class SingleTypeConversionTransformer<T> : IBasicObjectConversionTransformer where T : BasicObject
    {
        public bool ShouldTransform(BasicObject obj) => obj is T objOfT && ShouldTransformOfT(objOfT);

        public virtual IEnumerable<FileDependency> ObjectDependencies(BasicObject obj) => Enumerable.Empty<FileDependency>();

        public Task TransformAsync(BasicObject obj, BasicObjectConversionContext context) => TransformOfTAsync((T)obj, context);

        public void Skipped(BasicObject obj, BasicObjectConversionContext context, TransformSkipReason reason) => SkippedOfT((T)obj, context, reason);

        protected abstract bool ShouldTransformOfT(T obj);

        protected abstract Task TransformOfTAsync(T obj, BasicObjectConversionContext context);

        protected virtual void SkippedOfT(T obj, BasicObjectConversionContext context, TransformSkipReason reason)
        {
        }
    }

    public enum TransformSkipReason
    {
        AnotherTransformerChosen
    }

    public sealed class BasicObjectConversionContext
    {
        public VirtualInstrument VirtualInstrument { get; } = new VirtualInstrument();

        public TerminalMapping TerminalMapping { get; } = new TerminalMapping();

        public ClassicConverter ClassicConverter { get; } = new ClassicConverter();
    }

    /// <summary>
    /// Which modern terminal each classic terminal became; mapping a terminal again replaces the
    /// earlier mapping.
    /// </summary>
    public sealed class TerminalMapping : Dictionary<Terminal, IWiringEnd>
    {
        public void CreateTerminalMapping(Terminal classic, IWiringEnd modern) => this[classic] = modern;

        public IWiringEnd GetTerminal(Terminal classic) => this[classic];
    }

    /// <summary>
    /// Knows the converted type of each classic wire terminal that the host's type conversion
    /// has converted.
    /// </summary>
    public sealed class ClassicConverter
    {
        private readonly Dictionary<Terminal, NIType> _convertedTypes = new Dictionary<Terminal, NIType>();

        public void SetConvertedWireTerminalType(Terminal terminal, NIType type) => _convertedTypes[terminal] = type;

        public bool TryGetConvertedWireTerminalType(Terminal terminal, out NIType type) => _convertedTypes.TryGetValue(terminal, out type);
    }

    public interface IWireCoercionTransformer
    {
        bool ShouldInsertCoercion(BaseType originalSourceType, BaseType originalSinkType, NIType convertedSourceType, NIType convertedSinkType);

        Task HandleConversionPhase(BasicObjectConversionContext context, Signal signal, IEnumerable<Terminal> sinksToCoerce, SMPoint position);

        /// <summary>
        /// Returns the ends that the wire's source is to be wired into.
        /// </summary>
        IEnumerable<IWiringEnd> HandleWiringPhase(BasicObjectConversionContext context, Signal signal, IEnumerable<Terminal> sinksToCoerce, Diagram diagram, SMPoint position);
    }

    public static class WireCoercionTransformerHelpers
    {
        public static void AddAndWireCoercingNode(Node node, Diagram diagram, SMPoint position, WireableTerminal output, IEnumerable<IWiringEnd> sinks)
        {
            node.Bounds = new SMRect(position.X, position.Y, 0, 0);
            diagram.AddNode(node);
            foreach (IWiringEnd sink in sinks)
            {
                diagram.WireWithin(output, sink);
            }
        }
    }
}
