using NationalInstruments.SourceModel;

namespace NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel.Emitters
{
    /// <summary>
    /// Closes an IVI session: terminal 0 takes the session.
    /// </summary>
    public class IviDeleteSessionNode : Node
    {
        public IviDeleteSessionNode() : base(true)
        {
        }
    }
}
