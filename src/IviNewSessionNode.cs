using NationalInstruments.SourceModel;

namespace NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel.Emitters
{
    /// <summary>
    /// Opens an IVI session: terminals 0 to 2 are inputs, terminals 3 and 4 outputs.
    /// </summary>
    public class IviNewSessionNode : Node
    {
        public IviNewSessionNode() : base(true, true, true, false, false)
        {
        }
    }
}
