/*
 * Converts one small classic VI end to end. It builds classic objects and one session wire,
 * records the converted types of that wire's terminals, and converts each object with Host before
 * converting the wire. It then prints each object's dependencies, the classic-to-modern terminal
 * mapping and the text of the modern VI. The objects must be converted before the wire because
 * ConvertWireAsync looks up the wire source's modern terminal in the mapping, and that dictionary
 * lookup throws if the source was never mapped.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.Conversion.Classic.Heap;
using NationalInstruments.Conversion.Classic.Runner;
using NationalInstruments.Conversion.Classic.Types;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

// One classic VI: a session of the IviDmm class opened, handed to a driver-specific delete and
// refnum-to-session, a call-library node that returns an IVI refnum, and a property node.
IVIRefnumType dmmClass = new IVIRefnumType(new QualifiedName("IVIRefnum", "IviDmm"));
IVIRefnumType dmmDriver = new IVIRefnumType(new QualifiedName("IVIRefnum", "Ag34401"));
SMRect bounds = new SMRect(10, 20, 40, 30);
Primitive newSession = new Primitive(0x1FA6, "New Session", bounds,
    new Terminal(false), new Terminal(false, dmmClass), new Terminal(true), new Terminal(true));
Primitive deleteSession = new Primitive(0x1FA7, "Delete Session", bounds, new Terminal(true, dmmDriver));
Primitive refnumToSession = new Primitive(0x902, "Refnum to Session", bounds,
    new Terminal(false), new Terminal(false), new Terminal(true), new Terminal(true, dmmDriver));
ExternalFunction cln = new ExternalFunction("Get Handle", "ividmm.so", new ClusterType(new Int32Type(), new Int32Type()),
    new List<ParameterInfo> { new ParameterInfo(null), new ParameterInfo(dmmClass.TypeQualifiedName) });
// The handle's output is wired on.
new Signal(cln.GetParameterOutTerminal(0));
PropNode propNode = new PropNode("Property Node", dmmDriver, dmmClass);
Signal session = new Signal(newSession.Terminals[1], deleteSession.Terminals[0], refnumToSession.Terminals[3]);

Host host = new Host();
// The source is typed as the IviDmm class and each sink as Ag34401, which implements IviDmm. This
// is the class-to-implementing-driver case, which the tests expect to get one downcast shared by
// both sinks; ConvertWireAsync would skip any sink left untyped here.
host.Context.ClassicConverter.SetConvertedWireTerminalType(session.Source, new NIType(dmmClass.TypeQualifiedName));
foreach (Terminal sink in session.Sinks)
{
    host.Context.ClassicConverter.SetConvertedWireTerminalType(sink, new NIType(dmmDriver.TypeQualifiedName, "IviDmm"));
}

foreach (BasicObject obj in new BasicObject[] { newSession, deleteSession, refnumToSession, cln, propNode })
{
    List<FileDependency> dependencies = await host.ConvertAsync(obj);
    // Each FileDependency is a record, so it prints in record form with its Name.
    Console.WriteLine($"{obj.Label} depends on: {string.Join(", ", dependencies)}");
}
await host.ConvertWireAsync(session);

Console.WriteLine();
Console.WriteLine("Terminal mapping:");
foreach ((Terminal classic, IWiringEnd modern) in host.Context.TerminalMapping)
{
    Console.WriteLine($"{classic} -> {modern}");
}
Console.WriteLine();
Console.WriteLine("Converted VI:");
Console.Write(VirtualInstrumentText.Write(host.Context.VirtualInstrument));
