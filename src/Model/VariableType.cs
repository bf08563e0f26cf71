/*
 * The kinds of value a global variable holds; GlobalVariable.Type stores the member's name.
 */
namespace Form.Model
{
    public enum VariableType
    {
        STRING,
        BOOL,
        LIST
    }
}
