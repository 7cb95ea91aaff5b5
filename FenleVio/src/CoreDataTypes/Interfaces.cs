using System.Windows.Forms;
using BetfairAPI.DataRequests.MarketOperations;

namespace FenleVio.CoreDataTypes
{
    /// <summary>
    /// Something with a context menu that tells when its entries change.
    /// </summary>
    public interface IContextMenuStrip
    {
        VoidEvent ContextMenuChange { get; }
        ContextMenuStrip ParentMenu { get; }
    }

    /// <summary>
    /// Something with a help topic (a Control Help link name).
    /// </summary>
    public interface IHelpFile
    {
        string HelpFile { get; }
    }

    /// <summary>
    /// Something that shows a market and wants its prices.
    /// </summary>
    public interface IMarketSuscriber
    {
        Market Market { get; }
        MarketPricesInfo.UpdateTypeEnum PriceUpdateType { get; }
    }

    /// <summary>
    /// A panel under a SubControlHeader: a click on the header rolls it up or down.
    /// </summary>
    public interface ISubControlHeader
    {
        string HeaderMainText { get; }
        bool RolledUp { get; set; }
        void Refresh();
    }
}
