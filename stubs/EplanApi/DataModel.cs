// Stand-in for the EPLAN host's Eplan.EplApi.DataModel namespace: a plain stand-in that lets the
// program's own code run without EPLAN.
namespace Eplan.EplApi.DataModel
{
    /// <summary>A page of an EPLAN project.</summary>
    public class Page
    {
    }
}
