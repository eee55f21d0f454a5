/*
 * Contract for sending a parsed site graphics response and for removing an asset, where removal
 * returns a bool.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents
{
    public interface IAssetAgent
    {
        void Send(SiteGraphicsResponse response);

        bool Remove(Asset asset);
    }
}
