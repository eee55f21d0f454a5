/*
 * Common base of requests and responses: each names its message type and exposes a minimum SCATS
 * version string that defaults to "6.4.1" and can be overridden.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public abstract class ScatsMessage
    {
        public abstract MessageType MessageType        { get; }
        public virtual  string      MinScatsVersionSuppported => "6.4.1";
    }
}
