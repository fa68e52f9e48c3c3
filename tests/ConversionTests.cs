/*
 * Tests the plug-in's conversions through Host. Each test builds classic objects or wires, runs
 * them through the host's transformers, and checks the nodes, wires, terminal mapping and
 * dependencies that end up on the host's single diagram. xUnit makes a new instance for each test,
 * so every test starts with a fresh Host whose diagram and mapping are empty. Helpers build
 * primitives, call-library nodes and wires whose ends are already mapped and typed, so that one
 * transformer can be run alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Conversion.Classic.Converters;
using NationalInstruments.Conversion.Classic.Heap;
using NationalInstruments.Conversion.Classic.Runner;
using NationalInstruments.Conversion.Classic.Types;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Ivi.LabVIEW.Common;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel.Emitters;
using NationalInstruments.SourceModel;
using NationalInstruments.VI.SourceModel;
using Xunit;

public class ConversionTests
{
    private static readonly SMRect Bounds = new SMRect(1, 2, 3, 4);
    private readonly Host _host = new Host();

    private Diagram Diagram => _host.Context.VirtualInstrument.Diagram;

    private static QualifiedName Name(string first, string last = "IviDmm") => new QualifiedName(first, last);

    /// <summary>
    /// NIType equality compares only the qualified name, so Udr("Ag34401") equals Udr("Ag34401",
    /// "IviDmm"); the implemented classes matter only to UdrClassValidation.
    /// </summary>
    private static NIType Udr(string name, params string[] implementedClasses) => new NIType(Name("IVIRefnum", name), implementedClasses);

    private static IVIRefnumType Refnum(string name) => new IVIRefnumType(Name("IVIRefnum", name));

    /// <summary>
    /// The terminals are output, output, input, and input with the refnum. With wired set, terminal
    /// 3 becomes the sink of a wire from a new terminal and gets an OwnerSignal; otherwise that
    /// OwnerSignal stays null.
    /// </summary>
    private static Primitive Primitive(int id, BaseType refnum, bool wired = true)
    {
        Primitive primitive = new Primitive(id, "P", Bounds, new Terminal(false), new Terminal(false), new Terminal(true), new Terminal(true, refnum));
        if (wired)
        {
            new Signal(new Terminal(false), primitive.Terminals[3]);
        }
        return primitive;
    }

    /// <summary>
    /// The Int32 return type and a ParameterInfo with no name are prepended, so parameters[i] is
    /// parameter i + 1, has out terminal i and becomes MethodCall output i + 1. A wired parameter
    /// gets a wire with its terminal as the source and no sinks.
    /// </summary>
    private static ExternalFunction Cln(params (BaseType Type, string Refnum, bool Wired)[] parameters)
    {
        ExternalFunction cln = new ExternalFunction("C", "ividmm.so",
            new ClusterType(parameters.Select(p => p.Type).Prepend(new Int32Type()).ToArray()),
            parameters.Select(p => new ParameterInfo(Name(p.Refnum))).Prepend(new ParameterInfo(null)).ToList());
        for (int i = 0; i < parameters.Length; ++i)
        {
            if (parameters[i].Wired)
            {
                new Signal(cln.GetParameterOutTerminal(i));
            }
        }
        return cln;
    }

    /// <summary>
    /// A wire whose ends the host converted to the terminals of one node, and typed; a null type
    /// is a sink whose type it could not convert.
    /// </summary>
    private Signal Wire(params NIType[] types)
    {
        // MethodCall gives every terminal as an output, which is enough here because only identity
        // and index are checked.
        MethodCall modern = new MethodCall(types.Length);
        Diagram.AddNode(modern);
        Terminal[] ends = types.Select(_ => new Terminal(true)).ToArray();
        for (int i = 0; i < ends.Length; ++i)
        {
            _host.Context.TerminalMapping.CreateTerminalMapping(ends[i], modern.Terminals.ElementAt(i));
            // A sink left without a converted type makes TryGetConvertedWireTerminalType fail, so
            // ConvertWireAsync leaves that sink out.
            if (types[i] != null)
            {
                _host.Context.ClassicConverter.SetConvertedWireTerminalType(ends[i], types[i]);
            }
        }
        return new Signal(ends[0], ends.Skip(1).ToArray());
    }

    private T Single<T>() => Diagram.Nodes.OfType<T>().Single();

    private WireableTerminal WireEnd(int index) => Single<MethodCall>().Terminals.ElementAt(index);

    /// <summary>
    /// modernTerminals[k] is the modern terminal index that classic terminal k must map to. For New
    /// Session, classic 0 maps to 4, 1 to 3, 2 to 2 and 3 to 0. Zip stops at the shorter list, so
    /// Delete Session checks only its terminal 0.
    /// </summary>
    [Theory]
    [InlineData(0x1FA6, typeof(IviNewSessionNode), new[] { 4, 3, 2, 0 })]
    [InlineData(0x1FA7, typeof(IviDeleteSessionNode), new[] { 0 })]
    [InlineData(0x902, typeof(IviRefnumToSessionNode), new[] { 3, 2, 1, 0 })]
    public async Task PrimitiveBecomesItsIviNode(int id, Type nodeType, int[] modernTerminals)
    {
        Primitive primitive = Primitive(id, Refnum("IviDmm"));
        await _host.ConvertAsync(primitive);

        Node node = Assert.Single(Diagram.Nodes);
        Assert.IsType(nodeType, node);
        Assert.Equal((Bounds, "P"), (node.Bounds, node.Label));
        Assert.Equal(primitive.Terminals.Zip(modernTerminals, (c, m) => KeyValuePair.Create(c, (IWiringEnd)node.Terminals.ElementAt(m))), _host.Context.TerminalMapping);
    }

    [Theory]
    [InlineData("IVIRefnum", "NIUSRP", true)]
    [InlineData("IVIRefnum", "NiSync", true)]
    [InlineData("VISA", "IviDmm", true)]
    [InlineData("IVIRefnum", "IviDmm", false)]
    public void RefnumToSessionLeavesOtherRefnumsAndUnwiredInputAlone(string first, string last, bool wired)
    {
        // The first two cases are IVI refnums whose last name does not start with "Ivi", the third
        // is not an IVI refnum, and the fourth is an IVI class whose input is unwired.
        Primitive primitive = Primitive(0x902, new ExternalRefnumType(Name(first, last)), wired);
        Assert.DoesNotContain(_host.Transformers, t => t.ShouldTransform(primitive));
    }

    [Fact]
    public async Task ClnGetsRefnumToSessionAfterIviRefnumOutput()
    {
        ExternalFunction cln = Cln((new Int32Type(), "IVIRefnum", true));
        Assert.Equal(new[] { new FileDependency("ividmm.so") }, await _host.ConvertAsync(cln));

        IviRefnumToSessionNode node = Single<IviRefnumToSessionNode>();
        Assert.Contains((Single<MethodCall>().OutputTerminals.ElementAt(1), node.InputTerminals.First()), Diagram.Wires);
        // The classic output is remapped to the session output 2, which replaces the mapping to
        // MethodCall output 1, so later wires start from the session.
        Assert.Same(node.Terminals.ElementAt(2), _host.Context.TerminalMapping.GetTerminal(cln.GetParameterOutTerminal(0)));
    }

    [Fact]
    public async Task ClnGetsOneNodePerWiredIviRefnumIntegerOutputOnlyEvenWhenCheckedTwice()
    {
        ExternalFunction cln = Cln(
            (new Int32Type(), "IVIRefnum", true),
            (new Int32Type(), "IVIRefnum", false),
            (new ClusterType(), "IVIRefnum", true),
            (new Int32Type(), "VISA", true),
            (new UInt32Type(), "IVIRefnum", true));
        // Calling every transformer's ShouldTransform once before converting checks that a second
        // check does not add a second node for the same output.
        _host.Transformers.ForEach(t => t.ShouldTransform(cln));
        await _host.ConvertAsync(cln);

        // From indices are MethodCall outputs, so only parameters 1 and 5 qualify: a wired Int32
        // and a wired UInt32 named as IVIRefnum. The unwired one, the cluster one and the VISA one
        // get no node.
        Assert.Equal(new[] { 1, 5 }, Diagram.Wires.Select(w => ((WireableTerminal)w.From).Index));
        Assert.Equal(2, Diagram.Nodes.OfType<IviRefnumToSessionNode>().Count());
    }

    [Fact]
    public async Task PropertyNodeGetsDowncastBetweenReferenceAndInstance()
    {
        PropNode propNode = new PropNode("P", Refnum("Ag34401"), Refnum("IviDmm"));
        ScheduledDependency dependency = new ScheduledDependency(new QualifiedNameDependencyIdentifier(Name("IVIRefnum", "Ag34401")), ConversionPhase.NodeInsertion, DependencyTargetUsage.Private);
        Assert.Equal(new[] { dependency }, await _host.ConvertAsync(propNode));

        IviDowncastNode downcast = Single<IviDowncastNode>();
        Literal constant = Single<Literal>();
        Assert.Equal(Udr("Ag34401"), constant.Terminals.First().DataType);
        Assert.Same(downcast.InputTerminals.First(), _host.Context.TerminalMapping.GetTerminal(propNode.ReferenceInTerminal));
        Assert.Equal(new (IWiringEnd, IWiringEnd)[]
        {
            (constant.Terminals.First(), downcast.InputTerminals.ElementAt(1)),
            (downcast.OutputTerminals.First(), Single<PropertyNode>().InstanceInTerminal),
        }, Diagram.Wires);
    }

    [Theory]
    [InlineData("IVIDMM", "IviDmm")]
    [InlineData("Ag34401", "Dmm")]
    public void PropertyNodeIsLeftAloneUnlessInstanceDiffersFromIviReference(string instance, string reference)
    {
        // In the first case the two names differ only in letter case; in the second, "Dmm" does
        // not start with "Ivi".
        PropNode propNode = new PropNode("P", Refnum(instance), Refnum(reference));
        Assert.DoesNotContain(_host.Transformers, t => t.ShouldTransform(propNode));
    }

    [Fact]
    public async Task WireFromClassToImplementingDriverGetsDowncast()
    {
        await _host.ConvertWireAsync(Wire(Udr("IviDmm"), Udr("Ag34401", "IviDmm"), Udr("Ag34401", "IviDmm")));

        IviDowncastNode downcast = Single<IviDowncastNode>();
        Literal constant = Single<Literal>();
        Assert.Equal(Udr("Ag34401"), constant.Terminals.First().DataType);
        // The source-to-downcast wire comes last because Host adds it after HandleWiringPhase
        // returns the downcast's input 0. Both sinks share one downcast because they have the same
        // type.
        Assert.Equal(new (IWiringEnd, IWiringEnd)[]
        {
            (downcast.OutputTerminals.First(), WireEnd(1)),
            (downcast.OutputTerminals.First(), WireEnd(2)),
            (constant.Terminals.First(), downcast.InputTerminals.ElementAt(1)),
            (WireEnd(0), downcast.InputTerminals.First()),
        }, Diagram.Wires);
    }

    [Fact]
    public void WireGetsNoCoercionButFromAClassToADriverImplementingIt()
    {
        IWireCoercionTransformer transformer = Assert.Single(_host.WireTransformers);
        // These cases are a driver implementing another class, a driver-to-class wire, and
        // "IviDmmExtended", which starts with "Ivi" and so counts as a class even though it names
        // IviDmm.
        Assert.False(transformer.ShouldInsertCoercion(null, null, Udr("IviDmm"), Udr("Ag34401", "IviScope")));
        Assert.False(transformer.ShouldInsertCoercion(null, null, Udr("Ag34401", "IviDmm"), Udr("IviDmm")));
        Assert.False(transformer.ShouldInsertCoercion(null, null, Udr("IviDmm"), Udr("IviDmmExtended", "IviDmm")));
    }

    [Fact]
    public void WireGetsOneDowncastPerDistinctSinkTypeAndLeavesUnconvertedSinksOut()
    {
        Signal signal = Wire(Udr("IviDmm"), Udr("Ag34401", "IviDmm"), Udr("Ag34410", "IviDmm"), Udr("Ag34401", "IviDmm"), null);
        // HandleWiringPhase is called alone and is given every sink, including the unconverted one
        // at index 4.
        List<IWiringEnd> ends = _host.WireTransformers.Single().HandleWiringPhase(_host.Context, signal, signal.Sinks, Diagram, default).ToList();

        List<IviDowncastNode> downcasts = Diagram.Nodes.OfType<IviDowncastNode>().ToList();
        Assert.Equal(downcasts.Select(d => d.InputTerminals.First()), ends);
        Assert.Equal(new[] { Udr("Ag34401"), Udr("Ag34410") }, Diagram.Nodes.OfType<Literal>().Select(l => l.Terminals.First().DataType));
        // Downcasts follow first appearance, Ag34401 then Ag34410, so sinks 1 and 3 are wired
        // before sink 2 and sink 4 gets nothing.
        Assert.Equal(new[] { 1, 3, 2 }, Diagram.Wires.Where(w => ((WireableTerminal)w.From).Owner is IviDowncastNode).Select(w => ((WireableTerminal)w.To).Index));
    }

    [Fact]
    public void UdrClassValidationWantsIviRefnumsAndTheClassesADriverNames()
    {
        Assert.False(UdrClassValidation.IsIviClass(new NIType(Name("VISA"))));
        Assert.False(UdrClassValidation.IsIviSpecific(new NIType(Name("VISA", "Ag34401"))));
        // A default QualifiedName has null parts, so IsEmpty stops IsIviRefnum before First would
        // index them.
        Assert.False(UdrClassValidation.IsIviSpecific(new NIType(new QualifiedName())));
        Assert.True(UdrClassValidation.IsSpecificImplementsClass(Udr("IviDmm"), Udr("Ag34401", "IviScope", "IviDmm")));
    }

    [Fact]
    public void SkippedIsAFatalConflict()
    {
        BasicObject[] objects = { Primitive(0x1FA6, null), Primitive(0x1FA7, null), Primitive(0x902, Refnum("IviDmm")), Cln((new Int32Type(), "IVIRefnum", true)) };
        foreach (BasicObject obj in objects)
        {
            // Single requires exactly one claimer. Because ConvertAsync calls Skipped on every
            // other claimer, a second claimer would make conversion throw.
            IBasicObjectConversionTransformer claimer = _host.Transformers.Single(t => t.ShouldTransform(obj));
            Assert.Throws<InvalidOperationException>(() => claimer.Skipped(obj, _host.Context, TransformSkipReason.AnotherTransformerChosen));
        }
    }
}
