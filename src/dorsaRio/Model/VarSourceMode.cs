/*
 * Where a control's value comes from: AUTO, its own value; MANUAL, the global variable it is bound
 * to.
 */
namespace dorsaRio.Model
{
    public enum VarSourceMode
    {
        AUTO,
        MANUAL
    }
}
