using NationalInstruments.SourceModel;

namespace NationalInstruments.Ivi.LabVIEW.Extensions.plugin.SourceModel
{
    /// <summary>
    /// Turns an IVI refnum into a session: terminals 0 and 1 are inputs, the refnum at 0;
    /// terminals 2 and 3 are outputs, the session at 2.
    /// </summary>
    public class IviRefnumToSessionNode : Node
    {
        public IviRefnumToSessionNode() : base(true, true, false, false)
        {
        }
    }
}
