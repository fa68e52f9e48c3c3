/*
 * Converts ExternalFunction objects to method calls and inserts a refnum-to-session node on some
 * of their outputs. An output qualifies when its parameter carries an IVIRefnum user-defined
 * refnum name, has an Int32 or UInt32 element type and is wired. ShouldTransformOfT records the
 * qualifying parameter indexes for each object in a dictionary, and TransformOfTAsync reads them
 * back. ShouldTransformOfT must therefore run for an object before its transform. Objects without
 * a qualifying output are not transformed, and a skip throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Conversion.Classic.Converters;
using NationalInstruments.Conversion.Classic.Heap;
using NationalInstruments.Conversion.Classic.Runner;
using NationalInstruments.Conversion.Classic.Types;
using NationalInstruments.Core;
using NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Ivi.LabVIEW.Conversion
{
    [Export(typeof(IBasicObjectConversionTransformer))]
    public class IviClnConversionTransformer : SingleTypeConversionTransformer<ExternalFunction>
    {
        /// <summary>
        /// Keyed by object, each entry lists parameter indexes into ParamInfo and
        /// FunctionType.Elements whose output needs a session node; entries persist and are
        /// refilled on each check.
        /// </summary>
        private readonly Dictionary<ExternalFunction, List<int>> _terminalIndexesNeedRefnumToSession = new Dictionary<ExternalFunction, List<int>>();

        protected override bool ShouldTransformOfT(ExternalFunction obj)
        {
            bool transform = false;

            List<int> terminalIndexes;
            if (!_terminalIndexesNeedRefnumToSession.TryGetValue(obj, out terminalIndexes))
            {
                terminalIndexes = new List<int>();
                _terminalIndexesNeedRefnumToSession[obj] = terminalIndexes;
            }
            // The reused list is emptied so that indexes from an earlier check of the same object
            // are not converted twice.
            terminalIndexes.Clear();

            List<ParameterInfo> parametersInfo = obj.ParamInfo;
            ClusterType functionType = obj.FunctionType as ClusterType;
            if (functionType != null)
            {
                // The loop starts at 1, and parameter i maps to out terminal i - 1; for example, i
                // = 2 uses out terminal 1.
                for (int i = 1; i < parametersInfo.Count; ++i)
                {
                    if (parametersInfo[i].UserDefinedRefnumName.HasValue)
                    {
                        QualifiedName name = parametersInfo[i].UserDefinedRefnumName.Value;
                        if (!name.IsEmpty && name.First == "IVIRefnum")
                        {
                            // Refnum-tagged parameters of any other element type are left as they
                            // are.
                            if (functionType.Elements[i] is UInt32Type ||
                                functionType.Elements[i] is Int32Type)
                            {
                                // Unwired outputs are skipped, so an object whose only qualifying
                                // outputs are unwired returns false.
                                if (obj.GetParameterOutTerminal(i - 1).OwnerSignal != null)
                                {
                                    transform = true;
                                    terminalIndexes.Add(i);
                                }
                            }
                        }
                    }
                }
            }

            return transform;
        }

        public override IEnumerable<FileDependency> ObjectDependencies(BasicObject obj)
        {
            ExternalFunction externalFunction = (ExternalFunction) obj;
            return externalFunction.CreateSharedLibraryEntryPointDependencies();
        }

        protected override async Task TransformOfTAsync(ExternalFunction obj, BasicObjectConversionContext context)
        {
            // If the conversion yields no method call, no session nodes are added.
            MethodCall methodCall = await obj.ConvertToMethodCall(context);
            if (methodCall != null)
            {
                Diagram owningDiagram = methodCall.OwningDiagram;
                foreach (int i in _terminalIndexesNeedRefnumToSession[obj])
                {
                    // Output i of the method call is paired with out terminal i - 1 of the
                    // original object, so the two are offset by one.
                    WireableTerminal wireableTerminal = methodCall.OutputTerminals.ElementAt(i);
                    IviRefnumToSessionNode modernNode = context.VirtualInstrument.CreateNode<IviRefnumToSessionNode>();
                    owningDiagram.AddNode(modernNode);
                    owningDiagram.WireWithin(wireableTerminal, modernNode.InputTerminals.ElementAt(0));
                    // The original output's mapping moves to terminal 2 of the session node, so
                    // downstream wires read the node's result instead of the method call output.
                    context.TerminalMapping.CreateTerminalMapping(obj.GetParameterOutTerminal(i - 1), modernNode.Terminals.ElementAt(2));
                }
            }
        }

        protected override void SkippedOfT(ExternalFunction obj, BasicObjectConversionContext context, TransformSkipReason reason)
        {
            // A skipped object is treated as an error rather than being left unconverted.
            throw new InvalidOperationException("There should not be two different converters for CLN.");
        }
    }
}
