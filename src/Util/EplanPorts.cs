/*
 * Changes made for EPLAN run inside one safety point, so EPLAN can undo them as one step. Method
 * runs an action that way. CopyVarRow writes a range pasted into the table it was copied from;
 * the range keeps its own key (Er), so its item settings are its own.
 */
using System;
using Eplan.EplApi.Base;
using Form.Model;

namespace Form
{
    public static class EplanPorts
    {
        public static void Method(Action<SafetyPoint> action)
        {
            using (SafetyPoint transaction = SafetyPoint.Create())
            {
                action(transaction);
                transaction.Commit();
            }
        }

        public static void CopyVarRow(VarRange range)
        {
            Method(transaction => XmlHelper.saveVarRanges(range));
        }
    }
}
