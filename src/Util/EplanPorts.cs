/*
 * Changes made for EPLAN run inside one safety point, so EPLAN can undo them as one step. Method
 * runs an action that way. CopyVarRow writes a pasted range that has taken the key (Er) of its
 * source range, so that it shares the source's item settings.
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
