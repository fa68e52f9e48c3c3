// Stand-in of the host editor's API (the host is not available): the modern diagram.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

namespace NationalInstruments.SourceModel
{
    /// <summary>
    /// Anything a wire can end at.
    /// </summary>
    public interface IWiringEnd
    {
    }

    public sealed record WireableTerminal(Node Owner, int Index, bool IsInput) : IWiringEnd
    {
        public NIType DataType { get; set; }

        public override string ToString() => $"{Owner}.{Index}";
    }

    public abstract class Node
    {
        private readonly List<WireableTerminal> _terminals = new List<WireableTerminal>();

        /// <param name="isInput">One entry per terminal, in terminal order: true for an input,
        /// false for an output.</param>
        protected Node(params bool[] isInput)
        {
            for (int i = 0; i < isInput.Length; ++i)
            {
                _terminals.Add(new WireableTerminal(this, i, isInput[i]));
            }
        }

        public IEnumerable<WireableTerminal> Terminals => _terminals;

        public IEnumerable<WireableTerminal> InputTerminals => _terminals.Where(t => t.IsInput);

        public IEnumerable<WireableTerminal> OutputTerminals => _terminals.Where(t => !t.IsInput);

        public Diagram OwningDiagram { get; internal set; }

        public SMRect Bounds { get; set; }

        public string Label { get; set; }

        public override string ToString() => $"{GetType().Name}#{OwningDiagram?.Nodes.IndexOf(this)}";
    }

    public sealed class Diagram
    {
        public List<Node> Nodes { get; } = new List<Node>();

        public List<(IWiringEnd From, IWiringEnd To)> Wires { get; } = new List<(IWiringEnd From, IWiringEnd To)>();

        public void AddNode(Node node)
        {
            node.OwningDiagram = this;
            Nodes.Add(node);
        }

        public void WireWithin(IWiringEnd from, IWiringEnd to)
        {
            Wires.Add((from, to));
        }
    }

    /// <summary>
    /// A constant: one output terminal of its type, holding its value.
    /// </summary>
    public sealed class Literal : Node
    {
        public Literal(NIType type, object value) : base(false)
        {
            Terminals.First().DataType = type;
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>
    /// A call into a shared library: output 0 is the return value, output i parameter i.
    /// </summary>
    public sealed class MethodCall : Node
    {
        public MethodCall(int outputCount) : base(new bool[outputCount])
        {
        }
    }

    public sealed class ElementCreateInfo
    {
        public static ElementCreateInfo ForNew { get; } = new ElementCreateInfo();
    }
}

namespace NationalInstruments.MocCommon.SourceModel
{
    using NationalInstruments.SourceModel;

    public static class LiteralHelpers
    {
        public static Literal CreateConstant(Diagram diagram, NIType type, object value)
        {
            Literal literal = new Literal(type, value);
            diagram.AddNode(literal);
            return literal;
        }
    }
}

namespace NationalInstruments.VI.SourceModel
{
    using NationalInstruments.SourceModel;

    public sealed class PropertyNode : Node
    {
        public PropertyNode(NIType instanceType) : base(true)
        {
            InstanceInTerminal.DataType = instanceType;
        }

        public WireableTerminal InstanceInTerminal => Terminals.First();
    }

    public sealed class VirtualInstrument
    {
        public Diagram Diagram { get; } = new Diagram();

        public T CreateNode<T>() where T : Node, new() => new T();

        public void AddNode(Node node, SMRect bounds, string label)
        {
            node.Bounds = bounds;
            node.Label = label;
            Diagram.AddNode(node);
        }
    }

    /// <summary>
    /// The host's user-defined refnum API.
    /// </summary>
    public static class UdrProjectExtensions
    {
        public static NIType CreateUserDefinedRefnumType(QualifiedName name, string family, RefnumOrTag kind) => new NIType(name);
    }
}

namespace NationalInstruments.SourceModel.Persistence
{
    using System.Text;
    using NationalInstruments.VI.SourceModel;

    /// <summary>
    /// The text form of a VI: each node with its label, bounds and terminals, then each wire.
    /// </summary>
    public static class VirtualInstrumentText
    {
        public static string Write(VirtualInstrument vi)
        {
            StringBuilder text = new StringBuilder();
            foreach (Node node in vi.Diagram.Nodes)
            {
                IEnumerable<string> terminals = node.Terminals.Select(t => $"{t.Index} {(t.IsInput ? "in" : "out")} {t.DataType}".TrimEnd());
                text.AppendLine($"{node} \"{node.Label}\" {node.Bounds}: {string.Join(", ", terminals)}");
            }
            foreach ((IWiringEnd from, IWiringEnd to) in vi.Diagram.Wires)
            {
                text.AppendLine($"wire {from} -> {to}");
            }
            return text.ToString();
        }
    }
}
