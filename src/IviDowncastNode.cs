using NationalInstruments.SourceModel;

namespace NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel
{
    /// <summary>
    /// Casts an IVI class reference to a more specific type: input 0 takes the value to cast,
    /// input 1 the type to cast to, and output 0 gives the cast value.
    /// </summary>
    public class IviDowncastNode : Node
    {
        public IviDowncastNode() : base(true, true, false)
        {
        }

        public static IviDowncastNode Create(ElementCreateInfo info)
        {
            return new IviDowncastNode();
        }
    }
}
