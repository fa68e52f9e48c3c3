// Stand-in of the host editor's API (the host is not available): the classic diagram
// objects, and the host's own conversion of call-library and property nodes.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Conversion.Classic.Converters;
using NationalInstruments.Conversion.Classic.Runner;
using NationalInstruments.Conversion.Classic.Types;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;
using NationalInstruments.VI.SourceModel;

namespace NationalInstruments.Conversion.Classic.Heap
{
    public abstract class BasicObject
    {
        protected BasicObject(string label, params Terminal[] terminals)
        {
            Label = label;
            Terminals = terminals;
            for (int i = 0; i < terminals.Length; ++i)
            {
                terminals[i].Name = $"{label}.{i}";
            }
        }

        public string Label { get; }

        public IReadOnlyList<Terminal> Terminals { get; }
    }

    public sealed class Terminal
    {
        public Terminal(bool isInput, BaseType type = null)
        {
            IsInput = isInput;
            Controller = new Controller(type);
        }

        public string Name { get; internal set; }

        public bool IsInput { get; }

        public Controller Controller { get; }

        /// <summary>
        /// The wire this terminal is on, or null when it is unwired.
        /// </summary>
        public Signal OwnerSignal { get; internal set; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// What gives a terminal its data, and so its type.
    /// </summary>
    public sealed record Controller(BaseType Type);

    /// <summary>
    /// A classic wire from one source terminal to its sinks.
    /// </summary>
    public sealed class Signal
    {
        public Signal(Terminal source, params Terminal[] sinks)
        {
            Source = source;
            Sinks = sinks;
            foreach (Terminal terminal in sinks.Append(source))
            {
                terminal.OwnerSignal = this;
            }
        }

        public Terminal Source { get; }

        public IReadOnlyList<Terminal> Sinks { get; }
    }

    public sealed class Primitive : BasicObject
    {
        public Primitive(int primitiveId, string label, SMRect bounds, params Terminal[] terminals) : base(label, terminals)
        {
            PrimitiveId = primitiveId;
            Bounds = bounds;
        }

        public int PrimitiveId { get; }

        public SMRect Bounds { get; }

        public IEnumerable<Terminal> InputTerminals => Terminals.Where(t => t.IsInput);
    }

    public sealed record ParameterInfo(QualifiedName? UserDefinedRefnumName);

    /// <summary>
    /// A call-library node. Entry 0 of ParamInfo and of FunctionType's elements is the return
    /// value, entry i parameter i, whose out terminal is i - 1.
    /// </summary>
    public sealed class ExternalFunction : BasicObject
    {
        public ExternalFunction(string label, string libraryPath, ClusterType functionType, List<ParameterInfo> paramInfo)
            : base(label, paramInfo.Skip(1).Select(_ => new Terminal(false)).ToArray())
        {
            LibraryPath = libraryPath;
            FunctionType = functionType;
            ParamInfo = paramInfo;
        }

        public string LibraryPath { get; }

        public BaseType FunctionType { get; }

        public List<ParameterInfo> ParamInfo { get; }

        public Terminal GetParameterOutTerminal(int index) => Terminals[index];

        public IEnumerable<FileDependency> CreateSharedLibraryEntryPointDependencies() => new[] { new FileDependency(LibraryPath) };

        public Task<MethodCall> ConvertToMethodCall(BasicObjectConversionContext context)
        {
            MethodCall methodCall = new MethodCall(ParamInfo.Count);
            context.VirtualInstrument.AddNode(methodCall, default, Label);
            for (int i = 1; i < ParamInfo.Count; ++i)
            {
                context.TerminalMapping.CreateTerminalMapping(GetParameterOutTerminal(i - 1), methodCall.OutputTerminals.ElementAt(i));
            }
            return Task.FromResult(methodCall);
        }
    }

    /// <summary>
    /// A property node: ObjectManagerID is the instance class, ReferenceInType the class of the
    /// reference wired into it.
    /// </summary>
    public sealed class PropNode : BasicObject
    {
        public PropNode(string label, BaseType objectManagerID, BaseType referenceInType) : base(label, new Terminal(true, referenceInType))
        {
            ObjectManagerID = objectManagerID;
            ReferenceInType = referenceInType;
        }

        public BaseType ObjectManagerID { get; }

        public BaseType ReferenceInType { get; }

        public Terminal ReferenceInTerminal => Terminals[0];

        public Task<IEnumerable<PropertyNode>> ConvertPropertyNode(BasicObjectConversionContext context)
        {
            PropertyNode propertyNode = new PropertyNode(new NIType(((IQualifiedNameType)ObjectManagerID).TypeQualifiedName));
            context.VirtualInstrument.AddNode(propertyNode, default, Label);
            context.TerminalMapping.CreateTerminalMapping(ReferenceInTerminal, propertyNode.InstanceInTerminal);
            return Task.FromResult<IEnumerable<PropertyNode>>(new[] { propertyNode });
        }
    }
}
