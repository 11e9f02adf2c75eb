/*
 * Check on a DbConnection returns bool?, so null is a third outcome besides true and false.
 */
using System.Data.Common;
using DL500.Api;

namespace DL500.Utilities {
    public interface ISynchronizationRequiredCheck : IPanelControl {
        bool? Check(DbConnection  database);
    }
}
