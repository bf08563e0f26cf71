// Stand-in for the EPLAN host's Eplan.EplApi.ApplicationFramework namespace: a plain stand-in
// that lets the program's own code run without EPLAN.
namespace Eplan.EplApi.ApplicationFramework
{
    /// <summary>The parameters handed to an EPLAN action.</summary>
    public class ActionCallingContext
    {
    }
}
