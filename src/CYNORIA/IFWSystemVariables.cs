/*
 * Declares named variables that are checked, read, set from floats, and substituted into strings.
 */
namespace CYNORIA {
    public interface IFWSystemVariables {
        FWVarType GetVar(string variable);
        bool IsVar(string variable);
        void SetVar(string variable, float var);
        string ReplaceVariables(string s);
    }
}
